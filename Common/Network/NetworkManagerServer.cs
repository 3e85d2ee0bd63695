/*
 * Accepts TCP clients on a background thread and keeps each one in a list that the accept thread,
 * the receive path and callers share under a lock. A new connection's first packet must be a
 * handshake. Handshake checks MaxClients, asks ConfirmClientHandshake synchronously, answers the
 * client and marks it joined. After that, Receive turns each client packet into the matching
 * event, raised on the owner's thread when it has a handle and otherwise on the network thread.
 * Outgoing packets are queued through Enqueue with one target connection, or with null for every
 * joined client, which Targets resolves. Listen must run before anything is accepted; Stop ends
 * listening and closes every listed connection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Common.Network.EventArgs;
using Common.Network.Packets;
using Common.Network.Packets.FromClient;

namespace Common.Network
{
    /// <summary>
    /// The host of a multiplayer game: listens on Port, answers handshakes, sends packets to its
    /// clients and raises an event for each packet they send, on the owner's thread.
    /// </summary>
    public class NetworkManagerServer : NetworkManager
    {
        private readonly Control owner;
        /// <summary>
        /// Holds every accepted connection, whether or not it has finished its handshake. The
        /// accept thread adds to it and Closed removes from it, and each access locks the list
        /// itself.
        /// </summary>
        private readonly List<NetworkManagerConnection> connections = new List<NetworkManagerConnection>();
        /// <summary>
        /// Null until Listen runs, which is why Stop tests it.
        /// </summary>
        private TcpListener listener;

        /// <summary>
        /// This is the only event run synchronously (through Invoke), so the handler's verdict in e
        /// can be read back before the answer goes out. All the other events go through Fire and
        /// are posted without waiting.
        /// </summary>
        public event EventHandler<ConfirmHandshakeEventArgs> ConfirmClientHandshake;
        public event EventHandler<HandshakeDoneEventArgs> ClientHandshakeDone;
        /// <summary>
        /// Raised as soon as a socket is accepted, before any handshake, so only the address is
        /// known.
        /// </summary>
        public event EventHandler<ClientConnectedEventArgs> ClientConnected;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
        public event EventHandler<HitPointEventArgs> Hitpoint;
        public event EventHandler<MessageEventArgs> Message;
        public event EventHandler<TelerailCommandEventArgs> TelerailCommand;
        public event EventHandler<CommSystemLocationCommandEventArgs> CommSystemLocationCommand;
        public event EventHandler<ConvoButtonClickedEventArgs> ConvoButtonClicked;
        public event EventHandler<WrittenOrderResultEventArgs> WrittenOrderResult;
        public event EventHandler<TrainChosenEventArgs> TrainChosen;
        public event EventHandler<TimeTableSearchEventArgs> TimeTableSearch;
        public event EventHandler<TileUIEventArgs> TileUICommand;
        public event EventHandler<ClientPlacesDescriptorEventArgs> PlaceDescriptor;

        /// <summary>The port to listen on; 0 picks a free one, which Listen writes back.</summary>
        public int Port { get; set; }
        /// <summary>How many clients may join at once; 0 for no limit.</summary>
        public uint MaxClients { get; set; }

        /// <param name="owner">The control whose thread runs the events; null runs them on the network threads.</param>
        public NetworkManagerServer(Control owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The clients that finished their handshake.
        /// </summary>
        public List<ClientInfo> Clients
        {
            get
            {
                // Builds a fresh list on each read from the snapshot that Joined returns.
                List<ClientInfo> result = new List<ClientInfo>();
                foreach (NetworkManagerConnection connection in Joined())
                    result.Add(new ClientInfo(connection));
                return result;
            }
        }

        /// <summary>
        /// Counts joined clients only; sockets still handshaking are left out. Handshake compares
        /// this number with MaxClients.
        /// </summary>
        public int ClientCount
        {
            get { return Joined().Count; }
        }

        private List<NetworkManagerConnection> Joined()
        {
            lock (connections)
            {
                // FindAll returns a new list, so callers walk the result after the lock is
                // released. A connection needs both a completed handshake and a live socket to be
                // included.
                return connections.FindAll(c => c.HandshakeDone && c.IsConnected);
            }
        }

        public void Listen()
        {
            listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            // With Port 0 the system binds a free port, say 50123, and Port then reads 50123 so
            // callers can show or pass on the real number.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Sending starts before the accept thread exists, so no connection is accepted before
            // StartSending has run.
            StartSending();
            Thread acceptor = new Thread(AcceptLoop);
            // As a background thread, it does not keep the process alive if Stop is never called.
            acceptor.IsBackground = true;
            acceptor.Name = "NetworkManagerServer listener";
            acceptor.Start();
            WriteLog("Listening on port " + Port + ".");
        }

        private void AcceptLoop()
        {
            // The loop also ends when AcceptTcpClient throws below.
            while (active)
            {
                TcpClient client;
                try
                {
                    // Blocks until a client connects. listener.Stop in Stop makes this throw, and
                    // each of the three catches ends the thread without logging.
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (InvalidOperationException)
                {
                    break;
                }
                // Every accepted socket is listed at once, before its handshake; it counts as a
                // client only after Handshake sets HandshakeDone.
                NetworkManagerConnection connection = new NetworkManagerConnection(this, client);
                lock (connections)
                {
                    connections.Add(connection);
                }
                WriteLog(connection.Address + " connected.");
                Fire(ClientConnected, new ClientConnectedEventArgs(connection.Address));
            }
        }

        public void SendTo(NetworkManagerConnection client, Packet packet)
        {
            // A null client is dropped here because a null target means every joined client (see
            // Targets), so passing it on would broadcast.
            if (client != null)
                Enqueue(packet, client);
        }

        public void SendToAll(Packet packet)
        {
            Enqueue(packet, null);
        }

        /// <summary>
        /// Finds the joined client with this user name.
        /// </summary>
        public bool IsClientConnected(string username, out NetworkManagerConnection client)
        {
            client = Joined().Find(c => c.Username == username);
            return client != null;
        }

        protected override IEnumerable<NetworkManagerConnection> Targets(OutgoingPacket item)
        {
            // A targeted packet goes to that connection even if its handshake is not done. A
            // broadcast resolves to the joined clients at the time Targets is called.
            if (item.target != null)
                return new[] { item.target };
            return Joined();
        }

        internal override void Receive(NetworkManagerConnection connection, Packet packet)
        {
            // Until its handshake succeeds, a connection may send only a HandshakePacket; any
            // other packet closes it.
            if (!connection.HandshakeDone)
            {
                HandshakePacket handshake = packet as HandshakePacket;
                if (handshake != null)
                    Handshake(connection, handshake);
                else
                    connection.Close();
                return;
            }
            // The sender's name comes from the handshake and not from the packet, so a
            // MessagePacket's own User field is not used.
            string user = connection.Username;
            if (packet is PingPacket)
                connection.AddPing(DateTime.UtcNow - ((PingPacket)packet).Sent);
            else if (packet is HitPointPacket)
                Fire(Hitpoint, new HitPointEventArgs((HitPointPacket)packet));
            else if (packet is MessagePacket)
                Fire(Message, new MessageEventArgs(user, ((MessagePacket)packet).Message));
            else if (packet is TelerailCommandPacket)
                Fire(TelerailCommand, new TelerailCommandEventArgs(((TelerailCommandPacket)packet).Command));
            else if (packet is CommSystemLocationCommandPacket)
                Fire(CommSystemLocationCommand, new CommSystemLocationCommandEventArgs(((CommSystemLocationCommandPacket)packet).Command, user));
            else if (packet is ConvoButtonClickedPacket)
                Fire(ConvoButtonClicked, new ConvoButtonClickedEventArgs(((ConvoButtonClickedPacket)packet).ID, user));
            else if (packet is WrittenOrderResultPacket)
                Fire(WrittenOrderResult, new WrittenOrderResultEventArgs(((WrittenOrderResultPacket)packet).Data));
            else if (packet is TrainChosenPacket)
                Fire(TrainChosen, new TrainChosenEventArgs(((TrainChosenPacket)packet).ButtonID, ((TrainChosenPacket)packet).Guid));
            else if (packet is TimeTableSearchPacket)
                Fire(TimeTableSearch, new TimeTableSearchEventArgs(connection, ((TimeTableSearchPacket)packet).TrainID));
            else if (packet is TileUIPacket)
                Fire(TileUICommand, new TileUIEventArgs(((TileUIPacket)packet).TileButtons, ((TileUIPacket)packet).GroupButtons));
            else if (packet is PlaceDescriptorPacket)
                Fire(PlaceDescriptor, new ClientPlacesDescriptorEventArgs(((PlaceDescriptorPacket)packet).Tile, ((PlaceDescriptorPacket)packet).Descriptor));
            else
                WriteLog("Unexpected " + packet.GetType().Name + " from " + connection.Address + ".");
        }

        /// <summary>
        /// A full server refuses; otherwise the owner decides through ConfirmClientHandshake
        /// (no handler: accepted). The client gets the answer; a refused one is closed.
        /// </summary>
        private void Handshake(NetworkManagerConnection connection, HandshakePacket handshake)
        {
            ConfirmHandshakeEventArgs e = new ConfirmHandshakeEventArgs(handshake.Username, handshake.Password, connection.Address, handshake.Version);
            // Only joined clients count. With MaxClients 4 and four joined, 4 >= 4 gives
            // ServerFull without asking the owner; with three joined, the owner is asked.
            // MaxClients 0 skips the check.
            if (MaxClients > 0 && ClientCount >= MaxClients)
            {
                e.Reject(ConfirmHandshakeEventArgs.RejectReason.ServerFull);
            }
            else
            {
                // Copied to a local so that an unsubscribe on another thread between the null test
                // and the call cannot leave a null delegate.
                EventHandler<ConfirmHandshakeEventArgs> handler = ConfirmClientHandshake;
                if (handler != null)
                    Invoke(() => handler(this, e));
            }
            // The answer is written to the connection directly, ahead of the Close below. A
            // refused client gets it too, so it learns the Reason.
            connection.Write(Frame(new HandshakeResultPacket(e.Accepted, e.Reason)));
            if (!e.Accepted)
            {
                WriteLog(connection.Address + " refused: " + e.Reason + ".");
                connection.Close();
                return;
            }
            // A null name becomes empty, so a joined connection's Username is never null.
            connection.Username = handshake.Username ?? "";
            connection.ClientType = handshake.ClientType;
            // Set last; from here the connection counts in Joined, ClientCount, Clients and
            // broadcasts.
            connection.HandshakeDone = true;
            Fire(ClientHandshakeDone, new HandshakeDoneEventArgs(connection));
        }

        internal override void Closed(NetworkManagerConnection connection)
        {
            lock (connections)
            {
                // A false Remove means this connection was already handled, so ClientDisconnected
                // is raised at most once per accepted connection.
                if (!connections.Remove(connection))
                    return;
            }
            WriteLog(connection.Address + " disconnected.");
            // A client that never finished its handshake is reported with an empty name.
            Fire(ClientDisconnected, new ClientDisconnectedEventArgs(connection.Address, connection.HandshakeDone ? connection.Username : ""));
        }

        /// <summary>
        /// Closes every client connection; the server keeps listening.
        /// </summary>
        public void CloseAll()
        {
            List<NetworkManagerConnection> all;
            lock (connections)
            {
                // The copy is taken under the lock and closed outside it, so Closed can lock and
                // remove entries while this loop runs on a list that does not change.
                all = new List<NetworkManagerConnection>(connections);
            }
            foreach (NetworkManagerConnection connection in all)
                connection.Close();
        }

        private void Fire<T>(EventHandler<T> handler, T e) where T : System.EventArgs
        {
            // With no subscribers, nothing is posted to the owner.
            if (handler != null)
                Raise(() => handler(this, e));
        }

        private bool OwnerReady
        {
            // BeginInvoke and Invoke need a created handle that is not disposed. Before the handle
            // exists or after disposal, events run on the network thread instead.
            get { return owner != null && owner.IsHandleCreated && !owner.IsDisposed; }
        }

        protected override void Raise(Action action)
        {
            if (OwnerReady)
            {
                try
                {
                    // Posts the handler to the owner's thread and returns at once; the network
                    // thread does not wait.
                    owner.BeginInvoke(action);
                    return;
                }
                catch (InvalidOperationException)
                {
                }
            }
            // Reached when the owner is not ready, or when BeginInvoke threw because the handle
            // went away after the check; the handler then runs on this thread.
            action();
        }

        /// <summary>
        /// Runs an event on the owner's thread and waits for it.
        /// </summary>
        private void Invoke(Action action)
        {
            // On the owner's own thread (InvokeRequired false), the action runs directly.
            if (OwnerReady && owner.InvokeRequired)
            {
                try
                {
                    // Blocks this network thread until the owner's thread has run the handler.
                    owner.Invoke(action);
                    return;
                }
                catch (InvalidOperationException)
                {
                }
            }
            action();
        }

        protected override void Stop()
        {
            // base.Stop comes first. listener.Stop then unblocks AcceptTcpClient, ending
            // AcceptLoop, and CloseAll closes every connection, including those still handshaking.
            base.Stop();
            if (listener != null)
                listener.Stop();
            CloseAll();
        }
    }
}
