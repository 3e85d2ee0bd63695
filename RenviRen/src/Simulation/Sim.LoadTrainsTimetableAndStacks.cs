/*
 * Builds the panel's signal dimmers, switch heaters, switch reset buttons, movement-order
 * templates, spurs, network stacks and spawn stacks from embedded resources, and chooses where the
 * timetable is loaded from. Dimmers, heaters and reset buttons come from comma-separated rows; the
 * other objects come from XML. Each loader replaces its list with a new one before filling it.
 * Spur and stack loaders resolve track names through TrackByDescription, and spawn stacks also
 * search catenaryGroups, coopButtons, announcebuttons, locks and stackHelpers, so those must be
 * filled beforehand for the lookups to succeed. The XML loaders catch any exception and show it in
 * a message box instead of rethrowing it.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Media;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Common.Helpers;
using Common.Parsing;
using RenviRen.GamePlay;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Catenary;
using RenviRen.Interlocking;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.MovementOrders;
using RenviRen.Simulation.Scenarios;
using RenviRen.TimeTable;
using RenviRen.UI;
using RenviRen.UI.Buttons;
using RenviRen.Vehicles;
#endregion
namespace RenviRen.Simulation {
    public partial class Sim {
        # region Public Properties
        # region Simulation

        # region Network Infra

        # region Signal Dimmers

        /// <summary>
        /// Each row holds x, y and a quoted name. Every dimmer starts High in daytime and Low
        /// otherwise, is drawn on the panel, and is registered as a clickable area sized like its
        /// icon.
        /// </summary>
        private void LoadSignalDimmers() {
            SignalDimmers = new List<SignalDimmer>();
            string resource = (string) rmPanel.GetObject("signaldimmers");
            List<List<string>> rows = Parser.ParseCommaSeparatedResource(resource);
            // Strips the surrounding double quotes from the name field, so a field "D1" in quotes
            // becomes D1.
            char[] quote = {'"'};
            // Size.Empty marks that no icon has been measured yet, so the bitmap is loaded only
            // once, for the first row.
            Size size = Size.Empty;
            foreach (List<string> row in rows)
            {
                int x = Convert.ToInt32(row[0]);
                int y = Convert.ToInt32(row[1]);
                string name = row[2].Trim(quote);
                SignalDimmer dimmer = new SignalDimmer
                {
                    Location = new Point(x, y),
                    Name = name
                };
                if (IsDayTime)
                {
                    dimmer.State = SignalDimmer.Position.High;
                }
                else
                {
                    dimmer.State = SignalDimmer.Position.Low;
                }
                // This path into miscTree picks the icon by state name, for example
                // Misc/SignalDimmer/High. It is used both to measure the icon and to draw it.
                object[] key = {"Misc", "SignalDimmer", dimmer.State.ToString()};
                // Only the first row loads a bitmap. Every later dimmer reuses that size for its
                // hit rectangle.
                if (size.IsEmpty)
                {
                    // The bitmap is disposed as soon as its size is read. The visible icon is
                    // painted separately by Draw.
                    using (Bitmap bitmap = (Bitmap) rmSystem.GetObject(miscTree.GetString(key)))
                    {
                        size = bitmap.Size;
                    }
                }
                // Links the icon's rectangle to the dimmer, so a click inside it can be traced
                // back to this object.
                hitpoints.Add(new Rectangle(new Point(x, y), size), dimmer);
                Draw(key, dimmer.Location, miscTree);
                // Subscribes before the dimmer is stored, so every later state change reaches
                // dimmer_onDimmerChange.
                dimmer.onDimmerChange += dimmer_onDimmerChange;
                SignalDimmers.Add(dimmer);
            }
        }
        /// <summary>
        /// Reads switch heaters from rows of x, y and a quoted name, using the same steps as the
        /// dimmers. State is High while IsFreezing is true and Low otherwise.
        /// </summary>
        private void LoadSwitchHeaters()
        {
            SwitchHeaters = new List<SwitchHeater>();
            string resource = (string) rmPanel.GetObject("switchheaters");
            List<List<string>> rows = Parser.ParseCommaSeparatedResource(resource);
            char[] quote = {'"'};
            Size size = Size.Empty;
            foreach (List<string> row in rows)
            {
                int x = Convert.ToInt32(row[0]);
                int y = Convert.ToInt32(row[1]);
                string name = row[2].Trim(quote);
                SwitchHeater heater = new SwitchHeater
                {
                    Location = new Point(x, y),
                    Name = name
                };
                if (IsFreezing)
                {
                    heater.State = SwitchHeater.Position.High;
                }
                else
                {
                    heater.State = SwitchHeater.Position.Low;
                }
                // Heater icons are looked up in the SignalDimmer branch of miscTree, picked by the
                // heater's state name.
                object[] key = {"Misc", "SignalDimmer", heater.State.ToString()};
                if (size.IsEmpty)
                {
                    using (Bitmap bitmap = (Bitmap) rmSystem.GetObject(miscTree.GetString(key)))
                    {
                        size = bitmap.Size;
                    }
                }
                // As with dimmers, every heater's hit rectangle uses the size measured from the
                // first row's bitmap.
                hitpoints.Add(new Rectangle(new Point(x, y), size), heater);
                Draw(key, heater.Location, miscTree);
                heater.onHeaterChange += heater_onHeaterChange;
                SwitchHeaters.Add(heater);
            }
        }
        # endregion
        /// <summary>
        /// Each row holds two points, an internal name and a friendly name. A row adds one reset
        /// button and one PowerCycleManager with the same name, so both lists stay index-aligned.
        /// </summary>
        private void CreateSwitchResetButtons()
        {
            switchResetButtons = new List<SwitchResetButton>();
            powerCycleManagers = new List<PowerCycleManager>();
            string resource = (string) rmPanel.GetObject("switchresetbuttons");
            List<List<string>> rows = Parser.ParseCommaSeparatedResource(resource);
            char[] quote = { '"' };
            foreach (List<string> row in rows)
            {
                int x1 = Convert.ToInt32(row[0]);
                int y1 = Convert.ToInt32(row[1]);
                int x2 = Convert.ToInt32(row[2]);
                int y2 = Convert.ToInt32(row[3]);
                Point firstLocation = new Point(x1, y1);
                Point secondLocation = new Point(x2, y2);
                // Column 4 is the name shared by the button and its manager, and column 5 is the
                // label shown to the user. Both have their quotes trimmed.
                string name = row[4].Trim(quote);
                string friendlyName = row[5].Trim(quote);
                SwitchResetButton button = new SwitchResetButton(name, firstLocation, secondLocation);
                switchResetButtons.Add(button);
                PowerCycleManager manager = new PowerCycleManager(this, name);
                manager.FriendlyName = friendlyName;
                powerCycleManagers.Add(manager);
            }
        }
        # endregion
        # region Traffic Management
        # region SuperRoutes

        private void LoadSuperRoutes() {
            
        }
        # endregion
        # region Dispatcher Orders
        /// <summary>
        /// Builds a map from order kind to numbered instruction variants. Each variant is stored as
        /// an array of words taken from the XML resource, for the current UI language only.
        /// </summary>
        private void LoadMovementOrderTemplates() {
            string str = null;
            movementOrderTemplates =
                new Dictionary<MovementOrder.Kind,
                               Dictionary<int, string[]>>();
            // A missing resource or a failing lookup leaves str null, which leaves the template
            // map empty instead of failing.
            try { str = rmPanel.GetString("movementOrdering"); } catch {}
            if (str != null) {
                XmlDocument orderingXml = new XmlDocument();
                orderingXml.LoadXml(str);

                /* skip her based on locale.. */
                var orderSetNodes = orderingXml.
                    GetElementsByTagName("OrderSet");
                // Splitting on spaces and CRLF breaks an instruction into words. For example
                // "Proceed to", CRLF, "track 3" gives Proceed, to, track, 3. RemoveEmptyEntries
                // drops the blanks left by doubled separators.
                string[] separator = new string[2];
                separator[0] = " ";
                separator[1] = "\r\n";
                foreach(XmlNode orderSetNode in orderSetNodes) {

                    // Only this comparison selects a set. An OrderSet without a language attribute
                    // throws here, and that exception is not caught inside this method.
                    if(orderSetNode.Attributes["language"].Value== Loc.Language) {
                        var OrderNodes = orderSetNode.ChildNodes;
                        foreach(XmlNode orderNode in OrderNodes) {

                            // The numeric type attribute is cast straight to MovementOrder.Kind,
                            // so type 2 becomes the enum member whose value is 2.
                            MovementOrder.Kind kind = (MovementOrder.Kind) Convert.ToInt32(orderNode.Attributes["type"].Value);
                            var instructionNodes = orderNode.ChildNodes;
                            Dictionary<int, string[]> variant
                                = new Dictionary<int, string[]>
                                  ();
                            foreach(XmlNode instructionNode in
                                instructionNodes) {
                                var index = Convert.ToInt32(instructionNode.Attributes["number"].Value);
                                string text = instructionNode.InnerText.Trim();
                                var instructions =
                                    text.Split(separator,
                                              StringSplitOptions.
                                                  RemoveEmptyEntries);
                                // A repeated instruction number within one order makes
                                // Dictionary.Add throw ArgumentException.
                                variant.Add(index, instructions);
                            }
                            // Two orders with the same type in the chosen set also throw here,
                            // because each kind can be added only once.
                            movementOrderTemplates.Add(kind, variant);
                        }
                        // Stops after the first set that matches the language, so later sets for
                        // the same language are ignored.
                        break;
                    }
                }
            }
        }
        # endregion
        #endregion
        #endregion
        #endregion

        #region Load
        /// <summary>
        /// For a valid scenario, places each listed existing consist that the schedule does not
        /// already hold under the same ID.
        /// </summary>
        private void LoadExistingTrains(SituationScenario scenario) {
            if(scenario != null && scenario.Valid && scenario.ExistingConsists.Count>0)
            {
                for(int i = 0; i < scenario.ExistingConsists.Count; i++)
                {
                    ScenarioExistingConsist existingConsist = scenario.ExistingConsists[i];
                    // The lookup is by consist ID. A hit means the timetable already covers this
                    // train, so nothing is placed for it.
                    TimeTableItem item = schedule.Find(existingConsist.ID);
                    if(item == null) {
                        Consist consist = null;
                        // A null consist is passed by reference for PlaceExistingTrain to work
                        // with.
                        schedule.PlaceExistingTrain(existingConsist, ref consist);
                    }
                }
            }
        }
        /// <summary>
        /// Picks the timetable source in this order: the scenario's custom file if it exists, then
        /// the built-in resource when USEDEFAULTTIMETABLE is set, the key is not validated or the
        /// internal file name is selected, then the preferred file on disk, and finally a file
        /// picked by the user.
        /// </summary>
        private void LoadTimeTable(SituationScenario scenario) {
            bool found = false;
            string path = "";
            if(scenario != null) {
                // Path.Combine returns CustomTimeTable unchanged when it is a rooted path, so a
                // custom timetable may also live outside ContentsPath.
                if(File.Exists(Path.Combine(scenario.ContentsPath, scenario.CustomTimeTable))) {
                    path = Path.Combine(scenario.ContentsPath, scenario.CustomTimeTable);
                    found = true;
                }
            }
            if(!found) {
                // Any one of these three conditions sends loading to the embedded resource and
                // ends the method.
                if((bool) Settings["USEDEFAULTTIMETABLE"]
                    || !KeyValidated || timeTableFileName ==INTERNAL_TIMETABLE_FILENAME) {
                    LoadTimeTableFromResource(scenario);
                    return;
                }
                string timeTablePath = "";
                // TIMETABLEPATH is used only as the dialog's starting folder. When that folder is
                // missing, the dialog starts in the parent of the current directory.
                if(Directory.Exists((string) Settings["TIMETABLEPATH"]))
                    timeTablePath = (string)Settings["TIMETABLEPATH"];
                else
                    timeTablePath = "..\\";
                string preferredTimeTable = (string) Settings["PREFERREDTIMETABLE"];
                // A preferred timetable that exists on disk is loaded without asking the user.
                if(File.Exists(preferredTimeTable)) {
                    LoadTimeTableFromDisk
                        (preferredTimeTable, scenario);
                    return;
                }
                OpenFileDialog result = new OpenFileDialog();
                result.AddExtension = true;
                result.CheckFileExists = true;
                result.CheckPathExists = true;
                result.Title = Loc.Get(68, "Select Custom Timetable");
                result.DefaultExt = "mdb";
                result.DereferenceLinks = true;
                result.InitialDirectory = timeTablePath;
                result.Filter = "MS Access DB (*.mdb)|" + "*.mdb|All Files|*.*";
                result.FilterIndex = 0;
                // Only an OK result loads the chosen file. Cancel falls through to the checks
                // below.
                if(result.ShowDialog() == DialogResult.OK) {
                    LoadTimeTableFromDisk(result.FileName, scenario);
                    return;
                }
                // Outside initial loading, a cancelled dialog falls back to the built-in
                // timetable, and the scenario is not passed on.
                if(!Loading) {
                    LoadTimeTableFromResource(null);
                    return;
                }
                // During initial loading, a cancelled dialog aborts the load with
                // USER_CANCEL_LOAD.
                throw new TimeTableException(USER_CANCEL_LOAD,
                                             TimeTableException.Type.Unknown);
            }
            else LoadTimeTableFromDisk(path, scenario);
            
        }
        /// <summary>
        /// Each Spur element names a spawn, an access and a latch track. The spawn and access
        /// tracks are linked to each other on the side given by the spawn track's SpawnDirection,
        /// and the spur is attached to the latch track.
        /// </summary>
        private void LoadSpurs() {
            spurs = new List<Spur>();
            string spursXML = "";
            try {
                spursXML = rmPanel.GetString("spurs");
                XmlDataDocument spursDoc = new XmlDataDocument();
                // An empty or missing resource leaves the document empty, so no Spur elements are
                // found and the list stays empty.
                if(!string.IsNullOrEmpty(spursXML))
                    spursDoc.LoadXml(spursXML);

                XmlNodeList spursNList = spursDoc.GetElementsByTagName("Spur");
                foreach(XmlNode spurNode in spursNList) {
                    string name = spurNode.Attributes["name"].Value;
                    string description = spurNode.Attributes["description"].Value;
                    string spawn = spurNode.Attributes["spawn"].Value;
                    string access = spurNode.Attributes["access"].Value;
                    string latch = spurNode.Attributes["latch"].Value;
                    // A description with no matching track gives null, which fails when the spur
                    // is assigned just below. The catch then shows the error and stops the
                    // remaining spurs, while spurs already added are kept.
                    Track spawnTrack = TrackByDescription(spawn);
                    Track accessTrack = TrackByDescription(access);
                    Track latchTrack = TrackByDescription(latch);
                    Spur spur = new Spur(name, description, spawnTrack, accessTrack, latchTrack);
                    spawnTrack.Spur = spur;
                    accessTrack.Spur = spur;
                    // With SpawnDirection Left, spawn.Left becomes the access track and
                    // access.Right becomes the spawn track. Any other direction links neither
                    // track.
                    if(spawnTrack.SpawnDirection == Direction.Left) {
                        spawnTrack.Left = accessTrack;
                        accessTrack.Right = spawnTrack;
                    } else if (spawnTrack.SpawnDirection == Direction.Right) {
                        spawnTrack.Right = accessTrack;
                        accessTrack.Left = spawnTrack;
                    }
                    // The latch track receives the spur on the side opposite the spawn direction:
                    // Left sets SpurRight, and Right sets SpurLeft.
                    if(spawnTrack.SpawnDirection == Direction.Left) {
                        latchTrack.SpurRight = spur;
                    } else if(spawnTrack.SpawnDirection == Direction.Right) {
                        latchTrack.SpurLeft = spur;
                    }

                    spurs.Add(spur);
                }
            }
            catch(Exception e) {
                MessageBox.Show("Spur load error: \r\n" + e.ToString());
            
            }
        }
        /// <summary>
        /// Each NStack element gives a name, friendly names in English, Dutch and German, a manager
        /// type, a driverManaged flag and a direction. Its Track children become member tracks, and
        /// its Access children become entry points with optional priorities.
        /// </summary>
        public void LoadNetworkStacks() {
            NetworkStacks = new List<NetworkStack>();
            string stacks = "";
            try {
                stacks = rmPanel.GetString("networkStacks");
                XmlDataDocument stackDoc = new XmlDataDocument();
                if(!string.IsNullOrEmpty(stacks))
                    stackDoc.LoadXml(stacks);

                XmlNodeList stackList = stackDoc.GetElementsByTagName("NStack");
                foreach(XmlNode stack in stackList) {
                    XmlElement ele = stack as XmlElement;
                    string name = stack.Attributes["name"].Value;
                    string friendlyEN = stack.Attributes["friendlyEN"].Value;
                    string friendlyNL = stack.Attributes["friendlyNL"].Value;
                    string friendlyDE = stack.Attributes["friendlyDE"].Value;
                    string manager = stack.Attributes["managertype"].Value;
                    string driverManaged = stack.Attributes["driverManaged"].Value;
                    string direction = stack.Attributes["direction"].Value;
                    
                    // Friendly names are keyed by two-letter language codes en, nl and de. All
                    // three attributes are required.
                    Dictionary<string, string> localizedFriendlyNames = new Dictionary<string,string>();
                    localizedFriendlyNames.Add("en", friendlyEN);
                    localizedFriendlyNames.Add("nl", friendlyNL);
                    localizedFriendlyNames.Add("de", friendlyDE);

                    NetworkStack.ManagerType type =
                        (NetworkStack.ManagerType) Enum.Parse(typeof (NetworkStack.ManagerType), manager, true);
                    bool dManaged = false;
                    // bool.TryParse accepts only true or false, in any letter case. Values such as
                    // 1 or yes cause this exception.
                    if(bool.TryParse(driverManaged, out dManaged) == false) {
                        throw new Exception(string.Format("Network Stack {0} has bogus driverManaged value.  Should be an boolean.", name));
                    }
                    Direction dir = (Direction) Enum.Parse(typeof (Direction), direction, true);

                    NetworkStack nstack = new NetworkStack (this, name, dir, localizedFriendlyNames, type, dManaged);
                    /* add tracks */
                    var memberNodes = ele.GetElementsByTagName("Track");
                    var accessNodes = ele.GetElementsByTagName("Access");
                    foreach(XmlNode memberNode in memberNodes) {
                        var trackName = memberNode.Attributes["name"].Value;
                        var member = TrackByDescription(trackName);
                        if(member != null) {
                            // Each track is tagged with its stack before the next member is
                            // checked. If a later member is unknown, the stack is never added to
                            // NetworkStacks, but tracks tagged earlier keep their
                            // MemberOfNetworkStack value.
                            member.MemberOfNetworkStack = nstack;
                            nstack.AddTrack(member);
                        } else {
                            throw new Exception(string.Format("Network Stack {0} references track '{1}' which does not exist.", name, trackName));
                        }
                    }
                    /* add access nodes */
                    foreach(XmlNode accessNode in accessNodes) {
                        XmlElement eleAccess = accessNode as XmlElement;
                        var trackName = accessNode.Attributes["name"].Value;
                        // Both priorities default to 0 when their attribute is absent. A present
                        // but non-integer value throws.
                        int prioAccepting = 0;
                        int prioSending = 0;
                        if(eleAccess.HasAttribute("prioAccepting")) {
                            if(int.TryParse(eleAccess.Attributes["prioAccepting"].Value, out prioAccepting) == false) {
                                throw new Exception(string.Format("Network Stack {0} has bogus prioAccepting value.  Should be an integer.", name));
                            }
                        }
                        if(eleAccess.HasAttribute("prioSending")) {
                            if(int.TryParse(eleAccess.Attributes["prioSending"].Value, out prioSending) == false) {
                                throw new Exception(string.Format("Network Stack {0} has bogus prioSending value.  Should be an integer.", name));
                            }

                        }
                        var track = TrackByDescription(trackName);
                        if(track != null) {
                            nstack.AddAccess(track, prioSending, prioAccepting);
                        } else {
                            throw new Exception(string.Format("Network Stack {0} has a bogus access track '{1}'!", name, trackName));
                        }
                    }
                    // A stack is added only after all its members and access tracks have resolved.
                    // The first failure stops the loop, and stacks added earlier stay in the list.
                    NetworkStacks.Add(nstack);
                }
            } catch(Exception e) {
                MessageBox.Show("Network stack load error: \r\n" + e.ToString());
            }
        }
        /// <summary>
        /// Each Stack element becomes a SpawnStack. It is linked to its access and spawn tracks, an
        /// optional catenary group, coop button, announce button, lock and helpers, and then handed
        /// to the route network when one exists.
        /// </summary>
        private void LoadStacks() {
            spawnStacks = new List<SpawnStack>();
            string stacks = "";
            try {
                stacks = rmPanel.GetString("stacks");
                XmlDataDocument stackDoc = new XmlDataDocument();
                if(!string.IsNullOrEmpty(stacks))
                    stackDoc.LoadXml(stacks);

                XmlNodeList stackList =
                    stackDoc.GetElementsByTagName("Stack");
                foreach(XmlNode stack in stackList) {
                    XmlElement ele = stack as XmlElement;
                    string name = stack.Attributes["name"].Value;
                    string friendly = stack.Attributes["friendly"].Value;
                    string spawn = stack.Attributes["spawn"].Value;
                    string access = stack.Attributes["access"].Value;
                    string length = stack.Attributes["length"].Value;
                    string count = stack.Attributes["count"].Value;
                    string maxSpeed = stack.Attributes["maxSpeed"].Value;
                    string catenaryCount = stack.Attributes["catenaryCount"].Value;
                    // When the catenaryGroup attribute is absent, the catenary lookup below
                    // searches for this literal ID.
                    string catenaryGroupID = "<not defined>";
                    string manager = stack.Attributes["managertype"].Value;
                    string maxLength = stack.Attributes["maxLength"].Value;
                    if(ele.HasAttribute("catenaryGroup")) {
                        catenaryGroupID =
                            stack.Attributes["catenaryGroup"].Value;
                    }
                    Track accessTrack = TrackByDescription(access);
                    Track spawnTrack = TrackByDescription(spawn);
                    // Convert.ToInt32 throws FormatException on non-numeric text, which the outer
                    // catch turns into a message box.
                    int stackLen = Convert.ToInt32(length);
                    int cntTrains = Convert.ToInt32(count);
                    int catCount = Convert.ToInt32(catenaryCount);
                    int iMaxSpeed = Convert.ToInt32(maxSpeed);
                    int iMaxLength = Convert.ToInt32(maxLength);
                    CatenaryGroup catenaryGroup = null;
                    bool waitForSignal = false;
                    bool restrictIncoming = false;
                    CoopButton cButton = null;
                    AnnounceButton announceButton = null;

                    // A group is searched for only when catenaryCount is positive. Find returns
                    // null when no group has a matching ID.
                    if (catCount > 0) {
                        catenaryGroup =
                            catenaryGroups.Find(
                                                delegate(CatenaryGroup
                                                             group) {
                                                    return
                                                        group.ID ==
                                                        catenaryGroupID;
                                                }
                                );
                    }
                    if(ele.HasAttribute("waitForSignal"))
                        waitForSignal = Common.Helpers.Conversion.StringToBool(ele.Attributes["waitForSignal"].Value);
                    if(ele.HasAttribute("restrictIncoming"))
                        restrictIncoming = Common.Helpers.Conversion.StringToBool(ele.Attributes["restrictIncoming"].Value);
                    if(ele.HasAttribute("coopButton")) {
                       var coopButton = ele.Attributes["coopButton"].Value.Trim();
                       // A blank coopButton attribute is treated as if it were absent.
                       if(!string.IsNullOrEmpty(coopButton)) {
                           cButton = coopButtons.Find(delegate(CoopButton b) { return b.ID == coopButton; });
                       }
                    }
                    
                    if(ele.HasAttribute("announceButtonTrack")) {
                        var aButton = ele.Attributes["announceButtonTrack"].
                            Value.Trim();
                        if(!string.IsNullOrEmpty(aButton)) {
                            // Announce buttons are matched by the description of their track, not
                            // by an ID. The first match wins.
                            announceButton = announcebuttons.Find(
                                    delegate(
                                        AnnounceButton ab) {
                                        return
                                            ab.Track.
                                                Description ==
                                            aButton;
                                    });
                        }
                    }

                    GLock slock = null;
                    if(ele.HasAttribute("lock"))
                        slock =
                            GetGLockByID(ele.Attributes["lock"].Value);

                    // The manager type is trimmed and parsed case-insensitively, so " spawn " and
                    // Spawn would both parse the same way.
                    SpawnStack.ManagerType type =
                        (SpawnStack.ManagerType)
                        Enum.Parse(typeof (SpawnStack.ManagerType),
                                   manager.Trim(), true);
                    SpawnStack spawnStack =
                        new SpawnStack(name, friendly, accessTrack,
                                                 spawnTrack, stackLen,
                                                 iMaxSpeed, cntTrains,
                                                 catCount, catenaryGroup, restrictIncoming,
                                                 waitForSignal, cButton, announceButton, type, iMaxLength);
                    spawnStack.SwitchLock = slock;
                    // Links the coop button back to its stack, so the two refer to each other.
                    if (cButton != null)
                        cButton.Stack = spawnStack;
                    // Stacks without an entry in stackHelpers get an empty list, so Helpers is
                    // never null after loading.
                    if(stackHelpers.ContainsKey(name))
                        spawnStack.Helpers = stackHelpers[name];
                    else
                        spawnStack.Helpers =
                            new List<StackHelper>();
                    spawnStacks.Add(spawnStack);
                    // Route generation for the stack is skipped when no route list or network has
                    // been built yet.
                    if(routeList != null && routeList.network != null)
                        routeList.
                            network.
                            GenerateStack(spawnStack);
                }
            } catch(Exception e) {
                MessageBox.Show("Stack load error: \r\n" + e.ToString());
                
            }
        }
        #endregion
        public int CurrentExpertLevel { get; set; }
        public TrackAliases TrackAliases { get; set; }
        # region Public Variables
        public Icon ParentIcon { get; set; }
        /// <summary>
        /// Replaced with a new list each time LoadNetworkStacks runs. The private setter keeps
        /// other classes from swapping it out.
        /// </summary>
        public List<NetworkStack> NetworkStacks { get; private set; }

        #endregion
    }
}
