using System;
using System.Collections.Generic;
using Common.Multiplayer.MPTypes;

namespace Common.Network.Packets.FromClient
{
    // A client's timetable search and the server's answer to it.

    [Serializable]
    public class TimeTableSearchPacket : Packet
    {
        public string TrainID;

        public TimeTableSearchPacket(string trainID)
        {
            TrainID = trainID;
        }
    }

    /// <summary>
    /// A train's timetable, stops and orders, for the client that searched for it.
    /// </summary>
    [Serializable]
    public class TimeTableResultPacket : Packet
    {
        public string StartNX;
        public string EndNX;
        public double MaxTechAllowed;
        public string LastUILocation;
        public string TrainInstructions;
        public double Length;
        public List<MPListViewItem> Items = new List<MPListViewItem>();
        public List<string> Orders = new List<string>();

        public TimeTableResultPacket(string startNX, string endNX, double maxTechAllowed, string lastUILocation, string trainInstructions, double length)
        {
            StartNX = startNX;
            EndNX = endNX;
            MaxTechAllowed = maxTechAllowed;
            LastUILocation = lastUILocation;
            TrainInstructions = trainInstructions;
            Length = length;
        }
    }
}
