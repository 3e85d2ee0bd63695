/*
 * Builds the order "sentence" editor of the movement orders form and checks whether the entered
 * order is complete. Station combos, text boxes, up-down boxes and labels are created with fixed
 * names such as "STATION", "NEWID" or "HOURS", and the checks later look them up by those names in
 * orderSentence.Controls. RunValidityCheck runs one check per edit type, and only the check
 * matching EditOrderType can pass or change the list buttons. The constructor restores the saved
 * layout and subscribes to simulation events, Disconnect detaches them again, and the focus
 * handlers suspend simulation shortcuts while an input control has focus.
 */
namespace Signals_Basic.Forms
{
	using Common.Helpers;
	using Common.Widgets;
	using RenviRen;
	using RenviRen.Infrastructure.Platforms;
	using RenviRen.Infrastructure;
	using RenviRen.GamePlay.FreeShunting;
	using RenviRen.MovementOrders;
	using RenviRen.Simulation;
	using RenviRen.TimeTable;
	using RenviRen.Vehicles;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	
	public partial class MovementOrdersForm : Form
	{
		/// <summary>
		/// Default sentence font, 14 pixels bold; GetSentenceLabel switches to the 18-pixel font
		/// below only for a lone full stop.
		/// </summary>
		readonly Font sentenceFont =
			new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold, GraphicsUnit.Pixel);
		readonly Font sentenceFontLarge =
			new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold, GraphicsUnit.Pixel);
		
		/// <summary>
		/// Background for an input that is still empty, so the fields the user must fill stand out;
		/// filled inputs use SystemColors.Window.
		/// </summary>
		readonly Color yellowBox     = Color.FromArgb(0xFF, 0xFD, 0x60);
		readonly Color yellowControl = Color.FromArgb(0xFF, 0xF5, 0xBB);
		
		/// <summary>
		/// Builds a drop-down-only station list for the given order kind, tagged with the order so
		/// the change handler can reach it. Only stations that the permissions allow for this kind
		/// are listed. Free shunting and stabling also need sequences of the matching type, and
		/// Target needs an entry in AreaUIIndex. Entries are display names in the current language,
		/// so currentValue is translated the same way before it is matched. If that name is not in
		/// the list, nothing is selected, yet the box keeps the normal background.
		/// </summary>
		private ComboBox CreateStationCombo(MovementOrder order, MovementOrder.Kind kind, string currentValue)
		{
			ComboBox cboStation = new ComboBox();
			cboStation.Name = "STATION";
			cboStation.Tag  = order;
			cboStation.SelectedValueChanged += stationCombo_SelectedValueChanged;
			cboStation.DropDownStyle = ComboBoxStyle.DropDownList;
			
			// The station keys are enumerated with a fixed "nl" argument, while each displayed
			// entry is built with the current language.
			foreach(string stationSubject in simulation.GetStationNames("nl")) {
				if (simulation.MovementOrderPermissions.Allowed(stationSubject, kind)) {
					if (kind == MovementOrder.Kind.FreeShunting) {
						if (simulation.HasSequencesFor(stationSubject, SequenceType.FreeShunting)) {
							cboStation.Items.Add(simulation.GetStationName(stationSubject, simulation.Loc.Language));
						}
					} else if (kind == MovementOrder.Kind.StableCars) {
						if (simulation.HasSequencesFor(stationSubject, SequenceType.Stabling)) {
							cboStation.Items.Add(simulation.GetStationName(stationSubject, simulation.Loc.Language));
						}
					} else if (kind == MovementOrder.Kind.Target) {
						if (simulation.AreaUIIndex.ContainsKey(stationSubject)) {
							cboStation.Items.Add(simulation.GetStationName(stationSubject, simulation.Loc.Language));
						}
					} else {
						cboStation.Items.Add(simulation.GetStationName(stationSubject, simulation.Loc.Language));
					}
				}
			}
			
			// An empty current value marks the box as still required.
			if (string.IsNullOrEmpty(currentValue)) {
				cboStation.BackColor = yellowBox;
			} else {
				cboStation.BackColor = SystemColors.Window;
				string name = simulation.GetStationName(currentValue, simulation.Loc.Language);
				
				if (cboStation.Items.Contains(name)) {
					cboStation.SelectedIndex = cboStation.Items.IndexOf(name);
				}
			}
			
			return cboStation;
		}
		
		/// <summary>
		/// Builds the station and track combos once, then walks the template parts. Each part is
		/// offered to ConvertControl for both field names, and the flag it may set is passed to
		/// ToLabel.
		/// </summary>
		private void ShowTurnaround(TurnaroundOrder order, string[] template)
		{
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo   = CreateTrackCombo(order.MovementKind, order.Station, order.Track);
			bool forceCreateBeforeText;
			
			foreach(string part in template) {
				// The flag is reset for each part, so a value set for one part does not carry over
				// to the next.
				forceCreateBeforeText = false;
				
				ConvertControl(stationCombo, "STATION", part, ref forceCreateBeforeText);
				ConvertControl(trackCombo, "TRACK", part, ref forceCreateBeforeText);
				
				ToLabel(part, forceCreateBeforeText);
			}
		}
		
		/// <summary>
		/// Creates a text box with a hint, 70 pixels wide, shown in yellow while empty. Its focus
		/// handlers switch simulation shortcuts off on enter and back on when focus leaves.
		/// </summary>
		private Control GetTextBox(string text, string name, string hint)
		{
			SuperTextBox tb = new SuperTextBox(hint);
			tb.Name         = name;
			
			if (!string.IsNullOrEmpty(text)) {
				tb.BackColor = SystemColors.Window;
				tb.Text      = text;
			} else {
				tb.BackColor = yellowBox;
			}
			
			tb.Width = 70;
			tb.TextChanged += textbox_TextChanged;
			tb.Enter       += textbox_Enter;
			tb.Leave       += textbox_Leave;
			return tb;
		}
		
		/// <summary>
		/// The range is widened by one on each side, and these extra values act as wrap markers for
		/// control_ValueChanged. For example, min 0 and max 59 give Minimum -1 and Maximum 60.
		/// </summary>
		private Control GetUpDown(decimal initialValue, decimal max, decimal min, string name, string hint)
		{
			NumericUpDown nud = new NumericUpDown();
			nud.Name      = name;
			nud.Maximum   = max + 1;
			nud.Minimum   = min - 1;
			nud.Value     = initialValue;
			nud.Width     = 35;
			nud.TextAlign = HorizontalAlignment.Right;
			nud.ValueChanged += control_ValueChanged;
			nud.Enter        += control_Enter;
			nud.Leave        += control_Leave;
			return nud;
		}
		
		/// <summary>
		/// Re-enables simulation shortcuts when focus leaves. After Disconnect, simulation is null
		/// and nothing is done.
		/// </summary>
		private void control_Leave(object sender, EventArgs e)
		{
			if (simulation != null)
			{
				simulation.EnableShortCuts();
			}
		}
		
		private void control_Enter(object sender, EventArgs e)
		{
			if (simulation != null)
			{
				simulation.DisableShortCuts();
			}
		}
		
		/// <summary>
		/// Wraps a value that reaches one of the marker limits set by GetUpDown. With Minimum -1
		/// and Maximum 60, stepping a MINUTES box to 60 sets it to 0 and adds one hour, and
		/// stepping it to -1 sets it to 59 and subtracts one hour. The HOURS box's own handler then
		/// wraps it if it lands on one of its markers. Only a box named MINUTES carries into HOURS.
		/// </summary>
		private void control_ValueChanged(object sender, EventArgs e)
		{
			NumericUpDown nud = (NumericUpDown)sender;
			// Detaches itself while it rewrites the value, so the assignment below does not call
			// this handler again; it is reattached at the end.
			nud.ValueChanged -= control_ValueChanged;
			if (nud.Value == nud.Maximum) {
				nud.Value = nud.Minimum + 1;
				if (orderSentence.Controls.ContainsKey("HOURS")) {
					NumericUpDown nudHours = orderSentence.Controls["HOURS"] as NumericUpDown;
					if (nud.Name == "MINUTES") {
						nudHours.Value = nudHours.Value + 1;
					}
				}
			}
			if (nud.Value == nud.Minimum) {
				nud.Value = nud.Maximum - 1;
				if (orderSentence.Controls.ContainsKey("HOURS")) {
					NumericUpDown nudHours = orderSentence.Controls["HOURS"] as NumericUpDown;
					if (nud.Name == "MINUTES") {
						nudHours.Value = nudHours.Value - 1;
					}
				}
			}
			nud.ValueChanged += control_ValueChanged;
		}
		
		private void textbox_Leave(object sender, EventArgs e)
		{
			if (simulation != null)
			{
				simulation.EnableShortCuts();
			}
		}
		
		private void textbox_Enter(object sender, EventArgs e)
		{
			if (simulation != null)
			{
				simulation.DisableShortCuts();
			}
		}
		
		/// <summary>
		/// Creates an auto-sized sentence fragment label; null text becomes empty. A fragment that
		/// is only a full stop gets the larger font, centred, with less top padding.
		/// </summary>
		private Control GetSentenceLabel(string item)
		{
			Label lbl         = new Label();
			lbl.Font          = sentenceFont;
			lbl.TextAlign     = System.Drawing.ContentAlignment.BottomLeft;
			lbl.Padding       = new Padding(0,5,0,0);
			lbl.Text          = item ?? "";
			lbl.Margin        = Padding.Empty;
			lbl.AutoSize      = true;
			
			if (lbl.Text.Trim() == ".") {
				lbl.Font      = sentenceFontLarge;
				lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
				lbl.Padding   = new Padding(0,2,0,0);
			}
			return lbl;
		}
		
		/// <summary>
		/// Each *Valid method starts from false unless EditOrderType is its own type. CheckControl
		/// does nothing once valid is false, so a check for another type always returns false.
		/// </summary>
		private bool RenumberValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.Renumber) {
				valid = false;
			}
			
			CheckControl(ref valid, "NEWID");
			CheckControl(ref valid, "STATION");
			
			return valid;
		}
		
		/// <summary>
		/// Also requires a selected TEMPLATE entry whose ID is zero or more; a negative ID or an
		/// empty selection fails. The check is skipped when no TEMPLATE control is present.
		/// </summary>
		private bool TimeTableAssignmentValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.TimeTableAssignment) {
				valid = false;
			}
			
			CheckControl(ref valid, "NEWID");
			CheckControl(ref valid, "STATION");
			
			if (valid) {
				if (orderSentence.Controls.ContainsKey("TEMPLATE")) {
					ComboBox cboTemplate = orderSentence.Controls["TEMPLATE"] as ComboBox;
					if (cboTemplate.Items.Count > 0 && cboTemplate.SelectedItem != null) {
						PlatformItemListTemplateManager.Display item = cboTemplate.SelectedItem as PlatformItemListTemplateManager.Display;
						if (item.ID < 0) {
							valid = false;
						}
					} else {
						valid = false;
					}
				}
			}
			
			return valid;
		}
		
		private bool CallValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.Call) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			
			return valid;
		}
		
		private bool TurnaroundValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.Turnaround) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			
			return valid;
		}
		
		private bool CoupleValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.Couple) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			CheckControl(ref valid, "IDLEFT");
			CheckControl(ref valid, "IDRIGHT");
			CheckControl(ref valid, "NEWID");
			
			return valid;
		}
		
		/// <summary>
		/// Besides the required fields, the IDLEFT and IDRIGHT texts must both be filled and must
		/// differ. The directions Up on the left together with Down on the right are rejected, and
		/// the current consist must have at least two cars.
		/// </summary>
		private bool UncoupleValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.Uncouple) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			CheckControl(ref valid, "COUPLEID");
			
			if (valid &&
			    orderSentence.Controls.ContainsKey("IDLEFT") &&
			    orderSentence.Controls.ContainsKey("IDRIGHT")
			   ) {
				string idLeft  = orderSentence.Controls["IDLEFT"].Text;
				string idRight = orderSentence.Controls["IDRIGHT"].Text;
				if (idLeft == idRight) {
					valid = false;
				}
				if (string.IsNullOrEmpty(idLeft)) {
					valid = false;
				}
				if (string.IsNullOrEmpty(idRight)) {
					valid = false;
				}
			}
			if (valid &&
			    orderSentence.Controls.ContainsKey("DIRECTIONLEFT") &&
			    orderSentence.Controls.ContainsKey("DIRECTIONRIGHT")
			   ) {
				Button btnDirectionLeft   = (Button)orderSentence.Controls["DIRECTIONLEFT"];
				Button btnDirectionRight  = (Button)orderSentence.Controls["DIRECTIONRIGHT"];
				// The direction buttons carry their Direction value in Tag.
				Direction dirLeft         = (Direction)btnDirectionLeft.Tag;
				Direction dirRight        = (Direction)btnDirectionRight.Tag;
				
				if (dirLeft == Direction.Up && dirRight == Direction.Down) {
					valid = false;
				}
			}
			
			if (valid && CurrentConsist.Vehicles.CarCount < 2) {
				valid = false;
			}
			
			return valid;
		}
		
		private bool ChangeDriverValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.ChangeDriver) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			
			return valid;
		}
		
		private bool StopAheadValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.StopAhead) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			
			return valid;
		}
		
		/// <summary>
		/// When the SWITCHLOCKACTIONS combo has its first entry (index 0) selected, a NEWID text is
		/// also required.
		/// </summary>
		private bool SwitchLockValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.SwitchLock) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			CheckControl(ref valid, "TRACK");
			CheckControl(ref valid, "SWITCHLOCK");
			
			if (valid &&
			    orderSentence.Controls.ContainsKey("SWITCHLOCKACTIONS") &&
			    orderSentence.Controls.ContainsKey("NEWID")) {
				ComboBox actions = orderSentence.Controls["SWITCHLOCKACTIONS"] as ComboBox;
				TextBox newID     = orderSentence.Controls["NEWID"] as TextBox;
				
				if (actions.SelectedIndex == 0 && string.IsNullOrEmpty(newID.Text)) {
					valid = false;
				}
			}
			return valid;
		}
		
		private bool PullUpValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.PullUp) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			
			return valid;
		}
		
		/// <summary>
		/// A DISTANCE text that does not parse as a float, including an empty one, fails the check;
		/// the parsed value itself is not used.
		/// </summary>
		private bool StopShortValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.StopShort) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			
			if (valid && orderSentence.Controls.ContainsKey("DISTANCE")) {
				string distanceStr = orderSentence.Controls["DISTANCE"].Text;
				float distance = 0;
				if (!float.TryParse(distanceStr, out distance)) {
					valid = false;
				}
			}
			
			return valid;
		}

		/// <summary>
		/// Uses no CheckControl. A spur named "DUMMYSPUR" counts as no choice.
		/// </summary>
		private bool SpurValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.Spur) {
				valid = false;
			}
			
			if (valid && orderSentence.Controls.ContainsKey("SPUR")) {
				ComboBox cboSpurs = orderSentence.Controls["SPUR"] as ComboBox;
				Spur spur = (Spur)cboSpurs.SelectedItem;
				
				if (spur.Name == "DUMMYSPUR") {
					valid = false;
				}
			}
			return valid;
		}
		
		private bool StableCarsValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.StableCars) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			CheckControl(ref valid, "TRACK");
			CheckControl(ref valid, "SEQUENCE");
			return valid;
		}
		
		private bool SpotCarsSpecifyValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.SpotCarsSpecify) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			CheckControl(ref valid, "TRACK");
			CheckControl(ref valid, "SEQUENCE");
			return valid;
		}
		
		/// <summary>
		/// For NEWID, the text typed in the combo wins over the selected item. After trimming, it
		/// must exactly match one of the listed services, so free text that matches no entry fails.
		/// </summary>
		private bool SpotCarsValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.SpotCars) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			CheckControl(ref valid, "TRACK");
			CheckControl(ref valid, "SEQUENCE");
			
			if (valid && orderSentence.Controls.ContainsKey("NEWID")) {
				ComboBox cboServices = orderSentence.Controls["NEWID"] as ComboBox;
				string text = cboServices.SelectedItem as string;
				string typed = cboServices.Text;
				if (text != typed) {
					text = typed;
				}
				if (string.IsNullOrEmpty(text)) {
					valid = false;
				} else {
					text = text.Trim();
					if (!cboServices.Items.Contains(text)) {
						valid = false;
					}
				}
			}
			return valid;
		}
		
		/// <summary>
		/// Clears valid when the named control exists and has empty text. A control that is not
		/// part of the current sentence passes, because not every sentence has every field. Once
		/// valid is false, it stays false.
		/// </summary>
		private void CheckControl(ref bool valid, string name)
		{
			if (valid &&
			    orderSentence.Controls.ContainsKey(name)) {
				// many but not all sentences require this field:
				if (string.IsNullOrEmpty(orderSentence.Controls[name].Text)) {
					valid = false;
				}
			}
		}
		
		/// <summary>
		/// Runs every check in turn. Because each check fails unless its type is current, and
		/// ResetMode only acts on a matching type, at most one block changes the buttons. A
		/// complete order sets AddValid; an incomplete one returns to Editing or Adding.
		/// </summary>
		private void RunValidityCheck()
		{
			if (RenumberValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.Renumber);
			}
			
			if (TurnaroundValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.Turnaround);
			}
			
			if (CallValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.Call);
			}
			
			if (CoupleValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.Couple);
			}
			
			if (UncoupleValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.Uncouple);
			}
			
			if (ChangeDriverValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.ChangeDriver);
			}
			
			if (PullUpValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.PullUp);
			}
			
			if (StopShortValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.StopShort);
			}
			
			if (StopAheadValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.StopAhead);
			}
			
			if (SwitchLockValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.SwitchLock);
			}
			
			if (SpurValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.Spur);
			}
			
			if (SpotCarsValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.SpotCars);
			}
			
			if (SpotCarsSpecifyValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.SpotCarsSpecify);
			}
			
			if (StableCarsValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.StableCars);
			}
			
			if (TimeTableAssignmentValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.TimeTableAssignment);
			}
			
			if (ChangePassengersValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.ChangePassengers);
			}
			
			if (TargetOrderValid()) {
				SetListButtonsMode(EditMode.AddValid);
			} else {
				ResetMode(EditOrderType, EditType.Target);
			}
		}
		
		/// <summary>
		/// Requires a PATH button whose Tag holds a non-empty string list. A missing button, a null
		/// Tag or an empty list all fail.
		/// </summary>
		private bool TargetOrderValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.Target) {
				valid = false;
			}
			
			CheckControl(ref valid, "STATION");
			
			if (valid) {
				// The key indexer gives null for a missing control, and that case is handled
				// below.
				Button btnPath = orderSentence.Controls["PATH"] as Button;
				if (btnPath != null) {
					if (btnPath.Tag != null) {
						List<string> path = btnPath.Tag as List<string>;
						if (path.Count == 0) {
							valid = false;
						}
					} else {
						valid = false;
					}
				} else {
					valid = false;
				}
			
			}
			return valid;
		}
		
		private bool ChangePassengersValid()
		{
			bool valid = true;
			
			if (EditOrderType != EditType.ChangePassengers) {
				valid = false;
			}
			
			CheckControl(ref valid, "NEWID");
			CheckControl(ref valid, "STATION");
			
			return valid;
		}
		
		/// <summary>
		/// Changes nothing unless type equals match. Otherwise it picks Editing when an existing
		/// order is being edited, else Adding.
		/// </summary>
		private void ResetMode(EditType type, EditType match)
		{
			if (type == match) {
				if (editing) {
					SetListButtonsMode(EditMode.Editing);
				} else {
					SetListButtonsMode(EditMode.Adding);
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
			get { return parent; }
			set { parent = value; }
		}
		
		/// <summary>
		/// Setting true reloads the trains and details only while Mode is Off, AllowAdd,
		/// AllowAddEdit or AllowEditAddDelete. In other modes the flag is stored without a refresh.
		/// </summary>
		public bool RequireUpdate {
			get { return requireUpdate; }
			set {
				requireUpdate = value;
				if (RequireUpdate) {
					if (Mode == EditMode.Off ||
					    Mode == EditMode.AllowAdd ||
					    Mode == EditMode.AllowAddEdit ||
					    Mode == EditMode.AllowEditAddDelete) {
						GetCurrentTrains();
						FillDetails();
					}
				}
			}
		}

		bool showCurrentOccupation = true;
		private SmartListViewSorter columnSorter = new SmartListViewSorter();
		readonly string unspecified = "";
		readonly string unspecifiedSignal = "";
		int orderlistIndex = -1;
		
		/// <summary>
		/// Layout is restored from settings only when RememberWorkspace is on, and each value only
		/// if Is.Valid accepts it. The brushes copy the list back colours, texts come from
		/// simulation.Loc by number, and the form subscribes to consist, spawn and despawn events,
		/// which Disconnect later removes. It starts with EditMode.Off.
		/// </summary>
		public MovementOrdersForm(Sim simulation, Main parent)
		{	
			InitializeComponent();
			
			// Parent is set before the simulation field is assigned further down.
			Parent = parent;
			if (Signals_Basic.Properties.Settings.Default.RememberWorkspace) {
				if (Is.Valid(Signals_Basic.Properties.Settings.Default.MovementOrdersSize)) {
					this.Size = global::Signals_Basic.Properties.Settings.Default.MovementOrdersSize;
				}
				
				if (Is.Valid(Signals_Basic.Properties.Settings.Default.MovementOrdersLocation)) {
					this.Location = global::Signals_Basic.Properties.Settings.Default.MovementOrdersLocation;
				}
				
				if (Is.Valid(Signals_Basic.Properties.Settings.Default.MovementOrdersSplitter)) {
					superSplitter1.SplitterDistance = global::Signals_Basic.Properties.Settings.Default.MovementOrdersSplitter;
				}
			}
			
			MAIN_BACKGROUND    = new SolidBrush(orderList.BackColor);
			CURRENT_BACKGROUND = new SolidBrush(currentList.BackColor);
			PREPARED_BACKGROUND = new SolidBrush(preparedList.BackColor);
			textinfoLabel.Text     = "";
			
			this.simulation = simulation;
			unspecified = simulation.Loc.Get(3000, "any");
			unspecifiedSignal = simulation.Loc.Get(3015, "any signal");
			
			ORDER_STRING = simulation.Loc.Get(3003, "orders");
			ORDER_STRING_SINGULAR = simulation.Loc.Get(3008, "order");
			
			orderList.ListViewItemSorter = new MovementOrderListViewSorter();
			
			ShowTrainsInOutsideAreas = true;
			GetCurrentTrains();
			simulation.consistList.onMovementOrdersChange += consistList_onMovementOrdersChange;
			simulation.schedule.OnSpawn += schedule_OnSpawn;
			simulation.OnDeSpawn += simulation_OnDeSpawn;
			
			// The last column of each list takes the client width left after the other columns,
			// minus 5 pixels.
			currentList.Columns[1].Width  = currentList.ClientSize.Width - currentList.Columns[0].Width - 5;
			preparedList.Columns[1].Width = preparedList.ClientSize.Width - preparedList.Columns[0].Width - 5;
			orderList.Columns[3].Width    = orderList.ClientSize.Width - orderList.Columns[0].Width - orderList.Columns[1].Width - orderList.Columns[2].Width - 5;
			
			SetCurrentTabText("");
			SetPreparedTabText("");
			SetListButtonsMode(EditMode.Off);
		}

		/// <summary>
		/// Detaches the same three handlers the constructor attached, clears the item tags and the
		/// order list, then drops the simulation. After this, the focus handlers skip their
		/// shortcut calls because simulation is null.
		/// </summary>
		public void Disconnect()
		{
			simulation.consistList.onMovementOrdersChange -= consistList_onMovementOrdersChange;
			simulation.schedule.OnSpawn       -= schedule_OnSpawn;
			simulation.OnDeSpawn    -= simulation_OnDeSpawn;
			foreach (System.Windows.Forms.ListViewItem item in orderList.Items) {
				item.Tag = null;
			}
			orderList.Clear();
			simulation = null;
		}
		
		public EditMode Mode {
			get { return mode; }
			set { mode = value; }
		}
	}
}
