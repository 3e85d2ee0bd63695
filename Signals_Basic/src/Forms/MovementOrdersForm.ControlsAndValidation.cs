/*
 * Part of the movement orders form: it sets up the form, builds the input controls for an order
 * sentence and checks whether that sentence is complete. The constructor restores the saved
 * layout, loads localized strings, fills the train lists and subscribes to simulation events;
 * Disconnect removes those subscriptions again and must run before the simulation is dropped. Each
 * input control is given a fixed Name such as STATION, TRACK or NEWID when it is placed in
 * orderSentence, and the validators look controls up by those names. RunValidityCheck runs the
 * validator for every order type, but only the one matching EditOrderType can pass or change the
 * button mode.
 */
using RenviRen.Simulation;
using RenviRen.Vehicles;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using Common.Widgets;
using RenviRen.MovementOrders;
using Common.Helpers;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;

namespace Signals_Basic.Forms
{
    public partial class MovementOrdersForm : Form
    {
        #region Vars

        private bool showCurrentOccupation = true;

        /// <summary>
        /// Sizes are in pixels, so the text does not scale with the system DPI setting; the larger
        /// font is used only for a label holding a lone full stop.
        /// </summary>
        readonly Font sentenceFont = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold, GraphicsUnit.Pixel);
        readonly Font sentenceFontLarge = new Font(FontFamily.GenericSansSerif, 18f, FontStyle.Bold, GraphicsUnit.Pixel);

        #endregion

        #region Inits

        /// <summary>
        /// Background of an input that is still empty, marking it as needing a value before the
        /// order can be added.
        /// </summary>
        readonly Color yellowBox = Color.FromArgb(255, 253, 96);
        readonly Color yellowControl = Color.FromArgb(255, 245, 187);

        /// <summary>
        /// The saved size, location and splitter are applied only when RememberWorkspace is on, and
        /// each one only if Is.Valid accepts it, so one bad setting does not block the others.
        /// </summary>
        public MovementOrdersForm(Sim simulation, Main parent) {
            InitializeComponent();
            // Inside this class Parent resolves to the Main-typed property declared below, so this
            // stores the value in the parent field rather than setting the Control parent.
            Parent = parent;

            if (Properties.Settings.Default.RememberWorkspace) {
                if (Is.Valid(Properties.Settings.Default.MovementOrdersSize))
                    this.Size = Properties.Settings.Default.MovementOrdersSize;
                if (Is.Valid(Properties.Settings.Default.MovementOrdersLocation))
                    this.Location = Properties.Settings.Default.MovementOrdersLocation;
                if (Is.Valid(Properties.Settings.Default.MovementOrdersSplitter))
                    this.superSplitter1.SplitterDistance = Properties.Settings.Default.MovementOrdersSplitter;
            }

            // The brushes copy the list back colours after InitializeComponent has run, so they
            // take the colours set in the designer.
            this.MAIN_BACKGROUND = new SolidBrush(this.orderList.BackColor);
            this.CURRENT_BACKGROUND = new SolidBrush(this.currentList.BackColor);
            this.PREPARED_BACKGROUND = new SolidBrush(this.preparedList.BackColor);

            textinfoLabel.Text = "";

            this.simulation = simulation;
            // These readonly fields are declared with empty values and can only be given their
            // localized text here in the constructor.
            this.unspecified = simulation.Loc.Get(3000, "any");
            this.unspecifiedSignal = simulation.Loc.Get(3015, "any signal");
            this.ORDER_STRING = simulation.Loc.Get(3003, "orders");
            this.ORDER_STRING_SINGULAR = simulation.Loc.Get(3008, "order");

            this.orderList.ListViewItemSorter = new MovementOrderListViewSorter();

            // The lists are filled before the event handlers are attached.
            GetCurrentTrains();

            // These three subscriptions keep the form reachable from the simulation until
            // Disconnect removes them.
            simulation.consistList.onMovementOrdersChange += new OnMovementOrdersChange(consistList_onMovementOrdersChange);
            simulation.schedule.OnSpawn += new RenviRen.TimeTable.OnSpawn(schedule_OnSpawn);
            simulation.OnDeSpawn += new OnDespawn(simulation_OnDeSpawn);

            // The last column takes the remaining client width, less 5 pixels; with a client width
            // of 300 and a first column of 100, the second column becomes 195.
            currentList.Columns[1].Width = currentList.ClientSize.Width - currentList.Columns[0].Width - 5;
            preparedList.Columns[1].Width = preparedList.ClientSize.Width - preparedList.Columns[0].Width - 5;
            // The same rule over four columns: column 3 gets the client width minus columns 0 to
            // 2, minus 5.
            orderList.Columns[3].Width = orderList.ClientSize.Width - orderList.Columns[0].Width - orderList.Columns[1].Width - orderList.Columns[2].Width - 5;

            SetCurrentTabText("");
            SetPreparedTabText("");

            SetListButtonsMode(EditMode.Off);
        }

        /// <summary>
        /// Removing with new delegate instances works because delegates compare equal when they
        /// have the same target and method.
        /// </summary>
        public void Disconnect() {
            simulation.consistList.onMovementOrdersChange -= new OnMovementOrdersChange(consistList_onMovementOrdersChange);
            simulation.schedule.OnSpawn -= new RenviRen.TimeTable.OnSpawn(schedule_OnSpawn);
            simulation.OnDeSpawn -= new OnDespawn(simulation_OnDeSpawn);

            // Tags are cleared first so the list items no longer point at order objects;
            // ListView.Clear then removes the columns as well as the items.
            foreach (ListViewItem item in this.orderList.Items) {
                item.Tag = null;
            }
            this.orderList.Clear();
            // After this the focus handlers below see a null simulation and skip the shortcut
            // calls.
            simulation = null;
        }

        public EditMode Mode {
            get { return mode; }
            set { mode = value; }
        }

        #region Selecting Controls

        #endregion

        /// <summary>
        /// Builds the station drop-down for an order and names it STATION so CheckControl and the
        /// validators can find it. The order is kept in Tag for the change handler. Station keys
        /// come from GetStationNames("nl") and are filtered by the movement order permissions for
        /// the kind. SpotCars and StableCars also need a matching shunting sequence, and
        /// TimeTableAssignment needs an entry in AreaUIIndex. Items hold the names in the current
        /// language, not the keys.
        /// </summary>
        private ComboBox CreateStationCombo(MovementOrder order, MovementOrder.Kind kind, string currentValue) {
            ComboBox control = new ComboBox();
            control.Name = "STATION";
            control.Tag = order;

            control.SelectedValueChanged += new EventHandler(stationCombo_SelectedValueChanged);

            control.DropDownStyle = ComboBoxStyle.DropDownList;

            foreach (string stationName in this.simulation.GetStationNames("nl")) {
                if (simulation.MovementOrderPermissions.Allowed(stationName, kind)) {
                    // special case filtering for the instances where stations might not be suitable.
                    if (kind == MovementOrder.Kind.SpotCars) {
                        if (this.simulation.HasSequencesFor(stationName, RenviRen.GamePlay.FreeShunting.SequenceType.SpotCars)) {
                            control.Items.Add(this.simulation.GetStationName(stationName, this.simulation.Loc.Language));
                        }
                    } else if (kind == MovementOrder.Kind.StableCars) {
                        if (this.simulation.HasSequencesFor(stationName, RenviRen.GamePlay.FreeShunting.SequenceType.StableCars)) {
                            control.Items.Add(this.simulation.GetStationName(stationName, this.simulation.Loc.Language));
                        }
                    } else if (kind == MovementOrder.Kind.TimeTableAssignment) {
                        if (this.simulation.AreaUIIndex.ContainsKey(stationName)) {
                            control.Items.Add(this.simulation.GetStationName(stationName, this.simulation.Loc.Language));
                        }
                    } else {
                        control.Items.Add(this.simulation.GetStationName(stationName, this.simulation.Loc.Language));
                    }
                }
            }

            // With no current value the box is marked yellow and nothing is selected. A stored
            // station that was filtered out is also left unselected, so the DropDownList text
            // stays empty and the STATION check fails.
            if (String.IsNullOrEmpty(currentValue)) {
                control.BackColor = this.yellowBox;
            } else {
                control.BackColor = SystemColors.Window;

                string currentValueName = this.simulation.GetStationName(currentValue, this.simulation.Loc.Language);
                if (control.Items.Contains(currentValueName)) {
                    control.SelectedIndex = control.Items.IndexOf(currentValueName);
                }
            }

            return control;
        }

        /// <summary>
        /// Focus moves to the cancel button before the sentence controls are built.
        /// </summary>
        private void ShowTurnaround(TurnaroundOrder order, string[] template) {
            cancelEditingButton.Focus();

            // GetControls
            #region Controls

            ComboBox station = CreateStationCombo(order, order.MovementKind, order.Station);
            // The track list depends on the order's station, so it is built from order.Station
            // together with the stored track.
            System.Windows.Forms.ComboBox track = this.CreateTrackCombo(order.MovementKind, order.Station, order.Track);

            #endregion

            // withControl starts false for each template item and is passed by ref through both
            // ConvertControl calls before ToLabel receives it.
            foreach (string item in template) {
                bool withControl = false;

                ConvertControl(station, "STATION", item, ref withControl);
                ConvertControl(track, "TRACK", item, ref withControl);
                ToLabel(item, withControl);
            }
        }

        /// <summary>
        /// Text box for a free value; an empty start value gives the yellow marker, otherwise the
        /// text is filled in on the normal window colour.
        /// </summary>
        private Control GetTextBox(string text, string name, string hint) {
            SuperTextBox control = new SuperTextBox(hint);
            control.Name = name;

            if (!String.IsNullOrEmpty(text)) {
                control.BackColor = SystemColors.Window;
                control.Text = text;
            } else {
                control.BackColor = this.yellowBox;
            }

            control.Width = 70;
            control.TextChanged += new EventHandler(textbox_TextChanged);
            // While the box has focus, the simulation shortcuts are switched off so typing does
            // not trigger them.
            control.Enter += new EventHandler(textbox_Enter);
            control.Leave += new EventHandler(textbox_Leave);

            return control;
        }

        /// <summary>
        /// The range is widened by one on each side so that stepping past an end reaches Maximum or
        /// Minimum, which control_ValueChanged turns into a wrap. For minutes 0 to 59 the range is
        /// -1 to 60. initialValue must lie within that widened range, because NumericUpDown throws
        /// ArgumentOutOfRangeException otherwise.
        /// </summary>
        private Control GetUpDown(decimal initialValue, decimal max, decimal min, string name, string hint) {
            NumericUpDown control = new NumericUpDown();
            control.Name = name;
            control.Maximum = max + 1;
            control.Minimum = min - 1;
            control.Value = initialValue;
            control.Width = 35;
            control.TextAlign = HorizontalAlignment.Right;
            control.ValueChanged += new EventHandler(control_ValueChanged);
            control.Enter += new EventHandler(control_Enter);
            control.Leave += new EventHandler(control_Leave);
            return control;
        }

        private void control_Leave(object sender, EventArgs e) {
            if (this.simulation != null) this.simulation.EnableShortCuts();
        }

        private void control_Enter(object sender, EventArgs e) {
            if (this.simulation != null) this.simulation.DisableShortCuts();
        }

        /// <summary>
        /// Wraps a value that stepped onto one of the widened ends. The handler detaches itself
        /// first so that setting Value does not call it again, and it re-attaches at the end.
        /// Example: MINUTES at 59 stepped up reaches Maximum 60, is set to Minimum + 1 = 0, and
        /// HOURS is raised by one.
        /// </summary>
        private void control_ValueChanged(object sender, EventArgs e) {
            NumericUpDown control = sender as NumericUpDown;

            control.ValueChanged -= new EventHandler(control_ValueChanged);

            if (control.Value == control.Maximum) {
                control.Value = control.Minimum + 1;

                // Only a control named MINUTES carries into HOURS. The HOURS box keeps its own
                // handler attached, so a carry that pushes HOURS past its own range wraps HOURS in
                // turn.
                if (this.orderSentence.Controls.ContainsKey("HOURS")) {
                    NumericUpDown hours = this.orderSentence.Controls["HOURS"] as NumericUpDown;
                    if (control.Name == "MINUTES") {
                        hours.Value += 1;
                    }
                }
            } else if (control.Value == control.Minimum) {
                // Stepping below the real minimum wraps to the real maximum; for minutes, going
                // below 0 gives 59 and HOURS drops by one.
                control.Value = control.Maximum - 1;

                if (this.orderSentence.Controls.ContainsKey("HOURS")) {
                    NumericUpDown hours = this.orderSentence.Controls["HOURS"] as NumericUpDown;
                    if (control.Name == "MINUTES") {
                        hours.Value -= 1;
                    }
                }
            }

            control.ValueChanged += new EventHandler(control_ValueChanged);
        }

        private void textbox_Leave(object sender, EventArgs e) {
            if (this.simulation != null) this.simulation.EnableShortCuts();
        }

        private void textbox_Enter(object sender, EventArgs e) {
            if (this.simulation != null) this.simulation.DisableShortCuts();
        }

        /// <summary>
        /// A null item becomes an empty label. The top padding lines the text up with the bottom of
        /// the input controls next to it.
        /// </summary>
        private Control GetSentenceLabel(string item) {
            Label control = new Label();
            control.Font = this.sentenceFont;
            control.TextAlign = ContentAlignment.BottomLeft;
            control.Padding = new Padding(0, 5, 0, 0);

            control.Text = item ?? "";
            control.Margin = Padding.Empty;
            control.AutoSize = true;

            // A lone full stop, ignoring surrounding spaces, gets the larger centred font and less
            // padding.
            if (control.Text.Trim() == ".") {
                control.Font = this.sentenceFontLarge;
                control.TextAlign = ContentAlignment.MiddleCenter;
                control.Padding = new Padding(0, 2, 0, 0);
            }

            return control;
        }

        /// <summary>
        /// Every validator follows this pattern: status starts true, becomes false if the current
        /// edit type is a different one, and then each CheckControl can only turn it false. A named
        /// control that is not in the sentence does not count as a failure.
        /// </summary>
        private bool RenumberValid() {
            bool status = true;

            if (this.EditOrderType != EditType.Renumber) status = false;

            this.CheckControl(ref status, "NEWID");
            this.CheckControl(ref status, "STATION");

            return status;
        }

        private bool TimeTableAssignmentValid() {
            bool status = true;

            if (this.EditOrderType != EditType.TimeTableAssignment) status = false;

            this.CheckControl(ref status, "NEWID");
            this.CheckControl(ref status, "STATION");

            // The template choice must exist, and an entry with a negative ID is refused as well
            // as an empty list or no selection.
            if (status && this.orderSentence.Controls.ContainsKey("TEMPLATE")) {
                ComboBox template = this.orderSentence.Controls["TEMPLATE"] as ComboBox;
                if (template.Items.Count > 0 && template.SelectedItem != null) {
                    PlatformItemListTemplateManager.Display platformtemplate = template.SelectedItem as PlatformItemListTemplateManager.Display;
                    if (platformtemplate.ID < 0) status = false;
                } else {
                    status = false;
                }
            }

            return status;
        }

        private bool CallValid() {
            bool status = true;

            if (this.EditOrderType != EditType.Call) status = false;

            this.CheckControl(ref status, "STATION");

            return status;
        }

        private bool TurnaroundValid() {
            bool status = true;

            if (this.EditOrderType != EditType.Turnaround) status = false;

            this.CheckControl(ref status, "STATION");

            return status;
        }

        private bool CoupleValid() {
            bool status = true;

            if (this.EditOrderType != EditType.Couple) status = false;

            this.CheckControl(ref status, "STATION");
            this.CheckControl(ref status, "IDLEFT");
            this.CheckControl(ref status, "IDRIGHT");
            this.CheckControl(ref status, "NEWID");

            return status;
        }

        private bool UncoupleValid() {
            bool status = true;

            if (this.EditOrderType != EditType.Uncouple) status = false;

            this.CheckControl(ref status, "STATION");
            this.CheckControl(ref status, "COUPLEID");

            // The two new IDs must both be filled in and must differ from each other.
            if (status && this.orderSentence.Controls.ContainsKey("IDLEFT") && this.orderSentence.Controls.ContainsKey("IDRIGHT")) {
                string left = this.orderSentence.Controls["IDLEFT"].Text;
                string right = this.orderSentence.Controls["IDRIGHT"].Text;

                if (left == right) status = false;
                if (string.IsNullOrEmpty(left)) status = false;
                if (string.IsNullOrEmpty(right)) status = false;
            }

            if (status && this.orderSentence.Controls.ContainsKey("DIRECTIONLEFT") && this.orderSentence.Controls.ContainsKey("DIRECTIONRIGHT")) {
                Button left = (Button)this.orderSentence.Controls["DIRECTIONLEFT"];
                Button right = (Button)this.orderSentence.Controls["DIRECTIONRIGHT"];

                // The direction buttons carry their current Direction in Tag, so Tag must hold a
                // Direction when this runs.
                Direction l = (Direction)left.Tag;
                Direction r = (Direction)right.Tag;

                // A left part facing Right with a right part facing Left is refused.
                if (l == Direction.Right && r == Direction.Left) status = false;
            }

            // A consist with fewer than two cars cannot be split; CurrentConsist must be set for
            // this check.
            if (status && this.CurrentConsist.Vehicles.CarCount < 2) status = false;

            return status;
        }

        private bool ChangeDriverValid() {
            bool status = true;

            if (this.EditOrderType != EditType.ChangeDriver) status = false;

            this.CheckControl(ref status, "STATION");

            return status;
        }

        private bool StopAheadValid() {
            bool status = true;

            if (this.EditOrderType != EditType.StopAhead) status = false;

            this.CheckControl(ref status, "STATION");

            return status;
        }

        private bool SwitchLockValid() {
            bool status = true;

            if (this.EditOrderType != EditType.SwitchLock) status = false;

            this.CheckControl(ref status, "STATION");
            this.CheckControl(ref status, "TRACK");
            this.CheckControl(ref status, "SWITCHLOCK");

            // For the first switch lock action (index 0), a NEWID value is also required; other
            // actions do not need it.
            if (status && this.orderSentence.Controls.ContainsKey("SWITCHLOCKACTIONS") && this.orderSentence.Controls.ContainsKey("NEWID")) {
                ComboBox action = this.orderSentence.Controls["SWITCHLOCKACTIONS"] as ComboBox;
                TextBox id = this.orderSentence.Controls["NEWID"] as TextBox;

                if (action.SelectedIndex == 0 && String.IsNullOrEmpty(id.Text)) status = false;
            }

            return status;
        }

        /// <summary>
        /// Turns valid false only when it is still true and the named control exists with empty
        /// Text. Once one check has failed, later checks do nothing.
        /// </summary>
        private void CheckControl(ref bool valid, string name) {
            if (valid && this.orderSentence.Controls.ContainsKey(name) && String.IsNullOrEmpty(this.orderSentence.Controls[name].Text)) valid = false;
        }

        private bool PullUpValid() {
            bool status = true;

            if (this.EditOrderType != EditType.PullUp) status = false;

            this.CheckControl(ref status, "STATION");

            return status;
        }

        private bool StopShortValid() {
            bool status = true;

            if (this.EditOrderType != EditType.StopShort) status = false;

            this.CheckControl(ref status, "STATION");

            // The distance must parse as a float using the current culture; an empty box fails to
            // parse and so is refused.
            if (status && this.orderSentence.Controls.ContainsKey("DISTANCE")) {
                string text = this.orderSentence.Controls["DISTANCE"].Text;
                float number = 0f;
                if (!float.TryParse(text, out number)) status = false;
            }

            return status;
        }

        private bool SpurValid() {
            bool status = true;

            if (this.EditOrderType != EditType.Spur) status = false;

            if (status && this.orderSentence.Controls.ContainsKey("SPUR")) {
                // The DUMMYSPUR entry is a placeholder in the list and cannot be chosen as a real
                // spur.
                Spur spur = (Spur)(this.orderSentence.Controls["SPUR"] as ComboBox).SelectedItem;
                if (spur.Name == "DUMMYSPUR") status = false;
            }

            return status;
        }

        private bool StableCarsValid() {
            bool status = true;

            if (this.EditOrderType != EditType.StableCars) status = false;

            this.CheckControl(ref status, "STATION");
            this.CheckControl(ref status, "TRACK");
            this.CheckControl(ref status, "SEQUENCE");

            return status;
        }

        private bool SpotCarsSpecifyValid() {
            bool status = true;

            if (this.EditOrderType != EditType.SpotCarsSpecify) status = false;

            this.CheckControl(ref status, "STATION");
            this.CheckControl(ref status, "TRACK");
            this.CheckControl(ref status, "SEQUENCE");

            return status;
        }

        private bool SpotCarsValid() {
            bool status = true;

            if (this.EditOrderType != EditType.SpotCars) status = false;

            this.CheckControl(ref status, "STATION");
            this.CheckControl(ref status, "TRACK");
            this.CheckControl(ref status, "SEQUENCE");

            // Text typed into the NEWID box takes precedence over the selected item. After
            // trimming, it must match an entry in the list exactly; " 1234 " becomes "1234" and is
            // accepted only if that string is one of the items.
            if (status && this.orderSentence.Controls.ContainsKey("NEWID")) {
                ComboBox consistNetwork = this.orderSentence.Controls["NEWID"] as ComboBox;
                string oldValue = consistNetwork.SelectedItem as string;
                string newValue = consistNetwork.Text;
                if (oldValue != newValue) {
                    oldValue = newValue;
                }

                if (String.IsNullOrEmpty(oldValue)) {
                    status = false;
                } else {
                    oldValue = oldValue.Trim();

                    if (!consistNetwork.Items.Contains(oldValue)) status = false;
                }
            }

            return status;
        }

        /// <summary>
        /// Every validator and ResetMode call runs on each check. Because each validator fails and
        /// each ResetMode does nothing unless its type is EditOrderType, only the current type sets
        /// the buttons to AddValid or back to Editing/Adding. When EditOrderType is none of these
        /// types, the button mode is left as it is.
        /// </summary>
        private void RunValidityCheck() {

            if (this.RenumberValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.Renumber);
            }

            if (this.TurnaroundValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.Turnaround);
            }

            if (this.CallValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.Call);
            }

            if (this.CoupleValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.Couple);
            }

            if (this.UncoupleValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.Uncouple);
            }

            if (this.ChangeDriverValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.ChangeDriver);
            }

            if (this.PullUpValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.PullUp);
            }

            if (this.StopShortValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.StopShort);
            }

            if (this.StopAheadValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.StopAhead);
            }

            if (this.SwitchLockValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.SwitchLock);
            }

            if (this.SpurValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.Spur);
            }

            if (this.SpotCarsValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.SpotCars);
            }

            if (this.SpotCarsSpecifyValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.SpotCarsSpecify);
            }

            if (this.StableCarsValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.StableCars);
            }

            if (this.TimeTableAssignmentValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.TimeTableAssignment);
            }

            if (this.ChangePassengersValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.ChangePassengers);
            }

            if (this.TargetOrderValid()) {
                this.SetListButtonsMode(EditMode.AddValid);
            } else {
                ResetMode(EditOrderType, EditType.Target);
            }
        }

        /// <summary>
        /// The PATH button holds the chosen route as a list of strings in Tag. The string indexer
        /// returns null for a missing control, so a missing button, a missing route or an empty
        /// route all fail.
        /// </summary>
        private bool TargetOrderValid() {
            bool status = true;

            if (this.EditOrderType != EditType.Target) status = false;

            this.CheckControl(ref status, "STATION");
            if (status) {
                Button p = this.orderSentence.Controls["PATH"] as Button;
                if (p != null && p.Tag != null) {
                    List<string> path = p.Tag as List<string>;
                    if (path.Count == 0) status = false;
                }
                else {
                    status = false;
                }
            }

            return status;
        }

        private bool ChangePassengersValid() {
            bool status = true;

            if (this.EditOrderType != EditType.ChangePassengers) status = false;

            this.CheckControl(ref status, "NEWID");
            this.CheckControl(ref status, "STATION");

            return status;
        }

        #endregion
        #region Helpers

        int orderlistIndex = -1;
        /// <summary>
        /// These placeholders are replaced with localized text in the constructor.
        /// </summary>
        readonly string unspecified = "";
        readonly string unspecifiedSignal = "";

        /// <summary>
        /// Drops the buttons from AddValid back to the editing or adding mode, but only when the
        /// failed check belongs to the current edit type.
        /// </summary>
        private void ResetMode(EditType type, EditType match) {
            if (type == match) {
                if (this.editing) {
                    this.SetListButtonsMode(EditMode.Editing);
                } else {
                    this.SetListButtonsMode(EditMode.Adding);
                }
            }
        }

        public Sim Simulation {
            get { return simulation; }
            set { simulation = value; }
        }

        public Consist CurrentConsist {
            get { return currentConsist; }
            set { currentConsist = value; }
        }

        public Main Parent {
            get { return this.parent; }
            set { this.parent = value; }
        }
        
        /// <summary>
        /// Setting the flag to true reloads the trains and details at once, but only in the modes
        /// where no order is being added or edited. In other modes the flag is just stored, and
        /// setting it to false does nothing more.
        /// </summary>
        public bool RequireUpdate {
            get { return requireUpdate; }
            set {
                requireUpdate = value;
                if (this.RequireUpdate) {
                    if (this.Mode == EditMode.Off ||
                        this.Mode == EditMode.AllowAdd ||
                        this.Mode == EditMode.AllowAddEdit ||
                        this.Mode == EditMode.AllowEditAddDelete) {
                        this.GetCurrentTrains();
                        this.FillDetails();
                    }
                }
            }
        }

        #endregion

    }
}
