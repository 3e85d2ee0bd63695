/*
 * Nested helper types for the movement orders form: two small wrappers that hold either a signal
 * or a track, or else a fallback text, and whose ToString returns the text to show for them. Two
 * explicitly numbered enums list edit modes and edit types, and a shared red-tinted brush is kept
 * as a static.
 */
#pragma warning disable
using System.Drawing;
using System.Windows.Forms;
namespace Signals_Basic.Forms {
    public partial class MovementOrdersForm : Form {
        /// <summary>
        /// Static, so one brush is shared by every instance of the form.
        /// </summary>
        private static readonly Brush WAITING_TO_GET_ORDER = new SolidBrush(Color.FromArgb(255, 157, 157));
        private class SignalsInfo {
            public RenviRen.Signal signal;
            /// <summary>
            /// Uses the signal's Description when a signal is set, otherwise the fallback text; for
            /// example, new SignalsInfo("(none)") shows "(none)".
            /// </summary>
            public string DisplayName {
                get {
                    string ret = unspecified;
                    if (signal != null) ret = signal.Description;
                    return ret;
                }
            }
            private string unspecified = "";
            public SignalsInfo(string unspecified) {
                this.unspecified = unspecified;
            }
            /// <summary>
            /// The fallback keeps its initial empty string here, so a null signal displays as "".
            /// </summary>
            public SignalsInfo(RenviRen.Signal signal) {
                this.signal = signal;
            }
            public override string ToString() {
                return DisplayName;
            }
        }
        private class TrackInfo {
            private RenviRen.Infrastructure.Track track;
            private string any;
            public RenviRen.Infrastructure.Track Track {
                get {
                    return track;
                }
            }
            public string Any {
                get {
                    return any;
                }
            }
            public TrackInfo(RenviRen.Infrastructure.Track t) {
                track = t;
                any = "";
            }
            public TrackInfo(string anyStr) {
                track = null;
                any = anyStr;
            }
            /// <summary>
            /// Gives the track's FriendlyName when a track is set, else the Any text, which is ""
            /// when the track constructor was used.
            /// </summary>
            public override string ToString() {
                if (Track != null) {
                    return Track.FriendlyName;
                }
                return Any;
            }
        }
        /// <summary>
        /// Each member has an explicit number, so the values stay fixed even if members are
        /// reordered.
        /// </summary>
        public enum EditMode {
            Off = 0,
            AllowEditAddDelete = 1,
            AllowAddEdit = 2,
            AllowAdd = 3,
            Adding = 4,
            Editing = 5,
            AddValid = 6,
            EditValid = 7,
        }
        public enum EditType {
            None = 0,
            Renumber = 1,
            Turnaround = 2,
            Couple = 3,
            Uncouple = 4,
            Call = 5,
            ChangeDriver = 6,
            SpotCars = 7,
            SpotCarsSpecify = 8,
            StableCars = 9,
            PullUp = 10,
            StopShort = 11,
            StopAhead = 12,
            SwitchLock = 13,
            Spur = 14,
            TimeTableAssignment = 15,
            ChangePassengers = 16,
            Target = 17,
        }
    }
}
