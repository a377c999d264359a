/*
 * A modal message dialog with a title from the application's string resources, one of three icons,
 * and either an OK button or a Yes/No panel. The constructor hides the icons and stores the chosen
 * icon and buttons. The Loaded handler then reveals the matching controls and sets DataContext to
 * the dialog itself, so bindings to Message pick up a value assigned before ShowDialog. Each
 * button handler sets DialogResult and closes the window.
 */
using System.Windows;
using System.Windows.Input;

namespace APIMid
{
    public partial class MessageDlg : Window
    {
        public MessageBoxButton MessageBoxButton { get; set; }
        public MessageBoxImage MessageBoxImage { get; set; }

        public MessageDlg(MessageBoxImage messageBoxImage, MessageBoxButton messageBoxButton)
        {
            InitializeComponent();
            
            this.Title = System.Windows.Application.Current.FindResource("strRemd13").ToString();
            imgWarning.Visibility = Visibility.Hidden;
            imgInfo.Visibility = Visibility.Hidden;
            imgQuestion.Visibility = Visibility.Hidden;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // The icon and buttons are chosen in Loaded, so callers may still change
            // MessageBoxImage and MessageBoxButton after construction.
            this.Loaded += MessageDlg_Loaded;
            MessageBoxButton = messageBoxButton;
            MessageBoxImage = messageBoxImage;
            this.MouseDown += MessageDlg_MouseDown;
        }

        void MessageDlg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        void MessageDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // Any image other than Question or Exclamation, such as Error, shows the info icon.
            if (MessageBoxImage == MessageBoxImage.Question)
            {
                imgQuestion.Visibility = Visibility.Visible;
            }
            else if (MessageBoxImage == MessageBoxImage.Exclamation)
            {
                imgWarning.Visibility = Visibility.Visible;
            }
            else
            {
                imgInfo.Visibility = Visibility.Visible;
            }

            // Only OK gets the single button; every other choice, such as OKCancel or YesNoCancel,
            // shows the Yes/No panel.
            if (MessageBoxButton == MessageBoxButton.OK)
            {
                btnOK.Visibility = Visibility.Visible;
                panelYesNo.Visibility = Visibility.Collapsed;
            }
            else
            {
                panelYesNo.Visibility = Visibility.Visible;
                btnOK.Visibility = Visibility.Collapsed;
            }

            this.WindowStyle = System.Windows.WindowStyle.None;
            // Message raises no change notification, so it must be set before the window loads;
            // later changes do not reach the view.
            this.DataContext = this;
        }

        public string Message { get; set; }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing through this button counts as No: ShowDialog returns false.
            this.DialogResult = false;
            this.Close();
        }
    }
}
