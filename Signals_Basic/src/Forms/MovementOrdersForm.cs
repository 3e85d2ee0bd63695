/*
 * Builds the editing view for one movement order of a consist. ShowOrder asks the simulation for a
 * template of string tokens and dispatches on the order kind to a Show method. Each Show method
 * creates the input controls for that kind, then walks the template in order. A token equal to a
 * placeholder name such as STATION, TRACK or SIGNAL adds the matching control to the orderSentence
 * panel, and every other token becomes a text label, so the panel reads as a sentence. The Create
 * and Fill helpers pick each control's first selection from the order's stored values and look up
 * tracks, signals, switch locks and shunting sequences in the simulation, while change handlers
 * call RunValidityCheck after edits.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using RenviRen;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using RenviRen.GamePlay;

using RenviRen.MovementOrders;


#endregion

namespace Signals_Basic.Forms
{
	public partial class MovementOrdersForm : Form
	{
		private const string LEFTARROW = "<--";
		private const string RIGHTARROW = "-->";

		/// <summary>
		/// Shown as the end track of a spot-cars order when the order's end track description
		/// resolves to no track.
		/// </summary>
		private const string UNKNOWN_TRACK = " - - ";
		private const string EMPTY_PATH = " ---- ";

		private bool showOtherOccupations = false;
		private bool showUnstaffed = true;

		private Control focused;

		RenviRen.Simulation.Sim simulation;

		readonly Brush MAIN_BACKGROUND = new SolidBrush(Color.LemonChiffon);
		readonly Brush CURRENT_BACKGROUND = new SolidBrush(Color.LightSteelBlue);
		readonly Brush PREPARED_BACKGROUND = new SolidBrush(Color.Coral);

		private RenumberOrder renumberAdded;
		private TurnaroundOrder turnaroundAdded;
		private CoupleOrder coupleAdded;
		private UncoupleOrder uncoupleAdded;
		private CallOrder callAdded;
		private ChangeDriverOrder driverAdded;
		private RenviRen.MovementOrders.FreeShunting.SpotCarsOrder spotCarsAdded;
		private RenviRen.MovementOrders.FreeShunting.SpotCarsSpecifyOrder spotCarsSpecifyAdded;
		private RenviRen.MovementOrders.FreeShunting.StableCarsOrder stableCarsAdded;
		private PullUpOrder pullUpAdded;
		private StopShortOrder stopShortAdded;
		private StopAheadOrder stopAheadAdded;
		private SwitchLockOrder switchLockAdded;
		private SpurOrder spurAdded;
		private ChangePassengers changePassengersAdded;
		private TimeTableAssignmentOrder ttAssignmentAdded;
		private TargetOrder targetAdded;
		private bool editing;
		private RenviRen.Vehicles.Consist currentConsist;
		private EditType EditOrderType;
		private Main parent;
		private readonly string ORDER_STRING;
		private readonly string ORDER_STRING_SINGULAR;
		private bool requireUpdate;
		private EditMode mode;


		private void ShowOrder(MovementOrder order)
		{
			// The template is fetched once, before the switch, for every kind and is handed
			// unchanged to the Show method that builds the controls.
			string[] template = simulation.GetMOTemplate(CurrentConsist, order);

			// EditOrderType is set before each Show call, so it names the kind being edited while
			// its controls are built; a kind with no case adds no controls and leaves
			// EditOrderType as it was.
			switch (order.MovementKind)
			{
				case MovementOrder.Kind.Uncouple:
					EditOrderType = EditType.Uncouple;
					ShowUncouple((UncoupleOrder)order, template);
					break;

				case MovementOrder.Kind.Couple:
					EditOrderType = EditType.Couple;
					ShowCouple((CoupleOrder)order, template);
					break;
				case MovementOrder.Kind.Turnaround:
					EditOrderType = EditType.Turnaround;
					ShowTurnaround((TurnaroundOrder)order, template);
					break;
				case MovementOrder.Kind.Renumber:
					EditOrderType = EditType.Renumber;
					ShowRenumber((RenumberOrder)order, template);
					break;
				case MovementOrder.Kind.Call:
					EditOrderType = EditType.Call;
					ShowCall((CallOrder)order, template);
					break;
				case MovementOrder.Kind.ChangeDriver:
					EditOrderType = EditType.ChangeDriver;
					ShowChangeDriver((ChangeDriverOrder)order, template);
					break;
				case MovementOrder.Kind.SpotCars:
					EditOrderType = EditType.SpotCars;
					ShowSpotCars((RenviRen.MovementOrders.FreeShunting.SpotCarsOrder)order, template);
					break;
				case MovementOrder.Kind.SpotCarsSpecify:
					EditOrderType = EditType.SpotCarsSpecify;
					ShowSpotCarsSpecify((RenviRen.MovementOrders.FreeShunting.SpotCarsSpecifyOrder)order, template);
					break;
				case MovementOrder.Kind.StableCars:
					EditOrderType = EditType.StableCars;
					ShowStableCars((RenviRen.MovementOrders.FreeShunting.StableCarsOrder)order, template);
					break;
				case MovementOrder.Kind.PullUp:
					EditOrderType = EditType.PullUp;
					ShowPullUp((PullUpOrder)order, template);
					break;
				case MovementOrder.Kind.StopShort:
					EditOrderType = EditType.StopShort;
					ShowStopShort((StopShortOrder)order, template);
					break;
				case MovementOrder.Kind.StopAhead:
					EditOrderType = EditType.StopAhead;
					ShowStopAhead((StopAheadOrder)order, template);
					break;
				case MovementOrder.Kind.SwitchLock:
					EditOrderType = EditType.SwitchLock;
					ShowSwitchLock((SwitchLockOrder)order, template);
					break;
				case MovementOrder.Kind.Spur:
					EditOrderType = EditType.Spur;
					ShowSpur((SpurOrder)order, template);
					break;
				case MovementOrder.Kind.TimeTableAssignment:
					EditOrderType = EditType.TimeTableAssignment;
					ShowTTAssignment((TimeTableAssignmentOrder)order, template);
					break;
				case MovementOrder.Kind.ChangePassengers:
					EditOrderType = EditType.ChangePassengers;
					ShowChangePassengers((ChangePassengers)order, template);
					break;
				case MovementOrder.Kind.Target:
					EditOrderType = EditType.Target;
					ShowTargetOrder((TargetOrder)order, template);
					break;
				default:
					break;
			}
		}


		private void ShowSwitchLock(SwitchLockOrder order, string[] template)
		{
			// Each Show method starts by putting focus on the cancel button, before any of the new
			// sentence controls exist.
			cancelEditingButton.Focus();

			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);

			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			ComboBox switchLockCombo = CreateSwitchLockCombo(order.Track, order.LockID);

			ComboBox glActionCombo = CreateSwitchLockActionCombo(order, order.Track, order.LockID);

			bool change;

			foreach (string item in template)
			{
				// change is reset for each token. ConvertControl sets it when the token matched a
				// placeholder, and ToLabel then adds a label only for tokens that matched none.
				change = false;

				ConvertControl(stationCombo, "STATION", item, ref change);
				ConvertControl(trackCombo, "TRACK", item, ref change);
				// The NEWID text box is built from the order's current train ID and joins the
				// sentence only where the template holds NEWID.
				ConvertControl(GetTextBox(order.NewID, "NEWID", "Train ID"), "NEWID", item, ref change);
				ConvertControl(switchLockCombo, "SWITCHLOCK", item, ref change);
				ConvertControl(glActionCombo, "ACTION", item, ref change);
				ToLabel(item, change);				
			}
			// Runs after the loop because it looks the NEWID control up by name in orderSentence,
			// where it exists only once the template has placed it; with no NEWID token it does
			// nothing.
			ShowHideSwitchLockTrainID(glActionCombo);
		}

		private ComboBox CreateSwitchLockActionCombo(SwitchLockOrder order, string track, string switchLock)
		{
			ComboBox glActionCombo = new ComboBox();
			glActionCombo.Name = "SWITCHLOCKACTIONS";
			glActionCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			glActionCombo.SelectedValueChanged += new EventHandler(SwitchLockActionsChanged);
			glActionCombo.Width = 130;

			FillGLockActions(glActionCombo, order.OrderAction, order.NewID);

			return glActionCombo;
		}

		/// <summary>
		/// Items 0 and 1 are localized strings; the Stop action selects index 1 and any other
		/// action selects index 0, so index 0 stands for the non-Stop choice elsewhere in this
		/// form.
		/// </summary>
		private void FillGLockActions(ComboBox combo, SwitchLockOrder.Action action, string trainID)
		{
			combo.Items.Clear();
			combo.Items.Add(simulation.Loc.Get(3020));
			combo.Items.Add(simulation.Loc.Get(3019));
			if (action == SwitchLockOrder.Action.Stop)
			{
				combo.SelectedIndex = 1;
			}
			else
			{
				combo.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Switching the action first updates the train ID box's visibility and then revalidates
		/// the order.
		/// </summary>
		private void SwitchLockActionsChanged(object sender, EventArgs e)
		{
			ShowHideSwitchLockTrainID(sender as ComboBox);
			RunValidityCheck();
		}

		/// <summary>
		/// The train ID box is visible only while index 0, the non-Stop action, is selected;
		/// choosing Stop hides it.
		/// </summary>
		private void ShowHideSwitchLockTrainID(ComboBox c)
		{
			if (orderSentence.Controls.ContainsKey("NEWID"))
			{
				if (c.SelectedIndex == 0)
				{
					orderSentence.Controls["NEWID"].Visible = true;
				}
				else
				{
					orderSentence.Controls["NEWID"].Visible = false;
				}
			}
		}

		private void ShowPullUp(PullUpOrder order, string[] template)
		{
			cancelEditingButton.Focus();

			bool change;
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			ComboBox signalCombo = CreateSignalCombo(order.MovementKind, order.Station, order.Track, order.Signal);

			foreach (string item in template)
			{
				change = false;
				ConvertControl(stationCombo, "STATION", item, ref change);
				ConvertControl(trackCombo, "TRACK", item, ref change);
				ConvertControl(signalCombo, "SIGNAL", item, ref change);
				ToLabel(item, change);
			}
		}

		/// <summary>
		/// Tokens already turned into a control are skipped; every other token, including the plain
		/// words of the sentence, is added as a label at the current end of the panel.
		/// </summary>
		private void ToLabel(string item, bool converted)
		{
			if (!converted)
			{
				orderSentence.Controls.Add(GetSentenceLabel(item));
			}
		}

		private void ShowStopShort(StopShortOrder order, string[] template)
		{
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			// A negative stored distance leaves the box empty, so no value shows until one is
			// typed.
			TextBox distanceBox = new TextBox();
			distanceBox.Name = "DISTANCE";
			if (order.Distance >= 0)
			{
				distanceBox.Text = order.Distance.ToString();
			}
			// Every keystroke raises textbox_TextChanged, and Enter and Leave switch the
			// simulation's keyboard shortcuts off and back on around editing the distance.
			distanceBox.TextChanged += new EventHandler(textbox_TextChanged);
			distanceBox.Enter += new EventHandler(distanceBox_Enter);
			distanceBox.Leave += new EventHandler(distanceBox_Leave);

			bool change;

			foreach (string item in template)
			{
				change = false;
				ConvertControl(stationCombo, "STATION", item, ref change);
				ConvertControl(trackCombo, "TRACK", item, ref change);
				ConvertControl(distanceBox, "DISTANCE", item, ref change);
				ToLabel(item, change);
			}
		}

		void distanceBox_Leave(object sender, EventArgs e)
		{
			// Both focus handlers skip the call when no simulation is set.
			if (simulation != null)
			{
				simulation.EnableShortCuts();
			}
		}

		void distanceBox_Enter(object sender, EventArgs e)
		{
			if (simulation != null)
			{
				simulation.DisableShortCuts();
			}
		}

		private void ShowStopAhead(StopAheadOrder order, string[] template)
		{
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			bool change;

			foreach (string item in template)
			{
				change = false;
				ConvertControl(stationCombo, "STATION", item, ref change);
				ConvertControl(trackCombo, "TRACK", item, ref change);
				ToLabel(item, change);
			}
		}

		/// <summary>
		/// Adds the control and sets converted only on an exact, case-sensitive match of token and
		/// placeholder name; on no match converted keeps its value, so several calls can share one
		/// flag per token.
		/// </summary>
		private void ConvertControl(Control control, string name, string item, ref bool converted)
		{
			if (item == name)
			{
				orderSentence.Controls.Add(control);
				converted = true;
			}
		}

		private void ShowCall(CallOrder order, string[] template)
		{
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			bool change;

			foreach (string item in template)
			{
				change = false;
				ConvertControl(stationCombo, "STATION", item, ref change);
				ConvertControl(trackCombo, "TRACK", item, ref change);
				ToLabel(item, change);
			}
		}

		/// <summary>
		/// The list holds only the switch locks of the given track, with the lock ID as value
		/// member, so SelectedValue yields the chosen lock's ID.
		/// </summary>
		private ComboBox CreateSwitchLockCombo(string track, string switchLock)
		{
			ComboBox glCombo = new ComboBox();
			glCombo.Name = "SWITCHLOCK";
			glCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			glCombo.SelectedValueChanged += new EventHandler(switchLockValueChanged);
			glCombo.Width = 150;
			FillGLocksForTrack(glCombo, track, switchLock);
			return glCombo;
		}

		/// <summary>
		/// Binds the combo to the switch locks of the named track. The stored lock is selected only
		/// if it belongs to that track; a lock on another track or an unknown ID falls back to the
		/// track's first lock, whose ID is also written to Text.
		/// </summary>
		private void FillGLocksForTrack(ComboBox combo, string track, string glock)
		{
			if (!string.IsNullOrEmpty(track))
			{
				Track tr = simulation.TrackByDescription(track);
				if (tr != null)
				{
					combo.DataSource = tr.SwitchLocks.ToArray();
					combo.DisplayMember = "Description";
					combo.ValueMember = "ID";
					// The lookup is by ID across the whole simulation, so membership in this track
					// is checked separately below.
					RenviRen.GamePlay.FreeShunting.GLock gl = simulation.GetGLockByID(glock);
					if (gl != null)
					{
						if (tr.SwitchLocks.Contains(gl))
						{
							combo.SelectedValue = gl.ID;
						}
						else
						{
							if (tr.SwitchLocks.Count > 0)
							{
								combo.SelectedValue = tr.SwitchLocks.ElementAt(0).ID;
								combo.Text = combo.SelectedValue.ToString();
							}
						}
					}
					else
					{
						if (tr.SwitchLocks.Count > 0)
						{
							combo.SelectedValue = tr.SwitchLocks.ElementAt(0).ID;
							combo.Text = combo.SelectedValue.ToString();
						}
					}
					combo.Enabled = true;
				}
				else
				{
					// An unknown track and an empty track both end with an unbound, disabled
					// combo.
					combo.DataSource = null;
					combo.DisplayMember = null;
					combo.ValueMember = null;
					combo.Enabled = false;
				}
			}
			else
			{
				combo.DataSource = null;
				combo.DisplayMember = null;
				combo.ValueMember = null;
				combo.Enabled = false;
			}
		}

		void switchLockValueChanged(object sender, EventArgs e)
		{
			RunValidityCheck();
		}

		/// <summary>
		/// Lists the shunting sequences of the given track. The StableCars kind asks for
		/// stable-cars sequences; every other kind asks for spot-cars sequences. With no track the
		/// combo gets no items.
		/// </summary>
		private ComboBox CreateFreeShuntCombo(MovementOrder.Kind kind, string station, string track, string region, int sequence)
		{
			ComboBox combo = new ComboBox();
			combo.Name = "SEQUENCE";
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.SelectedValueChanged += new EventHandler(shuntCombo_SelectedValueChanged);
			combo.Width = 180;
			combo.DropDownWidth = 180;

			if (!string.IsNullOrEmpty(track))
			{
				RenviRen.GamePlay.FreeShunting.SequenceType action = RenviRen.GamePlay.FreeShunting.SequenceType.SpotCars;
				if (kind == MovementOrder.Kind.StableCars)
				{
					action = RenviRen.GamePlay.FreeShunting.SequenceType.StableCars;
				}

				FillShuntSequences(ref combo, action, track, sequence);
				
			}

			// A negative sequence disables the combo and paints it yellowBox without selecting
			// anything. Otherwise the item whose sequenceNumber equals the stored sequence is
			// selected: with real sequences 3 and 5 after the blank entry, sequence 5 stops the
			// loop at index 2; with no match the selection stays as it is.
			if (sequence < 0)
			{
				combo.Enabled = false;
				combo.BackColor = yellowBox;
			}
			else
			{
				int selectIndex = -1;
				for (int i = 0; i < combo.Items.Count; i++)
				{
					if (sequence == ((RenviRen.GamePlay.FreeShunting.FreeShuntingRegion.SequenceInfo)combo.Items[i]).sequenceNumber)
					{
						selectIndex = i;
						break;
					}
				}

				if (selectIndex >= 0)
				{
					combo.SelectedIndex = selectIndex;
				}
			}
			return combo;
		}

		

		private void FillShuntSequences(ref ComboBox combo, RenviRen.GamePlay.FreeShunting.SequenceType action, string track, int sequence)
		{
			List<RenviRen.GamePlay.FreeShunting.FreeShuntingRegion.SequenceInfo> list = simulation.FreeShuntSequences(action, simulation.TrackByDescription(track));
			// A blank SequenceInfo is inserted at position 0, so an empty choice is always offered
			// and the real sequences start at index 1.
			list.Insert(0, new RenviRen.GamePlay.FreeShunting.FreeShuntingRegion.SequenceInfo(string.Empty));

			combo.Items.Clear();
			combo.Items.AddRange(list.ToArray());
		}

		/// <summary>
		/// A fresh combo has no items, so the track list is filled whenever a station is given. A
		/// stored track found in the list is selected at its position, and one not found selects
		/// index 0. With no stored track, a station selects index 0 and no station disables the
		/// combo.
		/// </summary>
		private ComboBox CreateTrackCombo(MovementOrder.Kind kind, string station, string track)
		{
			ComboBox trackCombo = new ComboBox();
			trackCombo.Name = "TRACK";
			trackCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			trackCombo.SelectedValueChanged += new EventHandler(trackCombo_SelectedValueChanged);

			if (trackCombo.Items.Count == 0)
			{
				if (!string.IsNullOrEmpty(station))
				{
					FillTrackListForStation(trackCombo, station, kind);
				}
			}

			if (!string.IsNullOrEmpty(track))
			{
				int index;
				// The index counts only TrackInfo items up to the matching one: for entries for
				// tracks A, B and C and stored track B, it is 1.
				if (IsTrackInList(trackCombo.Items.GetEnumerator(), track, out index))
				{
					trackCombo.SelectedIndex = index;
				}
				else
				{
					trackCombo.SelectedIndex = 0;
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(station))
				{
					trackCombo.SelectedIndex = 0;
					trackCombo.Enabled = true;
				}
				else
				{
					trackCombo.Enabled = false;
				}
			}
			return trackCombo;
		}

		/// <summary>
		/// Matches by reference to the Track object resolved from the description. Returns false
		/// when the description resolves to no track or no TrackInfo refers to it; index is then
		/// not a match position.
		/// </summary>
		private bool IsTrackInList(IEnumerator e, string track, out int index)
		{
			index = -1;
			
			bool trackFound = false;

			Track tr = simulation.TrackByDescription(track);
			if (tr != null)
			{
				while (e.MoveNext())
				{
					TrackInfo ti = e.Current as TrackInfo;
					if (ti != null)
					{
						index++;
						if (tr == ti.Track)
						{
							trackFound = true;
							break;
						}
					}
				}
			}

			return trackFound;
		}
		
		/// <summary>
		/// The signal list depends only on the track and the stored signal name.
		/// </summary>
		private ComboBox CreateSignalCombo(MovementOrder.Kind kind, string station, string track, string signal)
		{
			ComboBox signalCombo = new ComboBox();
			signalCombo.Name = "SIGNAL";
			signalCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			signalCombo.SelectedValueChanged += new EventHandler(signalCombo_SelectedValueChanged);

			FillSignalsForTrack(signalCombo, track, signal);

			return signalCombo;
		}

		private void FillSignalsForTrack(ComboBox signalCombo, string track, string signal)
		{
			// The list is rebuilt from an empty combo on each fill, so repeated fills do not stack
			// entries.
			signalCombo.Items.Clear();
			if (!string.IsNullOrEmpty(track))
			{
				Track tr = simulation.TrackByDescription(track);
				// Only tracks of type Interior get a signal list; any other existing track
				// leaves the combo empty yet still enabled below.
				if (tr != null && tr.TrackType == Track.Type.Interior)
				{
					// Item 0 is always the unspecified entry. The left signal, when present, sits
					// at 1. The right signal takes the next position after it.
					int selectIndex = 0;
					Signal currentSignal = null;
					if (!string.IsNullOrEmpty(signal))
					{
						currentSignal = simulation.SignalByName(signal);
					}
					List<SignalsInfo> infoList = new List<SignalsInfo>();
					infoList.Add(new SignalsInfo(unspecifiedSignal));
					if (tr.LeftSignal != null)
					{
						infoList.Add(new SignalsInfo(tr.LeftSignal));

						if (currentSignal == tr.LeftSignal)
						{
							selectIndex = 1;
						}
					}
					
					if (tr.RightSignal != null)
					{
						infoList.Add(new SignalsInfo(tr.RightSignal));

						if (currentSignal == tr.RightSignal)
						{
							// Count - 1 points at the entry just added: with no left signal the
							// right one sits at 1, with both signals it sits at 2.
							selectIndex = infoList.Count - 1;
						}
					}
					signalCombo.Items.AddRange(infoList.ToArray());
					signalCombo.SelectedIndex = selectIndex;
				}
				signalCombo.Enabled = true;
			}
			else
			{
				// Without a track the only entry is the unspecified signal, selected and disabled.
				signalCombo.Items.Add(new SignalsInfo(unspecifiedSignal));
				signalCombo.SelectedIndex = 0;
				signalCombo.Enabled = false;
			}
		}

		/// <summary>
		/// A signal change runs no validity check here.
		/// </summary>
		private void signalCombo_SelectedValueChanged(object sender, EventArgs e)
		{
		}

		private void ShowSpotCars(RenviRen.MovementOrders.FreeShunting.SpotCarsOrder order, string[] template)
		{
			cancelEditingButton.Focus();
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			// The sequence and new-ID combos are both built from the order's free-shunting region
			// and stored sequence number.
			ComboBox shuntSequence = CreateFreeShuntCombo(order.MovementKind, order.Station, order.Track, order.FreeShuntRegion, order.Sequence);

			ComboBox idCombo = CreateFreeShuntNewIDCombo(order.MovementKind, order.Station, order.Track, order.FreeShuntRegion, order.Sequence, order.NewID);

			bool change;

			foreach (string item in template)
			{
				change = false;
				ConvertControl(stationCombo, "STATION", item, ref change);
				ConvertControl(trackCombo, "TRACK", item, ref change);
				ConvertControl(shuntSequence, "SEQUENCE", item, ref change);
				ConvertControl(idCombo, "NEWID", item, ref change);
				
				// The result label shows the friendly name of the order's end track, or
				// UNKNOWN_TRACK when the description resolves to no track; it is placed only where
				// the template holds RESULT.
				string endTrack = UNKNOWN_TRACK;
				Track tr = simulation.TrackByDescription(order.EndTrack);
				if (tr != null)
				{
					endTrack = tr.FriendlyName;
				}
				ConvertControl(GetLabel(endTrack, "RESULT", "result", order), "RESULT", item, ref change);

				// GetDirectionButton gets the same flag as the calls above before ToLabel decides
				// whether the token becomes a label.
				GetDirectionButton(order.Direction, item, ref change);
				ToLabel(item, change);
			}
		}

		/// <summary>
		/// Editable combo whose typed text autocompletes from its list items. It starts disabled,
		/// and train IDs are filled in only when the track, the free-shunting region, the stored
		/// sequence in that region and that sequence's end track all resolve; otherwise it stays
		/// empty and disabled.
		/// </summary>
		private ComboBox CreateFreeShuntNewIDCombo(MovementOrder.Kind kind, string station, string track, string region, int sequence, string currentID)
		{
			ComboBox combo = new ComboBox();
			combo.Name = "NEWID";
			combo.DropDownStyle = ComboBoxStyle.DropDown;
			combo.AutoCompleteMode = AutoCompleteMode.Append;
			combo.AutoCompleteSource = AutoCompleteSource.ListItems;
			combo.SelectedValueChanged += new EventHandler(freeShuntNewIDValuechanged);
			combo.TextChanged += new EventHandler(combo_TextChanged);
			combo.Width = 150;
			combo.Enabled = false;
			RenviRen.GamePlay.FreeShunting.FreeShuntingRegion fs = simulation.GetFreeShuntingRegionByName(region);
			Track tr = simulation.TrackByDescription(track);
			if (!string.IsNullOrEmpty(track) && (fs != null) && (tr != null))
			{
				RenviRen.GamePlay.FreeShunting.Sequence seq = fs.GetSequence(sequence);
				if (seq != null)
				{
					Track endTrack = simulation.TrackByDescription(seq.Track);
					if (endTrack != null)
					{
						FillTrainIDs(ref combo, CurrentConsist, tr, endTrack, currentID);					
					}
				}
			}

			return combo;
		}
		
		/// <summary>
		/// Typed text and a picked list entry both rerun the validity check, since an editable
		/// combo can change either way.
		/// </summary>
		void combo_TextChanged(object sender, EventArgs e)
		{
			RunValidityCheck();
		}

		void freeShuntNewIDValuechanged(object sender, EventArgs e)
		{
			RunValidityCheck();
		}
	}
}
