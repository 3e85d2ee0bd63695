using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Common.Network.Filters;
using Common.Network.Packets;
using Common.Threading;

[assembly: InternalsVisibleTo("Signals.Tests")]

namespace Common.Network
{
    /// <summary>
    /// Base of the multiplayer server and client: a send queue that the network filters thin
    /// before each send, a sender thread, and the wire format (each packet a 4-byte length
    /// followed by the packet in BinaryFormatter form).
    /// </summary>
    public abstract class NetworkManager : IDisposable
    {
        /// <summary>
        /// A queued packet and the connection it goes to (null: every connection).
        /// </summary>
        public class OutgoingPacket
        {
            public Packet packet;
            public NetworkManagerConnection target;

            public OutgoingPacket(Packet packet, NetworkManagerConnection target)
            {
                this.packet = packet;
                this.target = target;
            }
        }

        private ThreadSafeQueue<OutgoingPacket> outgoing = new ThreadSafeQueue<OutgoingPacket>();
        private readonly List<INetworkFilter> filters = new List<INetworkFilter> { new TelerailFilter(), new CPZFilter() };
        private readonly AutoResetEvent pending = new AutoResetEvent(false);
        private Thread sender;
        private long bytesSent;
        private long bytesReceived;
        protected volatile bool active;

        public event EventHandler<LogEventArgs> Log;

        public string AppName { get; set; }
        public string Version { get; set; }
        public bool IsActive { get { return active; } }
        public bool Disposing { get; private set; }
        public DateTime StartTime { get; private set; }
        public long TotalBytesSended { get { return Interlocked.Read(ref bytesSent); } }
        public long TotalBytesReceived { get { return Interlocked.Read(ref bytesReceived); } }

        /// <summary>
        /// The packets still waiting to be sent; the head may be the one being written.
        /// </summary>
        internal OutgoingPacket[] Pending
        {
            get { return outgoing.ToArray(); }
        }

        /// <summary>
        /// Queues a packet and lets the filters drop what it supersedes. The sender thread keeps
        /// the head of the queue in place while writing it, which is why the filters never touch
        /// index 0.
        /// </summary>
        protected void Enqueue(Packet packet, NetworkManagerConnection target)
        {
            if (packet == null)
                return;
            outgoing.Enqueue(new OutgoingPacket(packet, target));
            foreach (INetworkFilter filter in filters)
            {
                filter.Filter(ref outgoing);
            }
            pending.Set();
        }

        /// <summary>
        /// The connections a queued packet is written to.
        /// </summary>
        protected abstract IEnumerable<NetworkManagerConnection> Targets(OutgoingPacket item);

        /// <summary>
        /// Handles one packet read from a connection (called on that connection's reader thread).
        /// </summary>
        internal abstract void Receive(NetworkManagerConnection connection, Packet packet);

        /// <summary>
        /// Called once a connection has closed.
        /// </summary>
        internal abstract void Closed(NetworkManagerConnection connection);

        protected void StartSending()
        {
            active = true;
            StartTime = DateTime.Now;
            sender = new Thread(SendLoop);
            sender.IsBackground = true;
            sender.Name = "NetworkManager sender";
            sender.Start();
        }

        private void SendLoop()
        {
            while (active)
            {
                pending.WaitOne(250);
                OutgoingPacket[] queued;
                while (active && (queued = outgoing.ToArray()).Length > 0)
                {
                    // The head stays queued while it is written.
                    OutgoingPacket item = queued[0];
                    byte[] frame = null;
                    try
                    {
                        frame = Frame(item.packet);
                    }
                    catch (SerializationException ex)
                    {
                        WriteLog(item.packet.GetType().Name + " not sent: " + ex.Message);
                    }
                    if (frame != null)
                    {
                        foreach (NetworkManagerConnection connection in Targets(item))
                        {
                            if (connection.Write(frame))
                                Interlocked.Add(ref bytesSent, frame.Length);
                        }
                    }
                    outgoing.Drop(item);
                }
            }
        }

        internal void CountReceived(int bytes)
        {
            Interlocked.Add(ref bytesReceived, bytes);
        }

        internal static byte[] Frame(Packet packet)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(new byte[4], 0, 4);
                new BinaryFormatter().Serialize(ms, packet);
                byte[] frame = ms.ToArray();
                byte[] length = BitConverter.GetBytes(frame.Length - 4);
                Array.Copy(length, frame, 4);
                return frame;
            }
        }

        internal static Packet Unframe(byte[] body)
        {
            using (MemoryStream ms = new MemoryStream(body))
            {
                return (Packet)new BinaryFormatter().Deserialize(ms);
            }
        }

        protected void WriteLog(string message)
        {
            EventHandler<LogEventArgs> handler = Log;
            if (handler != null)
                Raise(() => handler(this, new LogEventArgs(message)));
        }

        /// <summary>
        /// Runs an event of this manager; the server hands it to its owner's thread.
        /// </summary>
        protected virtual void Raise(Action action)
        {
            action();
        }

        protected virtual void Stop()
        {
            active = false;
            pending.Set();
        }

        public void Dispose()
        {
            Disposing = true;
            Stop();
        }
    }
}
