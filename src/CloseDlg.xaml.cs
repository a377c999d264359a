/*
 * Dialog owned by the main window that asks how closing should behave and stores the answer in the
 * shared App.closeMode string: "Min", "Exit", or an empty string when dismissed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
namespace APIMid
{
    /// <summary>
    /// CloseDlg.xaml 的交互逻辑
    /// </summary>
    public partial class CloseDlg
    {
        public CloseDlg()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Loaded += new RoutedEventHandler(Dlg_Loaded);
            this.MouseDown += new MouseButtonEventHandler(CloseDlg_MouseDown);
        }
        private void CloseDlg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        private void Dlg_Loaded(object sender, RoutedEventArgs e)
        {
            // The window chrome is removed once loaded, so CloseDlg_MouseDown is what lets the
            // user drag it.
            this.WindowStyle = WindowStyle.None;
            this.DataContext = this;
        }
 
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Clearing closeMode means no choice was made, unlike the two values ButtonOk_Click
            // can write.
            App.closeMode = "";
            this.Close();
        }
       
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            App.closeMode = RadioButtonMode1.IsChecked.Value ? "Min" : "Exit";
            this.Close();
        }

    }
}
