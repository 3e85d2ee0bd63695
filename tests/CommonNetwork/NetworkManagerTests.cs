/*
 * Checks the server's outgoing queue and a real loopback connection. The first fact fills the
 * queue of a server that never listens, so nothing is sent and the queue can be read back. The
 * second starts a listener on a port the system picks and waits for one chat message from a
 * client.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Multiplayer.MPTypes;
using Common.Network;
using Common.Network.EventArgs;
using Common.Network.Packets;
using Xunit;

namespace Signals.Tests
{
    public class NetworkManagerTests
    {
        /// <summary>
        /// Builds telerail packets that differ from each other only by channel.
        /// </summary>
        static TelerailPacket Telerail(short channel)
        {
            return new TelerailPacket(new CommSystemUpdate(channel, 0, "", "", false, false, CommElements.KeyPadUIT));
        }

        static CommSystemLocationUpdatePacket Location(string lit)
        {
            return new CommSystemLocationUpdatePacket(new CommSystemLocationUpdate(new List<string> { lit }, new List<string>()));
        }

        [Fact]
        public void SendingDropsSupersededTelerailAndLocationPacketsAndKeepsTheNewest()
        {
            // Not listening, so nothing drains the queue; its head counts as being written.
            using (NetworkManagerServer server = new NetworkManagerServer(null))
            {
                Packet head = new MessagePacket("", "head");
                Packet newestLocation = Location("B");
                Packet newestTelerail = Telerail(3);
                // Two telerail and two location packets follow the head; each newer one replaces
                // the older of its kind, whatever its channel or content.
                foreach (Packet p in new[] { head, Telerail(1), Location("A"), Telerail(2), newestLocation, newestTelerail })
                    server.SendToAll(p);

                // Order is kept: the head stays first, then the newest location and the newest
                // telerail packet in the order they were sent.
                Assert.Equal(new[] { head, newestLocation, newestTelerail }, server.Pending.Select(o => o.packet).ToArray());
            }
        }

        [Fact]
        public void PacketFromClientReachesServerOverLoopback()
        {
            using (NetworkManagerServer server = new NetworkManagerServer(null))
            using (NetworkManagerClient client = new NetworkManagerClient())
            {
                MessageEventArgs received = null;
                ManualResetEvent arrived = new ManualResetEvent(false);
                server.Message += (s, e) => { received = e; arrived.Set(); };
                // Port 0 lets the system pick a free port; Port is read back below to tell the
                // client where to connect.
                server.Port = 0;
                server.Listen();

                client.Version = "1.0";
                client.Connect("127.0.0.1", server.Port, "alice", "", ClientTypes.Signaller);
                client.Send(new MessagePacket("alice", "hello"));

                // The message arrives asynchronously, so the test waits on the event for up to 10
                // seconds instead of reading the result at once.
                Assert.True(arrived.WaitOne(10000), "no message within 10 s");
                Assert.Equal("alice", received.User);
                Assert.Equal("hello", received.Message);
            }
        }
    }
}
