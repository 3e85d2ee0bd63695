/*
 * Wraps one TCP connection of a NetworkManager. Its constructor starts a background reader that
 * reads each 4-byte length and body, counts them with CountReceived and passes the unframed packet
 * to Receive. Other threads send whole frames through Write. A failed write, a broken stream or a
 * direct call all end in Close, which does its work only once and then calls the manager's Closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common.Multiplayer.MPTypes;

namespace Common.Network
{
    /// <summary>
    /// One TCP connection of a NetworkManager: writes whole frames and reads them on its own
    /// thread, handing each packet to its manager.
    /// </summary>
    public class NetworkManagerConnection
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly NetworkManager manager;
        private readonly object writeLock = new object();
        private readonly List<TimeSpan> pings = new List<TimeSpan>();
        /// <summary>
        /// Volatile because the reader thread, the sender thread and Close on any thread all read
        /// or clear it.
        /// </summary>
        private volatile bool connected = true;
        /// <summary>
        /// 0 while open and 1 once Close has begun; it is swapped atomically so that Close runs its
        /// body only once.
        /// </summary>
        private int closed;

        public string Address { get; private set; }
        public string Username { get; internal set; }
        public ClientTypes ClientType { get; internal set; }
        /// <summary>True once the server accepted this client's handshake.</summary>
        public bool HandshakeDone { get; internal set; }

        public bool IsConnected
        {
            get { return connected; }
        }

        internal NetworkManagerConnection(NetworkManager manager, TcpClient client)
        {
            this.manager = manager;
            this.client = client;
            // Turns off Nagle's algorithm so that small frames go out at once instead of being
            // held back to be combined.
            this.client.NoDelay = true;
            this.stream = client.GetStream();
            IPEndPoint remote = client.Client.RemoteEndPoint as IPEndPoint;
            Address = remote != null ? remote.Address.ToString() : "";
            Thread reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Name = "NetworkManager reader " + Address;
            reader.Start();
        }

        /// <summary>
        /// The mean of the round trips measured so far, zero before the first.
        /// </summary>
        public TimeSpan AveragePing
        {
            get
            {
                lock (pings)
                {
                    if (pings.Count == 0)
                        return TimeSpan.Zero;
                    long ticks = 0;
                    foreach (TimeSpan t in pings)
                        ticks += t.Ticks;
                    // Takes the integer mean of the ticks: 10 ms, 20 ms and 35 ms give 65 ms / 3,
                    // about 21.67 ms, with any remainder below one tick dropped.
                    return TimeSpan.FromTicks(ticks / pings.Count);
                }
            }
        }

        internal void AddPing(TimeSpan roundTrip)
        {
            lock (pings)
            {
                pings.Add(roundTrip);
                // Only the latest ten round trips count.
                if (pings.Count > 10)
                    pings.RemoveAt(0);
            }
        }

        /// <summary>
        /// Writes one frame; false (and the connection closed) when the peer is gone.
        /// </summary>
        internal bool Write(byte[] frame)
        {
            if (!connected)
                return false;
            try
            {
                // The lock keeps frames from two writing threads from interleaving in the stream.
                lock (writeLock)
                {
                    stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            Close();
            return false;
        }

        private void ReadLoop()
        {
            byte[] header = new byte[4];
            try
            {
                while (connected)
                {
                    if (!ReadFully(header))
                        break;
                    // BitConverter reads in the same machine byte order that NetworkManager.Frame
                    // used when it wrote the length with BitConverter.GetBytes.
                    int length = BitConverter.ToInt32(header, 0);
                    // A zero or negative length ends reading and closes the connection instead of
                    // allocating a buffer.
                    if (length <= 0)
                        break;
                    byte[] body = new byte[length];
                    if (!ReadFully(body))
                        break;
                    // Counts the header as well as the body: a 120-byte body adds 124.
                    manager.CountReceived(length + 4);
                    manager.Receive(this, NetworkManager.Unframe(body));
                }
            }
            catch (Exception ex)
            {
                // Once connected is false, the exception followed a Close, so only failures on an
                // open connection are traced.
                if (connected)
                    System.Diagnostics.Trace.WriteLine("Connection " + Address + ": " + ex.Message);
            }
            Close();
        }

        private bool ReadFully(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                // Read returns 0 when the peer has shut its side, and the false result then ends
                // the read loop.
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) == 1)
                return;
            connected = false;
            try
            {
                client.Close();
            }
            catch (Exception)
            {
            }
            // Runs once per connection, on whichever thread closed it first.
            manager.Closed(this);
        }
    }
}
