// A stand-in for the central lobby server's port check (which connects back to the host from
// outside), because that server is a server of others which can't be had here. It reads the
// port from the server code and tries to connect to it on this machine's loopback instead.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Common.Multiplayer
{
    public class PortCheck : IDisposable
    {
        public delegate void OnPortCheckResult(bool success, string details);

        public event OnPortCheckResult PortCheckResult;

        private readonly string serverCode;
        private volatile bool disposed;

        public PortCheck(string url, string serverCode)
        {
            this.serverCode = serverCode;
        }

        /// <summary>
        /// Checks the port in the background and reports the result.
        /// </summary>
        public void Query()
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                bool success = false;
                string details;
                IPAddress address = null;
                ushort port = 0;
                if (!ConnectNumber.TryParseShort(serverCode, ref address, ref port))
                {
                    details = "No valid server code.";
                }
                else
                {
                    try
                    {
                        using (TcpClient client = new TcpClient())
                        {
                            client.Connect(IPAddress.Loopback, port);
                        }
                        success = true;
                        details = "Port " + port + " is open.";
                    }
                    catch (SocketException ex)
                    {
                        details = ex.Message;
                    }
                }
                if (!disposed && PortCheckResult != null)
                    PortCheckResult(success, details);
            });
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
