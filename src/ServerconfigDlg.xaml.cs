/*
 * Shows and edits one server entry, taken by index from either the control list or the monitoring
 * list. The constructor picks the server and, for monitoring servers, removes two columns from
 * each trunk grid. On load, the window binds its lists, text boxes and checkbox straight to that
 * server object, so edits land in it as they are made. Group checkboxes copy one flag onto every
 * extension or trunk in a list, and the address tooltip is refreshed when the box gains or loses
 * focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using APIMid.Model;
using System.Management;
using System.Windows.Automation.Peers;
using System.Windows.Interop;

namespace APIMid
{
    /// <summary>
    /// ServerconfigDlg.xaml 的交互逻辑
    /// </summary>
    public partial class ServerconfigDlg : Window
    {
        /// <summary>
        /// Server shown by the dialog; it is set once in the constructor and every handler below
        /// writes into it directly.
        /// </summary>
        Server Serv;
        /// <summary>
        /// True when the entry comes from App.controlServer and false for App.MoniServers; it is
        /// read only in the constructor.
        /// </summary>
        bool IsControl;
        /// <summary>
        /// item indexes the list chosen by IsCon, so it must be within that list's range.
        /// InitializeComponent runs first because the label and grids it creates are used right
        /// after.
        /// </summary>
        public ServerconfigDlg(int item, bool IsCon)
        {
            InitializeComponent();
            IsControl = IsCon;
            if (IsControl)
            {
                Serv = App.controlServer[item];
                lblServertype.Content = Application.Current.FindResource("strRemd8").ToString();
            }
            else
            {
                Serv = App.MoniServers[item];
                lblServertype.Content = Application.Current.FindResource("strRemd9").ToString();
                // Removing index 2 twice drops the columns that were first at positions 2 and 3:
                // after the first removal, the former column 3 shifts down to 2. The same holds
                // for the SIP grid below.
                this.gdwAnlogTrunk.Columns.RemoveAt(2);
                this.gdwAnlogTrunk.Columns.RemoveAt(2);
                this.gdwSIPTrunk.Columns.RemoveAt(2);
                this.gdwSIPTrunk.Columns.RemoveAt(2);
            }
        }
        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The grids show the server's own list objects, so the group checkboxes below change
            // the very items these grids display.
            this.lstAnlogEx.ItemsSource = Serv.AnlogExList;
            this.lstIPEx.ItemsSource = Serv.IPExList;
            this.lstAnlogTrunk.ItemsSource = Serv.AnlogTrunkList;
            this.lstSIPTrunk.ItemsSource = Serv.SIPTrunkList;
            // TextBox.Text and CheckBox.IsChecked bind two-way by default, so Name, Address and
            // CallAuthority are written into Serv as the user edits them.
            this.txBoxName.SetBinding(TextBox.TextProperty, new Binding("Name") { Source = Serv });
            this.txBoxAddress.SetBinding(TextBox.TextProperty, new Binding("Address") { Source = Serv });
            this.cbxCallAuthority.SetBinding(CheckBox.IsCheckedProperty, new Binding("CallAuthority") { Source = Serv });
            // An empty address gets the strRemd20 resource as its tooltip, and any other text gets
            // an empty tooltip.
            this.txBoxAddress.ToolTip = (this.txBoxAddress.Text == "" ? Application.Current.FindResource("strRemd20").ToString() :"");
        }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be held down, and this check makes sure it is.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnMinDlg_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Save only closes the window, because the bindings set in Window_Loaded have already
        /// written every edit into Serv.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handlers ending in 1 set one flag on every analog extension to this checkbox's current
        /// state; an empty list changes nothing. The later groups follow the same pattern on other
        /// lists.
        /// </summary>
        private void cbxLineStatus1_Click(object sender, RoutedEventArgs e)
        {
            foreach (Extension ext in Serv.AnlogExList)
            {
                ext.LineStatusEvent = this.cbxLineStatus1.IsChecked.Value;
            }
        }
        private void cbxCallStatus1_Click(object sender, RoutedEventArgs e)
        {
            foreach (Extension ext in Serv.AnlogExList)
            {
                ext.CallStatusEvent = this.cbxCallStatus1.IsChecked.Value;
            }
        }
        private void cbxCallRecord1_Click(object sender, RoutedEventArgs e)
        {
            foreach (Extension ext in Serv.AnlogExList)
            {
                ext.CallRecord = this.cbxCallRecord1.IsChecked.Value;
            }
        }
        private void cbxDTMF1_Click(object sender, RoutedEventArgs e)
        {
            foreach (Extension ext in Serv.AnlogExList)
            {
                ext.DTMFEvent = this.cbxDTMF1.IsChecked.Value;
            }
        }
        /// <summary>
        /// Suffix 2 applies the same four flags to the IP extensions.
        /// </summary>
        private void cbxLineStatus2_Click(object sender, RoutedEventArgs e)
        {
            foreach (Extension ext in Serv.IPExList)
            {
                ext.LineStatusEvent = this.cbxLineStatus2.IsChecked.Value;
            }
        }
        private void cbxCallStatus2_Click(object sender, RoutedEventArgs e)
        {
            foreach (Extension ext in Serv.IPExList)
            {
                ext.CallStatusEvent = this.cbxCallStatus2.IsChecked.Value;
            }
        }
        private void cbxCallRecord2_Click(object sender, RoutedEventArgs e)
        {
            foreach (Extension ext in Serv.IPExList)
            {
                ext.CallRecord = this.cbxCallRecord2.IsChecked.Value;
            }
        }
        private void cbxDTMF2_Click(object sender, RoutedEventArgs e)
        {
            foreach (Extension ext in Serv.IPExList)
            {
                ext.DTMFEvent = this.cbxDTMF2.IsChecked.Value;
            }
        }
        /// <summary>
        /// Suffix 3 works on analog trunks, which also carry PreAnswer and PostAnswer flags.
        /// </summary>
        private void cbxPreAnswer3_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.AnlogTrunkList)
            {
                tnk.PreAnswer = this.cbxPreAnswer3.IsChecked.Value;
            }
        }
        private void cbxPostAnswer3_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.AnlogTrunkList)
            {
                tnk.PostAnswer = this.cbxPostAnswer3.IsChecked.Value;
            }
        }
        private void cbxLineStatus3_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.AnlogTrunkList)
            {
                tnk.LineStatusEvent = this.cbxLineStatus3.IsChecked.Value;
            }
        }
        private void cbxCallStatus3_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.AnlogTrunkList)
            {
                tnk.CallStatusEvent = this.cbxCallStatus3.IsChecked.Value;
            }
        }
        private void cbxCallRecord3_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.AnlogTrunkList)
            {
                tnk.CallRecord = this.cbxCallRecord3.IsChecked.Value;
            }
        }
        private void cbxDTMF3_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.AnlogTrunkList)
            {
                tnk.DTMFEvent = this.cbxDTMF3.IsChecked.Value;
            }
        }
        /// <summary>
        /// Suffix 4 repeats the six trunk flags for SIP trunks.
        /// </summary>
        private void cbxPreAnswer4_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.SIPTrunkList)
            {
                tnk.PreAnswer = this.cbxPreAnswer4.IsChecked.Value;
            }
        }
        private void cbxPostAnswer4_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.SIPTrunkList)
            {
                tnk.PostAnswer = this.cbxPostAnswer4.IsChecked.Value;
            }
        }
        private void cbxLineStatus4_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.SIPTrunkList)
            {
                tnk.LineStatusEvent = this.cbxLineStatus4.IsChecked.Value;
            }
        }
        private void cbxCallStatus4_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.SIPTrunkList)
            {
                tnk.CallStatusEvent = this.cbxCallStatus4.IsChecked.Value;
            }
        }
        private void cbxCallRecord4_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.SIPTrunkList)
            {
                tnk.CallRecord = this.cbxCallRecord4.IsChecked.Value;
            }
        }
        private void cbxDTMF4_Click(object sender, RoutedEventArgs e)
        {
            foreach (Trunk tnk in Serv.SIPTrunkList)
            {
                tnk.DTMFEvent = this.cbxDTMF4.IsChecked.Value;
            }
        }
        /// <summary>
        /// Leaving the box recomputes the tooltip with the same rule as Window_Loaded, so an
        /// address cleared while editing gets the hint back.
        /// </summary>
        private void txBoxAddress_LostFocus(object sender, RoutedEventArgs e)
        {
            this.txBoxAddress.ToolTip = (this.txBoxAddress.Text == "" ? Application.Current.FindResource("strRemd20").ToString() : "");
        }
        /// <summary>
        /// The tooltip stays empty while the box has focus and is set again only on LostFocus.
        /// </summary>
        private void txBoxAddress_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txBoxAddress.ToolTip = "";
        }
    }
}
