/*
 * Holds one named communication channel, with an id, a description, an integer channel value and
 * the list of tracks assigned to it. Tracks are attached through Add, which skips duplicates, or
 * AddRange, which does not. State reads the visibility-group state of the first assigned track
 * only. Any lazily builds one shared channel with value -1.
 */
using System;
using System.Collections.Generic;
using RenviRen.Infrastructure;
using static RenviRen.Simulation.VisibilityGroup;

namespace RenviRen.Comm
{
    public class CommFrequency
    {
        private string id;
        private string description;
        private int value;
        private List<Track> tracks;

        public CommFrequency(string id, string description, int freq)
        {
            ID = id;
            Description = description;
            Value = freq;
            Tracks = new List<Track>();
        }

        /// <summary>
        /// Backing field for Any. It is public, so assigning it directly replaces the instance that
        /// Any returns.
        /// </summary>
        public static CommFrequency any;
        // singleton pattern
        public static CommFrequency Any
        {
            get
            {
                if (any == null)
                    any = new CommFrequency("ANY", "", -1);
                return any;
            }
        }

        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public int Value
        {
            get { return value; }
            set { this.value = value; }
        }
        private DateTime target = DateTime.MaxValue;

        internal List<Track> Tracks
        {
            get { return tracks; }
            set { tracks = value; }
        }
        /// <summary>
        /// This method is to get the state of the track and render a right color on the simulator screen
        /// </summary>
        public GroupState State
        {
            // Only Tracks[0] is consulted, so the order in which tracks were added decides the
            // colour. With no tracks the result is Default.
            get
            {
                GroupState state = GroupState.Default;
                if (Tracks.Count > 0)
                    state = Tracks[0].VisibilityGroup.State;
                return state;
            }
        }

        public void Add(Track track)
        {
            if (!Tracks.Contains(track))
                Tracks.Add(track);
        }

        public bool Contains(Track track)
        {
            return tracks.Contains(track);
        }

        internal void AddRange(IEnumerable<Track> tracks)
        {
            // Unlike Add, this appends without a duplicate check, so a track can end up listed
            // twice.
            Tracks.AddRange(tracks);
        }

        public override string ToString()
        {
            // For the shared instance this gives "ANY Channel:-1".
            return ID + " Channel:" + Value;
        }
    }
}
