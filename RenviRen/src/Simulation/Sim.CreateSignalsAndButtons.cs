/*
 * Builds the panel's interactive objects from comma-separated text resources in rmPanel: signals,
 * end buttons, send, coop and announcement buttons, shared lights and track mirrors, plus the XML
 * steering data that gives signals their automatic routes. Each row becomes one object. The object
 * is wired to this class's event handlers and added to the matching list. Buttons also get a hit
 * rectangle in hitpoints and, when the bloom flags allow, a bloom entry. LoadSteering, the
 * announcement buttons, shared lights and mirrors look up existing signals, end buttons and tracks
 * by name, so those objects must already exist when they run. Scenario danger labels and locks are
 * applied while objects are created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Windows.Forms;
using System.Resources;
using Common.Helpers;
using Common.Parsing;
using Common.Debug;
using RenviRen.Infrastructure;
using RenviRen.UI;
using RenviRen.UI.Buttons;
using RenviRen.UI.Enhancements;
using System.Xml;

namespace RenviRen.Simulation
{
    public partial class Sim
    {
        /// <summary>
        /// Parses one row per signal. Column 0 names the load type, 1–2 give the location and 3 the
        /// orientation code, which becomes Signal.SignalType. Column 5 is the resource name suffix.
        /// The type and the permissive test choose one of three constructions: a plain Signal, a
        /// VCVLSignal or a BlockSignal. Each construction reads its own column layout. After that,
        /// every signal gets the shared handlers and is added to signals.
        /// </summary>
        private void CreateSignals()
        {
            // Both dictionaries keep raw column text per signal; nothing in this method resolves
            // the track names they hold.
            permissiveTrackData = new Dictionary<Signal, string[]>();
            heavySignalData = new Dictionary<Signal, string>();

            if (debug && console != null)
            {
                console.Write("Creating Signals...", Severity.DEBUG);
            }
            
            activeSignals = new List<Signal>();
            signals = new List<Signal>();

            // Rows may be stored under "signalbuttons" or, if that resource is absent, under
            // "startbuttons".
            string sSigBtns = (string)this.rmPanel.GetObject("signalbuttons");
            if (sSigBtns == null)
            {
                sSigBtns = (string)this.rmPanel.GetObject("startbuttons");
            }
            var signalInfo = Parser.ParseCommaSeparatedResource(sSigBtns);
            char[] trimTokens ={ '"' };
            string partialResCode;
            foreach (List<string> parts in signalInfo)
            {
                partialResCode = string.Empty;
                string resourceCode = string.Empty;
                // Enum.Parse is case-sensitive and accepts either a member name or a numeric
                // string, and it throws on anything else, so an unknown type aborts the whole
                // load.
                SignalTypeOnLoad sigTypeOnLoad = (SignalTypeOnLoad)Enum.Parse(typeof(SignalTypeOnLoad), parts[0].Trim());

                // The load type only chooses a prefix for the resource code; none and any unlisted
                // value leave the prefix empty.
                switch (sigTypeOnLoad)
                {
                    case SignalTypeOnLoad.DEMain:
                        partialResCode = "DM_";
                        break;
                    case SignalTypeOnLoad.DEMainPermissive:
                        partialResCode = "DM_P_";
                        break;
                    case SignalTypeOnLoad.DEMainAutomated:
                        partialResCode = "DM_A_";
                        break;
                    case SignalTypeOnLoad.DEMainAutomatedPermissive:
                        partialResCode = "DM_A_P_";
                        break;
                    case SignalTypeOnLoad.DEShunt:
                        partialResCode = "DS_";
                        break;
                    case SignalTypeOnLoad.DEShuntAutomated:
                        partialResCode = "DS_A_";
                        break;
                    case SignalTypeOnLoad.DECombined:
                        partialResCode = "DC_";
                        break;
                    case SignalTypeOnLoad.DECombinedPermissive:
                        partialResCode = "DC_P_";
                        break;
                    case SignalTypeOnLoad.DECombinedAutomated:
                        partialResCode = "DC_A_";
                        break;
                    case SignalTypeOnLoad.DECombinedAutomatedPermissive:
                        partialResCode = "DC_A_P_";
                        break;
                    case SignalTypeOnLoad.DEShuntMain:
                        partialResCode = "DZ_";
                        break;
                    case SignalTypeOnLoad.none:
                    default:
                        break;
                }

                // "L" maps to 1 and "R" to 0; any other text must be an integer, which is used as
                // the SignalType value directly. For example, "L" gives (Signal.SignalType)1.
                string orientationString = parts[3].Trim();
                int orientation = int.MinValue;

                if (orientationString == "L")
                {
                    orientation = 1;
                }
                else
                {
                    if (orientationString == "R")
                    {
                        orientation = 0;
                    }
                    else
                    {
                        orientation = Convert.ToInt32(orientationString);
                    }
                }

                bool permissive = false;
                resourceCode = partialResCode + parts[5].Trim(trimTokens);
                // The test looks at the whole code, prefix plus column 5. So the DM_P_, DM_A_P_,
                // DC_P_ and DC_A_P_ prefixes make the signal permissive, and so does any column-5
                // name that contains "P_".
                if (resourceCode.Contains("P_")) permissive = true;
                Signal.SignalType sigType = (Signal.SignalType)orientation;
                Signal newSignal = null;
                if (sigType != Signal.SignalType.VCVL && sigType != Signal.SignalType.VCVLInvisible && !permissive)
                {
                    // Only the exact text "1" turns on heavy control.
                    bool controllHeavy = parts[8].Trim() == "1" ? true : false;
                    bool hasSwitch = false;
                    bool isStartOnly = false;
                    // Column 17 selects the button style: 1 means no switch, 2 means a switch used
                    // only as a start, and every other value means a normal switch.
                    int switchType = Convert.ToInt32(parts[17]);
                    switch (switchType)
                    {
                        case 1: 
                            hasSwitch = false; 
                            break;
                        case 2: 
                            isStartOnly = true; 
                            hasSwitch = true; 
                            break;
                        default: 
                            hasSwitch = true; 
                            break;
                    }
                    // Columns 12–14, 16, 18 and 19 plus the MAXFAILUREOFFSET column are passed
                    // straight through. Columns 4, 18 and 19 must be integers, and
                    // Convert.ToBoolean turns any non-zero value into true.
                    newSignal = new Signal(0, new Point(Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2])), sigType, Convert.ToBoolean(Convert.ToInt32(parts[4])), hasSwitch, isStartOnly, resourceCode, (DangerLabel.OrientationType)Convert.ToInt32(parts[6].Trim(trimTokens)), Convert.ToDouble(parts[7]), controllHeavy, rmSystem, soundTree, Convert.ToInt32(parts[12]), Convert.ToInt32(parts[13]), Convert.ToInt32(parts[14]), Convert.ToInt32(parts[MAXFAILUREOFFSET]), Convert.ToInt32(parts[16]), Convert.ToBoolean(Convert.ToInt32(parts[18])), Convert.ToBoolean(Convert.ToInt32(parts[19])));

                    // An empty column 9 means the signal has no heavy tracks, so no entry is
                    // stored.
                    string heavyTracks = parts[9].Trim(trimTokens);
                    if (heavyTracks.Length > 0)
                    {
                        heavySignalData.Add(newSignal, heavyTracks);
                    }

                    newSignal.SignalTypeDescription = parts[20].Trim(trimTokens);

                    // Column 10 must be an integer. When it is non-zero, column 11 is split on '_'
                    // into the associated permissive track parts.
                    newSignal.IsPermissive = Convert.ToBoolean(Convert.ToInt32(parts[10]));
                    if (newSignal.IsPermissive)
                    {
                        char[] splitters = { '_' };
                        string[] associationData = parts[11].Trim(trimTokens).Split(splitters);

                        permissiveTrackData.Add(newSignal, associationData);
                    }
                    // These direction- and proceed-related handlers are attached only to full
                    // signals; VCVL and block signals get only the four common handlers further
                    // down.
                    newSignal.OnPress += new OnPress(signal_OnPress);
                    newSignal.OnPull += new OnPull(signal_OnPull);
                    newSignal.OnTurnDown += new OnTurnDown(signal_OnTurnDown);
                    newSignal.OnTurnUp += new OnTurnUp(signal_OnTurnUp);
                    newSignal.OnTurnNormal += new OnTurnNormal(signal_OnTurnNormal);
                    newSignal.OnTurnDownProceed += new OnTurnDownProceed(signal_OnTurnDownProceed);
                    newSignal.OnTurnUpProceed += new OnTurnUpProceed(signal_OnTurnUpProceed);
                    newSignal.OnTurnDownNormal += new OnNormalDown(signal_OnTurnDownNormal);
                    newSignal.OnTurnUpNormal += new OnNormalUp(signal_OnTurnUpNormal);
                    newSignal.onWarningChange += new OnWarningChange(signal_onWarningChange);
                    
                }
                else if (!permissive)
                {
                    // VCVL rows use a different layout: column 0 is passed as an int, so it must
                    // be numeric here, and columns 4–7 hold text, an int, a Direction and an int.
                    newSignal = new VCVLSignal(Convert.ToInt32(parts[0]), new Point(Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2])), sigType, parts[4].Trim(trimTokens), Convert.ToInt32(parts[5]), (Direction)Convert.ToInt32(parts[6]), this.rmSystem, this.soundTree, Convert.ToInt32(parts[7]));
                    if (sigType == Signal.SignalType.VCVL)
                    {
                        var size = new Size();
                        // The bitmap is loaded only to read its size and is disposed right away.
                        // It is loaded again for each visible VCVL signal.
                        if (this.Blooms[BloomDrawFlags.VCVLSignal])
                        {
                            using (var image = (Bitmap)this.rmSystem.GetObject(this.vcvlTree.GetString("VCVL", "Signal", "On")))
                            {
                                size = image.Size;
                            }

                            // Signals with a zero or negative coordinate get no bloom. The centre
                            // is the location plus half the image size with integer division; for
                            // example, (100,40) with a 21×10 image gives (110,45).
                            if (newSignal.Location.X > 0 && newSignal.Location.Y > 0)
                            {
                                var center = new Point(newSignal.Location.X + (size.Width / 2), newSignal.Location.Y + (size.Height / 2));
                                this.Blooms.AddBlooms(newSignal, new BloomRect(BloomRect.RectType.VCVLSignal, center));
                            }
                        }
                    }
                }
                else if (permissive)
                {
                    // Rows judged permissive by the resource code become block signals. This
                    // includes rows whose type is VCVL. The block signal reads its number from
                    // column 7, its Direction from column 6 and another int from column 12.
                    newSignal = new BlockSignal(0, new Point(Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2])), sigType, resourceCode, Convert.ToInt32(parts[7]), (Direction)Convert.ToInt32(parts[6]), this.rmSystem, this.soundTree, Convert.ToInt32(parts[12]));

                    string heavyTracks = parts[9].Trim(trimTokens);
                    if (heavyTracks.Length > 0)
                    {
                        heavySignalData.Add(newSignal, heavyTracks);
                    }
                }

                
                // These four handlers are attached to every signal, whichever branch built it.
                newSignal.OnProceed += new OnProceed(signal_OnProceed);
                newSignal.OnNormal += new OnNormal(signal_OnNormal);
                newSignal.OnActivated += new OnActivated(signal_OnActivated);
                newSignal.onDeserializeSignal += new OnDeserializeSignal(signal_onDeserializeSignal);

                signals.Add(newSignal);
                // Gives the signal a back-reference to this simulation.
                newSignal.simulation = this;

                // Apply the scenario's danger labels
                if (newSignal.Type != Signal.SignalType.VCVLInvisible &&
                    newSignal.Type != Signal.SignalType.VCVL &&
                    Scenario != null && Scenario.DangerLabels.startbuttons.Contains(newSignal.Description))
                {
                    // Danger labels are matched by Description against the scenario's start-button
                    // list and are never applied to VCVL types; locks from the scenario apply to
                    // every type.
                    newSignal.Warning();
                }

                if (Scenario != null && Scenario.LockedSignals.Contains(newSignal.Description))
                {
                    newSignal.ManualLocked = true;
                }
            }
        }

        /// <summary>
        /// Reads the "steering" XML resource and builds each signal's automatic-mode routes from
        /// its entry elements. Each route is keyed by steeringID and ends at exactly one end signal
        /// or one end button. A missing or empty resource makes this return without changes.
        /// Malformed XML and missing required attributes throw.
        /// </summary>
        private void LoadSteering()
        {
            string sSigBtns = (string)this.rmPanel.GetObject("steering");
            // The original parse error stays available as the InnerException of the exception
            // thrown below.
            XmlDataDocument xmlDoc = new XmlDataDocument();

            if (!string.IsNullOrEmpty(sSigBtns))
            {
                try
                {
                    xmlDoc.LoadXml(sSigBtns);
                }
                catch (Exception ex)
                {
                    throw new Exception("Steering code xml error.", ex);
                }
            }
            else
            {
                return;
            }

            Signal lastSignal = null;
            foreach (XmlElement signal in xmlDoc.GetElementsByTagName("Signal"))
            {
                if (!signal.HasAttribute("description"))
                {
                    throw new Exception("Steering number error: Signal 'description' attribute not found!");
                }

                // Signal and end-button names are resolved through SignalByName and
                // EndButtonByName, so the objects they look up must exist before this runs.
                Signal currentSignal = this.SignalByName(signal.Attributes["description"].Value);
                lastSignal = currentSignal;

                bool onByDefault = false;
                // The comparison ignores case, so "TRUE" also counts. Any other value, or a
                // missing attribute, leaves AutoModeActivated as it was.
                if (signal.HasAttribute("onByDefault") && signal.Attributes["onByDefault"].Value.ToLower() == "true")
                {
                    onByDefault = true;
                }
                if (onByDefault)
                {
                    currentSignal.AutoModeActivated = onByDefault;
                }
                
                // GetElementsByTagName searches all descendants, so entry elements nested at any
                // depth under this Signal are collected.
                foreach (XmlElement entry in signal.GetElementsByTagName("entry"))
                {
                    if (!entry.HasAttribute("steeringID"))
                    {
                        throw new Exception("Steering number error: entry 'steering' attribute not found!");
                    }

                    string steeringID = string.Empty;
                    Signal endSignal = null;
                    EndButton endButton = null;

                    steeringID = entry.Attributes["steeringID"].Value;

                    if (entry.HasAttribute("endSignal")) endSignal = this.SignalByName(entry.Attributes["endSignal"].Value);
                    if (entry.HasAttribute("endButton")) endButton = this.EndButtonByName(entry.Attributes["endButton"].Value);

                    // A route is added only when exactly one of the two targets was resolved.
                    // Entries naming both, neither, or a name that is not found are skipped
                    // without error. A repeated steeringID keeps the first route.
                    if ((endSignal == null) ^ (endButton == null))
                    {
                        if (!currentSignal.AutoModeRouteList.ContainsKey(steeringID))
                        {
                            currentSignal.AutoModeRouteList.Add(steeringID, new AutoModeRoute(steeringID, currentSignal, endSignal, endButton));
                        }
                    }
                }

                // Check for return to red
                int check = 0;
                // Walks the route list in enumeration order and counts the first route, then each
                // following route that shares its end signal or end button with it, stopping at
                // the first route that shares neither. For example, routes to S1, S1 and S2 leave
                // check at 2.
                var enumerator = lastSignal.AutoModeRouteList.GetEnumerator();
                AutoModeRoute firstRoute = null;
                while (enumerator.MoveNext())
                {
                    if (check == 0)
                    {
                        var route = enumerator.Current;
                        firstRoute = route.Value;
                        check++;
                        continue;
                    }
                    else
                    {
                        if (firstRoute.EndSignal == enumerator.Current.Value.EndSignal || firstRoute.EndButton == enumerator.Current.Value.EndButton)
                        {
                            check++;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // The flag is set only when this run of matching routes counts exactly nine.
                if (check == 9)
                {
                    lastSignal.AutoModeSignalWithSingleTarget = true;
                }
            }
        }

        /// <summary>
        /// Each coop row holds x, y and a name. Every button is subscribed to coopButtonChange,
        /// stored in coopButtons, and registered in hitpoints under its clickable rectangle.
        /// </summary>
        private void CreateCoopButtons()
        {
            if (debug && console != null)
            {
                console.Write("Creating Coop Buttons...", Severity.DEBUG);
            }

            this.coopButtons = new List<CoopButton>();

            List<List<string>> AnnouncementInformation = Parser.ParseCommaSeparatedResource((string)this.rmPanel.GetObject("coopbuttons"));
            Size s = Size.Empty;

            foreach (List<string> list in AnnouncementInformation)
            {
                string name = list[2].Trim();
                int x = Convert.ToInt32(list[0]);
                int y = Convert.ToInt32(list[1]);

                CoopButton button = new CoopButton(name, new Point(x, y), this);
                button.onChange += new CoopButtonChange(coopButtonChange);

                // The bitmap size for the first button's state is read once and reused as the
                // hit-rectangle size for every later button.
                if (s.IsEmpty)
                {
                    using (Bitmap b = (Bitmap)this.rmSystem.GetObject(this.coopButtonTree.GetString("CoopButton", button.ButtonState.ToString())))
                    {
                        s = b.Size;
                    }
                }

                this.hitpoints.Add(new Rectangle(button.Location, s), button);
                this.coopButtons.Add(button);
            }
        }

        /// <summary>
        /// Builds end buttons from the "endbuttons" rows. Each button gets its row index as its
        /// number. An orientation code from column 3 picks its ButtonType and direction. Unlike the
        /// other button kinds, end buttons are not added to hitpoints here.
        /// </summary>
        private void CreateEndButtons()
        {
            if (debug && console != null)
            {
                console.Write("Creating End Buttons...", Severity.DEBUG);
            }

            endbuttons = new List<EndButton>();

            string sEndBtns = (string)this.rmPanel.GetObject("endbuttons");
            var endButtonInfo = Parser.ParseCommaSeparatedResource(sEndBtns);
            char[] trimTokens = { '"' };
            int i = 0;

            foreach (List<string> parts in endButtonInfo)
            {
                // Column 5 is the friendly name; columns 4 and 6 must be integers.
                EndButton newEndBtn = new EndButton(i, parts[5].Trim(trimTokens), new Point(Convert.ToInt32(parts[1]), Convert.ToInt32(parts[2])), Convert.ToBoolean(Convert.ToInt32(parts[4])), (DangerLabel.OrientationType)Convert.ToInt32(parts[6]), this.rmSystem, this.soundTree, RandomProvider);
                i++;
                newEndBtn.onWarningChange += new OnEndButtonWarningChange(endbutton_onWarningChange);

                // The same text-to-code mapping as for signals: "L" becomes 1, "R" becomes 0, and
                // anything else is parsed as an integer.
                string orientationString = parts[3].Trim();
                int orientation = int.MinValue;

                if (orientationString == "L")
                {
                    orientation = 1;
                }
                else
                {
                    if (orientationString == "R")
                    {
                        orientation = 0;
                    }
                    else
                    {
                        orientation = Convert.ToInt32(orientationString);
                    }
                }

                // Each listed code fixes both the colour/shape type and the facing direction. For
                // example, "L" (1) gives Black facing Right and 103 gives BlueUp facing Right.
                // Codes not listed leave both properties at whatever the constructor set.
                switch (orientation)
                {
                    case 0:
                        newEndBtn.ButtonType = EndButton.Type.Black;
                        newEndBtn.direction = EndButton.Direction.Left;
                        break;
                    case 1:
                        newEndBtn.ButtonType = EndButton.Type.Black;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 2:
                        newEndBtn.ButtonType = EndButton.Type.BlackDown;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 3:
                        newEndBtn.ButtonType = EndButton.Type.BlackDown;
                        newEndBtn.direction = EndButton.Direction.Left;
                        break;
                    case 4:
                        newEndBtn.ButtonType = EndButton.Type.BlackUp;
                        newEndBtn.direction = EndButton.Direction.Left;
                        break;
                    case 5:
                        newEndBtn.ButtonType = EndButton.Type.BlackUp;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 14:
                        newEndBtn.ButtonType = EndButton.Type.Black45Down;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 15:
                        newEndBtn.ButtonType = EndButton.Type.Black45Up;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 100:
                        newEndBtn.ButtonType = EndButton.Type.Blue;
                        newEndBtn.direction = EndButton.Direction.Left;
                        break;
                    case 101:
                        newEndBtn.ButtonType = EndButton.Type.Blue;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 102:
                        newEndBtn.ButtonType = EndButton.Type.Red;
                        newEndBtn.direction = EndButton.Direction.Left;
                        break;
                    case 103:
                        newEndBtn.ButtonType = EndButton.Type.BlueUp;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 104:
                        newEndBtn.ButtonType = EndButton.Type.RedUp;
                        newEndBtn.direction = EndButton.Direction.Left;
                        break;
                    case 105:
                        newEndBtn.ButtonType = EndButton.Type.RedDown;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 106:
                        newEndBtn.ButtonType = EndButton.Type.Red;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 107:
                        newEndBtn.ButtonType = EndButton.Type.BlackVertDown;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 108:
                        newEndBtn.ButtonType = EndButton.Type.BlackVertDown;
                        newEndBtn.direction = EndButton.Direction.Left;
                        break;
                    case 109:
                        newEndBtn.ButtonType = EndButton.Type.BlueVertDown;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 110:
                        newEndBtn.ButtonType = EndButton.Type.BlueVertDown;
                        newEndBtn.direction = EndButton.Direction.Left;
                        break;
                    case 111:
                        newEndBtn.ButtonType = EndButton.Type.BlueUp60;
                        newEndBtn.direction = EndButton.Direction.Left;
                        break;
                    case 112:
                        newEndBtn.ButtonType = EndButton.Type.BlueUp60;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 113:
                        newEndBtn.ButtonType = EndButton.Type.BlueDown60;
                        newEndBtn.direction = EndButton.Direction.Right;
                        break;
                    case 114:
                        newEndBtn.ButtonType = EndButton.Type.BlueDown60;
                        newEndBtn.direction = EndButton.Direction.Left;
                        break;
                    default:
                        break;
                }
                newEndBtn.onPress += new OnEndButtonPress(endbutton_onPress);
                newEndBtn.onPressPrevent += new OnEndButtonPressPrevent(endbutton_onPressPrevent);

                endbuttons.Add(newEndBtn);

                // Scenario danger labels and danger hooks are matched separately by FriendlyName,
                // so one button can get both.
                if (this.Scenario != null)
                {
                    if (Scenario.DangerLabels.endButtonLabels.Contains(newEndBtn.FriendlyName))
                    {
                        newEndBtn.AddDangerLabel();
                    }
                    if (Scenario.DangerLabels.endButtonHooks.Contains(newEndBtn.FriendlyName))
                    {
                        newEndBtn.AddDangerHook();
                    }
                }
            }
        }

        /// <summary>
        /// Each send-button row holds x, y, a type name, a display name and a resource code. The
        /// resource code is split on '_' into parts that go to the constructor. The button is wired
        /// to the down and up handlers and registered for hit testing.
        /// </summary>
        private void CreateSendButtons()
        {
            if (debug && console != null)
            {
                console.Write("Creating Send Buttons...", Severity.DEBUG);
            }

            this.sendbuttons = new List<SendButton>();

            string sSendBtns = (string)this.rmPanel.GetObject("sendbuttons");
            var sendButtonInfo = Parser.ParseCommaSeparatedResource(sSendBtns);
            char[] trimTokens = { '"' };
            Size s = Size.Empty;

            foreach (List<string> parts in sendButtonInfo)
            {
                string resName = parts[4].Trim(trimTokens);
                char[] splitTokens = { '_' };
                string[] item = resName.Split(splitTokens);
                // The type column is not trimmed and Enum.Parse is case-sensitive here, so
                // surrounding spaces or a different case make the parse throw.
                SendButton.Type t = (SendButton.Type)Enum.Parse(typeof(SendButton.Type), parts[2]);
                SendButton newSendButton = new SendButton(parts[3].Trim(trimTokens), t, new Point(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1])), item, this.rmSystem, this.soundTree);
                newSendButton.OnDown += new SendButtonDown(sendbutton_OnDown);
                newSendButton.OnUp += new SendButtonUp(sendbutton_OnUp);
                this.sendbuttons.Add(newSendButton);

                // As with coop buttons, the first button's bitmap size is used for every hit
                // rectangle.
                if (s.IsEmpty)
                {
                    using (Bitmap b = (Bitmap)this.rmSystem.GetObject(this.sendButtonTree.GetString("SendButton", newSendButton.state.ToString())))
                    {
                        s = b.Size;
                    }
                }

                this.hitpoints.Add(new Rectangle(newSendButton.Location, s), newSendButton);
            }
        }

        /// <summary>
        /// Announcement rows come in two kinds, told apart by location. A location of (-1,-1) marks
        /// a row that only sets up a directional announcement on a track. Any other location
        /// creates a clickable AnnounceButton with a hit rectangle and an optional bloom.
        /// </summary>
        private void CreateAnnounceButtons()
        {
            if (debug && console != null)
            {
                console.Write("Creating Announcement Buttons...", Severity.DEBUG);
            }

            this.announcebuttons = new List<AnnounceButton>();

            var announcementInformation = Parser.ParseCommaSeparatedResource((string)this.rmPanel.GetObject("announcementbuttons"));
            char[] trimTokens = { '"' };
            Size s = Size.Empty;

            foreach (List<string> list in announcementInformation)
            {
                Point loc = new Point(Convert.ToInt32(list[0]), Convert.ToInt32(list[1]));
                // Track-only rows hold the Direction in column 2 and the track description in
                // column 3.
                if (loc.X == -1 && loc.Y == -1)
                {
                    Direction dir = (Direction)Convert.ToInt32(list[2]);
                    string trackdesc = list[3].Trim(trimTokens);
                    Track track = this.TrackByDescription(trackdesc); // Track that will cause the announcement
                    if (track == null)
                    {
                        // A missing track shows a message box, and loading continues with the next
                        // row.
                        MessageBox.Show("Announcement track " + trackdesc + " does not exist!");
                    }
                    else
                    {
                        track.SetupDirectionalAnnouncement(dir);
                        track.onDirectionTrackOccupyAnnounce += new OnDirectionalTrackOccupyAnnounce(t_onDirectionTrackOccupyAnnounce);
                    }
                }
                else
                {
                    // Button rows hold the track in column 2, the Direction in column 3, the
                    // signal in column 4, a second track in column 5 and untrimmed text in column
                    // 6. Lookups that find nothing are passed on as they are.
                    int dir = Convert.ToInt32(list[3]);

                    string text = list[6];
                    AnnounceButton announce = new AnnounceButton(loc, (Direction)dir, this.TrackByDescription(list[2].Trim(trimTokens)), this.SignalByName(list[4].Trim(trimTokens)), this.TrackByDescription(list[5].Trim(trimTokens)), text);
                    this.announcebuttons.Add(announce);
                    announce.onStateChange += new AnnounceButton.OnAnnounceButtonStateChange(this.announcebutton_onStateChange);

                    if (s.IsEmpty)
                    {
                        using (Bitmap b = (Bitmap)this.rmSystem.GetObject(this.announceTree.GetString("AnnounceButton", announce.State.ToString())))
                        {
                            s = b.Size;
                        }
                    }

                    this.hitpoints.Add(new Rectangle(announce.Location, s), announce);

                    if (this.Blooms[BloomDrawFlags.AnnButton])
                    {
                        this.Blooms.AddBloom(announce);
                    }
                }
            }
        }

        /// <summary>
        /// Creates lights that stand for a group of tracks. Each track named in a row is marked
        /// shared and loses its own bloom; when track blooms are enabled, the light gets a single
        /// bloom instead. Any exception, including a missing resource or an unknown track, ends
        /// loading at that row. The lights added so far are kept.
        /// </summary>
        private void CreateSharedLights()
        {
            string sLights = "";
            char[] trimTokens = { '"' };
            char[] splitTokens = { ';' };
            SharedLights = new List<SharedLight>();

            try
            {
                sLights = (string)this.rmPanel.GetObject("sharedlights");
                var lightsInfo = Parser.ParseCommaSeparatedResource(sLights);
                foreach (List<string> list in lightsInfo)
                {
                    string name = list[0].Trim(trimTokens);
                    string description = list[1].Trim(trimTokens);
                    int x = Convert.ToInt32(list[2]);
                    int y = Convert.ToInt32(list[3]);
                    // The kind name is parsed ignoring case, after stripping quotes.
                    SharedLight.Kind kind = (SharedLight.Kind)Enum.Parse(typeof(SharedLight.Kind), list[4].Trim(trimTokens), true);
                    Point location = new Point(x, y);
                    // Column 5 lists track descriptions separated by ';'. Empty entries are
                    // dropped, so "T1;;T2;" yields two tracks.
                    string[] tracksString = list[5].Trim(trimTokens).Split(splitTokens, StringSplitOptions.RemoveEmptyEntries);
                    var tracksList = new List<Track>();
                    foreach (string track in tracksString)
                    {
                        Track t = this.TrackByDescription(track);
                        if (t == null)
                        {
                            throw new Exception("Track '" + track + "' not found while loading shared lights!");
                        }
                        else
                        {
                            t.IsShared = true;
                            tracksList.Add(t);
                            // The track's own bloom is removed so that only the shared light's
                            // bloom is drawn for it.
                            Blooms.Remove(t);
                        }
                    }

                    SharedLight l = new SharedLight(name, description, location, kind, tracksList);
                    l.onOccupationChange += new SharedLightOccupationChange(SharedLightOccChange);

                    SharedLights.Add(l);

                    // Only the normal and VCVLSwitch kinds get a bloom; any other kind is created
                    // without one. Each kind's centre uses its own bitmap size.
                    if (this.Blooms[BloomDrawFlags.Track])
                    {
                        if (kind == SharedLight.Kind.normal)
                        {
                            this.Blooms.AddBlooms(l, 
                                new BloomRect(BloomRect.RectType.SharedNormalLight, 
                                ComputeCenter(location, GetBitmapSize(trackTree, "Track", "Occupied"))));
                        }
                        else if (kind == SharedLight.Kind.VCVLSwitch)
                        {
                            this.Blooms.AddBlooms(l, 
                                new BloomRect(BloomRect.RectType.SharedVCVLSwitchLight, 
                                ComputeCenter(location, GetBitmapSize(vcvlTree, "VCVL", "SwitchOcc"))));
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Each mirror row begins with a track description, followed by groups of three values:
        /// mirror type, x and y. Rows for unknown tracks are skipped. An exception ends mirror
        /// loading at that row.
        /// </summary>
        private void CreateMirrors()
        {
            string sMirrors = "";
            char[] trimTokens = { '"' };
            try
            {
                sMirrors = (string)this.rmPanel.GetObject("mirrors");
                var mirrorsInfo = Parser.ParseCommaSeparatedResource(sMirrors);
                // The occupied-track bitmap size is read once and used to centre every mirror
                // bloom.
                Size trackSize = GetBitmapSize(this.trackTree, "Track", "Occupied");
                foreach (List<string> list in mirrorsInfo)
                {
                    string trackdesc = list[0].Trim(trimTokens);
                    Track track = this.TrackByDescription(trackdesc);

                    if (track != null)
                    {
                        List<BloomRect> blooms = new List<BloomRect>();
                        // Steps through the three-value groups. For example, "T1",1,10,20,2,30,40
                        // adds a type-1 mirror at (10,20) and a type-2 mirror at (30,40). A
                        // trailing group with fewer than three values throws and ends loading at
                        // that point.
                        for (int i = 1; i < list.Count; i+=3)
                        {
                            Track.MirrorType m = (Track.MirrorType)Convert.ToInt32(list[i]);
                            int x = Convert.ToInt32(list[i + 1]);
                            int y = Convert.ToInt32(list[i + 2]);
                            Point loc = new Point(x, y);
                            track.AddMirror(m, loc);
                            if (this.Blooms[BloomDrawFlags.Track])
                            {
                                blooms.Add(
                                    new BloomRect(BloomRect.RectType.TrackMirrors, 
                                        ComputeCenter(loc, trackSize)));
                            }

                        }

                        if (this.Blooms[BloomDrawFlags.Track])
                        {
                            // All of a track's mirror blooms are added in one call, keyed by the
                            // track's Mirrors collection.
                            this.Blooms.AddBlooms(track.Mirrors, blooms.ToArray());
                        }
                    }

                }
            }
            catch { }
        }
    }
}
