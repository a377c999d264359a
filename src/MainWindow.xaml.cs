/*
 * Runs a relay between a gateway device and a set of configured control and monitor servers, with
 * a WPF window to configure and start it. The constructor shows the login dialog modally and, on
 * the first run, the settings wizard. Only after that does the window load. Requests to the
 * gateway go out through one HttpWebSocket instance, and its replies come back through
 * Dispatcher.Invoke into OnReceiveDone, which fills App.serverModel, loads Servers.xml and starts
 * follow-up requests. When started, a TcpListener accepts connections and sorts each by remote IP:
 * configured servers have requests passed to the gateway, the gateway has events fanned out to
 * matching servers, and anyone else is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Timers;
using System.Threading;
using System.Xml;
using System.Security.Cryptography;
using System.Windows.Media.Animation;
using System.IO;

using APIMid.Utils;
using APIMid.Model;

namespace APIMid
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 定义变量

        /// <summary>
        /// Set from the value of config item 605 in OnReceiveDone, where it is compared with a
        /// fixed literal to choose between PUTLocalAddress and SetVerifiAddress.
        /// </summary>
        private string ServerAddress = "";
        /// <summary>
        /// In seconds; AcceptCallback multiplies it by 1000 for the relay socket's send and receive
        /// timeouts, so 10 gives 10000 ms each.
        /// </summary>
        private int TimeOut = 10;
        /// <summary>
        /// Native window handle captured by GetForegroundWindow in Window_Loaded; ShowWindow is
        /// called with it using 0 to hide the window to the tray and 1 to show it again.
        /// </summary>
        private IntPtr win;
        /// <summary>
        /// True only while the listener runs. btnEnable_Click sets it, and AcceptCallback reads it
        /// on pool threads to decide whether to wait for another connection.
        /// </summary>
        private bool isStart;

        /// <summary>
        /// Single channel for every HTTP request to the gateway; its ReceiveDone and ReceiveError
        /// delegates are set in the constructor, before any request is sent.
        /// </summary>
        private HttpWebSocket httpWebSocket;
        /// <summary>
        /// Replaced by a new TcpListener on each start in btnEnable_Click and stopped on the
        /// matching stop, which makes the pending accept complete with an error.
        /// </summary>
        private TcpListener listener;
        private Server OMServer;
        /// <summary>
        /// Port used both for the PUTLocalAddress URL and for the direct relay connection in
        /// AcceptCallback; it comes from App.serverAddr in Window_Loaded and becomes 8787 whenever
        /// App.IslinkMccs is set.
        /// </summary>
        private int ServerPort;
        /// <summary>
        /// URL scheme for PUTLocalAddress only; it starts as App.serverAddr.ServerProtocol and
        /// becomes "http" together with the port change to 8787.
        /// </summary>
        private string ServerProtocol;
        private NotifyIconComponent notifytrayIcon;
        /// <summary>
        /// Taken from the StoryWaitLoad resource in Window_Loaded; SetRestartOM plays it ten times,
        /// and its Completed handler hides the InConfiging indicator again.
        /// </summary>
        private Storyboard m_WaitConfigStoryboard;
        /// <summary>
        /// Non-null from its creation in the constructor until a successful login sets it to null;
        /// Logout reads this to decide whether the server lists may be saved.
        /// </summary>
        private LoginDlg m_LoginDlg;
        /// <summary>
        /// Created in the constructor, so btnMessageMonitor_Click finds it already present and only
        /// shows, activates and restores it.
        /// </summary>
        private MessageMonitorDlg messMonitorDlg;
        /// <summary>
        /// Non-null only while the wizard is open, which lets the tray handler bring it forward and
        /// keeps btnSettingsWizard_Click from opening a second one.
        /// </summary>
        private SettingsWizardDlg WizardDlg;

        #endregion

        #region 定义方法

        //此函数返回与调用线程的当前活动窗口关联的窗口句柄。
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Win32 ShowWindow; this window calls it with 0 to hide itself (the close-to-tray choice)
        /// and with 1 to show itself again from the tray.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShowWindow", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        #endregion

        #region 初始化窗口

        /// <summary>
        /// 初始化窗口
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Made eagerly so that messages can be collected before the user first opens the
            // monitor window.
            this.messMonitorDlg = new MessageMonitorDlg();

            notifytrayIcon = new NotifyIconComponent();
            // App.currentWindowOpen tells which window is in front: 1 while the login dialog runs,
            // 2 while the wizard runs, 0 for this window. Window_Loaded and the constructor set
            // these values, and the tray's open action picks its target from them.
            notifytrayIcon.OnOpenMainView += delegate
            {
                //根据当前的窗体进行ShowWindow
                if (App.currentWindowOpen == 1)
                {
                    if (m_LoginDlg != null)
                    {
                        m_LoginDlg.WindowState = System.Windows.WindowState.Normal;
                        m_LoginDlg.Activate();
                        notifytrayIcon.ShowTip("Activate LoginWindow Ok", "Tip");
                    }
                }
                else if (App.currentWindowOpen == 2)
                {
                    if (WizardDlg != null)
                    {
                        WizardDlg.WindowState = System.Windows.WindowState.Normal;
                        WizardDlg.Activate();
                        notifytrayIcon.ShowTip("Activate WizardWindow Ok", "Tip");
                    }
                }
                else
                {
                    //如果当前窗口处于最小化，则还原;否则为激活窗口
                    if (WindowState.Minimized == this.WindowState)
                    {
                        WindowState = System.Windows.WindowState.Normal;
                        Activate();
                        notifytrayIcon.ShowTip("Activate MainWindow Ok", "Tip");
                    }
                    else
                    {
                        // A window that is not minimized may have been hidden by ShowWindow(win,
                        // 0) in Window_Closing, so it is made visible again before it is
                        // activated.
                        ShowWindow(this.win, 1);
                        this.Activate();
                    }
                }
            };
            // The tray icon is disposed on application exit as well as in the close paths, so it
            // does not stay in the notification area after the process ends.
            Application.Current.Exit += new ExitEventHandler(App_Exit);

            httpWebSocket = new HttpWebSocket();
            // Both callbacks go through Dispatcher.Invoke, so OnReceiveError and OnReceiveDone run
            // on the UI thread and may touch controls. The calling thread blocks until the handler
            // returns.
            httpWebSocket.ReceiveError = (str) =>
            {
                this.Dispatcher.Invoke(new Action<string>(this.OnReceiveError), str);
            };
            httpWebSocket.ReceiveDone = (str) =>
            {
                this.Dispatcher.Invoke(new Action<string>(this.OnReceiveDone), str);
            };
            //退出响应事件
            notifytrayIcon.OnCloseApp += new EventHandler((obj, args) =>
            {
                Logout();
                Thread.Sleep(100);
                //托盘图标释放
                notifytrayIcon.Dispose();
               
                // Every process with the same name as this one is ended, including this process.
                // Once its own turn comes in the loop, the handler does not go on.
                Process currentProcess = Process.GetCurrentProcess();
                string currentProcessName = currentProcess.ProcessName; //获取当前进程名
                //获取当前进程名为exeName的进程
                Process[] myproc = Process.GetProcessesByName(currentProcessName);
                foreach (Process item in myproc) //遍历数组中的所有项，执行其中的操作
                {
                    //杀死该进程
                    App.log.Debug(string.Format("menu exit mainwindow process {0} killed!", item.Id));
                    item.Kill();
                }
            });

            //先弹出登录框
            App.currentWindowOpen = 1;
            // The login dialog runs modally inside the constructor, so the main window is neither
            // shown nor loaded until it closes; a result other than true leads to the shutdown
            // branch.
            m_LoginDlg = new LoginDlg();
            this.m_LoginDlg.Icon = this.Icon;
            if (m_LoginDlg.ShowDialog() == true)
            {

                // Cleared only after a successful login, which marks for Logout that server data
                // has been loaded and may be written back to Servers.xml.
                m_LoginDlg = null;
                //判断是否第一次运行，如果还没有启动过，则弹出初始化设置向导
                if (string.IsNullOrEmpty(App.Config.FirstRun))
                {
                     App.currentWindowOpen = 2;
                     WizardDlg = new SettingsWizardDlg();
                     WizardDlg.Icon = this.Icon;
                     //同步设置从OM获取数据
                     WizardDlg.ShowDialog();
                     WizardDlg = null;
                     App.Config.FirstRun = "No";
                }
                // Zero hands the tray's open action back to this window.
                App.currentWindowOpen = 0;
            }
            else//登录失败的时候一定要释放，不然像观察者中的线程是无法关闭的。
            {
                // After a failed or cancelled login the logout request is still sent. Logout skips
                // SaveServers here because m_LoginDlg is still non-null.
                App.log.Debug("Exit in LoginDlg");
                Logout();
                Thread.Sleep(100);
                //托盘图标释放
                notifytrayIcon.Dispose();

                // Shutdown ends the WPF application and Environment.Exit ends the process at once;
                // the return is reached only if neither of them ends execution first.
                System.Windows.Application.Current.Shutdown(0);
                Environment.Exit(0);
                return;
            }
        }

        #endregion

        #region 页面事件处理

        /// <summary>
        /// 关闭APP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            // Ends with the tray icon being released, whatever path led to the exit.
            App.log.Debug("App_Exit");
            //托盘图标释放
            notifytrayIcon.Dispose();
        }

        /// <summary>
        /// CloseDlg runs modally and leaves its choice in App.closeMode. "Min" hides the window to
        /// the tray, while "Exit" logs out and ends every process of this name. Because e.Cancel is
        /// set to true at the end of every path, this handler itself never lets the window close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            App.log.Debug("into MainWindow_Closing");
            CloseDlg dlg = new CloseDlg();
            dlg.ShowDialog();
            if (App.closeMode.Equals("Min"))
            {
                e.Cancel = true;
                // The window is hidden, not minimized, so it leaves the taskbar while the tray
                // icon stays for restoring it.
                ShowWindow(this.win, 0);
            }
            else if (App.closeMode.Equals("Exit"))
            {
                this.Logout();
                Thread.Sleep(100);
                //托盘图标释放
                notifytrayIcon.Dispose();

                Process currentProcess = Process.GetCurrentProcess();
                string currentProcessName = currentProcess.ProcessName; //获取当前进程名
                //获取当前进程名为exeName的进程
                Process[] myproc = Process.GetProcessesByName(currentProcessName);
                foreach (Process item in myproc) //遍历数组中的所有项，执行其中的操作
                {
                    //杀死该进程
                    App.log.Debug(string.Format("exit mainwindow process {0} killed!", item.Id));
                    item.Kill();
                }
            }
            // Set on every path, so the close is cancelled for "Min", for "Exit" (which ends the
            // process instead) and for any other value of App.closeMode.
            e.Cancel = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The order here matters. GetPhoneAndTrunk sends the four list requests whose replies
            // rebuild App.serverModel and, with the last one, load Servers.xml. After that, the UI
            // is filled from App settings and GetVerifiAddress asks for item 605.
            App.log.Debug("Window_Loaded");
            // Replaces App.serverModel with an empty model before any reply arrives, so the list
            // replies in OnReceiveDone fill a fresh object.
            this.GetPhoneAndTrunk();
            // Taken while this window is loading, on the assumption that it is the foreground
            // window; win is later used for every hide and show.
            win = GetForegroundWindow();
            App.currentWindowOpen = 0;
            this.txBoxAdress.Text = App.serverAddr.ServerAddr;
            this.textBoxPort.Text = App.LocalPort.ToString();
            // An empty address shows the strRemd5 hint as tooltip; the GotFocus and LostFocus
            // handlers clear and restore it the same way.
            txBoxAdress.ToolTip = txBoxAdress.Text == "" ? Application.Current.FindResource("strRemd5").ToString() : "";
            // Starts as true; a reply whose stat is "restart" sets it to false in OnReceiveDone,
            // and the next start then offers to reboot through SetRestartOM.
            App.IsRestartOM = true;
            // Both lists are bound to the shared App collections, so adding and deleting servers
            // in those collections updates the UI.
            this.lstControlSever.ItemsSource = App.controlServer;
            this.lstViewSever.ItemsSource = App.MoniServers;
            // Connection settings are taken from App.serverAddr; they are replaced by 8787/http if
            // item 605 shows the local literal or App.IslinkMccs is set.
            ServerPort = App.serverAddr.ServerPort;
            ServerProtocol = App.serverAddr.ServerProtocol;
            // The reply for item 605 decides in OnReceiveDone whether the gateway is pointed at
            // this program's address through PUTLocalAddress or SetVerifiAddress.
            GetVerifiAddress();
            m_WaitConfigStoryboard = (Storyboard)Resources["StoryWaitLoad"];
            // The Completed handler hides the configuring indicator after the ten repeats that
            // SetRestartOM asks for.
            m_WaitConfigStoryboard.Completed += new EventHandler(m_WaitConfigStoryboard_Completed);
            InConfiging.Visibility = Visibility.Hidden;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            App.log.Debug("Window_Closed");
            //托盘图标释放
            notifytrayIcon.Dispose();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnMinDlg_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// 关闭应用程序
        /// </summary>
        private void OnShutdown()
        {
            // Short pause before the application shuts down and the process ends.
            Thread.Sleep(10);
            System.Windows.Application.Current.Shutdown();
            Environment.Exit(0);
        }

        /// <summary>
        /// Ends every process with this process's name without calling Logout or saving the server
        /// lists first.
        /// </summary>
        private void OnMenuExit(object s, RoutedEventArgs e)
        {
            Thread.Sleep(10);
            Process currentProcess = Process.GetCurrentProcess();
            string currentProcessName = currentProcess.ProcessName; //获取当前进程名
            //获取当前进程名为exeName的进程
            Process[] myproc = Process.GetProcessesByName(currentProcessName);
            foreach (Process item in myproc) //遍历数组中的所有项，执行其中的操作
            {
                //杀死该进程
                App.log.Debug(string.Format("menu exit mainwindow process {0} killed!", item.Id));
                item.Kill();
            }
        }

        /// <summary>
        /// 窗口鼠标响应事件，用于鼠标拖拽窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //按下左键移动整个窗体
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove needs the left button to be held down, which the check above makes sure
                // of.
                DragMove();
            }
        }

        /// <summary>
        /// 获得焦点的时候清除ToolTip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txBoxAdress_GotFocus(object sender, RoutedEventArgs e)
        {
            txBoxAdress.ToolTip = "";
        }

        /// <summary>
        /// 失去焦点的时候恢复ToolTip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txBoxAdress_LostFocus(object sender, RoutedEventArgs e)
        {
            txBoxAdress.ToolTip = txBoxAdress.Text == "" ? Application.Current.FindResource("strRemd5").ToString() : "";
        }

        private void btnMessageMonitor_Click(object sender, RoutedEventArgs e)
        {
            // The monitor window is made in the constructor, so the null branch runs only if that
            // field has been cleared since.
            if (this.messMonitorDlg == null)
            {
                this.messMonitorDlg = new MessageMonitorDlg();
                this.messMonitorDlg.Show();
            }
            else
            {
                this.messMonitorDlg.Show();
                this.messMonitorDlg.Activate();
                this.messMonitorDlg.WindowState = System.Windows.WindowState.Normal;
            }
        }

        private void btnSettingsWizard_Click(object sender, RoutedEventArgs e)
        {
            // The wizard runs modally and WizardDlg is set back to null afterwards, so a further
            // click opens a new one. Server IDs are renumbered afterwards in case the wizard
            // changed the lists.
            if (WizardDlg == null)
            {
                WizardDlg = new SettingsWizardDlg();
                this.WizardDlg.Icon = this.Icon;
                //同步设置从OM获取数据
                WizardDlg.ShowDialog();
                WizardDlg = null;
            }
            UpdateServerNum();
        }

        /// <summary>
        /// Checks a port before it is used. The text must parse as an integer in 1 to 65535, and a
        /// trial bind on App.localIp must succeed. The socket is then closed at once, so the port
        /// is free again for the listener that btnEnable_Click opens.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //测试端口是否可用
            try
            {
                // Convert.ToInt32 throws FormatException for empty or non-numeric text and
                // OverflowException for numbers outside the int range; both show the strRemd70
                // message. App.LocalPort keeps whatever value parsed, even when the range check
                // below rejects it.
                App.LocalPort = Convert.ToInt32(this.textBoxPort.Text);
            }
            catch (System.Exception err)
            {
                txtBlock1.Visibility = System.Windows.Visibility.Visible;
                txtBlock1.Text = Application.Current.FindResource("strRemd70").ToString();
                App.log.Error(err);
                return;
            }
            // Port 0 would bind to any free port, not a fixed one, so it is refused too.
            if (App.LocalPort <= 0 || App.LocalPort > 65535)
            {
                txtBlock1.Visibility = System.Windows.Visibility.Visible;
                txtBlock1.Text = Application.Current.FindResource("strRemd70").ToString();
                return;
            }

            Socket socketWatch;


            //使用IP地址字符串生成BSIP地址实例
            IPAddress ip = IPAddress.Parse(App.localIp);
            //用指定的端口和ip初始化IPEndPoint的新实例
            IPEndPoint endpoint = new IPEndPoint(ip, App.LocalPort);
            //定义一个套接字用于监听客户端发来的信息  包含3个参数（IP4寻址协议,流式连接,Tcp协议）
            socketWatch = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            //服务端负责监听的IP和端口号
            try
            {
                // Binding fails if another socket already holds this address and port; strRemd41
                // is shown and the socket is closed before returning.
                socketWatch.Bind(endpoint);//绑定IP地址：端口  
            }
            catch (System.Exception err)
            {
                txtBlock1.Visibility = System.Windows.Visibility.Visible;
                txtBlock1.Text = Application.Current.FindResource("strRemd41").ToString();
                socketWatch.Close();
                App.log.Error(err);
                return;
            }

            // Only the check needs the socket; the later TcpListener binds IPAddress.Any on the
            // same port.
            socketWatch.Close();

            txtBlock1.Visibility = System.Windows.Visibility.Hidden;

            App.log.Debug("LocalPort:" + App.LocalPort);
        }

        /// <summary>
        /// 增加控制服务器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd1_Click(object sender, RoutedEventArgs e)
        {
            Server new_Serv = App.Copy<Server>(App.serverModel);

            if (!App.controlServer.Contains(new_Serv))
            {
                new_Serv.IsControl = true;
                App.controlServer.Add(new_Serv);
                // Setting zero here, together with the check below, disables the add button after
                // this add. This matches the one-server limit from 1 - Count in OnReceiveDone and
                // from the Count < 1 check in LoadServers.
                App.controlServerNum = 0;
            }

            if (App.controlServerNum <= 0)
            {
                btnAdd1.IsEnabled = false;
            }
            UpdateServerNum();

            //打开服务器设置界面
            ServerconfigDlg serverconfigDlg = new ServerconfigDlg(App.controlServer.IndexOf(new_Serv), true);
            serverconfigDlg.Show();

        }

        /// <summary>
        /// 增加监控服务器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd2_Click(object sender, RoutedEventArgs e)
        {
            Server new_Serv = App.Copy<Server>(App.serverModel);

            if (!App.MoniServers.Contains(new_Serv))
            {
                new_Serv.IsControl = false;
                App.MoniServers.Add(new_Serv);
                App.monitorServerNum--;
            }

            if (App.monitorServerNum <= 0)
            {
                btnAdd2.IsEnabled = false;
            }
            UpdateServerNum();
            //打开服务器设置界面
            ServerconfigDlg serverconfigDlg = new ServerconfigDlg(App.MoniServers.IndexOf(new_Serv), false);
            serverconfigDlg.Show();
        }

        /// <summary>
        /// 启动和禁止APIMid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEnable_Click(object sender, RoutedEventArgs e)
        {
            if (isStart == true)
            {
                // isStart is cleared before listener.Stop, so the accept callback that Stop makes
                // fail sees false and does not wait for another connection.
                isStart = false;
                btnEnable.Content = Application.Current.FindResource("strStart").ToString();
                gboxBasicConfig.IsEnabled = true;
                btnSettingsWizard.IsEnabled = true;
                //stop  socketServer
                listener.Stop();
            }
            else
            {
                if (App.controlServer.Count > 0)
                {
                    // The subscription flags of the first control server are used; without one,
                    // those of App.serverModel are used, in which case SetSubscriptionStatus sends
                    // the base value for every line.
                    SetSubscriptionStatus(App.controlServer[0]);
                }
                else 
                { 
                    SetSubscriptionStatus(App.serverModel); 
                }
                
                // In this mode the gateway is always reached over http on port 8787, and
                // PUTLocalAddress tells it this program's address and port.
                if (App.IslinkMccs)
                {
                    ServerPort = 8787;
                    ServerProtocol = "http";
                    PUTLocalAddress();
                }

                // App.IsRestartOM is false only after a reply with stat "restart"; the user is
                // then asked, and on Yes the gateway is told to reboot before listening starts.
                if (!App.IsRestartOM)
                {
                    if (new MessageDlg(MessageBoxImage.Asterisk, MessageBoxButton.YesNo)
                     {
                         Title = Application.Current.FindResource("strRemd").ToString(),
                         Message = Application.Current.FindResource("strRemd76").ToString()
                     }.ShowDialog().GetValueOrDefault())
                    {
                        App.log.Debug("App is Restart");
                        App.addMessage.Invoke("App is Restart");
                        SetRestartOM();
                    }
                }
                try
                {
                    // Listens on every local IPv4 address, so connections reach it whatever
                    // address App.localIp names.
                    IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, App.LocalPort);
                    listener = new TcpListener(ipEndPoint);
                    // Up to 100 connections may wait in the backlog while AcceptCallback handles
                    // the current one.
                    listener.Start(100);//设置最大在挂起的连接队列长度
                    App.log.Debug(string.Format("APIMId is start!Port:{0}。", listener.LocalEndpoint.ToString()));
                    App.addMessage.Invoke(string.Format("APIMId is start!Port:{0}。", listener.LocalEndpoint.ToString()));
                    // Only one accept is pending at a time; each AcceptCallback starts the next
                    // one, so the chain runs until isStart becomes false.
                    listener.BeginAcceptSocket(new AsyncCallback(AcceptCallback), listener);

                    // Reached only when the listener has started; if Start fails, the error is
                    // logged and the button and settings stay in the stopped state.
                    isStart = true;
                    btnEnable.Content = Application.Current.FindResource("strStop").ToString();
                    gboxBasicConfig.IsEnabled = false;
                    btnSettingsWizard.IsEnabled = false;
                }
                catch (System.Exception err)
                {
                    App.log.Error(err);
                }
            }
        }

        /// <summary>
        /// 监控服务器事件处理
        /// </summary>
        /// <param name="ar"></param>
        private void AcceptCallback(IAsyncResult ar)
        {
            Socket client;
            ReadWriteObject rObject;
            bool canCall = false;

            bool canTransmit = false;

            //获取客户端的连接请求
            try
            {
                // After listener.Stop the pending accept completes here with an exception. isStart
                // is already false then, so the chain ends without a new accept.
                client = listener.EndAcceptSocket(ar);
                rObject = new ReadWriteObject(client);
            }
            catch (System.Exception err)
            {
                App.log.Error(err);
                if (isStart)
                    listener.BeginAcceptSocket(new AsyncCallback(AcceptCallback), listener);
                return;
            }

            // The next accept starts before this connection is handled, because the paths below
            // can keep this thread busy for more than five seconds.
            if (isStart)
                listener.BeginAcceptSocket(new AsyncCallback(AcceptCallback), listener);

            // Only the host part before the first ':' of each Address is compared, and IsFromHost
            // needs an exact IP match. A control or a monitor server both mark the sender as
            // allowed to send requests.
            if (App.controlServer.Count > 0)
            {
                foreach (Server serv in App.controlServer)
                {
                    string host = serv.Address.Split(':')[0];
                    App.log.Debug(host);
                    if (IsFromHost(client.RemoteEndPoint, host))
                    {
                        canCall = true;
                        break;
                    }
                }
            }

            if (App.MoniServers.Count > 0)
            {
                foreach (Server serv in App.MoniServers)
                {
                    string host = serv.Address.Split(':')[0];
                    App.log.Debug(host);
                    if (IsFromHost(client.RemoteEndPoint, host))
                    {
                        canCall = true;
                        break;
                    }
                }
            }

            //判断发送方是本机的MCCS则进行转发,如果是controller的Ip，则不转发
            if (!canCall && !canTransmit)
            {
                //发往API server
                if (IsFromHost(client.RemoteEndPoint, App.serverAddr.ServerAddr))
                {
                    canTransmit = true;
                }
            }

            if (canTransmit)
            {
                try
                {
                    rObject.ClearBuffer();
                    // A single Receive call: only what has arrived in that call, up to the
                    // buffer's length, is decoded and passed on. A connection closed without data
                    // yields rcvLen 0 and an empty message.
                    int rcvLen = client.Receive(rObject.Rcvbuffer, 0, rObject.Rcvbuffer.Length, SocketFlags.None);
                    String messageFrom = Encoding.UTF8.GetString(rObject.Rcvbuffer, 0, rcvLen);
                    App.log.Debug(string.Format("From[{0}]:\n{1}", client.RemoteEndPoint.ToString(), messageFrom));
                    this.Dispatcher.BeginInvoke(App.addMessage, string.Format("From[{0}]:\n{1}", client.RemoteEndPoint.ToString(), messageFrom));

                    // A BOOTUP event means the gateway has come back after SetRestartOM, so the
                    // configuring indicator is hidden before the storyboard ends.
                    if (messageFrom.Contains("Event attribute=\"BOOTUP\""))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            InConfiging.Visibility = System.Windows.Visibility.Hidden;
                        }));
                    }
                    // Fan-out runs on this pool thread; an exception from parsing the XML in
                    // SendtoAPIServer ends up in the catch below.
                    SendtoAPIServer(messageFrom);
                }
                catch (System.Exception err)
                {
                    App.log.Error(err);
                }
                finally
                {
                    // rObject was built around the accepted client socket and is disposed on every
                    // branch of this method.
                    rObject.Dispose();
                }
            }
            else if (canCall)
            {
                // Only a request relayed to the gateway needs this socket; the finally below
                // closes it.
                Socket controlclient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Send and receive timeouts of TimeOut seconds keep a silent gateway from blocking
                // the relay for ever; a timeout throws and is logged by the catch.
                controlclient.SendTimeout = TimeOut * 1000;
                controlclient.ReceiveTimeout = TimeOut * 1000;
                try
                {
                    rObject.ClearBuffer();
                    int sndLen = client.Receive(rObject.Rcvbuffer, 0, rObject.Rcvbuffer.Length, SocketFlags.None);
                    string send = Encoding.UTF8.GetString(rObject.Rcvbuffer, 0, sndLen);
                    App.log.Debug(string.Format("From[{0}]:\n{1}", client.RemoteEndPoint.ToString(), send));
                    this.Dispatcher.BeginInvoke(App.addMessage, string.Format("From[{0}]:\n{1}", client.RemoteEndPoint.ToString(), send));

                    // The check is only whether the text contains "xml version". The bytes
                    // received are passed on as they are, and just one reply read of up to
                    // Sendbuffer's length is sent back to the requester.
                    if (send.Contains("xml version"))
                    {
                        //Connect directly
                        controlclient.Connect(IPAddress.Parse(App.serverAddr.ServerAddr), ServerPort);
                        if (controlclient.Connected)
                        {
                            controlclient.Send(rObject.Rcvbuffer, sndLen, SocketFlags.None);
                            int recLen = controlclient.Receive(rObject.Sendbuffer, 0, rObject.Sendbuffer.Length, SocketFlags.None);
                            send = Encoding.UTF8.GetString(rObject.Sendbuffer, 0, recLen);
                            send = string.Format("From[{0}]:\n{1}", controlclient.RemoteEndPoint.ToString(), send);
                            App.log.Debug(send);
                            this.Dispatcher.BeginInvoke(App.addMessage, send);
                            client.Send(rObject.Sendbuffer, recLen, SocketFlags.None);
                        }
                    }
                    else
                    {
                        //不是http消息认为错误
                        string strReturn = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<Message format error/>\n";
                        App.log.Debug(string.Format("To[{0}]:\n{1}", client.RemoteEndPoint.ToString(), strReturn));
                        this.Dispatcher.BeginInvoke(App.addMessage, string.Format("To[{0}]:\n{1}", client.RemoteEndPoint.ToString(), strReturn));
                        rObject.ClearBuffer();
                        rObject.Sendbuffer = Encoding.UTF8.GetBytes(strReturn);
                        client.Send(rObject.Sendbuffer, SocketFlags.None);
                    }
                    // Waits five seconds before the finally block closes the sockets, which keeps
                    // this pool thread busy for that time.
                    Thread.Sleep(5000);
                }
                catch (System.Exception err)
                {
                    App.log.Error(err);
                }
                finally
                {
                    // Shutdown is called only on a connected socket, since calling it on a socket
                    // that never connected throws SocketException.
                    if (controlclient.Connected)
                    {
                        controlclient.Shutdown(SocketShutdown.Both);
                    }
                    controlclient.Close();
                    rObject.Dispose();
                }
            }
            else
            {

                try
                {
                    // Senders that match neither a configured server nor the gateway get this
                    // fixed reply; their data is never read.
                    string strReturn = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<unauthorized/>\n";
                    App.log.Debug(string.Format("To[{0}]:\n{1}", client.RemoteEndPoint.ToString(), strReturn));
                    this.Dispatcher.BeginInvoke(App.addMessage, string.Format("To[{0}]:\n{1}", client.RemoteEndPoint.ToString(), strReturn));
                    rObject.ClearBuffer();
                    rObject.Sendbuffer = Encoding.UTF8.GetBytes(strReturn);
                    client.Send(rObject.Sendbuffer, SocketFlags.None);
                    // Same five-second wait before disposal as on the relay path.
                    Thread.Sleep(5000);
                }
                catch (System.Exception err)
                {
                    App.log.Error(err);
                }
                finally
                {
                    rObject.Dispose();
                }
            }
        }

        /// <summary>
        /// 判断远端地址是否为指定主机（IP地址完全一致）
        /// </summary>
        private static bool IsFromHost(EndPoint remote, string host)
        {
            IPEndPoint ep = remote as IPEndPoint;
            if (ep == null || string.IsNullOrWhiteSpace(host))
                return false;
            IPAddress addr;
            if (!IPAddress.TryParse(host.Trim(), out addr) && !IPAddress.TryParse(host.Split(':')[0].Trim(), out addr))
                return false;
            return ep.Address.Equals(addr);
        }

        /// <summary>
        /// 生成发送给OM请求的Http命令报文，将Xml协议报文装入Http的data段
        /// </summary>
        /// <param name="send"></param>
        /// <returns></returns>
        private byte[] BuildMsg(string send)
        {
            string strRe = "POST /xml HTTP/1.0";
            strRe += string.Format("\nContent-Type:text/html\nContent-Length: {0}\n\n{1}", send.Length, send);

            return Encoding.UTF8.GetBytes(strRe);
        }

        /// <summary>
        /// Decides which started servers get a message from the gateway. The part from the XML
        /// declaration on is checked, but the whole text including any prefix is passed on. Text
        /// without that exact declaration is not sent anywhere. INVITE or INCOMING goes to control
        /// servers only. Event and Cdr messages are filtered by line and flag, and anything else
        /// goes to every started server.
        /// </summary>
        private void SendtoAPIServer(string send)
        {
            Client client;
            int xmlStartLen = send.IndexOf("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            if (xmlStartLen != -1)
            {
                string xmlSend = send.Substring(xmlStartLen);
                // The checks are substring tests on the whole XML, in this order, so a message
                // containing "INVITE" anywhere takes this branch even if it is also an Event.
                if (xmlSend.Contains("INVITE") || xmlSend.Contains("INCOMING"))
                {
                    if (App.controlServer.Count > 0)
                    {
                        foreach (Server serv in App.controlServer)
                        {
                            // Servers whose StartStatus is false are skipped on every branch; each
                            // delivery makes its own Client, which gets the whole text and is
                            // connected to serv.Address.
                            if (!serv.StartStatus) continue;
                            client = new Client(send, serv);
                            client.Connect(serv.Address);
                            client = null;
                        }
                    }
                }
                else if (xmlSend.Contains("Event"))
                {
                    XmlDocument doc = new XmlDocument();
                    // With XmlResolver set to null, external entities and DTDs are not fetched
                    // while the text is loaded; malformed XML throws XmlException, which
                    // AcceptCallback logs.
                    doc.XmlResolver = null;
                    doc.LoadXml(xmlSend);
                    // The root must be named Event; the attribute named "attribute" holds the
                    // event name, which chooses one of the three routes below.
                    XmlNode rootNode = doc.SelectSingleNode("Event");

                    //取属性值
                    string eventName = rootNode.GetAttribute("attribute", "");

                    // Line-state events: an ext element with a blank id goes to every started
                    // server. Otherwise a server gets it only if one of its analog or IP
                    // extensions has that LineNum with LineStatusEvent set; trunk lists are not
                    // searched here.
                    if (eventName.Equals("BUSY") | eventName.Equals("IDLE") | eventName.Equals("ONLINE") | eventName.Equals("OFFLINE"))
                    {
                        string lineNum = rootNode.SelectSingleNode("ext").GetAttribute("id", "");
                        if (string.IsNullOrWhiteSpace(lineNum))
                        {
                            if (App.controlServer.Count > 0)
                            {
                                foreach (Server serv in App.controlServer)
                                {
                                    if (!serv.StartStatus) continue;
                                    client = new Client(send, serv);
                                    client.Connect(serv.Address);
                                    client = null;
                                }
                            }

                            if (App.MoniServers.Count > 0)
                            {
                                foreach (Server serv in App.MoniServers)
                                {
                                    if (!serv.StartStatus) continue;
                                    client = new Client(send, serv);
                                    client.Connect(serv.Address);
                                    client = null;
                                }
                            }
                        }
                        else
                        {
                            if (App.controlServer.Count > 0)
                            {
                                foreach (Server serv in App.controlServer)
                                {
                                    if (!serv.StartStatus) continue;
                                    bool isSend = false;
                                    // The two extension loops are independent; isSend stays true
                                    // once set, so a match in either list is enough.
                                    foreach (Extension item in serv.AnlogExList)
                                    {
                                        if (item.LineStatusEvent && item.LineNum.Equals(lineNum))
                                        {
                                            isSend = true;
                                            break;
                                        }
                                    }
                                    foreach (Extension item in serv.IPExList)
                                    {
                                        if (item.LineStatusEvent && item.LineNum.Equals(lineNum))
                                        {
                                            isSend = true;
                                            break;
                                        }
                                    }
                                    if (isSend)
                                    {
                                        client = new Client(send, serv);
                                        client.Connect(serv.Address);
                                        client = null;
                                    }
                                }
                            }


                            if (App.MoniServers.Count > 0)
                            {
                                foreach (Server serv in App.MoniServers)
                                {
                                    if (!serv.StartStatus) continue;
                                    bool isSend = false;
                                    foreach (Extension item in serv.AnlogExList)
                                    {
                                        if (item.LineStatusEvent && item.LineNum.Equals(lineNum))
                                        {
                                            isSend = true;
                                            break;
                                        }
                                    }
                                    foreach (Extension item in serv.IPExList)
                                    {
                                        if (item.LineStatusEvent && item.LineNum.Equals(lineNum))
                                        {
                                            isSend = true;
                                            break;
                                        }
                                    }
                                    if (isSend)
                                    {
                                        client = new Client(send, serv);
                                        client.Connect(serv.Address);
                                        client = null;
                                    }
                                }
                            }
                        }
                    }
                    else if (eventName.Equals("RING") | eventName.Equals("ALERT") | eventName.Equals("ANSWER") | eventName.Equals("ANSWERED") | eventName.Equals("BYE") | eventName.Equals("DEVERT") | eventName.Equals("TRANSIENT") | eventName.Equals("FAILED"))
                    {
                        string lineNum = rootNode.SelectSingleNode("ext").GetAttribute("id", "");
                        if (string.IsNullOrWhiteSpace(lineNum))
                        {
                            if (App.controlServer.Count > 0)
                            {
                                foreach (Server serv in App.controlServer)
                                {
                                    if (!serv.StartStatus) continue;
                                    client = new Client(send, serv);
                                    client.Connect(serv.Address);
                                    client = null;
                                }
                            }

                            if (App.MoniServers.Count > 0)
                            {
                                foreach (Server serv in App.MoniServers)
                                {
                                    if (!serv.StartStatus) continue;
                                    client = new Client(send, serv);
                                    client.Connect(serv.Address);
                                    client = null;
                                }
                            }

                        }
                        else
                        {
                            if (App.controlServer.Count > 0)
                            {
                                foreach (Server serv in App.controlServer)
                                {
                                    if (!serv.StartStatus) continue;
                                    bool isSend = false;
                                    foreach (Extension item in serv.AnlogExList)
                                    {
                                        if (item.CallStatusEvent && item.LineNum.Equals(lineNum))
                                        {
                                            isSend = true;
                                            break;
                                        }
                                    }
                                    foreach (Extension item in serv.IPExList)
                                    {
                                        if (item.CallStatusEvent && item.LineNum.Equals(lineNum))
                                        {
                                            isSend = true;
                                            break;
                                        }
                                    }
                                    if (isSend)
                                    {
                                        client = new Client(send, serv);
                                        client.Connect(serv.Address);
                                        client = null;
                                    }
                                }
                            }
                            if (App.MoniServers.Count > 0)
                            {
                                foreach (Server serv in App.MoniServers)
                                {
                                    if (!serv.StartStatus) continue;
                                    bool isSend = false;
                                    foreach (Extension item in serv.AnlogExList)
                                    {
                                        if (item.CallStatusEvent && item.LineNum.Equals(lineNum))
                                        {
                                            isSend = true;
                                            break;
                                        }
                                    }
                                    foreach (Extension item in serv.IPExList)
                                    {
                                        if (item.CallStatusEvent && item.LineNum.Equals(lineNum))
                                        {
                                            isSend = true;
                                            break;
                                        }
                                    }
                                    if (isSend)
                                    {
                                        client = new Client(send, serv);
                                        client.Connect(serv.Address);
                                        client = null;
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        if (App.controlServer.Count > 0)
                        {
                            foreach (Server serv in App.controlServer)
                            {
                                if (!serv.StartStatus) continue;
                                client = new Client(send, serv);
                                client.Connect(serv.Address);
                                client = null;
                            }
                        }
                        if (App.MoniServers.Count > 0)
                        {
                            foreach (Server serv in App.MoniServers)
                            {
                                if (!serv.StartStatus) continue;
                                client = new Client(send, serv);
                                client.Connect(serv.Address);
                                client = null;
                            }
                        }
                    }
                }
                else if (xmlSend.Contains("Cdr"))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(xmlSend);
                    XmlNode rootNode = doc.SelectSingleNode("Cdr");
                    string cpn = rootNode.GetSingleNodeText("CPN", "");
                    string cdpn = rootNode.GetSingleNodeText("CDPN", "");
                    // GetSingleNodeText gives the empty default when a child is missing; the trunk
                    // search below is skipped for a blank TrunkNumber, so trunks with an empty
                    // LineNum cannot match.
                    string trunkNum = rootNode.GetSingleNodeText("TrunkNumber", "");
                    if (App.controlServer.Count > 0)
                    {
                        foreach (Server serv in App.controlServer)
                        {
                            if (serv.StartStatus)
                            {
                                bool canSend = false;
                                if (!canSend)
                                {
                                    foreach (Extension item in serv.AnlogExList)
                                    {
                                        if (item.CallRecord)
                                        {
                                            if (item.LineNum.Equals(cpn) || item.LineNum.Equals(cdpn))
                                            {
                                                canSend = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!canSend)
                                {
                                    foreach (Extension item in serv.IPExList)
                                    {
                                        if (item.CallRecord)
                                        {
                                            if (item.LineNum.Equals(cpn) || item.LineNum.Equals(cdpn))
                                            {
                                                canSend = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Trunks are searched only when no extension matched and the
                                // record names a trunk.
                                if (!canSend && !string.IsNullOrWhiteSpace(trunkNum))
                                {
                                    foreach (Trunk item in serv.AnlogTrunkList)
                                    {
                                        if (item.CallRecord)
                                        {
                                            if (item.LineNum.Equals(trunkNum))
                                            {
                                                canSend = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!canSend && !string.IsNullOrWhiteSpace(trunkNum))
                                {
                                    foreach (Trunk item in serv.SIPTrunkList)
                                    {
                                        if (item.CallRecord)
                                        {
                                            if (item.LineNum.Equals(trunkNum))
                                            {
                                                canSend = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (canSend)
                                {
                                    client = new Client(send, serv);
                                    client.Connect(serv.Address);
                                    client = null;
                                }
                            }

                        }
                    }

                    // Monitor servers apply the same four-list Cdr filter as control servers, so
                    // either kind receives only the records for lines it has marked.
                    if (App.MoniServers.Count > 0)
                    {
                        foreach (Server serv in App.MoniServers)
                        {
                            if (serv.StartStatus)
                            {

                                bool canSend = false;
                                if (!canSend)
                                {
                                    foreach (Extension item in serv.AnlogExList)
                                    {
                                        if (item.CallRecord)
                                        {
                                            if (item.LineNum.Equals(cpn) || item.LineNum.Equals(cdpn))
                                            {
                                                canSend = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!canSend)
                                {
                                    foreach (Extension item in serv.IPExList)
                                    {
                                        if (item.CallRecord)
                                        {
                                            if (item.LineNum.Equals(cpn) || item.LineNum.Equals(cdpn))
                                            {
                                                canSend = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!canSend && !string.IsNullOrWhiteSpace(trunkNum))
                                {

                                    foreach (Trunk item in serv.AnlogTrunkList)
                                    {
                                        if (item.CallRecord)
                                        {
                                            if (item.LineNum.Equals(trunkNum))
                                            {
                                                canSend = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!canSend && !string.IsNullOrWhiteSpace(trunkNum))
                                {
                                    foreach (Trunk item in serv.SIPTrunkList)
                                    {
                                        if (item.CallRecord)
                                        {
                                            if (item.LineNum.Equals(trunkNum))
                                            {
                                                canSend = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (canSend)
                                {
                                    client = new Client(send, serv);
                                    client.Connect(serv.Address);
                                    client = null;
                                }
                            }

                        }
                    }
                }
                else
                {
                    if (App.controlServer.Count > 0)
                    {
                        foreach (Server serv in App.controlServer)
                        {
                            if (!serv.StartStatus) continue;
                            client = new Client(send, serv);
                            client.Connect(serv.Address);
                            client = null;
                        }
                    }
                    if (App.MoniServers.Count > 0)
                    {
                        foreach (Server serv in App.MoniServers)
                        {
                            if (!serv.StartStatus) continue;
                            client = new Client(send, serv);
                            client.Connect(serv.Address);
                            client = null;
                        }
                    }
                }
            }
        }




        #endregion

        /// <summary>
        /// 退出
        /// </summary>
        private void Logout()
        {
            // Saves the current port into App.Config before logging out, so it is kept along with
            // the other settings.
            App.Config.LocalPort = App.LocalPort.ToString();
            // Until the login has succeeded no servers are loaded, and saving would empty
            // Servers.xml.
            if (m_LoginDlg == null)
                SaveServers();
            //断开绑定server
            string str1 = App.Config.HttpSocketUrl;
            // HttpSocketUrl is used as the prefix with "xml?..." added directly, so it must end
            // with '/'; the same holds for every request built from it below.
            string str2 = string.Format("xml?method=gw.account.logout&pass={0}", App.serverAddr.Password);
            httpWebSocket.GetHtmlUseSocket(str1 + str2);
            // A short pause after the request; the callers pause again before they dispose the
            // tray icon or kill the process.
            Thread.Sleep(50);
        }

        /// <summary>
        /// 设置SIP server配置中设备IP配置 
        /// </summary>
        private void PUTLocalAddress()
        {
            // Any ":port" is cut from the stored address, so "host:9000" becomes "host"; pos > 0
            // keeps a text that starts with ':' as it is.
            int pos = App.serverAddr.ServerAddr.IndexOf(':');
            string addr;
            if (pos > 0)
                addr = App.serverAddr.ServerAddr.Substring(0, pos);
            else
                addr = App.serverAddr.ServerAddr;
            string str = string.Format("{0}://{1}:{2}/", ServerProtocol, addr, ServerPort);
            string str2 = string.Format("Auth?method=gw.config.set&api_server_addr={0}:{1}&pass={2}", App.localIp, App.LocalPort, GetMD5Base(App.serverAddr.Password));
            httpWebSocket.GetHtmlUseSocket(str + str2);
        }

        /// <summary>
        /// MD5 of the password's UTF-8 bytes, written as Base64; a 16-byte hash always gives 24
        /// characters, the last two being "==".
        /// </summary>
        private string GetMD5Base(string pwd)
        {
            MD5 md5 = MD5.Create();
            byte[] bytes = Encoding.UTF8.GetBytes(pwd);
            byte[] result = md5.ComputeHash(bytes, 0, bytes.Length);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// 取VoIP Server 验证地址
        /// </summary>
        private void GetVerifiAddress()
        {
            /*取VoIP Server 验证地址*/
            string str1 = App.Config.HttpSocketUrl;//http://127.0.0.1:8787/
            string str2 = string.Format("xml?method=gw.config.get&id=605&pass={0}", App.serverAddr.Password);
            httpWebSocket.GetHtmlUseSocket(str1 + str2);
            // Pauses the UI thread for 200 ms after sending; since replies are handled through
            // Dispatcher.Invoke, OnReceiveDone for this request cannot run during this pause.
            Thread.Sleep(200);
        }

        /// <summary>
        /// 设置SIP server验证地址
        /// </summary>
        private void SetVerifiAddress()
        {
            string str1 = App.Config.HttpSocketUrl;
            //http://127.0.0.1:8787/
            string str2 = string.Format("xml?method=gw.config.set&id605={0}:{1}&pass={2}", App.localIp, App.LocalPort, App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1 + str2);
            Thread.Sleep(50);

            str1 = App.Config.HttpSocketUrl;
            str2 = string.Format("xml?method=gw.config.set&id1070=1&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1 + str2);
            Thread.Sleep(50);
        }

        /// <summary>
        /// Sends the reboot request, then shows InConfiging and plays the wait storyboard ten
        /// times. The indicator is hidden when the storyboard ends or earlier when AcceptCallback
        /// sees a BOOTUP event. It touches controls, so it has to run on the UI thread.
        /// </summary>
        private void SetRestartOM()
        {
            string str1 = App.Config.HttpSocketUrl;
            string str2 = string.Format("xml?method=gw.app.reboot&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1 + str2);

            InConfiging.Visibility = System.Windows.Visibility.Visible;
            m_WaitConfigStoryboard.RepeatBehavior = new RepeatBehavior(10);
            m_WaitConfigStoryboard.Begin();

        }

        /// <summary>
        /// 获取话机和中继列表
        /// </summary>
        private void GetPhoneAndTrunk()
        {
            // A new model on each call means the lists start empty; OnReceiveDone only adds to
            // them, so entries from an earlier load are not repeated.
            App.serverModel = new Server();
            App.serverModel.RunStatus = Application.Current.FindResource("strNormal").ToString();
            App.serverModel.StartStatus = true;
            //使用 gw.config.get 和 item_id 属性获取模拟话机数量
            string str1 = App.Config.HttpSocketUrl;
            string str2 = string.Format("xml?method=gw.config.get&id=4000&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1 + str2);
            Thread.Sleep(50);

            str1 = App.Config.HttpSocketUrl;
            str2 = string.Format("xml?method=gw.config.get&id=4001&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1 + str2);
            Thread.Sleep(50);

            str1 = App.Config.HttpSocketUrl;
            str2 = string.Format("xml?method=gw.config.get&id=4020&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1 + str2);
            Thread.Sleep(50);

            str1 = App.Config.HttpSocketUrl;
            str2 = string.Format("xml?method=gw.config.get&id=4021&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1 + str2);
            Thread.Sleep(50);
        }

        /// <summary>
        /// 获取话机或中继订阅状态
        /// </summary>
        private void GetSubscriptionStatus(Server serv)
        {

            //使用 gw.config.get 和 item_id 属性获取话机监视状态
            string str1 = App.Config.HttpSocketUrl + "xml?";
            StringBuilder str2 = new StringBuilder("xml?method=gw.config.get");

            foreach (Extension item in serv.AnlogExList)
            {
                str2.AppendFormat("&line_id={0}&id=599", item.line_id);
            }

            str2.AppendFormat("&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1, str2.ToString());

            Thread.Sleep(50);
            str2 = new StringBuilder("xml?method=gw.config.get");
            foreach (Trunk item in serv.AnlogTrunkList)
            {
                str2.AppendFormat("&line_id={0}&id=599", item.line_id);
            }
            str2.AppendFormat("&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1, str2.ToString());
            Thread.Sleep(50);


            str2 = new StringBuilder("xml?method=gw.config.get");

            foreach (Extension item in serv.IPExList)
            {
                str2.AppendFormat("&line_id={0}&id=599", item.line_id);
            }

            str2.AppendFormat("&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1, str2.ToString());

            Thread.Sleep(50);
            str2 = new StringBuilder("xml?method=gw.config.get");
            foreach (Trunk item in serv.SIPTrunkList)
            {
                str2.AppendFormat("&line_id={0}&id=599", item.line_id);
            }
            str2.AppendFormat("&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1, str2.ToString());
            Thread.Sleep(50);

        }
        /// <summary>
        /// 设置话机或中继订阅状态
        /// </summary>
        private void SetSubscriptionStatus(Server serv)
        {

            //使用 gw.config.set 和 item_id 属性设置话机监视状态
            string str1 = App.Config.HttpSocketUrl + "xml?";
            StringBuilder str2 = new StringBuilder("xml?method=gw.config.set");

            foreach (Extension item in serv.AnlogExList)
            {
                str2.AppendFormat("&line_id={0}&id599=0x00000007", item.line_id);
            }

            str2.AppendFormat("&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1, str2.ToString());

            Thread.Sleep(50);
            str2 = new StringBuilder("xml?method=gw.config.set");
            foreach (Extension item in serv.IPExList)
            {
                str2.AppendFormat("&line_id={0}&id599=0x00000007", item.line_id);
            }

            str2.AppendFormat("&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(str1, str2.ToString());

            Thread.Sleep(50);
            // The branch depends on App.controlServer, not on the serv argument, so the
            // App.serverModel passed when the list is empty always takes the base-value branch.
            if (App.controlServer.Count > 0)
            {
                str2 = new StringBuilder("xml?method=gw.config.set");
                foreach (Trunk item in serv.AnlogTrunkList)
                {
                    string subStatus;

                    if (item.PreAnswer && item.PostAnswer)
                    {
                        subStatus = "0x00000037";
                    }
                    else if (item.PreAnswer)
                    {
                        subStatus = "0x00000017";
                    }
                    else if (item.PostAnswer)
                    {
                        subStatus = "0x00000027";
                    }
                    else
                    {
                        subStatus = "0x00000007";
                    }
                    str2.AppendFormat("&line_id={0}&id599={1}", item.line_id, subStatus);
                }
                str2.AppendFormat("&pass={0}", App.serverAddr.Password);

                httpWebSocket.GetHtmlUseSocket(str1, str2.ToString());
                Thread.Sleep(50);
                str2 = new StringBuilder("xml?method=gw.config.set");
                foreach (Trunk item in serv.SIPTrunkList)
                {
                    string subStatus;

                    if (item.PreAnswer && item.PostAnswer)
                    {
                        subStatus = "0x00000037";
                    }
                    else if (item.PreAnswer)
                    {
                        subStatus = "0x00000017";
                    }
                    else if (item.PostAnswer)
                    {
                        subStatus = "0x00000027";
                    }
                    else
                    {
                        subStatus = "0x00000007";
                    }
                    str2.AppendFormat("&line_id={0}&id599={1}", item.line_id, subStatus);
                }
                str2.AppendFormat("&pass={0}", App.serverAddr.Password);

                httpWebSocket.GetHtmlUseSocket(str1, str2.ToString());
                Thread.Sleep(50);
                return;
            }
            else
            {

                str2 = new StringBuilder("xml?method=gw.config.set");
                foreach (Trunk item in serv.AnlogTrunkList)
                {

                    str2.AppendFormat("&line_id={0}&id599=0x00000007", item.line_id);
                }

                str2.AppendFormat("&pass={0}", App.serverAddr.Password);

                httpWebSocket.GetHtmlUseSocket(str1, str2.ToString());

                Thread.Sleep(50);
                str2 = new StringBuilder("xml?method=gw.config.set");
                foreach (Trunk item in serv.SIPTrunkList)
                {
                    str2.AppendFormat("&line_id={0}&id599=0x00000007", item.line_id);
                }

                str2.AppendFormat("&pass={0}", App.serverAddr.Password);

                httpWebSocket.GetHtmlUseSocket(str1, str2.ToString());

                Thread.Sleep(50);
            }

        }

        /// <summary>
        /// 异步调用错误
        /// </summary>
        /// <param name="str"></param>
        private void OnReceiveError(string str)
        {
            // Errors are only logged; no state changes, so a failed list request leaves that list
            // of App.serverModel empty.
            App.log.Debug("ReceiveError:" + str);
        }

        /// <summary>
        /// 异步调用成功
        /// </summary>
        /// <param name="xml"></param>
        private void OnReceiveDone(string xml)
        {
            App.log.Debug("ReceiveDone:" + xml);

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlNode rootNode = doc.SelectSingleNode("rsp");

            //取属性值
            string statVal = rootNode.GetAttribute("stat", "");

            if ((statVal.Equals("ok")) && (rootNode.SelectSingleNode("config") != null))
            {
                // Only the first item under config decides which branch runs; the 599 branch then
                // walks all of that item's siblings.
                XmlNode configNode = rootNode.SelectSingleNode("config").SelectSingleNode("item");

                if (configNode != null)
                {
                    string idVal = configNode.GetAttribute("id", "").Trim();
                    if (idVal.Equals("605"))
                    {
                        ServerAddress = configNode.GetAttribute("value", "").Trim();
                        // Only an exact match with this literal turns on App.IslinkMccs and sends
                        // PUTLocalAddress on 8787/http; any other value leads to SetVerifiAddress,
                        // which writes this program's own address into item 605.
                        if (ServerAddress.Equals("127.0.0.1:8989"))
                        {
                            App.IslinkMccs = true;
                            ServerPort = 8787;
                            ServerProtocol = "http";
                            PUTLocalAddress();
                        }
                        else
                        {
                            SetVerifiAddress();
                        }

                    }
                    else if (idVal.Equals("4000"))
                    {
                        // Each child's text has the form "prefix-id/line_id/LineNum": "x-3/12/201"
                        // gives id "3", line_id "12" and LineNum "201". Text without a '-' in the
                        // first part or with fewer than three '/' parts throws
                        // IndexOutOfRangeException and ends the handling of the reply.
                        XmlNodeList list = configNode.ChildNodes;

                        //添加话机数据元素
                        foreach (XmlNode xn in list)
                        {
                            Extension ext = new Extension();
                            string[] parts = xn.InnerText.Split('/');
                            ext.id = parts[0].Split('-')[1];
                            ext.line_id = parts[1];
                            ext.LineNum = parts[2];

                            // Entries are appended, so a second reply for the same item adds them
                            // again unless GetPhoneAndTrunk has replaced the model in between.
                            App.serverModel.AnlogExList.Add(ext);
                        }
                    }
                    else if (idVal.Equals("4001"))
                    {
                        XmlNodeList list = configNode.ChildNodes;

                        //添加中继数据元素
                        foreach (XmlNode xn in list)
                        {
                            Trunk trunk = new Trunk();
                            string[] parts = xn.InnerText.Split('/');
                            trunk.id = parts[0].Split('-')[1];
                            trunk.line_id = parts[1];
                            trunk.LineNum = parts[2];

                            // Analog trunks use the same three-part text format as extensions,
                            // split the same way.
                            App.serverModel.AnlogTrunkList.Add(trunk);
                        }
                    }
                    else if (idVal.Equals("4020"))
                    {
                        XmlNodeList list = configNode.ChildNodes;

                        //添加话机数据元素
                        foreach (XmlNode xn in list)
                        {
                            Extension ext = new Extension();
                            string[] parts = xn.InnerText.Split('/');
                            ext.id = parts[0].Split('-')[1];
                            ext.line_id = parts[1];
                            ext.LineNum = parts[2];

                            // Same text format as item 4000, but added to the IP extension list.
                            App.serverModel.IPExList.Add(ext);
                        }
                    }
                    else if (idVal.Equals("4021"))
                    {
                        XmlNodeList list = configNode.ChildNodes;

                        //添加中继数据元素
                        foreach (XmlNode xn in list)
                        {
                            Trunk trunk = new Trunk();
                            string[] parts = xn.InnerText.Split('/');
                            trunk.id = parts[0].Split('-')[1];
                            trunk.line_id = parts[1];
                            trunk.LineNum = parts[2];

                            // Last of the four list replies; only here are the saved servers
                            // loaded, which is why the other lists need to be present in
                            // App.serverModel first.
                            App.serverModel.SIPTrunkList.Add(trunk);
                        }

                        // LoadServers builds each saved server from the now filled
                        // App.serverModel, and the counters store the free slots. One control
                        // server and ten monitors are allowed, so 0 control and 3 monitor servers
                        // give 1 and 7.
                        LoadServers();
                        App.controlServerNum = 1 - App.controlServer.Count;
                        App.monitorServerNum = 10 - App.MoniServers.Count;
                        if (App.controlServerNum <= 0)
                        {
                            btnAdd1.IsEnabled = false;
                        }
                        if (App.monitorServerNum <= 0)
                        {
                            btnAdd2.IsEnabled = false;
                        }

                        // IDs are renumbered so that the settings and delete buttons find the
                        // loaded servers by position.
                        UpdateServerNum();
                        // The subscription query uses App.serverModel's lists, which by now hold
                        // all four reply types.
                        GetSubscriptionStatus(App.serverModel);
                    }
                    else if (idVal.Equals("599"))
                    {
                        App.log.Debug("Get SubscriptionStatus Done");

                        // Each item value is expected to start with eight characters before the
                        // hex digits that matter: "0x00000037" gives "37", which is 0x37, and 0x37
                        // & 0x30 is 0x30, so the loop logs and stops. A value shorter than eight
                        // characters makes Substring throw; a parse failure leaves iStatus at 0.
                        XmlNodeList list = configNode.ParentNode.ChildNodes;
                        foreach (XmlNode xn in list)
                        {
                            string status = xn.GetAttribute("value", "").Trim();
                            string hStatus = status.Substring(8);
                            int iStatus = 0;
                            try
                            {
                                iStatus = Convert.ToInt32(hStatus, 16);

                            }
                            catch (System.Exception err)
                            {
                                App.log.Debug(err);
                            }
                            // Bits 0x30 are the two bits that SetSubscriptionStatus adds for
                            // PreAnswer and PostAnswer; the first line found with either bit set
                            // ends the scan.
                            if ((iStatus & 0x30) > 0)
                            {
                                App.log.Debug("IsControlServer");
                                break;
                            }
                        }

                    }
                }
            }
            else if (statVal.Equals("restart"))
            {
                // Makes the next start in btnEnable_Click ask whether to reboot the gateway.
                App.IsRestartOM = false;
            }
        }


        /// <summary>
        /// Writes every extension and trunk of the server to the debug log, in the order analog
        /// extensions, IP extensions, analog trunks, SIP trunks.
        /// </summary>
        private void printExtensionTrunk(Server serv)
        {
            foreach (Extension ext in serv.AnlogExList)
            {
                App.log.Debug(ext.ToString());
            }
            foreach (Extension ext in serv.IPExList)
            {
                App.log.Debug(ext.ToString());
            }

            foreach (Trunk trunk in serv.AnlogTrunkList)
            {
                App.log.Debug(trunk.ToString());
            }

            foreach (Trunk trunk in serv.SIPTrunkList)
            {
                App.log.Debug(trunk.ToString());
            }
        }

        /// <summary>
        /// ServerID is each server's 1-based position in its list. The buttons' CommandParameter is
        /// used as ServerID - 1 to index the lists, so this must run after any insert or removal.
        /// </summary>
        private void UpdateServerNum()
        {
            //新增控制服务器
            for (int i = 0; i < App.controlServer.Count; i++)
            {
                App.controlServer[i].ServerID = i + 1;
            }

            foreach (Server serv in App.MoniServers)
            {
                serv.ServerID = App.MoniServers.IndexOf(serv) + 1;
            }
        }

        private void btnSettings1_Click(object sender, RoutedEventArgs e)
        {

            //获取按钮的text值
            Button thisBtn = sender as Button;

            // Convert.ToInt32 turns the bound parameter into the 1-based ServerID, and subtracting
            // one gives the index in App.controlServer.
            int IdServer = Convert.ToInt32(thisBtn.CommandParameter);
            //打开服务器设置界面
            ServerconfigDlg serverconfigDlg = new ServerconfigDlg(IdServer - 1, true);
            serverconfigDlg.Show();
        }

        private void btnDelete1_Click(object sender, RoutedEventArgs e)
        {
            //获取按钮的text值
            Button thisBtn = sender as Button;

            // The parameter becomes an index with - 1; removing frees one control slot, and the
            // add button is enabled again.
            int IdServer = Convert.ToInt32(thisBtn.CommandParameter);
            //删除服务器
            App.controlServer.RemoveAt(IdServer - 1);
            App.controlServerNum++;
            btnAdd1.IsEnabled = true;
        }

        private void btnDelete2_Click(object sender, RoutedEventArgs e)
        {
            // Renumbering first makes the button's ID match the current positions. After the
            // removal, the remaining servers are renumbered: with IDs 1, 2 and 3, deleting 2
            // removes index 1 and leaves IDs 1 and 2.
            UpdateServerNum();
            //获取按钮的text值
            Button thisBtn = sender as Button;

            int IdServer = Convert.ToInt32(thisBtn.CommandParameter);
            //删除服务器
            App.MoniServers.RemoveAt(IdServer - 1);
            App.monitorServerNum++;
            btnAdd2.IsEnabled = true;
            UpdateServerNum();
        }

        private void btnSettings2_Click(object sender, RoutedEventArgs e)
        {
            Button thisBtn = sender as Button;

            // Same ServerID-to-index conversion as btnSettings1_Click, with false to open the
            // server in the monitor list.
            int IdServer = Convert.ToInt32(thisBtn.CommandParameter);
            //打开服务器设置界面
            ServerconfigDlg serverconfigDlg = new ServerconfigDlg(IdServer - 1, false);
            serverconfigDlg.Show();

        }

        private void Grid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the selection in both server lists.
            this.lstControlSever.SelectedItems.Clear();
            this.lstViewSever.SelectedItems.Clear();
        }

        /// <summary>
        /// Rewrites Servers.xml in the application folder with one Server element per control and
        /// then per monitor server. Each line is stored only by its position as "1;0;1;0" for
        /// LineStatusEvent, CallStatusEvent, CallRecord and DTMFEvent. Trunks add PreAnswer and
        /// PostAnswer as fifth and sixth fields. LoadServers reads the flags back by the same
        /// positions; errors are logged and not rethrown.
        /// </summary>
        private void SaveServers()
        {
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "\\Servers.xml";

                XmlDocument document = new XmlDocument();
                //创建xml声明部分
                document.CreateXmlDeclaration("1.0", "utf-8", "yes");

                XmlElement rootEle = document.CreateElement("Servers");
                document.AppendChild(rootEle);

                // Control servers are written first, so the file lists them before the monitors;
                // LoadServers sorts them again by IsControl.
                if (App.controlServer.Count > 0)
                {
                    foreach (Server serv in App.controlServer)
                    {
                        //增加<Server>节点
                        XmlElement childServerEle = document.CreateElement("Server");
                        //增加<Server>标签的子标签<IsControl></IsControl>,并写入内容
                        XmlElement IsControlEle = document.CreateElement("IsControl");
                        IsControlEle.InnerText = serv.IsControl ? "1" : "0";
                        //增加<Server>标签的子标签<Name></Name>,并写入内容
                        XmlElement NameEle = document.CreateElement("Name");
                        NameEle.InnerText = serv.Name;
                        //增加<Server>标签的子标签<Address></Address>,并写入内容
                        XmlElement AddressEle = document.CreateElement("Address");
                        AddressEle.InnerText = serv.Address;
                        //增加<Server>标签的子标签<CallerAuthority></CallerAuthority>,并写入内容
                        XmlElement CallerAuthorityEle = document.CreateElement("CallAuthority");
                        CallerAuthorityEle.InnerText = serv.CallAuthority ? "1" : "0";

                        childServerEle.AppendChild(IsControlEle);
                        childServerEle.AppendChild(NameEle);
                        childServerEle.AppendChild(AddressEle);
                        childServerEle.AppendChild(CallerAuthorityEle);

                        //模拟话机列表
                        XmlElement AnlogExListEle = document.CreateElement("AnlogExList");

                        foreach (Extension item in serv.AnlogExList)
                        {
                            XmlElement LineEle = document.CreateElement("Line");
                            // No line id or number is written, only the flags, so the meaning of
                            // each Line element depends on the device reporting its lines in the
                            // same order.
                            LineEle.InnerText = string.Format("{0};{1};{2};{3}", item.LineStatusEvent ? "1" : "0", item.CallStatusEvent ? "1" : "0", item.CallRecord ? "1" : "0", item.DTMFEvent ? "1" : "0");
                            AnlogExListEle.AppendChild(LineEle);
                        }
                        childServerEle.AppendChild(AnlogExListEle);

                        //IP话机列表
                        XmlElement IPExListEle = document.CreateElement("IPExList");

                        foreach (Extension item in serv.IPExList)
                        {
                            XmlElement LineEle = document.CreateElement("Line");
                            LineEle.InnerText = string.Format("{0};{1};{2};{3}", item.LineStatusEvent ? "1" : "0", item.CallStatusEvent ? "1" : "0", item.CallRecord ? "1" : "0", item.DTMFEvent ? "1" : "0");
                            IPExListEle.AppendChild(LineEle);
                        }
                        childServerEle.AppendChild(IPExListEle);

                        //模拟中继列表
                        XmlElement AnlogTrunkListEle = document.CreateElement("AnlogTrunkList");

                        foreach (Trunk item in serv.AnlogTrunkList)
                        {
                            XmlElement LineEle = document.CreateElement("Line");
                            LineEle.InnerText = string.Format("{0};{1};{2};{3};{4};{5}", item.LineStatusEvent ? "1" : "0", item.CallStatusEvent ? "1" : "0", item.CallRecord ? "1" : "0", item.DTMFEvent ? "1" : "0", item.PreAnswer ? "1" : "0", item.PostAnswer ? "1" : "0");
                            AnlogTrunkListEle.AppendChild(LineEle);
                        }
                        childServerEle.AppendChild(AnlogTrunkListEle);

                        //SIP中继列表
                        XmlElement SIPTrunkListEle = document.CreateElement("SIPTrunkList");

                        foreach (Trunk item in serv.SIPTrunkList)
                        {
                            XmlElement LineEle = document.CreateElement("Line");
                            LineEle.InnerText = string.Format("{0};{1};{2};{3};{4};{5}", item.LineStatusEvent ? "1" : "0", item.CallStatusEvent ? "1" : "0", item.CallRecord ? "1" : "0", item.DTMFEvent ? "1" : "0", item.PreAnswer ? "1" : "0", item.PostAnswer ? "1" : "0");
                            SIPTrunkListEle.AppendChild(LineEle);
                        }
                        childServerEle.AppendChild(SIPTrunkListEle);

                        rootEle.AppendChild(childServerEle);
                    }
                }


                if (App.MoniServers.Count > 0)
                {
                    foreach (Server serv in App.MoniServers)
                    {
                        //增加<Server>节点
                        XmlElement childServerEle = document.CreateElement("Server");
                        //增加<Server>标签的子标签<IsControl></IsControl>,并写入内容
                        XmlElement IsControlEle = document.CreateElement("IsControl");
                        IsControlEle.InnerText = serv.IsControl ? "1" : "0";
                        //增加<Server>标签的子标签<Name></Name>,并写入内容
                        XmlElement NameEle = document.CreateElement("Name");
                        NameEle.InnerText = serv.Name;
                        //增加<Server>标签的子标签<Address></Address>,并写入内容
                        XmlElement AddressEle = document.CreateElement("Address");
                        AddressEle.InnerText = serv.Address;
                        //增加<Server>标签的子标签<CallerAuthority></CallerAuthority>,并写入内容
                        XmlElement CallerAuthorityEle = document.CreateElement("CallAuthority");
                        CallerAuthorityEle.InnerText = serv.CallAuthority ? "1" : "0";

                        childServerEle.AppendChild(IsControlEle);
                        childServerEle.AppendChild(NameEle);
                        childServerEle.AppendChild(AddressEle);
                        childServerEle.AppendChild(CallerAuthorityEle);
                        //模拟话机列表
                        XmlElement AnlogExListEle = document.CreateElement("AnlogExList");

                        foreach (Extension item in serv.AnlogExList)
                        {
                            XmlElement LineEle = document.CreateElement("Line");
                            LineEle.InnerText = string.Format("{0};{1};{2};{3}", item.LineStatusEvent ? "1" : "0", item.CallStatusEvent ? "1" : "0", item.CallRecord ? "1" : "0", item.DTMFEvent ? "1" : "0");
                            AnlogExListEle.AppendChild(LineEle);
                        }
                        childServerEle.AppendChild(AnlogExListEle);

                        //IP话机列表
                        XmlElement IPExListEle = document.CreateElement("IPExList");

                        foreach (Extension item in serv.IPExList)
                        {
                            XmlElement LineEle = document.CreateElement("Line");
                            LineEle.InnerText = string.Format("{0};{1};{2};{3}", item.LineStatusEvent ? "1" : "0", item.CallStatusEvent ? "1" : "0", item.CallRecord ? "1" : "0", item.DTMFEvent ? "1" : "0");
                            IPExListEle.AppendChild(LineEle);
                        }
                        childServerEle.AppendChild(IPExListEle);

                        //模拟中继列表
                        XmlElement AnlogTrunkListEle = document.CreateElement("AnlogTrunkList");

                        foreach (Trunk item in serv.AnlogTrunkList)
                        {
                            XmlElement LineEle = document.CreateElement("Line");
                            LineEle.InnerText = string.Format("{0};{1};{2};{3};{4};{5}", item.LineStatusEvent ? "1" : "0", item.CallStatusEvent ? "1" : "0", item.CallRecord ? "1" : "0", item.DTMFEvent ? "1" : "0", item.PreAnswer ? "1" : "0", item.PostAnswer ? "1" : "0");
                            AnlogTrunkListEle.AppendChild(LineEle);
                        }
                        childServerEle.AppendChild(AnlogTrunkListEle);

                        //SIP中继列表
                        XmlElement SIPTrunkListEle = document.CreateElement("SIPTrunkList");

                        foreach (Trunk item in serv.SIPTrunkList)
                        {
                            XmlElement LineEle = document.CreateElement("Line");
                            LineEle.InnerText = string.Format("{0};{1};{2};{3};{4};{5}", item.LineStatusEvent ? "1" : "0", item.CallStatusEvent ? "1" : "0", item.CallRecord ? "1" : "0", item.DTMFEvent ? "1" : "0", item.PreAnswer ? "1" : "0", item.PostAnswer ? "1" : "0");
                            SIPTrunkListEle.AppendChild(LineEle);
                        }
                        childServerEle.AppendChild(SIPTrunkListEle);

                        rootEle.AppendChild(childServerEle);
                    }
                }


                // The file is written only after the whole document has been built, so an
                // exception while building leaves the earlier file as it was.
                document.Save(path);
            }
            catch (System.Exception err)
            {
                App.log.Error(err);
            }

        }

        /// <summary>
        /// 加载服务器配置
        /// </summary>
        private void LoadServers()
        {
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "\\Servers.xml";
                if (File.Exists(path))
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.Load(path);

                    // A root not named Servers makes root null and throws; the catch logs it and
                    // nothing is loaded.
                    XmlNode root = document.SelectSingleNode("Servers");
                    //读取根节点下的每一个Server子节点
                    if (root.HasChildNodes)
                    {
                        XmlNodeList ServerList = root.ChildNodes;
                        foreach (XmlNode ServerNode in ServerList)
                        {
                            Server serv = App.Copy<Server>(App.serverModel);
                            //获取IsControl的值
                            serv.IsControl = XmlExtend.GetSingleNodeText(ServerNode, "IsControl", "").Equals("1") ? true : false;
                            //获取Name的值
                            serv.Name = XmlExtend.GetSingleNodeText(ServerNode, "Name", "");
                            //获取Address的值
                            serv.Address = XmlExtend.GetSingleNodeText(ServerNode, "Address", "");
                            //获取CallerAuthority的值
                            serv.CallAuthority = XmlExtend.GetSingleNodeText(ServerNode, "CallAuthority", "").Equals("1") ? true : false;

                            //获取AnlogExList的值
                            XmlNodeList AnlogExListNode = ServerNode.SelectSingleNode("AnlogExList").ChildNodes;
                            for (int i = 0; i < serv.AnlogExList.Count && i < AnlogExListNode.Count; i++)
                            {
                                // A Line with fewer than four fields (six for trunks) throws
                                // IndexOutOfRangeException and also ends the load.
                                string[] array = AnlogExListNode[i].InnerText.Split(';');
                                serv.AnlogExList[i].LineStatusEvent = array[0].Equals("1") ? true : false;
                                serv.AnlogExList[i].CallStatusEvent = array[1].Equals("1") ? true : false;
                                serv.AnlogExList[i].CallRecord = array[2].Equals("1") ? true : false;
                                serv.AnlogExList[i].DTMFEvent = array[3].Equals("1") ? true : false;

                            }
                            //获取IPExList的值
                            XmlNodeList IPExListNode = ServerNode.SelectSingleNode("IPExList").ChildNodes;
                            for (int i = 0; i < serv.IPExList.Count && i < IPExListNode.Count; i++)
                            {
                                string[] array = IPExListNode[i].InnerText.Split(';');
                                serv.IPExList[i].LineStatusEvent = array[0].Equals("1") ? true : false;
                                serv.IPExList[i].CallStatusEvent = array[1].Equals("1") ? true : false;
                                serv.IPExList[i].CallRecord = array[2].Equals("1") ? true : false;
                                serv.IPExList[i].DTMFEvent = array[3].Equals("1") ? true : false;
                            }

                            //获取AnlogTrunkList的值
                            XmlNodeList AnlogTrunkListNode = ServerNode.SelectSingleNode("AnlogTrunkList").ChildNodes;
                            for (int i = 0; i < serv.AnlogTrunkList.Count && i < AnlogTrunkListNode.Count; i++)
                            {
                                string[] array = AnlogTrunkListNode[i].InnerText.Split(';');
                                serv.AnlogTrunkList[i].LineStatusEvent = array[0].Equals("1") ? true : false;
                                serv.AnlogTrunkList[i].CallStatusEvent = array[1].Equals("1") ? true : false;
                                serv.AnlogTrunkList[i].CallRecord = array[2].Equals("1") ? true : false;
                                serv.AnlogTrunkList[i].DTMFEvent = array[3].Equals("1") ? true : false;

                                serv.AnlogTrunkList[i].PreAnswer = array[4].Equals("1") ? true : false;
                                serv.AnlogTrunkList[i].PostAnswer = array[5].Equals("1") ? true : false;
                            }
                            //获取SIPTrunkList的值
                            XmlNodeList SIPTrunkListNode = ServerNode.SelectSingleNode("SIPTrunkList").ChildNodes;
                            for (int i = 0; i < serv.SIPTrunkList.Count && i < SIPTrunkListNode.Count; i++)
                            {
                                string[] array = SIPTrunkListNode[i].InnerText.Split(';');
                                serv.SIPTrunkList[i].LineStatusEvent = array[0].Equals("1") ? true : false;
                                serv.SIPTrunkList[i].CallStatusEvent = array[1].Equals("1") ? true : false;
                                serv.SIPTrunkList[i].CallRecord = array[2].Equals("1") ? true : false;
                                serv.SIPTrunkList[i].DTMFEvent = array[3].Equals("1") ? true : false;
                                serv.SIPTrunkList[i].PreAnswer = array[4].Equals("1") ? true : false;
                                serv.SIPTrunkList[i].PostAnswer = array[5].Equals("1") ? true : false;
                            }

                            // Enforces the limits of one control server and ten monitor servers;
                            // further saved servers of either kind are dropped.
                            if (serv.IsControl)
                            {
                                if (App.controlServer.Count < 1)
                                {
                                    App.controlServer.Add(serv);
                                }
                            }
                            else
                            {
                                if (App.MoniServers.Count < 10)
                                {
                                    App.MoniServers.Add(serv);
                                }
                            }
                        }  

                    }

                }
            }
            catch (System.Exception err)
            {
                App.log.Error(err);
            }
        }

        private void m_WaitConfigStoryboard_Completed(object sender, EventArgs e)
        {
            // Runs after the tenth repeat requested by SetRestartOM, even if no BOOTUP event has
            // arrived.
            InConfiging.Visibility = System.Windows.Visibility.Hidden;
        }






    }
}
