/*
 * Nested types and constants for the partial Sim class. They include delegates for chat, wait
 * text, timetable viewing, spawning and plugin restarts, and flags for muting sounds. There is
 * also tutorial progress tracking and plain value structs for rolling stock, timetable metadata
 * and path rows. Apart from one lazily created list and two empty methods, these members only hold
 * data.
 */
namespace RenviRen.Simulation {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Drawing;
    using System.Windows.Forms;
    using  RenviRen.Infrastructure;
    using  RenviRen.Simulation.Scenarios;
    using  RenviRen.UI.Buttons;

    public partial class Sim {
        /// <summary>
        /// Both overloads have empty bodies, so calling either has no effect.
        /// </summary>
        private static void NoOp() {
        }

        private static void NoOp(List<string> items) {
        }

        public static string INTERNAL_TIMETABLE_FILENAME = "***INTERNAL***";
        /// <summary>
        /// Format template: string.Format with 3 gives CPZ_NORMAL_3, and the nervous template works
        /// the same way.
        /// </summary>
        private static string CPZ_NORMAL_TEMPLATE = "CPZ_NORMAL_{0}";
        private static string CPZ_NERVOUS_TEMPLATE = "CPZ_NERVOUS_{0}";

        /// <summary>
        /// Records the latest button of each tutorial kind that was pressed, the events collected
        /// so far, and two scenario check results.
        /// </summary>
        private class TutorialInfo {
            public TutorialInfo() {
            }
            public EndButton MostRecentEndButtonPressed {
                get; set;
            }

            public StopThru MostRecentStopThruButtonPressed {
                get; set;
            }

            public PlatformStopButton MostRecentBlueLight {
                get; set;
            }

            public SendButton MostRecentSendButton {
                get; set;
            }

            public AnnounceButton MostRecentAnnouncementButton {
                get; set;
            }

            private List<TutorialEvent> currEvents;
            /// <summary>
            /// Created on first read, so the getter never returns null and every later read returns
            /// the same list.
            /// </summary>
            public List<TutorialEvent> CurrEvents => currEvents ?? (currEvents = new List<TutorialEvent>());

            public bool ScenarioChecked {
                get; set;
            }

            public bool ScenarioOK {
                get; set;
            }
        }
        internal enum CPZSound {
            WalkieTalkie,
            Normal,
            Nervous
        }
        public delegate void OnMultiPlayerChat(string text);
        public delegate void OnWaitText(string text);
        private delegate void OrderParser(DbDataReader reader);
        // ReSharper disable InconsistentNaming
        public struct RollingStockFreightStruct {
            public int ID;
            public int VehicleID;
            public int MinLoaded;
            public int MaxLoaded;
            public int PercentLoaded;
        }
        public struct RollingStockListStruct {
            public int ID;
            public int VehicleID;
            public bool Loaded;
        }
        // ReSharper restore InconsistentNaming
        public delegate void ShowTimeTableViewer(string TrainID);
        /// <summary>
        /// The first member, none, is 0, which is also the default value of an unset field of this
        /// enum.
        /// </summary>
        private enum SignalTypeOnLoad {
            none,
            DEMain,
            DEMainPermissive,
            DEMainAutomated,
            DEMainAutomatedPermissive,
            DEShunt,
            DEShuntAutomated,
            DECombined,
            DECombinedPermissive,
            DECombinedAutomated,
            DECombinedAutomatedPermissive,
            DEShuntMain
        }
        /// <summary>
        /// Each value is a separate bit, so options combine with |, for example VCVLBuzzer | CPZ
        /// gives 18.
        /// </summary>
        public enum SoundOptionFlags : ulong {
            None = 0,
            AnnouncementBuzzer = 1,
            VCVLBuzzer = 2,
            RRXDefect = 4,
            Telerail = 8,
            CPZ = 16,
            // The names the settings form uses for the same bits.
            SOUND_KILL_ANNOUNCE = AnnouncementBuzzer,
            SOUND_KILL_VCVL = VCVLBuzzer,
            SOUND_KILL_RR_CROSSING_BUZZER = RRXDefect,
            SOUND_KILL_TELERAIL = Telerail,
            SOUND_KILL_CPZ = CPZ
        }
        public delegate void SpawnDelegate(Track track);
        public enum SwitchSelection {
            SwitchAB,
            SwitchCD
        }
        /// <summary>
        /// Marked serializable so serializers that honour the attribute can write out all four
        /// public fields.
        /// </summary>
        [Serializable]
        public struct TimeTableMetaData {
            public string author;
            public DateTime dateStamp;
            public string guid;
            public string comments;
        }
        public delegate void TimetablePluginRestartRequested();
        /// <summary>
        /// Mutable value type: changing a field on a copy taken from a collection leaves the stored
        /// element unchanged.
        /// </summary>
        private struct tempPath {
            public int ID;
            public int pathID;
            public string TrackID;
            public bool isPlatform;
            public bool direction;
        }
    }
}
