using System;
using System.Drawing;
using Common.Network;

namespace Signals_Basic.MultiPlayer
{
    /// <summary>
    /// Follows the state of the multiplayer server and reports it as an icon: waiting while no
    /// player has joined, connected while at least one has, error once the server has stopped.
    /// Each report hands over a new bitmap, which the receiver disposes.
    /// </summary>
    public class StateMonitor
    {
        public delegate void StateChanged(Bitmap currentImage);
        public event StateChanged onStateChanged;

        private readonly NetworkManagerServer server;
        private readonly Bitmap waiting;
        private readonly Bitmap connected;
        private readonly Bitmap error;
        private Bitmap current;

        public StateMonitor(NetworkManagerServer server, Bitmap waiting, Bitmap connected, Bitmap error)
        {
            this.server = server;
            this.waiting = waiting;
            this.connected = connected;
            this.error = error;
            server.ClientHandshakeDone += server_ClientsChanged;
            server.ClientDisconnected += server_ClientsChanged;
        }

        private void server_ClientsChanged(object sender, EventArgs e)
        {
            Update(false);
        }

        /// <summary>
        /// Reports the present state even when it has not changed.
        /// </summary>
        public void ForceUpdate()
        {
            Update(true);
        }

        private void Update(bool force)
        {
            Bitmap state = !server.IsActive ? error : (server.ClientCount > 0 ? connected : waiting);
            if ((force || state != current) && onStateChanged != null)
            {
                onStateChanged(new Bitmap(state));
            }
            current = state;
        }

        public void Disconnect()
        {
            server.ClientHandshakeDone -= server_ClientsChanged;
            server.ClientDisconnected -= server_ClientsChanged;
        }
    }
}
