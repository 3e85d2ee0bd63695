/*
 * Defines the serializable rows for the train screens that clients show: upcoming and current
 * trains, engineering works, dispatcher screen rows with their screen settings, and timetable rows
 * built cell by cell. Each constructor copies its arguments into the same-named fields without
 * checking them. MasterTransceiver keeps the upcoming, current and engineering lists and sends
 * each list whole, while dispatcher rows go out together with a DispatcherProperties for the same
 * screen index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Common.Multiplayer.MPTypes
{
    [Serializable]
    public class TrainUpcoming
    {
        /// <summary>
        /// Stored alongside the ETA text fields; the constructor does not check that the two agree.
        /// </summary>
        public DateTime ExpectedTime;
        public string TrainID;
        public string Type;
        public string From;
        public string ETA;
        public string ETASecondColumn;
        public bool Electric;

        public TrainUpcoming(DateTime expectedTime, string trainID, string type, string from, string eta, string etaSecondColumn, bool electric)
        {
            ExpectedTime = expectedTime;
            TrainID = trainID;
            Type = type;
            From = from;
            ETA = eta;
            ETASecondColumn = etaSecondColumn;
            Electric = electric;
        }
    }

    [Serializable]
    public class TrainCurrent
    {
        public string TrainID;
        public string Type;
        public string Location;
        public string Status;
        public string Destination;
        public string NextStop;
        /// <summary>
        /// The delay is a double here, while DispatcherItem.Delay is an int.
        /// </summary>
        public double Delay;
        public bool Electric;

        public TrainCurrent(string trainID, string type, string location, string status, string destination, string nextStop, double delay, bool electric)
        {
            TrainID = trainID;
            Type = type;
            Location = location;
            Status = status;
            Destination = destination;
            NextStop = nextStop;
            Delay = delay;
            Electric = electric;
        }
    }

    [Serializable]
    public class Engineering
    {
        public enum EngType
        {
            Possession,
            Disruption
        }

        public EngType Type;
        public string Text;
        /// <summary>
        /// Date, Start and End are three separate values; nothing here checks that Start comes
        /// before End.
        /// </summary>
        public DateTime Date;
        public DateTime Start;
        public DateTime End;
        public string Details;
        public bool Hilight;

        public Engineering(EngType type, string text, DateTime date, DateTime start, DateTime end, string details, bool hilight)
        {
            Type = type;
            Text = text;
            Date = date;
            Start = start;
            End = end;
            Details = details;
            Hilight = hilight;
        }
    }

    public enum DispatcherColumn
    {
        Left,
        Right
    }

    /// <summary>
    /// A row of a dispatcher screen.
    /// </summary>
    [Serializable]
    public class DispatcherItem
    {
        public int Index;
        /// <summary>
        /// Puts the row in the left or right list of its screen.
        /// </summary>
        public DispatcherColumn Column;
        public string TrainID;
        public string Location;
        public DateTime Arrive;
        public DateTime Depart;
        public int Delay;
        public string DelayLocation;
        public bool StrikeThrough;

        public DispatcherItem(int index, DispatcherColumn column, string trainID, string location, DateTime arrive,
            DateTime depart, int delay, string delayLocation, bool strikeThrough)
        {
            Index = index;
            Column = column;
            TrainID = trainID;
            Location = location;
            Arrive = arrive;
            Depart = depart;
            Delay = delay;
            DelayLocation = delayLocation;
            StrikeThrough = strikeThrough;
        }
    }

    /// <summary>
    /// What a dispatcher screen shows besides its rows.
    /// </summary>
    [Serializable]
    public class DispatcherProperties
    {
        /// <summary>
        /// Counts of future and history trains, taken as given with no range check.
        /// </summary>
        public int FutureTrains;
        public int HistoryTrains;
        public string TopText;
        public string BottomText;

        public DispatcherProperties(int futureTrains, int historyTrains, string topText, string bottomText)
        {
            FutureTrains = futureTrains;
            HistoryTrains = historyTrains;
            TopText = topText;
            BottomText = bottomText;
        }
    }

    /// <summary>
    /// A row of the timetable a client asked for, cell by cell.
    /// </summary>
    [Serializable]
    public class MPListViewItem
    {
        /// <summary>
        /// The list is stored as passed and not copied, so later changes the caller makes to it
        /// show up in this row.
        /// </summary>
        public List<MPListViewSubItem> SubItems;

        public MPListViewItem(List<MPListViewSubItem> subItems)
        {
            SubItems = subItems;
        }
    }

    [Serializable]
    public class MPListViewSubItem
    {
        public string Text;
        /// <summary>
        /// Each cell has its own background colour, so one row can mix colours.
        /// </summary>
        public Color BackColor;

        public MPListViewSubItem(string text, Color backColor)
        {
            Text = text;
            BackColor = backColor;
        }
    }
}
