/*
 * Walks the user through a numbered setup wizard whose position is kept in App.currentWizardStep.
 * First it binds a local port and reads the gateway's configured address (item 605). Next it
 * decides whether to take that address over and optionally restarts the gateway. Finally it adds
 * control or monitor servers to App.controlServer and App.MoniServers. Every request goes through
 * one HttpWebSocket, and replies come back through its ReceiveDone and ReceiveError callbacks,
 * which run on the UI thread. OnReceiveDone fills App.serverModel's line lists, ServerAddress and
 * IsControlServer, which later steps read. btnNextStep_Click and btnBackStep_Click switch on the
 * step number and swap which panel is visible.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Xml.XPath;
using System.IO;

using APIMid.Model;
using APIMid.Utils;

using System.Windows.Media.Animation;


namespace APIMid
{
    /// <summary>
    /// SettingsWizardDlg.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsWizardDlg : Window
    {
        /// <summary>
        /// Wait animation taken from the window resource "StoryWaitConfig". SetRestartOM replays
        /// it. When it completes, its handler either hides the in-progress overlay or closes the
        /// window, depending on IsReStartOM.
        /// </summary>
        private Storyboard m_WaitConfigStoryboard;

        /// <summary>
        /// The one request channel used by every send method. It is created in Window_Loaded, so
        /// none of the send methods can run before the window has loaded.
        /// </summary>
        HttpWebSocket httpWebSocket;
        /// <summary>
        /// Value of gateway item 605 as a "host:port" string; step 2 compares the part before the
        /// first colon with App.localIp. It stays empty until that reply arrives, and step 2 treats
        /// empty like the local address.
        /// </summary>
        string ServerAddress = "";
        /// <summary>
        /// Server being built. Step 3 sets it to a copy of App.serverModel when taking over, and
        /// step 6 sets it on each pass. Steps 7 to 10 then fill its fields one by one. Step 4 reads
        /// it only when IsRemoveServer is set, and step 3 has assigned it in that case.
        /// </summary>
        Server newServ;

        /// <summary>
        /// The step 3 radio choice (rdoRmoveServer). It also decides whether 599 replies are
        /// inspected at all.
        /// </summary>
        bool IsRemoveServer;
        /// <summary>
        /// Set to true in OnReceiveDone when a 599 reply value has a bit of 0x30 set. Nothing in
        /// this file sets it back to false.
        /// </summary>
        bool IsControlServer;
        /// <summary>
        /// Set when the user chooses an immediate restart in step 4. The storyboard's Completed
        /// handler reads it to choose between hiding the overlay and closing the window.
        /// </summary>
        bool IsReStartOM;
        bool IsNeeHau;

        public SettingsWizardDlg()
        {
            // Only builds the XAML tree; wizard state and the first requests are set up in
            // Window_Loaded.
            InitializeComponent();
        }

        //初始化
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.log.Debug("SettingsWizardDlg Loaded");
            m_WaitConfigStoryboard = (Storyboard)Resources["StoryWaitConfig"];
            // The handler is attached once here, so every later Begin of the same storyboard
            // reports to it.
            m_WaitConfigStoryboard.Completed += new EventHandler(m_WaitConfigStoryboard_Completed);

            // Window_Unloaded also resets this to 1, so a reopened wizard always starts on the
            // port page.
            App.currentWizardStep = 1;

            httpWebSocket = new HttpWebSocket();
            // Dispatcher.Invoke runs the handler on the window's thread and blocks the caller
            // until it returns, so the handlers can touch controls and the fields read by the
            // click handlers.
            httpWebSocket.ReceiveError = str =>
            {
                this.Dispatcher.Invoke(new Action<string>(OnReceiveError), str);
            };

            httpWebSocket.ReceiveDone = str =>
            {
                this.Dispatcher.Invoke(new Action<string>(OnReceiveDone), str);
            };

            
            // Pre-fills the port box with the current App.LocalPort; PortBind parses it back on
            // the first Next.
            txtBoxLocalPort.Text = App.LocalPort.ToString();

            // GetPhoneAndTrunk replaces App.serverModel before its queries go out, so the parsed
            // lines land in the new object. Step 3 later copies that object, and the copy holds
            // only the lines whose replies have arrived by then.
            GetPhoneAndTrunk();
            // The reply to this request sets ServerAddress, which step 2 checks.
            GetVerifiAddress();

        }

        /// <summary>
        /// 标题栏-关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The title-bar close button only shows the confirm overlay; btnOK_Click closes the
            // window and btnCancel_Click hides the overlay again.
            CloseWizard.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 标题栏-最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMinDlg_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 拖动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is valid only while the left button is down, and WPF throws if it is called
            // otherwise.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }

        }


        /// <summary>
        /// 配置导航条 - 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBackStep_Click(object sender, RoutedEventArgs e)
        {
            // Each case sets the previous step number and swaps panels back. Going back never
            // sends anything to the gateway, so requests already sent in earlier steps stay in
            // effect.
            switch (App.currentWizardStep)
            {
                case 1:
                    break;
                // Restores the step 1 layout: the Back button is hidden, and the close button and
                // Next button margins return to what step 1 used.
                case 2:    //第二步 OM接入到M 
                    App.currentWizardStep = 1;
                    OMJiont.Visibility = Visibility.Collapsed;
                    LocalPortConfig.Visibility = Visibility.Visible;
                    btnBackStep.Visibility = Visibility.Collapsed;

                    btnNextStep.Margin = new Thickness(10, 5, 130, 15);
                    btnCloseWizard.Margin = new Thickness(10, 5, 20, 15);
                    btnCloseWizard.Visibility = Visibility.Visible;
                    txtBlock1.Visibility = Visibility.Collapsed;
                    break;
                // Steps 2 and 3 share the OMJiont panel, so going back only restores the step 2
                // text and hides the two radio buttons.
                case 3:     //第三步 M的服务状态显示 
                    App.currentWizardStep = 2;
                    txtBlock2.Text = Application.Current.FindResource("strRemd43").ToString();
                    rdoRmoveServer.Visibility = Visibility.Collapsed;
                    rdoDropServer.Visibility = Visibility.Collapsed;
                    break;
                // Returns to step 2 rather than 3, so the next Next click runs the address check
                // again.
                case 4:     //第四步 OM接入到M完成
                    App.currentWizardStep = 2;
                    OMJiontComplet.Visibility = Visibility.Collapsed;
                    OMJiont.Visibility = Visibility.Visible;

                    txtBlock2.Text = Application.Current.FindResource("strRemd43").ToString();
                    rdoRmoveServer.Visibility = Visibility.Collapsed;
                    rdoDropServer.Visibility = Visibility.Collapsed;
                    break;
                case 5:     //第五步 添加或者关闭服务器引导页
                    App.currentWizardStep = 4;
                    AddServerorStop.Visibility = Visibility.Collapsed;
                    OMJiontComplet.Visibility = Visibility.Visible;

                    // These margins match the layout used on step 4, which shows no Finish button.
                    btnBackStep.Margin = new Thickness(10, 5, 130, 15);
                    btnNextStep.Margin = new Thickness(10, 5, 20, 15);
                    btnFinishWizard.Visibility = Visibility.Collapsed;
                    break;
                case 6:     //第六步 选择服务器类型
                    App.currentWizardStep = 5;
                    SelectServerType.Visibility = Visibility.Collapsed;
                    AddServerorStop.Visibility = Visibility.Visible;

                    // Restores the three-button layout of step 5, including the Finish button.
                    btnBackStep.Margin = new Thickness(10, 5, 240, 15);
                    btnNextStep.Margin = new Thickness(10, 5, 130, 15);
                    btnFinishWizard.Visibility = Visibility.Visible;
                    break;
                case 7:     //第七步 配置服务器地址
                    App.currentWizardStep = 6;
                    ServerAddressConfig.Visibility = Visibility.Collapsed;
                    SelectServerType.Visibility = Visibility.Visible;
                    break;
                case 8:     //第八步 配置服务器名称
                    App.currentWizardStep = 7;
                    ServerNameConfig.Visibility = Visibility.Collapsed;
                    ServerAddressConfig.Visibility = Visibility.Visible;
                    break;
                case 9:     //第九步 配置OpenAPI状态是否生效
                    App.currentWizardStep = 8;
                    OpenAPISwitch.Visibility = Visibility.Collapsed;
                    ServerNameConfig.Visibility = Visibility.Visible;
                    break;
                case 10:     //第十步 配置服务器是否允许外-外呼行为
                    App.currentWizardStep = 9;
                    OuterToOuterConfig.Visibility = Visibility.Collapsed;
                    OpenAPISwitch.Visibility = Visibility.Visible;
                    break;
                // Only the counter moves; no panel changes. The Back button is collapsed when step
                // 11 is entered.
                case 11:    //第十一步 配置完成
                    App.currentWizardStep = 10;
                    break;
            }
        }

        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNextStep_Click(object sender, RoutedEventArgs e)
        {
            switch (App.currentWizardStep)
            {
                // If PortBind fails, the step stays at 1 and its message is left showing in
                // txtBlock1.
                case 1:    //第一步 OM接入到M 绑定端口
                    if (!PortBind()) return;
                    
                    App.currentWizardStep = 2;
                    LocalPortConfig.Visibility = Visibility.Collapsed;
                    OMJiont.Visibility = Visibility.Visible;
                    // Resets the prompt text, because step 3's wording may have replaced it
                    // earlier.
                    txtBlock2.Text = Application.Current.FindResource("strRemd43").ToString();
                    btnCloseWizard.Visibility = Visibility.Collapsed;
                    btnNextStep.Margin = new Thickness(10, 5, 20, 15);
                    btnBackStep.Visibility = Visibility.Visible;
                    break;
                case 2:     //第二步 OM接入到M 判断是否绑定M成功，并显示M的状态
                    // An empty address, or one whose host is this machine's IP, needs no
                    // takeover decision. The wizard skips step 3 and writes this machine's address
                    // to the gateway directly. This depends on the 605 reply having arrived since
                    // the window loaded.
                    if (string.IsNullOrWhiteSpace(ServerAddress) || ServerAddress.Split(':')[0].Equals(App.localIp))
                    {
                        // Step 3 never runs on this path, so IsRemoveServer stays false and step 4
                        // skips its takeover block.
                        App.currentWizardStep = 4;
                        OMJiont.Visibility = Visibility.Collapsed;
                        OMJiontComplet.Visibility = Visibility.Visible;

                        SetVerifiAddress();
                    }
                    else
                    {
                        // Exact string comparison, so the same host with any other port takes the
                        // general branch.
                        if (ServerAddress.Equals("127.0.0.1:8989"))
                        {
                            IsNeeHau = true;
                            // Shows the address followed by the strNeeHau resource text, and
                            // relabels both radio buttons for this case.
                            txtBlock2.Text = string.Format(Application.Current.FindResource("strRemd44").ToString(),ServerAddress +Application.Current.FindResource("strNeeHau"));
                            rdoRmoveServer.Content = Application.Current.FindResource("strRemd77").ToString();
                            rdoDropServer.Content = Application.Current.FindResource("strRemd78").ToString();

                            rdoRmoveServer.Visibility = Visibility.Visible;
                            rdoDropServer.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            txtBlock2.Text = string.Format(Application.Current.FindResource("strRemd44").ToString(), ServerAddress);
                            rdoRmoveServer.Visibility = Visibility.Visible;
                            rdoDropServer.Visibility = Visibility.Visible;
                        }
                        // The panel stays the same; only the counter moves, so the next click
                        // reads the radio choice as step 3.
                        App.currentWizardStep = 3;
                    }
                    break;
                case 3:     //第三步 类型显示
                    // The cast assumes IsChecked is not null; a null value would throw here.
                    IsRemoveServer = (bool)rdoRmoveServer.IsChecked;
                    App.log.Debug("IsRemoveServer:" + IsRemoveServer);

                    if (IsNeeHau && IsRemoveServer)
                    {
                        App.IslinkMccs = true;
                        App.serverAddr.ServerPort = 8787;
                        App.serverAddr.ServerProtocol = "http";

                        PUTLocalAddress();
                    }
                    else
                    {
                        // When taking over, the new server starts as a copy of the lines read at
                        // load time, and a 599 query goes out for each of them. Their replies may
                        // set IsControlServer before step 4 reads it.
                        if (IsRemoveServer)  //获取订阅状态
                        {
                            newServ = App.Copy(App.serverModel);
                            GetSubscriptionStatus(newServ);
                        }

                        // Runs whether or not the user chose takeover, so on this branch item 605
                        // is rewritten to this machine's address in both cases.
                        SetVerifiAddress();
                    }

                    

                    // Steps 2 and 3 both end on the step 4 panel.
                    App.currentWizardStep = 4;
                    OMJiont.Visibility = Visibility.Collapsed;
                    OMJiontComplet.Visibility = Visibility.Visible;
                    break;
                case 4:     //第四步 OM接入到M 判断是否绑定M成功  服务器提示
                    // Stored statically; btnFinishWizard_Click later reads it to decide between
                    // the exit prompt and the restart prompt.
                    App.IsRestartOM = (bool)rdoRestartNow.IsChecked;

                    if (App.IsRestartOM)
                    {
                        // Shows the overlay and starts the wait animation. Setting IsReStartOM
                        // afterwards makes the animation's end hide the overlay instead of closing
                        // the window.
                        SetRestartOM();
                        IsReStartOM = true;
                    }

                    App.currentWizardStep = 5;
                    OMJiontComplet.Visibility = Visibility.Collapsed;
                    AddServerorStop.Visibility = Visibility.Visible;

                    btnBackStep.Margin = new Thickness(10, 5, 240, 15);
                    btnNextStep.Margin = new Thickness(10, 5, 130, 15);
                    btnFinishWizard.Visibility = Visibility.Visible;
                    if (IsRemoveServer && !IsNeeHau)  
                    {
                        newServ.IsControl = IsControlServer;
                        // Keeps the gateway's original item 605 value as the server's address, not
                        // the local address written by SetVerifiAddress.
                        newServ.Address = ServerAddress;

                        App.log.Debug(newServ.Address);

                        if (newServ.IsControl)  
                        {
                            // List.Contains compares using Server's Equals, so whether a repeat
                            // counts as a duplicate depends on that type.
                            if (!App.controlServer.Contains(newServ))
                            {
                                App.controlServer.Add(newServ);
                                // controlServerNum counts remaining control slots; adding one sets
                                // it straight to 0 instead of decrementing.
                                App.controlServerNum = 0;
                            }
                               
                        }
                        else   
                        {
                            if (!App.MoniServers.Contains(newServ))
                            {
                                // Unlike step 10, this branch does not check monitorServerNum > 0
                                // before adding and decrementing.
                                App.MoniServers.Add(newServ);
                                App.monitorServerNum--;
                            }
                        }
                    }
                    break;
                case 5:     //第五步 添加或者关闭服务器引导页
                    App.currentWizardStep = 6;
                    AddServerorStop.Visibility = Visibility.Collapsed;
                    SelectServerType.Visibility = Visibility.Visible;

                    btnBackStep.Margin = new Thickness(10, 5, 130, 15);
                    btnNextStep.Margin = new Thickness(10, 5, 20, 15);
                    btnFinishWizard.Visibility = Visibility.Collapsed;
                    // strRemd55 is filled with the remaining control slots and then the remaining
                    // monitor slots.
                    txtBlock4.Text = string.Format(Application.Current.FindResource("strRemd55").ToString(), App.controlServerNum, App.monitorServerNum);


                    // Default description list (strRemd71 to 74); rdoControlServer_Click swaps the
                    // second entry for strRemd75.
                    txtServerFeature.Text = string.Format("{0}\n{1}\n{2}\n{3}", Application.Current.FindResource("strRemd71").ToString(), Application.Current.FindResource("strRemd72").ToString(), Application.Current.FindResource("strRemd73").ToString(), Application.Current.FindResource("strRemd74").ToString());

                    // A type with no slot left is disabled and unchecked. If both are disabled,
                    // step 6 reads rdoControlServer as unchecked and builds a monitor server.
                    if (App.controlServerNum <= 0)
                    {
                        rdoControlServer.IsEnabled = false;
                        rdoControlServer.IsChecked = false;
                    }
                    if (App.monitorServerNum <= 0)
                    {
                        rdoMonitorServer.IsEnabled = false;
                        rdoMonitorServer.IsChecked = false;
                    }
                    break;
                case 6:     //第六步 选择服务器类型
                    // A fresh copy of App.serverModel replaces any earlier newServ, so each pass
                    // through step 6 builds a separate server.
                    newServ = App.Copy(App.serverModel);
                    newServ.IsControl = (bool)rdoControlServer.IsChecked;

                    App.currentWizardStep = 7;
                    SelectServerType.Visibility = Visibility.Collapsed;
                    ServerAddressConfig.Visibility = Visibility.Visible;
                    break;
                case 7:     //第七步 配置服务器地址
                    // The address is taken exactly as typed; nothing here checks its format.
                    newServ.Address = txtSeverAddress.Text;

                    App.currentWizardStep = 8;
                    ServerAddressConfig.Visibility = Visibility.Collapsed;
                    ServerNameConfig.Visibility = Visibility.Visible;
                    break;
                case 8:     //第八步 配置服务器名称
                    newServ.Name = txtSeverName.Text;

                    App.currentWizardStep = 9;
                    ServerNameConfig.Visibility = Visibility.Collapsed;
                    OpenAPISwitch.Visibility = Visibility.Visible;

                    // Chooses the step 9 label by server type. The two answer checkboxes are shown
                    // only for a control server.
                    if (newServ.IsControl)   //中控页Config
                    {
                        label9.Content = Application.Current.FindResource("strRemd62").ToString();
                        checkBeforeAnswer.Visibility = Visibility.Visible;
                        checkAfterAnswer.Visibility = Visibility.Visible;
                    }
                    else                     //监控页Config
                    {
                        label9.Content = Application.Current.FindResource("strRemd58").ToString();
                        // Hidden rather than Collapsed keeps the layout stable. Step 9 applies the
                        // checkboxes to a control server's trunks only.
                        checkBeforeAnswer.Visibility = Visibility.Hidden;
                        checkAfterAnswer.Visibility = Visibility.Hidden;
                    }
                    break;
                case 9:      //第九步 配置服务器OpenAPI是否生效
                    // One checkbox sets all four event kinds on every extension and trunk
                    // together. The answer flags below apply only to a control server's trunks.
                    foreach (Extension ex in newServ.AnlogExList)
                    {
                        ex.LineStatusEvent = (bool)checkStatusMonitor.IsChecked;
                        ex.CallStatusEvent = (bool)checkStatusMonitor.IsChecked;
                        ex.CallRecord = (bool)checkStatusMonitor.IsChecked;
                        ex.DTMFEvent = (bool)checkStatusMonitor.IsChecked;
                    }

                    foreach (Extension ex in newServ.IPExList)
                    {
                        ex.LineStatusEvent = (bool)checkStatusMonitor.IsChecked;
                        ex.CallStatusEvent = (bool)checkStatusMonitor.IsChecked;
                        ex.CallRecord = (bool)checkStatusMonitor.IsChecked;
                        ex.DTMFEvent = (bool)checkStatusMonitor.IsChecked;
                    }

                    foreach (Trunk tr in newServ.AnlogTrunkList)
                    {
                        tr.LineStatusEvent = (bool)checkStatusMonitor.IsChecked;
                        tr.CallStatusEvent = (bool)checkStatusMonitor.IsChecked;
                        tr.CallRecord = (bool)checkStatusMonitor.IsChecked;
                        tr.DTMFEvent = (bool)checkStatusMonitor.IsChecked;

                        // For a monitor server both flags are forced to false, whatever the hidden
                        // checkboxes hold.
                        tr.PreAnswer = newServ.IsControl && (bool)checkBeforeAnswer.IsChecked;
                        tr.PostAnswer = newServ.IsControl && (bool)checkAfterAnswer.IsChecked;
                    }

                    foreach (Trunk tr in newServ.SIPTrunkList)
                    {
                        tr.LineStatusEvent = (bool)checkStatusMonitor.IsChecked;
                        tr.CallStatusEvent = (bool)checkStatusMonitor.IsChecked;
                        tr.CallRecord = (bool)checkStatusMonitor.IsChecked;
                        tr.DTMFEvent = (bool)checkStatusMonitor.IsChecked;

                        tr.PreAnswer = newServ.IsControl && (bool)checkBeforeAnswer.IsChecked;
                        tr.PostAnswer = newServ.IsControl && (bool)checkAfterAnswer.IsChecked;
                    }

                    App.currentWizardStep = 10;
                    OpenAPISwitch.Visibility = Visibility.Collapsed;
                    OuterToOuterConfig.Visibility = Visibility.Visible;
                    break;
                case 10:     //第十步 配置服务器是否允许外-外呼行为
                    // rdoOuterYes decides the server's CallAuthority flag.
                    newServ.CallAuthority = (bool)rdoOuterYes.IsChecked;

                    if (newServ.IsControl)
                    {
                        if (!App.controlServer.Contains(newServ))
                        {
                            App.controlServer.Add(newServ);
                            App.controlServerNum = 0;
                        }
                    }
                    else
                    {
                        if (!App.MoniServers.Contains(newServ))//不能添加相同的服务器
                        {
                            // When no monitor slot remains, the server is not added, but the
                            // wizard still moves on to step 11.
                            if (App.monitorServerNum > 0)
                            {
                                App.MoniServers.Add(newServ);
                                App.monitorServerNum--;
                            }
                        }
                    }
                    
                    // The completion page replaces Back and Next with Continue and Finish.
                    App.currentWizardStep = 11;
                    OuterToOuterConfig.Visibility = Visibility.Collapsed;
                    AddServerComplete.Visibility = Visibility.Visible;

                    btnBackStep.Visibility = Visibility.Collapsed;
                    btnNextStep.Visibility = Visibility.Collapsed;
                    btnContinueAdd.Visibility = Visibility.Visible;
                    btnFinishWizard.Visibility = Visibility.Visible;
                    // Figures shown to the user are derived from the limits of one control and ten
                    // monitor servers. For example controlServerNum=0 and monitorServerNum=7 give 1
                    // used control and 3 used monitor servers.
                    txtBlock8.Text = string.Format(Application.Current.FindResource("strRemd66").ToString(), 1 - App.controlServerNum, 10 - App.monitorServerNum, App.controlServerNum, App.monitorServerNum);
                    break;
                case 11:    //第十一步 配置完成
                    break;
            }
        }

        /// <summary>
        /// 配置导航条 - 退出引导
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCloseWizard_Click(object sender, RoutedEventArgs e)
        {
            CloseWizard.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 绑定端口
        /// </summary>
        /// <returns></returns>
        private Boolean PortBind()
        {
            // Convert.ToInt32 throws on empty or non-numeric text and on values beyond Int32, and
            // every such failure takes the catch below.
            try
            {
                // App.LocalPort is written before the range check, so a rejected value such as
                // 70000 is still in App.LocalPort when false is returned.
                App.LocalPort = Convert.ToInt32(txtBoxLocalPort.Text);
            }
            catch (Exception e)
            {
                txtBlock1.Visibility = Visibility.Visible;
                txtBlock1.Text = Application.Current.FindResource("strRemd70").ToString();
                App.log.Error(e);

                return false;
            }
            // Convert.ToInt32 accepts 0, negative and very large values, so the range is checked
            // separately.
            if (App.LocalPort <=0 || App.LocalPort >65535)
            {
                txtBlock1.Visibility = Visibility.Visible;
                txtBlock1.Text = Application.Current.FindResource("strRemd70").ToString();

                return false;
            }
           
            // IPAddress.Parse runs outside any try, so an App.localIp that is not valid address
            // text throws straight out to the Next handler.
            IPAddress ip = IPAddress.Parse(App.localIp);
            IPEndPoint ipe = new IPEndPoint(ip, App.LocalPort);
            Socket sock;
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                // Binding a TCP socket to the local IP and port is a probe. Success means the port
                // was free at this moment, and the socket is closed again so the port stays
                // available.
                sock.Bind(ipe);
            }
            catch (Exception e)
            {
                txtBlock1.Visibility = Visibility.Visible;
                // strRemd41 is the message for a bind failure, such as a port already in use;
                // strRemd70 is used for parse and range errors.
                txtBlock1.Text = Application.Current.FindResource("strRemd41").ToString();
                sock.Close();
                App.log.Error(e);

                return false;
            }
            finally
            {
                // Runs on success as well, so the probe socket never stays open.
                sock.Close();
            }
            
            // Hides any message left from an earlier failed attempt.
            txtBlock1.Visibility = Visibility.Collapsed;
            
            return true;
        }

        /// <summary>
        /// 发送通知给OM，本地网络地址，端口，客户端密码
        /// </summary>
        private void PUTLocalAddress()
        {
            string httpSocketUrl = App.Config.HttpSocketUrl;

            string requestUrl = string.Format("Auth?method=gw.config.set&api_server_addr={0}:{1}&pass={2}", App.localIp, App.LocalPort,
                                                  App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(httpSocketUrl + requestUrl);
        }

        /// <summary>
        /// 获取OM上配置的服务器地址
        /// </summary>
        private void GetVerifiAddress()
        {
            string httpSocketUrl = App.Config.HttpSocketUrl;
            // Asks for item 605; OnReceiveDone stores the reply's value in ServerAddress.
            string requestUrl = string.Format("xml?method=gw.config.get&id=605&pass={0}", App.serverAddr.Password);
            httpWebSocket.GetHtmlUseSocket(httpSocketUrl + requestUrl);
        }

        /// <summary>
        /// 发送通知给OM，本机的网络地址和端口，External HTTP Server Address
        /// </summary>
        private void SetVerifiAddress()
        {
            string httpSocketUrl = App.Config.HttpSocketUrl;
            // Writes this machine's IP and the chosen port as item 605.
            string requestUrl = string.Format("xml?method=gw.config.set&id605={0}:{1}&pass={2}", App.localIp, App.LocalPort,
                                                  App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(httpSocketUrl + requestUrl);

            // Blocks the calling thread, here the UI thread, for 50 ms before the second request
            // goes out.
            Thread.Sleep(50);

            httpSocketUrl = App.Config.HttpSocketUrl;
            // Second write: sets item 1070 to 1.
            requestUrl = string.Format("xml?method=gw.config.set&id1070=1&pass={0}",  App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(httpSocketUrl + requestUrl);
        }

        /// <summary>
        /// 重启OM
        /// </summary>
        private void SetRestartOM()
        {
            
            App.log.Debug("App is Restart");
            App.addMessage("App is Restart");
            // Shows the in-progress overlay, which stays until the storyboard's Completed handler
            // runs.
            InConfiging.Visibility = Visibility.Visible;

            string httpSocketUrl = App.Config.HttpSocketUrl;
            // Sends gw.app.reboot with the stored password.
            string requestUrl = string.Format("xml?method=gw.app.reboot&pass={0}", App.serverAddr.Password);

             httpWebSocket.GetHtmlUseSocket(httpSocketUrl + requestUrl);

             // RepeatBehavior(5) is an iteration count, so Completed fires only after the fifth
             // pass; the overlay stays up for five times the storyboard's duration.
             m_WaitConfigStoryboard.RepeatBehavior = new RepeatBehavior(5);
             m_WaitConfigStoryboard.Begin();

        }

        /// <summary>
        /// 获取OM的extension和trunk
        /// </summary>
        private void GetPhoneAndTrunk()
        {
            // A new Server replaces App.serverModel, so lines parsed from later replies are added
            // to empty lists.
            App.serverModel = new Server();
            App.serverModel.RunStatus = Application.Current.FindResource("strNormal").ToString();
            App.serverModel.StartStatus = true;
            string httpSocketUrl = App.Config.HttpSocketUrl;

            // Four queries, one per item id. OnReceiveDone maps 4000 to AnlogExList, 4001 to
            // AnlogTrunkList, 4020 to IPExList and 4021 to SIPTrunkList.
            string requestUrl = string.Format("xml?method=gw.config.get&id={0}&pass={1}", "4000", App.serverAddr.Password);
            httpWebSocket.GetHtmlUseSocket(httpSocketUrl + requestUrl);

            // Each 50 ms pause blocks the UI thread between requests; with three pauses, window
            // loading is held for about 150 ms.
            Thread.Sleep(50);

            requestUrl = string.Format("xml?method=gw.config.get&id={0}&pass={1}", "4001", App.serverAddr.Password);
            httpWebSocket.GetHtmlUseSocket(httpSocketUrl + requestUrl);

            Thread.Sleep(50);

            requestUrl = string.Format("xml?method=gw.config.get&id={0}&pass={1}", "4020", App.serverAddr.Password);
            httpWebSocket.GetHtmlUseSocket(httpSocketUrl + requestUrl);

            Thread.Sleep(50);

            requestUrl = string.Format("xml?method=gw.config.get&id={0}&pass={1}", "4021", App.serverAddr.Password);
            httpWebSocket.GetHtmlUseSocket(httpSocketUrl + requestUrl);


            

        }

        /// <summary>
        /// 获取Extension 和 Trunk的订阅状态
        /// </summary>
        /// <param name="serv"></param>
        private void GetSubscriptionStatus(Server serv)
        {
            // The base URL and the query built below are passed separately to the two-argument
            // GetHtmlUseSocket.
            string httpSocketUrl = App.Config.HttpSocketUrl + "xml?";

            //Analog Extension
            StringBuilder sbr = new StringBuilder("xml?method=gw.config.get");

            // Adds one line_id/id=599 pair per line. For example, analog extensions with line_id 3
            // and 4 give "xml?method=gw.config.get&line_id=3&id=599&line_id=4&id=599&pass=…". An
            // empty list leaves only the method and the password.
            foreach (Extension ex in serv.AnlogExList)
            {
                sbr.AppendFormat("&line_id={0}&id=599", ex.line_id);
            }
            sbr.AppendFormat("&pass={0}", App.serverAddr.Password);

            // One request per list; its reply is handled by the 599 branch of OnReceiveDone.
            httpWebSocket.GetHtmlUseSocket(httpSocketUrl, sbr.ToString());
            Thread.Sleep(50);

            //Analog Trunk
            sbr = new StringBuilder("xml?method=gw.config.get");

            // Same query shape for the analog trunks.
            foreach (Trunk tr in serv.AnlogTrunkList)
            {
                sbr.AppendFormat("&line_id={0}&id=599", tr.line_id);
            }
            sbr.AppendFormat("&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(httpSocketUrl, sbr.ToString());
            Thread.Sleep(50);

            //SIP Extension
            sbr = new StringBuilder("xml?method=gw.config.get");

            // Same query shape for the SIP extensions.
            foreach (Extension ex in serv.IPExList)
            {
                sbr.AppendFormat("&line_id={0}&id=599", ex.line_id);
            }
            sbr.AppendFormat("&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(httpSocketUrl, sbr.ToString());
            Thread.Sleep(50);
            //SIP Trunk

            sbr = new StringBuilder("xml?method=gw.config.get");

            // Same query shape for the SIP trunks; a 50 ms pause follows each of the four
            // requests.
            foreach (Trunk tr in serv.SIPTrunkList)
            {
                sbr.AppendFormat("&line_id={0}&id=599", tr.line_id);
            }
            sbr.AppendFormat("&pass={0}", App.serverAddr.Password);

            httpWebSocket.GetHtmlUseSocket(httpSocketUrl, sbr.ToString());
            Thread.Sleep(50);
        }

        //连接异常
        private void OnReceiveError(string str)
        {
            // Errors are only logged and no state changes. For example, a failed 605 query leaves
            // ServerAddress empty, so step 2 takes the local-address path.
            App.log.Debug("ReceiveError:" + str);
            
        }

        //接收完成
        private void OnReceiveDone(string xml)
        {
            App.log.Debug("ReceiveDone:" + xml);

            // 解析XML       
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml throws on malformed text, and nothing in this method catches it.
            xmlDoc.LoadXml(xml);
            XmlNode xmlRsp = xmlDoc.SelectSingleNode("rsp");

            //当前请求命令是否返回成功            
            string reqStat = xmlRsp.GetAttribute("stat");
            // Only replies whose stat is "ok" are parsed; any other reply is ignored without a log
            // beyond the line above.
            if (reqStat.Equals("ok"))
            {
                //部分返回此字段
                XmlNode configNode = xmlRsp.SelectSingleNode("config");
                if (configNode != null)
                {
                    // Only the first item under the first config is examined, and its id chooses
                    // the branch.
                    XmlNode itemNode = configNode.SelectSingleNode("item");
                    if (itemNode != null)
                    {
                        string idStr = itemNode.GetAttribute("id").Trim();
                        if (idStr.Equals("605"))
                        {
                            // Overwrites ServerAddress with each 605 reply, so the latest reply
                            // wins.
                            ServerAddress = itemNode.GetAttribute("value").Trim();
                        }
                        // The 605 test above is a separate if, so a 605 item also falls through
                        // this chain and matches none of its branches.
                        if (idStr.Equals("4000"))
                        {
                            XmlNodeList childNodes = itemNode.ChildNodes;
                            Extension ex;
                            foreach (XmlNode node in childNodes)
                            {
                                ex = new Extension();

                                // Each child's text is split on '/' and the first part on '-'. For
                                // example, "X-7/12/301" gives id "7", line_id "12" and LineNum
                                // "301". Text with fewer parts throws IndexOutOfRangeException,
                                // which is not caught.
                                string[] strs = node.InnerText.Split(new char[] { '/' });
                                ex.id = strs[0].Split(new char[] { '-' })[1];
                                ex.line_id = strs[1];
                                ex.LineNum = strs[2];

                                // Nothing checks for duplicates, so a repeated 4000 reply appends
                                // the same lines again.
                                App.serverModel.AnlogExList.Add(ex);
                            }
                        }
                        else if (idStr.Equals("4001"))
                        {
                            XmlNodeList childNodes = itemNode.ChildNodes;
                            Trunk tr;
                            foreach (XmlNode node in childNodes)
                            {
                                tr = new Trunk();

                                string[] strs = node.InnerText.Split(new char[] { '/' });
                                // Same text layout as extensions; the result goes to the analog
                                // trunk list.
                                tr.id = strs[0].Split(new char[] { '-' })[1];
                                tr.line_id = strs[1];
                                tr.LineNum = strs[2];

                                App.serverModel.AnlogTrunkList.Add(tr);
                            }
                        }
                        else if (idStr.Equals("4020"))
                        {
                            XmlNodeList childNodes = itemNode.ChildNodes;
                            Extension ex;
                            foreach (XmlNode node in childNodes)
                            {
                                ex = new Extension();

                                string[] strs = node.InnerText.Split(new char[] { '/' });
                                // Same text layout; the result goes to the IP extension list.
                                ex.id = strs[0].Split(new char[] { '-' })[1];
                                ex.line_id = strs[1];
                                ex.LineNum = strs[2];

                                App.serverModel.IPExList.Add(ex);
                            }
                        }
                        else if (idStr.Equals("4021"))
                        {
                            XmlNodeList childNodes = itemNode.ChildNodes;
                            Trunk tr;
                            foreach (XmlNode node in childNodes)
                            {
                                tr = new Trunk();

                                string[] strs = node.InnerText.Split(new char[] { '/' });
                                // Same text layout; the result goes to the SIP trunk list.
                                tr.id = strs[0].Split(new char[] { '-' })[1];
                                tr.line_id = strs[1];
                                tr.LineNum = strs[2];

                                App.serverModel.SIPTrunkList.Add(tr);
                            }
                        }
                        else if (idStr.Equals("599"))  //订阅状态
                        {
                            App.log.Debug("Get SubscriptionStatus Done");
                            // Inspected only while taking over and only until the server is known
                            // to be a control server.
                            if (IsRemoveServer && !IsControlServer)
                            {
                                // Unlike the other branches, every child of config is checked, not
                                // just the first item.
                                XmlNodeList childNodes = configNode.ChildNodes;
                                foreach (XmlNode node in childNodes)
                                {
                                    string valueStr = node.GetAttribute("value").Trim();
                                    // Drops the first eight characters; a value shorter than eight
                                    // throws ArgumentOutOfRangeException, which is outside the
                                    // try.
                                    string str = valueStr.Substring(8);

                                    int num = 0;
                                    try
                                    {
                                        // The remainder is read as hex. For example, "20" gives
                                        // 0x20, and 0x20 & 0x30 is non-zero, so the server counts
                                        // as control; "0f" gives 0x0f & 0x30 = 0, so it does not.
                                        num = Convert.ToInt32(str, 16);
                                    }
                                    catch (Exception e)
                                    {
                                        // A tail that is not hex leaves num at 0, so that line
                                        // counts as not control.
                                        App.log.Debug(e);
                                    }

                                    if ((num & 0x30) > 0)
                                    {
                                        IsControlServer = true;
                                        App.log.Debug("IsControlServer");
                                        // The first matching line decides; the rest are not
                                        // checked.
                                        break;
                                    }

                                }
                            }
                            
                        }
                    }
                }


            }
        }
        /// <summary>
        /// 测试用有
        /// </summary>
        /// <param name="serv"></param>
        private void printExtensionTrunk(Server serv) 
        {
            // Writes every line to the debug log: analog and IP extensions first, then analog and
            // SIP trunks.
            foreach (Extension ex in serv.AnlogExList)
            {
                App.log.Debug(ex.ToString());
            }
            foreach (Extension ex in serv.IPExList)
            {
                App.log.Debug(ex.ToString());
            }
            foreach (Trunk tr in serv.AnlogTrunkList)
            {
                App.log.Debug(tr.ToString());
            }
            foreach (Trunk tr in serv.SIPTrunkList)
            {
                App.log.Debug(tr.ToString());
            }
        }

        /// <summary>
        /// 重启OM等待
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_WaitConfigStoryboard_Completed(object sender, EventArgs e)
        {
            // When the restart was chosen in step 4, only the overlay is hidden and the wizard
            // goes on. When it came from the final restart prompt, the window closes.
            if (IsReStartOM)
            {
                InConfiging.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Close();
            }
        }


        //配置导航条 - 退出引导，确定
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Confirms leaving the wizard from the exit overlay.
            this.Close();
        }
        //配置导航条 - 退出引导，取消
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Hides the exit overlay; the wizard stays on its current step.
            CloseWizard.Visibility = Visibility.Collapsed;
        }
        //重启OM立刻启动
        private void btnRestartNow_Click(object sender, RoutedEventArgs e)
        {
            // IsReStartOM is not set on this path, so unless step 4 already set it, the window
            // closes when the wait animation ends.
            ReStartOM.Visibility = Visibility.Collapsed;

            SetRestartOM();
        }
        //重启OM稍后启动
        private void btnRestartLater_Click(object sender, RoutedEventArgs e)
        {
            // Closes without sending any restart request.
            this.Close();
        }
        //添加完成后继续添加，跳到六
        private void btnContinueAdd_Click(object sender, RoutedEventArgs e)
        {
            // Returns to type selection for another server. The slot counts are shown again and
            // the same disabling rule as step 5 applies.
            App.currentWizardStep = 6;
            AddServerComplete.Visibility = Visibility.Collapsed;
            SelectServerType.Visibility = Visibility.Visible;
            btnContinueAdd.Visibility = Visibility.Collapsed;
            btnFinishWizard.Visibility = Visibility.Collapsed;
            btnBackStep.Visibility = Visibility.Visible;
            btnNextStep.Visibility = Visibility.Visible;

            txtBlock4.Text = string.Format(Application.Current.FindResource("strRemd55").ToString(), App.controlServerNum, App.monitorServerNum);
            
            // Nothing here re-enables a button, so a type disabled earlier stays disabled.
            if (App.controlServerNum <= 0)
            {
                rdoControlServer.IsEnabled = false;
                rdoControlServer.IsChecked = false;
            }
            if (App.monitorServerNum <= 0)
            {
                rdoMonitorServer.IsEnabled = false;
                rdoMonitorServer.IsChecked = false;
            }
        }
        //添加完成后完成 
        private void btnFinishWizard_Click(object sender, RoutedEventArgs e)
        {
            // If a restart was already requested in step 4, only the exit confirmation is offered;
            // otherwise the restart prompt appears.
            if (App.IsRestartOM)
            {
                CloseWizard.Visibility = Visibility.Visible;
            }
            else
            {
                ReStartOM.Visibility = Visibility.Visible;
            }

            // Hides all navigation buttons so that only the overlay's own buttons remain usable.
            btnBackStep.Visibility = Visibility.Collapsed;
            btnNextStep.Visibility = Visibility.Collapsed;
            btnContinueAdd.Visibility = Visibility.Collapsed;
            btnFinishWizard.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// 鼠标单击端口输入框，清除连接的输入端口为空的提示信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtBoxLocalPort_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the empty-port hint while the user edits the box.
            txtBoxLocalPort.ToolTip = "";
        }

        private void txtBoxLocalPort_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only exactly empty text brings the strRemd39 hint back; whitespace counts as filled
            // in.
            txtBoxLocalPort.ToolTip = txtBoxLocalPort.Text == "" ? Application.Current.FindResource("strRemd39").ToString() : "";
        }

        /// <summary>
        /// 窗口卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            App.log.Debug("SettingsWizardDlg Unloaded");
            // Resets the shared counter so a later wizard opens at step 1.
            App.currentWizardStep = 1;
        }


        /// <summary>
        /// 选择服务器功能描述
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdoMonitorServer_Click(object sender, RoutedEventArgs e)
        {
            // strRemd9 is the monitor header; the list matches the default text set in step 5.
            grpServerFeature.Header = Application.Current.FindResource("strRemd9").ToString();
            txtServerFeature.Text = string.Format("{0}\n{1}\n{2}\n{3}", Application.Current.FindResource("strRemd71").ToString(), Application.Current.FindResource("strRemd72").ToString(), Application.Current.FindResource("strRemd73").ToString(), Application.Current.FindResource("strRemd74").ToString());
        }
        /// <summary>
        /// 选择服务器功能描述
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdoControlServer_Click(object sender, RoutedEventArgs e)
        {
            // strRemd8 is the control header; the list differs from the monitor one only in its
            // second entry, strRemd75.
            grpServerFeature.Header = Application.Current.FindResource("strRemd8").ToString();
            txtServerFeature.Text = string.Format("{0}\n{1}\n{2}\n{3}", Application.Current.FindResource("strRemd71").ToString(), Application.Current.FindResource("strRemd75").ToString(), Application.Current.FindResource("strRemd73").ToString(), Application.Current.FindResource("strRemd74").ToString());
        }
    }
}
