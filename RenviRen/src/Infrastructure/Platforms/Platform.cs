/*
 * Describes a station platform for the panel and simulation, with the editable properties carrying
 * Description and Category attributes for tools that read them, such as a property grid. The
 * tracks it spans are gathered in ConstituentTracks, and Length and PlatformAnnouncementCorrect
 * derive their results from those tracks. One Sim reference is shared by all platforms through a
 * static property.
 */
using System.Collections.Generic;

using RenviRen.Simulation;
using System.ComponentModel;

namespace RenviRen.Infrastructure.Platforms
{
    public class Platform
    {
        /// <summary>
        /// Static, so assigning it through the class changes it for every platform.
        /// </summary>
        static Sim simulation;

        string abbr;
        string station;
        string number;
        string publicString;
        PreferredPlatformStop preferredStop;
        int distanceSignalLeft;
        int distanceSignalRight;
        string name;
        Orientation visualOrientation;
        bool isTimeTableStop;
        string guid;
        List<Track> constituentTracks;

        public static Sim Simulation
        {
            get
            {
				return Platform.simulation;
            }
            set
            {
				Platform.simulation = value;
			}
        }

        public string Station
        {
            get { return station; }
            set { station = value; }
        }
        public string Abbr
        {
            get { return abbr; }
            set { abbr = value; }
        }
        [Description("This number is unique to the station.")]
        [Category("Properties")]
        public string Number
        {
            get { return number; }
            set { number = value; }
        }
        [Category("Properties")]
        [Description("The name of the platform.  Other platforms may belong to the same group, and as such may have the same name.")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Built on first use from station and Number, e.g. station X and number 3 give "X 3"; it
        /// is cached, so later changes to Station or Number do not show.
        /// </summary>
        private string PublicString
        {
            get
            {
                if (publicString == null)
                {
                    publicString = station + " " + this.Number.ToString();
                }
                return publicString;
            }
        }

        [Category("Properties")]
        [Description("The distance, in meters, of the left edge of the platform and nearest signal to the left of the platform.")]
        public int DistanceSignalLeft
        {
            get { return distanceSignalLeft; }
            set { distanceSignalLeft = value; }
        }
        [Description("The distance, in meters, of the right edge of the platform and nearest signal to the right of the platform.")]
        [Category("Properties")]
        public int DistanceSignalRight
        {
            get { return distanceSignalRight; }
            set { distanceSignalRight = value; }
        }
        [Category("Properties")]
        [Description("Determines whether a platform is shown above or below a track, on the panel.")]
        public Orientation VisualOrientation
        {
            get { return visualOrientation; }
            set { visualOrientation = value; }
        }

        [Category("Properties")]
        [Description("The preferred stopping location, either R (right) L (left). ")]
        public PreferredPlatformStop PreferredStop
        {
            get { return preferredStop; }
            set { preferredStop = value; }
        }

        [Description("True when the platform is not really a platform, but just an ordinary timetable stop.")]
        [Category("Properties")]
        public bool IsTimeTableStop
        {
            get { return isTimeTableStop; }
            set { isTimeTableStop = value; }
        }

        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }
        public Platform(string station, string abbr, string name, string platformNumber, PreferredPlatformStop preferredStop, int distanceSignalLeft,
            int distanceSignalRight,
            Orientation orientation, bool isTimeTableStop)
            
        {
            this.Station = station;
            this.Abbr = abbr;
            this.Name = name;
            this.Number = platformNumber;
            this.VisualOrientation = orientation;
            this.PreferredStop = preferredStop;
            this.DistanceSignalLeft = distanceSignalLeft;
            this.DistanceSignalRight = distanceSignalRight;
            // Fixed at construction from station and number joined by an underscore; later changes
            // to Station or Number leave it unchanged.
            this.Guid = this.Station + "_" + this.Number;
            this.isTimeTableStop = isTimeTableStop;
        }

        /// <summary>
        /// Only drops references held by this object.
        /// </summary>
        ~Platform()
        {
            station = null;
            guid = null;
            if (constituentTracks != null)
            {
                constituentTracks = null;
            }
        }
		/// <summary>
		/// Created on first access, so callers never receive null.
		/// </summary>
		public List<Track> ConstituentTracks
		{
			get 
			{
				if (constituentTracks == null)
				{
					constituentTracks = new List<Track>();
				}
				return constituentTracks;
			}
		}

        /// <summary>
        /// Sum of track lengths minus both signal distances; e.g. tracks of 120 and 80 with
        /// distances 10 and 15 give 175, and large distances can make the result negative.
        /// </summary>
        public double Length
        {
            get
            {
                double length = 0;
                foreach (Track t in ConstituentTracks)
                {
                    length += t.Length;
                }
                length -= DistanceSignalLeft + DistanceSignalRight;
                return length;
            }
        }

		public override string ToString()
		{
			return PublicString;
		}

        /// <summary>
        /// Iterates an array copy so a change to ConstituentTracks during the loop cannot disturb
        /// enumeration; returns true on the first track whose CurrentPlatformCode equals cardID,
        /// and false when there are no tracks.
        /// </summary>
        internal bool PlatformAnnouncementCorrect(int cardID)
        {
            bool b = false;
            Track[] copy = new Track[ConstituentTracks.Count];
            ConstituentTracks.CopyTo(copy);
            foreach (Track t in copy)
            {
                if (t.CurrentPlatformCode == cardID)
                {
                    b = true;
                    break;
                }
            }
            return b;
        }

        /// <summary>
        /// Above and Below pick the side of the track where the platform is drawn on the panel.
        /// </summary>
        public enum Orientation
        {
            Above,
            Below,
            Unknown
        }

	}
}
