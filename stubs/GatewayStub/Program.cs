// A stand-in for the telephony gateway (an IP PBX device), for trying APIMid on a machine
// without one. It is not the device: it answers the HTTP requests that APIMid sends, from a small
// built-in table of lines, and sends the gateway's event messages to its API server address
// (item 605) when a line is typed on its console:
//   event NAME [number]      <Event attribute="NAME"><ext id="number"/></Event>
//   cdr CPN CDPN [trunk]     <Cdr><CPN/><CDPN/><TrunkNumber/></Cdr>
// Usage: GatewayStub.exe ADDRESS PORT PASSWORD, for example 127.0.0.2 8080 secret.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace GatewayStub
{
    class Program
    {
        private const string XmlHead = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n";

        /// <summary>
        /// The lines by config id: prefix-id/line_id/number.
        /// </summary>
        private static readonly Dictionary<string, string[]> Lines = new Dictionary<string, string[]>
        {
            { "4000", new[] { "fxs-1/1/801", "fxs-2/2/802", "fxs-3/3/803" } },
            { "4001", new[] { "fxo-1/4/6001", "fxo-2/5/6002" } },
            { "4020", new[] { "sip-1/6/811", "sip-2/7/812" } },
            { "4021", new[] { "trunk-1/8/7001", "trunk-2/9/7002" } },
        };

        private static readonly object sync = new object();
        private static IPAddress address;
        private static string password;
        private static string apiServerAddr = "";
        private static bool restartPending;
        private static readonly Dictionary<string, string> subscriptions = new Dictionary<string, string>();

        static int Main(string[] args)
        {
            int port;
            if (args.Length != 3 || !IPAddress.TryParse(args[0], out address) || !int.TryParse(args[1], out port))
            {
                Console.Error.WriteLine("Usage: GatewayStub.exe ADDRESS PORT PASSWORD");
                return 2;
            }
            password = args[2];

            TcpListener listener = new TcpListener(address, port);
            listener.Start();
            Log("Gateway stand-in on {0}:{1}", address, port);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(state => Serve(client));
                }
            }).Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length >= 2 && words[0] == "event")
                {
                    SendMessage(string.Format("<Event attribute=\"{0}\"><ext id=\"{1}\"/></Event>", Escape(words[1]), words.Length > 2 ? Escape(words[2]) : ""));
                }
                else if (words.Length >= 3 && words[0] == "cdr")
                {
                    SendMessage(string.Format("<Cdr><CPN>{0}</CPN><CDPN>{1}</CDPN><TrunkNumber>{2}</TrunkNumber></Cdr>", Escape(words[1]), Escape(words[2]), words.Length > 3 ? Escape(words[3]) : ""));
                }
                else if (words.Length > 0)
                {
                    Console.WriteLine("event NAME [number] | cdr CPN CDPN [trunk]");
                }
            }
            // With no console input left, the listener thread keeps the stand-in serving.
            return 0;
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 10000;
                    string request = ReadRequest(stream);
                    Log("Request from {0}:\n{1}", client.Client.RemoteEndPoint, request);

                    string reply = Answer(request);
                    byte[] body = Encoding.UTF8.GetBytes(reply);
                    byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", body.Length));
                    stream.Write(head.Concat(body).ToArray(), 0, head.Length + body.Length);
                    Log("Reply:\n{0}", reply);
                }
            }
            catch (Exception err)
            {
                Log("Connection failed: {0}", err.Message);
            }
        }

        /// <summary>
        /// Reads the head, and a body of Content-Length bytes when one is declared.
        /// </summary>
        private static string ReadRequest(NetworkStream stream)
        {
            MemoryStream data = new MemoryStream();
            byte[] buffer = new byte[4096];
            int len;
            while ((len = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                data.Write(buffer, 0, len);
                string text = Encoding.UTF8.GetString(data.ToArray());
                int headEnd = HeadEnd(text);
                if (headEnd >= 0 && Encoding.UTF8.GetByteCount(text.Substring(headEnd)) >= ContentLength(text.Substring(0, headEnd)))
                    return text;
            }
            return Encoding.UTF8.GetString(data.ToArray());
        }

        private static int ContentLength(string head)
        {
            foreach (string line in head.Split('\n'))
            {
                string[] header = line.Split(new[] { ':' }, 2);
                int length;
                if (header.Length == 2 && header[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase) && int.TryParse(header[1].Trim(), out length))
                    return length;
            }
            return 0;
        }

        /// <summary>
        /// Where the body starts: after the first blank line, with either line ending.
        /// </summary>
        private static int HeadEnd(string text)
        {
            int crlf = text.IndexOf("\r\n\r\n");
            int lf = text.IndexOf("\n\n");
            if (crlf >= 0 && (lf < 0 || crlf < lf)) return crlf + 4;
            return lf < 0 ? -1 : lf + 2;
        }

        private static string Answer(string request)
        {
            string[] requestLine = request.Split('\n')[0].Trim().Split(' ');
            if (requestLine[0] == "POST")
            {
                int headEnd = HeadEnd(request);
                return AnswerXmlRequest(headEnd < 0 ? "" : request.Substring(headEnd));
            }
            if (requestLine[0] != "GET" || requestLine.Length < 2)
            {
                return Rsp("fail");
            }

            string target = requestLine[1];
            int query = target.IndexOf('?');
            string path = query < 0 ? target : target.Substring(0, query);
            List<KeyValuePair<string, string>> args = (query < 0 ? "" : target.Substring(query + 1))
                .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(Uri.UnescapeDataString(p[0]), p.Length > 1 ? Uri.UnescapeDataString(p[1]) : ""))
                .ToList();
            string method = Arg(args, "method");

            lock (sync)
            {
                if (method == "gw.account.login")
                {
                    return Rsp(Arg(args, "id51") == password ? "ok" : "fail");
                }
                string pass = Arg(args, "pass");
                bool isAuth = path.TrimStart('/').Equals("Auth", StringComparison.OrdinalIgnoreCase);
                if (pass != password && !(isAuth && pass == Md5Base64(password)))
                {
                    return Rsp("fail");
                }

                switch (method)
                {
                    case "gw.account.logout":
                        return Rsp("ok");
                    case "gw.app.reboot":
                        restartPending = false;
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            Thread.Sleep(2000);
                            SendMessage("<Event attribute=\"BOOTUP\"/>");
                        });
                        return Rsp("ok");
                    case "gw.config.get":
                        return ConfigGet(args);
                    case "gw.config.set":
                        return ConfigSet(args, isAuth);
                }
                return Rsp("fail");
            }
        }

        private static string ConfigGet(List<KeyValuePair<string, string>> args)
        {
            StringBuilder items = new StringBuilder();
            string[] lineIds = Args(args, "line_id");
            if (lineIds.Length > 0)
            {
                foreach (string lineId in lineIds)
                {
                    string value;
                    if (!subscriptions.TryGetValue(lineId, out value)) value = "0x00000007";
                    items.AppendFormat("<item id=\"599\" line_id=\"{0}\" value=\"{1}\"/>", Escape(lineId), value);
                }
            }
            else
            {
                string id = Arg(args, "id");
                if (id == "605")
                {
                    items.AppendFormat("<item id=\"605\" value=\"{0}\"/>", Escape(apiServerAddr));
                }
                else if (Lines.ContainsKey(id))
                {
                    items.AppendFormat("<item id=\"{0}\">", id);
                    foreach (string line in Lines[id])
                    {
                        items.AppendFormat("<line>{0}</line>", line);
                    }
                    items.Append("</item>");
                }
                else
                {
                    return Rsp("fail");
                }
            }
            return string.Format("{0}<rsp stat=\"ok\"><config>{1}</config></rsp>", XmlHead, items);
        }

        private static string ConfigSet(List<KeyValuePair<string, string>> args, bool isAuth)
        {
            if (isAuth)
            {
                apiServerAddr = Arg(args, "api_server_addr");
                return Rsp("ok");
            }
            string id605 = Arg(args, "id605");
            if (id605 != null)
            {
                apiServerAddr = id605;
                restartPending = true;
            }
            if (Arg(args, "id1070") != null)
            {
                restartPending = true;
            }
            // Each line_id is followed by its own id599.
            string lineId = null;
            foreach (KeyValuePair<string, string> arg in args)
            {
                if (arg.Key == "line_id") lineId = arg.Value;
                else if (arg.Key == "id599" && lineId != null) subscriptions[lineId] = arg.Value;
            }
            return Rsp(restartPending ? "restart" : "ok");
        }

        /// <summary>
        /// An XML request relayed from a control server: ok, naming its root element.
        /// </summary>
        private static string AnswerXmlRequest(string body)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(body.Trim());
                return string.Format("{0}<rsp stat=\"ok\" request=\"{1}\"/>", XmlHead, Escape(doc.DocumentElement.Name));
            }
            catch (XmlException)
            {
                return Rsp("fail");
            }
        }

        /// <summary>
        /// Posts one gateway message to the API server address (605), from the stand-in's own
        /// address, since the relay tells the gateway from the API servers by source IP.
        /// </summary>
        private static void SendMessage(string xml)
        {
            string target;
            lock (sync)
            {
                target = apiServerAddr;
            }
            string[] parts = target.Split(':');
            IPAddress ip;
            int port;
            if (parts.Length != 2 || !IPAddress.TryParse(parts[0], out ip) || !int.TryParse(parts[1], out port))
            {
                Log("No API server address (605) to send to: \"{0}\"", target);
                return;
            }
            string body = XmlHead + xml + "\n";
            string message = string.Format("POST /xml HTTP/1.0\r\nContent-Type: text/xml\r\nContent-Length: {0}\r\n\r\n{1}", Encoding.UTF8.GetByteCount(body), body);
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Bind(new IPEndPoint(address, 0));
                    socket.Connect(ip, port);
                    socket.Send(Encoding.UTF8.GetBytes(message));
                    socket.Shutdown(SocketShutdown.Both);
                }
                Log("Sent to {0}:\n{1}", target, message);
            }
            catch (SocketException err)
            {
                Log("Sending to {0} failed: {1}", target, err.Message);
            }
        }

        private static string Rsp(string stat)
        {
            return string.Format("{0}<rsp stat=\"{1}\"/>", XmlHead, stat);
        }

        private static string Arg(List<KeyValuePair<string, string>> args, string key)
        {
            return args.Where(a => a.Key == key).Select(a => a.Value).FirstOrDefault();
        }

        private static string[] Args(List<KeyValuePair<string, string>> args, string key)
        {
            return args.Where(a => a.Key == key).Select(a => a.Value).ToArray();
        }

        private static string Md5Base64(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        private static string Escape(string text)
        {
            return SecurityElement.Escape(text);
        }

        private static void Log(string format, params object[] args)
        {
            Console.WriteLine("[{0:HH:mm:ss}] {1}", DateTime.Now, string.Format(format, args));
        }
    }
}
