/*
 * Builds the simulation's panel objects from embedded resources and pans looping sounds to the
 * panel's scroll position. CreateTrees parses XML lookup trees from the system resource manager.
 * The Create and Load methods read comma-separated or XML panel resources, construct switch keys,
 * free-shunting switches, stop/thru buttons, switches, neighbours, automated signal routes and
 * distant signals, and hook their events to handlers in the rest of Sim. Most creators also add a
 * hit rectangle per object to the shared hitpoints collection. The trees must be loaded before any
 * creator that reads them, and sendbuttons, routeList and the tracks must exist before the
 * creators that look them up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Debug;
using Common.Helpers;
using System.Resources;
using System.Drawing;
using Common.Parsing;
using RenviRen.Infrastructure;
using System.Xml;
using RenviRen.UI.Buttons;
using System.Windows.Forms;
using RenviRen.UI;
using Common;
using System.Drawing.Imaging;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Interlocking;
using RenviRen.UI.Enhancements;
using System.Linq;
using RenviRen.Serialization;
using RenviRen.GamePlay;

namespace RenviRen.Simulation
{
    public partial class Sim
    {
        /// <summary>
        /// Exposes the list that CreateNeighbours replaces and then fills through this same
        /// property.
        /// </summary>
        public List<AIDispatcher> Neighbours
        {
            get { return neighbours; }
        }

        public List<DistantSignal> DistantSignals
        {
            get { return distantSignals; }
        }

        /// <summary>
        /// Horizontal panel pixel at the centre of the visible view: the scroll offset plus half
        /// the panel width. When the scrollbar is hidden, half the canvas image width is used
        /// instead of the scroll value. For example, a scroll value of 1000 and a panel width of
        /// 800 give 1400; with no scrollbar and a canvas 2000 wide, the result is also 1000 + 400 =
        /// 1400.
        /// </summary>
        private int UserPosition
        {
            get
            {
                HScrollProperties hs = panel.scrollableControl.HorizontalScroll;
                int scroll = hs.Value;
                if (!hs.Visible)
                {
                    scroll = panel.canvas.Image.Width / 2;
                }
                scroll += panel.Width / 2;
                return scroll;
            }
        }

        /// <summary>
        /// Turns an object's x position into a sound pan value from its offset to the user's view
        /// centre. The Linearity value is clamped to -3000..3000, so far-off objects never pan
        /// beyond those limits.
        /// </summary>
        private int PanLocation(int objectLocation)
        {
            int retVal = 0;
            // Negative when the object lies left of the view centre, for example 650 - 1400 =
            // -750.
            int diff = objectLocation - UserPosition;


            Linearity l = new Linearity(
                new PointF(-3000, -3000), new PointF(3000, 3000));

            retVal = (int)Math.Max(Math.Min(l.Value(diff), 3000), -3000);

            return retVal;
        }

        /// <summary>
        /// Re-pans the fixed track buzz, anchored at x = 650, and each announce button's sound at
        /// its own x position.
        /// </summary>
        private void PanSounds()
        {
            PanSound("trackbuzz", PanLocation(650));

            for (int i = 0; i < announcebuttons.Count; i++)
            {
                PanSound(announcebuttons[i].Sound, PanLocation(announcebuttons[i].Location.X));
            }
        }

        /// <summary>
        /// Only looping sounds are panned; a sound that is not currently looping is left untouched.
        /// </summary>
        private void PanSound(string p, int pan)
        {
            if (soundManager.IsLooping(p))
            {
                soundManager.PanLooping(p, pan);
            }
        }

        /// <summary>
        /// Fills every XMLTree field from the system resource of the same name. The switch,
        /// switch-key, free-shunt, stop/thru and VCVL creators below read these trees, so this has
        /// to run before them.
        /// </summary>
        private void CreateTrees()
        {
            if (debug && console != null) console.Write("Building data trees...", Severity.AllIsWell);
            LoadSpecificTree("sounds", ref soundTree);
            LoadSpecificTree("switches", ref switchTree);
            LoadSpecificTree("startbuttons", ref startButtonTree);
            LoadSpecificTree("endbuttons", ref endButtonTree);
            LoadSpecificTree("switchkeys", ref switchKeyTree);
            LoadSpecificTree("tracks", ref trackTree);
            LoadSpecificTree("announcebuttons", ref announceTree);
            LoadSpecificTree("sendbuttons", ref sendButtonTree);
            LoadSpecificTree("switchkeylights", ref switchKeyLightTree);
            LoadSpecificTree("sectionlights", ref sectionLightTree);
            LoadSpecificTree("dangerlabels", ref dangerLabelTree);
            LoadSpecificTree("misc", ref miscTree);
            LoadSpecificTree("coopbuttons", ref coopButtonTree);
            LoadSpecificTree("vcvl", ref vcvlTree);
            LoadSpecificTree("stopthru", ref stopThruTree);
            LoadSpecificTree("freeshunting", ref freeShuntTree);
            LoadSpecificTree("platformstopbuttons", ref platformStopTree);
        }

        /// <summary>
        /// The resource is cast straight to string and parsed as XML, so a missing or non-XML
        /// resource makes this throw rather than leave the tree empty.
        /// </summary>
        private void LoadSpecificTree(string treeName, ref XMLTree tree)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml((string)rmSystem.GetObject(treeName));

            tree = new XMLTree(xdoc, treeName);
        }

        /// <summary>
        /// Sets up the shared switch-key images and builds one SwitchKey per row of the
        /// "switchkeys" panel resource. Each key gets a change handler, the panel, a hit rectangle
        /// and, when the scenario lists it, the danger flag. Any exception stops the loop and shows
        /// a message box, leaving switchKeys holding only the keys built so far.
        /// </summary>
        private void CreateSwitchKeys()
        {
            try
            {
                // These are static fields, so every SwitchKey shares the same sound tree and
                // resource manager.
                SwitchKey.soundTree = soundTree;
                SwitchKey.rm = rmSystem;

                // Lookup paths into switchKeyTree; each path resolves to the resource name of the
                // image for one key state.
                object[] nor = { "SwitchKey", SwitchKeyState.Neutral.ToString() };
                object[] rev = { "SwitchKey", SwitchKeyState.Reverse.ToString() };
                object[] nrm = { "SwitchKey", SwitchKeyState.Normal.ToString() };

                Bitmap neutralbmp = (Bitmap)rmSystem.GetObject(switchKeyTree.GetString(nor));
                Bitmap reversebmp = (Bitmap)rmSystem.GetObject(switchKeyTree.GetString(rev));
                Bitmap normalbmp = (Bitmap)rmSystem.GetObject(switchKeyTree.GetString(nrm));

                // Any images set by an earlier call are disposed before being replaced. Each
                // disposal has its own try block, so a failure on one slot still lets the others
                // be freed.
                try
                {
                    if (SwitchKey.bmps[1] != null)
                        SwitchKey.bmps[1].Dispose();
                }
                catch { }

                try
                {
                    if (SwitchKey.bmps[0] != null)
                        SwitchKey.bmps[0].Dispose();
                }
                catch { }

                try
                {
                    if (SwitchKey.bmps[2] != null)
                        SwitchKey.bmps[2].Dispose();
                }
                catch { }

                // The slot order is fixed: 0 is normal, 1 is neutral and 2 is reverse.
                SwitchKey.bmps[1] = neutralbmp;
                SwitchKey.bmps[0] = normalbmp;
                SwitchKey.bmps[2] = reversebmp;
                switchKeys = new List<SwitchKey>();
                string _switchkeys = (string)rmPanel.GetObject("switchkeys");
                List<List<string>> sk = Parser.ParseCommaSeparatedResource(_switchkeys);
                char[] c = new char[] { '"' };
                Size bmpSize = Size.Empty;

                foreach (List<string> s in sk)
                {
                    // Row columns: 1 and 2 are integers, 4 and 5 are quoted strings with their
                    // quotes trimmed, and 6 and 7 are the x and y of the key on the panel.
                    SwitchKey k = new SwitchKey(
                        Convert.ToInt32(s[1]),
                        Convert.ToInt32(s[2]),
                        s[4].Trim(c),
                        s[5].Trim(c),
                        new Point(Convert.ToInt32(s[6]), Convert.ToInt32(s[7])));
                    k.onChange += new OnChange(sk_onChange);
                    k.panel = panel;
                    switchKeys.Add(k);

                    // The image size is read once, from the first key's NoDanger image for its
                    // current state. Every key's hit rectangle reuses that size, and the temporary
                    // bitmap is disposed straight away.
                    if (bmpSize.IsEmpty)
                    {
                        object[] yabadabadoo = new object[] { "SwitchKey", k.State.ToString(), "NoDanger" };

                        Bitmap bmp = (Bitmap)rmSystem.GetObject(switchKeyTree.GetString(yabadabadoo));

                        bmpSize = bmp.Size;

                        bmp.Dispose();
                    }

                    Rectangle btnRect = new Rectangle(k.Location, bmpSize);

                    hitpoints.Add(btnRect, k);

                    // A key is marked dangerous when the scenario's danger labels name its linked
                    // switch.
                    if (Scenario != null)
                    {
                        if (Scenario.DangerLabels.switchKeys.Contains(k.LinkedSwitchName))
                        {
                            k.Danger = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Switch key error: " + e.Message + "\r\n\r\n" + e.InnerException);
            }
        }

        /// <summary>
        /// Builds one FreeShunt per row of "freeshuntswitches". The columns are a quoted name, x, y
        /// and an optional quoted send-button name. Each switch is linked, initialised, stored and
        /// given a hit rectangle sized from the Down/Dark image.
        /// </summary>
        private void CreateFreeShuntingSwitches()
        {
            freeShuntSwitches = new List<FreeShunt>();

            string _switchkeys = (string)rmPanel.GetObject("freeshuntswitches");
            var sk = Parser.ParseCommaSeparatedResource(_switchkeys);
            char[] c = new char[] { '"' };

            Size bmpSize = Size.Empty;

            foreach (var s in sk)
            {
                string name = s[0].Trim(c);
                Point loc = new Point(Convert.ToInt32(s[1]), Convert.ToInt32(s[2]));

                SendButton link;

                string sendButtonName = s[3].Trim(c);

                // An empty name means the switch has no linked send button. A name that matches no
                // button also gives null, because List.Find returns the default value when nothing
                // matches. sendbuttons must already be filled.
                if (string.IsNullOrEmpty(sendButtonName))
                {
                    link = null;
                }
                else
                {
                    link = sendbuttons.Find(button => button.Name == sendButtonName);
                }

                FreeShunt newFreeShunt = new FreeShunt(name, loc, link);

                // Both handlers are attached before Init, so any change event Init raises is
                // already handled.
                newFreeShunt.onLogicalChange += freeShuntSwitch_onLogicalChange;
                newFreeShunt.onPhysicalChange += freeShuntSwitch_onPhysicalChange;

                newFreeShunt.Init();

                if (bmpSize.IsEmpty)
                {
                    object[] yabadabadoo = new object[] { "FreeShunting", "Down", "Dark" };
                    Bitmap bmp = (Bitmap)rmSystem.GetObject(freeShuntTree.GetString(yabadabadoo));
                    bmpSize = bmp.Size;
                    bmp.Dispose();
                }

                freeShuntSwitches.Add(newFreeShunt);

                Rectangle btnRect = new Rectangle(newFreeShunt.Location, bmpSize);

                hitpoints.Add(btnRect, newFreeShunt);
            }
        }

        /// <summary>
        /// Each row of "stopthrubuttons" yields a paired Stop and Thru button. Column 0 is the
        /// shared name, 1 is a multiple-path flag, 2-3 and 4-5 are the stop and thru positions, 6,
        /// 7 and 9 are track descriptions, 8 is the direction as an integer and 10 is the
        /// track-change value.
        /// </summary>
        private void CreateStopThruButtons()
        {
            stopButtons = new List<StopThru>();
            thruButtons = new List<StopThru>();

            string _switchkeys = (string)rmPanel.GetObject("stopthrubuttons");
            var sk = Parser.ParseCommaSeparatedResource(_switchkeys);
            char[] c = new char[] { '"' };

            Size bmpSize = Size.Empty;

            foreach (var s in sk)
            {
                // Track descriptions are resolved through TrackByDescription, so the tracks must
                // already exist. The stop track is dereferenced below without a null check.
                Track stopButtonTrack = TrackByDescription(s[6].Trim(c));
                Track thruButtonFromTrack = TrackByDescription(s[7].Trim(c));
                Track thruButtonToTrack = TrackByDescription(s[9].Trim(c));
                int trackChange = Convert.ToInt32(s[10]);

                StopThru stopButton = new StopThru(s[0].Trim(c),
                    new Point(Convert.ToInt32(s[2]), Convert.ToInt32(s[3])),
                    StopThru.ButtonType.Stop,
                    stopButtonTrack, thruButtonFromTrack,
                    thruButtonToTrack,
                    trackChange);

                // The thru button is built with no from-track, unlike its stop partner, which
                // receives column 7's track.
                StopThru thruButton = new StopThru(s[0].Trim(c),
                    new Point(Convert.ToInt32(s[4]), Convert.ToInt32(s[5])),
                    StopThru.ButtonType.Thru,
                    stopButtonTrack,
                    null,
                    thruButtonToTrack,
                    trackChange);

                Direction dir = (Direction)Convert.ToInt32(s[8]);

                int track = Convert.ToInt32(s[1]);

                //get the linking, if any
                if (track == 0)
                {
                    if (dir == Direction.Left)
                    {
                        stopButtonTrack.ThruButtonLeft = thruButton;
                        stopButtonTrack.StopButtonLeft = stopButton;
                    }
                    else if (dir == Direction.Right)
                    {
                        stopButtonTrack.ThruButtonRight = thruButton;
                        stopButtonTrack.StopButtonRight = stopButton;
                    }
                }
                else //special case. multiple paths available.
                {
                    if (dir == Direction.Left)
                    {
                        // The per-side StopThruList is created on the first row for that track and
                        // side, and later rows append to it.
                        if (stopButtonTrack.MultipleStopThruLeft == null)
                        {
                            stopButtonTrack.MultipleStopThruLeft = new StopThruList();
                        }

                        stopButtonTrack.MultipleStopThruLeft.Add(stopButton, thruButton);

                        stopButtonTrack.MultipleStopThruLeft.buttonPressed += MultipleStopThru_buttonPressed;
                    }
                    else if (dir == Direction.Right)
                    {
                        if (stopButtonTrack.MultipleStopThruRight == null)
                        {
                            stopButtonTrack.MultipleStopThruRight = new StopThruList();
                        }

                        stopButtonTrack.MultipleStopThruRight.buttonPressed += MultipleStopThru_buttonPressed;
                        stopButtonTrack.MultipleStopThruRight.Add(stopButton, thruButton);
                    }
                }

                // Each button can reach its partner, so pressing one can act on the pair.
                thruButton.Partner = stopButton;
                stopButton.Partner = thruButton;

                //and the appropriate signals
                var validSigns = ComputetopThruSignals(stopButtonTrack, dir);

                thruButton.ValidSignals = validSigns;
                stopButton.ValidSignals = validSigns;

                stopButton.onStopPress += new OnStopButtonPress(stopbutton_onStopPress);
                thruButton.onThruPress += new OnThruButtonPress(thrubutton_onThruPress);

                stopButton.onLightChange += new OnStopThruButtonLightChange(stopbutton_onLightChange);
                thruButton.onLightChange += new OnStopThruButtonLightChange(thrubutton_onLightChange);

                stopButtons.Add(stopButton);
                thruButtons.Add(thruButton);

                // The hit size comes once from the "Off" image and is reused for both buttons of
                // every row.
                if (bmpSize.IsEmpty)
                {
                    object[] bodgydoo = { "StopThru", "Off" };
                    Bitmap bmp = (Bitmap)rmSystem.GetObject(stopThruTree.GetString(bodgydoo));
                    bmpSize = bmp.Size;
                    bmp.Dispose();
                }

                Rectangle stopRect = new Rectangle(stopButton.Location, bmpSize);
                Rectangle thruRect = new Rectangle(thruButton.Location, bmpSize);

                hitpoints.Add(stopRect, stopButton);
                hitpoints.Add(thruRect, thruButton);

                // Blooms are only registered when the StopThru bloom flag is enabled.
                if (Blooms[BloomDrawFlags.StopThru])
                {
                    Blooms.AddBloom(stopButton);
                    Blooms.AddBloom(thruButton);
                }
            }
        }

        /// <summary>
        /// Points the pressed list at the most recently added active signal. With no active
        /// signals, the list keeps whatever it had before.
        /// </summary>
        private void MultipleStopThru_buttonPressed(StopThru button, StopThruList list)
        {
            if (activeSignals.Count > 0)
            {
                list.RelevantSignal = activeSignals.Last();
            }
        }

        /// <summary>
        /// Collects the start signals of every route in routeList that faces dir and contains the
        /// track. The Contains check keeps each signal once: two routes from the same signal both
        /// passing the track add it only a single time.
        /// </summary>
        private List<Signal> ComputetopThruSignals(Track track, Direction dir)
        {
            var sigs = new List<Signal>();

            foreach (var r in routeList.AsArray())
            {
                if (r.StartSignal.SignalDirection == dir && r.ContainsTrack(track) && !sigs.Contains(r.StartSignal))
                    sigs.Add(r.StartSignal);
            }

            return sigs;
        }

        /// <summary>
        /// Builds one Switch per row of the "switches" resource, choosing the subclass from column
        /// 3. It then wires the lock and state handlers and applies scenario locks and positions.
        /// The static simulation, resource, timer and sound-tree fields are set first so they are
        /// shared by every switch.
        /// </summary>
        private void CreateSwitches()
        {
            Switch.simulation = this;

            if (debug && console != null) console.Write("Creating switches...", Severity.AllIsWell);
            switches = new List<Switch>();

            Switch.rm = rmSystem;
            Switch.simTimer = timer;
            Switch.soundTree = soundTree;

            string _switches = (string)rmPanel.GetObject("switches");
            var sw = Parser.ParseCommaSeparatedResource(_switches);

            char[] c = new char[] { '"' };

            Size bmpSize = Size.Empty;

            foreach (var s in sw)
            {
                Switch.SwitchType type = (Switch.SwitchType)Convert.ToInt32(s[3]);

                Switch newPoint = null;

                // Ordinary switches read columns 0-9 plus 19 and 20, and take their position from
                // columns 1-2.
                if (type != Switch.SwitchType.VCVL && type != Switch.SwitchType.VNX)
                { //normal point or single slip. major difference only graphically and in plains, so not important here
                    newPoint = new Switch(Convert.ToInt32(s[0]),
                        new Point(Convert.ToInt32(s[1]), Convert.ToInt32(s[2])),
                        type,
                        Convert.ToInt32(s[4]), Convert.ToInt32(s[5]), Convert.ToInt32(s[6]),
                        Convert.ToInt32(s[7]), s[8].Trim(c), s[9].Trim(c),
                        s[19].Trim(c), s[20].Trim(c), rmSystem, soundTree, timer);
                }
                else if (type == Switch.SwitchType.VNX)
                {
                    // VNX switches take three extra positions from columns 10-15 instead of
                    // columns 19 and 20.
                    newPoint = new VNXSwitch(
                        Convert.ToInt32(s[0]),
                        Convert.ToInt32(s[4]),
                        Convert.ToInt32(s[5]),
                        Convert.ToInt32(s[6]),
                        Convert.ToInt32(s[7]),
                        s[8].Trim(c),
                        s[9].Trim(c),
                        new Point(Convert.ToInt32(s[10]), Convert.ToInt32(s[11])), //occ left
                        new Point(Convert.ToInt32(s[12]), Convert.ToInt32(s[13])), //occ right
                        new Point(Convert.ToInt32(s[14]), Convert.ToInt32(s[15])), //vn
                        rmSystem,
                        soundTree,
                        timer);
                }
                else
                { //vcvl. slightly different props, but mostly inherited
                    // VCVL switches take their position from columns 16-17 rather than 1-2.
                    newPoint = new VCVLSwitch(
                        Convert.ToInt32(s[0]),
                        new Point(Convert.ToInt32(s[16]), Convert.ToInt32(s[17])),
                        Convert.ToInt32(s[4]),
                        Convert.ToInt32(s[5]),
                        Convert.ToInt32(s[6]),
                        Convert.ToInt32(s[7]),
                        s[8].Trim(c),
                        s[9].Trim(c),
                        rmSystem, soundTree, timer);

                    // The occupied-switch image size is fetched once and reused to centre every
                    // later VCVL bloom rectangle.
                    if (bmpSize == Size.Empty)
                    {
                        bmpSize = GetBitmapSize(vcvlTree, "VCVL", "SwitchOcc");
                    }

                    if (Blooms[BloomDrawFlags.Track])
                    {
                        Blooms.AddBlooms(newPoint, new BloomRect(BloomRect.RectType.VCVLSwitchOcc, ComputeCenter(newPoint.Location, bmpSize)));
                    }
                }

                // Priority names are optional and are read only when the row has at least 23
                // columns, so that index 22 exists.
                if (s.Count > 22)
                {
                    newPoint.PriorityNormal = s[21].Trim(c);
                    newPoint.PriorityReverse = s[22].Trim(c);
                }

                newPoint.lockchange += new SwitchLockChange(sw_lockchange);
                newPoint.stateChange += new SwitchStateChange(switch_stateChange);
                newPoint.stateChangeRealLife += new SwitchStateRealLifeChange(switch_stateChangeRealLife);

                switches.Add(newPoint);

                //set the scenario data, if any
                if (Scenario != null)
                {
                    if (Scenario.LockedSwitches.Contains(newPoint.Description))
                    {
                        newPoint.ManualLocked = true;
                    }

                    // A scenario position is applied with SetImmediate, passing false as its
                    // second argument, after the handlers above are attached.
                    if (Scenario.SwitchPositions.ContainsKey(newPoint.Description))
                    {
                        Switch.State state = Scenario.SwitchPositions[newPoint.Description];

                        newPoint.SetImmediate(state, false);
                    }
                }

            }
        }

        /// <summary>
        /// Linear search by ID that returns the first matching manager, or null when none matches.
        /// </summary>
        private PowerCycleManager GetPowerCycleManager(string resetGroupID)
        {
            foreach (PowerCycleManager pwr in powerCycleManagers)
            {
                if (pwr.ID == resetGroupID)
                {
                    return pwr;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the stored heavy-freight trigger names into signals. Each value is a quoted,
        /// underscore-separated list, so "S1_S2" becomes triggers S1 and S2 on that entry's signal.
        /// </summary>
        private void LinkHeavyFreightSigns()
        {
            char[] underscores = new char[] { '_' };
            char[] c = new char[] { '"' };

            foreach (var entry in heavySignalData)
            {
                var signal = entry.Key;

                var heavies = entry.Value.Trim(c).Split(underscores);

                foreach (string t in heavies)
                {
                    var newHeavy = SignalByName(t);
                    signal.AddHeavyTrigger(newHeavy);
                }
            }

            // The raw data is dropped after linking, so a second call would throw when the foreach
            // reaches the null collection.
            heavySignalData = null;
        }

        /// <summary>
        /// Adds each named permissive track to its signal through TrackByDescription. Unlike the
        /// heavy-freight data, this map is kept after linking.
        /// </summary>
        private void LinkPermissiveTracksToSignals()
        {
            foreach (var entry in permissiveTrackData)
            {
                foreach (string trackName in entry.Value)
                {
                    var track = TrackByDescription(trackName);
                    entry.Key.AddPermissiveTrack(track);
                }
            }
        }

        private void CreateNeighbours()
        {
            //<Neighbour id="ID" name="Name">
            //  <GatewayTrack name="a"/>
            //  <ConnectingTrack name="b"/>
            //  <Track name="c"/>
            //</Neighbour>

            neighbours = new List<AIDispatcher>();

            string nd = (string)rmPanel.GetObject("neighbours");

            // GetElementsByTagName searches all descendants. Each Neighbour's child lists below
            // therefore include matching elements at any depth, and "Track" matches only that
            // exact tag, not GatewayTrack or ConnectingTrack.
            XmlDataDocument xd = new XmlDataDocument();
            xd.LoadXml(nd);

            foreach (XmlNode node in xd.GetElementsByTagName("Neighbour"))
            {
                XmlElement element = node as XmlElement;

                string id = node.Attributes["id"].Value;
                string name = node.Attributes["name"].Value;

                // One AIDispatcher per Neighbour element. A track name that does not resolve shows
                // a message and is skipped, and the neighbour is still added without it.
                AIDispatcher aid = new AIDispatcher(id, name, this);

                foreach (XmlNode gt in element.GetElementsByTagName("GatewayTrack"))
                {
                    string tName = gt.Attributes["name"].Value;

                    Track track = TrackByDescription(tName);

                    if (track == null)
                    {
                        MessageBox.Show("Track " + tName + " not found while parsing neighbour '" + id + "' gateway tracks");
                        continue;
                    }

                    aid.AddGateway(track);
                }

                foreach (XmlNode gt in element.GetElementsByTagName("ConnectingTrack"))
                {
                    string tName = gt.Attributes["name"].Value;

                    Track track = TrackByDescription(tName);

                    if (track == null)
                    {
                        MessageBox.Show("Track " + tName + " not found while parsing neighbour '" + id + "' connecting tracks");
                        continue;
                    }

                    aid.AddConnecting(track);
                }

                foreach (XmlNode gt in element.GetElementsByTagName("Track"))
                {
                    string tName = gt.Attributes["name"].Value;

                    Track track = TrackByDescription(tName);

                    if (track == null)
                    {
                        MessageBox.Show("Track " + tName + " not found while parsing neighbour '" + id + "' tracks");
                        continue;
                    }

                    aid.AddTrack(track);
                }

                Neighbours.Add(aid);
            }
        }

        /// <summary>
        /// Each "signalAutomation" row is a signal name followed by target track names. A "C_"
        /// prefix marks a Call target, "P_" a Permission target, and anything else NoCall. A
        /// missing signal skips the whole row, while a missing or already defined target skips only
        /// that entry.
        /// </summary>
        private void LoadAutomatedSignals()
        {
            string asd = (string)rmPanel.GetObject("signalAutomation");
            List<List<string>> entries = Parser.ParseCommaSeparatedResource(asd);

            foreach (List<string> entry in entries)
            {
                bool isFirst = false;

                Signal sign = SignalByName(entry[0]);

                if (sign == null)
                {
                    System.Windows.Forms.MessageBox.Show("Automated signal '" + entry[0] + " does not exist!");
                    continue;
                }

                for (int i = 1; i < entry.Count; i++)
                {
                    string strTarget = entry[i];

                    Signal.AutoHandler.HandleType handleType = Signal.AutoHandler.HandleType.NoCall;

                    string targetName = strTarget;
                    if (strTarget.StartsWith("C_"))
                    {
                        handleType = Signal.AutoHandler.HandleType.Call;
                        targetName = strTarget.Substring(2);
                    }
                    else if (strTarget.StartsWith("P_"))
                    {
                        handleType = Signal.AutoHandler.HandleType.Permission;
                        targetName = strTarget.Substring(2);
                    }

                    Track targetTrack = TrackByDescription(targetName);

                    if (targetTrack == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Automated target track " + strTarget + " at signal '" + entry[0] + " does not exist!");
                        continue;
                    }

                    if (sign.AutomatedRoutes.ContainsKey(targetTrack.Description))
                    {
                        System.Windows.Forms.MessageBox.Show("Automated target track " + strTarget + " at signal '" + entry[0] + " is ALREADY defined! Not adding twice.");
                        continue;
                    }

                    // Counts down along the row: a signal with three targets gives 3, 2 and 1.
                    // Skipped targets still use up their position in this count.
                    int displaybackoff = entry.Count - i;

                    // Only the first target actually added gets true. If the first listed target
                    // is skipped, the next valid one takes that role.
                    if (!isFirst)
                    {
                        isFirst = true;

                        sign.AutomatedRoutes.Add(targetTrack.Description, new Signal.AutoHandler(true, handleType, targetTrack, displaybackoff));
                    }
                    else
                    {
                        sign.AutomatedRoutes.Add(targetTrack.Description, new Signal.AutoHandler(false, handleType, targetTrack, displaybackoff));
                    }
                }
            }
        }

        /// <summary>
        /// Builds distant signals from "distantSignals" rows: a quoted name, L or R, an integer
        /// offset and the associated track. It finds each one's next main signal in the network and
        /// then restores saved state from any pending load data.
        /// </summary>
        private void CreateDistantSignals(RouteNetwork network)
        {
            if (debug && console != null) console.Write("Creating Distant Signals...", Severity.AllIsWell);

            distantSignals = new List<DistantSignal>();

            string dss = (string)rmPanel.GetObject("distantSignals");

            List<List<string>> l2 = Parser.ParseCommaSeparatedResource(dss);

            char[] c = new char[] { '"' };

            foreach (var s in l2)
            {
                var name = s[0].Trim(c);

                var offset = Convert.ToInt32(s[2]);

                var trackName = s[3];
                var asocTrack = TrackByDescription(trackName);

                // An unknown track or any direction other than L or R throws, and nothing here
                // catches it, so the remaining rows are not built.
                if (asocTrack == null)
                {
                    throw new Exception("Bogus distant signal associated track! Track name: " + trackName + " dist signal name: " + name);
                }

                var strdir = s[1];
                Direction dir = Direction.Neutral;

                if (strdir == "L")
                {
                    dir = Direction.Left;
                }
                else if (strdir == "R")
                {
                    dir = Direction.Right;
                }
                else
                {
                    throw new Exception("Bogus distant signal direction! Data: " + strdir + " dist signal name: " + name);
                }

                var newdist = new DistantSignal(name, asocTrack, dir, offset);

                int offsetBack;
                bool switchesFound;
                bool foundSignalAtStop;

                // RouteList.FindNextSignal also reports through its out flags whether switches or
                // a shunt signal were met on the way, and those flags drive the check below.
                newdist.NextMainSignal = RouteList
                    .FindNextSignal(network, trackName, dir, this, out offsetBack, out switchesFound, out foundSignalAtStop);

                // The signal is registered on its track whether or not it turns out to be fixed.
                newdist.AssociatedTrack.DistantSignals.Add(newdist);

                // The distant signal is fixed and subscribes only when the search found neither switches
                // nor a shunt signal between it and its main signal.
                if (!switchesFound && !foundSignalAtStop)
                {
                    newdist.IsFixed = true;
                    newdist.Subscribe();
                }

                DistantSignals.Add(newdist);
            }

            // Saved distant-signal state is matched by name. Saved entries with no matching signal
            // are ignored, and signals with no saved entry keep their freshly built state.
            if (TempLoadData != null && TempLoadData.coreSimData.distantSignals != null)
            {
                foreach (var distData in TempLoadData.coreSimData.distantSignals)
                {
                    var found = DistantSignals.Find(d => d.Name == distData.name);

                    if (found != null)
                    {
                        found.Load(distData, this);
                    }
                }
            }
        }
    }
}
