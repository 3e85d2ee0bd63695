using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Common.Multiplayer.MPTypes;
using Common.Network.EventArgs;
using Common.Network.Packets;

namespace Common.Network
{
    /// <summary>
    /// A client of a multiplayer game: connects to the server at the address the user enters,
    /// introduces itself, answers the server's pings and hands on every other packet it gets.
    /// </summary>
    public class NetworkManagerClient : NetworkManager
    {
        private NetworkManagerConnection connection;

        /// <summary>Raised for each packet from the server (on the network thread).</summary>
        public event EventHandler<PacketEventArgs> PacketReceived;

        public bool IsConnected
        {
            get { return connection != null && connection.IsConnected; }
        }

        public void Connect(string address, int port, string username, string password, ClientTypes clientType)
        {
            TcpClient client = new TcpClient();
            client.Connect(address, port);
            connection = new NetworkManagerConnection(this, client);
            StartSending();
            Enqueue(new HandshakePacket(username, password, Version, clientType), null);
        }

        public void Send(Packet packet)
        {
            Enqueue(packet, null);
        }

        protected override IEnumerable<NetworkManagerConnection> Targets(OutgoingPacket item)
        {
            if (connection != null && connection.IsConnected)
                return new[] { connection };
            return new NetworkManagerConnection[0];
        }

        internal override void Receive(NetworkManagerConnection from, Packet packet)
        {
            if (packet is PingPacket)
            {
                Send(packet);
                return;
            }
            EventHandler<PacketEventArgs> handler = PacketReceived;
            if (handler != null)
                handler(this, new PacketEventArgs(packet));
        }

        internal override void Closed(NetworkManagerConnection from)
        {
            WriteLog("Disconnected from " + from.Address + ".");
        }

        protected override void Stop()
        {
            base.Stop();
            if (connection != null)
                connection.Close();
        }
    }
}
