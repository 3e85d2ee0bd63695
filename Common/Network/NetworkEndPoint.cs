using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace Common.Network
{
    /// <summary>
    /// A named address and port that screen images can be streamed to.
    /// </summary>
    public class NetworkEndPoint
    {
        public string Alias { get; private set; }
        public IPAddress Address { get; private set; }
        public int Port { get; private set; }

        public NetworkEndPoint(string alias, IPAddress address, int port)
        {
            Alias = alias;
            Address = address;
            Port = port;
        }
    }

    /// <summary>
    /// The endpoints of the settings, stored as "alias;address;port" items joined by ';'.
    /// </summary>
    public class NetworkEndPointManager
    {
        private readonly List<NetworkEndPoint> endpoints = new List<NetworkEndPoint>();

        public List<NetworkEndPoint> Endpoints
        {
            get { return endpoints; }
        }

        /// <summary>
        /// Replaces the endpoints with those in the text; an item whose address or port does not
        /// parse is skipped.
        /// </summary>
        public void Load(string text)
        {
            endpoints.Clear();
            if (String.IsNullOrEmpty(text))
                return;
            string[] fields = text.Split(';');
            for (int i = 0; i + 2 < fields.Length; i += 3)
            {
                IPAddress address;
                int port;
                if (IPAddress.TryParse(fields[i + 1].Trim(), out address)
                    && Int32.TryParse(fields[i + 2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out port)
                    && port > 0 && port <= 65535)
                {
                    endpoints.Add(new NetworkEndPoint(fields[i], address, port));
                }
            }
        }
    }

    /// <summary>
    /// Sends the image source with this identifier to this endpoint.
    /// </summary>
    public class NetworkEndpointMapping
    {
        public string Identifier { get; private set; }
        public NetworkEndPoint Endpoint { get; private set; }

        public NetworkEndpointMapping(string identifier, NetworkEndPoint endpoint)
        {
            Identifier = identifier;
            Endpoint = endpoint;
        }
    }
}
