/*
 * Drives HttpWebSocket against a one-shot listener on loopback and checks both the raw request
 * line it sends and the body it passes on. HttpWebSocket reports only through its ReceiveDone and
 * ReceiveError callbacks on a pool thread, so each test turns them into a TaskCompletionSource and
 * awaits it through Within, which fails the test after 15 seconds instead of hanging. One test
 * opens and closes a listener to get a port where nothing listens; another throws inside
 * ReceiveDone to show that the exception reaches ReceiveError.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using APIMid.Utils;
using Xunit;

namespace APIMid.Tests
{
    public class HttpWebSocketTests
    {
        private const string Reply = "<rsp stat=\"ok\"><config><item id=\"605\" value=\"\"/></config></rsp>";

        [Fact]
        public async Task Request_SendsTheGetAndHandsOnTheBody()
        {
            using (OneReplyGateway gateway = new OneReplyGateway())
            {
                // The %26 stays escaped because Uri keeps an escaped ampersand in PathAndQuery, so
                // the gateway still sees a single id51 value.
                string body = await Done(socket => socket.GetHtmlUseSocket(gateway.Url + "xml?method=gw.account.login&id51=p%26w"));

                Assert.Equal("GET /xml?method=gw.account.login&id51=p%26w HTTP/1.0", await gateway.RequestLine);
                Assert.Equal(Reply, body);
            }
        }

        [Fact]
        public async Task TwoArgumentForm_ResolvesThePathAgainstTheUrl()
        {
            using (OneReplyGateway gateway = new OneReplyGateway())
            {
                // The url ends in "xml?" and the path is relative, so resolving replaces the last
                // segment and the old empty query, and the request becomes /xml?method=....
                await Done(socket => socket.GetHtmlUseSocket(gateway.Url + "xml?", "xml?method=gw.config.get&line_id=1&id=599&pass=pw"));

                Assert.Equal("GET /xml?method=gw.config.get&line_id=1&id=599&pass=pw HTTP/1.0", await gateway.RequestLine);
            }
        }

        [Fact]
        public async Task NobodyListening_GoesToReceiveError()
        {
            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            // Port 0 lets the system choose a free port. After Stop nothing listens there, so the
            // connect fails. If it hung instead, HttpWebSocket's own 10-second timeout would still
            // report before Within's 15 seconds.
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();

            HttpWebSocket socket = new HttpWebSocket();
            TaskCompletionSource<string> error = new TaskCompletionSource<string>();
            // An unexpected success sets null, which fails the IsNullOrEmpty assertion at once
            // instead of waiting out the delay.
            socket.ReceiveDone = str => error.TrySetResult(null);
            socket.ReceiveError = str => error.TrySetResult(str);
            socket.GetHtmlUseSocket(string.Format("http://127.0.0.1:{0}/xml?method=gw.account.logout", port));

            Assert.False(string.IsNullOrEmpty(await Within(error.Task)));
        }

        [Fact]
        public async Task ThrowingReceiveDone_GoesToReceiveError()
        {
            using (OneReplyGateway gateway = new OneReplyGateway())
            {
                HttpWebSocket socket = new HttpWebSocket();
                TaskCompletionSource<string> error = new TaskCompletionSource<string>();
                socket.ReceiveDone = str => { throw new InvalidOperationException("parse failed"); };
                socket.ReceiveError = str => error.TrySetResult(str);
                socket.GetHtmlUseSocket(gateway.Url + "xml?method=gw.config.get&id=4000");

                Assert.Equal("parse failed", await Within(error.Task));
            }
        }

        private static Task<string> Done(Action<HttpWebSocket> request)
        {
            HttpWebSocket socket = new HttpWebSocket();
            TaskCompletionSource<string> done = new TaskCompletionSource<string>();
            socket.ReceiveDone = str => done.TrySetResult(str);
            // A reported error faults the task, so awaiting it rethrows and the test fails with
            // the error text.
            socket.ReceiveError = str => done.TrySetException(new Exception(str));
            request(socket);
            return Within(done.Task);
        }

        private static async Task<string> Within(Task<string> task)
        {
            // WhenAny returns whichever task finishes first. If the delay wins, Assert.Same fails.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(15000)));
            return await task;
        }

        /// <summary>
        /// Answers one request on 127.0.0.1 with Reply and records its request line.
        /// </summary>
        private class OneReplyGateway : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public Task<string> RequestLine;

            public string Url
            {
                // LocalEndpoint gives the port that the system chose for port 0 once Start has
                // run.
                get { return string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)listener.LocalEndpoint).Port); }
            }

            public OneReplyGateway()
            {
                listener.Start();
                // Serve runs on a pool thread so that the constructor returns at once. RequestLine
                // completes after one client has been answered.
                RequestLine = Task.Run(() => Serve());
            }

            private string Serve()
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine();
                    // Skips headers up to the blank line that ends the request head. ReadLine
                    // gives an empty string there, or null if the client closes first.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    // No Content-Length is sent, so the client's body is everything after the
                    // blank line until this side closes the connection when the using block ends.
                    byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\n\r\n" + Reply);
                    stream.Write(reply, 0, reply.Length);
                    return requestLine;
                }
            }

            public void Dispose()
            {
                // Stopping the listener makes a pending AcceptTcpClient throw. A test whose
                // request never arrived therefore ends with RequestLine faulted rather than a
                // blocked thread.
                listener.Stop();
            }
        }
    }
}
