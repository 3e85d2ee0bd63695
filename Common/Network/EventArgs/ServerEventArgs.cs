/*
 * Event argument classes for the network layer's events. Each takes its values in its constructor
 * and exposes them through properties with private setters, so handlers can read them but not
 * replace them. ConfirmHandshakeEventArgs is the one exception: a handler changes its state
 * through Accept and Reject. HitPointEventArgs and HandshakeDoneEventArgs copy their values out of
 * a packet or a connection when they are built. The others store exactly what the caller passes,
 * including lists and connections.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common.Multiplayer.MPTypes;
using Common.Network.Packets;

namespace Common.Network.EventArgs
{
    public class ClientConnectedEventArgs : System.EventArgs
    {
        public string Address { get; private set; }

        public ClientConnectedEventArgs(string address)
        {
            Address = address;
        }
    }

    public class ClientDisconnectedEventArgs : System.EventArgs
    {
        public string Address { get; private set; }
        /// <summary>The name the client gave in its handshake; empty when it gave none.</summary>
        public string ClientName { get; private set; }

        public ClientDisconnectedEventArgs(string address, string clientName)
        {
            Address = address;
            ClientName = clientName;
        }
    }

    /// <summary>
    /// A client asks to join: the handler answers once with Accept or Reject.
    /// </summary>
    public class ConfirmHandshakeEventArgs : System.EventArgs
    {
        /// <summary>
        /// Undefined is the first member, so Reason holds it until Reject sets another value, and
        /// Accept puts it back.
        /// </summary>
        public enum RejectReason
        {
            Undefined,
            IncorrectPassword,
            Blacklisted,
            ClientVersionBad,
            ServerFull
        }

        public string Username { get; private set; }
        public string Password { get; private set; }
        public string Address { get; private set; }
        public string ClientVersion { get; private set; }
        public bool Accepted { get; private set; }
        public RejectReason Reason { get; private set; }

        public ConfirmHandshakeEventArgs(string username, string password, string address, string clientVersion)
        {
            Username = username;
            Password = password;
            Address = address;
            ClientVersion = clientVersion;
            // Accepted starts true, so the args report acceptance unless some handler calls
            // Reject; Reason stays at its default, Undefined.
            Accepted = true;
        }

        /// <summary>
        /// Clears any earlier rejection: after Reject(ServerFull) and then Accept(), Accepted is
        /// true and Reason is Undefined, so whichever call comes last wins.
        /// </summary>
        public void Accept()
        {
            Accepted = true;
            Reason = RejectReason.Undefined;
        }

        /// <summary>
        /// Sets both the flag and the reason; a second call to Reject replaces the earlier reason.
        /// </summary>
        public void Reject(RejectReason reason)
        {
            Accepted = false;
            Reason = reason;
        }
    }

    public class HandshakeDoneEventArgs : System.EventArgs
    {
        public string Address { get; private set; }
        public ClientTypes ClientType { get; private set; }
        public NetworkManagerConnection Client { get; private set; }
        public string Username { get; private set; }

        /// <summary>
        /// Address, ClientType and Username are read from the connection once, here. The
        /// connection's Username and ClientType have internal setters, so a later change shows
        /// through Client but not through these properties.
        /// </summary>
        public HandshakeDoneEventArgs(NetworkManagerConnection client)
        {
            Client = client;
            Address = client.Address;
            ClientType = client.ClientType;
            Username = client.Username;
        }
    }

    /// <summary>
    /// A click on a client's panel.
    /// </summary>
    public class HitPointEventArgs : System.EventArgs
    {
        public HitPointPacket.ButtonDirection Direction { get; private set; }
        public HitPointPacket.DangerLabels LabelInfo { get; private set; }
        /// <summary>
        /// MouseButtons is a flags enum, so a press of more than one button sets more than one bit
        /// here.
        /// </summary>
        public MouseButtons Buttons { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public bool Shift { get; private set; }
        public bool Control { get; private set; }

        /// <summary>
        /// Each value is taken from the packet when the args are built, and no reference to the
        /// packet is kept.
        /// </summary>
        public HitPointEventArgs(HitPointPacket packet)
        {
            Direction = packet.Direction;
            LabelInfo = packet.LabelInfo;
            Buttons = packet.Buttons;
            X = packet.X;
            Y = packet.Y;
            Shift = packet.Shift;
            Control = packet.Control;
        }
    }

    public class MessageEventArgs : System.EventArgs
    {
        public string User { get; private set; }
        public string Message { get; private set; }

        public MessageEventArgs(string user, string message)
        {
            User = user;
            Message = message;
        }
    }

    public class TelerailCommandEventArgs : System.EventArgs
    {
        public CommSystemCommand Command { get; private set; }

        public TelerailCommandEventArgs(CommSystemCommand command)
        {
            Command = command;
        }
    }

    public class CommSystemLocationCommandEventArgs : System.EventArgs
    {
        public string Command { get; private set; }
        public string Username { get; private set; }

        public CommSystemLocationCommandEventArgs(string command, string username)
        {
            Command = command;
            Username = username;
        }
    }

    public class ConvoButtonClickedEventArgs : System.EventArgs
    {
        public Guid ID { get; private set; }
        public string Username { get; private set; }

        public ConvoButtonClickedEventArgs(Guid id, string username)
        {
            ID = id;
            Username = username;
        }
    }

    public class WrittenOrderResultEventArgs : System.EventArgs
    {
        public MPCrossingWO Data { get; private set; }

        public WrittenOrderResultEventArgs(MPCrossingWO data)
        {
            Data = data;
        }
    }

    public class TrainChosenEventArgs : System.EventArgs
    {
        public string ButtonID { get; private set; }
        /// <summary>
        /// Guid is a string property; inside this class the name means the property, not the
        /// System.Guid type that ConvoButtonClickedEventArgs uses for ID.
        /// </summary>
        public string Guid { get; private set; }

        public TrainChosenEventArgs(string buttonID, string guid)
        {
            ButtonID = buttonID;
            Guid = guid;
        }
    }

    public class TimeTableSearchEventArgs : System.EventArgs
    {
        /// <summary>
        /// The asking connection travels with the train id, so a handler can tell which client the
        /// search came from.
        /// </summary>
        public NetworkManagerConnection Client { get; private set; }
        public string TrainID { get; private set; }

        public TimeTableSearchEventArgs(NetworkManagerConnection client, string trainID)
        {
            Client = client;
            TrainID = trainID;
        }
    }

    /// <summary>
    /// Tile buttons (by hash code) and group buttons (by name) a client pressed together.
    /// </summary>
    public class TileUIEventArgs : System.EventArgs
    {
        public List<string> TileButtons { get; private set; }
        public List<string> GroupButtons { get; private set; }

        public TileUIEventArgs(List<string> tileButtons, List<string> groupButtons)
        {
            // Both lists are stored as given, not copied, so later changes by whoever built them
            // show through these properties.
            TileButtons = tileButtons;
            GroupButtons = groupButtons;
        }
    }

    public class ClientPlacesDescriptorEventArgs : System.EventArgs
    {
        public Point Tile { get; private set; }
        public string Descriptor { get; private set; }

        public ClientPlacesDescriptorEventArgs(Point tile, string descriptor)
        {
            Tile = tile;
            Descriptor = descriptor;
        }
    }

    /// <summary>
    /// Any packet a client received.
    /// </summary>
    public class PacketEventArgs : System.EventArgs
    {
        public Packet Packet { get; private set; }

        public PacketEventArgs(Packet packet)
        {
            // NetworkManagerClient never raises PacketReceived with a PingPacket, because its
            // Receive sends those straight back and returns first.
            Packet = packet;
        }
    }
}
