/*
 * Defines the packets a client sends, each a serializable set of public fields filled by its
 * constructor and nothing more. NetworkManagerServer.Receive matches them by type: HandshakePacket
 * only as a connection's first packet, and each other packet only after it, turned into one server
 * event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common.Multiplayer.MPTypes;

namespace Common.Network.Packets
{
    // Packets a client sends to the server.

    /// <summary>
    /// The first packet of a client: who it is, its password and version.
    /// </summary>
    [Serializable]
    public class HandshakePacket : Packet
    {
        /// <summary>
        /// The server turns a null name into an empty one. This name then tags the client's
        /// messages and is what IsClientConnected searches for.
        /// </summary>
        public string Username;
        /// <summary>
        /// Password and Version go unchanged into ConfirmHandshakeEventArgs; the server itself
        /// compares neither.
        /// </summary>
        public string Password;
        public string Version;
        /// <summary>
        /// Stored on the connection only when the handshake is accepted.
        /// </summary>
        public ClientTypes ClientType;

        public HandshakePacket(string username, string password, string version, ClientTypes clientType)
        {
            Username = username;
            Password = password;
            Version = version;
            ClientType = clientType;
        }
    }

    /// <summary>
    /// A mouse press or release on a client's panel.
    /// </summary>
    [Serializable]
    public class HitPointPacket : Packet
    {
        public enum ButtonDirection
        {
            Down,
            Up
        }

        public enum DangerLabels
        {
            None,
            PlaceHook,
            RemoveHook,
            PlaceLabel,
            RemoveLabel
        }

        /// <summary>
        /// The whole packet is forwarded in HitPointEventArgs, with no sender name.
        /// </summary>
        public ButtonDirection Direction;
        public DangerLabels LabelInfo;
        public MouseButtons Buttons;
        public int X;
        public int Y;
        public bool Shift;
        public bool Control;

        public HitPointPacket(ButtonDirection direction, DangerLabels labelInfo, MouseButtons buttons, int x, int y, bool shift, bool control)
        {
            Direction = direction;
            LabelInfo = labelInfo;
            Buttons = buttons;
            X = x;
            Y = y;
            Shift = shift;
            Control = control;
        }
    }

    [Serializable]
    public class TelerailCommandPacket : Packet
    {
        /// <summary>
        /// Unlike the command in CommSystemLocationCommandPacket, this one reaches its event
        /// without the sender's name.
        /// </summary>
        public CommSystemCommand Command;

        public TelerailCommandPacket(CommSystemCommand command)
        {
            Command = command;
        }
    }

    [Serializable]
    public class CommSystemLocationCommandPacket : Packet
    {
        public string Command;

        public CommSystemLocationCommandPacket(string command)
        {
            Command = command;
        }
    }

    [Serializable]
    public class ConvoButtonClickedPacket : Packet
    {
        /// <summary>
        /// The server adds the sender's name when raising ConvoButtonClicked.
        /// </summary>
        public Guid ID;

        public ConvoButtonClickedPacket(Guid id)
        {
            ID = id;
        }
    }

    [Serializable]
    public class WrittenOrderResultPacket : Packet
    {
        public MPCrossingWO Data;

        public WrittenOrderResultPacket(MPCrossingWO data)
        {
            Data = data;
        }
    }

    [Serializable]
    public class TrainChosenPacket : Packet
    {
        public string ButtonID;
        /// <summary>
        /// This is a string, not a System.Guid, and it is passed on unparsed.
        /// </summary>
        public string Guid;

        public TrainChosenPacket(string buttonID, string guid)
        {
            ButtonID = buttonID;
            Guid = guid;
        }
    }

    [Serializable]
    public class TileUIPacket : Packet
    {
        /// <summary>
        /// Both lists go into TileUIEventArgs as they arrive; a null list is not replaced.
        /// </summary>
        public List<string> TileButtons;
        public List<string> GroupButtons;

        public TileUIPacket(List<string> tileButtons, List<string> groupButtons)
        {
            TileButtons = tileButtons;
            GroupButtons = groupButtons;
        }
    }

    [Serializable]
    public class PlaceDescriptorPacket : Packet
    {
        /// <summary>
        /// System.Drawing.Point is serializable, so it travels as it is.
        /// </summary>
        public Point Tile;
        public string Descriptor;

        public PlaceDescriptorPacket(Point tile, string descriptor)
        {
            Tile = tile;
            Descriptor = descriptor;
        }
    }
}
