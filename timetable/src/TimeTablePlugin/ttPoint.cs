/*
 * Holds one timetable point: an X/Y position with its stop and station types, arrival and
 * departure times with their display strings, and the track and platform item it refers to.
 */
using System;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;

namespace TimeTablePlugin
{
    public class ttPoint
    {
        public int X { get; set; }
        public int Y { get; set; }
        public PointType type { get; set; }
        public string TimeString { get; set; }
        public TTPointStopType StopType { get; set; }
        public DateTime Arrive { get; set; }
        public DateTime Depart { get; set; }
        public string ArrivalString { get; set; }
        public string DepartureString { get; set; }
        public string TrackUIInfo { get; set; }
        public Track Track { get; set; }
        public PlatformItem PlatformItem { get; set; }

        /// <summary>
        /// With X=10 and Y=20 the text starts "10,20", followed by StopType and StationType, each
        /// preceded by two spaces.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1}  {2}  {3}", X, Y, StopType, StationType);
        }

        public LocationsClass.StationType StationType { get; set; }
    }
}
