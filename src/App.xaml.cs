/*
 * Starts the WPF application and holds the static state that every window shares: the logger, the
 * gateway address, the server lists, the window tracking and the remaining server slots. OnStartup
 * configures log4net and builds an AppConfig, which makes sure conf.ini exists next to the
 * executable. LoadConfig then copies the file's values into serverAddr and LocalPort. MainWindow
 * is created only after that, so its constructor can already read the loaded settings. AppConfig
 * reads and writes each key through the Win32 profile-string functions, and its Password property
 * passes values through Encrypt, so the file holds Base64 ciphertext.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Authentication;
using System.Text;

using APIMid.Model;
using APIMid.Utils;
using log4net;

namespace APIMid
{
    /// <summary>
    /// Interaction logic for App.xaml. Holds the state that every window shares.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Other types log through this field; its appenders come from the configuration that
        /// OnStartup loads.
        /// </summary>
        public static ILog log = LogManager.GetLogger(typeof(App));

        /// <summary>
        /// Live gateway settings: LoadConfig fills them from conf.ini, SaveConfig writes them back,
        /// and HttpSocketUrl builds its URL from them.
        /// </summary>
        public static ServerIpAddr serverAddr = new ServerIpAddr();

        /// <summary>
        /// Assigned in OnStartup, so it is null for anything that runs earlier, such as static
        /// initializers.
        /// </summary>
        internal static AppConfig Config;

        /// <summary>
        /// The port the relay listens on. conf.ini's LocalPort replaces it when set.
        /// </summary>
        public static int LocalPort = 8000;

        /// <summary>
        /// This machine's IPv4 address, sent to the gateway as the relay's address.
        /// </summary>
        public static string localIp = GetLocalIp();

        /// <summary>
        /// 1 is the login dialog, 2 the wizard, 0 the main window.
        /// </summary>
        public static int currentWindowOpen;

        public static int currentWizardStep = 1;

        /// <summary>
        /// Set by CloseDlg: "Min", "Exit", or "" when cancelled.
        /// </summary>
        public static string closeMode = "";

        public static bool IsRestartOM;

        public static bool IslinkMccs;

        /// <summary>
        /// ObservableCollection raises change events, so bound views refresh when servers are added
        /// or removed.
        /// </summary>
        public static ObservableCollection<Server> controlServer = new ObservableCollection<Server>();

        public static ObservableCollection<Server> MoniServers = new ObservableCollection<Server>();

        public static Server serverModel = new Server();

        /// <summary>
        /// Remaining slots: one control server and ten monitor servers at most.
        /// </summary>
        public static int controlServerNum = 1;

        public static int monitorServerNum = 10;

        public static AddMessageDelegate addMessage;

        public static MainWindow window;

        /// <summary>
        /// The order matters: logging is configured first so later steps can log, and Config is
        /// loaded before MainWindow is built. ServerPort, and LocalPort when it is non-empty, must
        /// hold whole numbers, or the parse throws here before any window opens.
        /// </summary>
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            log4net.Config.XmlConfigurator.Configure();
            log.Debug("App start");
            Config = new AppConfig();
            Config.LoadConfig();
            window = new MainWindow();
            window.Show();
        }

        /// <summary>
        /// Deep copy through binary serialization; the model classes are [Serializable].
        /// </summary>
        public static T Copy<T>(T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Every object reachable from obj must be marked [Serializable], or Serialize
                // throws a SerializationException.
                formatter.Serialize(stream, obj);
                // After Serialize the stream position is at the end, so it must be rewound before
                // Deserialize can read anything back.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        private static string GetLocalIp()
        {
            IPAddress ip = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return ip == null ? IPAddress.Loopback.ToString() : ip.ToString();
        }
    }

    /// <summary>
    /// A typed view over conf.ini: each key property reads or writes the file on every access with
    /// no caching, so a getter reflects the file's current contents.
    /// </summary>
    internal class AppConfig
    {
        /// <summary>
        /// Set to a full path in the constructor, because the profile functions look in the Windows
        /// directory when given a bare file name.
        /// </summary>
        private string FileName = "";

        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, Byte[] retVal, int size, string filePath);

        /// <summary>
        /// Holds "yes" while launch at start-up is on; the tray menu sets it to an empty string to
        /// turn it off.
        /// </summary>
        public string AutoRun
        {
            get { return ReadString("Login", "AutoRun", ""); }
            set { WriteString("Login", "AutoRun", value); }
        }

        public string FirstRun
        {
            get { return ReadString("Login", "FirstRun", ""); }
            set { WriteString("Login", "FirstRun", value); }
        }

        public string ServerIp
        {
            get { return ReadString("Server", "ServerIp", ""); }
            set { WriteString("Server", "ServerIp", value); }
        }

        public string ServerAddr
        {
            get { return ReadString("Server", "ServerAddr", ""); }
            set { WriteString("Server", "ServerAddr", value); }
        }

        public string ServerPort
        {
            // Falls back to "80" only when the key is missing; a key that is present but empty
            // returns an empty string.
            get { return ReadString("Server", "ServerPort", "80"); }
            set { WriteString("Server", "ServerPort", value); }
        }

        public string ServerProtocol
        {
            get { return ReadString("Server", "ServerProtocol ", "http"); }
            set { WriteString("Server", "ServerProtocol ", value); }
        }

        public string Password
        {
            // An empty or undecryptable stored value gives an empty string rather than an
            // exception, because DecryptDES catches the failure. The value is trimmed both on
            // write and on read.
            get { return Encrypt.DecryptDES(ReadString("Server", "Password", "")).Trim(); }
            set { WriteString("Server", "Password", Encrypt.EncryptDES(value.Trim())); }
        }

        public string LocalPort
        {
            get { return ReadString("Server", "LocalPort", ""); }
            set { WriteString("Server", "LocalPort", value); }
        }

        public string HttpSocketUrl
        {
            get
            {
                // A colon at index 0 is not treated as a separator, so the whole string is kept.
                int pos = App.serverAddr.ServerAddr.IndexOf(':');
                string address;
                if (pos > 0) address = App.serverAddr.ServerAddr.Substring(0, pos);
                else address = App.serverAddr.ServerAddr;

                return string.Format(@"{0}://{1}:{2}/", App.serverAddr.ServerProtocol, address, App.serverAddr.ServerPort);
            }
        }

        /// <summary>
        /// A failed write is only logged; the caller gets no error, and the file keeps its old
        /// value.
        /// </summary>
        public void WriteString(string Section, string Ident, string Value)
        {
            if (!WritePrivateProfileString(Section, Ident, Value, FileName))
            {
                App.log.Error("Write ini File error");
            }
        }

        //Section=配置节，Ident=配置键,Default=当键值为空时的默认值
        public string ReadString(string Section, string Ident, string Default)
        {
            Byte[] Buffer = new Byte[65535];
            // When the section or key is missing, the API copies Default into the buffer, which is
            // how each property gets its fallback.
            int bufLen = GetPrivateProfileString(Section, Ident, Default, Buffer, Buffer.GetUpperBound(0), FileName);
            //必须设定0（系统默认的代码页）的编码方式，否则无法支持中文
            string s = Encoding.GetEncoding(0).GetString(Buffer, 0, bufLen);
            return s.Trim();
        }

        public AppConfig()
        {
            // Creates a file containing only "#Config" when none exists. The try covers only the
            // write and the close, so a failure to open the file still throws.
            FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "conf.ini");
            if (!File.Exists(FileName))
            {
                StreamWriter writer = new StreamWriter(FileName, false, System.Text.Encoding.Default);
                try
                {
                    writer.Write("#Config");
                    writer.Close();
                }
                catch
                {
                    App.log.Error("conf.ini not exist");
                }
            }
        }

        /// <summary>
        /// 将从文件中读取的服务器的配置参数设置到系统中
        /// </summary>
        public void LoadConfig()
        {
            // Copies every server key into App.serverAddr. LocalPort is applied only when it is
            // non-empty; otherwise the default of 8000 stays.
            App.serverAddr.ServerIp = ServerIp;
            App.serverAddr.ServerPort = System.Convert.ToInt32(ServerPort);
            App.serverAddr.ServerAddr = ServerAddr;
            App.serverAddr.ServerProtocol = ServerProtocol;
            App.serverAddr.Password = Password;
            if (LocalPort != "") App.LocalPort = int.Parse(LocalPort);
        }

        /// <summary>
        /// 将服务器的配置参数保持到文件中
        /// </summary>
        public void SaveConfig()
        {
            // Each assignment writes its key straight to the file through a property setter.
            // LocalPort is not written back here.
            ServerIp = App.serverAddr.ServerIp;
            ServerPort = App.serverAddr.ServerPort.ToString();
            ServerAddr = App.serverAddr.ServerAddr;
            ServerProtocol = App.serverAddr.ServerProtocol;
            Password = App.serverAddr.Password;
        }
    }
}
