using System;
using System.Collections.Generic;
using System.Drawing;
using Common.TileTypes;

namespace Common.Multiplayer.MPTypes
{
    /// <summary>
    /// One drawing on the panel (the image parameters, where, and the XML tree they come from),
    /// or an area to be erased.
    /// </summary>
    [Serializable]
    public class PanelUpdate
    {
        public object[] parameters;
        public Point location;
        public string treeName;
        public bool blinking;
        public bool erase;
        public Rectangle area;

        public PanelUpdate(object[] parameters, Point location, string treeName, bool blinking)
        {
            this.parameters = parameters;
            this.location = location;
            this.treeName = treeName;
            this.blinking = blinking;
        }

        public PanelUpdate(Rectangle area)
        {
            this.erase = true;
            this.area = area;
        }
    }

    public enum BlinkChange
    {
        New,
        Remove,
        Update
    }

    /// <summary>
    /// A blinking lamp: the two phases it alternates between, at one place of one tree.
    /// </summary>
    [Serializable]
    public class Blinking
    {
        public string id;
        public Point location;
        public object[] A;
        public object[] B;
        public string treeName;

        public Blinking(string id, Point location, object[] A, object[] B, string treeName)
        {
            this.id = id;
            this.location = location;
            this.A = A;
            this.B = B;
            this.treeName = treeName;
        }
    }

    /// <summary>
    /// The group buttons that are pressed, by name.
    /// </summary>
    [Serializable]
    public class GroupButtonUpdate
    {
        public List<string> Active;

        public GroupButtonUpdate(List<string> active)
        {
            Active = active;
        }
    }

    [Serializable]
    public class MPTileButton
    {
        public int X;
        public int Y;
        public string Code;
        public string HashCode;
        public TileButtonType Type;
        public CollarKind Collar;

        public MPTileButton(int x, int y, string code, string hashCode, TileButtonType type, CollarKind collar)
        {
            X = x;
            Y = y;
            Code = code;
            HashCode = hashCode;
            Type = type;
            Collar = collar;
        }
    }

    /// <summary>
    /// A tile's layout, the names of what it shows, and its graphic in BinaryFormatter form.
    /// </summary>
    [Serializable]
    public class MPTile
    {
        public int X;
        public int Y;
        public bool IsTrainDescriptor;
        public bool IsRightTrainDescriptor;
        public bool IsBlockDescriptor;
        public bool IsRightBlockDescriptor;
        public RectangleF TrainNumBounds;
        public RectangleF BlockNumBounds;
        public bool IsBaseOnly;
        public bool HasBleedingStatics;
        public bool HasBleedingNonBase;
        public RectangleF BoundsStaticAndAbove;
        public RectangleF Bounds;
        public SwitchParts SwParts;
        public string ExtensionSwitch;
        public string trackAName;
        public string trackBName;
        public string switchAName;
        public string switchBName;
        public string signalAName;
        public string signalBName;
        public string distantAName;
        public string rrCrossingName;
        public byte[] Graphic;
    }

    /// <summary>
    /// The whole panel for a joining signaller: the compressed tiles and the state of its
    /// buttons and objects.
    /// </summary>
    [Serializable]
    public class MPTileGrid
    {
        public byte[] Data;
        public List<MPTileButton> Buttons;
        public List<MPTrack> Tracks;
        public List<MPSwitch> Switches;
        public List<MPSignal> Signals;
        public List<MPDistantSignal> DistantSignals;

        public MPTileGrid(byte[] data, List<MPTileButton> buttons, List<MPTrack> tracks, List<MPSwitch> switches,
            List<MPSignal> signals, List<MPDistantSignal> distantSignals)
        {
            Data = data;
            Buttons = buttons;
            Tracks = tracks;
            Switches = switches;
            Signals = signals;
            DistantSignals = distantSignals;
        }
    }

    /// <summary>
    /// The train or block number shown on a tile.
    /// </summary>
    [Serializable]
    public class VectorTrainID
    {
        public int X;
        public int Y;
        public bool IsBlock;
        public string Text;
        public bool Blink;

        public VectorTrainID(int x, int y, bool isBlock, string text, bool blink)
        {
            X = x;
            Y = y;
            IsBlock = isBlock;
            Text = text;
            Blink = blink;
        }
    }

    /// <summary>
    /// A magnet placed on the panel.
    /// </summary>
    [Serializable]
    public class MPMagnet
    {
        public PointF Location;
        public string MagnetID;
        public string Text;
        public Color Color;
    }

    /// <summary>
    /// A train descriptor's text on one of the overview screens.
    /// </summary>
    [Serializable]
    public class TrainDescriptors
    {
        public int index;
        public string ID;
        public string value;

        public TrainDescriptors(int index, string ID, string value)
        {
            this.index = index;
            this.ID = ID;
            this.value = value;
        }
    }
}
