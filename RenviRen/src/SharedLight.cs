using System.Collections.Generic;
using System.Drawing;
using RenviRen.Infrastructure;
using RenviRen.Serialization;

namespace RenviRen
{
    /// <summary>
    /// One panel light shared by several tracks (the "sharedlights" rows): it is lit while any of
    /// its tracks is occupied, and tells its listeners when that changes. Its description,
    /// location and kind are used by the simulation that places it, not by the light itself.
    /// </summary>
    public class SharedLight
    {
        public enum Kind
        {
            normal,
            VCVLSwitch
        }

        public event SharedLightOccupationChange onOccupationChange;

        private readonly List<Track> tracks;
        private bool previousLit;

        public string Name { get; private set; }

        public bool Lit
        {
            get { return tracks.Exists(t => t.Occupied); }
        }

        public SharedLight(string name, string description, Point location, Kind kind, List<Track> tracks)
        {
            this.Name = name;
            this.tracks = tracks;
            foreach (Track track in tracks)
            {
                track.onOccupationChange += new OnTrackOccupationChange(track_onOccupationChange);
            }
            previousLit = Lit;
        }

        private void track_onOccupationChange(Track track)
        {
            bool lit = Lit;
            if (lit != previousLit)
            {
                previousLit = lit;
                if (onOccupationChange != null)
                {
                    onOccupationChange(this, track);
                }
            }
        }

        public void Disconnect()
        {
            foreach (Track track in tracks)
            {
                track.onOccupationChange -= track_onOccupationChange;
            }
        }

        public void Save(SimLoadSave saveObj)
        {
            SimLoadSave.SharedLightData data = new SimLoadSave.SharedLightData();
            data.id = Name;
            data.previousLit = previousLit;
            saveObj.sharedLightData.Add(data);
        }

        public void Load(SimLoadSave.SharedLightData data)
        {
            previousLit = data.previousLit;
        }
    }
}
