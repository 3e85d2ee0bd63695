/*
 * Builds the simulation's layout from embedded panel resources and then joins the parts by name.
 * Tracks and automatic block sections come from comma-separated rows. Staff names, visibility
 * groups and greasing tours come from XML strings. Sounds are copied from system resources into
 * temporary files and registered with the sound manager. The Link methods then turn the names
 * stored during parsing into object references: switches to tracks, tracks to sections, coupled
 * switches to each other, and send buttons and switch keys to their targets. LinkTracksToSections
 * needs both lists filled, and CreateSections copies commSystem when it runs, so LoadCommPanel
 * must come first for sections to get a comm system. Scenario and saved-game data, when present,
 * override lock states, descriptors, switch positions and key states along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Common.Debug;
using Common.Helpers;
using Common.Parsing;
using Common.Wrappers;

using RenviRen.GamePlay;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Catenary;
using RenviRen.Serialization;
using RenviRen.Simulation.Scenarios;
using RenviRen.UI.Buttons;
using RenviRen.UI.Enhancements;
using RenviRen.UI.HengeloComm;
using RenviRen.UI.HengeloComm_Gray;

using Timer = System.Windows.Forms.Timer;

namespace RenviRen.Simulation {
    public partial class Sim {

        /// <summary>
        /// Parses one Track from each row of the "tracks" resource, with fields read by position.
        /// It registers each track in both the tracks list and the description-keyed trackHashed
        /// table, and wires its occupancy events to this simulation. Any exception inside a row is
        /// swallowed by the catch at the end, so that row is dropped and parsing goes on with the
        /// next. This includes the explicit throws for unknown flag values and conversion errors.
        /// </summary>
        private void CreateTracks()
        {
			// Keyed by Track.Description. A second track with the same description makes
			// Hashtable.Add throw further down, and the rest of that row is then abandoned by the
			// catch.
			trackHashed = new Hashtable();
            // These are static fields, so every track shares the same timer, sound tree and
            // resource manager, and calling CreateTracks again replaces them for all existing
            // tracks as well.
            Track.simTimer = this.timer;
            Track.soundTree = soundTree;
            Track.rm = rmPanel;
            if (debug && this.console != null)
            {
                console.Write("Creating Tracks...", Severity.ALERT);
            }
            // Neighbour names in columns 5 and 6 that start with these prefixes are stored as
            // block or stack references, and are resolved to sections later by
            // LinkTracksToSections.
            string blockPrefix = "BLOCK_";
            string stackPrefix = "STACK_";
            tracks = new List<Track>();
            string[] parsed;
            string tracksString = (string)rmPanel.GetObject("tracks");
            List<List<string>> rawtracks = Parser.ParseCommaSeparatedResource(tracksString);
            // Fields may be wrapped in double quotes, so text fields are trimmed with this array
            // before use.
            char[] t = { '"' };
            char[] delimiters = { '_' };
            foreach (List<string> parts in rawtracks)
            {
                try
                {
                    {
                        // Column 8 holds the underscore-separated list of linked switch names; for
                        // example, a value of "W1_W2" gives { "W1", "W2" }. RemoveEmptyEntries
                        // drops the blanks that doubled or trailing underscores would create.
                        parsed = parts[8].Trim(t).Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                        // Both stay null here. The block and stack checks further down therefore
                        // depend only on the prefix of columns 5 and 6.
                        Signal left = null, right = null;
                        int type = Convert.ToInt32(parts[2]);
                        bool callInSpawn = false;
                        bool isOrange = false;
                        // Raw type 11 is stored as type 10, with the spawn bell and the orange
                        // occupancy light switched on. Raw type 2 is stored as type 0 with only
                        // the orange light. Every other value is cast to Track.Type unchanged.
                        if (type == 11)
                        {
                            type = 10;
                            callInSpawn = true;
                            isOrange = true;
                        }
                        if (type == 2)
                        {
                            type = 0;
                            isOrange = true;
                        }

                        Track t2 = null;
                        t2 = new RenviRen.Infrastructure.Track(
                            new Point(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1])),
                                        (RenviRen.Infrastructure.Track.Type)type,
                                        Convert.ToInt32(parts[3]),
                                        Convert.ToInt32(parts[4]),
                                        left,
                                        right,
                                        parts[7].Trim(t),
                                        parsed,
                                        null,
                                        (Direction)Convert.ToInt32(parts[10]),
                                        parts[13].Trim(t),
                                        parts[14].Trim(t));
                        // Only the exact strings "0" and "1" are recognised, with no trimming. Any
                        // other value leaves IsDarkTerritory at whatever the Track constructor
                        // set.
                        string darkTerritoryFlagStr = parts[18];
                        if (darkTerritoryFlagStr == "0") { t2.IsDarkTerritory = false; }
                        else if (darkTerritoryFlagStr == "1") { t2.IsDarkTerritory = true; }

                        #region Logical Group
                        // The group is created the first time its name is seen. Both branches then
                        // add the track and point the track back at the shared LogicalGroup, so
                        // all tracks with the same name end up in one group object.
                        string logicalGroup = parts[17].Trim(t);
                        if (logicalGroups.ContainsKey(logicalGroup))
                        {
                            this.AddToLogicalGroup(logicalGroup, t2);
                            t2.LogicalGroup = logicalGroups[logicalGroup];
                        }
                        else
                        {
                            logicalGroups.Add(logicalGroup, new LogicalGroup(logicalGroup));
                            this.AddToLogicalGroup(logicalGroup, t2);
                            t2.LogicalGroup = logicalGroups[logicalGroup];
                        }
                        #endregion

                        t2.OrangeOccLight = isOrange;
                        t2.HasSpawnPointBell = callInSpawn;
                        t2.NearestSignal = parts[11].Trim(t);
                        t2.FriendlyName = parts[12].Trim(t);

                        // The column at MAXFAILUREOFFSET is a three-way flag. 1 marks the track as
                        // wrong line, -1 marks it as a wrong-line neighbour, and any other integer
                        // clears both. A non-integer value throws and drops the row.
                        int iswrongline = Convert.ToInt32(parts[MAXFAILUREOFFSET].Trim(t));
                        if (iswrongline == 1)
                        {
                            t2.IsWrongLine = true;
                            t2.IsWrongLineNeighbour = false;
                        }
                        else if (iswrongline == -1)
                        {
                            t2.IsWrongLine = false;
                            t2.IsWrongLineNeighbour = true;
                        }
                        else
                        {
                            t2.IsWrongLine = false;
                            t2.IsWrongLineNeighbour = false;
                        }
                        t2.TimeTableAbbr = parts[19].Trim(t);
                        // Unlike the dark-territory flag, column 20 must be "0" or "1". Anything
                        // else throws, and the outer catch then discards this track.
                        if (parts[20] == "0")
                        {
                            t2.IsVCVLTrack = false;
                        }
                        else if (parts[20] == "1")
                        {
                            t2.IsVCVLTrack = true;
                        }
                        else
                        {
                            throw new Exception("Track parsing: VCVL Flag unknown value:" + parts[20].ToString());
                        }

                        // Column 21 is optional, so older rows with 21 fields still parse. A value
                        // of "2" sets SpawnRequestRequired and leaves NeighbourMustAcceptTrains
                        // untouched. An unrecognised value throws and the row is dropped.
                        if (parts.Count > 21)
                        {
                            if (parts[21] == "0")
                            {
                                t2.NeighbourMustAcceptTrains = false;
                            }
                            else if (parts[21] == "1")
                            {
                                t2.NeighbourMustAcceptTrains = true;
                            }
                            else if (parts[21] == "2")
                            {
                                t2.SpawnRequestRequired = true;
                            }
                            else
                            {
                                throw new Exception("Track parsing: NeighbourMustAcceptTrains unknown value:" + parts[21].ToString());
                            }

                        }

                        // The track is added to the list before the hash table. If the hash insert
                        // throws on a duplicate description, the track stays in tracks but gets no
                        // event handlers or later settings.
                        tracks.Add(t2);
						trackHashed.Add(t2.Description, t2);
                        // Both handlers are attached per track here. CreateSections attaches them
                        // again to the tracks each section reports.
                        t2.OnDeoccupy += new OnTrackOccupy(track_OnDeoccupy);
                        t2.OnOccupy += new OnTrackOccupy(track_OnOccupy);
                        t2.simulation = this;
                        t2.FoulPartnerString = parts[16].Trim(t);
                        // Column 6 is the right neighbour and column 5 the left one. A name can
                        // match at most one of the two prefixes, so each side gets a block name, a
                        // stack name, or neither.
                        if (right == null && parts[6].Trim(t).StartsWith(blockPrefix)) t2.blockRight = parts[6].Trim(t);
                        if (left == null && parts[5].Trim(t).StartsWith(blockPrefix)) t2.blockLeft = parts[5].Trim(t);
                        if (right == null && parts[6].Trim(t).StartsWith(stackPrefix)) t2.stackRight = parts[6].Trim(t);
                        if (left == null && parts[5].Trim(t).StartsWith(stackPrefix)) t2.stackLeft = parts[5].Trim(t);

                        // check scenario for locked tracks and descriptors:
                        if (this.Scenario != null)
                        {
                            // Scenario settings are applied first. A saved game can then add a
                            // manual lock but never removes one set by the scenario.
                            if (this.Scenario.LockedTracks.Contains(t2.Description))
                            {
                                t2.ManualLock = true;
                            }
                            if (this.Scenario.Descriptors.ContainsKey(t2.Description))
                            {
                                t2.UI_Train_ID = this.Scenario.Descriptors[t2.Description];
                            }
                        }
                        if (this.TempLoadData != null)
                        {
                            if (this.TempLoadData.trackData != null)
                            {
                                // This matches saved track data by description. The lock is copied
                                // only when the matching entry has ManualLock set.
                                SimLoadSave.TrackData td = this.TempLoadData.trackData.Find((tdi) => { return tdi.Description == t2.Description; });
                                if (td.ManualLock)
                                    t2.ManualLock = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds one Section from each row of the "sections" resource. It resolves the end tracks
        /// from columns 5 and 7 by description, subscribes this simulation to all section events,
        /// and hands each section the current comm system. Master sections also get a clickable hit
        /// rectangle, and when section blooms are enabled each section gets four glow rectangles.
        /// The left and right lights are drawn as each section is created. Unlike CreateTracks, an
        /// exception in any row stops the whole method.
        /// </summary>
        private void CreateSections()
        {
            // done, ssize and trSize act as once-only caches. The button size and the two light
            // sizes are read from bitmaps only for the first section that needs them and are
            // reused for every later one.
            bool done = false;
            Size size = Size.Empty;
            if (debug && this.console != null)
            {
                console.Write("Creating Automatic Block Sections...", Severity.ALERT);
            }
            sections = new List<Section>();
            string sectionsString = (string)rmPanel.GetObject("sections");
            List<List<string>> rawsections = Parser.ParseCommaSeparatedResource(sectionsString);
            char[] t = { '"' };

            Size ssize = Size.Empty;
            Size trSize = Size.Empty;

            foreach (List<string> parts in rawsections)
            {
                Section.Type type = Section.Type.Passive;
                int typeInt = Convert.ToInt32(parts[0]);
                // Column 21 holds the call-in mode. A row with fewer than 22 fields throws here
                // before anything else in the row is built.
                Section.CallForTrains callForTrains = (Section.CallForTrains)Convert.ToInt32(parts[21]);
                bool fullBlockCheck = false;
                bool oneSection = false;

                // Raw types 4, 6 and 7 all become type 3. Type 6 adds FullBlockCheck, and type 7
                // adds both FullBlockCheck and OneSectionForDescriptor. For example, raw 7 gives
                // type 3 with both flags true, while raw 5 is cast to Section.Type as it stands.
                if (typeInt == 4)
                {
                    typeInt = 3;
                    type = (Section.Type)typeInt;
                }
                else if (typeInt == 6)
                {
                    typeInt = 3;
                    type = (Section.Type)typeInt;
                    fullBlockCheck = true;
                }
                else if (typeInt == 7)
                {
                    typeInt = 3;
                    type = (Section.Type)typeInt;
                    fullBlockCheck = true;
                    oneSection = true;
                }
                else
                {
                    type = (Section.Type)typeInt;
                }
                int symInt = Convert.ToInt32(parts[4]);
                // Symmetry value 4 is folded into 0 before the cast. All other values are cast
                // unchanged.
                if (symInt == 4)
                {
                    symInt = 0;
                }
                // The column at MAXFAILUREOFFSET supplies the Y coordinate of the fifth point
                // argument, paired with column 14 as its X.
                Section s = new Section(type,
                                        Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2]), Convert.ToInt32(parts[3]),
                                        (Section.Symmetry)symInt,
                                        TrackByDescription(parts[5].Trim(t)), parts[6].Trim(t),
                                        TrackByDescription(parts[7].Trim(t)), parts[8].Trim(t),
                                        parts[9].Trim(t),
                                        new Point(Convert.ToInt32(parts[10]), Convert.ToInt32(parts[11])), new Point(Convert.ToInt32(parts[12]), Convert.ToInt32(parts[13])),
                                        new Point(Convert.ToInt32(parts[14]), Convert.ToInt32(parts[MAXFAILUREOFFSET])), new Point(Convert.ToInt32(parts[16]), Convert.ToInt32(parts[17])),
                                        new Point(Convert.ToInt32(parts[18]), Convert.ToInt32(parts[19])),
                                        (Direction)Convert.ToInt32(parts[20]),
                                        new OnMasterButtonChange(section_onMasterButtonChange), this);
                // Every track the section reports takes its logical group from the section's left
                // end track. If that has none it uses the right end track's group, and if neither
                // has one it is cleared to null. This overrides whatever CreateTracks assigned.
                foreach (Track t2 in s.Tracks)
                {
                    t2.OnOccupy += new OnTrackOccupy(track_OnOccupy);
                    t2.OnDeoccupy += new OnTrackOccupy(track_OnDeoccupy);
                    // set logical groups of blocks
                    t2.LogicalGroup =
                        s.Left.LogicalGroup != null ? s.Left.LogicalGroup :
                        s.Right.LogicalGroup != null ? s.Right.LogicalGroup :
                        null;
                }
                s.FullBlockCheck = fullBlockCheck;
                s.OneSectionForDescriptor = oneSection;
                s.CallInForTrains = callForTrains;
                s.onSectionDirectionLeftChange += new OnSectionDirectionLeftChange(section_onSectionDirectionLeftChange);
                s.onSectionDirectionRightChange += new OnSectionDirectionRightChange(section_onSectionDirectionRightChange);
                s.onSectionOccupy += new OnSectionOccupy(section_onSectionOccupy);
                s.onSectionDeoccupy += new OnSectionDeoccupy(section_onSectionDeoccupy);
                s.onMasterSound += new OnMasterSound(section_onMasterSound);
                s.onSectionEndTracksOccChange += new OnSectionEndTracksOccChange(section_onSectionEndTracksOccChange);
                // The comm system reference is copied at this moment. If LoadCommPanel has not run
                // yet, the section keeps whatever commSystem held at that point.
                s.commsystem = this.commSystem;
                sections.Add(s);
                if (s.SectionType == Section.Type.Master)
                {
                    if (!done)
                    {
                        // The hit size comes from the left, unlocked section-light bitmap. All
                        // master buttons share it, so the rectangle is the same size whatever
                        // their own image is.
                        using (Bitmap bmp = (Bitmap)rmSystem.GetObject(sectionLightTree.GetString(new object[] { "SectionLight", "Left", "Unlocked" })))
                        {
                            size = bmp.Size;
                        }
                        done = true;
                    }
                    // The rectangle starts at the button location and extends by the cached size,
                    // and it maps back to the section. A master section whose button location
                    // repeats an earlier key makes Add throw, if hitpoints is a standard
                    // dictionary.
                    hitpoints.Add(new Rectangle(s.ButtonLocation,size), s);
                }
                if (ssize == Size.Empty)
                {
                    ssize = GetBitmapSize(sectionLightTree, "SectionLight", "Red");
                }
                if (trSize == Size.Empty)
                {
                    trSize = GetBitmapSize(trackTree, "Track", "Occupied");
                }
                // Light blooms use the red section-light size and occupancy blooms use the
                // occupied-track size. Both are centred on the drawing location with
                // ComputeCenter.
                if (Blooms[BloomDrawFlags.Section])
                    Blooms.AddBlooms(s, new BloomRect[] {
                    new BloomRect(BloomRect.RectType.SectionLeft, ComputeCenter(s.LeftLightLocation, ssize)),
                    new BloomRect(BloomRect.RectType.SectionRight, ComputeCenter(s.RightLightLocation, ssize)),
                    new BloomRect(BloomRect.RectType.SectionOcc, ComputeCenter(s.TrackLightLocation, trSize)),
                    new BloomRect(BloomRect.RectType.SectionMirror, ComputeCenter(s.TrackLightMirror, trSize)) });
                DrawSectionLightLeft(s);
                DrawSectionLightRight(s);
            }
        }

        /// <summary>
        /// Moves a top-left drawing position to the centre of an image of the given size, using
        /// integer halving. For example, point (100, 40) with size (15, 10) gives (107, 45),
        /// because 15 / 2 is 7.
        /// </summary>
        private Point ComputeCenter(Point p, Size sz)
        {
         return new Point(p.X + (sz.Width / 2), p.Y + (sz.Height / 2));
        }

        /// <summary>
        /// Resolves the resource name through the XML tree path, loads that bitmap from the system
        /// resources, keeps its size and disposes the image straight away. A missing resource or a
        /// non-bitmap object throws to the caller.
        /// </summary>
        internal Size GetBitmapSize(XMLTree tree, params object[] objs)
        {
            Size sz = Size.Empty;
            using (Bitmap bmp = (Bitmap)rmSystem.GetObject(tree.GetString(objs)))
            {
                sz = bmp.Size;
            }
            return sz;
        }

        /// <summary>
        /// Loads the staff-name list from the "staffnames" XML resource, with one StaffName for
        /// each Name element. Both the first and the last attribute must be present on each one.
        /// </summary>
        private void LoadStaffNames()
        {
            staffNames = new Dictionary<int,StaffName>();
            XmlDocument xmldoc = new XmlDocument();
            // With a null resolver, LoadXml does not fetch any external DTDs or entities named in
            // the resource text.
            xmldoc.XmlResolver = null;
            string names = this.rmPanel.GetString("staffnames");
            xmldoc.LoadXml(names);

            XmlNodeList xnl = xmldoc.GetElementsByTagName("Name");
            int cntr = 0;
            foreach (XmlNode xn in xnl)
            {
                StaffName name = new StaffName(xn.Attributes["first"].Value, xn.Attributes["last"].Value);
                // The keys are consecutive from 0, which is what lets RandomName pick one with a
                // plain index range.
                this.staffNames.Add(cntr, name);
                cntr++;
            }
        }

        /// <summary>
        /// Picks a uniformly random entry by drawing a key from 0 up to, but not including, Count.
        /// It relies on LoadStaffNames having filled consecutive keys and on at least one name
        /// being present.
        /// </summary>
        public StaffName RandomName
        {
            get
            {
                return this.staffNames[this.RandomProvider.Next(0, this.staffNames.Count)];
            }
        }

        /// <summary>
        /// Puts every switch in the Normal position, both commanded and real-life, unless it is
        /// force-locked or the scenario gives it a position of its own. Events is cleared around
        /// the two assignments and set again afterwards. The method also resolves each switch's
        /// flank entries, plain and DE, from stored names to switch objects.
        /// </summary>
        private void InitSwitches()
        {
            bool forScenario;
            for (int i = 0; i < switches.Count; i++)
            {
                forScenario = false;
                if (this.Scenario != null)
                {
                    if (this.Scenario.SwitchPositions.ContainsKey(switches[i].Description))
                    {
                        forScenario = true;
                    }
                }
                if (!switches[i].forcedLocked && !forScenario)
                {
                    switches[i].Events = false;
                    switches[i].CommandedState = Switch.State.Normal;
                    switches[i].SwitchStateRealLife = Switch.State.Normal;
                    switches[i].Events = true;
                }

                if (switches[i].SwitchFlanks.Count > 0)
                {
                    for (int j = 0; j < switches[i].SwitchFlanks.Count; j++)
                    {
                        // A flank name that SwitchByName cannot match leaves FlankSwitch holding
                        // whatever that method returns for an unknown name.
                        switches[i].SwitchFlanks[j].FlankSwitch = this.SwitchByName(switches[i].SwitchFlanks[j].FlankSwitchAsString);
                    }
                }


                if (switches[i].SwitchFlanksDE.Count > 0)
                {
                    for (int j = 0; j < switches[i].SwitchFlanksDE.Count; j++)
                    {
                        switches[i].SwitchFlanksDE[j].FlankSwitch = this.SwitchByName(switches[i].SwitchFlanksDE[j].FlankSwitchAsString);
                    }
                }
            }
        }

        /// <summary>
        /// Resets every switch key to Neutral with Events cleared during the change, then redraws
        /// it. The image path combines the new state with a Danger or NoDanger variant. Nothing
        /// happens when switchKeys has not been created.
        /// </summary>
        private void InitSwitchKeys()
        {
            if (switchKeys != null)
            {
                foreach (SwitchKey switchKey in switchKeys)
                {
                    switchKey.Events = false;
                    switchKey.State = SwitchKeyState.Neutral;
                    switchKey.Events = true;
                    FastDraw(new object[] { "SwitchKey", switchKey.State.ToString(), (switchKey.Danger ? "Danger" : "NoDanger") },
                     switchKey.Location, switchKeyTree);
                }
            }
        }

        /// <summary>
        /// Ignores its argument and always returns "CPZRing", the key LoadSounds registers for the
        /// CPZ sound.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal string GetRandomCPZSound(CPZSound type)
        {
            string snd = string.Empty;
            snd = "CPZRing";
            return snd;
        }

        /// <summary>
        /// This is true only while the sound manager reports the "CPZRing" entry as playing.
        /// </summary>
        internal bool CPZIsRinging
        {
            get
            {
                bool res = false;
                if (soundManager.IsPlaying("CPZRing")) res = true;
                return res;
            }
        }

        /// <summary>
        /// The window handle passed to every SoundManager constructor in LoadSounds, so it must be
        /// set before LoadSounds runs.
        /// </summary>
        public IntPtr HWND { get; set; }

        /// <summary>
        /// Creates the sound manager and registers each named sound. Each sound is copied from a
        /// system resource stream into a temporary file and registered under a fixed key. The path
        /// goes through ForDeletion before registration. Failures are handled in three ways: "Call"
        /// and "Ring" are unguarded and a failure ends the method; the catenary, steam whistle and
        /// generic beep sounds are silently skipped when missing; every later sound shows a message
        /// box and loading continues.
        /// </summary>
        private void LoadSounds()
        {
            Guid id;
            try
            {
                // If SOUNDDEVICE holds a GUID, that output device is used. Any other value, a
                // missing setting, or any exception here falls back to the default-device
                // constructor.
                string devId = this.Settings["SOUNDDEVICE"].ToString();
                if (devId.IsGuid())
                {
                    id = new Guid(devId);
                    soundManager = new SoundManager(HWND, id);
                }
                else
                {
                    soundManager = new SoundManager(HWND);
                }
            }
            catch
            {
                soundManager = new SoundManager(HWND);
            }
            // These casts assume VOLUME is stored as an int and SOUNDS as a bool. A different type
            // throws and stops the method before any sound file is added.
            soundManager.Volume = (int)this.Settings["VOLUME"];
            soundManager.Mute = !((bool)this.Settings["SOUNDS"]);
            // The dispatcher position from the panel resources becomes the listening point. It is
            // presumably used by the sound manager to place positioned sounds relative to it.
            soundManager.ObserverLocation = new Point(Convert.ToInt32(rmPanel.GetString("DispatcherLocationX")), Convert.ToInt32(rmPanel.GetString("DispatcherLocationY")));
            Stream s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "Call" }));
            soundManager.AddFile("Call", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "Ring" }));
            soundManager.AddFile("Ring", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            try
            {
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "CatenarySwitch", "Off" }));
                soundManager.AddFile("CatenarySwitchOpen", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch { }
            try
            {
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "CatenarySwitch", "On" }));
                soundManager.AddFile("CatenarySwitchClose", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch { }
            try
            {
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "CatenarySwitch", "Trip" }));
                soundManager.AddFile("CatenarySwitchTrip", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch { }

            try
            {
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "Steam", "Whistle" }));
                soundManager.AddFile("steamwhistle", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch { }
            try
            {
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "GenericBeep" }));
                soundManager.AddFile("genericbeep", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch { }
            try
            {
                // "telerail" is the key that commSystem_onCallAnswered stops when a call is
                // answered.
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "Telerail" }));
                soundManager.AddFile("telerail", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch (Exception e)
            { MessageBox.Show("Sound error:\r\n\r\n" + e); }
            try
            {
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "TelerailAlarm" }));
                soundManager.AddFile("telerailalarm", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch (Exception e)
            { MessageBox.Show("Sound error:\r\n\r\n" + e); }

            try
            {
                // This registers the sound that CPZIsRinging checks and that GetRandomCPZSound
                // names.
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "CPZ" }));
                soundManager.AddFile("CPZRing", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch (Exception e)
            { MessageBox.Show("Sound error:\r\n\r\n" + e); }

            try
            {
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "SwitchRunningAlarm" }));
                soundManager.AddFile("switchRunningAlarm", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch (Exception e)
            { MessageBox.Show("Sound error:\r\n\r\n" + e); }

            try
            {
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "SignalAutoModeAlarm" }));
                soundManager.AddFile("automodeAlarm", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch (Exception e)
            { MessageBox.Show("Sound error:\r\n\r\n" + e); }

            try
            {
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "BellDE" }));
                string tmp = ForDeletion(Common.Helpers.TempFile.WriteFile(s));
                soundManager.AddFile("BellDE", tmp);
            }
            catch (Exception e)
            { MessageBox.Show("Sound error:\r\n\r\n" + e); }

            try
            {
                s = rmSystem.GetStream(soundTree.GetString(new object[] { "Sound", "ZNP801_Offer_Alarm" }));
                soundManager.AddFile("ZNP801_Offer_Alarm", ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
            }
            catch (Exception e)
            { MessageBox.Show("Sound error:\r\n\r\n" + e); }
        }

        /// <summary>
        /// Registers count sounds numbered from 0 to count minus 1. The index is formatted into
        /// both templates, so "In{0}" and "Out{0}" with count 2 load In0 and In1 under the keys
        /// Out0 and Out1. Each failure shows a message box and the loop goes on with the next
        /// index. A count of zero or less registers nothing.
        /// </summary>
        private void LoadCPZSounds(string templateIN, string templateOUT, int count)
        {
            for (int i = 0; i < count; i++)
            {
                try
                {
                    string resource = string.Format(templateIN, i);
                    Stream s = rmSystem.GetStream(resource);
                    soundManager.AddFile(string.Format(templateOUT, i), ForDeletion(Common.Helpers.TempFile.WriteFile(s)));
                }
                catch (Exception e)
                { MessageBox.Show("Sound error:\r\n\r\n" + e); }
            }
        }

        /// <summary>
        /// Joins each track to the switches named in its linksToSwitches list, in both directions:
        /// the track records the switch and the switch records the track. Names with no matching
        /// switch are skipped. The catch wraps the whole loop, so one exception ends linking for
        /// every track after it, without any message.
        /// </summary>
        private void LinkSwitchesToTracks()
        {
            try
            {
                foreach (Track t in tracks)
                {
                    if (t.linksToSwitches != null)
                    {
                        foreach (string s in t.linksToSwitches)
                        {
                            Switch sw = SwitchByName(s);
                            if (sw != null)
                            {
                                t.AddLinkedSwitch(sw);
                                // A switch holds a single LinkedTrack, so if several tracks name
                                // the same switch, the last one processed wins.
                                sw.LinkedTrack = t;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resolves the block names stored by CreateTracks into section references, and only for
        /// sides whose name is non-empty. Both tracks and sections must already be built, and stack
        /// names are not resolved here.
        /// </summary>
        private void LinkTracksToSections()
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                if (tracks[i].blockLeft.Length > 0)
                {
                    tracks[i].sectionLeft = SectionWithID(tracks[i].blockLeft);
                }
                if (tracks[i].blockRight.Length > 0)
                {
                    tracks[i].sectionRight = SectionWithID(tracks[i].blockRight);
                }
            }
        }

        /// <summary>
        /// Pairs coupled switches in both directions. When switch A finds B by its CoupledString,
        /// B's CoupledWith is set to A straight away. B is then skipped when the loop reaches it,
        /// even if B's own CoupledString names another switch. Uncoupled switches are only reported
        /// in debug mode.
        /// </summary>
        private void LinkSwitchesToSwitches()
        {
            if (debug)
            {
                console.Write("Linking switches to switches...", Severity.ALERT);
            }
            for (int i = 0; i < switches.Count; i++)
            {
                if (switches[i].CoupledWith == null)
                {
                    switches[i].CoupledWith = Linking.SwitchWithName(this.switches, switches[i].CoupledString);
                    if (switches[i].CoupledWith != null)
                    {
                        switches[i].CoupledWith.CoupledWith = switches[i];
                    }
                }
                if (switches[i].CoupledWith == null && debug)
                {
                    console.Write("Switch " + switches[i].Description + " is not coupled.", Severity.WARNING);
                }
            }
        }

        /// <summary>
        /// Gives each send button an array of the switch keys whose descriptions match its
        /// switchKeyLinks names. Each matched key is marked as having a send button. Several keys
        /// with the same description are all added. Unmatched names leave the array shorter and are
        /// only reported in debug mode.
        /// </summary>
        private void LinkSendButtonsToSwitchKeys()
        {
            if (debug)
            {
                console.Write("Linking send buttons to switchkeys", Severity.ALERT);
            }
            foreach (SendButton s in this.sendbuttons)
            {
                List<SwitchKey> sk = new List<SwitchKey>();
                foreach (string name in s.switchKeyLinks)
                {
                    // linked only changes while debug is on, and the warning below only reads it
                    // under the same condition.
                    bool linked = false;
                    if (debug)
                    {
                        linked = false;
                    }

                    foreach (SwitchKey s2 in switchKeys)
                    {
                        if (s2.Description == name)
                        {
                            sk.Add(s2);
                            s2.HasSendButton = true;
                            if (debug)
                            {
                                linked = true;
                            }
                        }
                    }
                    if (debug && !linked)
                    {
                        console.Write("Could not link SendButton located at " + s.Location.X.ToString() + "," + s.Location.Y.ToString(), Severity.SEVERE);
                    }
                }
                s.switchKeys = sk.ToArray();
            }
        }

        /// <summary>
        /// Resolves each switch key's switch by name and applies the scenario's key state when one
        /// is set. The scenario entry is matched on the linked switch name, not on the key's own
        /// description. Only the first match is used, and it is applied with SetImmediate.
        /// </summary>
        private void LinkSwitchKeysToSwitches()
        {
            if (debug && this.console != null)
            {
                console.Write("Linking switchkeys to switches...", Severity.ALERT);
            }
            foreach (SwitchKey sk in this.switchKeys)
            {
                sk.LinkedSwitch = Linking.SwitchWithName(this.switches, sk.LinkedSwitchName);
                if (this.Scenario != null)
                {
                    foreach (ScenarioSwitchKeys s in this.Scenario.SwitchKeys)
                    {
                        if (s.key == sk.LinkedSwitchName)
                        {
                            sk.SetImmediate(s.state);
                            break;
                        }
                    }
                }

                if (sk.LinkedSwitch == null && debug)
                {
                    console.Write("Switchkey " + sk.Description + " is unlinked.", Severity.SEVERE);
                }
            }
        }

        /// <summary>
        /// Creates the comm system and the communication, location, transceiver and time panels,
        /// each bound to this simulation. It must run before CreateSections for the sections to
        /// receive the comm system.
        /// </summary>
        private void LoadCommPanel()
        {
            commSystem = new RenviRen.Comm.CommSystem(this);
            commSystem.onCallAnswered += new RenviRen.Comm.CommunicationAnswered(commSystem_onCallAnswered);
            hglCommForm = new HglCommPanel(this);
            hglLocationForm = new HglLocationPanel(this);
            transForm = new RenviRen.UI.TransceiverCommPanel(this);
            timePanel = new RenviRen.UI.LCDTime(this);
        }

        /// <summary>
        /// Answering a call stops the "telerail" ringing sound when it is playing. Other sounds are
        /// left alone.
        /// </summary>
        private void commSystem_onCallAnswered()
        {
            if (this.soundManager.IsPlaying("telerail"))
            {
                this.soundManager.KillNonRepeating("telerail");
            }
        }

        /// <summary>
        /// Parses the greasing tours from the "greasingTours" XML resource and builds the schedule
        /// object. The first greasing is scheduled from the simulation clock only when Loading is
        /// not set.
        /// </summary>
        private void LoadGreasing()
        {
            XmlDataDocument greasingTours = new XmlDataDocument();
            greasingTours.XmlResolver = null;
            string gt = rmPanel.GetString("greasingTours");
            greasingTours.LoadXml(gt);
            // The SWITCHGREASING setting must be stored as an int, or this cast throws before the
            // tours are loaded.
            this.greasing = new Greasing(this,(int)Settings["SWITCHGREASING"]);
            this.greasing.Load(greasingTours);
            // The handler is attached after Load, so any update raised during Load itself does not
            // reach greasingAdded.
            greasing.greasingUpdated += new GreasingUpdated(greasing_greasingUpdated);
            if (!this.Loading)
            {
                this.greasing.ScheduleGreasing(this.timer.Now);
            }
        }

        /// <summary>
        /// Creates the engineering-works generator with the given probability and scenario and
        /// forwards its updates through workAdded. The first Update runs only when Loading is not
        /// set.
        /// </summary>
        private void LoadEngineeringWorks(int probability, SituationScenario scenario)
        {
            this.works = new EngineeringWorks(probability, this, scenario);
            works.engineeringWorksUpdated += new EngineeringWorksUpdated(works_engineeringWorksUpdated);
            if (!this.Loading)
            {
                works.Update();
            }
        }

        /// <summary>
        /// Passes each new engineering work item to workAdded subscribers. Nothing is sent when
        /// there are none.
        /// </summary>
        private void works_engineeringWorksUpdated(EngineeringWorkItem item)
        {
            if (this.workAdded != null)
            {
                workAdded.Invoke(item);
            }            
        }   

        /// <summary>
        /// Passes the greasing object on to greasingAdded subscribers. Nothing is sent when there
        /// are none.
        /// </summary>
        void greasing_greasingUpdated(Greasing sender)
        {            
            if (this.greasingAdded != null)
            {
                greasingAdded.Invoke(sender);
            }
        }

        /// <summary>
        /// Returns the ShortDescription of every section, in the order of the sections list.
        /// Duplicates are kept.
        /// </summary>
        private List<string> FindBlocks()
        {
            List<string> t = new List<string>();
            foreach (Section s in this.sections)
            {
                t.Add(s.ShortDescription);
            }
            return t;
        }

        /// <summary>
        /// Collects the spawn-point tracks whose neighbour name, the text between the first and
        /// last underscore of the description, equals the destination. Only the destination is
        /// upper-cased, so track names must already be in upper case to match.
        /// </summary>
        internal List<Track> GetTracksOfDestination(string destination)
        {
            List<Track> l = new List<Track>();
            destination = destination.ToUpperInvariant();
            for (int i = 0; i < tracks.Count; i++)
            {
                if (tracks[i].TrackType == Track.Type.SpawnPoint)
                {
                    if (this.NeighbourName(tracks[i].Description) == destination)
                    {
                        l.Add(tracks[i]);
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// This is a case-sensitive exact match on Name. It returns the first matching spur, or
        /// null when none matches.
        /// </summary>
        public Spur GetSpurByName(string name)
        {
            return spurs.Find(spur => { return spur.Name == name; });
        }

        /// <summary>
        /// Returns the text between the first and the last underscore. For example, "SP_ABC_1"
        /// gives d = 3 and l = 6, so the result is "ABC". With one underscore or none, l - d is
        /// negative and the result is empty; for instance, "A_B" gives d = 2 and l = 1. "X__Y"
        /// gives the empty substring at index 2.
        /// </summary>
        public string NeighbourName(string name)
        {
            int d = name.IndexOf("_") + 1;
            int l = name.LastIndexOf("_");
            if (l - d >= 0)
            {
                return name.Substring(d, l - d);
            }
            else { return string.Empty; }
        }

        /// <summary>
        /// The catenary system is built from both resource managers and must be initialised before
        /// it is used.
        /// </summary>
        private void LoadCatenarySystem()
        {
            this.catenarySystem = new CatenarySystem(this, this.rmSystem, this.rmPanel);
            this.catenarySystem.Initialise();
        }

        /// <summary>
        /// Lists the routes_*.xml files in the "data" folder next to the executable, whose path
        /// comes from the first command-line argument. Directory.GetFiles throws if that folder
        /// does not exist.
        /// </summary>
        private string[] FindDebugRouteFiles()
        {
            string exePath = Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]), "data");
            return Directory.GetFiles(exePath, "routes_*.xml");
        }

        /// <summary>
        /// Builds the visibility groups from the "visibilitygroups" XML resource. Each Group
        /// element supplies a name, description, default visibility and abbreviation, and its Track
        /// and Block children supply the member names. Any other child element is ignored. A
        /// missing attribute makes Attributes return null, and the resulting exception leaves the
        /// list partly filled.
        /// </summary>
        public void LoadAndLinkGroups()
        {
            visibilityGroups = new List<VisibilityGroup>();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            string visibilitygroups = this.rmPanel.GetString("visibilitygroups");
            xmldoc.LoadXml(visibilitygroups);
            XmlNodeList xnl = xmldoc.GetElementsByTagName("Group");

            foreach (XmlNode xn in xnl)
            {
                string description = xn.Attributes["description"].Value;

                string name = xn.Attributes["name"].Value;

                // The invariant culture means "0.5" is read as one half whatever the machine's
                // regional settings are.
                double visibility = Convert.ToDouble(xn.Attributes["defaultVisibility"].Value, CultureInfo.InvariantCulture);
                string abbr = xn.Attributes["abbr"].Value;
                VisibilityGroup v = new VisibilityGroup(name, description, visibility,abbr);
                v.Simulation = this;
                foreach (XmlNode xn1 in xn.ChildNodes)
                {
                    if (xn1.Name == "Track")
                    {
                        v.AddTrack(xn1.Attributes["name"].Value);
                    }

                    if (xn1.Name == "Block")
                    {
                        v.AddBlock(xn1.Attributes["name"].Value);
                    }
                }
                visibilityGroups.Add(v);
            }
        }
    }
}
