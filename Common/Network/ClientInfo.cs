using System;

namespace Common.Network
{
    /// <summary>
    /// A joined client as the server's status window lists it.
    /// </summary>
    public class ClientInfo
    {
        private readonly NetworkManagerConnection connection;

        internal ClientInfo(NetworkManagerConnection connection)
        {
            this.connection = connection;
        }

        public string Username
        {
            get { return connection.Username; }
        }

        public string Address
        {
            get { return connection.Address; }
        }

        public TimeSpan AveragePing
        {
            get { return connection.AveragePing; }
        }

        /// <summary>
        /// Drops the client's connection.
        /// </summary>
        public void Kick()
        {
            connection.Close();
        }
    }
}
