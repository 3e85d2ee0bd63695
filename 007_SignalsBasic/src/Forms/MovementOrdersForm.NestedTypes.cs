/*
 * Nested helpers for the movement-orders dialog: a highlight brush, two enums of edit modes and
 * edit kinds, and two wrappers. Each wrapper's ToString supplies its display text. That lets one
 * list hold either a real signal or track, or a placeholder entry made from a string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.Infrastructure;
using RenviRen.Entity.Enums;
using RenviRen.MovementOrder.Types;
using RenviRen.Entity;
using RenviRen.MovementOrder.Actions;
using RenviRen.Entity.TrainNodes;
using RenviRen.Infrastructure.Defines;
using System.Data.SQLite;
using RenviRen.MovementOrder;
using RenviRen.ObjectData;

namespace Signals_Basic.Forms
{
    public partial class MovementOrdersForm : Form
    {

        /// <summary>
        /// Static, so every instance of the form shares one light-red brush.
        /// </summary>
        static readonly Brush WAITING_TO_GET_ORDER = new SolidBrush(Color.FromArgb(255, 157, 157));

        public enum EditMode { Off, AllowEditAddDelete, AllowAddEdit, AllowAdd, Adding, Editing, AddValid, EditValid };

        public enum EditType { None, Renumber, Turnaround, Couple, Uncouple, Call, ChangeDriver, SpotCars, SpotCarsSpecify, StableCars, PullUp, StopShort, StopAhead, SwitchLock, Spur, TimeTableAssignment, ChangePassengers, Target};

        /// <summary>
        /// DisplayName is the signal's Description when a signal is set. Otherwise it is the
        /// placeholder text passed to the string constructor, and null if that text was null.
        /// </summary>
        class SignalsInfo {
            public RenviRen.Signal signal;
            private String unspecified = "";
            public String DisplayName { 
                get {
                    if (signal != null) {
                        return signal.Description;
                    } else {
                        return unspecified;
                    }
                }
            }
            
            public SignalsInfo(String unspecified) { this.unspecified = unspecified; }
            public SignalsInfo(RenviRen.Signal signal) { this.signal = signal; }

            public override string ToString() {
                return this.DisplayName;
            }
        }

        /// <summary>
        /// Track is null when the wrapper is built from a string, and ToString then returns that
        /// string. A wrapper built from a real track shows its FriendlyName. One built from a null
        /// track shows an empty string.
        /// </summary>
        class TrackInfo {
            private RenviRen.Infrastructure.Track track;
            private String any;

            public RenviRen.Infrastructure.Track Track { get { return track; } }

            public string Any { get { return any; } }

            public TrackInfo(RenviRen.Infrastructure.Track t)
            {
                track = t;
                any = "";
            }

            public TrackInfo(String anyStr) {
                track = null;
                this.any = anyStr;
            }

            public override string ToString() {
                if (Track != null) {
                    return Track.FriendlyName;
                } else {
                    return this.Any;
                }
            }
        }
    }
}
