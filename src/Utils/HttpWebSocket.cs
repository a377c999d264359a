using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace APIMid.Utils
{
    /// <summary>
    /// Sends one HTTP GET to the gateway per call, each on its own connection and worker thread.
    /// The reply body goes to ReceiveDone; any failure, including one thrown by ReceiveDone,
    /// goes to ReceiveError as its message.
    /// </summary>
    public class HttpWebSocket
    {
        /// <summary>
        /// Connect, send and receive timeout, in milliseconds
        /// </summary>
        private const int TimeOut = 10000;

        public Action<string> ReceiveDone;
        public Action<string> ReceiveError;

        public void GetHtmlUseSocket(string url)
        {
            ThreadPool.QueueUserWorkItem(state => Request(() => new Uri(url)));
        }

        /// <summary>
        /// path is resolved against url as a relative URL, so "http://h:80/xml?" with
        /// "xml?method=..." asks for "/xml?method=...".
        /// </summary>
        public void GetHtmlUseSocket(string url, string path)
        {
            ThreadPool.QueueUserWorkItem(state => Request(() => new Uri(new Uri(url), path)));
        }

        private void Request(Func<Uri> getUri)
        {
            try
            {
                string body = Get(getUri());
                if (ReceiveDone != null)
                    ReceiveDone(body);
            }
            catch (Exception err)
            {
                try
                {
                    if (ReceiveError != null)
                        ReceiveError(err.Message);
                }
                catch
                {
                    // Nothing may leave the worker thread: it would end the process.
                }
            }
        }

        private static string Get(Uri uri)
        {
            using (TcpClient client = new TcpClient())
            {
                IAsyncResult connect = client.BeginConnect(uri.Host, uri.Port, null, null);
                if (!connect.AsyncWaitHandle.WaitOne(TimeOut))
                    throw new TimeoutException(string.Format("No answer from {0}:{1}", uri.Host, uri.Port));
                client.EndConnect(connect);
                client.SendTimeout = TimeOut;
                client.ReceiveTimeout = TimeOut;

                Stream stream = client.GetStream();
                if (uri.Scheme == Uri.UriSchemeHttps)
                {
                    SslStream sslStream = new SslStream(stream);
                    sslStream.AuthenticateAsClient(uri.Host);
                    stream = sslStream;
                }
                using (stream)
                {
                    // HTTP/1.0 with Connection: close, so the reply ends when the gateway closes.
                    string request = string.Format("GET {0} HTTP/1.0\r\nHost: {1}:{2}\r\nConnection: close\r\n\r\n", uri.PathAndQuery, uri.Host, uri.Port);
                    byte[] bytes = Encoding.ASCII.GetBytes(request);
                    stream.Write(bytes, 0, bytes.Length);

                    MemoryStream reply = new MemoryStream();
                    stream.CopyTo(reply);
                    string text = Encoding.UTF8.GetString(reply.ToArray());
                    int bodyStart = text.IndexOf("\r\n\r\n");
                    return bodyStart < 0 ? text : text.Substring(bodyStart + 4);
                }
            }
        }
    }
}
