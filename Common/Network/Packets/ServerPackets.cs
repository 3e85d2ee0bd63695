/*
 * Defines the packets the server sends. Each is a serializable set of public fields that its
 * constructors fill by plain assignment, with no checks or copies. MessagePacket and PingPacket
 * also come back from clients. The server answers each handshake with HandshakeResultPacket,
 * written straight to the connection, and reads PingPacket's Sent stamp to measure round trips.
 */
using System;
using System.Collections.Generic;
using Common.Wrappers;
using Common.Multiplayer.MPTypes;

namespace Common.Network.Packets
{
    // Packets the server sends to its clients.

    [Serializable]
    public class TelerailPacket : Packet
    {
        public CommSystemUpdate Data;

        public TelerailPacket(CommSystemUpdate data)
        {
            Data = data;
        }
    }

    [Serializable]
    public class CommSystemLocationUpdatePacket : Packet
    {
        public CommSystemLocationUpdate Data;

        public CommSystemLocationUpdatePacket(CommSystemLocationUpdate data)
        {
            Data = data;
        }
    }

    [Serializable]
    public class DispatcherItemsPacket : Packet
    {
        public int Index;
        /// <summary>
        /// The constructor keeps the caller's list and properties, not copies, so changes made to
        /// them before serialization change what is sent.
        /// </summary>
        public List<DispatcherItem> Items;
        public DispatcherProperties Properties;

        public DispatcherItemsPacket(int index, List<DispatcherItem> items, DispatcherProperties properties)
        {
            Index = index;
            Items = items;
            Properties = properties;
        }
    }

    [Serializable]
    public class TrainChoicesPacket : Packet
    {
        public string ButtonID;
        public List<TrainChoice> Trains;

        public TrainChoicesPacket(string buttonID, List<TrainChoice> trains)
        {
            ButtonID = buttonID;
            Trains = trains;
        }
    }

    [Serializable]
    public class ConvoButtonsPacket : Packet
    {
        public ConvoUpdate Data;

        public ConvoButtonsPacket(ConvoUpdate data)
        {
            Data = data;
        }
    }

    [Serializable]
    public class DescriptorPacket : Packet
    {
        public int Index;
        public string ID;
        public string Value;

        public DescriptorPacket(int index, string id, string value)
        {
            Index = index;
            ID = id;
            Value = value;
        }
    }

    /// <summary>
    /// A blinking lamp started (both phases), changed (phase A) or stopped (id alone).
    /// </summary>
    [Serializable]
    public class BlinkingUpdatePacket : Packet
    {
        public string ID;
        public PanelUpdate A;
        public PanelUpdate B;

        /// <summary>
        /// With the id alone, both phase fields are left null.
        /// </summary>
        public BlinkingUpdatePacket(string id)
        {
            ID = id;
        }

        /// <summary>
        /// The second phase is left null.
        /// </summary>
        public BlinkingUpdatePacket(string id, PanelUpdate a)
        {
            ID = id;
            A = a;
        }

        public BlinkingUpdatePacket(string id, PanelUpdate a, PanelUpdate b)
        {
            ID = id;
            A = a;
            B = b;
        }
    }

    [Serializable]
    public class MultiTileUpdatePacket : Packet
    {
        public byte[] Data;

        public MultiTileUpdatePacket(byte[] data)
        {
            Data = data;
        }
    }

    [Serializable]
    public class TileUpdatePacket : Packet
    {
        public int X;
        public int Y;
        public byte[] Data;

        public TileUpdatePacket(int x, int y, byte[] data)
        {
            X = x;
            Y = y;
            Data = data;
        }
    }

    /// <summary>
    /// A chat line; both ways. An empty user marks a message of the system.
    /// </summary>
    [Serializable]
    public class MessagePacket : Packet
    {
        /// <summary>
        /// When a client sends this, the server ignores User and raises Message with the handshake
        /// name instead, so an empty User marks a system message only from server to client.
        /// </summary>
        public string User;
        public string Message;

        public MessagePacket(string user, string message)
        {
            User = user;
            Message = message;
        }
    }

    [Serializable]
    public class SimTimePacket : Packet
    {
        public DateTime Now;
        /// <summary>
        /// These are the same three clock values that close SetupDataPacketDE, which stores the
        /// multiplier as a float.
        /// </summary>
        public double SpeedMultiplier;
        public bool Paused;

        public SimTimePacket(DateTime now, double speedMultiplier, bool paused)
        {
            Now = now;
            SpeedMultiplier = speedMultiplier;
            Paused = paused;
        }
    }

    [Serializable]
    public class GroupButtonUpdatePacket : Packet
    {
        public GroupButtonUpdate Data;

        public GroupButtonUpdatePacket(GroupButtonUpdate data)
        {
            Data = data;
        }
    }

    [Serializable]
    public class TrainsUpcomingPacket : Packet
    {
        public List<TrainUpcoming> Trains;

        public TrainsUpcomingPacket(List<TrainUpcoming> trains)
        {
            Trains = trains;
        }
    }

    [Serializable]
    public class TrainsCurrentPacket : Packet
    {
        public List<TrainCurrent> Trains;

        public TrainsCurrentPacket(List<TrainCurrent> trains)
        {
            Trains = trains;
        }
    }

    [Serializable]
    public class EngineeringWorksPacket : Packet
    {
        public List<Engineering> Works;

        public EngineeringWorksPacket(List<Engineering> works)
        {
            Works = works;
        }
    }

    [Serializable]
    public class SoundUpdatePacket : Packet
    {
        public string Name;
        public SoundManager.SoundUpdateEventType Type;
        public double Pan;
        public double Volume;

        public SoundUpdatePacket(string name, SoundManager.SoundUpdateEventType type, double pan, double volume)
        {
            Name = name;
            Type = type;
            Pan = pan;
            Volume = volume;
        }
    }

    [Serializable]
    public class PanelUpdatePacket : Packet
    {
        public PanelUpdate Data;

        public PanelUpdatePacket(PanelUpdate data)
        {
            Data = data;
        }
    }

    [Serializable]
    public class SuperPanelUpdatePacket : Packet
    {
        /// <summary>
        /// Carries several panel updates in one packet, where PanelUpdatePacket carries one.
        /// </summary>
        public PanelUpdate[] Data;

        public SuperPanelUpdatePacket(PanelUpdate[] data)
        {
            Data = data;
        }
    }

    [Serializable]
    public class CommunicationPacket : Packet
    {
        public Communication Data;

        public CommunicationPacket(Communication data)
        {
            Data = data;
        }
    }

    /// <summary>
    /// The new state of one track, switch, signal or distant signal.
    /// </summary>
    [Serializable]
    public class SimObjUpdatePacket : Packet
    {
        /// <summary>
        /// Typed as object so that one packet type can carry four record types. The constructor
        /// overloads are its only typed entry points, and a receiver has to test Data's runtime
        /// type to know which one it got.
        /// </summary>
        public object Data;

        public SimObjUpdatePacket(MPTrack data)
        {
            Data = data;
        }

        public SimObjUpdatePacket(MPSwitch data)
        {
            Data = data;
        }

        public SimObjUpdatePacket(MPSignal data)
        {
            Data = data;
        }

        public SimObjUpdatePacket(MPDistantSignal data)
        {
            Data = data;
        }
    }

    [Serializable]
    public class TrainIDListUpdatePacket : Packet
    {
        public enum TrainIDListAction
        {
            Add,
            Remove
        }

        /// <summary>
        /// The action applies to every ID in the array.
        /// </summary>
        public TrainIDListAction Action;
        /// <summary>
        /// A null or empty array is not rejected here.
        /// </summary>
        public string[] IDs;

        public TrainIDListUpdatePacket(TrainIDListAction action, string[] ids)
        {
            Action = action;
            IDs = ids;
        }
    }

    /// <summary>
    /// Every train and block number shown on the panel's tiles.
    /// </summary>
    [Serializable]
    public class VectorTrainIDsPacket : Packet
    {
        /// <summary>
        /// Carries the full list rather than changes to it.
        /// </summary>
        public List<VectorTrainID> IDs;

        public VectorTrainIDsPacket(List<VectorTrainID> ids)
        {
            IDs = ids;
        }
    }

    /// <summary>
    /// Asks a client to issue a written order for a level crossing.
    /// </summary>
    [Serializable]
    public class WrittenOrderRequestPacket : Packet
    {
        public string TrainID;
        public string Crossing;
        public string Box;
        public string Destination;
        public DateTime Time;
        public Direction Direction;
        public bool IsTrain;
        public int SuccessState;
        public int FailState;

        public WrittenOrderRequestPacket(string trainID, string crossing, string box, string destination, DateTime time,
            Direction direction, bool isTrain, int successState, int failState)
        {
            TrainID = trainID;
            Crossing = crossing;
            Box = box;
            Destination = destination;
            Time = time;
            Direction = direction;
            IsTrain = isTrain;
            SuccessState = successState;
            FailState = failState;
        }
    }

    /// <summary>
    /// What a joining signaller needs: the panel, train numbers, trains, works, the comm-system
    /// and group-button state, known trains and the clock.
    /// </summary>
    [Serializable]
    public class SetupDataPacketDE : Packet
    {
        public MPTileGrid Grid;
        /// <summary>
        /// Its lists have the same element types as VectorTrainIDsPacket, EngineeringWorksPacket,
        /// TrainsCurrentPacket and TrainsUpcomingPacket, and CPZState has the type carried by
        /// CommSystemLocationUpdatePacket.
        /// </summary>
        public List<VectorTrainID> VectorTrainIDs;
        public List<Engineering> Engineering;
        public List<TrainCurrent> CurrentTrains;
        public List<TrainUpcoming> UpcomingTrains;
        public CommSystemLocationUpdate CPZState;
        public List<string> GroupButtons;
        public List<string> KnownTrainIDs;
        public DateTime Now;
        public bool Paused;
        /// <summary>
        /// This is a float here, while SimTimePacket carries a double.
        /// </summary>
        public float SpeedMultiplier;

        public SetupDataPacketDE(MPTileGrid grid, List<VectorTrainID> vectorTrainIDs, List<Engineering> engineering,
            List<TrainCurrent> currentTrains, List<TrainUpcoming> upcomingTrains, CommSystemLocationUpdate cpzState,
            List<string> groupButtons, List<string> knownTrainIDs, DateTime now, bool paused, float speedMultiplier)
        {
            Grid = grid;
            VectorTrainIDs = vectorTrainIDs;
            Engineering = engineering;
            CurrentTrains = currentTrains;
            UpcomingTrains = upcomingTrains;
            CPZState = cpzState;
            GroupButtons = groupButtons;
            KnownTrainIDs = knownTrainIDs;
            Now = now;
            Paused = paused;
            SpeedMultiplier = speedMultiplier;
        }
    }

    /// <summary>
    /// Sent to a client, which sends it straight back; the round trip is its ping.
    /// </summary>
    [Serializable]
    public class PingPacket : Packet
    {
        /// <summary>
        /// The field initializer stamps the packet in UTC when the server builds it.
        /// BinaryFormatter does not run initializers when deserializing, so the copy the client
        /// echoes keeps the original stamp, and the server subtracts it from its own UtcNow,
        /// keeping clock differences between machines out of the ping.
        /// </summary>
        public DateTime Sent = DateTime.UtcNow;
    }

    /// <summary>
    /// The server's answer to a client's handshake.
    /// </summary>
    [Serializable]
    public class HandshakeResultPacket : Packet
    {
        /// <summary>
        /// Handshake fills this from the event args' verdict and sends it to refused clients too,
        /// just before it closes their connection.
        /// </summary>
        public bool Accepted;
        /// <summary>
        /// The reason type belongs to the event args class, so the packet carries exactly what the
        /// owner's handler or the ServerFull check set.
        /// </summary>
        public Common.Network.EventArgs.ConfirmHandshakeEventArgs.RejectReason Reason;

        public HandshakeResultPacket(bool accepted, Common.Network.EventArgs.ConfirmHandshakeEventArgs.RejectReason reason)
        {
            Accepted = accepted;
            Reason = reason;
        }
    }
}
