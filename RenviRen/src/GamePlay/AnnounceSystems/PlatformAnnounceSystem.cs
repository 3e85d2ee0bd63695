/*
 * Runs a platform announcement panel: a 6 by 3 grid of cells, each bound from XML to a simulation
 * track whose platform indicator is driven toward a time and destination code. Panel command
 * strings select one cell or a group of three into currentTargets and press start, stop or reset.
 * A card read, started by setting ReadingButton and finished in timer_OnTick after READ_DURATION,
 * or a call to ReadKeyPad copies Time and Destination onto the target tracks. Each track reports
 * index changes back, which raises numberChanged and drops cells that reach their target. Unload
 * must run to detach from the timer and tracks.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;

using RenviRen.Infrastructure;
using RenviRen.Gameplay.PunchCards;
using RenviRen.Infrastructure.Platforms;
using Common.Helpers;
using Common.Parsing;
using System.Drawing.Drawing2D;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Serialization;
using RenviRen.Simulation;

#endregion


namespace RenviRen.GamePlay.AnnounceSystems
{
    public class PlatformAnnounceSystem
    {
        /// <summary>
        /// Milliseconds from pressing the read button until the card is read; ReadingButton adds it
        /// to the simulation clock.
        /// </summary>
        public const int READ_DURATION = 5000; 

        #region Members

        /// <summary>
        /// Marks grid cells already defined by a Group entry, indexed [group, subindex] after both
        /// are made zero-based; a second entry for the same cell is ignored.
        /// </summary>
        private bool[,] definitions = new bool[6, 3];
        private string[,] names = new string[6, 3];
        /// <summary>
        /// Track bound to each cell; an entry stays null when the cell is undefined or the
        /// simulation has no track matching its description.
        /// </summary>
        private Track[,] tracks = new Track[6, 3];
        /// <summary>
        /// Grid cells with a track chosen by the last selection; a cell drops out once its indicator
        /// reaches its target code.
        /// </summary>
        private List<Point> currentTargets = new List<Point>();

        private DateTime time;
        private int destination;
        private int trainType = -1;
        /// <summary>
        /// DateTime.MinValue means no card read is pending; any later value is the simulation time
        /// at which timer_OnTick reads the card.
        /// </summary>
        private DateTime timeReadComplete = DateTime.MinValue;
        private bool startButton;
        private bool stopButton;
        private bool resetButton;
        private bool readingButton;

        private PunchCard currentCard;
        private string id;
        private string name;
        private string friendly;
        public Sim simulation;

        private Rectangle panelBounds;

        #endregion
        #region Accessors

        public bool[,] Definitions
        {
            get { return definitions; }
        }
        public string[,] Names
        {
            get { return names; }
            set { names = value; }
        }
        public Track[,] Tracks
        {
            get { return tracks; }
        }

        public DateTime Time
        {
            get { return time; }
            set
            {
                time = value;
                // Raised on every assignment, even when the value does not change.
                if (timeChanged != null) timeChanged();
            }
        }
        public int Destination
        {
            get { return destination; }
            set
            {
                destination = value;
                if ( destinationChanged != null) destinationChanged();
            }
        }
        public int TrainType
        {
            get { return trainType; }
            set { }
        }
        public bool StartButton
        {
            get { return startButton; }
            set
            {
                // The button setters raise their event only on a real change, so assigning the
                // current value does nothing.
                if (startButton != value)
                {
                    startButton = value;
                    if (startButtonChanged != null) startButtonChanged();
                }
            }
        }
        public bool StopButton
        {
            get { return stopButton; }
            set
            {
                if (stopButton != value)
                {
                    stopButton = value;
                    if (stopButtonChanged != null) stopButtonChanged();
                }
            }
        }
        public bool ResetButton
        {
            get { return resetButton; }
            set
            {
                if (resetButton != value)
                {
                    resetButton = value;
                    if (resetButtonChanged != null) resetButtonChanged();
                }
            }
        }
        public DateTime TimeReadComplete
        {
            get { return timeReadComplete; }
            set { timeReadComplete = value; }
        }
        public bool ReadingButton
        {
            get { return readingButton; }
            set
            {
                if (readingButton != value)
                {
                    readingButton = value;
                    if (readButtonChanged != null) readButtonChanged();
                    // Only pressing schedules a read; clearing the button leaves TimeReadComplete
                    // alone, which is why timer_OnTick clears the deadline itself.
                    if (readingButton)
                    {
                        TimeReadComplete = simulation.timer.Now.AddMilliseconds(READ_DURATION);
                    }
                }
            }
        }

        public bool CardInserted
        {
            get { return CurrentCard != null; }
        }
        public PunchCard CurrentCard
        {
            get { return currentCard; }
            set
            {
                // Compared by reference, so assigning the same card again raises nothing, swapping
                // one card for another raises only cardInserted, and assigning null raises
                // cardRemoved.
                if (!ReferenceEquals(currentCard, value))
                {
                    currentCard = value;
                    if (CardInserted)
                    {
                        if (cardInserted != null) cardInserted();
                    }
                    else
                    {
                        if (cardRemoved != null) cardRemoved();
                    }
                }
            }
        }

        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Friendly
        {
            get { return friendly; }
            set { friendly = value; }
        }

        public event CardInserted cardInserted;
        public event CardRemoved cardRemoved;
        public event StartButtonChanged startButtonChanged;
        public event StopButtonChanged stopButtonChanged;
        public event ResetButtonChanged resetButtonChanged;
        public event ReadButtonChanged readButtonChanged;
        public event DestinationChanged destinationChanged;
        public event TrainTypeChanged trainTypeChanged;
        public event TimeChanged timeChanged;
        public event NumberChanged numberChanged;
        public event ButtonIlluminationChanged buttonIllumination;
        public event ScrollNumberTick scrollNumberTick;

        public Rectangle PanelBounds
        {
            get { return panelBounds; }
        }

        #endregion
        #region Constructors

        public PlatformAnnounceSystem(XmlElement systemData, Sim simulation)
        {
            this.simulation = simulation;

            // The id, name and panel attributes are required; a missing one makes the indexer
            // return null and the .Value access throws.
            ID = systemData.Attributes["id"].Value;
            Name = systemData.Attributes["name"].Value;

            if (systemData.HasAttribute("friendly")) 
            {
                Friendly = systemData.Attributes["friendly"].Value;
            }
            else
            {
                Friendly = Name;
            }

            #region Panel Location

            // Fills panelBounds in place through the ref argument.
            StringHelper.ParseRectString(systemData.Attributes["panel"].Value, ref panelBounds);

            #endregion

            #region Parse Groups

            XmlNodeList groups = systemData.GetElementsByTagName("Group");
            foreach (XmlNode group in groups)
            {
                ParseGroup(group);
            }
            #endregion

            // The timer holds this object through the handler until Unload removes it.
            simulation.timer.OnTick += new SimTimerTick(timer_OnTick);

        }
        /// <summary>
        /// Unload the system, unhooking any events.
        /// </summary>
        public void Unload()
        {
            // Only defined cells with a resolved track were subscribed in ParseGroup, so only
            // those are detached here.
            for (int x = 0; x < 6; x++)
            {
                for (int y = 0; y < 3; y++)
                {
                    if (Definitions[x, y] && Tracks[x, y] != null)
                    {
                        Tracks[x, y].onPlatformCurrentIndexChange -= PlatformAnnounceSystem_onPlatformCurrentIndexChange;
                    }
                }
            }

            try
            {
                // The bitmap exists only if AttachCTAText rendered one.
                if (renderedScroll != null)
                {
                    renderedScroll.Dispose();
                }
            }
            catch { }

            simulation.timer.OnTick -= new SimTimerTick(timer_OnTick);
        }
        #endregion
        #region Private Methods

        private void timer_OnTick(object sender, EventArgs e)
        {
            // The MinValue check keeps an idle system from reading; with a read due at 12:00:05,
            // the first tick at or after that time fires it once.
            if (TimeReadComplete <= simulation.timer.Now && TimeReadComplete > DateTime.MinValue)
            {
                // The deadline is cleared before the read so that a later tick cannot read the
                // same card twice.
                TimeReadComplete = DateTime.MinValue;
                ReadCard();
                ReadingButton = false;
            }
        }
        private void ReadCard()
        {
            // With no card inserted the read ends quietly and no track is changed.
            if (CurrentCard != null)
            {
                // These setters raise timeChanged and destinationChanged before the values go out
                // to the tracks.
                Time = CurrentCard.Time;
                Destination = CurrentCard.Destination;
                TrainType = CurrentCard.TrainType;
                BeginCount();
            }
        }
        /// <summary>
        /// Sends whatever Time and Destination currently hold, without reading a card.
        /// </summary>
        public void ReadKeyPad()
        {
            BeginCount();
        }
        /// <summary>
        /// Hands the pending time and destination to every selected track; each track then moves
        /// its CurrentPlatformCode toward the target and reports each step back.
        /// </summary>
        private void BeginCount()
        {
            if (currentTargets.Count > 0)
            {
                foreach (Point p in currentTargets.ToArray())
                {
                    Tracks[p.X, p.Y].PlatformTime = Time;
                    Tracks[p.X, p.Y].TargetPlatformCode = Destination;
                    Tracks[p.X, p.Y].CanOverridePID = true;
                }
            }
        }
        /// <summary>
        /// Halts each target one step past its present position in the direction it was moving;
        /// with current 10 and target 40 the target becomes 11, and with current 10 and target 3 it
        /// becomes 9, while an equal pair is left alone.
        /// </summary>
        private void Stop()
        {
            foreach (Point p in currentTargets.ToArray())
            {
                if (Tracks[p.X, p.Y].TargetPlatformCode < Tracks[p.X, p.Y].CurrentPlatformCode)
                {
                    Tracks[p.X, p.Y].TargetPlatformCode = Tracks[p.X, p.Y].CurrentPlatformCode - 1;
                }
                else if (Tracks[p.X, p.Y].TargetPlatformCode > Tracks[p.X, p.Y].CurrentPlatformCode)
                {
                    Tracks[p.X, p.Y].TargetPlatformCode = Tracks[p.X, p.Y].CurrentPlatformCode + 1;
                }

                if (Tracks[p.X, p.Y].TargetTrainType < Tracks[p.X, p.Y].CurrentPlatformTrainType)
                {
                    Tracks[p.X, p.Y].TargetTrainType = Tracks[p.X, p.Y].CurrentPlatformTrainType - 1;
                }
                else if (Tracks[p.X, p.Y].TargetTrainType > Tracks[p.X, p.Y].CurrentPlatformTrainType)
                {
                    Tracks[p.X, p.Y].TargetTrainType = Tracks[p.X, p.Y].CurrentPlatformTrainType + 1;
                }
            }
            // The completion check runs in a separate pass after every target is set, and without
            // sound, so cells already at their new target drop out of currentTargets.
            foreach (Point p in currentTargets.ToArray())
            {
                CheckTrackForCompletion(Tracks[p.X, p.Y], false, false);
            }
            RecheckButtonIllumination();
        }
        /// <summary>
        /// Sends each target back to platform code 50 and train type 0 and clears its time, then
        /// drops the cells that are already there.
        /// </summary>
        private void Reset()
        {
            foreach (Point p in currentTargets.ToArray())
            {
                Tracks[p.X, p.Y].TargetPlatformCode = 50;
                Tracks[p.X, p.Y].TargetTrainType = 0;
                Tracks[p.X, p.Y].PlatformTime = DateTime.MinValue;
            }
            foreach (Point p in currentTargets.ToArray())
            {
                CheckTrackForCompletion(Tracks[p.X, p.Y], false, false);
            }
            RecheckButtonIllumination();
        }

        private List<Track> linearTracks;
        /// <summary>
        /// Created on first use; holds each resolved track in parse order, so a track bound to
        /// several cells appears once per cell.
        /// </summary>
        private List<Track> LinearTracks
        {
            get
            {
                if (linearTracks == null)
                {
                    linearTracks = new List<Track>();
                }
                return linearTracks;
            }
        }
        public string GetName(Track track)
        {
            // Returns an empty string when no cell holds the track, and null when the matching
            // cell had no name attribute.
            string retval = "";
            for (int x = 0; x < 6; x++)
            {
                for (int y = 0; y < 3; y++)
                {
                    if(ReferenceEquals(Tracks[x, y], track))
                    {
                        retval= Names[x, y];
                        break;
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// Returns the digits of the cell's name, or an empty string when no cell holds the track.
        /// </summary>
        public string GetNumber(Track track)
        {
            string retval = "";
            for (int x = 0; x < 6; x++)
            {
                for (int y = 0; y < 3; y++)
                {
                    if (ReferenceEquals(Tracks[x, y], track))
                    {
                        retval = StringHelper.StripNonNumeric(Names[x, y]);
                        break;
                    }
                }
            }
            return retval;
        }

        #region Parsing

        private void ParseGroup(XmlNode group)
        {
            // Group index and subindex are one-based in the XML and bounded by the 6 by 3 grid;
            // index 7 or subindex 4 throws IndexOutOfRangeException.
            int index = Convert.ToInt32(group.Attributes["index"].Value) - 1;

            foreach (XmlNode node in group.ChildNodes)
            {
                int subIndex = Convert.ToInt32(node.Attributes["subindex"].Value) - 1;

                if (!Definitions[index, subIndex])
                {
                    Definitions[index, subIndex] = true;

                    // TrackByDescription may return null, which the check below handles.
                    Tracks[index, subIndex] = simulation.TrackByDescription(node.Attributes["track"].Value);
                    XmlElement xml = node as XmlElement;
                    if (xml.HasAttribute("name"))
                    {
                        Names[index, subIndex] = node.Attributes["name"].Value;
                    }

                    // A track the lookup did not find is neither subscribed nor listed, so
                    // LinearTracks holds no null entries.
                    if (Tracks[index, subIndex] != null)
                    {
                        Tracks[index, subIndex].onPlatformCurrentIndexChange += new OnPlatformCurrentIndexChange(PlatformAnnounceSystem_onPlatformCurrentIndexChange);
                        LinearTracks.Add(Tracks[index, subIndex]);
                    }
                }
            }
        }

        /// <summary>
        /// Called by a bound track whenever its platform index changes; this path may play the
        /// scroll tick sound.
        /// </summary>
        void PlatformAnnounceSystem_onPlatformCurrentIndexChange(Track track)
        {
            CheckTrackForCompletion(track, true, false);
            RecheckButtonIllumination();
        }
        /// <summary>
        /// Reports a track's progress for each selected cell that holds it and removes a cell once
        /// CurrentPlatformCode equals TargetPlatformCode; a track that is not a current target
        /// raises nothing.
        /// </summary>
        private void CheckTrackForCompletion(Track track, bool allowSound, bool checkIllumination)
        {
            if (currentTargets.Count > 0)
            {
                int index = 0;
                // Walks a copy of the list so that RemoveAt does not break the enumeration.
                foreach (Point p in currentTargets.ToArray())
                {
                    if (ReferenceEquals(Tracks[p.X, p.Y], track))
                    {
                        if (numberChanged != null) numberChanged(p.X, p.Y);
                        if (allowSound && scrollNumberTick != null) scrollNumberTick();
                        if (track.CurrentPlatformCode == track.TargetPlatformCode)
                        {
                            currentTargets.RemoveAt(index);
                        }
                    }
                    index++;
                }
            }
            if (checkIllumination)
            {
                RecheckButtonIllumination();
            }
        }

        #endregion
        #region Commanding

        private int selectedIndex = -1;
        private int selectedSubIndex = -1;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; }
        }
        public int SelectedSubIndex
        {
            get { return selectedSubIndex; }
            set { selectedSubIndex = value; }
        }

        /// <summary>
        /// The checks are independent and not exclusive; a two-character command such as "23"
        /// selects row 2, column 3 as Point(1, 2).
        /// </summary>
        public void Command(string command)
        {
            if (command == "CONTROL_START")
            {
                StartButton = !StartButton;
            }
            if (command == "CONTROL_STOP")
            {
                // Stop and Reset toggle their button light and always apply their action to the
                // current targets, whatever the new button state is.
                StopButton = !StopButton;
                Stop();
            }
            if (command == "CONTROL_RESET")
            {
                ResetButton = !ResetButton;
                Reset();
            }
            if (command.Length == 2)
            {
                SelectTarget(command);
            }
            // The group form skips the first six characters, so the next six digits name three
            // cells.
            if (command.StartsWith("GROUP"))
            {
                SelectTarget(command.Substring(6));
            }
        }
        /// <summary>
        /// Replaces the selection; a two-digit target gives one cell, while a longer one gives
        /// three cells from digit pairs, so "122232" selects (0,1), (1,1) and (2,1).
        /// </summary>
        private void SelectTarget(string target)
        {
            currentTargets.Clear();
            if (target.Length == 2)
            {
                currentTargets.Add(new Point(Convert.ToInt32(target.Substring(0, 1)) - 1, Convert.ToInt32(target.Substring(1, 1)) - 1));
            }
            else
            {
                currentTargets.Add(new Point(Convert.ToInt32(target.Substring(0, 1)) - 1, Convert.ToInt32(target.Substring(1, 1)) - 1));
                currentTargets.Add(new Point(Convert.ToInt32(target.Substring(2, 1)) - 1, Convert.ToInt32(target.Substring(3, 1)) - 1));
                currentTargets.Add(new Point(Convert.ToInt32(target.Substring(4, 1)) - 1, Convert.ToInt32(target.Substring(5, 1)) - 1));
            }
            // A cell whose track the simulation does not have shows nothing, so it is no target.
            currentTargets.RemoveAll(p => Tracks[p.X, p.Y] == null);
            RecheckButtonIllumination();
        }
        private void RecheckButtonIllumination()
        {
            if (buttonIllumination != null) buttonIllumination();
        }

        /// <summary>
        /// Answers whether a named panel button is lit; the names use the same format that Command
        /// accepts.
        /// </summary>
        public bool ButtonIlluminated(string name)
        {
            bool retval = false;

            if (name == "CONTROL_START")
            {
                retval = StartButton;
            }
            if (name == "CONTROL_STOP")
            {
                // Reading the stop or reset light also switches it off once no targets remain,
                // which raises the button's change event.
                if (currentTargets.Count == 0)
                {
                    StopButton = false;
                }
                retval = StopButton;
            }
            if (name == "CONTROL_RESET")
            {
                if (currentTargets.Count == 0)
                {
                    ResetButton = false;
                }
                retval = ResetButton;
            }
            if (name.Length == 2)
            {
                int index = Convert.ToInt32(name.Substring(0, 1)) - 1;
                int subIndex = Convert.ToInt32(name.Substring(1, 1)) - 1;
                // A cell button stays lit while selected or while its track is still moving toward
                // its target.
                retval = IsTarget(index, subIndex) || IsCounting(index, subIndex);
            }
            if (name.StartsWith("GROUP"))
            {
                int index = Convert.ToInt32(name.Substring(6, 1)) - 1;
                int subIndex = Convert.ToInt32(name.Substring(7, 1)) - 1;

                int index2 = Convert.ToInt32(name.Substring(8, 1)) - 1;
                int subIndex2 = Convert.ToInt32(name.Substring(9, 1)) - 1;

                int index3 = Convert.ToInt32(name.Substring(10, 1)) - 1;
                int subIndex3 = Convert.ToInt32(name.Substring(11, 1)) - 1;

                // A group button is lit only when all three of its cells would be lit on their
                // own.
                retval = (IsTarget(index,subIndex) || IsCounting(index,subIndex))
                    && (IsTarget(index2,subIndex2) || IsCounting(index2,subIndex2)) 
                    && (IsTarget(index3,subIndex3) || IsCounting(index3,subIndex3));
            }

            return retval;
        }
        private bool IsTarget(int index, int subIndex)
        {
            return currentTargets.Contains(new Point(index, subIndex));
        }
        private bool IsCounting(int index, int subIndex)
        {
            // Null-safe, so a cell with no track never counts as moving.
            return Tracks[index, subIndex] != null && Tracks[index, subIndex].CurrentPlatformCode != Tracks[index, subIndex].TargetPlatformCode;
        }
        #endregion

        #endregion
        #region Simulation Hooks
        internal IEnumerable<Track> GetTracks()
        {
            return LinearTracks;
        }
        /// <summary>
        /// Collapses tracks to distinct platforms in order of first appearance; tracks without a
        /// platform are left out.
        /// </summary>
        public IEnumerable<Platform> GetPlatforms()
        {
            List<Platform> retval = new List<Platform>();
            foreach(Track t in LinearTracks)
            {
                if (t.HasPlatform && !retval.Contains(t.Platform))
                {
                    retval.Add(t.Platform);
                }
            }
            return retval;
        }
        #endregion

        #region Scroll Drawing

        public SimpleRichText Text
        {
            get;
            private set;
        }
        internal void AttachCTAText(SimpleRichText textParser)
        {
            Text = textParser;
            // The setting is unboxed straight to bool, so it must be present and boolean; with it
            // off, Text is stored but RenderedScroll stays null.
            if ((bool)simulation.Settings["CTAWINDOWENABLED"])
            {
                renderedScroll = Text.Render();
            }
        }

        private Bitmap renderedScroll;
        public Bitmap RenderedScroll
        {
            get { return renderedScroll; }
        }
        #endregion

        #region Scenario Save and Load

        public void Save(SimLoadSave saveObj)
        {
            SimLoadSave.PlatformAnnounceSystemData data = new SimLoadSave.PlatformAnnounceSystemData();
            data.id = id;
            // The target list is copied, so later selections do not change the saved data.
            data.currentTargets = new List<Point>(currentTargets);
            data.destination = destination;
            data.readingButton = data.resetButton;
            data.selectedIndex = selectedIndex;
            data.selectedSubIndex = selectedSubIndex;
            data.startButton = startButton;
            data.stopButton = stopButton;
            data.time = time;

            saveObj.pasData.Add(data);
        }
        /// <summary>
        /// Assigns the fields directly, bypassing the setters, so loading raises no change events
        /// and does not schedule a card read.
        /// </summary>
        internal void Load(SimLoadSave.PlatformAnnounceSystemData data)
        {
            currentTargets = new List<Point>(data.currentTargets);
            destination = data.destination;
            readingButton = data.resetButton;
            selectedIndex = data.selectedIndex;
            selectedSubIndex = data.selectedSubIndex;
            startButton = data.startButton;
            stopButton = data.stopButton;
            time = data.time;
            timeReadComplete = data.timeReadComplete;
        }
        #endregion
    }
}
