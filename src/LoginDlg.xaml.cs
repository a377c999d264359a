/*
 * Login dialog that collects a server address and password, sends a login request and closes with
 * DialogResult true once the server replies with stat "ok". btnLogin_Click runs CheckserverIp,
 * which writes protocol, host and port into the shared App.serverAddr, then stores the password
 * there and calls Login. Login's callbacks return through the dispatcher to OnLoginError or
 * OnLoginDone, which stop the waiting animation and either show a message in popInfo or save the
 * configuration. Window_Loaded prefills the fields and fetches the storyboard the other handlers
 * use.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Net.Sockets;
using System.Xml;
using System.Windows.Input;
using APIMid.Utils;

namespace APIMid
{
    /// <summary>
    /// LoginDlg.xaml 的交互逻辑
    /// </summary>
    public partial class LoginDlg
    {
        /// <summary>
        /// Spinner animation fetched in Window_Loaded and null until then; btnLogin_Click starts it
        /// and the result handlers stop it.
        /// </summary>
        Storyboard m_WaitConfigStoryboard;
        public LoginDlg()
        {
            this.InitializeComponent();

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(!String.IsNullOrEmpty(App.serverAddr.ServerAddr))
            {
                txtServerIP.Text = App.serverAddr.ServerProtocol + "://" + App.serverAddr.ServerAddr + ":" + App.serverAddr.ServerPort.ToString();
                txtPassword.Password = App.serverAddr.Password;
            }
            // Hint tooltips are shown only while a field is empty. The focus handlers below clear
            // them on entry and restore them on exit.
            txtServerIP.ToolTip = (txtServerIP.Text == "") ? Application.Current.FindResource("strRemd2").ToString() : "";
            txtPassword.ToolTip = (txtPassword.Password == "") ? Application.Current.FindResource("strRemd3").ToString() : "";

            popInfo.Visibility = Visibility.Collapsed;
            m_WaitConfigStoryboard = (Storyboard)this.Resources["StoryWaitConfig"];
            // Hides the spinner once the storyboard runs out, whether or not a reply has arrived.
            m_WaitConfigStoryboard.Completed += new EventHandler(m_WaitConfigStoryboard_Completed);
            InConfiging.Visibility = Visibility.Collapsed;
            this.Activate();
        }
       
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();           
        }

        private void btnMinDlg_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void txtServerIP_GotFocus(object sender, RoutedEventArgs e)
        {
            txtServerIP.ToolTip = "";
        }

        private void txtServerIP_LostFocus(object sender, RoutedEventArgs e)
        {
            txtServerIP.ToolTip = (txtServerIP.Text == "") ? Application.Current.FindResource("strRemd2").ToString() : "";
        }

        private void txtPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            txtPassword.ToolTip = "";
        }

        private void txtPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            txtPassword.ToolTip = (txtPassword.Password == "") ? Application.Current.FindResource("strRemd3").ToString() : "";
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Any earlier error message is hidden before validation, so only the latest failure is
            // shown.
            popInfo.Visibility = Visibility.Collapsed;

            if(!CheckserverIp())
            {
                return ;
            }
            if (string.IsNullOrEmpty(txtPassword.Password))
            {
                popInfo.Visibility = Visibility.Visible;
                txtInfo.Text = Application.Current.FindResource("strLoginFailed").ToString() + Application.Current.FindResource("strErrEnterPasswd").ToString();
                txtPassword.Focus();
                return;
            }
            // The password is kept in the shared App.serverAddr so Login can read it.
            // CheckserverIp has already written the address fields there.
            App.serverAddr.Password = txtPassword.Password;
            
            App.log.Debug(String.Format("Addr:{0},Port:{1}", App.serverAddr.ServerAddr, App.serverAddr.ServerPort));
            Login();
            InConfiging.Visibility = Visibility.Visible;
            // The spinner runs for at most 25 repetitions of the storyboard. OnLoginError or
            // OnLoginDone stop it earlier.
            m_WaitConfigStoryboard.RepeatBehavior = new RepeatBehavior(25);
            m_WaitConfigStoryboard.Begin();
        }
       
        private bool CheckserverIp()
        {
            int ret;
            String strline = txtServerIP.Text;
            if (String.IsNullOrEmpty(strline))
            {
                popInfo.Visibility = Visibility.Visible;
                txtInfo.Text = Application.Current.FindResource("strLoginFailed").ToString() + Application.Current.FindResource("strErrEnterAddr").ToString();
                txtServerIP.Focus();
                return false;
            }
            else
            {
                // The port stays 80 when the input names none, whatever the scheme.
                int port = 80;
                string addr;
                ret = StringUtils.IsHostAddr(strline, ref port, out addr);
                if (ret <= 0)
                {
                    popInfo.Visibility = Visibility.Visible;
                    txtInfo.Text = Application.Current.FindResource("strLoginFailed").ToString() + Application.Current.FindResource("strErrConfigAddr").ToString();
                    txtServerIP.Focus();
                    return false;
                }
                else
                {
                    if (ret == 3)
                    {
                        App.serverAddr.ServerProtocol = "https";
                    }
                    else
                    {
                        App.serverAddr.ServerProtocol = "http";
                    }                   
                    App.serverAddr.ServerAddr = addr;
                    App.serverAddr.ServerIp = string.Format("{0}:{1}",addr,port);                   
                    App.serverAddr.ServerPort = port;
                }
            }
            return true;
        }
        /// <summary>
        /// Sends the login request through HttpWebSocket to App.Config.HttpSocketUrl. The password
        /// is escaped with Uri.EscapeDataString so characters such as &amp; or = cannot break the
        /// query.
        /// </summary>
        private void Login()
        {
            App.log.Debug(String.Format("App.Config.HttpSocketUrl:{0}", App.Config.HttpSocketUrl));
            HttpWebSocket webSocket = new HttpWebSocket();
            // Both callbacks go through Dispatcher.Invoke so the handlers touch controls on the
            // window's thread, whichever thread the socket reports from.
            webSocket.ReceiveError = str =>
            {
                this.Dispatcher.Invoke(new Action<String>(OnLoginError), str);
            };
            webSocket.ReceiveDone = str =>
            {
                this.Dispatcher.Invoke(new Action<String>(OnLoginDone), str);
            };
            String url = App.Config.HttpSocketUrl;
            String strreq = string.Format("xml?method=gw.account.login&id51={0}", Uri.EscapeDataString(App.serverAddr.Password));
            webSocket.GetHtmlUseSocket(url+"xml?", strreq);
        }
        private void OnLoginError(String str)
        {
            App.log.Debug("LoginError:" + str);
            InConfiging.Visibility = Visibility.Collapsed;
            m_WaitConfigStoryboard.Stop();
            popInfo.Visibility = Visibility.Visible;
            txtInfo.Text = Application.Current.FindResource("strLoginFailed").ToString() + Application.Current.FindResource("strLogTimeOut").ToString();
            txtServerIP.Focus();
        }
        /// <summary>
        /// Reads the stat attribute of the root rsp element. "ok" saves the configuration and sets
        /// DialogResult, which closes the dialog; "fail" reports a wrong password. Malformed XML or
        /// a missing rsp element throws and is shown as an address error. Any other stat value
        /// leaves the dialog open with no message.
        /// </summary>
        private void OnLoginDone(String xml)
        {
            App.log.Debug("LoginDone:" + xml);
            InConfiging.Visibility = Visibility.Collapsed;
            m_WaitConfigStoryboard.Stop();
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities in the reply are not fetched.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                XmlNode node = doc.SelectSingleNode("/rsp");
                XmlAttribute xaStat = node.Attributes["stat"];
                String strStat = xaStat == null ? "" : xaStat.Value;
                
                if (strStat.Equals("ok"))
                {                  
                    App.Config.SaveConfig();
                    this.DialogResult = true;                   
                    return;
                }
                else if (strStat.Equals("fail"))
                {
                    InConfiging.Visibility = Visibility.Collapsed;
                    m_WaitConfigStoryboard.Stop();
                    popInfo.Visibility = Visibility.Visible;
                    txtInfo.Text = Application.Current.FindResource("strLoginFailed").ToString() + Application.Current.FindResource("strErrPasswd").ToString();
                    txtPassword.Focus();
                    return;
                }
                
            }
            catch (Exception ex)
            {
                App.log.Error(ex);
                InConfiging.Visibility = Visibility.Collapsed;
                m_WaitConfigStoryboard.Stop();
                popInfo.Visibility = Visibility.Visible;
                txtInfo.Text = Application.Current.FindResource("strLoginFailed").ToString() + Application.Current.FindResource("strErrConfigAddr").ToString();
                txtServerIP.Focus();
                return;
            }
        }

        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {

        }

        private void m_WaitConfigStoryboard_Completed(object sender, EventArgs e)
        {
            InConfiging.Visibility = Visibility.Collapsed;
        }
    }
}
