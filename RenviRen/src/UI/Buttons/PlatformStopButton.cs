using System.Drawing;
using RenviRen.Infrastructure;
using RenviRen.Serialization;

namespace RenviRen.UI.Buttons
{
    /// <summary>
    /// A platform stop button with its blue light: a click lights it (the call), a second click
    /// puts it out. A lit light makes trains of its type, running in its direction, stop at it.
    /// </summary>
    public class PlatformStopButton
    {
        public enum TrainTypes { Passenger, Freight }

        private bool lit;

        public string ID { get; private set; }
        public Point Location { get; private set; }
        public string Description { get; private set; }
        public Track Track { get; private set; }
        public Direction ValidDirection { get; private set; }
        public TrainTypes ValidTypes { get; private set; }

        /// <summary>
        /// Distance of the light from the left end of its track.
        /// </summary>
        public int DistanceFromLeft { get; private set; }

        public int DistanceFromRight
        {
            get { return Track.Length - DistanceFromLeft; }
        }

        /// <summary>
        /// Whether a change of the light sounds; off while a saved state is restored.
        /// </summary>
        public bool Sounds { get; private set; }

        public bool Lit
        {
            get { return lit; }
        }

        public event PlatformStopButtonChange buttonChange;

        public PlatformStopButton(string id, Point location, string description, Track track, int distanceFromLeft, Direction validDirection, TrainTypes validTypes)
        {
            ID = id;
            Location = location;
            Description = description;
            Track = track;
            DistanceFromLeft = distanceFromLeft;
            ValidDirection = validDirection;
            ValidTypes = validTypes;
            Sounds = true;
        }

        /// <summary>
        /// Switches the light over and tells the listeners.
        /// </summary>
        public void Click()
        {
            SetLit(!lit, true);
        }

        private void SetLit(bool value, bool sounds)
        {
            lit = value;
            Sounds = sounds;
            if (buttonChange != null)
            {
                buttonChange(this);
            }
            Sounds = true;
        }

        public void Save(SimLoadSave saveObj)
        {
            SimLoadSave.PlatformStopButtonData data = new SimLoadSave.PlatformStopButtonData();
            data.ID = ID;
            data.Lit = Lit;
            saveObj.platformStopButtonData.Add(data);
        }

        /// <summary>
        /// Restores the light from the saved entry with this ID, silently; without an entry it
        /// stays as it is.
        /// </summary>
        public void Load(SimLoadSave saveObj)
        {
            foreach (SimLoadSave.PlatformStopButtonData data in saveObj.platformStopButtonData)
            {
                if (data.ID == ID)
                {
                    if (data.Lit != lit)
                    {
                        SetLit(data.Lit, false);
                    }
                    return;
                }
            }
        }
    }
}
