using System;

namespace Common.Network.Packets
{
    /// <summary>
    /// Base of everything sent between the multiplayer server and its clients; each packet goes
    /// over the wire in BinaryFormatter form.
    /// </summary>
    [Serializable]
    public abstract class Packet
    {
    }
}
