/*
 * Keeps a named set of tracks that share a visibility value and an abbreviation. Tracks join by
 * description or through a section. Each track found is linked back to this group and then stored
 * in the inherited track list.
 */
namespace RenviRen.Simulation {
    using  RenviRen.Infrastructure;
    using System.Collections.Generic;

    public class VisibilityGroup : Group {
        private double visibility;
        private GroupState state;

        public string Abbr { get; set; }

        public double Visibility {
            get => visibility;
            set {
                if (visibility != value) {
                    visibility = value;
                }
            }
        }

        public VisibilityGroup(string id, string name, double visibility, string abbr)
            : base(id, name) {
            this.visibility = visibility;
            Abbr = abbr;
        }

        ~VisibilityGroup() {
            name = null;
            id = null;
            tracks.Clear();
            Simulation = null;
        }

        public void AddTrack(string name) => AttachGroupAndAdd(name);

        /// <summary>
        /// Each track of the named section is looked up again by its description, and an unknown
        /// section adds nothing.
        /// </summary>
        public void AddBlock(string name) {
            var blk = simulation.SectionWithID(name);
            if (blk != null) {
                foreach (var p in blk.Tracks) {
                    AttachGroupAndAdd(p.Description);
                }
            }
        }

        /// <summary>
        /// If no track has this description, the call does nothing.
        /// </summary>
        private void AttachGroupAndAdd(string name) {
            var trk = simulation.TrackByDescription(name);
            if (trk != null && trk != null) {
                trk.VisibilityGroup = this;
                tracks.Add(trk);
            }
        }

        /// <summary>
        /// Builds a new list on every read, so callers can change it without altering the group's
        /// own list.
        /// </summary>
        public List<Track> MemberTracks => new List<Track>(tracks);

        public enum GroupState {
            Default,
            None = Default,
            SendingAlarm,
            SentAlarm
        }

        internal GroupState State {
            get => state;
            set => state = value;
        }

        /// <summary>
        /// For id V1 and name Yard this returns { V1 : Yard }.
        /// </summary>
        public override string ToString() => "{ " + ID + " : " + Name + " }";
    }
}
