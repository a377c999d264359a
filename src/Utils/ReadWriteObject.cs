using System;
using System.Net.Sockets;

namespace APIMid.Utils
{
    /// <summary>
    /// One accepted connection and its receive and send buffers.
    /// </summary>
    public class ReadWriteObject : IDisposable
    {
        public const int BufferSize = 8192;

        private Socket socket;

        public byte[] Rcvbuffer = new byte[BufferSize];
        public byte[] Sendbuffer = new byte[BufferSize];

        public ReadWriteObject(Socket socket)
        {
            this.socket = socket;
        }

        public void ClearBuffer()
        {
            Array.Clear(Rcvbuffer, 0, Rcvbuffer.Length);
            Array.Clear(Sendbuffer, 0, Sendbuffer.Length);
        }

        /// <summary>
        /// Shuts down and closes the socket; a peer that has already gone is not an error.
        /// </summary>
        public void Dispose()
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            socket.Close();
        }
    }
}
