/*
 * Keeps only one packet of a given kind in an outgoing queue. Each filter locks the queue and
 * takes an array snapshot. It walks the snapshot from the end toward the front, keeps the first
 * matching packet it meets and drops each later match through the queue's Drop. If the queue
 * cannot be locked, it is left unchanged.
 */
using Common.Threading;

namespace Common.Network.Filters
{
    public interface INetworkFilter
    {
        /// <summary>
        /// Implementations here change the queue in place through Lock, Drop and Unlock.
        /// </summary>
        void Filter(ref ThreadSafeQueue<NetworkManager.OutgoingPacket> queue);
    }

    class TelerailFilter : INetworkFilter
    {
        public void Filter(ref ThreadSafeQueue<NetworkManager.OutgoingPacket> queue)
        {
            if (queue.CanLock)
            {
                queue.Lock();
                // Holds the kept packet; once it is set, each further TelerailPacket in the scan
                // is dropped.
                Common.Network.Packets.TelerailPacket xb = null;
                // Looping over a snapshot lets Drop change the queue without disturbing the loop.
                NetworkManager.OutgoingPacket[] summa = queue.ToArray();
                int count = queue.Count;
                for (int i = count - 1; i > 0; --i)
                {
                    if (xb == null)
                    {
                        if (summa[i].packet is Common.Network.Packets.TelerailPacket)
                            xb = (Common.Network.Packets.TelerailPacket)summa[i].packet;
                    }
                    else
                    {
                        if (summa[i].packet is Common.Network.Packets.TelerailPacket)
                            queue.Drop(summa[i]);
                    }
                }
                queue.Unlock();
            }
        }
    }


    class CPZFilter : INetworkFilter
    {
        public void Filter(ref ThreadSafeQueue<NetworkManager.OutgoingPacket> queue)
        {
            if (queue.CanLock)
            {
                queue.Lock();
                // Same scan as the Telerail filter, applied to location updates.
                Common.Network.Packets.CommSystemLocationUpdatePacket xb = null;
                NetworkManager.OutgoingPacket[] summa = queue.ToArray();
                int count = queue.Count;
                for (int i = count - 1; i > 0; --i)
                {
                    if (xb == null)
                    {
                        if (summa[i].packet is Common.Network.Packets.CommSystemLocationUpdatePacket)
                            xb = (Common.Network.Packets.CommSystemLocationUpdatePacket)summa[i].packet;
                    }
                    else
                    {
                        if (summa[i].packet is Common.Network.Packets.CommSystemLocationUpdatePacket)
                            queue.Drop(summa[i]);
                    }
                }
                // Released after the scan so other users can reach the queue again.
                queue.Unlock();
            }
        }
    }


}
