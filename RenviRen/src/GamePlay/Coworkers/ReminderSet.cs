using System;
using System.Collections.Generic;
using System.Media;
using RenviRen.Infrastructure;
using RenviRen.Simulation;

namespace RenviRen.GamePlay.Coworkers
{
    /// <summary>
    /// A reminder set relates a ReminderItem (which has a messgae and sound)
    /// with track and signal that must be occupied prior to the
    /// reminder trigging.
    /// </summary>
    public class ReminderSet
    {
        /// <summary>
        /// The key the Default item is stored under.
        /// </summary>
        private const string DEFAULT = "DEFAULT_KEY";

        public ReminderSet(Track track, Signal signal, int occupationTime)
        {
            TriggerTrack = track;
            TriggerSignal = signal;
            OccupationTime = occupationTime;
        }

        private System.Collections.Generic.Dictionary<string, ReminderItem> items;
        private System.Collections.Generic.Dictionary<string, ReminderItem> Items
        {
            get { return items ?? (items = new Dictionary<string, ReminderItem>()); }
        }

        public Track TriggerTrack
        { get; set; }
        public Signal TriggerSignal
        { get; set; }
        public int OccupationTime
        { get; set; }
        /// <summary>
        /// Starts at DateTime.MinValue, so the 2-minute throttle never blocks the first
        /// notification.
        /// </summary>
        public DateTime TimeUserNotified
        { get; set; }
        /// <summary>
        /// This method is to keep an array of data for later using
        /// </summary>
        /// <param name="item"></param>
        public void Add(ReminderItem item)
        {
            if (item != null)
            {
                if (!string.IsNullOrEmpty(item.FilterString))
                {
                    if (!Items.ContainsKey(item.FilterString))
                    {
                        Items.Add(item.FilterString, item);
                    }
                }
                else
                {
                    if (!Items.ContainsKey(DEFAULT))
                    {
                        Items.Add(DEFAULT, item);
                    }
                }
            }
        }

        public ReminderItem GetItem(string filterString)
        {
            // Throws KeyNotFoundException when no Default was added. Parse prevents that by
            // requiring exactly one Default.
            ReminderItem result = Items[DEFAULT];
            if (Items.ContainsKey(filterString))
            { result = Items[filterString]; }

            return result;
        }

        public override string ToString()
        {
            return TriggerTrack + ":" + TriggerSignal + "  Time:" + OccupationTime + "s   Count = " + Items.Count;
        }
    }
}
