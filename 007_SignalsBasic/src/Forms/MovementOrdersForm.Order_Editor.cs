/*
 * Builds the editable "order sentence" for a movement order in a flow panel. ShowOrder asks the
 * simulation for a template of word and placeholder items for the current consist and the order,
 * records which kind of order is being edited, and hands off to a per-kind Show method. Each Show
 * method pre-builds one input control per placeholder from the order's stored values, such as
 * station, track, signal, switch lock, distance, shunt sequence or new ID. It then walks the
 * template in order, so placeholders become live controls and every other item becomes a plain
 * label. Changes in those controls call RunValidityCheck to re-check the order being edited.
 */
using RenviRen;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Infrastructure;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using RenviRen.Simulation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RenviRen.Vehicles;
using RenviRen.Manager;
using RenviRen.GamePlay;

namespace Signals_Basic.Forms {
	public partial class MovementOrdersForm : Form {
			#region Constants
		private const string LEFTARROW = "<--";
		private const string RIGHTARROW = "-->";
		/// <summary>
		/// Shown in the spot-cars result label when the order's end track does not resolve to a
		/// known track.
		/// </summary>
		private const string UNKNOWN_TRACK = " - - ";
		private const string EMPTY_PATH = " ---- ";

		#endregion
		#region Privates	
		/// <summary>
		/// View filters for the order lists; both start off, so other occupations and unstaffed
		/// trains are hidden until toggled.
		/// </summary>
		private bool showOtherOccupations = false;
		private bool showUnstaffed = false;
		private Control focused;
		
		private Sim simulation;
		/// <summary>
		/// Row backgrounds for the editor lists; these are shared system brushes, so they are never
		/// disposed here.
		/// </summary>
		private readonly Brush MAIN_BACKGROUND = Brushes.White;
		private readonly Brush CURRENT_BACKGROUND = Brushes.LightGreen;
		private readonly Brush PREPARED_BACKGROUND = Brushes.LightBlue;
		/// <summary>
		/// One nullable slot per order class, from here through targetAdded; all start null.
		/// </summary>
		private RenumberOrder renumberAdded = null;
		private TurnaroundOrder turnaroundAdded = null;
		private CoupleOrder coupleAdded = null;
		private UncoupleOrder uncoupleAdded = null;
		private CallOrder callAdded = null;
		private ChangeDriverOrder driverAdded = null;
		private SpotCarsOrder spotCarsAdded = null;
		private SpotCarsSpecifyOrder spotCarsSpecifyAdded = null;
		private StableCarsOrder stableCarsAdded = null;

		private PullUpOrder pullUpAdded = null;
		private StopShortOrder stopShortAdded = null;
		private StopAheadOrder stopAheadAdded = null;
		private SwitchLockOrder switchLockAdded = null;
		private SpurOrder spurAdded = null;
		private ChangePassengers changePassengersAdded = null;
		private TimeTableAssignmentOrder ttAssignmentAdded = null;
		private TargetOrder targetAdded = null;
		private bool editing = false;
		private Consist currentConsist = null;
		/// <summary>
		/// Set by ShowOrder to the kind of the order whose sentence is on screen; stays None until
		/// an order of a handled kind is shown.
		/// </summary>
		private EditType EditOrderType = EditType.None;
		private Main parent;
		#endregion

		#region locs
		private readonly string ORDER_STRING = "";
		private readonly string ORDER_STRING_SINGULAR = "";
		#endregion

		private bool requireUpdate = false;

		private enum OrderEditorMode {
			Add,
			AddFreeShunting,
			Edit
		}
		private EditMode mode = EditMode.Off;

		#region Controls
		private IContainer components;
		private ContextMenuStrip chooseOrderType;
		private ToolStripMenuItem renumberToolStripMenuItem;
		private ToolStripMenuItem turnaroundToolStripMenuItem;
		private ToolStripMenuItem coupleToolStripMenuItem;
		private ToolStripMenuItem uncoupleToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripMenuItem cancelToolStripMenuItem;
		private ToolStripMenuItem callDispatcherToolStripMenuItem;
		private Panel panel1;
		private TabControl editOrderTabs;
		private TabPage currentOrdersTab;
		private ColumnHeader currentSelectedColumn;
		private ColumnHeader phraseColumn;
		private TabPage preparedOrdersTab;
		private ColumnHeader preparedSelectedColumn;
		private ColumnHeader preparedPhraseColumn;
		private Button deleteButton;
		private Button addButton;
		private Button editButton;
		private Panel panel2;
		private Button cancelEditingButton;
		private Button doneEditingButton;
		private FlowLayoutPanel orderSentence;
		private ColumnHeader editOrdersColumn;
		private ColumnHeader trainColumn;
		private ColumnHeader currentOrderColumn;
		private ColumnHeader preparedOrderColumn;
		private ContextMenuStrip viewConsistContextMenu;
		private ToolStripMenuItem viewConsistToolStripMenuItem;
		private Button supervisorButton;
		private ToolStripMenuItem staffToolStripMenuItem;
		private ToolStripMenuItem showhideUnstaffedTrainsToolStripMenuItem;
		private Button reorder_up;
		private Button reorder_down;
		private ContextMenuStrip preparedListContext;
		private ToolStripMenuItem deleteAllPreparedToolStripMenuItem;
		private ToolStripMenuItem changeDriverToolStripMenuItem;
		private ToolStripMenuItem signalsToolStripMenuItem;
		private ToolStripMenuItem pullUpToolStripMenuItem;
		private ToolStripMenuItem stopShortToolStripMenuItem;
		private ToolStripMenuItem stopAheadToolStripMenuItem;
		private ToolStripMenuItem freeShuntingToolStripMenuItem;
		private ToolStripMenuItem takeSwitchLockToolStripMenuItem;
		private ToolStripMenuItem takeSpurToolStripMenuItem;
		private ToolStripMenuItem spotCarsToolStripMenuItem;
		private ToolStripMenuItem spotCarsAtToolStripMenuItem;
		private ToolStripMenuItem stableCarsToolStripMenuItem;
		private ToolStripMenuItem plainRenumberToolStripMenuItem;
		private ToolStripMenuItem renumberAssignToolStripMenuItem;
		private ToolStripMenuItem viewTimeTableToolStripMenuItem;
		private StatusStrip statusStrip;
		private ToolStripStatusLabel textinfoLabel;
		private ToolStripSeparator toolStripMenuItem3;
		private ToolStripMenuItem showHideAdditionalInfo;
		private ToolStripMenuItem changePassengersToolStripMenuItem;
		private Common.Widgets.SuperSplitter splitContainer1;
		private Common.Widgets.SuperListView currentList;
		private Common.Widgets.SuperListView preparedList;
		private Common.Widgets.SuperSplitter superSplitter1;
		private Common.Widgets.SuperListView orderList;
		private ToolStripMenuItem moveToToolStripMenuItem;
		private ToolStripMenuItem showTrainsInOutsideAreasToolStripMenuItem;
		#endregion

		#region Order handling
		/// <summary>
		/// The template comes from the simulation for CurrentConsist, so the same order kind can
		/// yield a different word order or set of placeholders per consist. A MovementKind with no
		/// case here leaves EditOrderType as it was and adds nothing to orderSentence.
		/// </summary>
		private void ShowOrder(MovementOrder order) {
			string[] editSentence = simulation.GetMOTemplate(CurrentConsist, order);
			switch (order.MovementKind) {
				case MovementOrder.Kind.Renumber:
					EditOrderType = EditType.Renumber;
					ShowRenumber((RenumberOrder)order, editSentence);
					break;
				case MovementOrder.Kind.Turnaround:
					EditOrderType = EditType.Turnaround;
					ShowTurnaround((TurnaroundOrder)order, editSentence);
					break;
				case MovementOrder.Kind.Couple:
					EditOrderType = EditType.Couple;
					ShowCouple((CoupleOrder)order, editSentence);
					break;
				case MovementOrder.Kind.Uncouple:
					EditOrderType = EditType.Uncouple;
					ShowUncouple((UncoupleOrder)order, editSentence);
					break;
				case MovementOrder.Kind.Call:
					EditOrderType = EditType.Call;
					ShowCall((CallOrder)order, editSentence);
					break;
				case MovementOrder.Kind.ChangeDriver:
					EditOrderType = EditType.ChangeDriver;
					ShowChangeDriver((ChangeDriverOrder)order, editSentence);
					break;
				case MovementOrder.Kind.SpotCars:
					EditOrderType = EditType.SpotCars;
					ShowSpotCars((SpotCarsOrder)order, editSentence);
					break;
				case MovementOrder.Kind.SpotCarsSpecify:
					EditOrderType = EditType.SpotCarsSpecify;
					ShowSpotCarsSpecify((SpotCarsSpecifyOrder)order, editSentence);
					break;
				case MovementOrder.Kind.StableCars:
					EditOrderType = EditType.StableCars;
					ShowStableCars((StableCarsOrder)order, editSentence);
					break;
				case MovementOrder.Kind.PullUp:
					EditOrderType = EditType.PullUp;
					ShowPullUp((PullUpOrder)order, editSentence);
					break;
				case MovementOrder.Kind.StopShort:
					EditOrderType = EditType.StopShort;
					ShowStopShort((StopShortOrder)order, editSentence);
					break;
				case MovementOrder.Kind.StopAhead:
					EditOrderType = EditType.StopAhead;
					ShowStopAhead((StopAheadOrder)order, editSentence);
					break;
				case MovementOrder.Kind.SwitchLock:
					EditOrderType = EditType.SwitchLock;
					ShowSwitchLock((SwitchLockOrder)order, editSentence);
					break;
				case MovementOrder.Kind.Spur:
					EditOrderType = EditType.Spur;
					ShowSpur((SpurOrder)order, editSentence);
					break;
				case MovementOrder.Kind.TimeTableAssignment:
					EditOrderType = EditType.TimeTableAssignment;
					ShowTTAssignment((TimeTableAssignmentOrder)order, editSentence);
					break;
				case MovementOrder.Kind.ChangePassengers:
					EditOrderType = EditType.ChangePassengers;
					ShowChangePassengers((ChangePassengers)order, editSentence);
					break;
				case MovementOrder.Kind.Target:
					EditOrderType = EditType.Target;
					ShowTargetOrder((TargetOrder)order, editSentence);
					break;
			}
		}

		private void ShowSwitchLock(SwitchLockOrder order, string[] template) {
			// Focus is parked on the cancel button before the sentence controls for this order are
			// created and added.
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);
			ComboBox switchLockCombo = CreateSwitchLockCombo(order.Track, order.LockID);
			ComboBox switchLockActionCombo = CreateSwitchLockActionCombo(order, order.Track, order.LockID);
			bool converted;
			// Each template item is tested against every placeholder name; converted only turns
			// true on an exact match, so an item matching none falls through to ToLabel as literal
			// text.
			foreach (string item in template) {
				converted = false;
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				// The train ID text box is named NEWID, which is the key ShowHideSwitchLockTrainID
				// looks up in orderSentence.Controls.
				ConvertControl(GetTextBox(order.NewID, "NEWID", "Train ID"), "NEWID", item, ref converted);
				ConvertControl(switchLockCombo, "SWITCHLOCK", item, ref converted);
				ConvertControl(switchLockActionCombo, "ACTION", item, ref converted);
				ToLabel(item, converted);
			}
			// Runs once after the sentence is built, so the train ID box starts hidden or shown to
			// match the stored action.
			ShowHideSwitchLockTrainID(switchLockActionCombo);
		}

		/// <summary>
		/// The combo is named SWITCHLOCKACTIONS, but the template placeholder it replaces is
		/// ACTION; the name only identifies the control, not the token.
		/// </summary>
		private ComboBox CreateSwitchLockActionCombo(SwitchLockOrder order, string track, string switchLock) {
			ComboBox combo = new ComboBox();
			combo.Name = "SWITCHLOCKACTIONS";
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.SelectedValueChanged += new EventHandler(SwitchLockActionsChanged);

			combo.Width = 130;
			FillGLockActions(combo, order.OrderAction, order.NewID);
			return combo;
		}

		/// <summary>
		/// Item order matters: index 0 is the localized string 3020 and index 1 is string 3019.
		/// LockGLock selects index 1 and every other action selects index 0, and
		/// ShowHideSwitchLockTrainID keys off these same indexes.
		/// </summary>
		private void FillGLockActions(ComboBox combo, RenviRen.MovementOrders.SwitchLockOrder.Action action, string trainID) {
			combo.Items.Clear();
			combo.Items.Add(simulation.Loc.Get(3020u));
			combo.Items.Add(simulation.Loc.Get(3019u));
			if (action == SwitchLockOrder.Action.LockGLock) {
				combo.SelectedIndex = 1;
			} else {
				combo.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Fires on every selection change, including the one FillGLockActions makes, so the
		/// visibility of the train ID box and the validity state follow the chosen action.
		/// </summary>
		private void SwitchLockActionsChanged(object sender, EventArgs e) {
			ShowHideSwitchLockTrainID(sender as ComboBox);
			RunValidityCheck();
		}

		/// <summary>
		/// Does nothing when the current template had no NEWID placeholder. Otherwise the train ID
		/// box is visible only while action index 0 is selected; for example, an order stored as
		/// LockGLock opens at index 1 with the box hidden.
		/// </summary>
		private void ShowHideSwitchLockTrainID(ComboBox c) {
			if (orderSentence.Controls.ContainsKey("NEWID")) {
				if (c.SelectedIndex == 0) {
					orderSentence.Controls["NEWID"].Visible = true;
				} else {
					orderSentence.Controls["NEWID"].Visible = false;
				}
			}
		}

		/// <summary>
		/// Station, track and signal combos are each built from the order's stored values before
		/// the template is walked. A template that lacks one of these placeholders simply leaves
		/// that combo unused.
		/// </summary>
		private void ShowPullUp(PullUpOrder order, string[] template) {
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);
			ComboBox signalCombo = CreateSignalCombo(order.MovementKind, order.Station, order.Track, order.Signal);
			
			bool converted;
			foreach (string item in template) {
				converted = false;
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				ConvertControl(signalCombo, "SIGNAL", item, ref converted);
				ToLabel(item, converted);
			}
		}

		/// <summary>
		/// Called last for each template item, after all ConvertControl calls, so a label is only
		/// added for items that no placeholder claimed.
		/// </summary>
		private void ToLabel(string item, bool converted) {
			if (!converted) {
				orderSentence.Controls.Add(GetSentenceLabel(item));
			}
		}

		private void ShowStopShort(StopShortOrder order, string[] template) {
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);
			TextBox distanceBox = new TextBox();
			distanceBox.Name = "DISTANCE";
			// A negative stored distance leaves the box empty instead of showing a number.
			if (order.Distance >= 0) {
				distanceBox.Text = order.Distance.ToString();
			}
			distanceBox.TextChanged += new EventHandler(textbox_TextChanged);
			// While the distance box has focus the simulation's keyboard shortcuts are switched
			// off, and they are switched back on when focus leaves. Typed digits are therefore
			// kept out of the shortcut handling. Both handlers skip the call when no simulation is
			// set.
			distanceBox.Enter += new EventHandler(distanceBox_Enter);
			distanceBox.Leave += new EventHandler(distanceBox_Leave);
			bool converted;
			foreach (string item in template) {
				converted = false;
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				ConvertControl(distanceBox, "DISTANCE", item, ref converted);

				ToLabel(item, converted);
			}
		}

		void distanceBox_Leave(object sender, EventArgs e) {
			if (simulation!= null) {
				simulation.EnableShortCuts();
			}
		}

		void distanceBox_Enter(object sender, EventArgs e) {
			if (simulation != null) {
				simulation.DisableShortCuts();
			}
		}

		private void ShowStopAhead(StopAheadOrder order, string[] template) {
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);
			bool converted;
			foreach (string item in template) {
				converted = false;
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				
				ToLabel(item, converted);
			}
		}

		/// <summary>
		/// Adds the given control to the sentence only when the template item equals the
		/// placeholder name exactly (case-sensitive). It never resets converted to false, so across
		/// several calls for one item the flag records whether any of them matched.
		/// </summary>
		private void ConvertControl(Control control, string name, string item, ref bool converted) {
			if(item == name) {
				orderSentence.Controls.Add(control);
				converted = true;
			}
		}

		/// <summary>
		/// Same station and track pattern as ShowStopAhead; both build only those two controls and
		/// leave everything else in the template as labels.
		/// </summary>
		private void ShowCall(CallOrder order, string[] template) {
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);
			bool converted;
			foreach (string item in template) {
				converted = false;
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				
				ToLabel(item, converted);
			}
		}

		/// <summary>
		/// Lists the switch locks of the given track; the selected lock's ID drives the validity
		/// check through switchLockValueChanged.
		/// </summary>
		private ComboBox CreateSwitchLockCombo(string track, string switchLock) {
			ComboBox combo = new ComboBox();
			combo.Name = "SWITCHLOCK";
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.SelectedValueChanged += new EventHandler(switchLockValueChanged);
			combo.Width = 150;
			FillGLocksForTrack(combo, track, switchLock);
			return combo;
		}

		/// <summary>
		/// With a resolvable track the combo is bound to a snapshot array of that track's switch
		/// locks, showing Description and using ID as the value. An empty track name or an unknown
		/// track unbinds the combo and disables it.
		/// </summary>
		private void FillGLocksForTrack(ComboBox combo, string track, string glock) {
			if (!string.IsNullOrEmpty(track)) {
				Track l_track = simulation.TrackByDescription(track);
				if (l_track != null) {
					combo.DataSource = l_track.SwitchLocks.ToArray();
					combo.DisplayMember = "Description";
					combo.ValueMember = "ID";
					GLock ggglock = simulation.GetGLockByID(glock);
					// The stored lock is reselected only if it exists and belongs to this track.
					// Otherwise the first lock of the track is chosen, and when the track has no
					// locks nothing is selected.
					if (ggglock != null && l_track.SwitchLocks.Contains(ggglock)) {
						combo.SelectedValue = ggglock.ID;
					} else {
						if (l_track.SwitchLocks.Count > 0) {
							combo.SelectedValue = l_track.SwitchLocks[0].ID;
							combo.Text = combo.SelectedValue.ToString();
						}
					}
					combo.Enabled = true;
				} else {
					combo.DataSource = null;
					combo.DisplayMember = null;
					combo.ValueMember = null;
					combo.Enabled = false;
				}
			} else {
				combo.DataSource = null;
				combo.DisplayMember = null;
				combo.ValueMember = null;
				combo.Enabled = false;
			}
		}

		private void switchLockValueChanged(object sender, EventArgs e) {
			RunValidityCheck();
		}

		/// <summary>
		/// Builds the SEQUENCE picker for spot/stable orders. Sequences are only loaded when a
		/// track is given; station and region are accepted but not used here.
		/// </summary>
		private ComboBox CreateFreeShuntCombo(MovementOrder.Kind kind, string station, string track, string region, int sequence) {
			ComboBox combo = new ComboBox();
			combo.Name = "SEQUENCE";
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.SelectedValueChanged += new EventHandler(shuntCombo_SelectedValueChanged);

			combo.Width = 180;
			combo.DropDownWidth = 180;
			if (!string.IsNullOrEmpty(track)) {
				// Stable-car orders list Stable sequences, and every other kind lists Move
				// sequences.
				SequenceType prefered = SequenceType.Move;
				if (kind == MovementOrder.Kind.StableCars) {
					prefered = SequenceType.Stable;
				}
				FillShuntSequences(ref combo, prefered, track, sequence);
			}

			// A negative stored sequence disables the combo and marks it with the yellow
			// highlight. Otherwise the item whose sequenceNumber equals the stored number is
			// selected, and if none matches the selection is left alone.
			if (sequence < 0) {
				combo.Enabled = false;
				combo.BackColor = yellowBox;
			} else {
				int itemindex = -1;
				for (int i = 0; i < combo.Items.Count; i++) {
					if (sequence == (combo.Items[i] as RenviRen.GamePlay.FreeShunting.FreeShuntingRegion.SequenceInfo).sequenceNumber) {
						itemindex = i;
						break;
					}
				}
				if (itemindex >= 0) {
					combo.SelectedIndex = itemindex;
				}
			}
			return combo;
		}

		private void FillShuntSequences(ref ComboBox combo, SequenceType action, string track, int sequence) {
			List<FreeShuntingRegion.SequenceInfo> seq = simulation.FreeShuntSequences(action, simulation.TrackByDescription(track));
			// A blank SequenceInfo is put at index 0, so the real sequences start at index 1; for
			// example, three sequences from the simulation give four items.
			seq.Insert(0, new FreeShuntingRegion.SequenceInfo(string.Empty));
			combo.Items.Clear();
			combo.Items.AddRange(seq.ToArray());
		}

		/// <summary>
		/// The combo is new, so the item count check always passes and tracks are loaded whenever a
		/// station is given. The stored track is then reselected by identity, falling back to the
		/// first entry.
		/// </summary>
		private ComboBox CreateTrackCombo(MovementOrder.Kind kind, string station, string track) {
			ComboBox combo = new ComboBox();
			combo.Name = "TRACK";
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.SelectedValueChanged += new EventHandler(trackCombo_SelectedValueChanged);
			if (combo.Items.Count == 0 && !string.IsNullOrEmpty(station)) {
				FillTrackListForStation(combo, station, kind);
			}

			if (!string.IsNullOrEmpty(track)) {
				int index;
				if (IsTrackInList(combo.Items.GetEnumerator(), track, out index)) {
					combo.SelectedIndex = index;
				} else {
					combo.SelectedIndex = 0;
				}
			} else {
				// With no stored track but a known station, the first track is preselected. With
				// neither, the combo is disabled and nothing is selected.
				if (!string.IsNullOrEmpty(station)) {
					combo.SelectedIndex = 0;
					combo.Enabled = true;
				} else {
					combo.Enabled = false;
				}
			}

			return combo;
		}
		/// <summary>
		/// Resolves the description to a Track and compares it by reference against each TrackInfo
		/// item's Track. index counts only TrackInfo items and stays -1 when the description does
		/// not resolve. For example, a match on the third TrackInfo returns true with index 2.
		/// </summary>
		private bool IsTrackInList(System.Collections.IEnumerator e, string track, out int index) {
			index = -1;
			bool result = false;
			Track t = simulation.TrackByDescription(track);
			if (t == null) { return result; }
			while (e.MoveNext()) {
				TrackInfo info = e.Current as TrackInfo;
				if (info != null) {
					index++;
					if (t == info.Track) { result = true;  break; }
				}
			}
			return result;
		}

		private ComboBox CreateSignalCombo(MovementOrder.Kind kind, string station, string track, string signal) {
			ComboBox combo = new ComboBox();
			combo.Name = "SIGNAL";
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.SelectedValueChanged += new EventHandler(signalCombo_SelectedValueChanged);
			FillSignalsForTrack(combo, track, signal);
			return combo;
		}

		/// <summary>
		/// For a plain track (Track.Type.Track) the list is an "unspecified" entry at index 0, then
		/// the left signal if present, then the right signal if present. The stored signal is
		/// selected by reference and otherwise the unspecified entry stays selected. For example,
		/// with both signals set and the right one stored, select becomes 2; with only a right
		/// signal it becomes 1.
		/// </summary>
		private void FillSignalsForTrack(ComboBox signalCombo, string track, string signal) {
			signalCombo.Items.Clear();
			if (!string.IsNullOrEmpty(track)) {
				Track theTrack = simulation.TrackByDescription(track);
				if (theTrack != null && theTrack.TrackType == Track.Type.Track) {
					int select = 0;
					Signal s = null;
					if (!string.IsNullOrEmpty(signal)) {
						s = simulation.SignalByName(signal);
					}
					List<SignalsInfo> signals = new List<SignalsInfo>();
					signals.Add(new SignalsInfo(unspecifiedSignal));
					if (theTrack.LeftSignal != null) {
						signals.Add(new SignalsInfo(theTrack.LeftSignal));
						if (s == theTrack.LeftSignal) {
							select = 1;
						}
					}
					if (theTrack.RightSignal != null) {
						signals.Add(new SignalsInfo(theTrack.RightSignal));
						if (s == theTrack.RightSignal) {
							select = signals.Count - 1;
						}
					}
					signalCombo.Items.AddRange(signals.ToArray());
					signalCombo.SelectedIndex = select;
				}
				// This is reached for any non-empty track name, so a track that does not resolve
				// or is not of type Track ends with an empty but enabled combo.
				signalCombo.Enabled = true;
			} else {
				signalCombo.Items.Add(new SignalsInfo(unspecifiedSignal));
				signalCombo.SelectedIndex = 0;
				signalCombo.Enabled = false;
			}
		}

		private void signalCombo_SelectedValueChanged(object sender, EventArgs e) {
			
		}

		/// <summary>
		/// Builds station, track, shunt sequence and new-ID controls, plus a read-only result label
		/// and a direction button, from the stored spot-cars order.
		/// </summary>
		private void ShowSpotCars(SpotCarsOrder order, string[] template) {
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);
			ComboBox freeshuntCombo = CreateFreeShuntCombo(order.MovementKind, order.Station, order.Track, order.FreeShuntRegion, order.Sequence); 
			ComboBox newid = CreateFreeShuntNewIDCombo(order.MovementKind, order.Station, order.Track, order.FreeShuntRegion, order.Sequence, order.NewID);
			bool converted;
			foreach (string item in template) {
				converted = false;
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				ConvertControl(freeshuntCombo, "SEQUENCE", item, ref converted);
				ConvertControl(newid, "NEWID", item, ref converted);
				// The end track is looked up again for every template item; an unresolved name
				// shows the UNKNOWN_TRACK placeholder text.
				Track endTrack = simulation.TrackByDescription(order.EndTrack);
				string endTrackName = UNKNOWN_TRACK;
				if (endTrack != null) {
					endTrackName = endTrack.FriendlyName;
				}
				ConvertControl(GetLabel(endTrackName, "RESULT", "result", order), "RESULT", item, ref converted);
				// GetDirectionButton receives the same converted flag by reference as the
				// ConvertControl calls, so it can claim the item as well.
				GetDirectionButton(order.Direction, item, ref converted);
				
				ToLabel(item, converted);
			}
		}

		/// <summary>
		/// The new-ID field is an editable drop-down that auto-completes from its own list items,
		/// so the user can pick a suggested ID or type another one.
		/// </summary>
		private ComboBox CreateFreeShuntNewIDCombo(MovementOrder.Kind kind, string station, string track, string region, int sequence, string currentID) {
			ComboBox combo = new ComboBox();
			combo.Name = "NEWID";
			combo.DropDownStyle = ComboBoxStyle.DropDown;
			combo.AutoCompleteMode = AutoCompleteMode.Append;
			combo.AutoCompleteSource = AutoCompleteSource.ListItems;

			combo.SelectedValueChanged += new EventHandler(freeShuntNewIDValuechanged);
			combo.TextChanged += new EventHandler(combo_TextChanged);
			combo.Width = 150;
			// The combo starts disabled, and this method never re-enables it itself. Train IDs are
			// only loaded when the region, the start track, the chosen sequence and that
			// sequence's destination track all resolve.
			combo.Enabled = false;
			FreeShuntingRegion freeShuntingRegion = simulation.GetFreeShuntingRegionByName(region);
			Track startTrack = simulation.TrackByDescription(track);
			if (!string.IsNullOrEmpty(track) && freeShuntingRegion != null && startTrack != null) {
				RenviRen.GamePlay.FreeShunting.Sequence seq = freeShuntingRegion.GetSequence(sequence);
				if (seq != null) {
					Track destination = simulation.TrackByDescription(seq.Track);
					if (destination != null) {
						FillTrainIDs(ref combo, CurrentConsist, startTrack, destination, currentID);
					}
				}
			}

			return combo;
		}

		/// <summary>
		/// Both typed text and list picks trigger RunValidityCheck, so a typed ID is re-checked on
		/// every keystroke and not only on selection.
		/// </summary>
		private void combo_TextChanged(object sender, EventArgs e) {
			RunValidityCheck();
		}

		private void freeShuntNewIDValuechanged(object sender, EventArgs e) {
			RunValidityCheck();
		}
		#endregion
	}
}
