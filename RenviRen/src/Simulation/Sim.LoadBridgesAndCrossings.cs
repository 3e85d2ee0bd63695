/*
 * Builds the simulation's panel objects from panel resources: VCVL switch keys and signal
 * selectors, bridge groups, automatic blocks, railroad crossing groups, crossing boxes and
 * crossing sub panels. It also disables train spawning on tracks a scenario locks. The text
 * resources are read through Parser.ParseCommaSeparatedResource, one list of fields per row, and
 * the XML resources are read through XmlDataDocument. Each loader replaces its list, resolves
 * names to already loaded tracks, signals, switches or routes through lookups such as
 * TrackByDescription and SignalByName, and wires object events to handlers in this class.
 * Clickable objects get a rectangle in hitpoints, sized once from a reference bitmap. Tracks,
 * signals, switches and routes must exist before these loaders run, and LoadCrossings must run
 * before LoadCrossingBoxes and LoadCrossingSubPanels, which look groups up with CrossingGroupByID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using RenviRen;
using RenviRen.Infrastructure;
using RenviRen.UI.Buttons;
using RenviRen.UI.Enhancements;
using System.Xml;
using Common.Helpers;
using System.Resources;
using Common.Parsing;
using System.Windows.Forms;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Interlocking;
using RenviRen.Infrastructure.Bridges;
using Common;
using RenviRen.Simulation.Scenarios;
using RenviRen.GamePlay.Humans;
using System.Xml.Linq;

namespace RenviRen.Simulation
{
    /// <summary>
    /// Simulation class; main class of application
    /// </summary>
	public partial class Sim
    {

        #region VCVL

        /// <summary>
        /// Load VCVL Switch Keys from Resources
        /// </summary>
        private void LoadVCVLSwitchKeys()
        {
            // The list is replaced before the try, so after a missing resource or a failure it is
            // empty or partly filled, never left from an earlier load.
            vcvlSwitchKeys = new List<VCVLSwitchKey>();

            // Any exception in the loop, such as a short row, a non-numeric field or a bad cast,
            // is shown in a message box and ends loading; keys already added stay in the list and
            // in hitpoints.
            try
            {
                string rsc = (string)rmPanel.GetObject("vcvlswitchkeys");

                // A missing or empty resource leaves the key list empty and registers no hit
                // areas.
                if (string.IsNullOrEmpty(rsc))
                    return;

                // Each inner list is one resource row split into its comma-separated fields.
                List<List<string>> sks = Parser.ParseCommaSeparatedResource(rsc);

                // Double quotes are trimmed from text fields only; numeric fields go straight to
                // Convert.ToInt32.
                char[] chargones = new char[]{'"'};
                // Starts empty so the reference bitmap is loaded once, on the first row, and its
                // size is reused for every key.
                Size sz = Size.Empty;

                foreach (List<string> s in sks)
                {
                    // line,x,y,state,switch

                    Switch fromsw = SwitchByName(s[4].Trim(chargones));

                    // Field 0 is the line, fields 1 and 2 the location, field 3 the initial state
                    // cast to the enum, and field 4 the switch name resolved by SwitchByName. For
                    // example, the row "K1",120,340,0,"W5" gives a key K1 at (120,340) in state 0,
                    // tied to switch W5.
                    VCVLSwitchKey sk = new VCVLSwitchKey(s[0].Trim(chargones), fromsw, new Point(Convert.ToInt32(s[1]), Convert.ToInt32(s[2])), (VCVLSwitchKey.VCVLSwitchState)Convert.ToInt32(s[3]));
                    
                    // The handlers are attached before Init, so any of these events that Init
                    // raises are already handled by this class.
                    sk.vcvlSwitchKeyNeutral += sk_vcvlSwitchKeyNeutral;
                    sk.vcvlSwitchKeyNormal += sk_vcvlSwitchKeyNormal;
                    sk.vcvlSwitchKeyReverse += sk_vcvlSwitchKeyReverse;
                    sk.vcvlSwitchKeyDangerChange += sk_vcvlSwitchKeyDangerChange;

                    sk.Init();

                    vcvlSwitchKeys.Add(sk);

                    // Only the first row enters this block, because sz is no longer empty after
                    // it.
                    if (sz.IsEmpty)
                    {
                        // The vertical neutral, no-danger knob image is the reference size for
                        // every switch key; the using block disposes the bitmap once its size is
                        // read.
                        using (Bitmap b = (Bitmap)rmSystem.GetObject(vcvlTree.GetString(new object[] { "VCVL", "Knob", "Vertical", "Neutral", "NoDanger" })))
                            sz = b.Size;
                    }
                    // The hit rectangle has its top-left corner at the key's location, so a key at
                    // (120,340) with a 20x40 knob covers x 120..139 and y 340..379.
                    Rectangle rectangle = new Rectangle(sk.Location, sz);

                    // Pairs the rectangle with the key in hitpoints, so a point inside the
                    // rectangle can be traced back to this key.
                    hitpoints.Add(rectangle, sk);
                }

            }
            catch (Exception exc)
            {
                // The inner exception is appended after a blank line so its detail shows next to
                // the outer message.
                MessageBox.Show(exc.Message + "\r\n\r\n" + exc.InnerException);
            }
        }

        /// <summary>
        /// Load VCVL Signal Selectors from Resources
        /// </summary>
        private void LoadVCVLSignalSelectors()
        {
            // Same pattern as the switch keys: the list is replaced first, so a failed or empty
            // load leaves it empty or partial.
            vcvlSignalSelectors = new List<VCVLSignalSelector>();
            
            // A failure on any row shows a message box and stops the loop; earlier selectors stay
            // registered.
            try
            {
                string rsc = (string)rmPanel.GetObject("vcvlsignalselectors");

                if (string.IsNullOrEmpty(rsc))
                    return;

                // Each row holds line, x, y, state, then the left and right signal lists.
                List<List<string>> sks = Parser.ParseCommaSeparatedResource(rsc);
                char[] chargones = new char[] { '"' };

                // Measured once from the first row and shared by all selectors.
                Size sz = Size.Empty;

                foreach (List<string> s in sks)
                {
                    // Columns 4 and 5 are underscore-separated signal names, for example
                    // "S10_S12"; names that do not resolve are dropped by ParseLinkedSignals.
                    List<Signal> left = ParseLinkedSignals(s[4].Trim(chargones));
                    List<Signal> right = ParseLinkedSignals(s[5].Trim(chargones));

                    // line,x,y,state,left_signal,right_signal
                    VCVLSignalSelector sk = new VCVLSignalSelector(s[0].Trim(chargones), new Point(Convert.ToInt32(s[1]), Convert.ToInt32(s[2])), (VCVLSignalSelector.VCVLSignalSelectorState)Convert.ToInt32(s[3]), left, right, this);
                    // Left, neutral, right and danger-change events are all routed to handlers in
                    // this class.
                    sk.vcvlSignalSelectorToLeft += new VCVLSignalSelector.VCVLSignalSelectorLeft(ss_vcvlSignalSelectorToLeft);
                    sk.vcvlSignalSelectorToNeutral += new VCVLSignalSelector.VCVLSignalSelectorNeutral(ss_vcvlSignalSelectorToNeutral);
                    sk.vcvlSignalSelectorToRight += new VCVLSignalSelector.VCVLSignalSelectorRight(ss_vcvlSignalSelectorToRight);
                    sk.vcvlSignalSelectorDangerChange += new VCVLSignalSelector.VCVLSignalSelectorDangerChange(ss_vcvlSignalSelectorDangerChange);

                    // Init runs after the handlers are attached, the same order the switch keys
                    // use.
                    sk.Init();
                    vcvlSignalSelectors.Add(sk);

                    if (sz.IsEmpty)
                    {                        
                        // The horizontal neutral, no-danger knob image sets the hit size for every
                        // signal selector.
                        using (Bitmap b = (Bitmap)rmSystem.GetObject(vcvlTree.GetString(new object[] { "VCVL", "Knob", "Horizontal", "Neutral", "NoDanger" })))
                            sz = b.Size;
                    }
                    // The rectangle is anchored at the selector's location with the reference knob
                    // size.
                    Rectangle rectangle = new Rectangle(sk.Location, sz);

                    hitpoints.Add(rectangle, sk);
                }

            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message + "\r\n\r\n" + exc.InnerException);
            }
        }

        /// <summary>
        /// Load VCVL Small Signal Selectors from Resources
        /// </summary>
        private void LoadVCVLSmallSignalSelectors()
        {
            // Replaced before the try, so an empty or failed load never leaves selectors from an
            // earlier load.
            vcvlSmallSignalSelectors = new List<VCVLSmallSignalSelector>();

            try
            {
                // A missing or empty resource returns with no small selectors and no hit areas.
                string rsc = (string)rmPanel.GetObject("vcvlsmallsignalselectors");

                if (string.IsNullOrEmpty(rsc))
                    return;

                // Rows carry an extra orientation column compared with the large selectors.
                List<List<string>> sks = Parser.ParseCommaSeparatedResource(rsc);
                char[] chargones = new char[] { '"' };

                // Measured once from the first row.
                Size sz = Size.Empty;

                foreach (List<string> s in sks)
                {
                    // line,x,y,orientation,state,left_signal, right_signal
                    List<Signal> left = ParseLinkedSignals(s[5].Trim(chargones));
                    // The signal lists move to columns 5 and 6 because column 3 holds the
                    // orientation and column 4 the state.
                    List<Signal> right = ParseLinkedSignals(s[6].Trim(chargones));

                    // Orientation and state are separate integer columns, each cast to its own
                    // enum; no range check is made on the cast.
                    VCVLSmallSignalSelector sk = new VCVLSmallSignalSelector(s[0].Trim(chargones), 
                        new Point(Convert.ToInt32(s[1]), Convert.ToInt32(s[2])), 
                        (VCVLSmallSignalSelector.VCVLSmallSignalSelectorOrientation)Convert.ToInt32(s[3]),
                        (VCVLSmallSignalSelector.VCVLSmallSignalSelectorState)Convert.ToInt32(s[4]), left, right, this);
                    // Only active, neutral and danger-change events exist here, since a small
                    // selector has one active side.
                    sk.vcvlSmallSignalSelectorToActive += new VCVLSmallSignalSelector.VCVLSmallSignalSelectorActive(ss_vcvlSmallSignalSelectorToActive);
                    sk.vcvlSmallSignalSelectorToNeutral += new VCVLSmallSignalSelector.VCVLSmallSignalSelectorNeutral(ss_vcvlSmallSignalSelectorToNeutral);
                    sk.vcvlSmallSignalSelectorDangerChange += new VCVLSmallSignalSelector.VCVLSmallSignalSelectorDangerChange(ss_vcvlSmallSignalSelectorDangerChange);

                    sk.Init();
                    vcvlSmallSignalSelectors.Add(sk);

                    // Every signal the selector controls marks the route that starts at that
                    // signal as manually operated through VCVL.
                    foreach (Signal st in sk.Signals)
                    {
                        // WithStartSignal returns null when no route starts at the signal, and
                        // such signals are skipped.
                        Interlocking.Route r = routeList.WithStartSignal(st);

                        if (r != null)
                        {
                            r.ManualVCVL = true;
                        }
                    }

                    if (sz.IsEmpty)
                    {
                        // The right-facing small knob image sets the hit size for both
                        // orientations.
                        using (Bitmap b = (Bitmap)rmSystem.GetObject(vcvlTree.GetString(new object[] { "VCVL", "SmallKnobRight", "Neutral", "NoDanger" })))
                            sz = b.Size;
                    }
                    Rectangle rectangle = new Rectangle(sk.Location, sz);

                    // The selector is registered for hit testing at its location with the shared
                    // size.
                    hitpoints.Add(rectangle, sk);
                }

            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message + "\r\n\r\n" + exc.InnerException);
            }
        }

        /// <summary>
        /// Parse string of signals separated by underscore signs
        /// </summary>
        /// <param name="rawdata">raw string with signals</param>
        /// <returns></returns>
        private List<Signal> ParseLinkedSignals(string rawdata)
        {
            // Splits on underscores, so "S10_S12" gives two lookups and a string with no
            // underscore gives one.
            char[] empne = new char[] { '_' };
            string[] dat = rawdata.Split(empne);

            List<Signal> ll = new List<Signal>();
            foreach (string d in dat)
            {
                // Names that SignalByName cannot resolve are skipped without error, so the result
                // may be shorter than the input list or empty.
                Signal s = SignalByName(d);
                if (s != null) ll.Add(s);
            }

            // Order follows the input string, minus unresolved names.
            return ll;
        }

        #endregion

        #region Bridges

        /// <summary>
        /// From resources, loads list of bridges to draw
        /// </summary>
        private void LoadBridges()
        {
            // The bridge list is replaced before parsing; there is no try here, so malformed XML
            // or a missing attribute throws to the caller.
            bridges = new List<BridgeGroup>();

            // Load all data
            XmlDataDocument bridgesXML = new XmlDataDocument();
            // The bridges resource is read as XML text and parsed into a DOM.
            string rawdata = rmPanel.GetString("bridges");

            bridgesXML.LoadXml(rawdata);

            // Measured once from the first bridge and reused for all hit rectangles.
            Size sz = Size.Empty;

            // Fetch all bridge groups
            foreach (XmlNode n in bridgesXML.GetElementsByTagName("BridgeGroup"))
            {
                // Cast so the nested Bridge search stays inside this group element.
                XmlElement e = n as XmlElement;

                // Parse friendly name
                string id = n.Attributes["id"].Value;
                // Each group needs all three friendly-name attributes, keyed by the language codes
                // nl, en and de; a missing one throws.
                Dictionary<string, string> friendly = new Dictionary<string, string>();
                friendly.Add("nl", n.Attributes["friendlyNL"].Value);
                friendly.Add("en", n.Attributes["friendlyEN"].Value);
                friendly.Add("de", n.Attributes["friendlyDE"].Value);

                // Every group shares the same BridgeSchedule instance.
                BridgeGroup group = new BridgeGroup(id, friendly, BridgeSchedule);

                // Fetch all bridges
                foreach (XmlNode n2 in e.GetElementsByTagName("Bridge"))
                {
                    // Each Bridge element must carry id, x, y, tracks and all three friendly
                    // names.
                    string id2 = n2.Attributes["id"].Value;
                    int x = Convert.ToInt32(n2.Attributes["x"].Value);
                    int y = Convert.ToInt32(n2.Attributes["y"].Value);
                    string tracks = n2.Attributes["tracks"].Value;
                    string fen = n2.Attributes["friendlyEN"].Value;
                    string fnl = n2.Attributes["friendlyNL"].Value;
                    string fde = n2.Attributes["friendlyDE"].Value;

                    // The tracks attribute lists track descriptions separated by semicolons, for
                    // example "T101;T102".
                    string[] tr = tracks.Split(new char[] { ';' });
                    List<Track> tt = new List<Track>();

                    foreach (string td in tr)
                    {
                        // Descriptions that TrackByDescription cannot resolve are left out of the
                        // bridge's track list.
                        Track foundtr = TrackByDescription(td);
                        if (foundtr != null)
                            tt.Add(foundtr);
                    }

                    Bridge b = new Bridge(id2, new Point(x, y), new Dictionary<string, string>() { { "en", fen }, { "nl", fnl }, {"de", fde} }, tt);
                    // Each listed track gets a back reference to its bridge; a track named by two
                    // bridges ends up pointing to the later one.
                    foreach (Track ttx in tt)
                    {
                        ttx.Bridge = b;
                    }
                    // Turn events play a sound and redraw; state, lock and warning events feed the
                    // handlers below.
                    b.onBridgeTurnDown += new OnBridgeTurnDown(onBridgeTurnDown);
                    b.onBridgeTurnNormal += new OnBridgeTurnNormal(onBridgeTurnNormal);
                    b.onLogicalStateChange += new OnBridgeLogicalStateChange(onLogicalStateChange);
                    b.onLockChange += new OnBridgeLockChange(b_onLockChange);
                    b.onWarningChange += new OnWarningChange(b_onWarningChange);
                    group.Add(b);

                    if (sz.IsEmpty)
                    {
                        bool isCached = false;

                        // Cached may return a shared cached bitmap or a fresh one; isCached says
                        // which.
                        Bitmap bt = Cached(new object[] { "FreeShunting", "Bridge", "Normal", "Dark" }, freeShuntTree, out isCached);
                        sz = bt.Size;

                        // Only a bitmap that is not cached is disposed here, because a cached one
                        // is still owned by the cache.
                        if (!isCached)
                            bt.Dispose();
                    }

                    Rectangle rectangle = new Rectangle(b.Location, sz);

                    // Bridges with an X or Y of zero or less get no hit rectangle and no bloom,
                    // though they still belong to the group.
                    if (b.Location.X > 0 && b.Location.Y > 0)
                    {
                        // The bool that hitpoints.Add returns decides the bloom: a bloom is added
                        // only when it is false and bridge blooms are enabled.
                        bool isateco = hitpoints.Add(rectangle, b);

                        if (Blooms[BloomDrawFlags.Bridge] && !isateco)
                            Blooms.AddBloom(b);

                    }
                }

                // A group is added once all its Bridge children are parsed, even when none
                // resolved a track.
                Bridges.Add(group);

            }

            // Draw the modes
            if (!Loading)
                BridgeSchedule.Update();
        }

        private void b_onWarningChange(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any change in a bridge's logical state redraws that bridge.
        /// </summary>
        private void onLogicalStateChange(Bridge bridge, Bridge.LogicalState before, Bridge.LogicalState after)
        {            
            DrawBridge(bridge);
        }

        /// <summary>
        /// Lock changes redraw the bridge so the panel shows the new lock state.
        /// </summary>
        private void b_onLockChange(Bridge bridge, bool before, bool after)
        {
            DrawBridge(bridge);
        }

        /// <summary>
        /// The sound is panned by the bridge's X position before the redraw.
        /// </summary>
        private void onBridgeTurnNormal(Bridge bridge)
        {
            soundManager.Play("SignalTurnedMiddle", PanLocation(bridge.Location.X));
            
            DrawBridge(bridge);
        }

        /// <summary>
        /// Same as the normal turn, with a different sound name.
        /// </summary>
        private void onBridgeTurnDown(Bridge bridge)
        {
            soundManager.Play("SignalTurnedDown", PanLocation(bridge.Location.X));
            
            DrawBridge(bridge);
        }

        #endregion

        /// <summary>
        /// Automatic block logic system
        /// </summary>
        public List<AutomaticBlock> AutomaticBlocks
        {
            // Exposes the list built by LoadAutomaticBlocks; it is replaced on each load.
            get { return automaticBlocks; }
        }

        /// <summary>
        /// Load Automatic block systems from panel resource
        /// </summary>
        private void LoadAutomaticBlocks()
        {
            // Unlike the VCVL loaders there is no empty check or outer try, so a missing track or
            // a short row throws to the caller.
            automaticBlocks = new List<AutomaticBlock>();

            string rawdata = (string)rmPanel.GetObject("automaticblocks");

            // Double quotes are trimmed from name and signal fields only.
            char[] charerr = new char[] { '"' };

            // Each row has 13 columns, in the order given by the comment below.
            List<List<string>> lls = Parser.ParseCommaSeparatedResource(rawdata);

            foreach (List<string> ls in lls)
            {
                // AUTOMATIC_BLOCKS = (name,entryleft,entryright,signallefttoright,signalrighttoleft,direction,topleftX,topleftY,toprightX,toprightY,arrowsX,arrowsY,mode)
                string name = ls[0].Trim(charerr);
                
                // Entry tracks are looked up with the raw field, not trimmed of quotes.
                Track entryLeft = TrackByDescription(ls[1]);
                Track entryRight = TrackByDescription(ls[2]);

                // A missing entry track throws here, outside the inner try, so it stops every
                // later block from loading.
                if (entryLeft == null) throw new Exception(String.Format("Automatic Block (left) entry track {0} does not exist!", ls[1]));
                if (entryRight == null) throw new Exception(String.Format("Automatic Block (right) entry track {0} does not exist!", ls[2]));

                string signalLeftToRight = ls[3].Trim(charerr);
                string signalRightToLeft = ls[4].Trim(charerr);
                
                // "L" gives Left, "R" gives Right, and any other value, compared untrimmed, gives
                // Neutral.
                string direction = ls[5];
                Direction d = Direction.Neutral;
                if (direction == "L") d = Direction.Left;
                else if (direction == "R") d = Direction.Right;

                // Top-left, top-right and arrow positions are pairs of integer columns 6-7, 8-9
                // and 10-11.
                Point topleft = new Point(Convert.ToInt32(ls[6]), Convert.ToInt32(ls[7]));
                Point topright = new Point(Convert.ToInt32(ls[8]), Convert.ToInt32(ls[9]));
                Point arrows = new Point(Convert.ToInt32(ls[10]), Convert.ToInt32(ls[11]));

                // All three flags start false, which is also the result for any mode other than 1,
                // 2 or 3.
                bool leftPosNormal, rightPosNormal, sparInverted;
                leftPosNormal = rightPosNormal = sparInverted = false;

                // Mode "1" sets only leftPosNormal, "2" sets only rightPosNormal, and "3" sets
                // only sparInverted; the third test is a separate if, but the values exclude each
                // other, so at most one flag is set.
                if (ls[12].Trim() == "1") { leftPosNormal = true; }
                else if (ls[12].Trim() == "2") { leftPosNormal = false; rightPosNormal = true; }
                if (ls[12].Trim() == "3") { leftPosNormal = false; rightPosNormal = false; sparInverted = true; }

               

                // An exception from ComputeTracks or the constructor is swallowed, so that block
                // is left out and later rows still load.
                try
                {
                    // Track computation between the two entry tracks happens here, inside the try.
                    AutomaticBlock ab = new AutomaticBlock(name,
                       
                        signalLeftToRight,
                        signalRightToLeft,
                        d,
                        AutomaticBlock.ComputeTracks(this,entryLeft, entryRight),
                        topleft, 
                        topright,
                        arrows,
                        leftPosNormal,
                        rightPosNormal,
                        sparInverted,
                        this);

                    automaticBlocks.Add(ab);
                } catch { }

            }
        }

        #region Crossings

        private void LoadCrossings()
        {
            // Both lists are replaced, so crossings and groups from an earlier load are dropped.
            crossings = new List<RRCrossing>();
            crossingGroups = new List<RRCrossingGroup>();

            XmlDataDocument xml = new XmlDataDocument();
            // There is no try, so malformed XML or a missing required attribute throws to the
            // caller.
            string rsc = rmPanel.GetString("crossings");
            xml.LoadXml(rsc);
            // Only the first RRCrossings element is read for the optional image attributes.
            XmlElement rootElem = (XmlElement)(xml.GetElementsByTagName("RRCrossings")[0]);

            // Each image field is set only when its attribute is present; otherwise it keeps its
            // current value.
            if (rootElem.HasAttribute("closed"))
            {
                AuxCrossingImage_Closed = rootElem.Attributes["closed"].Value;
            }

            if (rootElem.HasAttribute("open"))
            {
                AuxCrossingImage_Open = rootElem.Attributes["open"].Value;
            }

            if (rootElem.HasAttribute("opening"))
            {
                AuxCrossingImage_Transition_Opening = rootElem.Attributes["opening"].Value;
            }

            if (rootElem.HasAttribute("closing"))
            {
                AuxCrossingImage_Transition_Closing = rootElem.Attributes["closing"].Value;
            }

            if (rootElem.HasAttribute("error"))
            {
                AuxCrossingImage_Error = rootElem.Attributes["error"].Value;
            }

            // Every Group element anywhere in the document becomes a crossing group.
            XmlNodeList nll = xml.GetElementsByTagName("Group");

            foreach (XmlNode nod in nll)
            {
                // Parse all properties
                string desc = nod.Attributes["desc"].Value;
                // id, desc, areaL, areaR and public are required and passed through as strings.
                string id = nod.Attributes["id"].Value;
                string areaL = nod.Attributes["areaL"].Value;
                string areaR = nod.Attributes["areaR"].Value;
               
                string publ = nod.Attributes["public"].Value;

                // openTime, closeTime, alarmTime, unsafeMin and unsafeMax are required integers; a
                // missing or non-numeric value throws.
                int openTime = Convert.ToInt32(nod.Attributes["openTime"].Value);
                int closeTime = Convert.ToInt32(nod.Attributes["closeTime"].Value);
               
                int alarmTime = Convert.ToInt32(nod.Attributes["alarmTime"].Value);
                int unsafeMin = Convert.ToInt32(nod.Attributes["unsafeMin"].Value);
                int unsafeMax = Convert.ToInt32(nod.Attributes["unsafeMax"].Value);

                // hitDay defaults to 49 and hitNight to 19 when the attribute is missing.
                int hitDay = 0, hitNight = 0;

                XmlElement nodE = (XmlElement)nod;

                if (nodE.HasAttribute("hitDay"))
                {
                    hitDay = Convert.ToInt32(nod.Attributes["hitDay"].Value);
                }
                else
                {
                    hitDay = 49;
                }

                if (nodE.HasAttribute("hitNight"))
                {
                    hitNight = Convert.ToInt32(nod.Attributes["hitNight"].Value);
                }
                else
                {
                    hitNight = 19;
                }

                // mustOpenFull is required; a value other than "true" or "false" shows a message
                // and leaves the flag false.
                bool openfull = false;
                if (nod.Attributes["mustOpenFull"].Value == "true") openfull = true;
                else if (nod.Attributes["mustOpenFull"].Value == "false") openfull = false;
                else MessageBox.Show("Parsing boolean failed in RRCrossing Groups: '" + nod.Attributes["mustOpenFull"].Value);


                // secureTime is optional and stays 0 when absent.
                int secureTime = 0;
                if (nodE.HasAttribute("secureTime"))
                {
                    secureTime = Convert.ToInt32(nod.Attributes["secureTime"].Value);
                }

                // callToOpen is optional; an unrecognised value shows a message and leaves it
                // false.
                bool callToOpen = false;
                if (nodE.HasAttribute("callToOpen"))
                {
                    if (nod.Attributes["callToOpen"].Value == "true") callToOpen = true;
                    else if (nod.Attributes["callToOpen"].Value == "false") callToOpen = false;
                    else MessageBox.Show("Parsing boolean failed in RRCrossing Groups: '" + nod.Attributes["callToOpen"].Value);
                }

                // The group is built before its crossings are parsed and gets them through Add
                // below.
                RRCrossingGroup rcg = new RRCrossingGroup(
                    id,
                    desc,
                    publ,
                    areaL,
                    areaR,
                    openTime,
                    closeTime,
                    secureTime,
                    alarmTime,
                    unsafeMin,
                    unsafeMax,
                    hitDay,
                    hitNight,
                    openfull,
                    callToOpen,
                    this);

                // Probe location
                XmlElement gr = nod as XmlElement;
                // The location is set only when both x and y are present.
                if (gr.HasAttribute("x") && gr.HasAttribute("y"))
                {
                    rcg.Location = new Point(Convert.ToInt32(gr.Attributes["x"].Value), Convert.ToInt32(gr.Attributes["y"].Value));
                }

                // The panel texts are optional and set only when present.
                if (gr.HasAttribute("panelText0"))
                {
                    rcg.SubPanel0 = gr.Attributes["panelText0"].Value;
                }
                if (gr.HasAttribute("panelText1"))
                {
                    rcg.SubPanel1 = gr.Attributes["panelText1"].Value;
                }

                // Handlers are attached before UpdateUI, so the group's first UI update runs with
                // them in place.
                rcg.modeChange += crossingGroup_modeChange;
                rcg.OccChange += crossingGroup_OccChange;
                rcg.lockChange += crossingGroup_lockChange;
                rcg.UpdateUI();

                // Each child node of a Group is one crossing, given by track description, id and
                // offset from the left.
                XmlNodeList subnodes = nod.ChildNodes;

                foreach (XmlNode subnod in subnodes)
                {                    
                    string trackdesc = subnod.Attributes["track"].Value;
                    string chanid = subnod.Attributes["id"].Value;
                    int offset = Convert.ToInt32(subnod.Attributes["fromLeft"].Value);

                    // The track is used directly, so a description that does not resolve throws
                    // when the crossing is added to it.
                    Track tr = TrackByDescription(trackdesc);
                    RRCrossing rc = new RRCrossing(chanid, this, tr, offset, rcg);
                    // The crossing is registered in three places: its track's list, the global
                    // list and its group.
                    tr.Crossings.Add(rc);

                    crossings.Add(rc);
                    rcg.Add(rc);
                }

                // The group is added after its crossings, so lookups see a complete group.
                crossingGroups.Add(rcg);
            }

            // Create pedestrians
            Pedestrians = new PedestrianManager(crossingGroups);
        }

        void crossingGroup_OccChange(RRCrossingGroup crossingGroup)
        {
            DebugCrossingDraw(crossingGroup);
        }

        
        void crossingGroup_modeChange(RRCrossingGroup crossingGroup)
        {            
            DebugCrossingDraw(crossingGroup);
        }

        void crossingGroup_lockChange(RRCrossingGroup crossingGroup)
        {
        }

        private void DebugCrossingDraw(RRCrossingGroup crossingGroup)
        {            
        }

        #endregion

        #region Railroad crossing boxes

        /// <summary>
        /// Loads crossing boxes from panel resource
        /// </summary>
        private void LoadCrossingBoxes()
        {
            // Replaced before the null check, so a missing resource leaves an empty list.
            crossingBoxes = new List<RRCrossingBox>();

            XmlDataDocument xml = new XmlDataDocument();
            string rsc = rmPanel.GetString("rrcrossingboxes");
            // A null resource means the panel has no crossing boxes.
            if (rsc == null) return;

            xml.LoadXml(rsc);

            // Boxes are the children of the document's first child node.
            XmlNodeList nodes = xml.ChildNodes[0].ChildNodes;

            foreach (XmlNode n in nodes)
            {
                // XML comments among the boxes are skipped.
                if (n.Name == "#comment")
                    continue;

                // name, direction and location are required on every box.
                string name = n.Attributes["name"].Value;
                string direction = n.Attributes["direction"].Value;
                string locatio = n.Attributes["location"].Value;
                RRCrossingBox b = new RRCrossingBox(name, direction, locatio);

                // Only Entry children add crossing info; any other child element is ignored.
                foreach (XmlNode prop in n)
                {
                    if (prop.Name == "Entry")
                    {
                        RRCrossingBox.RRCrossingInfo info = new RRCrossingBox.RRCrossingInfo();

                        // set ID and decrement by one - as starting point by 0
                        int id = Convert.ToInt32(prop.Attributes["id"].Value) - 1;

                        // type, position, actualPosition and name are required on every Entry.
                        info.type = prop.Attributes["type"].Value;
                        info.driverPosition = prop.Attributes["position"].Value;
                        info.actualPosition = prop.Attributes["actualPosition"].Value;
                        string cid = prop.Attributes["name"].Value;
                        // The group must already exist from LoadCrossings; a name that does not
                        // match gives null and throws on the next line.
                        info.crossingGroup = CrossingGroupByID(cid);
                        // The group gets the box's driver position, box name and a one-based
                        // needle number written back onto it.
                        info.crossingGroup.MilePost = info.driverPosition.ToString();
                        info.crossingGroup.BoxNumber = name;
                        // Adds back the one removed above, so an id attribute of "3" gives key 2
                        // and NeedleNumber 3.
                        info.crossingGroup.NeedleNumber = id + 1;

                        // Entries are keyed by the zero-based index.
                        b.CrossingInfo.Add(id, info);
                    }
                }

                crossingBoxes.Add(b);
                // Connect runs only after all of the box's entries are added.
                b.Connect();
            }

            // stateChange is subscribed only after every box is connected, so a stateChange raised
            // during Connect reaches no handler from this method.
            foreach (RRCrossingBox box in crossingBoxes)
                box.stateChange += new RRCrossingBoxStateChange(box_stateChange);

        }

        #endregion

        #region Crossing sub panels

        /// <summary>
        /// Load crossing sub panels
        /// </summary>
        private void LoadCrossingSubPanels()
        {
            // Replaced before the empty check, so a panel without sub panels gets an empty list.
            CrossingSubPanels = new List<RRCrossingSubPanel>();
            
            // Load crossing light panels & zooms
            XmlDataDocument xml = new XmlDataDocument();
            string rsc = rmPanel.GetString("crossingpanels");

            if (string.IsNullOrEmpty(rsc))
                return;

            xml.LoadXml(rsc);

            // Every panel element becomes one sub panel with its own zoom control.
            XmlNodeList panels = xml.GetElementsByTagName("panel");

            Size switchResetSz = Size.Empty;

            foreach (XmlNode panelNode in panels)
            {
                // Zoom, light, button and hit-box positions are required integer attributes.
                Point zoomLocation = new Point(Convert.ToInt32(panelNode.Attributes["zoomX"].Value), Convert.ToInt32(panelNode.Attributes["zoomY"].Value));
                Point crossingPanelLocation = new Point(Convert.ToInt32(panelNode.Attributes["lightX"].Value), Convert.ToInt32(panelNode.Attributes["lightY"].Value));
                Point buttonLocation = new Point(Convert.ToInt32(panelNode.Attributes["buttonX"].Value), Convert.ToInt32(panelNode.Attributes["buttonY"].Value));
                Rectangle hitbox = new Rectangle(Convert.ToInt32(panelNode.Attributes["hitX"].Value), Convert.ToInt32(panelNode.Attributes["hitY"].Value), Convert.ToInt32(panelNode.Attributes["hitW"].Value), Convert.ToInt32(panelNode.Attributes["hitH"].Value));
                string desc = panelNode.Attributes["description"].Value;

                RRCrossingSubPanel p = new RRCrossingSubPanel(desc, zoomLocation, hitbox, crossingPanelLocation, buttonLocation);
                // The SwitchReset "Off" image size is measured once and sets the button region of
                // every panel.
                if (switchResetSz == Size.Empty)
                    switchResetSz = GetBitmapSize(miscTree, new object[] { "Misc", "SwitchReset", "Off" });

                p.ButtonRegion = new Rectangle(new Point(buttonLocation.X, buttonLocation.Y), switchResetSz);

                // Each child maps a slot index to a crossing group; ids that do not resolve are
                // skipped.
                foreach (XmlNode crossings in panelNode.ChildNodes)
                {
                    string thecrossing = crossings.Attributes["id"].Value;
                    int index = Convert.ToInt32(crossings.Attributes["index"].Value);
                
                    RRCrossingGroup cross = CrossingGroupByID(thecrossing);
                    if (cross != null)
                    {
                        p.SetCrossing(index, cross);
                    }
                }

                // Each sub panel gets its own zoom panel, linked to this simulation and to the sub
                // panel.
                RRCrossingZoomPanel z = new RRCrossingZoomPanel();
                z.Simulation = this;
                p.onDrawRequiredSpecific += new RRCrossingSubPanel.DrawRequiredSpecific(CrossingSubPanelDrawRequiredSpecific);
                p.onDrawRequired += new RRCrossingSubPanel.DrawRequired(CrossingSubPanelDrawRequired);
                p.onBuzzingEnabledChanged += new RRCrossingSubPanel.BuzzingEnabledChanged(panel_onBuzzingEnabledChanged);
                p.onButtonPressed += new RRCrossingSubPanel.ButtonPressed(crossingSubPanel_onButtonPressed);
                // The zoom panel is connected after the sub panel's events are wired and before
                // Init.
                z.Connect(this, p);
                p.Init();
                // The zoom control is hosted in the panel's scrollable control and placed at the
                // sub panel's zoom location.
                panel.scrollableControl.Controls.Add(z);
                z.Location = p.ZoomLocation;
                                
                CrossingSubPanels.Add(p);
            }
        }

        /// <summary>
        /// Returns Crossing Group by ID
        /// </summary>
        /// <param name="crossingGroupName"></param>
        /// <returns></returns>
        public RRCrossingGroup CrossingGroupByID(string crossingGroupName)
        {
            // Returns the first group whose Name matches exactly, or null when none does.
            return crossingGroups.Find(delegate(RRCrossingGroup group) { return group.Name == crossingGroupName; });
        }

        #endregion

        #region Spawn places (Out-Of-Panel locations)

        /// <summary>
        /// Lock spawn places from starting trains
        /// </summary>
        /// <param name="scenario"></param>
        private void LockSpawnTracks(SituationScenario scenario)
        {
            // A null scenario locks nothing.
            if (scenario != null)
            {
                foreach (string s in scenario.LockedSpawnPoints)
                {
                    // Names that do not resolve to a track are ignored.
                    Track t = TrackByDescription(s);
                    if (t != null)
                    {
                        // Only tracks of type SpawnPoint have spawning disabled; other track types
                        // named by the scenario are left unchanged.
                        if (t.TrackType == Track.Type.SpawnPoint)
                            t.SpawningDisabled = true;
                    }
                }
            }
        }

        #endregion
    }
}
