using System;
using System.Windows;

namespace APIMid
{
    /// <summary>
    /// The traffic log. Once created it is App.addMessage, so every window posts to it.
    /// </summary>
    public partial class MessageMonitorDlg : Window
    {
        public MessageMonitorDlg()
        {
            InitializeComponent();
            App.addMessage = new AddMessageDelegate(AddMessage);
        }

        private void AddMessage(string str)
        {
            txtMessage.AppendText(str + Environment.NewLine);
            txtMessage.ScrollToEnd();
        }

        /// <summary>
        /// Closing only hides the window, because MainWindow shows the same instance again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
