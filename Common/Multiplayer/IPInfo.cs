using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Common.Multiplayer
{
    /// <summary>
    /// The addresses of this machine's network interfaces.
    /// </summary>
    public static class IPInfo
    {
        /// <summary>
        /// The IPv4 addresses of the interfaces that are up; loopback only when asked for.
        /// </summary>
        public static List<IPAddress> GetIPv4Addresses(bool includeLoopback)
        {
            List<IPAddress> result = new List<IPAddress>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up)
                    continue;
                if (!includeLoopback && nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation info in nic.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.AddressFamily == AddressFamily.InterNetwork
                        && (includeLoopback || !IPAddress.IsLoopback(info.Address)))
                        result.Add(info.Address);
                }
            }
            return result;
        }
    }
}
