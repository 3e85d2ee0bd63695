/*
 * Handles the network side of portals by hosting a server and opening one outgoing client
 * connection. Start creates a NetworkManagerServer on the given port, wires its events and
 * listens; End unwires, closes and disposes it so Start can be called again. BeginConnect creates
 * a client stored under the key "TEMP", so only one such connection can be pending at a time. When
 * the client's handshake finishes, AnticipatingConnection is set on the parent's PortalParameters,
 * and the first sim time that arrives afterwards starts a new session through parent.InitNew. Log
 * output goes to the parent's network console when one exists.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Common.Multiplayer;
using Common.Network.EventArgs;
using Common.Resources;


namespace Signals_Basic.Portals.IO
{
    public class PortalManager
    {
        private Common.Network.NetworkManagerServer server;
        /// <summary>
        /// Keyed by name; BeginConnect stores its connection under "TEMP".
        /// </summary>
        private Dictionary<string, Common.Network.NetworkManagerClient> clients;
        /// <summary>
        /// Set only by the port check handler, when a check fails while the server is active; Start
        /// clears it.
        /// </summary>
        private bool portForwardProblem;
        private ushort port;
        private Main parent;
        private PortCheck portcheck; //determine port forwarding

        internal Common.Network.NetworkManagerServer Server
        {
            get { return server; }
            private set { server = value; }
        }

        public Dictionary<string, Common.Network.NetworkManagerClient> Clients
        {
            // The dictionary is created on first read, so callers never see null.
            get { return clients ?? (clients = new Dictionary<string,Common.Network.NetworkManagerClient>()); }
        }

        public bool PortForwardProblem
        {
            get { return portForwardProblem; }
            private set { portForwardProblem = value; }
        }

        private ushort Port //use this port for all query:
        {
            get { return port; }
            set { port = value; }
        }

        public PortalManager(Main Parent)
        {
            parent = Parent;
        }

        /// <summary>
        /// Returns true in both cases; if a server already exists, the call does nothing and the
        /// port is not changed.
        /// </summary>
        public bool Start(ushort Port)
        {
            bool success = true;
            if (Server == null)
            {
                this.Port = Port;
                Server = new Common.Network.NetworkManagerServer(parent);
                Server.MaxClients = 10;
                Server.Port = Port;
                PortForwardProblem = false;

                // Any earlier port check is detached and disposed before the new server starts.
                if (portcheck != null)
                {
                    portcheck.PortCheckResult -= new PortCheck.OnPortCheckResult(portcheck_PortCheckResult);
                    portcheck.Dispose();
                }
                // The handlers are attached before Listen, so events raised once listening begins
                // are handled.
                Server.ConfirmClientHandshake += Server_ConfirmClientHandshake;
                Server.ClientHandshakeDone += Server_ClientHandshakeDone;
                Server.Log += Server_Log;
                Server.Message += Server_Message;
                Server.ClientConnected += Server_ClientConnected;
                Server.ClientDisconnected += Server_ClientDisconnected;

                Server.Listen();
                if (portcheck != null)
                {
                    portcheck.Query();
                }
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Returns false without connecting while any client is stored under "TEMP".
        /// </summary>
        public bool BeginConnect(string Address, ushort Port)
        {
            bool success = false;
            if (Clients.ContainsKey("TEMP"))
                return success;
            var client = new Common.Network.NetworkManagerClient(parent, Common.Network.ClientTypes.SimCS);
            client.Connected += (client_Connected);
            client.ConnectingFailed += (client_ConnectingFailed);
            client.Disconnected += (client_Disconnected);
            client.HandshakeDone += (client_HandshakeDone);
            client.HandshakeNeeded += (client_HandshakeNeeded);
            client.HandshakeRejected += (client_HandshakeRejected);
            client.Message += (client_Message);
            client.Ping += (client_Ping);
            client.SimTime += (client_SimTime);
            client.Log += (client_Log);
            client.Address = Address;
            client.Port = Port;

            client.Connect();

            // The client is added after Connect is called, under the fixed key that blocks further
            // calls.
            Clients.Add("TEMP", client);

            success = true;
            return success;
        }

        /// <summary>
        /// The error dialog appears only when the check failed and the server is still active; its
        /// text is built from localized strings fetched by id, with the port inserted.
        /// </summary>
        void portcheck_PortCheckResult(bool success, string details)
        {
            if (success == false && Server != null && Server.IsActive == true)
            {
                PortForwardProblem = true;
                string broadcast = String.Format(parent.Loc.Get(2031u), Port);
                string helpMessage = parent.Loc.Get(2032u);
                MessageBox.Show(broadcast + "\r\n\r\n" + helpMessage, parent.Loc.Get(2033u), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Messages are silently dropped when there is no parent or console.
        /// </summary>
        private void Log(String message)
        {
            if (parent != null && parent.networkConsole != null)
            {
                parent.networkConsole.Write(message);
            }
        }

        /// <summary>
        /// This mirrors Start: it removes the same six handlers, closes all connections before
        /// disposing, then clears Server so a later Start builds a fresh one.
        /// </summary>
        internal void End()
        {
            if (Server != null)
            {
                Server.ConfirmClientHandshake -= Server_ConfirmClientHandshake;
                Server.ClientHandshakeDone -= Server_ClientHandshakeDone;
                Server.Log -= Server_Log;
                Server.Message -= Server_Message;
                Server.ClientConnected -= Server_ClientConnected;
                Server.ClientDisconnected -= Server_ClientDisconnected;
                Server.CloseAll();
                Server.Dispose();
                Server = null;
            }
        }

        void Server_ClientConnected(object sender, ClientConnectedEventArgs e)
        {
        }
        void Server_ClientDisconnected(object sender, ClientDisconnectedEventArgs e)
        {
            Log(e.Address + " has left Line Operations.");
        }
        /// <summary>
        /// Each newly joined client is sent the host's current sim time right after its handshake.
        /// </summary>
        void Server_ClientHandshakeDone(object sender, HandshakeDoneEventArgs e)
        {
            Log(e.Address + " has joined Line Operations.");

            //send sim time to entrant
            Server.SendTo(e.Client, new Common.Network.Packets.SimTimePacket(parent.sim.timer.Now, 1.0, false));
        }

        /// <summary>
        /// Every handshake is accepted without checking it.
        /// </summary>
        void Server_ConfirmClientHandshake(object sender, ConfirmHandshakeEventArgs e)
        {
            e.Accept();
        }
        void Server_Message(object sender, MessageEventArgs e)
        { // packets that come from clients
        }
        void Server_Log(object sender, Common.Network.LogEventArgs e)
        {
            Log(e.Message);
        }

        void client_Log(object sender, Common.Network.LogEventArgs e)
        {
            Log(e.Message);
        }
        /// <summary>
        /// This is the second step of joining. HandshakeDone sets AnticipatingConnection, and the
        /// first SimTime that follows clears it, records the time and calls InitNew. Later SimTime
        /// events are ignored because the flag is then false.
        /// </summary>
        void client_SimTime(object sender, Common.Network.EventArgs.SimTimeEventArgs e)
        {
            if (parent.PortalParameters.AnticipatingConnection == true)
            {
                //set parameters to be passed
                parent.PortalParameters.AnticipatingConnection = false;
                parent.PortalParameters.Starting = true;
                parent.PortalParameters.SimTime = e.SimTime;

                //begin
                string msg = string.Empty;
                parent.InitNew(false, ref msg);
            }
        }
        void client_Ping(object sender, Common.Network.EventArgs.PingEventArgs e)
        {
        }
        void client_Message(object sender, Common.Network.EventArgs.MessageEventArgs e)
        {
        }
        void client_HandshakeRejected(object sender, Common.Network.EventArgs.HandshakeRejectedEventArgs e)
        {
        }
        /// <summary>
        /// The handshake is filled with the application's product name and fixed credentials and
        /// version.
        /// </summary>
        void client_HandshakeNeeded(object sender, Common.Network.EventArgs.HandshakeEventArgs e)
        {
            e.AppName = System.Windows.Forms.Application.ProductName;
            e.Password = "";
            e.Username = "temp username";
            e.Version = "1.0.0.0";
        }
        void client_HandshakeDone(object sender, Common.Network.EventArgs.HandshakeDoneEventArgs e)
        {
            parent.PortalParameters.AnticipatingConnection = true;
        }
        void client_Disconnected(object sender, Common.Network.EventArgs.ConnectionInfoEventArgs e)
        {
        }
        void client_ConnectingFailed(object sender, Common.Network.EventArgs.ConnectionInfoEventArgs e)
        {
        }
        void client_Connected(object sender, Common.Network.EventArgs.ConnectionInfoEventArgs e)
        {
        }
    }
}
