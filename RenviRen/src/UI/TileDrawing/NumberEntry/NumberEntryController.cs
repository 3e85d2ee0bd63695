/*
 * Drives an on-screen number-entry control panel for an interlocking simulation. It draws a vector
 * graphic into a scaled bitmap, tracks which panel buttons are pressed, and keeps a six-digit
 * entry field plus a stack of memory registers. Mouse clicks, numpad keys and arrow/modifier keys
 * all feed one dispatcher, ExecuteActions, which reads the entered digits as one three-digit
 * element number or two of them, and runs switch, signal, track, crossing, route and memory
 * operations on the simulation. A 200 ms UI timer drives lamp blinking, register compaction and
 * keypad highlight expiry. The simulation clock clears pressed and confirmed buttons once their
 * delay runs out. Every state change ends in Update, which redraws the bitmap and raises
 * onViewChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using Common.Helpers;
using RenviRen.UI.TileDrawing.GroupButtons;
using RenviRen.Interlocking;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Crossings;
using RenviRen.UI.Buttons;
using Common.TileTypes;
using System.Globalization;
using System.Drawing.Drawing2D;
using Common.VectorUI.Elements;
using RenviRen.UI.TileDrawing.TileItems;
using Group = Common.VectorUI.Group;

namespace RenviRen.UI.TileDrawing.NumberEntry
{
    public class NumberEntryController
    {
        /// <summary>
        /// Vector drawing of the panel. Hit tests, lamp states and text fields are all found by
        /// matching group and subgroup IDs in it.
        /// </summary>
        private Common.VectorUI.VectorGraphic Graphic;
        /// <summary>
        /// Simulation that every operation acts on. Unload sets it to null, so nothing here may run
        /// after Unload.
        /// </summary>
        internal RenviRen.Simulation.Sim simulation;
        /// <summary>
        /// UI timer driving blink, register compaction and keypad reset. The constructor replaces
        /// this field-initialised instance with a new one before starting it.
        /// </summary>
        private Timer blinkTimer = new Timer();
        /// <summary>
        /// Names of keyboard-derived flags such as ATK, ZTR, SHL, NOOVERLAP or FFRT. IsPressed
        /// checks them, they build up across key events, and digit entry, clearing keys or
        /// ResetButtons empty them.
        /// </summary>
        public List<string> NumberEntryKeyState = new List<string>();
        /// <summary>
        /// Blink phase, flipped by blinkTimer_Tick and read by SetState for the switch-running
        /// lamp.
        /// </summary>
        private bool Blink;
        private NumberEntryControllerState state;
        /// <summary>
        /// Created on first use with this controller passed in, so ExecuteActions can read
        /// pressed-button flags such as ATK or WGT through it.
        /// </summary>
        private NumberEntryControllerState State
        {
            get { return state ?? (state = new NumberEntryControllerState(this)); }
        }
        public float Scale { get { return scale; } }
        public Bitmap View { get; private set; }
        /// <summary>
        /// Smallest useful view height in bitmap pixels, for example 183 at scale 1.0 or 274 at
        /// scale 1.5 after truncation.
        /// </summary>
        public int MinHeight { get { return (int)(183 * scale); } }
        public int MaxHeight { get { return View.Height; } }

        /// <summary>
        /// Panel buttons keyed by the code attribute from the logical XML. LoadData fills it and
        /// the draw hooks, hit handling and keypad code look entries up in it.
        /// </summary>
        private Dictionary<string, GroupItem> controllerItems = new Dictionary<string, GroupItem>();
        internal Dictionary<string, GroupItem> ControllerItems { get { return controllerItems; } }

        /// <summary>
        /// Each event starts with an empty handler so it can be raised without a null check, even
        /// with no subscriber.
        /// </summary>
        public event ContextRequested onShowContext = delegate(Point a) {};

        public event ViewChanged onViewChanged = delegate() {};

        public event InfoTextChanged onInfoTextChanged = delegate(string a) {};

        private float scale = 1.0f; //the zoom factor for the view
        /// <summary>
        /// Set to -1 and never read or changed in this class.
        /// </summary>
        private int highlightedNumber = -1;
        /// <summary>
        /// Counts blink-timer ticks since the keypad highlight was last reset. It reaches the reset
        /// threshold after four ticks, about 800 ms.
        /// </summary>
        private int KeyPadResetCount = 0;

        /// <summary>
        /// Digits typed locally. Use the number property instead, which swaps in the multiplayer
        /// number and enforces the six-digit limit.
        /// </summary>
        private String _number = String.Empty;
        /// <summary>
        /// Passes straight through to the simulation flag. While it is true, number reads
        /// tempNumber, the number setter ignores writes, and ResetButtons leaves button state
        /// alone.
        /// </summary>
        internal bool tempMultiplayerMode
        {
            get { return simulation.tempMultiPlayerMode; }
            set { simulation.tempMultiPlayerMode = value; }
        }



        /// <summary>
        /// Copy of the last command array received by UpdateFromMP. It is left filled after that
        /// call returns.
        /// </summary>
        internal List<string> tempMultiPlayerCommands = new List<string>();
        /// <summary>
        /// Number taken from a multiplayer command. It is returned by number only while
        /// tempMultiplayerMode is set.
        /// </summary>
        private string tempNumber;

        /// <summary>
        /// Construction order matters. SizeImage needs Graphic and scale, LinkButtons needs the
        /// items from LoadData, and CreateNumberRegisters must run before the first Update because
        /// Draw walks NumberRegisters. The reset deadlines start at MaxValue so the simulation tick
        /// does nothing until a button is activated.
        /// </summary>
        public NumberEntryController(XmlDocument visual, XmlDocument logical, RenviRen.Simulation.Sim simulation)
        {
            this.simulation = simulation;
            // Loads the panel graphic from the visual XML. The two numeric arguments go to the
            // VectorGraphic constructor as given.
            Graphic = new Common.VectorUI.VectorGraphic(visual, 1.0f, 0.95f);
            SizeImage();
            Graphic.TextNudgeY = 1.0f * scale;

            LoadData(logical);
            LinkButtons();
            CreateNumberRegisters();
            Update();
            blinkTimer = new Timer();
            blinkTimer.Interval = 200;
            blinkTimer.Tick += new EventHandler(blinkTimer_Tick);
            blinkTimer.Start();
            TimeToReset = DateTime.MaxValue;
            TimeToResetConfirmed = DateTime.MaxValue;
            // Hooks the simulation clock so button reset timing follows simulation ticks, not the
            // UI timer.
            simulation.timer.OnTick += new Common.Helpers.SimTimerTick(timer_OnTick);
            simulation.onCurrentSwitchSelectionChanged += new RenviRen.Simulation.CurrentSwitchSelectionChanged(simulation_onCurrentSwitchSelectionChanged);
        }

        /// <summary>
        /// Redraws so the KWT lamps follow a switch selection changed from elsewhere.
        /// </summary>
        private void simulation_onCurrentSwitchSelectionChanged()
        {
            Update();
        }

        /// <summary>
        /// Sets the visibility of each indicator lamp's ON and DEFAULT subgroups from simulation
        /// state before every draw. Showing one subgroup and hiding the other switches a lamp
        /// between lit and unlit.
        /// </summary>
        private void SetState()
        {
            foreach (Group group in Graphic.Groups)
            {
                // KWT lamps: the LIGHTLEFT lamp lights for SwitchAB selection and the LIGHTRIGHT
                // lamp for SwitchCD, so exactly one of the two is lit.
                if (group.ID == "KWT")
                {
                    foreach (Group switchSelectionGroup in group.SubGroups)
                    {
                        if (switchSelectionGroup.ID.StartsWith("LIGHTLEFT"))
                        {
                            bool enabled = (simulation.CurrentSwitchSelection == Simulation.Sim.SwitchSelection.SwitchAB);
                            SetSubGroup(switchSelectionGroup, "ON", enabled);
                            SetSubGroup(switchSelectionGroup, "DEFAULT", !enabled);
                        }
                        else if (switchSelectionGroup.ID.StartsWith("LIGHTRIGHT"))
                        {
                            bool enabled = (simulation.CurrentSwitchSelection == Simulation.Sim.SwitchSelection.SwitchCD);
                            SetSubGroup(switchSelectionGroup, "ON", enabled);
                            SetSubGroup(switchSelectionGroup, "DEFAULT", !enabled);
                        }
                    }
                }
                // The LIGHTLAUFKETTE lamp lights while the simulation's SwitchChain is disabled.
                if (group.ID == "WSPT")
                {
                    foreach (Group chainswitchGroup in group.SubGroups)
                    {
                        if (chainswitchGroup.ID.StartsWith("LIGHTLAUFKETTE"))
                        {
                            if (simulation.SwitchChain.Disabled)
                            {
                                SetSubGroup(chainswitchGroup, "ON", true);
                                SetSubGroup(chainswitchGroup, "DEFAULT", false);
                            }
                            else
                            {
                                SetSubGroup(chainswitchGroup, "ON", false);
                                SetSubGroup(chainswitchGroup, "DEFAULT", true);
                            }
                        }
                    }
                }
                // While any switch is moving (counter above zero), the first LIGHTSWITCHRUNNING
                // lamp follows the Blink phase. Otherwise it is forced unlit. Only the first
                // matching subgroup is changed because of the break.
                if (group.ID == "WUT")
                {
                    if (simulation.SwitchesRunningCounter > 0)
                    {
                        foreach (Group switchRunningGroup in group.SubGroups)
                        {
                            if (switchRunningGroup.ID.StartsWith("LIGHTSWITCHRUNNING"))
                            {
                                SetSubGroup(switchRunningGroup, "ON", Blink);
                                SetSubGroup(switchRunningGroup, "DEFAULT", !Blink);
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (Group switchRunningGroup in group.SubGroups)
                        {
                            if (switchRunningGroup.ID.StartsWith("LIGHTSWITCHRUNNING"))
                            {
                                SetSubGroup(switchRunningGroup, "ON", false);
                                SetSubGroup(switchRunningGroup, "DEFAULT", true);
                                break;
                            }
                        }
                    }
                }
                // In every PANEL group, LIGHTON lamps are lit when switch indicators are on and
                // LIGHTOFF lamps are lit when they are off.
                if (group.ID.StartsWith("PANEL"))
                {
                    foreach (Group subGroup in group.SubGroups)
                    {
                        if (subGroup.ID.StartsWith("LIGHTON"))
                        {
                            SetSubGroup(subGroup, "ON", simulation.SwitchIndicatorsOn);
                            SetSubGroup(subGroup, "DEFAULT", !simulation.SwitchIndicatorsOn);
                        }
                        if (subGroup.ID.StartsWith("LIGHTOFF"))
                        {
                            SetSubGroup(subGroup, "DEFAULT", simulation.SwitchIndicatorsOn);
                            SetSubGroup(subGroup, "ON", !simulation.SwitchIndicatorsOn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes every direct subgroup whose ID starts with groupName, not only an exact match.
        /// For example, "ON" also matches "ON2".
        /// </summary>
        private void SetSubGroup(Group group, string groupName, bool visible)
        {
            foreach (Group subGroup in group.SubGroups)
            {
                if (subGroup.ID.StartsWith(groupName))
                {
                    subGroup.Visible = visible;
                }
            }
        }

        /// <summary>
        /// Rebuilds the target bitmap at graphic size times scale, truncating to whole pixels. For
        /// example, 400 x 250 at scale 1.5 gives 600 x 375. The previous bitmap is disposed first.
        /// </summary>
        private void SizeImage()
        {
            if (View != null) View.Dispose();
            View = new Bitmap((int)(Graphic.Bounds.Width * scale), (int)(Graphic.Bounds.Height * scale));
        }

        /// <summary>
        /// Makes one empty register per index up to the highest MEMORYMODULEn group found. Gaps in
        /// numbering still get slots. For example, modules 0 and 2 give three registers.
        /// </summary>
        private void CreateNumberRegisters()
        {
            NumberRegisters = new List<string>();
            int highestIndex = -1;

            foreach (Group group in Graphic.Groups)
            {
                if (group.ID.StartsWith("MEMORYMODULE"))
                {
                    // "MEMORYMODULE" is twelve characters, so the rest of the ID is the register
                    // index. IDs whose rest is not an integer are ignored.
                    string indexString = group.ID.Substring(12);
                    int index;
                    if (int.TryParse(indexString, out index))
                    {
                        if (index > highestIndex)
                        {
                            highestIndex = index;
                        }
                    }
                }
            }

            // With no memory module in the graphic, highestIndex stays -1 and the list is empty;
            // MoveNumberToMemory and MoveNumberFromMemory guard this.
            for (int i = 0; i <= highestIndex; i++)
            {
                NumberRegisters.Add(String.Empty);
            }
        }

        /// <summary>
        /// Attaches the draw hooks to every root group or direct subgroup whose ID equals a panel
        /// item's Abbr. This must run after LoadData, since it walks controllerItems.
        /// </summary>
        private void LinkButtons()
        {
            foreach (var item in controllerItems)
            {
                GroupItem groupItem = item.Value;
                foreach (Group group in Graphic.Groups)
                {
                    foreach (Group subGroup in group.SubGroups)
                    {
                        if (groupItem.Abbr == subGroup.ID)
                        {
                            subGroup.OnBeforeDrawGroup += new BeforeDrawGroup(OnBeforeDrawGroup);
                            subGroup.OnAfterDrawGroup += new AfterDrawGroup(OnAfterDrawGroup);
                        }
                    }
                    if (groupItem.Abbr == group.ID)
                    {
                        group.OnBeforeDrawGroup += new BeforeDrawGroup(OnBeforeDrawGroup);
                        group.OnAfterDrawGroup += new AfterDrawGroup(OnAfterDrawGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the collar after the button itself, so it covers the button as a filled ellipse 2
        /// units larger on each side than the group bounds. This happens only when the item under
        /// the group's ID has a collar.
        /// </summary>
        private void OnAfterDrawGroup(Group sender, Graphics g)
        {
            if (controllerItems.ContainsKey(sender.ID) && controllerItems[sender.ID] is GroupButton)
            {
                GroupButton item = controllerItems[sender.ID] as GroupButton;
                if (item.Collar != CollarKind.None)
                {
                    RectangleF bounds = sender.Bounds;
                    bounds.Inflate(2, 2);
                    // Bounds are in graphic units. They are scaled to bitmap pixels only after
                    // inflating, so the margin grows with zoom.
                    bounds = Common.VectorUI.Math.Scale(Graphic, bounds, scale);
                    using (SolidBrush brush = new SolidBrush(GroupButton.CollarColor(item.Collar)))
                    {
                        g.FillEllipse(brush, bounds);
                    }
                }
            }
        }

        /// <summary>
        /// Simulation-clock handler. When the activation deadline passes, the deadline is cleared
        /// to MaxValue first, so the reset runs once, and pressed buttons are released only if any
        /// are still active.
        /// </summary>
        private void timer_OnTick(object sender, EventArgs e)
        {
            if (TimeToReset < DateTime.Now)
            {
                TimeToReset = DateTime.MaxValue;
                if (ActiveButtonCount > 0)
                {
                    ResetButtons();
                    Update();
                }
            }

            // Confirmed marks clear when their own deadline passes, or when no deadline is set and
            // no button is active. This class assigns that deadline only MaxValue, so in practice
            // they clear on the first tick once every button is released.
            if (ConfirmedButtonCount > 0)
            {
                if (TimeToResetConfirmed < DateTime.Now ||
                    (TimeToResetConfirmed == DateTime.MaxValue && ActiveButtonCount == 0))
                {
                    TimeToResetConfirmed = DateTime.MaxValue;
                    ResetConfirmedButtons();
                    Update();
                }
            }
        }

        /// <summary>
        /// Releases all panel buttons and the keyboard flags, and clears the one-shot request flags
        /// on the simulation. In temporary multiplayer mode, nothing is cleared and only the redraw
        /// happens.
        /// </summary>
        public void ResetButtons()
        {
            if (!tempMultiplayerMode)
            {
                foreach (KeyValuePair<string, GroupItem> item in controllerItems)
                {
                    if (item.Value is GroupButton)
                    {
                        (item.Value as GroupButton).Active = false;
                        (item.Value as GroupButton).TimeDelayed = false;
                    }
                }

                NumberEntryKeyState.Clear();
                RequestToCatlessTrack = false;
                simulation.RouteReleaseActivated = false;
                simulation.RouteRevokeActivated = false;
                simulation.ViaRouteActivated = false;
                simulation.AllowedToCatenaryLessTrack = false;
            }

            Update();
        }

        /// <summary>
        /// Clears only the Confirmed mark. It does not redraw, so callers call Update themselves.
        /// </summary>
        public void ResetConfirmedButtons()
        {
            foreach (KeyValuePair<string, GroupItem> item in controllerItems)
            {
                if (item.Value is GroupButton)
                {
                    (item.Value as GroupButton).Confirmed= false;
                }
            }
        }

        /// <summary>
        /// Number of GroupButtons currently pressed. It counts by walking all items, so each call
        /// costs one pass over the dictionary.
        /// </summary>
        private int ActiveButtonCount
        {
            get 
            {
                int result = 0;
                foreach (GroupItem item in controllerItems.Values)
                {
                    if (item is GroupButton && (item as GroupButton).Active)
                    {
                        result++;
                    }
                }
                return result;
            }
        }
        private int ConfirmedButtonCount
        {
            get
            {
                int result = 0;
                foreach (GroupItem item in controllerItems.Values)
                {
                    if (item is GroupButton && (item as GroupButton).Confirmed)
                    {
                        result++;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Reads every Item element of the logical XML and keeps only those of type "button". Each
        /// becomes a GroupButton keyed by its code, with descriptions in three languages keyed
        /// "en", "nl" and "de". A missing attribute ends in a NullReferenceException, and a
        /// repeated code ends in an ArgumentException from Dictionary.Add.
        /// </summary>
        private void LoadData(XmlDocument data)
        {
            string id, type, code, descriptionDE, descriptionNL, descriptionEN;
            Dictionary<string, string> description;

            foreach (XmlElement item in data.GetElementsByTagName("Item"))
            {
                id = item.Attributes["id"].Value;
                type = item.Attributes["type"].Value;
                code = item.Attributes["code"].Value;
                descriptionDE = item.Attributes["descriptionDE"].Value;
                descriptionNL = item.Attributes["descriptionNL"].Value;
                descriptionEN = item.Attributes["descriptionEN"].Value;
                description = new Dictionary<string, string>();
                description.Add("en", descriptionEN);
                description.Add("nl", descriptionNL);
                description.Add("de", descriptionDE);

                if (type == "button")
                {
                    this.controllerItems.Add(code, new GroupButton(code, id, description));
                }
            }
        }

        /// <summary>
        /// Stops the timer and releases the bitmap and references. Each step swallows its own
        /// exceptions, so a second call or a missing View does not throw.
        /// </summary>
        public void Unload()
        {
            try { blinkTimer.Stop(); blinkTimer.Dispose(); }
            catch { }

            try { View.Dispose(); View = null; }
            catch { }
            Graphic = null;
            simulation = null;
        }

        /// <summary>
        /// Deadline after which pressed buttons are released. It is MaxValue while nothing is
        /// pending.
        /// </summary>
        public DateTime TimeToReset { get; private set; }
        public DateTime TimeToResetConfirmed { get; private set; }
        private DateTime TimeToBlink { get; set; }
        /// <summary>
        /// Half-period of the lamp blink at normal simulation speed.
        /// </summary>
        const double BLINK_INTERVAL = 400; //ms

        /// <summary>
        /// Runs every 200 ms. The blink phase flips only when its deadline has passed, and the
        /// period is divided by the simulation speed. For example, at SpeedMultiplier 2, the flip
        /// comes every 200 ms, about every tick.
        /// </summary>
        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            if (TimeToBlink < DateTime.Now)
            {
                TimeToBlink = DateTime.Now.AddMilliseconds(BLINK_INTERVAL / simulation.timer.SpeedMultiplier);
                Blink = !Blink;
            }

            // Redraws only when a register actually moved, so idle ticks cost no rendering.
            if (GravitateRegisters())
            {
                Update();
            }

            // A keypad highlight lasts about four ticks. Pressing another digit calls
            // ResetKeyPadButtons, which sets the counter to zero, so the highlight always follows
            // the latest digit.
            KeyPadResetCount++;
            if (KeyPadResetCount > 3)
            {
                KeyPadResetCount = 0;
                if (AnyKeyPadButtonsActive)
                {
                    ResetKeyPadButtons();
                    Update();
                }
            }
        }

        /// <summary>
        /// True if any item whose key starts with "KP" is pressed.
        /// </summary>
        private bool AnyKeyPadButtonsActive
        {
            get
            {
                bool result = false;
                foreach (var item in ControllerItems)
                {
                    if (item.Key.StartsWith("KP"))
                    {
                        if ((item.Value as GroupButton).Active)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Moves stored numbers one slot toward index 0 per pass, swapping each non-empty register
        /// into an empty slot just before it. For example, ["", "", "123"] becomes ["", "123", ""]
        /// on one tick and ["123", "", ""] on the next. Returns whether anything moved.
        /// </summary>
        private bool GravitateRegisters()
        {
            bool moved = false;

            for (int index = 0; index < NumberRegisters.Count - 1; index++)
            {
                if (String.IsNullOrEmpty(NumberRegisters[index]) && !String.IsNullOrEmpty(NumberRegisters[index + 1]))
                {
                    string aux = NumberRegisters[index];
                    NumberRegisters[index] = NumberRegisters[index + 1];
                    NumberRegisters[index + 1] = aux;
                    moved = true;
                }
            }
            return moved;
        }

        /// <summary>
        /// Single redraw point. It renders into View and then tells listeners to repaint.
        /// </summary>
        internal void Update()
        {
            Draw();
            onViewChanged();
        }

        /// <summary>
        /// SetState runs first so lamp visibility is current before the graphic renders. The entry
        /// field and every register are then drawn over the rendered panel.
        /// </summary>
        private void Draw()
        {
            SetState();

            using (Graphics g = Graphics.FromImage(View))
            {
                Common.VectorUI.Render.ToGraphics(Graphic, g, scale, Graphic.Bounds);

                DrawDescriptor(g, "CENTER", "ENTRYFIELD", _number);
                for (int i = 0; i < NumberRegisters.Count; i++)
                {
                    // Register i is drawn into the MEMORYFIELD_i_ subgroup of the MEMORYMODULEi
                    // group. Null registers show as blank.
                    DrawDescriptor(g, String.Format("MEMORYMODULE{0}", i), String.Format("MEMORYFIELD_{0}_", i), NumberRegisters[i] ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Draws valueToShow one character per cell, with the field width split into six cells.
        /// Text height is 60% of the field height. The group is a root group found by name and the
        /// field a subgroup matched by exact ID. A missing root group draws nothing.
        /// </summary>
        private void DrawDescriptor(Graphics g, string groupName, string subGroupName, string valueToShow )
        {
            Group mainGroup = Graphic.GetRootGroup(groupName);
            if (mainGroup != null)
            {
                Group textGroup = mainGroup.SubGroups.Find(delegate(Group group) { return group.ID == subGroupName; });
                

                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                using (Font font = new Font(FontFamily.GenericSansSerif, textGroup.Bounds.Height * 0.6f * scale, FontStyle.Bold))
                using (Pen redPen = new Pen(Color.Fuchsia))
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, 255, 172)))
                {
                    // Six spaces stand in for an empty value so the loop still visits all six
                    // cells.
                    string prefix = "      ";
                    if (!String.IsNullOrEmpty(valueToShow))
                    {
                        prefix = valueToShow;
                    }

                    float top = 1 * scale;
                    float left = 1 * scale;

                    float sizePerLetter = textGroup.Bounds.Width / 6f;

                    for (int i = 0; i < prefix.Length; i++)
                    {
                        string text = prefix[i].ToString();
                        // Position is computed in graphic units, including the 1-unit inset, and
                        // then multiplied by scale. For example, field left 100, scale 2 and cell
                        // 3 of width 10 give x = (100 + 2 + 30) * 2.
                        PointF origin = new PointF((textGroup.Bounds.Left + left + (i*sizePerLetter)) * scale, (textGroup.Bounds.Top + top) * scale);
                        g.DrawString(text, font, brush, origin);
                    }

                    // Without focus, a diagonal line is drawn across the field from bottom-left to
                    // top-right.
                    if (!HasFocus)
                    {
                        redPen.Width = 3 * scale;
                        g.DrawLine(redPen, new PointF(textGroup.Bounds.Left * scale, textGroup.Bounds.Bottom * scale), new PointF(textGroup.Bounds.Right * scale, textGroup.Bounds.Top * scale));
                    }
                }
            }
        }

        /// <summary>
        /// Shows the description of the button under the pointer in the simulation's language, or
        /// an empty string when no button is hit. The event is raised on every move.
        /// </summary>
        internal void MouseMove(Point p)
        {
            string group, button;
            string descriptor = string.Empty;
            if (TestHit(p, out group, out button))
            {
                foreach (GroupItem item in controllerItems.Values)
                {
                    if (item.Abbr == button)
                    {
                        descriptor = item.Description(simulation.Loc.Language);
                    }
                }
            }
            onInfoTextChanged(descriptor);
        }

        /// <summary>
        /// Maps a bitmap point back to graphic units by dividing by scale and rounding up. It then
        /// returns the first BUTTON or MEMORYBUTTON subgroup whose bounds, widened by 6 units on
        /// each side, contain the point.
        /// </summary>
        private bool TestHit(Point p, out string group, out string button)
        {
            group = string.Empty;
            button = string.Empty;

            p = Point.Ceiling(new PointF(p.X / scale, p.Y / scale));
            foreach (Group group1 in Graphic.Groups)
            {
                foreach (Group subGroup  in group1.SubGroups)
                {
                    if (subGroup.ID.StartsWith("BUTTON") || subGroup.ID.StartsWith("MEMORYBUTTON"))
                    {
                        RectangleF bounds = subGroup.Bounds;
                        bounds.Inflate(6, 6);
                        if (bounds.Contains(p.X, p.Y))
                        {
                            group = group1.ID;
                            button = subGroup.ID;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A right click only opens the context menu. Otherwise, a hit on a panel button either
        /// places or removes a danger collar, if such a mode is armed on the simulation, or presses
        /// the button and runs ExecuteActions. A left click that misses every button is checked
        /// against the keypad.
        /// </summary>
        public void MouseDown(Point p, MouseButtons buttons)
        {
            if (buttons == MouseButtons.Right)
            {
                ShowContext(p);
                return;
            }

            string group, button;

            if (TestHit(p, out group, out button))
            {
                if (button.StartsWith("BUTTON") || button.StartsWith("MEMORYBUTTON"))
                {
                    GroupButton item = null;
                    // Takes the last item whose Abbr equals the hit subgroup ID. Non-button items
                    // are skipped.
                    foreach (GroupItem groupItem in controllerItems.Values)
                    {
                        if (groupItem.Abbr == button && groupItem is GroupButton)
                        {
                            item = groupItem as GroupButton;
                        }
                    }
                    if (item != null)
                    {
                        // Collar modes are one-shot: the mode flag is cleared after one successful
                        // placement or removal. A collar is placed only on a bare button and
                        // removed only if it is of the matching kind. Otherwise the click does
                        // nothing.
                        if (simulation.PlacingDangerHook && item.Collar == CollarKind.None)
                        {
                            SetCollar(button, CollarKind.Hook);
                            simulation.PlacingDangerHook = false;
                            Update();
                            if (simulation.Multiplayer.Enabled) return;
                        }
                        else if (simulation.RemovingDangerHook && item.Collar == CollarKind.Hook)
                        {
                            SetCollar(button, CollarKind.None);
                            simulation.RemovingDangerHook = false;
                            Update();
                            if (simulation.Multiplayer.Enabled) return;
                        }
                        else if (simulation.PlacingDangerLabel && item.Collar == CollarKind.None)
                        {
                            SetCollar(button, CollarKind.Label);
                            simulation.PlacingDangerLabel = false;
                            Update();
					        if (simulation.Multiplayer.Enabled) return;
                        }
                        else if (simulation.RemovingDangerLabel && item.Collar == CollarKind.Label)
                        {
                            SetCollar(button, CollarKind.None);
                            simulation.RemovingDangerLabel = false;
                            Update();
                            if (simulation.Multiplayer.Enabled) return;
                        }
                        else if (!simulation.RemovingDangerLabel && !simulation.PlacingDangerLabel && !simulation.RemovingDangerHook && !simulation.PlacingDangerHook)
                        {
                            ActivateButton(button, true);
                            Update();
                            ExecuteActions();
                            return;
                        }
                    }
                }
            }
            else if (buttons == MouseButtons.Left)
            {
                string kpButton;
                if (KeyPadButtonPressed(out kpButton, p))
                {
                    PressKeyPadButton(kpButton);
                    return;
                }
            }
        }

        /// <summary>
        /// Lets the host open a context menu at the clicked point.
        /// </summary>
        private void ShowContext(Point p)
        {
            onShowContext(p);
        }

        /// <summary>
        /// Highlights only the pressed keypad key and appends its digit. The number setter rejects
        /// a seventh digit and redraws.
        /// </summary>
        private void PressKeyPadButton(string kpButton)
        {
            ResetKeyPadButtons();
            (ControllerItems[String.Format("KP_{0}", kpButton)] as GroupButton).Active = true;
            number += kpButton;
        }

        /// <summary>
        /// Finds a root group named "KP_x" containing the point, after converting it to graphic
        /// units, and returns x, such as "7" for "KP_7". Unlike TestHit, the bounds are not
        /// widened.
        /// </summary>
        private bool KeyPadButtonPressed(out string kpButton, Point location)
        {
            bool isKP = false;
            kpButton = String.Empty;

            location = Point.Ceiling(new PointF(location.X / scale, location.Y / scale));
            foreach (Group group in Graphic.Groups)
            {
                if (group.ID.StartsWith("KP_"))
                {
                    if (group.Bounds.Contains(location))
                    {
                        kpButton = group.ID.Substring(3);
                        isKP = true;
                        break;
                    }
                }
            }
            return isKP;
        }
        /// <summary>
        /// Reads the multiplayer number while in temp mode, else the local entry. Writes are
        /// dropped in temp mode. Values over six characters keep the old number, but still redraw.
        /// For example, "123456" plus "7" stays "123456".
        /// </summary>
        private string number
        {
            get { if (tempMultiplayerMode) { return tempNumber ?? string.Empty; } return _number; }
            set { if(!tempMultiplayerMode){ if (value.Length <= 6) _number = value; Update(); } }
        }
        /// <summary>
        /// Exposes the digits that ExecuteActions would currently act on.
        /// </summary>
        public string CurrentNumber { get { return number; } }
        
        /// <summary>
        /// Sets the collar on every GroupButton whose Abbr matches. It does not redraw.
        /// </summary>
        private void SetCollar(string item, CollarKind collarKind)
        {
            foreach (GroupItem groupItem in ControllerItems.Values)
            {
                if (groupItem.Abbr == item && groupItem is GroupButton)
                {
                    (groupItem as GroupButton).Collar = collarKind;
                }
            }
        }
        
        /// <summary>
        /// Paints the button highlight before the button, so it shows behind it. Only the first
        /// matching state is painted, in this order: an orange ellipse if time-delayed; a filled
        /// rectangle widened by 3 for a pressed keypad key; a highlight ellipse widened by 6 for
        /// another pressed button; a green ellipse for a confirmed button.
        /// </summary>
        private void OnBeforeDrawGroup(Group sender, Graphics g)
        {
            if (controllerItems.ContainsKey(sender.ID) && controllerItems[sender.ID] is GroupButton)
            {
                GroupButton item = controllerItems[sender.ID] as GroupButton;
                if (item.TimeDelayed)
                {
                    RectangleF bounds = sender.Bounds;
                    bounds.Inflate(6, 6);
                    bounds = Common.VectorUI.Math.Scale(Graphic, bounds, scale);
                    using (SolidBrush brush = new SolidBrush(Color.Orange))
                    {
                        g.FillEllipse(brush, bounds);
                    }
                }
                else if (item.Abbr.StartsWith("KP"))
                {
                    if (item.Active)
                    {
                        RectangleF bounds = sender.Bounds;
                        bounds.Inflate(3, 3);
                        bounds = Common.VectorUI.Math.Scale(Graphic, bounds, scale);
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, 1, 255)))
                        {
                            g.FillRectangle(brush, bounds);
                        }
                    }
                }
                else if (item.Active)
                {
                    RectangleF bounds = sender.Bounds;
                    bounds.Inflate(6, 6);
                    bounds = Common.VectorUI.Math.Scale(Graphic, bounds, scale);
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, 1, 255)))
                    {
                        g.FillEllipse(brush, bounds);
                    }
                }
                else if (item.Confirmed)
                {
                    RectangleF bounds = sender.Bounds;
                    bounds.Inflate(6, 6);
                    bounds = Common.VectorUI.Math.Scale(Graphic, bounds, scale);
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(0x01, 0xFF, 0x01)))
                    {
                        g.FillEllipse(brush, bounds);
                    }
                }
            }
        }

        /// <summary>
        /// Presses every GroupButton with this Abbr that has no collar. It marks the button both
        /// pressed and confirmed, and each such button restarts the release deadline at now plus
        /// ActiveDelay.
        /// </summary>
        private void ActivateButton(string button, bool value)
        {
            foreach (GroupItem item in controllerItems.Values)
            {
                if (item.Abbr == button && item is GroupButton)
                {
                    GroupButton groupButton = item as GroupButton;
                    if (groupButton.Collar == CollarKind.None)
                    {
                        groupButton.Active = value;
                        groupButton.Confirmed = value;

                        IncrementResetTime(ActiveDelay);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the release deadline with now plus the given seconds. It does not add to the
        /// existing deadline.
        /// </summary>
        public void IncrementResetTime(float seconds)
        {
            TimeToReset = DateTime.Now.AddSeconds(seconds);
        }

        public float ActiveDelay
        {
            get { return ActiveDelayOf(simulation); }
        }

        /// <summary>
        /// Seconds a pressed button of a panel of simulation stays active.
        /// </summary>
        internal static float ActiveDelayOf(RenviRen.Simulation.Sim simulation)
        {
            float result = 5.0f;
            if (simulation != null)
            {
                if (simulation.Settings.ContainsKey("BUTTONCLICKTIME"))
                {
                    result = (int)simulation.Settings["BUTTONCLICKTIME"];
                }
            }
            return result;
        }

        /// <summary>
        /// Stored on the simulation so the route call and ResetButtons see the same flag.
        /// </summary>
        private bool RequestToCatlessTrack
        {
            get { return simulation.RequestToCatlessTrack; }
            set { simulation.RequestToCatlessTrack = value; }
        }

        /// <summary>
        /// Central dispatcher, run after every press or key. A three-digit number gives only
        /// leftPart and enables the element operations. A six-digit number gives leftPart and
        /// rightPart and enables the route calls. Any other length enables neither. The memory and
        /// switch-selection operations at the end run whatever the length.
        /// </summary>
        private void ExecuteActions()
        {
            string leftPart = String.Empty;
            string rightPart = String.Empty;
            bool validLeft = false;
            bool validRight = false;

            if (number.Length == 3)
            {
                leftPart = number.Substring(0, 3);
                validLeft = true;
            }
            else if (number.Length == 6)
            {
                leftPart = number.Substring(0, 3);
                rightPart = number.Substring(3, 3);
                validRight = true;
            }

            if (validLeft)
            {
                // Element operations need the ATK key flag or the ATK panel button. The branch
                // taken depends on which group button, of switch, signal, route or crossing, is
                // pressed in State.
                if (IsPressed("ATK") || State.ATK)
                {

                    if (State.SwitchButtonPressed)
                    {
                        // Tries the plain element name first. If no switch has that name, it adds
                        // the half chosen by the KWT selection. For example, "123" with SwitchCD
                        // selected looks up "123CD".
                        RenviRen.Infrastructure.Switch tempSwitch = simulation.SwitchByName(leftPart);

                        if (tempSwitch == null)
                        {
                            if (simulation.currentSwitchSelection == Simulation.Sim.SwitchSelection.SwitchAB)
                                tempSwitch = simulation.SwitchByName(leftPart + "AB");
                            else
                                tempSwitch = simulation.SwitchByName(leftPart + "CD");
                        }
                        if (tempSwitch != null)
                        {
                            // WGT throws the switch. For a crossing it also sets ShowPosition.
                            // Buttons reset only when AttemptThrowSwitch reports success, so a
                            // failed throw keeps the entry pressed. WSPT locks the switch and
                            // WESPT unlocks it.
                            if (State.WGT)
                            {
                                if (tempSwitch.IsCrossing)
                                {
                                    tempSwitch.ShowPosition = true;
                                    ResetButtons();
                                }

                                if (RenviRen.Infrastructure.Switch.AttemptThrowSwitch(tempSwitch))
                                {
                                    ResetButtons();
                                }
                            }
                            else if (State.WSPT)
                            {
                                tempSwitch.ManualLocked = true;
                                ResetButtons();
                            }
                            else if (State.WESPT)
                            {
                                tempSwitch.ManualLocked = false;
                                ResetButtons();
                            }
                        }
                    }
                    else if (State.SignalButtonPressed)
                    {
                        // Signal operations apply to both the left and right signal of the track
                        // with this element number. Buttons reset if either signal changed.
                        Track TempTrack = simulation.TrackByBox(leftPart);
                        if (TempTrack != null)
                        {
                            bool leftHit = DoSignalAction(TempTrack.LeftSignal);
                            bool rightHit = DoSignalAction(TempTrack.RightSignal);

                            if (leftHit || rightHit)
                            {
                                ResetButtons();
                            }
                        }
                    }
                    else if (State.RouteButtonPressed)
                    {
                        Track TempTrack = simulation.TrackByBox(leftPart);
                        if (TempTrack != null)
                        {
                            // GSpT and GESpT are checked separately, so with both pressed the lock
                            // is set and then cleared.
                            if (State.GSpT)
                            {
                                TempTrack.ManualLock = true;
                                ResetButtons();
                            }
                            if (State.GESpT)
                            {
                                TempTrack.ManualLock = false;
                                ResetButtons();
                            }
                        }
                    }
                    else if (State.RRxButtonPressed)
                    {
                        // Uses the first level crossing among the tile's simulation objects. A
                        // tile without one does nothing.
                        List<object> tempSimObjectList = simulation.SimObjectsFromTile(leftPart);
                        RRCrossing tempCrossing = null;
                        foreach (object item in tempSimObjectList)
                        {
                            if (item is RRCrossing)
                            {
                                tempCrossing = item as RRCrossing;
                                break;
                            }
                        }
                        if (tempCrossing != null)
                        {
                            Tile tempTileOfCrossing = simulation.TileDisplayGrid.FindTileForCrossing(tempCrossing);
                            bool passageButtonExists = false;
                            // A temporary BUTTONRRXMAIN TileButton is built only to get its Code.
                            // The crossing tile is then searched for an item with that code, and
                            // the keep-closed commands below need one.
                            TileButton tempTileButton = new TileButton("BUTTONRRXMAIN");
                            foreach (TileItem item in tempTileOfCrossing.TileItems)
                            {
                                if (item.Code == tempTileButton.Code)
                                {
                                    passageButtonExists = true;
                                }
                            }
                            // BUEET requests closing only if no close is pending. BUEDET and
                            // BUEDELT set or clear keep-closed on the crossing's group. BUEFT
                            // route-locks a crossing that is down and not yet locked. Each check
                            // is independent and resets buttons only when it acts.
                            if (State.BUEET)
                            {
                                if (tempCrossing.CloseRequested == false)
                                {
                                    tempCrossing.CloseRequested = true;
                                    ResetButtons();
                                }
                            }
                            if (State.BUEDET)
                            {
                                if (passageButtonExists)
                                {
                                    tempCrossing.Group.KeepClosed = true;
                                    ResetButtons();
                                }
                            }
                            if (State.BUEDELT)
                            {
                                if (passageButtonExists)
                                {
                                    tempCrossing.Group.KeepClosed = false;
                                    ResetButtons();
                                }

                            }
                            if (State.BUEFT)
                            {
                                if (tempCrossing.IsDown && tempCrossing.RouteLocked == false)
                                {
                                    tempCrossing.RouteLocked = true;
                                    ResetButtons();
                                }
                            }
                        }
                    }
                }
            }
            if (validRight)
            {
                // FFRT only sets the flag read by the route call below. It is not cleared here.
                if (State.FFRT || IsPressed("FFRT"))
                {
                    RequestToCatlessTrack = true;
                }

                // Order matters. Variants with NOOVERLAP or ALTERNATIVE are tested before the
                // plain ZTR or ZTL case, whose condition they also satisfy. For example, "123456"
                // with ATK, ZTR and NOOVERLAP calls a right-hand train route from "123" to "456"
                // with a short overlap, and deletes the number.
                if ((State.ATK && State.BUTTONSHUNTRIGHT) || (IsPressed("ATK") && IsPressed("SHR")))
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Right, Route.RouteType.Shunt, true, false, false);
                }
                else if (State.ATK && State.BUTTONSHUNTRIGHTNODELETION)
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Right, Route.RouteType.Shunt, false, false, false);
                }
                else if ((State.ATK && State.BUTTONSHUNTLEFT) || (IsPressed("ATK") && IsPressed("SHL")))
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Left, Route.RouteType.Shunt, true, false, false);
                }
                else if (State.ATK && State.BUTTONSHUNTLEFTNODELETION)
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Left, Route.RouteType.Shunt, false, false, false);
                }
                else if ((State.ATK && State.BUTTONTRAIN2RIGHT) || (IsPressed("ATK") && IsPressed("ZTR") && IsPressed("NOOVERLAP")))
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Right, Route.RouteType.Train, true, true, false);
                }
                else if ((State.ATK && State.BUTTONTRAIN3RIGHT) || (IsPressed("ATK") && IsPressed("ZTR") && IsPressed("ALTERNATIVE")))
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Right, Route.RouteType.Train, true, false, true);
                }
                else if ((State.ATK && State.BUTTONTRAIN1RIGHT) || (IsPressed("ATK") && IsPressed("ZTR")))
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Right, Route.RouteType.Train, true, false, false);
                }
                else if (State.ATK && State.BUTTONTRAIN1RIGHTNODELETION)
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Right, Route.RouteType.Train, false, false, false);
                }
                else if (State.ATK && State.BUTTONTRAIN2RIGHTNODELETION)
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Right, Route.RouteType.Train, false, true, false);
                }
                else if (State.ATK && State.BUTTONTRAIN3RIGHTNODELETION)
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Right, Route.RouteType.Train, false, false, true);
                }

                else if ((State.ATK && State.BUTTONTRAIN2LEFT) || (IsPressed("ATK") && IsPressed("ZTL") && IsPressed("NOOVERLAP")))
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Left, Route.RouteType.Train, true, true, false);
                }
                else if ((State.ATK && State.BUTTONTRAIN3LEFT) || (IsPressed("ATK") && IsPressed("ZTL") && IsPressed("ALTERNATIVE")))
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Left, Route.RouteType.Train, true, false, true);
                }
                else if ((State.ATK && State.BUTTONTRAIN1LEFT) || (IsPressed("ATK") && IsPressed("ZTL")))
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Left, Route.RouteType.Train, true, false, false);
                }
                else if (State.ATK && State.BUTTONTRAIN1LEFTNODELETION)
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Left, Route.RouteType.Train, false, false, false);
                }
                else if (State.ATK && State.BUTTONTRAIN2LEFTNODELETION)
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Left, Route.RouteType.Train, false, true, false);
                }
                else if (State.ATK && State.BUTTONTRAIN3LEFTNODELETION)
                {
                    CallRouteUsingBoxNumbers(leftPart, rightPart, Direction.Left, Route.RouteType.Train, false, false, true);
                }
            }
            // Memory and switch-selection operations form one else-if chain, so only the first
            // pressed one among LGT, RuT, WST with ATK, KWTLeft and KWTRight runs. LGT clears the
            // register of the pressed memory button and RuT recalls it into the entry field.
            if (State.LGT)
            {
                int memoryIndex = -1;
                if (State.MemoryButtonPressed(out memoryIndex))
                {
                    NumberRegisters[memoryIndex] = string.Empty;
                    ResetButtons();
                    return;
                }
            }
            else if (State.RuT)
            {
                int memoryIndex = -1;
                if (State.MemoryButtonPressed(out memoryIndex))
                {
                    MoveNumberFromMemory(memoryIndex);
                    ResetButtons();
                    return;
                }
            }
            else if (State.WST && State.ATK)
            {
                MoveNumberToMemory();
                ResetButtons();
                return;
            }
            else if (State.KWTLeft)
            {
                if (simulation.CurrentSwitchSelection != Simulation.Sim.SwitchSelection.SwitchAB)
                {
                    simulation.ToggleCurrentSwitchSelection();
                }
                ResetButtons();
                return;
            }
            else if (State.KWTRight)
            {
                if (simulation.CurrentSwitchSelection != Simulation.Sim.SwitchSelection.SwitchCD)
                {
                    simulation.ToggleCurrentSwitchSelection();
                }
                ResetButtons();
                return;
            }
        }

        /// <summary>
        /// Checks only the keyboard flags. Panel button state is read through State.
        /// </summary>
        private bool IsPressed(string p)
        {
            return NumberEntryKeyState.Contains(p);
        }

        /// <summary>
        /// Passes the pressed signal group buttons from State to the static overload.
        /// </summary>
        private bool DoSignalAction(Signal s)
        {
            return DoSignalAction(s, State.LsSpT, State.LsESpT, State.HaGT, State.SBAT, State.SBET);
        }

        /// <summary>
        /// The signal operations of the pressed group buttons on s; returns whether one was done.
        /// </summary>
        internal static bool DoSignalAction(Signal s, bool LsSpT, bool LsESpT, bool HaGT, bool SBAT, bool SBET)
        {
            bool hit = false;
            if (s != null)
            {
                if (LsSpT)
                {
                    s.ManualLocked = true;
                    PutSignalToStop(s);
                    hit = true;
                }
                if (LsESpT)
                {
                    s.ManualLocked = false;
                    hit = true;
                }
                if (HaGT)
                {
                    PutSignalToStop(s);
                    hit = true;
                }
                if (SBAT)
                {
                    if (s.AutoModeActivated == true)
                    {
                        s.AutoModeActivated = false;
                        hit = true;
                    }
                }
                if (SBET)
                {
                    if (s.isMainSignal && s.AutoModeActivated == false)
                    {
                        s.AutoModeActivated = true;
                        hit = true;
                    }
                }
            }
            return hit;
        }

        /// <summary>
        /// Withdraws every subsidiary aspect and the proceed permission, and shows the Normal
        /// aspect. A cover signal is marked as manually stopped. If its start or first track is
        /// occupied, it must also stay at stop, and its own and its partner's cover timers are set
        /// to MinValue.
        /// </summary>
        private static void PutSignalToStop(Signal signal)
        {
            signal.SubsidiaryActivated = false;
            signal.SubsidiaryForROSActivated = false;
            signal.SubsidiaryToWrongLineActivated = false;
            signal.SubsidiaryActivatedTimer = DateTime.MaxValue;
            signal.EnabledForProceed = false;
            signal.SignalAspect = Signal.VisualAspect.Normal;
            if (signal.IsCoverSignal)
            {
                if (signal.StartTrack.Occupied || signal.FirstTrack.Occupied)
                {
                    signal.CoverNeedsToStayAtStop = true;
                    signal.CoverSignalTimer = DateTime.MinValue;
                    signal.CoverSignalPartner.CoverSignalTimer = DateTime.MinValue;
                }
                signal.CoverManuallyPutToStop = true;
            }
        }

        
        /// <summary>
        /// Chooses, in each element, the first signal facing the requested direction. With no such
        /// signal in the left element, nothing happens. If routes exist between the two signals,
        /// the route is called signal to signal with the overlap choices. Otherwise an end button
        /// in the right element is tried, always without overlap variants. On success the number is
        /// optionally cleared and buttons reset.
        /// </summary>
        private void CallRouteUsingBoxNumbers(string leftPart, string rightPart, Direction direction, Route.RouteType routeType, bool deleteNumber, bool shortOverlap, bool altOverlap)
        {
            List<Signal> leftSignalList = simulation.SignalByBox(leftPart);
            List<Signal> rightSignalList = simulation.SignalByBox(rightPart);
            Signal leftSignal = null;
            Signal rightSignal = null;

            foreach (Signal item in leftSignalList)
            {
                if (item.SignalDirection == direction)
                {
                    leftSignal = item;
                    break;
                }
            }
            foreach (Signal item in rightSignalList)
            {
                if (item.SignalDirection == direction)
                {
                    rightSignal = item;
                    break;
                }
            }
            if (leftSignal != null)
            {
                bool routeFound = false;

                if (rightSignal != null)
                {
                    List<Interlocking.Route> routeList = simulation.routeList.FindRoutes(leftSignal, rightSignal, routeType);
                    if (routeList.Count > 0)
                    {
                        routeFound = true;
                        RouteList.CallRouteGermany(leftSignal, rightSignal, null, routeType, false, RequestToCatlessTrack, false, shortOverlap, altOverlap);
                        if (deleteNumber)
                        {
                            number = string.Empty;
                        }
                        ResetButtons();
                    }
                }
                if (!routeFound)
                {
                    EndButton endButton = simulation.EndButtonByBox(rightPart);
                    if (endButton != null)
                    {
                        RouteList.CallRouteGermany(leftSignal, null, endButton, routeType, false, RequestToCatlessTrack, false, false, false);
                        if (deleteNumber)
                        {
                            number = string.Empty;
                        }
                        ResetButtons();
                    }
                }
            }
        }

        /// <summary>
        /// Moves a non-empty register into the entry field and empties it. Out-of-range or empty
        /// registers are ignored. The slot left empty is refilled by GravitateRegisters on later
        /// ticks.
        /// </summary>
        private void MoveNumberFromMemory(int index)
        {
            if (index >= NumberRegisters.Count || String.IsNullOrEmpty(NumberRegisters[index])) return;
            string tempNumber = NumberRegisters[index];
            NumberRegisters[index] = string.Empty;
            number = tempNumber;
        }

        /// <summary>
        /// Stored numbers, index 0 first. CreateNumberRegisters sizes it once and
        /// GravitateRegisters keeps filled slots packed toward index 0.
        /// </summary>
        List<string> NumberRegisters;

        /// <summary>
        /// Writes the entry into the last register and clears the entry, overwriting anything
        /// stored there. Later ticks move it toward index 0. It does nothing if the panel has no
        /// memory modules.
        /// </summary>
        private void MoveNumberToMemory()
        {
            if (NumberRegisters.Count > 0)
            {
                NumberRegisters[NumberRegisters.Count - 1] = number;
                number = string.Empty;
            }
        }

        internal void KeyPressed(KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Translates keys into panel input and always ends with ExecuteActions, so Enter (KeyValue
        /// 13) after typing a number can trigger an element operation at once. Numpad digits, clear
        /// keys, Multiply (store) and Divide (recall register 0) each drop the accumulated key
        /// flags first.
        /// </summary>
        internal void KeyDown(KeyEventArgs e)
        {
            if (e.KeyValue == 13)
            {
                NumberEntryKeyState.Add("ATK");
            }


            if (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)
            {
                // Digit from the distance to NumPad0. For example, NumPad7 gives "7", which also
                // selects the KP_7 item to highlight.
                string numPadBtn = (e.KeyValue - (int)Keys.NumPad0).ToString(CultureInfo.InvariantCulture);
                ResetKeyPadButtons();
                (ControllerItems[String.Format("KP_{0}", numPadBtn)] as GroupButton).Active = true;
                number += numPadBtn;
                NumberEntryKeyState.Clear();
                RequestToCatlessTrack = false;
            }
            if ((e.KeyCode == Keys.Decimal) || (e.KeyCode == Keys.Delete) || (e.KeyCode == Keys.Back)) 
            {
                number = String.Empty;
                NumberEntryKeyState.Clear();
                RequestToCatlessTrack = false;
            }
            if (e.KeyCode == Keys.Multiply)
            {
                MoveNumberToMemory();
                NumberEntryKeyState.Clear();
                RequestToCatlessTrack = false;
            }
            if (e.KeyCode == Keys.Divide)
            {
                MoveNumberFromMemory(0);
                NumberEntryKeyState.Clear();
                RequestToCatlessTrack = false;
            }

            ExecuteActions();
        }

        /// <summary>
        /// Clears every keypad highlight and restarts the blink-timer countdown that would clear
        /// them.
        /// </summary>
        private void ResetKeyPadButtons()
        {
            KeyPadResetCount = 0;
            foreach (var item in ControllerItems)
            {
                if (item.Key.StartsWith("KP"))
                {
                    (item.Value as GroupButton).Active = false;
                }
            }
        }

        /// <summary>
        /// Arrow keys set route direction flags: Shift picks shunt (SHL or SHR), and no Shift picks
        /// train (ZTL or ZTR). Up sets FFRT. Control and Alt pick NOOVERLAP or ALTERNATIVE, each
        /// removing the other. Returns true when the key was used, in which case ExecuteActions has
        /// already run.
        /// </summary>
        internal bool HandleCommandKey(Keys key, bool shift, bool control, bool alt)
        {
            bool isOLText = false;

            if (key == Keys.Left)
            {
                if (shift)
                {
                    NumberEntryKeyState.Add("SHL");
                }
                else
                {
                    NumberEntryKeyState.Add("ZTL");
                }
                isOLText = true;
            }

            if (key == Keys.Right)
            {
                if (shift)
                {
                    NumberEntryKeyState.Add("SHR");
                }
                else
                {
                    NumberEntryKeyState.Add("ZTR");
                }
                isOLText = true;
            }

            if (key == Keys.Up)
            {
                NumberEntryKeyState.Add("FFRT");
                isOLText = true;
            }

            if (control)
            {
                NumberEntryKeyState.Add("NOOVERLAP");
                if (NumberEntryKeyState.Contains("ALTERNATIVE"))
                {
                    NumberEntryKeyState.Remove("ALTERNATIVE");
                }
                isOLText = true;
            }

            if (alt)
            {
                NumberEntryKeyState.Add("ALTERNATIVE");
                if (NumberEntryKeyState.Contains("NOOVERLAP"))
                {
                    NumberEntryKeyState.Remove("NOOVERLAP");
                }
                isOLText = true;
            }

            if (isOLText)
            {
                ExecuteActions();
            }

            return isOLText;
        }

        /// <summary>
        /// Rebuilds the bitmap and redraws only when the zoom really changes.
        /// </summary>
        internal void SetScale(float scale)
        {
            if (this.scale != scale)
            {
                this.scale = scale; SizeImage(); Update();
            }
        }

        private bool HasFocus { get; set; }
        /// <summary>
        /// Focus only changes whether the entry and register fields are crossed out when drawn.
        /// </summary>
        internal void ShowFocus(bool p)
        {
            HasFocus = p;
            Update();
        }

        /// <summary>
        /// Replays a remote panel command set through the normal dispatcher. Temporary multiplayer
        /// mode is on for the duration, so number reads the remote number and local entry and
        /// button state stay unchanged. A numeric first command becomes that number. Otherwise the
        /// previous remote number is reused.
        /// </summary>
        public void UpdateFromMP(string[] commands)
        {
            if (commands != null)
            {
                if (commands.Length > 0)
                {
                    tempMultiplayerMode = true;
                    if (StringHelper.IsNumeric(commands[0]))
                    {
                        tempNumber = commands[0];
                    }

                    tempMultiPlayerCommands.Clear();
                    tempMultiPlayerCommands.AddRange(commands);
                    // REQNOCATTRACK is consumed here and turned into the simulation's temporary
                    // flag, which is cleared again right after ExecuteActions.
                    if (tempMultiPlayerCommands.Contains("REQNOCATTRACK"))
                    {
                        tempMultiPlayerCommands.Remove("REQNOCATTRACK");
                        simulation.Temp_RequestToCatlessTrack = true;
                    }
                    ExecuteActions();
                    simulation.Temp_RequestToCatlessTrack = false;
                    tempMultiplayerMode = false;
                }
            }
        }
    }
}
