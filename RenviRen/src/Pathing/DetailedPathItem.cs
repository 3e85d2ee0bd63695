/*
 * Holds one step of a detailed path. Each item normally carries a track, a signal, a switch with
 * its position, or an end or via button, and the other properties are null.
 */
using System.Text;
using RenviRen.Infrastructure;
using RenviRen.UI.Buttons;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Interlocking;

namespace RenviRen.Pathing
{
    /// <summary>
    /// Items are built by DetailedPath.ConvertToSegment and copied when a cached detailed path is
    /// reused.
    /// </summary>
    public class DetailedPathItem
    {
        public Track Track { get; set; }
        public EndButton EndButton { get; set; }
        public EndButton ViaButton { get; set; }
        public Signal Signal { get; set; }
        public Switch Switch { get; set; }
        public Switch.State SwitchPosition { get; set; }
        public Platform Platform { get; set; }
        public string Station { get; set; }
        public Route BestRoute { get; set; }

        public DetailedPathItem()
        {

        }

        /// <summary>
        /// Copies each property's value, so the referenced objects such as Track and Switch are
        /// shared with the source item.
        /// </summary>
        public DetailedPathItem(DetailedPathItem i)
        {
            this.Track = i.Track;
            this.EndButton = i.EndButton;
            this.ViaButton = i.ViaButton;
            this.Signal = i.Signal;
            this.Switch = i.Switch;
            this.SwitchPosition = i.SwitchPosition;
            this.Platform = i.Platform;
            this.Station = i.Station;
            this.BestRoute = i.BestRoute;
        }

        /// <summary>
        /// Lists only the parts that are set, in a fixed order, e.g. "T: 12 S: A3 " for a track
        /// carrying a signal. Platform, Station and BestRoute are not shown.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (this.Track != null)
            {
                sb.Append("T: " + this.Track.Description + " ");
            }
            if (this.Signal != null)
            {
                sb.Append("S: " + this.Signal.Description + " ");
            }
            if (this.EndButton != null)
            {
                sb.Append("E: " + this.EndButton.FriendlyName + " ");
            }
            if (this.ViaButton != null)
            {
                sb.Append("V: " + this.ViaButton.FriendlyName + " ");
            }
            if (this.Switch != null)
            {
                sb.Append("W: " + this.Switch.Description + " (" + this.SwitchPosition.ToString() + ") ");
            }
            return sb.ToString();
        }
    }
}
