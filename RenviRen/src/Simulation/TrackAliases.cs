using Common.Parsing;
using RenviRen.Infrastructure;

namespace RenviRen.Simulation
{
    /// <summary>
    /// The names a track is shown by on the track visualiser. A platform track is known by its
    /// platform number, another track by its friendly name, and a track without either by its
    /// description: the names come from the layout itself, so the timetable and simulation the
    /// load step hands over are not read.
    /// </summary>
    public class TrackAliases
    {
        public TrackAliases(DBXFer transfer, Sim simulation)
        {
        }

        public string GetBestAlias(Track track)
        {
            if (track.Platform != null && !string.IsNullOrEmpty(track.Platform.Number))
            {
                return track.Platform.Number;
            }
            if (!string.IsNullOrEmpty(track.FriendlyName))
            {
                return track.FriendlyName;
            }
            return track.Description;
        }
    }
}
