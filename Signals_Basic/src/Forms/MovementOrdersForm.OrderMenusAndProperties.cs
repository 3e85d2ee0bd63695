/*
 * Builds and edits movement orders for the current consist from the controls of the form's order
 * sentence. Each order-type menu handler does four things. It records the edit type in
 * EditOrderType and stores a new order, with placeholder values, in that type's *Added field. It
 * flags the order as user-created and shows it with the simulation's template for CurrentConsist.
 * Finally it puts the list buttons into adding mode. FillOrderProperties later dispatches on an
 * EditType to a per-type Fill method. When the editing flag is set, that method first swaps the
 * *Added field for the order tagged on the selected prepared-list row, so one code path serves
 * both new and existing orders. Deleting removes the selected prepared order from the consist
 * bound to the list and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenviRen.Vehicles;
using RenviRen.MovementOrders;
using Common.Widgets;
using RenviRen.Simulation;

namespace Signals_Basic.Forms
{
	/// <summary>
	/// Dieses Fenster dient zur Zielbestimmung und zur Bearbeitung der Fahrzeitanweisungen.
	/// </summary>
	public partial class MovementOrdersForm : Form
	{
		private void coupleToolStripMenuItem_Click(object sender, EventArgs e)
		{

			EditOrderType = EditType.Couple;
			// The int.MinValue, empty-string and -1 arguments are placeholders. When editing is
			// false, FillCoupleOrderProperties overwrites Track, Station, ID_Partner, NewID and
			// Direction on this same object from the controls.
			coupleAdded = new CoupleOrder(int.MinValue, "", int.MinValue, "", "", "", "", RenviRen.Vehicles.Direction.Right, false, false, -1);
			// Only the menu handlers set UserCreated. Orders taken from the prepared list in
			// editing mode keep whatever flag they already carry, because no Fill method touches
			// it.
			coupleAdded.UserCreated = true;

			// The new order stays in coupleAdded. It is shown together with the template the
			// simulation returns for CurrentConsist and this order.
			ShowCouple(coupleAdded, simulation.GetMOTemplate(CurrentConsist, coupleAdded));

			this.SetListButtonsMode(EditMode.Adding);
		}

		private void uncoupleToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.Uncouple;
			// Both directions start as Right and the numeric slots hold placeholders.
			// FillUncoupleOrderProperties later replaces LeftID, RightID, UncoupleIndex and both
			// directions from the controls.
			uncoupleAdded = new UncoupleOrder(int.MinValue, "", int.MinValue, "", "", "", "", 0, Direction.Right,
				Direction.Right, -1, -1, false, false, -1);
			uncoupleAdded.UserCreated = true;

			ShowUncouple(uncoupleAdded, simulation.GetMOTemplate(CurrentConsist, uncoupleAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		private void callDispatcherToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.Call;
			// FillCallOrderProperties sets only Station and Track on this object, so every other
			// constructor value given here stays on the order.
			callAdded = new CallOrder(int.MinValue, null, int.MinValue, "", "", -1);
			callAdded.UserCreated = true;

			ShowCall(callAdded, simulation.GetMOTemplate(CurrentConsist, callAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		private void changeDriverToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.ChangeDriver;
			// The default driver type is train driver, and the time is taken from the
			// simulation clock when the menu item is clicked.
			driverAdded = new ChangeDriverOrder(int.MinValue, null, int.MinValue, "", "", -1,RenviRen.Drivers.Driver.Type.Train, simulation.timer.Now);
			driverAdded.UserCreated = true;

			// FillChangeDriverProperties later overwrites DriverType from the DRIVER combo, but
			// nothing in this form changes the time passed to the constructor.
			ShowChangeDriver(driverAdded, simulation.GetMOTemplate(CurrentConsist, driverAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		private void freeShuntingToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void spotCarsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.SpotCars;
			// Sequence, FreeShuntRegion, Direction, NewID and EndTrack of this order are later
			// derived from the SEQUENCE selection and the direction and new-ID controls.
			spotCarsAdded = new RenviRen.MovementOrders.FreeShunting.SpotCarsOrder(int.MinValue, "", -1, "", "", "", -1, "", Direction.Right, "", -1);
			spotCarsAdded.UserCreated = true;

			ShowSpotCars(spotCarsAdded, simulation.GetMOTemplate(CurrentConsist, spotCarsAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		private void spotCarsAtToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.SpotCarsSpecify;
			spotCarsSpecifyAdded = new RenviRen.MovementOrders.FreeShunting.SpotCarsSpecifyOrder(int.MinValue, "", -1, "", "", "", -1, 0, "", "", -1);
			spotCarsSpecifyAdded.UserCreated = true;

			ShowSpotCarsSpecify(spotCarsSpecifyAdded, simulation.GetMOTemplate(CurrentConsist, spotCarsSpecifyAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		private void stableCarsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.StableCars;
			// FillStableCarsProperties sets only station, track, sequence number and region name
			// on this order.
			stableCarsAdded = new RenviRen.MovementOrders.FreeShunting.StableCarsOrder(int.MinValue, "", -1, "", "", "", -1, -1);
			stableCarsAdded.UserCreated = true;

			ShowStableCars(stableCarsAdded, simulation.GetMOTemplate(CurrentConsist, stableCarsAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		private void takeSwitchLockToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.SwitchLock;
			// OrderAction, NewID and LockID are not decided here; FillSwitchLockProperties derives
			// them from the action, new-ID and lock controls.
			switchLockAdded = new SwitchLockOrder(int.MinValue, "", -1, "", "", "", "", -1);
			switchLockAdded.UserCreated = true;

			ShowSwitchLock(switchLockAdded, simulation.GetMOTemplate(CurrentConsist, switchLockAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		private void pullUpToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.PullUp;
			pullUpAdded = new PullUpOrder(int.MinValue, "", "", "", -1, "", -1);
			pullUpAdded.UserCreated = true;

			ShowPullUp(pullUpAdded, simulation.GetMOTemplate(CurrentConsist, pullUpAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		private void stopShortToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.StopShort;
			// Distance is replaced later by the floored DISTANCE text in FillStopShortProperties.
			stopShortAdded = new StopShortOrder(int.MinValue, "", "", 0, "", -1, -1);
			stopShortAdded.UserCreated = true;

			ShowStopShort(stopShortAdded, simulation.GetMOTemplate(CurrentConsist, stopShortAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		private void stopAheadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.StopAhead;
			stopAheadAdded = new StopAheadOrder(int.MinValue, "", "", "", -1, -1);
			stopAheadAdded.UserCreated = true;

			ShowStopAhead(stopAheadAdded, simulation.GetMOTemplate(CurrentConsist, stopAheadAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		private void takeSpurToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditOrderType = EditType.Spur;
			// The spur order is the one type whose Fill method sets neither Station nor Track;
			// only the Spur name is taken from the form.
			spurAdded = new SpurOrder(int.MinValue, "", -1, "", -1);
			spurAdded.UserCreated = true;

			ShowSpur(spurAdded, simulation.GetMOTemplate(CurrentConsist, spurAdded));
			this.SetListButtonsMode(EditMode.Adding);
		}

		#region Methoden, die bei Fahrzeitanweisungen Eigenschaften festlegen

		/// <summary>
		/// Füllt das Anweisungsobjekt mit den angegebenen Textbox- und Combobox-Eigenschaften
		/// </summary>
		private void FillOrderProperties(EditType EditOrder)
		{
			this.SuspendLayout();
			// An EditType without a case here falls through the switch and leaves every order
			// unchanged.
			switch (EditOrder)
			{
				case EditType.Renumber:
					this.FillRenumberOrderProperties();
					break;
				case EditType.Turnaround:
					this.FillTurnaroundOrderProperties();
					break;
				case EditType.Couple:
					this.FillCoupleOrderProperties();
					break;
				case EditType.Uncouple:
					this.FillUncoupleOrderProperties();
					break;
				case EditType.Call:
					this.FillCallOrderProperties();
					break;
				case EditType.ChangeDriver:
					this.FillChangeDriverProperties();
					break;
				case EditType.SpotCars:
					this.FillSpotCarsProperties();
					break;
				case EditType.SpotCarsSpecify:
					this.FillSpotCarsSpecifyProperties();
					break;
				case EditType.StableCars:
					this.FillStableCarsProperties();
					break;
				case EditType.PullUp:
					this.FillPullUpProperties();
					break;
				case EditType.StopShort:
					this.FillStopShortProperties();
					break;
				case EditType.StopAhead:
					this.FillStopAheadProperties();
					break;
				case EditType.SwitchLock:
					this.FillSwitchLockProperties();
					break;
				case EditType.Spur:
					this.FillSpurOrderProperties();
					break;
				case EditType.TimeTableAssignment:
					this.FillTimeTableAssignmentOrderProperties();
					break;
				case EditType.ChangePassengers:
					this.FillChangePassengerProperties();
					break;
				case EditType.Target:
					this.FillTargetProperties();
					break;
			}
			this.ResumeLayout();
		}

		/// <summary>
		/// Füllt das Anweisungsobjekt switchLockAdded mit den angegebenen Textbox- und Combobox-Eigenschaften.
		/// </summary>
		private void FillSwitchLockProperties()
		{
			// When editing, the order to change is the Tag of the first selected prepared-list
			// row. That row must exist, and its Tag must be a SwitchLockOrder. Otherwise the
			// object created by the menu handler is filled. Every Fill method below follows this
			// pattern.
			if (editing)
			{
				switchLockAdded = this.preparedList.SelectedItems[0].Tag as SwitchLockOrder;
			}
			// The STATION control shows the station name; GetstationKey turns it into the key
			// stored on the order.
			switchLockAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(switchLockAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
			ComboBox switchLockAction = orderSentence.Controls["SWITCHLOCKACTIONS"] as ComboBox;
			// Index 0 means Lock and keeps the trimmed new ID. Every other index, including -1
			// when nothing is selected, means Unlock and clears NewID, so an unlock never keeps an
			// ID from an earlier lock.
			if (switchLockAction.SelectedIndex == 0)
			{
				switchLockAdded.OrderAction = SwitchLockOrder.Action.Lock;
				switchLockAdded.NewID = orderSentence.Controls["NEWID"].Text.Trim();
			}
			else
			{
				switchLockAdded.OrderAction = SwitchLockOrder.Action.Unlock;
				switchLockAdded.NewID = "";
			}
			// LockID comes from SelectedValue, so the SWITCHLOCK combo needs a selection before
			// this runs.
			switchLockAdded.LockID = (orderSentence.Controls["SWITCHLOCK"] as ComboBox).SelectedValue.ToString();
		}

		/// <summary>
		/// Füllt das Anweisungsobjekt stopShortAdded mit den angegebenen Textbox- und Combobox-Eigenschaften.
		/// </summary>
		private void FillStopShortProperties()
		{
			if (editing)
			{
				stopShortAdded = this.preparedList.SelectedItems[0].Tag as StopShortOrder;
			}
			stopShortAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(stopShortAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
			// The distance text is parsed as a float in the current culture and rounded down, so
			// "12.7" gives 12 and "-0.5" gives -1. Text that does not parse throws before Distance
			// is changed.
			stopShortAdded.Distance = (int)Math.Floor(float.Parse(orderSentence.Controls["DISTANCE"].Text));
		}

		/// <summary>
		/// Füllt das Anweisungsobjekt pullUpAdded mit den angegebenen Textbox- und Combobox-Eigenschaften.
		/// </summary>
		private void FillPullUpProperties()
		{
			if (editing)
			{
				pullUpAdded = this.preparedList.SelectedItems[0].Tag as PullUpOrder;
			}
			pullUpAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(pullUpAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
			// SelectedIndex -1 (no selection) and 0 (the first entry) both store an empty signal;
			// any later entry stores its displayed text.
			if ((orderSentence.Controls["SIGNAL"] as ComboBox).SelectedIndex <= 0)
			{
				pullUpAdded.Signal = "";
			}
			else
			{
				pullUpAdded.Signal = (orderSentence.Controls["SIGNAL"] as ComboBox).Text;
			}
		}

		private void FillTargetProperties()
		{
			if (editing)
			{
				targetAdded = this.preparedList.SelectedItems[0].Tag as TargetOrder;
			}

			targetAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			// The list is cleared before adding, so editing an order replaces its path instead of
			// appending to it. The PATH button's Tag must hold a List<string>.
			targetAdded.TargetTracks.Clear();
			targetAdded.TargetTracks.AddRange((orderSentence.Controls["PATH"] as Button).Tag as List<string>);

		}

		private void FillSpotCarsSpecifyProperties()
		{
			if (editing)
			{
				spotCarsSpecifyAdded = this.preparedList.SelectedItems[0].Tag as RenviRen.MovementOrders.FreeShunting.SpotCarsSpecifyOrder;
			}
			spotCarsSpecifyAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(spotCarsSpecifyAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
			ComboBox sequenceCombo = orderSentence.Controls["SEQUENCE"] as ComboBox;
			// The SEQUENCE items are SequenceInfo values. The order keeps only their sequence
			// number and the name of their region, not the object itself.
			RenviRen.GamePlay.FreeShunting.FreeShuntingRegion.SequenceInfo sequence = (RenviRen.GamePlay.FreeShunting.FreeShuntingRegion.SequenceInfo)sequenceCombo.SelectedItem;
			spotCarsSpecifyAdded.Sequence = sequence.sequenceNumber;
			spotCarsSpecifyAdded.FreeShuntRegion = sequence.region.Name;
		}

		/// <summary>
		/// Füllt das Anweisungsobjekt spotCarsAdded mit den angegebenen Textbox- und Combobox-Eigenschaften.
		/// </summary>
		private void FillSpotCarsProperties()
		{
			if (editing)
			{
				spotCarsAdded = this.preparedList.SelectedItems[0].Tag as RenviRen.MovementOrders.FreeShunting.SpotCarsOrder;
			}
			spotCarsAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(spotCarsAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
			ComboBox sequenceCombo = orderSentence.Controls["SEQUENCE"] as ComboBox;
			RenviRen.GamePlay.FreeShunting.FreeShuntingRegion.SequenceInfo sequence = (RenviRen.GamePlay.FreeShunting.FreeShuntingRegion.SequenceInfo)sequenceCombo.SelectedItem;
			spotCarsAdded.Sequence = sequence.sequenceNumber;
			spotCarsAdded.FreeShuntRegion = sequence.region.Name;
			// The DIRECTION control keeps its Direction in Tag, which is unboxed here, so the Tag
			// must hold a Direction.
			spotCarsAdded.Direction = (Direction)orderSentence.Controls["DIRECTION"].Tag;
			// NEWID is a combo box here, unlike the couple sentence. With no selection the string
			// cast yields null.
			spotCarsAdded.NewID = (string)(orderSentence.Controls["NEWID"] as ComboBox).SelectedItem;
			// EndTrack is looked up again through the region by sequence number and takes that
			// sequence's Track.
			spotCarsAdded.EndTrack = sequence.region.GetSequence(sequence.sequenceNumber).Track;
		}

		/// <summary>
		/// Füllt das Anweisungsobjekt stableCarsAdded mit den angegebenen Textbox- und Combobox-Eigenschaften.
		/// </summary>
		private void FillStableCarsProperties()
		{
			if (editing)
			{
				stableCarsAdded = this.preparedList.SelectedItems[0].Tag as RenviRen.MovementOrders.FreeShunting.StableCarsOrder;
			}
			stableCarsAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(stableCarsAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
			ComboBox sequenceCombo = orderSentence.Controls["SEQUENCE"] as ComboBox;
			RenviRen.GamePlay.FreeShunting.FreeShuntingRegion.SequenceInfo sequence = (RenviRen.GamePlay.FreeShunting.FreeShuntingRegion.SequenceInfo)sequenceCombo.SelectedItem;
			// Unlike spot-cars orders, stable-cars orders get no direction, new ID or end track.
			stableCarsAdded.Sequence = sequence.sequenceNumber;
			stableCarsAdded.FreeShuntRegion = sequence.region.Name;
		}


		private void FillStopAheadProperties()
		{
			if (editing)
			{
				stopAheadAdded = this.preparedList.SelectedItems[0].Tag as StopAheadOrder;
			}
			stopAheadAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			// Stop-ahead orders carry only station and track from the form.
			FillTrack(stopAheadAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
		}

		private void FillUncoupleOrderProperties()
		{
			if (editing)
			{
				uncoupleAdded = this.preparedList.SelectedItems[0].Tag as UncoupleOrder;
			}
			FillTrack(uncoupleAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
			uncoupleAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			uncoupleAdded.LeftID = orderSentence.Controls["IDLEFT"].Text;
			uncoupleAdded.RightID = orderSentence.Controls["IDRIGHT"].Text;
			// UncoupleIndex is copied from the UncoupleOrder kept in the CHOOSEINDEX control's
			// Tag, not parsed from text.
			uncoupleAdded.UncoupleIndex = (orderSentence.Controls["CHOOSEINDEX"].Tag as UncoupleOrder).UncoupleIndex;
			// Each side's direction is unboxed from the Tag of its own control, so both Tags must
			// hold Direction values.
			uncoupleAdded.DirectionLeft = (Direction)orderSentence.Controls["DIRECTIONLEFT"].Tag;
			uncoupleAdded.DirectionRight = (Direction)orderSentence.Controls["DIRECTIONRIGHT"].Tag;
		}

		private void FillCoupleOrderProperties()
		{
			if (editing)
			{
				coupleAdded = this.preparedList.SelectedItems[0].Tag as CoupleOrder;
			}

			FillTrack(coupleAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
			coupleAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			// The partner ID and new ID are stored exactly as typed, without the Trim applied to
			// the switch lock's new ID.
			coupleAdded.ID_Partner = orderSentence.Controls["SECONDID"].Text;
			coupleAdded.NewID = orderSentence.Controls["NEWID"].Text;
			coupleAdded.Direction = (Direction)orderSentence.Controls["DIRECTION"].Tag;
		}

		private void FillTurnaroundOrderProperties()
		{
			if (editing)
			{
				turnaroundAdded = this.preparedList.SelectedItems[0].Tag as TurnaroundOrder;
			}
			turnaroundAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(turnaroundAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
		}

		private void FillCallOrderProperties()
		{
			if (editing)
			{
				callAdded = this.preparedList.SelectedItems[0].Tag as CallOrder;
			}
			callAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(callAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
		}

		private void FillChangePassengerProperties()
		{
			if (editing)
			{
				changePassengersAdded = this.preparedList.SelectedItems[0].Tag as ChangePassengers;
			}
			changePassengersAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(changePassengersAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
		}

		private void FillChangeDriverProperties()
		{
			if (editing)
			{
				driverAdded = this.preparedList.SelectedItems[0].Tag as ChangeDriverOrder;
			}
			driverAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(driverAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);

			ComboBox driver = (ComboBox)orderSentence.Controls["DRIVER"];

			// The combo position is cast straight to Driver.Type, so the DRIVER entries must be
			// listed in enum order. For example, index 0 becomes the enum value 0.
			int index = driver.SelectedIndex;
			driverAdded.DriverType = (RenviRen.Drivers.Driver.Type)index;
		}

		private void FillRenumberOrderProperties()
		{
			if (editing)
			{
				renumberAdded = this.preparedList.SelectedItems[0].Tag as RenumberOrder;
			}
			// The renumber target ID is read from the NEWID text as typed, untrimmed.
			renumberAdded.RenumberID = orderSentence.Controls["NEWID"].Text;
			renumberAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(renumberAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
		}

		private void FillTrack(MovementOrder order, TrackInfo trackInfo)
		{
			// A null TrackInfo and a TrackInfo whose Track is null both end up as an empty track
			// string.
			if (trackInfo != null && trackInfo.Track != null)
			{
				// Track selected manually
				order.Track = trackInfo.Track.Description;
			}
			else
			{
				// Ignore automatic selected track on server
				order.Track = string.Empty;
			}
		}

		/// <summary>
		/// Returns the Track behind the combo's selection, or null when the combo is null, nothing
		/// is selected, the item is not a TrackInfo, or that TrackInfo has no Track.
		/// </summary>
		private RenviRen.Infrastructure.Track GetTrackFromTrackInfo(ComboBox trackCombo)
		{
			RenviRen.Infrastructure.Track track = null;
			if (trackCombo != null && trackCombo.SelectedItem != null)
			{
				TrackInfo info = trackCombo.SelectedItem as TrackInfo;
				if (info != null)
				{
					track = info.Track;
				}
			}
			return track;
		}

		private void FillTimeTableAssignmentOrderProperties()
		{
			if (editing)
			{
				ttAssignmentAdded = this.preparedList.SelectedItems[0].Tag as RenviRen.MovementOrders.TimeTableAssignmentOrder;
			}
			// Timetable assignments reuse RenumberID for the ID typed into NEWID.
			ttAssignmentAdded.RenumberID = orderSentence.Controls["NEWID"].Text;
			ttAssignmentAdded.Station = Simulation.GetstationKey(orderSentence.Controls["STATION"].Text);
			FillTrack(ttAssignmentAdded, (orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
			DateTime todayNow = simulation.timer.Now;

			// Year, month and day come from the simulation clock, and hour and minute from the two
			// spinners, with seconds set to zero. Hours 7 and minutes 45 give 07:45:00 on the
			// current simulation day. The int casts truncate the decimal spinner values.
			ttAssignmentAdded.ReferenceTime = new DateTime(todayNow.Year, todayNow.Month, todayNow.Day,
				(int)(orderSentence.Controls["HOURS"] as NumericUpDown).Value,
				(int)(orderSentence.Controls["MINUTES"] as NumericUpDown).Value, 0);
			// TEMPLATE and FILTER appear only in some sentences. When a control is absent, the
			// order's TemplateID or FilterDirection keeps its previous value.
			if (orderSentence.Controls.ContainsKey("TEMPLATE"))
			{
				ComboBox templateBox = orderSentence.Controls["TEMPLATE"] as ComboBox;
				// The template items are Display entries, and only their ID is stored on the
				// order.
				RenviRen.Infrastructure.Platforms.PlatformItemListTemplateManager.Display display = (RenviRen.Infrastructure.Platforms.PlatformItemListTemplateManager.Display)templateBox.SelectedItem;
				ttAssignmentAdded.TemplateID = display.ID;
			}
			if (orderSentence.Controls.ContainsKey("FILTER"))
			{
				ComboBox filterBox = orderSentence.Controls["FILTER"] as ComboBox;
				ttAssignmentAdded.FilterDirection = (string)filterBox.SelectedItem;
			}
		}

		private void FillSpurOrderProperties()
		{
			if (editing)
			{
				spurAdded = this.preparedList.SelectedItems[0].Tag as SpurOrder;
			}
			// With no SPUR selection an empty name is stored; otherwise the Name of the bound Spur
			// is stored.
			if ((orderSentence.Controls["SPUR"] as ComboBox).SelectedValue == null)
			{
				spurAdded.Spur = "";
			}
			else
			{
				spurAdded.Spur = ((orderSentence.Controls["SPUR"] as ComboBox).SelectedValue as RenviRen.Infrastructure.Spur).Name;
			}
		}

		#endregion

		private void deleteButton_Click(object sender, EventArgs e)
		{
			// With the expert setting on, the order is deleted at once without a confirmation
			// dialog.
			if (Signals_Basic.Properties.Settings.Default.DeletePrepOrdersExpert)
			{
				DeleteOrderAndUpdate();
				return;
			}

			// The question is fetched through the localization lookup, with the English text as
			// fallback.
			string confirmText = simulation.Loc.Get(3006u, "Are you sure you want to delete this movement order?");
			// Button2 makes No the default, so pressing Enter in the dialog does not delete.
			var dialogResult = MessageBox.Show(confirmText, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			if (dialogResult == DialogResult.Yes)
			{
				DeleteOrderAndUpdate();
			}
		}

		private void DeleteOrderAndUpdate()
		{
			// Nothing is removed unless the Prepared tab is showing and exactly one row is
			// selected; a multi-row selection deletes nothing.
			if (editOrderTabs.SelectedTab == this.PreparedTab && preparedList.SelectedItems.Count == 1)
			{

				// Only the first prepared order is removed from the front; any other selected
				// index removes the order tagged on the selected row.
				if (preparedList.SelectedItems[0].Index == 0)
				{
					(preparedList.Tag as Consist).PreparedOrders.RemoveFirst();
				}
				else
				{
					(preparedList.Tag as Consist).PreparedOrders.Remove(preparedList.SelectedItems[0].Tag as MovementOrder);
				}


				// The list is rebuilt from the consist's remaining prepared orders, so later rows
				// move up by one index after the removal.
				this.FillDetails((preparedList.Tag as Consist).PreparedOrders, preparedList, preparedList.Tag as Consist);
				this.SetListButtonsMode(EditMode.AllowAdd);
			}
			// The current trains are fetched again even when the tab or selection check skipped
			// the removal.
			this.GetCurrentTrains();
		}
	}
}
