/*
 * Data holders for server connection settings, plus a one-shot TCP sender that delivers a fixed
 * string to an IPv4 endpoint and reports the outcome on a Server object. Client's calls chain
 * asynchronously: Connect begins the connection, ConnectCallback completes it and calls SendData,
 * and SendCallback logs the sent text and closes the socket. Each failure sets Server.RunStatus to
 * the strAbnormal resource, writes a debug log line and posts the same text to App.addMessage on
 * the main window's dispatcher. Only a completed send sets strNormal.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Windows;
using System.Net;
using System.Windows.Threading;
namespace APIMid.Model
{
    class User
    {
        public String ServerAddr { get; set; }
        public Int32 ServerPort { get; set; }
        public String Password { get; set; }      
        public String LocalPort { get; set; }

        public override string ToString()
        {
            return ServerAddr;
        }
    
    }
    /// <summary>
    /// ServerIp holds "host:port" as built by the login dialog and is what ToString shows.
    /// ServerAddr holds the host alone.
    /// </summary>
    public class ServerIpAddr
    {
        public String ServerIp { get; set; }
        public int ServerPort { get; set; }
        public String ServerAddr { get; set; }
        public String ServerProtocol { get; set; }
        public String Password { get; set; }

        public override string ToString()
        {
            return ServerIp;
        }
    }
    /// <summary>
    /// Each instance owns one socket and sends its string once. The socket field is nulled after
    /// closing, so a second Close does nothing.
    /// </summary>
    public class Client
    {
        private Socket client = null;
        private String Sendstr;
        Server Server;

        public Client(String send, Server Serv)
        {
            Sendstr = send;
            Server = Serv;
        }

        /// <summary>
        /// Expects "a.b.c.d:port". A host name, a missing port or a non-numeric port throws inside
        /// the try and is reported as abnormal before any socket exists.
        /// </summary>
        public void Connect(String addr)
        {
            try
            {
                IPAddress ip = IPAddress.Parse(addr.Split(':')[0]);
                IPEndPoint point = new IPEndPoint(ip, int.Parse(addr.Split(':')[1]));

                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                client.BeginConnect(point, ConnectCallback, client);
            }
            catch
            {
                Server.RunStatus = Application.Current.FindResource("strAbnormal").ToString();
                App.log.Debug(string.Format("{0},{1}--{2}", Server.Name, Server.Address, Server.RunStatus));
                App.window.Dispatcher.BeginInvoke(App.addMessage, string.Format("{0},{1}--{2}",Server.Name,Server.Address,Server.RunStatus));
            }
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // EndConnect rethrows a connect failure, which lands in the catch. Close then only
                // closes the unconnected socket.
                client.EndConnect(ar);
                SendData();
            }
            catch
            {
                Close();
                Server.RunStatus = Application.Current.FindResource("strAbnormal").ToString();
                App.log.Debug(string.Format("{0},{1}--{2}", Server.Name, Server.Address, Server.RunStatus));
                App.window.Dispatcher.BeginInvoke(App.addMessage, string.Format("{0},{1}--{2}", Server.Name, Server.Address, Server.RunStatus));
            }
        }
        /// <summary>
        /// Requires client to be connected first by Connect.
        /// </summary>
        public void SendData()
        {
            try
            {
                Byte[] bytesSent = Encoding.UTF8.GetBytes(Sendstr);
                client.BeginSend(bytesSent, 0, bytesSent.Length, SocketFlags.None, SendCallback, client);
            }
            catch {
                client.Close();
                client = null;
                Server.RunStatus = Application.Current.FindResource("strAbnormal").ToString();
                App.log.Debug(string.Format("{0},{1}--{2}", Server.Name, Server.Address, Server.RunStatus));
                App.window.Dispatcher.BeginInvoke(App.addMessage, string.Format("{0},{1}--{2}", Server.Name, Server.Address, Server.RunStatus));
            }
        }
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                client.EndSend(ar);
                // RemoteEndPoint is read here, before the finally block runs Close and nulls the
                // socket.
                App.log.Debug(string.Format("Sendto[{0}]：\n{1}",client.RemoteEndPoint,Sendstr));
                App.window.Dispatcher.BeginInvoke(App.addMessage, string.Format("Sendto[{0}]：\n{1}",client.RemoteEndPoint,Sendstr));
                Server.RunStatus = Application.Current.FindResource("strNormal").ToString();
            }
            catch {
                Server.RunStatus = Application.Current.FindResource("strAbnormal").ToString();
                App.log.Debug(string.Format("{0},{1}--{2}", Server.Name, Server.Address, Server.RunStatus));
                App.window.Dispatcher.BeginInvoke(App.addMessage, string.Format("{0},{1}--{2}", Server.Name, Server.Address, Server.RunStatus));
            }
            finally
            {
                // Closing in finally means every send, whether it succeeds or fails, ends the
                // connection.
                Close();
            }
        }
        /// <summary>
        /// Does nothing when there is no socket. A socket that is not connected is only closed;
        /// a connected one is logged, shut down in both directions and closed with a timeout.
        /// </summary>
        private void Close()
        {
            if (client == null)
            {
                return ;
            }
                
            if (!client.Connected)
            {
                client.Close();
                client = null;
                return ;
            }
            App.log.Debug(string.Format("Close[{0}]",client.RemoteEndPoint));
            App.window.Dispatcher.BeginInvoke(App.addMessage, string.Format("Close[{0}]", client.RemoteEndPoint));
            client.Shutdown(SocketShutdown.Both);
            // The timeout lets queued data still go out before the socket is released.
            client.Close(1000);
            client = null;
        }
    }
}
