/*
 * Supplies designer and debugging helpers for the simulator: it records trains for later switch
 * lock spawning, queues an outgoing emergency dispatcher call, builds colour-coded platform
 * timetable rows, writes a plain-text dump of tracks, switches, switch keys, signals and
 * platforms, and turns mouse movement over the canvas into cursor changes and hover text.
 * DebugAnalyzeRoutes fills RoutesToAnalyze and starts a timer. Each timer tick then sets at most
 * one route, waits until its start signal shows proceed, and releases or revokes it.
 * RoutesToAnalyze and CurrentAnalyzedRoute are shared between those two steps, so the timer
 * handler depends on DebugAnalyzeRoutes having created the list first. hoverText carries the last
 * reported hover string from one mouse move to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using RenviRen;
using RenviRen.UI;
using RenviRen.Simulation;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Infrastructure.Crossings;
using RenviRen.UI.Buttons;
using RenviRen.Interlocking;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Vehicles;
using RenviRen.Comm;
using RenviRen.UI.TileDrawing;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.UI.TileDrawing.GroupButtons;
using RenviRen.UI.TileDrawing.NumberEntry;
using RenviRen.UI.TileDrawing.TileItems;
using RenviRen.UI.TileDrawing.Zoom;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Common.Helpers;
using DateUtil = Common.Helpers.DateHelper;
using Common.Multiplayer.MPTypes;
using RenviRen.GamePlay.FreeShunting;

namespace RenviRen.Simulation
{
    public partial class Sim
    {
        #region Designer-Placed Primitives

        /// <summary>
        /// Only set by RegisterNewGlockEntry in this part, and only when a train ID is registered
        /// for the first time.
        /// </summary>
        private DateTime TimeToSpawnSwitchLockTrains
        {
            get { return timeToSpawnSwitchLockTrains; }
            set { timeToSpawnSwitchLockTrains = value; }
        }
        /// <summary>
        /// Maps a train ID to the Description of the track it consumed. The dictionary is created
        /// on first access, so callers never see null.
        /// </summary>
        private SerializableDictionary<string, string> SwitchLockTrains
        {
            get
            {
                if (switchLockTrains == null)
                    switchLockTrains = new SerializableDictionary<string, string>();
                return switchLockTrains;
            }
        }

        /// <summary>
        /// Registers a train together with the track it consumed and schedules the spawning of switch lock trains.
        /// </summary>
        /// <param name="TrainID">GUID of the train.</param>
        /// <param name="SpawnTrack">Track that the train has consumed.</param>
        internal void RegisterNewGlockEntry(string TrainID, Track SpawnTrack)
        {
            // A duplicate train ID is ignored outright: the stored track is kept and the spawn
            // time is not rescheduled. SpawnTrack must be non-null, because its Description is
            // read when the ID is new.
            if (!SwitchLockTrains.ContainsKey(TrainID))
            {
                // Only the track's Description string is kept, not the Track object, so any later
                // use has to look the track up by that description.
                SwitchLockTrains.Add(TrainID, SpawnTrack.Description);
                // Each newly registered train moves the single shared spawn time to a new
                // FutureMinutes(0.5, 1.5) value, replacing any time set by an earlier
                // registration.
                TimeToSpawnSwitchLockTrains = FutureMinutes(0.5, 1.5);
            }
            return;
        }

        /// <summary>
        /// Holds all of the details of emergencies that are occurring on the simulator.
        /// </summary>
        internal EmergencyInfo CurrentEmergency
        {
            // Created on first access with this Sim as its owner and reused afterwards, so all
            // callers share one emergency record.
            get
            {
                if (currentEmergency == null)
                    currentEmergency = new EmergencyInfo(this);
                return currentEmergency;
            }
        }

        /// <summary>
        /// Builds an outgoing conversation to EmergencyServices, fills its macros from the current
        /// emergency, and queues it under the "EMERGENCY" key. The reply is handled in
        /// beginExternalEmergencyCallResult.
        /// </summary>
        internal void BeginExternalEmergencyCall()
        {
            CommConversation comm = new CommConversation(this, CommConversation.ConversationType.ExternalEmergencyDispatcher, EmergencyServices, EmergencyServices, this);
            comm.CallingOut = true;
            comm.EmergencyType = CurrentEmergency.EmergencyType;
            // A new macros dictionary is created on every call, so placeholders from an earlier
            // call are not carried over. Each of the five keys below is filled from ThisBox,
            // EmergencyServices or the current emergency at call time.
            comm.macros = new Dictionary<string, string>();
            comm.macros.Add("THISBOX", ThisBox);
            comm.macros.Add("STATION", CurrentEmergency.Station);
            comm.macros.Add("PLATFORM", CurrentEmergency.Platform);
            comm.macros.Add("TRAIN", CurrentEmergency.TrainID);
            comm.macros.Add("EMSERV", EmergencyServices);
            // The handler is attached before the call is cached and queued, so a result raised for
            // this conversation reaches it.
            comm.OnResult += beginExternalEmergencyCallResult;
            comm.CacheCallOut("EMERGENCY", CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
            commSystem.DynamicIncoming["EMERGENCY"].Enqueue(comm);
        }

        void beginExternalEmergencyCallResult(CommConversation.CommResult result)
        {
            // Only an Ack changes state. Any other result leaves EMSCalled false and schedules
            // nothing.
            if (result == CommConversation.CommResult.Ack)
            {
                CurrentEmergency.EMSCalled = true;
                // The consist is looked up by the emergency's TrainGuid. If it is no longer in
                // consistList, only the EMSCalled flag is set and no completion time is scheduled.
                Consist c = consistList.WithID(CurrentEmergency.TrainGuid);
                if (c != null)
                    c.TimeToCallCompleteExternalEmergency = FutureMinutes(10,20);
            }
        }

        /// <summary>
        ///   Presses the signal as start, or the nearest end button as end when signals are active.
        /// </summary>
        internal void ChooseStartEnd(Signal signal)
        {
            // With no active signals, the signal is pressed as a route start. Otherwise the
            // nearest end button in the signal's direction is pressed as the route end.
            if (activeSignals.Count == 0)
            {
                // Sounds are suppressed only for this one press and switched back on right after
                // it.
                signal.PreventSounds = true;
                signal.Press();
                signal.PreventSounds = false;
            }
            else
            {
                // The end button is looked up by the signal description with an "S" prefix plus
                // the signal's direction. If no button is found, nothing is pressed.
                EndButton IncomingKey = routeList.network.NearestEndButton("S" + signal.Description, signal.SignalDirection);
                if (IncomingKey != null)
                {
                    IncomingKey.PreventSounds = true;
                    IncomingKey.Press();
                    IncomingKey.PreventSounds = false;
                }
            }
        }

        #endregion

        #region Designer-Misc Items

        #region PlatformInformation
        /// <summary>
        /// Returns a row of four scheduled columns (station, arrive, depart, info). When ActualStop
        /// is given, four more follow: actual arrive, actual depart, actual info and delay. The row
        /// background is Gold while at the stop, MintCream once visited, and LemonChiffon
        /// otherwise.
        /// </summary>
        private MPListViewItem GetMultiPlayerListViewItem(PlatformItem ScheduledStop, PlatformItem ActualStop, bool hasVisited, bool isAtStop)
        {
            // DateTime.MaxValue marks a missing time. A missing scheduled time shows as "--:--",
            // and a missing or not-yet-reached actual time shows as "  .  ".
            string strNone = "--:--";
            string strTimeInverter = "  .  ";
            Color bg = Color.LemonChiffon;
            
            List<MPListViewSubItem> items = new List<MPListViewSubItem>();

            if (isAtStop)
                bg = Color.Gold;
            else
                if (hasVisited)
                    bg = Color.MintCream;

            items.Add(new MPListViewSubItem(ScheduledStop.Platform.Station, bg));

            if (ScheduledStop.Arrive == DateTime.MaxValue)
                items.Add(new MPListViewSubItem(strNone, bg));
            else
                items.Add(new MPListViewSubItem(DateUtil.FormatTime(ScheduledStop.Arrive), bg));

            if (ScheduledStop.Depart == DateTime.MaxValue)
                items.Add(new MPListViewSubItem(strNone, bg));
            else
                items.Add(new MPListViewSubItem(DateUtil.FormatTime(ScheduledStop.Depart), bg));

            items.Add(new MPListViewSubItem(ScheduledStop.UIInfo, bg));

            if (ActualStop != null)
            {
                // A late actual arrival keeps the row background. Example: scheduled 10:00 and
                // arrived 10:02 is later than 10:01, so "10:02" is shown on bg. An on-time arrival
                // gets bg only while at the stop, and white otherwise.
                if (ActualStop.Arrive == DateTime.MaxValue)
                    items.Add(new MPListViewSubItem("-", bg));
                else
                    if (ActualStop.Visited)
                        if (ScheduledStop.Arrive != DateTime.MaxValue && ActualStop.Arrive > ScheduledStop.Arrive.AddMinutes(1))
                            items.Add(new MPListViewSubItem(DateUtil.FormatTime(ActualStop.Arrive), bg));
                        else
                            if (isAtStop)
                                items.Add(new MPListViewSubItem(DateUtil.FormatTime(ActualStop.Arrive), bg));
                            else
                                items.Add(new MPListViewSubItem(DateUtil.FormatTime(ActualStop.Arrive), Color.White));
                    else
                    items.Add(new MPListViewSubItem(strTimeInverter, Color.White));


                // An actual departure more than one minute after the scheduled one is shown on
                // yellow. Example: scheduled 10:05 and departed 10:07 gives yellow. A missing
                // actual departure shows the placeholder on white.
                if (ActualStop.Depart == DateTime.MaxValue)
                    items.Add(new MPListViewSubItem(strTimeInverter, Color.White));
                else
                    if (ActualStop.Visited)
                        if (ScheduledStop.Depart != DateTime.MaxValue && ActualStop.Depart > ScheduledStop.Depart.AddMinutes(1))
                            items.Add(new MPListViewSubItem(DateUtil.FormatTime(ActualStop.Depart), Color.Yellow));
                        else
                            if (isAtStop)
                                items.Add(new MPListViewSubItem(DateUtil.FormatTime(ActualStop.Depart), bg));
                            else
                                items.Add(new MPListViewSubItem(DateUtil.FormatTime(ActualStop.Depart), Color.White));
                    else
                        items.Add(new MPListViewSubItem(strTimeInverter, Color.White));


                // Info that differs from the scheduled info is highlighted in yellow.
                if (ActualStop.UIInfo != ScheduledStop.UIInfo)
                    items.Add(new MPListViewSubItem(ActualStop.UIInfo, Color.Yellow));
                else
                    if (isAtStop)
                        items.Add(new MPListViewSubItem(ActualStop.UIInfo, bg));
                    else
                        items.Add(new MPListViewSubItem(ActualStop.UIInfo, Color.White));

                // A delay of 2 or more is highlighted in yellow. For example, a delay of 2 is
                // yellow, while a delay of 1 shows on bg while at the stop and on white otherwise.
                if (ActualStop.Delay >= 2)
                    items.Add(new MPListViewSubItem(ActualStop.Delay.ToString(), Color.Yellow));
                else
                    if (isAtStop)
                        items.Add(new MPListViewSubItem(ActualStop.Delay.ToString(), bg));
                    else
                        items.Add(new MPListViewSubItem(ActualStop.Delay.ToString(), Color.White));
            }

            return new MPListViewItem(items);
        }

        #endregion

        /// <summary>
        /// Returns the first lock whose ID matches. It returns null when the GLocks collection is
        /// null or nothing matches.
        /// </summary>
        public GLock GetGLockByID(string ID)
        {
            if (GLocks != null)
                return GLocks.Find(g => g.ID == ID);
            return null;
        }
        
        #endregion

        #region Designer-Only Items

        /// <summary>
        /// Writes the sections in a fixed order: header, tracks, switches, switch keys, signals,
        /// platforms. The writer is flushed but not closed, so the caller's stream stays open and
        /// remains the caller's to dispose.
        /// </summary>
        public void DumpSimData(FileStream stream)
        {
            StreamWriter writer = new StreamWriter(stream);
            DumpVersionData(writer);
            DumpTrackData(writer);
            DumpSwitchData(writer);
            DumpSwitchKeyData(writer);
            DumpSignalData(writer);
            DumpPlatformData(writer);
            // Without this Flush, text still held in the StreamWriter's buffer would not reach the
            // stream.
            writer.Flush();
        }

        private void DumpVersionData(StreamWriter writer)
        {
            writer.WriteLine(System.Windows.Forms.Application.ProductName);
            writer.WriteLine(System.Windows.Forms.Application.ProductVersion);
            writer.WriteLine();
            writer.WriteLine("Sim Data");
            writer.WriteLine();
        }

        private void DumpSwitchKeyData(StreamWriter writer)
        {
            // Unlike the other sections, the switch key section is left out entirely, including
            // its title, when the collection is null or empty.
            if (switchKeys != null)
            {
                if (switchKeys.Count > 0)
                {
                    DumpTitleData(writer, "SwitchKeys");
                    foreach (var item in switchKeys)
                    {
                        // Columns are left-aligned and padded to 15 characters. Longer values are
                        // not cut off, so they push the next column to the right.
                        writer.WriteLine(string.Format("{0,-15}{1,-15}", item.Description, item.LinkedSwitchName));
                    }
                    writer.WriteLine();
                    writer.WriteLine();
                }
            }
        }

        private void DumpPlatformData(StreamWriter writer)
        {
            DumpTitleData(writer, "Platforms");
            foreach (var item in platforms)
            {
                // The total is the sum of the constituent track lengths. Example: tracks T1 (120)
                // and T2 (80) give "[ T1 T2 ]" and 200.
                int total = 0;
                StringBuilder sb = new StringBuilder();
                sb.Append("[");
                foreach (var track in item.ConstituentTracks)
                {
                    sb.Append(" ");
                    sb.Append(track.Description);
                    total += track.Length;
                }
                sb.Append(" ]");
                writer.WriteLine(string.Format("{0,-15}{1,-8}{2,-8}{3,-50}{4,-8}", item.Station, item.Name, item.Number, sb.ToString(), total.ToString()));
            }
            writer.WriteLine();
            writer.WriteLine();
        }

        private void DumpSignalData(StreamWriter writer)
        {
            DumpTitleData(writer, "Signals");
            foreach (var item in signals)
            {
                // A signal with no start track is written as "--".
                string startTrack = "--";
                if (item.StartTrack != null)
                    startTrack = item.StartTrack.Description;

                writer.WriteLine(string.Format("{0,-15}{1,-25}", item.Description, startTrack));
            }
            writer.WriteLine();
            writer.WriteLine();
        }

        private void DumpSwitchData(StreamWriter writer)
        {
            DumpTitleData(writer, "Switches");
            foreach (var item in switches)
            {
                string linkTrack = "--";
                if (item.LinkedTrack != null)
                    linkTrack = item.LinkedTrack.Description;

                writer.WriteLine(string.Format("{0,-15}{1,-25}{2,-20}", item.Description, item.FriendlyName, linkTrack));
            }
            writer.WriteLine();
            writer.WriteLine();
        }

        private void DumpTrackData(StreamWriter writer)
        {
            DumpTitleData(writer, "Tracks");
            foreach (var item in tracks)
            {
                // Only ballast tracks are written. Tracks of any other type are skipped.
                if (item.TrackType == Track.TrackTypes.Ballast)
                {
                    // A null or empty friendly name is written as "-- ", so the column stays
                    // filled.
                    string friendName = "-- ";
                    if (!string.IsNullOrEmpty(item.FriendlyName))
                        friendName = item.FriendlyName;

                    writer.WriteLine(string.Format("{0,-15}{1,-25}{2,-20}", item.Description, friendName, item.Length));
                }
            }
            writer.WriteLine();
            writer.WriteLine();
        }

        private void DumpTitleData(StreamWriter writer, string title)
        {
            // Each section title sits between two runs of 30 '=' characters.
            writer.WriteLine(string.Format("=============================={0}==============================", title));
        }

        #endregion

        #region Designer-Events
        /// <summary>
        /// Each event below only forwards add and remove to its own private field. Raising happens
        /// elsewhere; onHoverText subscribers, for example, are invoked through OnHoverTxt.
        /// </summary>
        public event OnSimTimeChange onSimTimeChange
        {
            add { ii += value; }
            remove { ii -= value; }
        }
        public event OnHoverText onHoverText
        {
            add { ij += value; }
            remove { ij -= value; }
        }
        public event OnDesignClick onDesignClick
        {
            add { ik += value; }
            remove { ik -= value; }
        }
        public event OnDesignMove onDesignMove
        {
            add { il += value; }
            remove { il -= value; }
        }
        public event OnDesignHover onDesignHover
        {
            add { im += value; }
            remove { im -= value; }
        }
        public event OnFlankClick onFlankClick
        {
            add { io += value; }
            remove { io -= value; }
        }
        public event OnViewDebug onViewDebug
        {
            add { ip += value; }
            remove { ip -= value; }
        }
        public event OnDespawn OnDeSpawn
        {
            add { iq += value; }
            remove { iq -= value; }
        }
        public event MagnifyCenterChanged OnMagnifyCenterChanged
        {
            add { ir += value; }
            remove { ir -= value; }
        }
        public event DrawOccurred OnDrawOccurred
        {
            add { it += value; }
            remove { it -= value; }
        }
        public event CoworkerReminder onCoworkerReminder
        {
            add { iu += value; }
            remove { iu -= value; }
        }
        public event OnUserRequestHelp userRequestHelp
        {
            add { iv += value; }
            remove { iv -= value; }
        }
        public event OnCrossingAttentionRequired onCrossingAttentionRequired
        {
            add { iw += value; }
            remove { iw -= value; }
        }
        public event PlatformAnnounceSystemSelected onPlatformAnnounceSystemSelected
        {
            add { ix += value; }
            remove { ix -= value; }
        }
        #endregion

        #region Mouse Event Handling

        protected virtual void OnHoverTxt(SimObjectHoverArgs e)
        {
            // The field is copied to a local first, so the null check and the call use the same
            // delegate, even if a subscriber is removed in between.
            OnHoverText handler = ij;
            if (handler != null)
                handler(this, e);

        }

        private void canvas_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The pointer is over a registered hit point, so the cursor and hover text describe
            // the object under it.
            if (hitpoints.IsHitPoint(e.Location))
            {
                object item = hitpoints.ObjectAt(e.Location);
                // While a danger label or hook is being placed or removed, the cursor is left
                // alone and only the hover text is updated.
                if (!PlacingDangerLabel && !RemovingDangerLabel && !RemovingDangerHook && !PlacingDangerHook)
                {
                    // Tracks get the hand cursor only in training mode. Every other hit object
                    // always gets it.
                    if (!(item is Track) || (item is Track && TrainingMode))
                    panel.Cursor = Cursors.Hand;
                }

                string text = "";
                // These checks run one after another. If an object matched several types, the last
                // matching check would decide the text; an object that matches none leaves the
                // text empty.
                if (item is Signal)
                {
                    Signal s = item as Signal;
                    string route = " (no route)";
                    if (s.AttachedRoute != null)
                        route = " Prio: " + s.AttachedRoute.Priority;
                    text = "Signal " + s.Description + " [Nr: " + s.Number + "] " + s.MaxAllowedSpeedAtSignal + " km/h. " + route;
                }
                if (item is Track)
                {
                    Track t = item as Track;
                    text = "Track " + t.FriendlyName;
                }
                if (item is Switch)
                {
                    Switch t2 = item as Switch;
                    text = "Switch " + (item as Switch).Description + " prio NORM: " + t2.PriorityNormal + " prio REV: " + t2.PriorityReverse;
                }
                if (item is SwitchKey)
                    text = "SwitchKey " + (item as SwitchKey).Description;
                if (item is EndButton)
                    text = "Endbutton " + (item as EndButton).FriendlyName;
                if (item is CoopButton)
                    text = "Cooperative Button " + (item as CoopButton).ID;

                // hoverText is stored with the mouse location appended, so on the next move the
                // new text is compared against that longer string.
                if (text != hoverText)
                {
                    hoverText = text + " " + e.Location.ToString();
                    OnHoverTxt(new SimObjectHoverArgs(hoverText));
                }
            }
            else
            {
                // The pointer is not over any hit point. The first crossing sub-panel whose hit
                // region contains the pointer decides the cursor: hand over its button region,
                // zoom-in elsewhere in the panel, and the default cursor when no panel contains
                // the pointer.
                if (!PlacingDangerLabel && !RemovingDangerLabel && !PlacingDangerHook && !RemovingDangerHook)
                {
                    bool found = false;
                    bool foundButton = false;
                    foreach (var item in this.CrossingSubPanels)
                    {
                        Rectangle r = item.HitRegion;
                        if (r.Contains(e.Location))
                        {
                            found = true;
                            if (item.ButtonRegion.Contains(e.Location))
                                foundButton = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        panel.Cursor = Cursors.Default;
                    }
                    else
                    {
                        if (foundButton)
                            panel.Cursor = Cursors.Hand;
                        else
                            panel.Cursor = GenericCursorZoomIn;
                    }
                }
                // Once any hover text has been reported, each move outside a hit point reports
                // just the location. That string is itself non-empty, so the location keeps being
                // reported on later moves.
                if (hoverText != "")
                {
                    hoverText = e.Location.ToString();
                    OnHoverTxt(new SimObjectHoverArgs(hoverText));
                }
            }
        }

        public Cursor GenericCursorZoomIn
        {
            get
            {
                // The cursor is built from the embedded resource once, then cached and reused.
                if (genericCursorZoomIn == null)
                {
                    genericCursorZoomIn = CustomCursors.CreateCursor(global::RenviRen.Properties.Resources.cursor_zoom_in, 0, 0);
                }
                return genericCursorZoomIn;
            }
        }

        public Cursor GenericCursorZoomOut
        {
            get
            {
                // Built once on first use and cached, in the same way as the zoom-in cursor.
                if (genericCursorZoomOut == null)
                {
                    genericCursorZoomOut = CustomCursors.CreateCursor(global::RenviRen.Properties.Resources.cursor_zoom_out, 0, 0);
                }
                return genericCursorZoomOut;
            }
        }

        private void canvas_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Local canvas clicks are passed on with the multiplayer flag set to false.
            TriggerMouseDown(sender, e, false);
        }

        public void TriggerMouseUp(object sender, System.Windows.Forms.MouseEventArgs e, bool isMultiPlayerClick)
        {
            // Nothing happens while the timer is paused. CheckSendButton runs only for local
            // clicks, not for clicks that arrive from multiplayer.
            if (!timer.Paused)
            {
                if (!isMultiPlayerClick)
                {
                    CheckSendButton();
                }
            }
        }

        #endregion

        #region Animation

        internal void SetTilePanelPreset(ZoomPreset preset)
        {
            tilePanel.SetPreset(preset);

        }
        
        public void TogglePanelMagnetManager()
        {
            this.tilePanel.TogglePanelMagnets();
        }

        internal void AddTileWatch(Rectangle rectangle, Boolean freeForm)
        {
            jc.Invoke(rectangle, freeForm);
        }

        #endregion

        public bool HandleCommandKey(Keys key, bool shift, bool control, bool alt)
        {
            bool handled = false;
            
            // Keys are passed on only while the number entry form exists and has focus. In every
            // other case false is returned, so the caller can handle the key itself.
            if (numberEntryController != null && numberEntryForm != null && numberEntryForm.Focused)
            {
                if (numberEntryController.HandleCommandKey(key, shift, control, alt))
                {
                    handled = true;
                }
            }

            return handled;
        }
        
        #region Designer Methods
        public void DebugAnalyzeRoutes()
        {
            // This guard makes the setup run only once. A second call does nothing while
            // IsDebugAnalyzeRoutes stays true.
            if (!IsDebugAnalyzeRoutes)
            {
                IsDebugAnalyzeRoutes = true;
                // A Windows Forms timer raises Tick on the UI thread, here every 1200 ms. Each
                // tick moves the analysis on by at most one step.
                RouteAnalyzerTimer = new System.Windows.Forms.Timer();
                RouteAnalyzerTimer.Interval = 1200;
                RouteAnalyzerTimer.Tick += RouteAnalyzerTimer_Tick;
                RouteAnalyzerTimer.Start();
                RoutesToAnalyze = new List<Route>();
                FileStream stream;
                // The log file name uses a yyyyMMdd_HHmmss timestamp and a relative path, so it is
                // created in the current working directory.
                stream = new FileStream(DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_route_analysis.txt", FileMode.Create);
                RouteAnalyzerLog = new StreamWriter(stream);
                Route[] r = routeList.AsArray();
                foreach (var item in r)
                {
                    // A route is analysed only if its start signal has a button on the tile grid,
                    // and its end signal or end button does too. The end signal is checked first;
                    // if it exists but has no button, the end button is checked instead.
                    if (RouteAnalysis_SignalHasButton(item.StartSignal))
                    {
                        if (item.EndSignalForRoute != null && RouteAnalysis_SignalHasButton(item.EndSignalForRoute))
                        {
                            RoutesToAnalyze.Add(item);
                        }
                        else if (item.EndButtonForRoute != null && RouteAnalysis_SignalHasButton(item.EndButtonForRoute))
                        {
                            RoutesToAnalyze.Add(item);
                        }
                    }
                }
            }
        }

        #region Debugger Routines
        /// <summary>
        /// Works through RoutesToAnalyze one route at a time. Each route is set, left until its
        /// start signal shows proceed, then released and removed, so the next tick can take the
        /// following route.
        /// </summary>
        private void RouteAnalyzerTimer_Tick(object sender, EventArgs e)
        {
            if (RoutesToAnalyze.Count == 0)
                CompleteRouteAnalysis();
            if (CurrentAnalyzedRoute == null && RoutesToAnalyze.Count > 0)
            {
                // When the end signal is a cover signal, its aspect is forced to Normal before the
                // route is set.
                if (RoutesToAnalyze[0].EndSignalForRoute != null)
                {
                    if (RoutesToAnalyze[0].EndSignalForRoute.IsCoverSignal)
                        RoutesToAnalyze[0].EndSignalForRoute.SignalAspect = Signal.VisualAspect.Normal;
                }
                // The route is only called if its start signal is not already showing proceed. If
                // it is, the route stays at the head of the list and is tried again on the next
                // tick.
                if (!RoutesToAnalyze[0].StartSignal.IsProceed)
                {
                    CurrentAnalyzedRoute = RoutesToAnalyze[0];
                    RouteList.CallRouteGermanySpecificRoute(CurrentAnalyzedRoute, CurrentAnalyzedRoute.StartSignal, CurrentAnalyzedRoute.EndSignalForRoute, CurrentAnalyzedRoute.EndButtonForRoute, CurrentAnalyzedRoute.TypeOfRoute, false, true, false, false, false, false);
                }
            }
            if (CurrentAnalyzedRoute != null)
            {
                if (CurrentAnalyzedRoute.StartSignal.IsProceed)
                {
                    // Shunt routes are released and train routes are revoked. Whether the route
                    // ended at a signal or an end button decides which overload is used. Routes of
                    // any other type are removed without either call.
                    if (CurrentAnalyzedRoute.TypeOfRoute == Route.RouteType.Shunt )
                    {
                        if (CurrentAnalyzedRoute.EndSignalForRoute != null)
                        {
                            groupButtonController.AttemptReleaseShuntRoute(CurrentAnalyzedRoute.StartSignal, CurrentAnalyzedRoute.EndSignalForRoute);
                        }
                        else
                        {
                            groupButtonController.AttemptReleaseShuntRoute(CurrentAnalyzedRoute.StartSignal, CurrentAnalyzedRoute.EndButtonForRoute);
                        }

                    }
                    else if( CurrentAnalyzedRoute.TypeOfRoute == Route.RouteType.Train )
                    {
                        if (CurrentAnalyzedRoute.EndSignalForRoute != null)
                        {
                            groupButtonController.AttemptRevokeTrainRoute(CurrentAnalyzedRoute.StartSignal, CurrentAnalyzedRoute.EndSignalForRoute);
                        }
                        else
                        {
                            groupButtonController.AttemptRevokeTrainRoute(CurrentAnalyzedRoute.StartSignal, CurrentAnalyzedRoute.EndButtonForRoute);
                        }
                    }
                    // Clearing CurrentAnalyzedRoute lets the next tick pick the next route from
                    // the front of the list.
                    RoutesToAnalyze.Remove(CurrentAnalyzedRoute);
                    CurrentAnalyzedRoute = null;
                }
            }
        }

        private void CompleteRouteAnalysis()
        {
        }

        private bool RouteAnalysis_SignalHasButton(EndButton endButton)
        {
            bool retVal = false;
            // The match compares references: the cast to object makes == test identity, so the
            // button must point to this exact EndButton instance.
            foreach (var item in TileDisplayGrid.Buttons)
            {
                if (item.SimObject == (object)endButton)
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        private bool RouteAnalysis_SignalHasButton(Signal signal)
        {
            bool retVal = false;
            // A linear scan that stops at the first tile button whose SimObject is this same
            // signal instance.
            foreach (var item in TileDisplayGrid.Buttons)
            {
                if (item.SimObject == (object)signal)
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
        #endregion
        #endregion
    }


}
