/*
 * Defines the serializable messages for communication equipment that pass between the simulation
 * and its clients: the telerail telephone's display and key presses, the location panel's buttons,
 * radio log lines, conversation buttons, train choices and written-order crossing data. The two
 * update classes that carry displayed state compare by value, which lets MasterTransceiver drop an
 * update equal to the last one it sent. Their hash codes use only some of the fields, but equal
 * objects still hash alike.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Common.Multiplayer.MPTypes
{
    /// <summary>
    /// The keys and lamps of the telerail telephone.
    /// </summary>
    [Flags]
    public enum CommElements
    {
        /// <summary>
        /// Each member is its own bit, so a set of lit or pressed keys fits in one value; the
        /// highest flag is bit 21, well within an int.
        /// </summary>
        KeyPadA = 1 << 0,
        KeyPadALG = 1 << 1,
        KeyPadAlarm = 1 << 2,
        KeyPadHC = 1 << 3,
        KeyPadMCN = 1 << 4,
        KeyPadPhone = 1 << 5,
        KeyPadTestButton = 1 << 6,
        KeyPadUIT = 1 << 7,
        Pad_0 = 1 << 8,
        Pad_1 = 1 << 9,
        Pad_2 = 1 << 10,
        Pad_3 = 1 << 11,
        Pad_4 = 1 << 12,
        Pad_5 = 1 << 13,
        Pad_6 = 1 << 14,
        Pad_7 = 1 << 15,
        Pad_8 = 1 << 16,
        Pad_9 = 1 << 17,
        Pad_KAN = 1 << 18,
        Pad_TR = 1 << 19,
        Annunciator_BlowOut = 1 << 20,
        Annunciator_StoringSilenceable = 1 << 21
    }

    /// <summary>
    /// The telerail telephone's display: both channels, their train numbers, blinking, alarm
    /// ringing and the lit keys.
    /// </summary>
    [Serializable]
    public class CommSystemUpdate
    {
        /// <summary>
        /// Channel numbers are stored as shorts, with no range check here.
        /// </summary>
        public short ChannelLeft;
        public short ChannelRight;
        public string TrainIDLeft;
        public string TrainIDRight;
        public bool Blink;
        public bool AlarmRinging;
        public CommElements Lit;

        public CommSystemUpdate(short channelLeft, short channelRight, string trainIDLeft, string trainIDRight, bool blink, bool alarmRinging, CommElements lit)
        {
            ChannelLeft = channelLeft;
            ChannelRight = channelRight;
            TrainIDLeft = trainIDLeft;
            TrainIDRight = trainIDRight;
            Blink = blink;
            AlarmRinging = alarmRinging;
            Lit = lit;
        }

        /// <summary>
        /// Compares every field, the strings by value; null or an object of another type gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            CommSystemUpdate other = obj as CommSystemUpdate;
            return other != null && ChannelLeft == other.ChannelLeft && ChannelRight == other.ChannelRight
                && TrainIDLeft == other.TrainIDLeft && TrainIDRight == other.TrainIDRight && Blink == other.Blink
                && AlarmRinging == other.AlarmRinging && Lit == other.Lit;
        }

        public override int GetHashCode()
        {
            // Only the channels and the lit keys feed the hash, so updates that differ just in
            // train numbers or flags collide, which is allowed. Example: channels 3 and 2 with no
            // lit keys give 3 ^ (2 << 8) = 3 ^ 512 = 515.
            return ChannelLeft ^ (ChannelRight << 8) ^ (int)Lit;
        }
    }

    /// <summary>
    /// A key pressed on a client's telerail telephone.
    /// </summary>
    [Serializable]
    public class CommSystemCommand
    {
        public CommElements Pressed;

        public CommSystemCommand(CommElements pressed)
        {
            Pressed = pressed;
        }
    }

    /// <summary>
    /// The lit and the flashing buttons of the comm-system location panel.
    /// </summary>
    [Serializable]
    public class CommSystemLocationUpdate
    {
        public List<string> ButtonsLit;
        public List<string> ButtonsFlashing;

        public CommSystemLocationUpdate(List<string> buttonsLit, List<string> buttonsFlashing)
        {
            ButtonsLit = buttonsLit;
            ButtonsFlashing = buttonsFlashing;
        }

        public override bool Equals(object obj)
        {
            CommSystemLocationUpdate other = obj as CommSystemLocationUpdate;
            return other != null && Same(ButtonsLit, other.ButtonsLit) && Same(ButtonsFlashing, other.ButtonsFlashing);
        }

        /// <summary>
        /// The comparison depends on order: two null lists match, a single null does not, and the
        /// same strings in another order count as different.
        /// </summary>
        private static bool Same(List<string> a, List<string> b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Count != b.Count)
                return false;
            for (int i = 0; i < a.Count; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Only the two counts are hashed, the flashing count shifted 16 bits; for example 2
            // lit and 1 flashing give 2 ^ 65536 = 65538. Lists that are equal always have equal
            // counts, so this agrees with Equals.
            return (ButtonsLit == null ? 0 : ButtonsLit.Count) ^ ((ButtonsFlashing == null ? 0 : ButtonsFlashing.Count) << 16);
        }
    }

    /// <summary>
    /// A line of the radio transceiver's log.
    /// </summary>
    [Serializable]
    public class Communication
    {
        public string Channel;
        public string Transmit;
        public string Text;
        public Color ForeColor;
        public Color BackColor;

        public Communication(string channel, string transmit, string text, Color foreColor, Color backColor)
        {
            Channel = channel;
            Transmit = transmit;
            Text = text;
            ForeColor = foreColor;
            BackColor = backColor;
        }

        /// <summary>
        /// Leaves the channel and transmit fields null, for a log line that has neither.
        /// </summary>
        public Communication(string text, Color foreColor, Color backColor)
            : this(null, null, text, foreColor, backColor)
        {
        }
    }

    /// <summary>
    /// The conversation buttons on offer, each button's text with the id a click sends back.
    /// </summary>
    [Serializable]
    public class ConvoUpdate
    {
        /// <summary>
        /// Keyed by button text, so no two buttons can share the same text.
        /// </summary>
        public Dictionary<string, Guid> Buttons;

        public ConvoUpdate(Dictionary<string, Guid> buttons)
        {
            Buttons = buttons;
        }
    }

    /// <summary>
    /// One train a client may pick for a location-panel button.
    /// </summary>
    [Serializable]
    public class TrainChoice
    {
        public string Guid;
        public string Name;

        public TrainChoice(string guid, string name)
        {
            Guid = guid;
            Name = name;
        }
    }

    /// <summary>
    /// The written-order crossing data that comes back from a client.
    /// </summary>
    [Serializable]
    public class MPCrossingWO
    {
        [Serializable]
        public class DisplayUnit
        {
            public string group;
            public string displayName;

            public DisplayUnit(string group, string displayName)
            {
                this.group = group;
                this.displayName = displayName;
            }
        }

        public string Destination;
        public string TrainID;
        public int Result;
        public bool IssueToTrain;
        /// <summary>
        /// Starts as an empty list, so a newly made object never has a null crossings list.
        /// </summary>
        public List<DisplayUnit> Crossings = new List<DisplayUnit>();
    }
}
