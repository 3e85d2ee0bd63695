/*
 * Keeps the movement-orders form's buttons, order lists and sentence editor in step with the
 * selected consist. Selecting a row runs FillDetails, which makes that consist current, fills the
 * current and prepared lists and calls SetListButtonsMode, the single place where button states,
 * supervisor visibility and the editing tint are set. Each sentence-editor handler finds its
 * sibling controls by Name ("TRACK", "SEQUENCE", "PATH", "SIGNAL", "SWITCHLOCK", "NEWID"), refills
 * the ones that depend on its value and then calls RunValidityCheck. Spawn and despawn events
 * change the train list directly while it is enabled; otherwise they set RequireUpdate so
 * GetCurrentTrains rebuilds the list later, for example after an edit is cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common.Helpers;
using Common.Widgets;
using Signals_Basic.Properties;
using RenviRen.Drivers;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Infrastructure;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using RenviRen.Simulation;
using RenviRen.Vehicles;

namespace Signals_Basic.Forms
{
	public partial class MovementOrdersForm : Form
	{
		/// <summary>
		/// First decides whether the supervisor button is shown, then sets enabled states for the
		/// given mode. Mode is stored before the switch, so an unlisted mode updates Mode but
		/// returns through the default case without touching any control.
		/// </summary>
		private void SetListButtonsMode(EditMode editMode)
		{
			// Any one of these conditions is enough to allow the supervisor: an ID that
			// IsDisplayable rejects, a consist that is not cars-only and has no driver, a
			// departure or timeout more than 10 minutes away, or a stop lasting over 5 minutes.
			bool allowSupervisor = false;
			if (CurrentConsist != null && simulation != null)
			{
				if (! IsDisplayable(CurrentConsist.ID))
				{
					allowSupervisor = true;
				}

				if (!CurrentConsist.HasDriver && !CurrentConsist.Vehicles.IsCarsOnly)
				{
					allowSupervisor = true;
				}

				if (CurrentConsist.StationDepartTime > simulation.timer.Now)
				{
					// Example: now 10:00 and departure 10:15 gives 10:00 < 10:05, so the
					// supervisor is allowed; departure 10:08 gives 10:00 < 09:58, so it is not.
					if (simulation.timer.Now < CurrentConsist.StationDepartTime.AddMinutes(-10))
					{
						allowSupervisor = true;
					}
				}

				if (CurrentConsist.TimeOut > simulation.timer.Now)
				{
					if (simulation.timer.Now < CurrentConsist.TimeOut.AddMinutes(-10))
					{
						allowSupervisor = true;
					}
				}

				// The MaxValue guard skips consists with no recorded stop, and AddMinutes(5) on
				// DateTime.MaxValue would throw. Example: stopped at 10:00 and now 10:06 gives
				// 10:06 > 10:05, so the supervisor is allowed.
				if (CurrentConsist.TimeAtWhichTrainStopped < DateTime.MaxValue)
				{
					if (simulation.timer.Now > CurrentConsist.TimeAtWhichTrainStopped.AddMinutes(5))
					{
						allowSupervisor = true;
					}
				}
			}

			// Order of precedence: the expert setting, then training mode, then the computed
			// allowance. Visibility is set apart from Enabled, which each mode below sets on its
			// own.
			if (Settings.Default.MovementOrderYardMasterExpert)
			{
				supervisorButton.Visible = true;
			}
			else if (simulation != null && simulation.TrainingMode)
			{
				supervisorButton.Visible = true;
			}
			else if(allowSupervisor)
			{
				supervisorButton.Visible = true;
			}
			else
			{
				supervisorButton.Visible = false;
			}

			Mode = editMode;
			switch (editMode)
			{
				default:
					return;
				// Nothing can be changed, but the list and tabs stay usable for browsing. The
				// reorder buttons are turned off here because SetReorderMode is not called in this
				// mode.
				case EditMode.Off:
					editButton.Enabled = false;
					addButton.Enabled = false;
					deleteButton.Enabled = false;
					editOrderTabs.Enabled = true;
					doneEditingButton.Enabled = false;
					cancelEditingButton.Enabled = false;
					supervisorButton.Enabled = false;
					orderList.Enabled = true;
					reorder_down.Enabled = false;
					reorder_up.Enabled = false;
					orderSentence.BackColor = SystemColors.ControlLight;
					panel2.BackColor = SystemColors.ControlLight;
					break;
				// The three Allow modes differ only in which of add, edit and delete they enable.
				// Each needs a current consist whose orders are not locked, the supervisor button
				// follows the same lock, and SetReorderMode sets the reorder buttons.
				case EditMode.AllowEditAddDelete:
					if (CurrentConsist != null)
					{
						if (!CurrentConsist.OrdersLocked)
						{
							addButton.Enabled = true;
							editButton.Enabled = true;
							deleteButton.Enabled = true;
						}
						else
						{
							addButton.Enabled = false;
							editButton.Enabled = false;
							deleteButton.Enabled = false;
						}
					}
					else
					{
						addButton.Enabled = false;
						editButton.Enabled = false;
						deleteButton.Enabled = false;
					}

					editOrderTabs.Enabled = true;
					doneEditingButton.Enabled = false;
					cancelEditingButton.Enabled = false;
					if (CurrentConsist != null)
					{
						supervisorButton.Enabled = !CurrentConsist.OrdersLocked;
					}
					else
					{
						supervisorButton.Enabled = false;
					}

					orderList.Enabled = true;
					orderSentence.BackColor = SystemColors.ControlLight;
					panel2.BackColor = SystemColors.ControlLight;
					SetReorderMode();
					break;
				case EditMode.AllowAddEdit:
					if (CurrentConsist != null)
					{
						if (!CurrentConsist.OrdersLocked)
						{
							addButton.Enabled = true;
							editButton.Enabled = true;
						}
						else
						{
							addButton.Enabled = false;
							editButton.Enabled = false;
						}
					}
					else
					{
						addButton.Enabled = false;
						editButton.Enabled = false;
					}

					deleteButton.Enabled = false;
					editOrderTabs.Enabled = true;
					doneEditingButton.Enabled = false;
					cancelEditingButton.Enabled = false;
					if (CurrentConsist != null)
					{
						supervisorButton.Enabled = !CurrentConsist.OrdersLocked;
					}
					else
					{
						supervisorButton.Enabled = false;
					}

					orderList.Enabled = true;
					orderSentence.BackColor = SystemColors.ControlLight;
					panel2.BackColor = SystemColors.ControlLight;
					SetReorderMode();
					break;
				case EditMode.AllowAdd:
					editButton.Enabled = false;
					if (CurrentConsist != null)
					{
						if (!CurrentConsist.OrdersLocked)
						{
							addButton.Enabled = true;
						}
						else
						{
							addButton.Enabled = false;
						}
					}
					else
					{
						addButton.Enabled = false;
					}

					deleteButton.Enabled = false;
					editOrderTabs.Enabled = true;
					doneEditingButton.Enabled = false;
					cancelEditingButton.Enabled = false;
					if (CurrentConsist != null)
					{
						supervisorButton.Enabled = !CurrentConsist.OrdersLocked;
					}
					else
					{
						supervisorButton.Enabled = false;
					}

					orderList.Enabled = true;
					orderSentence.BackColor = SystemColors.ControlLight;
					panel2.BackColor = SystemColors.ControlLight;
					SetReorderMode();
					break;
				// Adding, Editing, EditValid and AddValid all lock the train list and tabs so the
				// selection cannot change during an edit, and they tint the sentence yellow. Only
				// the Valid variants also enable the done button.
				case EditMode.Adding:
					editButton.Enabled = false;
					addButton.Enabled = false;
					deleteButton.Enabled = false;
					editOrderTabs.Enabled = false;
					doneEditingButton.Enabled = false;
					cancelEditingButton.Enabled = true;
					supervisorButton.Enabled = false;
					orderList.Enabled = false;
					reorder_down.Enabled = false;
					reorder_up.Enabled = false;
					orderSentence.BackColor = yellowControl;
					panel2.BackColor = yellowControl;
					break;
				case EditMode.Editing:
					editButton.Enabled = false;
					addButton.Enabled = false;
					deleteButton.Enabled = false;
					editOrderTabs.Enabled = false;
					doneEditingButton.Enabled = false;
					cancelEditingButton.Enabled = true;
					supervisorButton.Enabled = false;
					orderList.Enabled = false;
					reorder_down.Enabled = false;
					reorder_up.Enabled = false;
					orderSentence.BackColor = yellowControl;
					panel2.BackColor = yellowControl;
					break;
				case EditMode.EditValid:
					editButton.Enabled = false;
					addButton.Enabled = false;
					deleteButton.Enabled = false;
					editOrderTabs.Enabled = false;
					doneEditingButton.Enabled = true;
					cancelEditingButton.Enabled = true;
					supervisorButton.Enabled = false;
					orderList.Enabled = false;
					reorder_down.Enabled = false;
					reorder_up.Enabled = false;
					orderSentence.BackColor = yellowControl;
					panel2.BackColor = yellowControl;
					break;
				case EditMode.AddValid:
					editButton.Enabled = false;
					addButton.Enabled = false;
					deleteButton.Enabled = false;
					editOrderTabs.Enabled = false;
					doneEditingButton.Enabled = true;
					cancelEditingButton.Enabled = true;
					supervisorButton.Enabled = false;
					orderList.Enabled = false;
					reorder_down.Enabled = false;
					reorder_up.Enabled = false;
					orderSentence.BackColor = yellowControl;
					panel2.BackColor = yellowControl;
					break;
			}
		}

		// movement order event handlers

		private void textbox_TextChanged(object sender, EventArgs e)
		{
			TextBox textbox = (TextBox)sender;
			// The background is reset first so a box that has been filled again loses the yellow
			// mark for missing input.
			textbox.BackColor = SystemColors.Window;
			if (string.IsNullOrEmpty(textbox.Text))
			{
				textbox.BackColor = Color.Yellow;
			}

			RunValidityCheck();
		}

		private void stationCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			ComboBox stationCombo = sender as ComboBox;
			stationCombo.BackColor = SystemColors.Window;
			// The station combo's Tag must hold the MovementOrder being edited, because its
			// MovementKind decides which tracks the first TRACK control lists.
			foreach (Control control in orderSentence.Controls)
			{
				if (control.Name == "TRACK")
				{
					ComboBox trackCombo = control as ComboBox;
					trackCombo.Enabled = true;
					trackCombo.BackColor = SystemColors.Window;
					MovementOrder order = stationCombo.Tag as MovementOrder;
					FillTrackListForStation(trackCombo, stationCombo.Text, order.MovementKind);
					break;
				}
			}

			if (orderSentence.Controls.ContainsKey("PATH"))
			{
				// The PATH Tag holds the list of track descriptions. A path built for the old
				// station is cleared to an empty list and shown as EMPTY_PATH.
				orderSentence.Controls["PATH"].Tag = new List<string>();
				orderSentence.Controls["PATH"].Text = EMPTY_PATH;
			}

			RunValidityCheck();
		}

		private void shuntCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			// Acts only for spot-cars sentences that have RESULT and SEQUENCE. NEWID is cast
			// without a check, so such a sentence must contain it.
			if (orderSentence.Controls.ContainsKey("RESULT") && orderSentence.Controls.ContainsKey("SEQUENCE"))
			{
				Label resultlabel = (Label)orderSentence.Controls["RESULT"];
				if (resultlabel.Tag is SpotCarsOrder)
				{
					ComboBox sequenceCombo = (ComboBox)orderSentence.Controls["SEQUENCE"];
					ComboBox trainNumberCombo = (ComboBox)orderSentence.Controls["NEWID"];
					FreeShuntingRegion.SequenceInfo info = (FreeShuntingRegion.SequenceInfo)sequenceCombo.SelectedItem;

					// A negative sequence number means no sequence is chosen. The result shows
					// UNKNOWN_TRACK and the train IDs are refilled with no tracks and no
					// preselection.
					if (info.sequenceNumber >= 0)
					{
						string trackName = info.region.GetSequence(info.sequenceNumber).Track;
						Track track = simulation.TrackByDescription(trackName);
						if (track == null)
						{
							resultlabel.Text = UNKNOWN_TRACK;
							FillTrainIDs(ref trainNumberCombo, CurrentConsist, null, null, "");
						}
						else
						{
							resultlabel.Text = track.FriendlyName;
							Track currentTrack = simulation.TrackByDescription(trackName);
							// The selected train ID is kept so the refill can choose it again. The
							// sender's handler is detached while FillTrainIDs runs, so changes
							// made by the refill do not re-enter this handler.
							string s = trainNumberCombo.SelectedValue as string;
							(sender as ComboBox).SelectedValueChanged -= new EventHandler(shuntCombo_SelectedValueChanged);
							FillTrainIDs(ref trainNumberCombo, CurrentConsist, currentTrack, track, s);
							(sender as ComboBox).SelectedValueChanged += new EventHandler(shuntCombo_SelectedValueChanged);
						}
					}
					else
					{
						resultlabel.Text = UNKNOWN_TRACK;
						FillTrainIDs(ref trainNumberCombo, CurrentConsist, null, null, "");
					}

				}
			}

			RunValidityCheck();
		}

		private void trackCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			ComboBox trackCombo = sender as ComboBox;
			trackCombo.BackColor = SystemColors.Window;
			// A track change flows on to whichever control depends on it for the edit type:
			// SEQUENCE for stabling and spotting, SIGNAL for pull-up, SWITCHLOCK for switch locks,
			// and PATH for target orders.
			if (EditOrderType == EditType.StableCars || EditOrderType == EditType.SpotCarsSpecify || EditOrderType == EditType.SpotCars)
			{
				foreach (Control control in orderSentence.Controls)
				{
					if (control.Name == "SEQUENCE")
					{
						Track track = GetTrackFromTrackInfo(trackCombo);
						ComboBox sequenceCombo = control as ComboBox;
						sequenceCombo.Enabled = true;
						sequenceCombo.BackColor = SystemColors.Window;
						if (track != null)
						{
							SequenceType seqType = SequenceType.Spotting;
							// Stabling may use temporary spotting sequences, while both spot-car
							// types list only plain spotting sequences.
							if (EditOrderType == EditType.StableCars)
							{
								seqType = SequenceType.Spotting_AllowTemporary;
							}
							FillShuntSequences(ref sequenceCombo, seqType, track.Description, -1);
						}
					}
				}
			}
			if (EditOrderType == EditType.PullUp)
			{
				foreach (Control control in orderSentence.Controls)
				{
					if (control.Name == "SIGNAL")
					{
						Track track = GetTrackFromTrackInfo(trackCombo);
						// When no track is resolved, an empty name is passed, so the signal list
						// is filled for no track.
						string trackName = "";
						if (track != null)
						{
							trackName = track.Description;
						}

						FillSignalsForTrack(control as ComboBox, trackName, "");
					}
				}
			}
			if (EditOrderType == EditType.SwitchLock)
			{
				foreach (Control control in orderSentence.Controls)
				{
					if (control.Name == "SWITCHLOCK")
					{
						Track track = GetTrackFromTrackInfo(trackCombo);
						string trackName = "";
						if (track != null)
						{
							trackName = track.Description;
						}
						FillGLocksForTrack(control as ComboBox, trackName, "");
						break;
					}
				}
			}
			if (EditOrderType == EditType.Target)
			{
				// PATH must exist and be a Button, because the result of the `as` cast is used
				// without a null check. The path becomes a single entry holding the target track,
				// or empty if no track is resolved.
				Button pathbutton = orderSentence.Controls["PATH"] as Button;
				List<string> path = new List<string>();
				Track targetTrack = GetTrackFromTrackInfo(trackCombo);
				if (targetTrack != null)
				{
					path.Add(targetTrack.Description);
				}
				pathbutton.Tag = path;
				SetPathButtonText(pathbutton, path);
			}

			RunValidityCheck();
		}

		private void spurCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			RunValidityCheck();
		}

		private void driverCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			RunValidityCheck();
		}

		private void directionButton_Click(object sender, EventArgs e)
		{
			Button directionButton = sender as Button;
			// The Tag holds the current direction. Forwards switches to Reverse with the dir_right
			// image, and any other value switches to Forwards with dir_left.
			Direction tageddirection = (Direction)directionButton.Tag;

			if (tageddirection == Direction.Forwards)
			{
				directionButton.Tag = Direction.Reverse;
				directionButton.Image = Resources.dir_right;
			}
			else
			{
				directionButton.Tag = Direction.Forwards;
				directionButton.Image = Resources.dir_left;
			}

			RunValidityCheck();
		}


		private void indexButton_Click(object sender, EventArgs e)
		{
			Button indexButton = sender as Button;
			// With fewer than two vehicles there is no coupling to split, so a message is shown
			// and the order is left unchanged.
			if (CurrentConsist.Vehicles.CarCount < 2)
			{
				MessageBox.Show("This uncoupling order appears to be invalid - the train has only 1 vehicle!");
				return;
			}

			// The dialog starts from the order's existing UncoupleIndex. After it closes, the
			// selected index is written back whatever way the dialog was dismissed, and the button
			// text and the VEHLEFT and VEHRIGHT labels are computed again from that index.
			using (UncoupleSelectionForm form = new UncoupleSelectionForm(simulation, CurrentConsist.CurrentDirection, CurrentConsist.Vehicles, ((UncoupleOrder)indexButton.Tag).UncoupleIndex, CurrentConsist.ID))
			{
				// Centres the dialog on the mouse pointer. Example: width 300 at X=500 puts its
				// left edge at 350.
				form.Location = new Point(Control.MousePosition.X - form.Width / 2, Control.MousePosition.Y - form.Height / 2);
				form.ShowDialog();
				((UncoupleOrder)indexButton.Tag).UncoupleIndex = form.SelectedIndex;
				string indexButtonText = Sim.ComputeUncoupleIndices(CurrentConsist, form.SelectedIndex);
				indexButton.Text = indexButtonText;
				orderSentence.Controls["VEHLEFT"].Text = Sim.ComputeUncoupleLeftVehicle(CurrentConsist, form.SelectedIndex);
				orderSentence.Controls["VEHRIGHT"].Text = Sim.ComputeUncoupleRightVehicle(CurrentConsist, form.SelectedIndex);
			}
		}

		private void orderList_SelectedIndexChanged(object sender, EventArgs e)
		{
			FillDetails();
		}

		private void FillDetails()
		{
			// Only a single selection shows details. Zero or several selected rows switch the form
			// to Off and clear the info label.
			if (orderList.SelectedItems.Count == 1)
			{
				orderlistIndex = orderList.Items.IndexOf(orderList.SelectedItems[0]);
				CurrentConsist = (Consist)orderList.SelectedItems[0].Tag;
				FillDetails(CurrentConsist.CurrentOrders, currentList, CurrentConsist);
				FillDetails(CurrentConsist.PreparedOrders, preparedList, CurrentConsist);
				SetCurrentTabText(CurrentConsist.ID);
				SetPreparedTabText(CurrentConsist.ID);
				SetListButtonsMode(EditMode.AllowAdd);

				// now fill the info text label
				if (CurrentConsist.On.Count > 0)
				{
					if (CurrentConsist.On.Last.TrackType == Track.Type.Line && CurrentConsist.Speed == 0)
					{
						// Convert.ToInt32 rounds halves to even, so 12.5 m shows as 12 and 13.5 m
						// as 14. The signal description is added only when a signal ahead is
						// known.
						int signalDistance = Convert.ToInt32(CurrentConsist.CurrSigProfile.DistanceToNextSignal);
						if (CurrentConsist.signalAhead != null)
						{
							string signaldescr = CurrentConsist.signalAhead.Description;
							textinfoLabel.Text = CurrentConsist.LastUILocation + " (" + signalDistance.ToString() + " m - s" + signaldescr + " )";
						}
						else
						{
							textinfoLabel.Text = CurrentConsist.LastUILocation + " (" + signalDistance.ToString() + " m)";
						}
					}
					else
					{
						textinfoLabel.Text = CurrentConsist.LastUILocation;
					}
				}
			}
			else
			{
				SetModeToOff();
				textinfoLabel.Text = "";
			}

		}

		private bool IsDisplayable(string id)
		{
			// True only for an ID that is non-empty, at most six characters long and numeric by
			// StringHelper.IsNumeric. Example: "1234567" fails on length alone.
			bool display = true;
			if (string.IsNullOrEmpty(id))
			{
				display = false;
			}
			else
			{
				if (id.Length > 6)
				{
					display = false;
				}
				else
				{
					if (! StringHelper.IsNumeric(id))
					{
						display = false;
					}
				}
			}

			return display;
		}

		private void simulation_OnDeSpawn(Consist consist)
		{
			RemoveTrainFromOrderList(consist);
		}

		private void schedule_OnSpawn(Consist spawned, DateTime time)
		{
			AddTrainToOrderList(spawned);
		}

		private void consistList_onMovementOrdersChange(Consist train)
		{
			// Order changes do not redraw the list straight away. The flag defers the change to a
			// later GetCurrentTrains.
			RequireUpdate = true;
		}

		private void SetCurrentTabText(string ID)
		{
			string blankL = "   ";
			string blankR = "  ";
			// The padding separates the caption from the ID. It is dropped for an empty ID so the
			// tab shows only the localized caption.
			if (string.IsNullOrEmpty(ID))
			{
				blankL = "";
				blankR = "";
			}
			CurrentTab.Text = simulation.Loc.Get(3001u, "Current Orders") + blankL + ID + blankR;
		}

		private void SetPreparedTabText(string ID)
		{
			string blankL = "   ";
			string blankR = "  ";
			if (string.IsNullOrEmpty(ID))
			{
				blankL = "";
				blankR = "";
			}

			PreparedTab.Text = simulation.Loc.Get(3002u, "Prepared Orders") + blankL + ID + blankR;
		}

		public TabPage PreparedTab
		{
			get
			{
				// Tabs are found by position: page 0 holds current orders and page 1 holds
				// prepared orders. Reordering the tab pages would swap these properties.
				return editOrderTabs.TabPages[1];
			}
		}

		public TabPage CurrentTab
		{
			get
			{
				return editOrderTabs.TabPages[0];
			}
		}

		private void AddTrainToOrderList(Consist train)
		{
			// While the list is disabled during an edit it is left untouched and RequireUpdate is
			// set instead. Trains in outside areas are skipped unless ShowTrainsInOutsideAreas is
			// set.
			if (orderList.Enabled)
			{
				bool add = true;
				if (train.IsInOutsideArea && !ShowTrainsInOutsideAreas)
				{
					add = false;
				}

				if (add)
				{
					// The item's own text stays empty, so the ID lands in column 1 and the order
					// counts in columns 2 and 3. Sorting after each add keeps the sorter's order.
					ListViewItem item = new ListViewItem();
					item.Tag = train;
					item.SubItems.Add(train.ID);
					item.SubItems.Add(train.CurrentOrders.Count + " " + CorrectOrderString(train.CurrentOrders.Count));
					item.SubItems.Add(train.PreparedOrders.Count + " " + CorrectOrderString(train.PreparedOrders.Count));
					orderList.Items.Add(item);
					orderList.Sort();
				}
			}
			else
			{
				RequireUpdate = true;
			}
		}

		private string CorrectOrderString(int count)
		{
			// Example: 1 gives "1 " followed by ORDER_STRING_SINGULAR; 0 or 3 use ORDER_STRING.
			if (count == 1)
			{
				return ORDER_STRING_SINGULAR;
			}

			return ORDER_STRING;
		}

		private void RemoveTrainFromOrderList(Consist consist)
		{
			if (orderList.Enabled)
			{
				ListViewItem item = null;
				foreach (ListViewItem candidate in orderList.Items)
				{
					// Rows are matched by Guid rather than by reference, and only the first match
					// is removed. An unknown consist leaves the list as it was.
					if (((Consist)candidate.Tag).Guid == consist.Guid)
					{
						item = candidate;
						break;
					}
				}
				if (item!=null)
				{
					orderList.Items.Remove(item);
					orderList.Sort();
				}
			}
			else
			{
				RequireUpdate = true;
			}
		}

		private void GetCurrentTrains()
		{
			// The selection is remembered by Guid because Clear throws away the old items.
			string selectedGuid = "";
			if (orderList.SelectedItems.Count == 1)
			{
				Consist selectedConsist = (Consist)orderList.SelectedItems[0].Tag;
				selectedGuid = selectedConsist.Guid;
			}

			orderList.Items.Clear();
			// Iterates an array snapshot of consistList. The condition admits a staffed consist
			// always and an unstaffed one only when showUnstaffed is set. AddTrainToOrderList
			// still applies its enabled and outside-area checks.
			foreach (Consist consist in simulation.consistList.ToArray())
			{
				if (! consist.Vehicles.IsCarsOnly)
				{
					if ((showUnstaffed && !consist.HasDriver) || consist.HasDriver)
					{
						AddTrainToOrderList(consist);
					}
				}
			}

			// The sorter is set before sorting, and the earlier selection is restored and scrolled
			// into view only if that consist is still listed.
			orderList.ListViewItemSorter = columnSorter;
			orderList.Sort();
			if (!string.IsNullOrEmpty(selectedGuid))
			{
				foreach (ListViewItem item in orderList.Items)
				{
					Consist consist = (Consist)item.Tag;
					if (consist.Guid == selectedGuid)
					{
						item.Selected = true;
						item.EnsureVisible();
						break;
					}
				}
			}
		}

		private void FillDetails(IEnumerable<MovementOrder> movementOrderList, ListView list, Consist consist)
		{
			// Each row keeps a blank first column with the order's phrase in the second, and holds
			// the order in its Tag. The list's Tag records which consist it shows.
			list.Items.Clear();
			ListViewItem item;

			foreach (MovementOrder order in movementOrderList)
			{
				item = new ListViewItem();
				item.SubItems.Add(simulation.ConvertOrderToPhrase(CurrentConsist, order));
				item.Tag = order;
				list.Items.Add(item);
			}

			list.Tag = consist;
			SetReorderMode();
		}

		private void ClearSentence()
		{
			orderSentence.Controls.Clear();
		}

		private void FillTrackListForStation(ComboBox trackCombo, string station, MovementOrder.Kind kind)
		{
			trackCombo.Items.Clear();
			// The station name is turned into a key before permissions and tracks are looked up.
			station = simulation.GetstationKey(station);
			// The "unspecified" entry comes first, and only when every track is allowed for the
			// kind and the kind is not one of the five that need a named track.
			if (simulation.MovementOrderPermissions.AllowedAll(station, kind) && kind != MovementOrder.Kind.TemporaryStabling
				&&kind != MovementOrder.Kind.SubsequentStabling && kind != MovementOrder.Kind.SpotCars && kind != MovementOrder.Kind.SwitchLock && kind != MovementOrder.Kind.Crossing)
			{
				trackCombo.Items.Add(new TrackInfo(unspecified));
			}

			foreach (Track item in simulation.GetTrackForStation(station))
			{
				// Besides the stack, hidden and permission checks, switch-lock orders need a track
				// with at least one switch lock, and temporary-stabling and spot-car orders need a
				// track with matching spotting sequences.
				if (!item.IsStack && !item.IsHiddenMOTrack(station) && simulation.MovementOrderPermissions.Allowed(station, item, kind))
				{
					if (kind == MovementOrder.Kind.SwitchLock)
					{
						if (item.SwitchLocks.Count > 0)
						{
							trackCombo.Items.Add(new TrackInfo(item));
						}
					}
					else if (kind == MovementOrder.Kind.TemporaryStabling)
					{
						if (simulation.HasSequencesFor(item, SequenceType.Spotting_AllowTemporary))
						{
							trackCombo.Items.Add(new TrackInfo(item));
						}
					}
					else if (kind == MovementOrder.Kind.SpotCars)
					{
						if (simulation.HasSequencesFor(item, SequenceType.Spotting))
						{
							trackCombo.Items.Add(new TrackInfo(item));
						}
					}
					else
					{
						trackCombo.Items.Add(new TrackInfo(item));
					}
				}
			}

			// The first entry is preselected only when the combo shows no text. An empty list
			// greys out and disables the combo, and for switch-lock orders the SWITCHLOCK list is
			// refilled for whatever track the empty combo now resolves to.
			if (string.IsNullOrEmpty(trackCombo.Text))
			{
				if (trackCombo.Items.Count > 0)
				{
					trackCombo.SelectedIndex = 0;
					trackCombo.BackColor = SystemColors.Window;
					trackCombo.Enabled = true;
				}
				else
				{
					trackCombo.BackColor = SystemColors.Control;
					trackCombo.Enabled = false;
					if (EditOrderType == EditType.SwitchLock)
					{
						foreach (Control control in orderSentence.Controls)
						{
							if (control.Name == "SWITCHLOCK")
							{
								Track track = GetTrackFromTrackInfo(trackCombo);
								string trackName = "";
								if (track != null)
								{
									trackName = track.Description;
								}
								FillGLocksForTrack(control as ComboBox, trackName, "");
								break;
							}
						}
					}
				}
			}

			EnlargeTrackComboIfNecessary(trackCombo);
		}

		private void EnlargeTrackComboIfNecessary(ComboBox trackCombo)
		{
			// The combo only ever grows. Each item plus two spaces is measured, and the result is
			// widened by 10 px and rounded up. Example: a widest item of 143.2 gives 154.
			using (Graphics graphics = Graphics.FromHwnd(trackCombo.Handle))
			{
				float maxwidth = 0;
				foreach (object o in trackCombo.Items)
				{
					string s = (o.ToString() + "  ");
					SizeF strLen = graphics.MeasureString(s, trackCombo.Font);
					if (maxwidth < strLen.Width)
					{
						maxwidth = strLen.Width;
					}
				}

				int newWidth = (int)Math.Ceiling(maxwidth + 10);
				if (newWidth > trackCombo.Width)
				{
					trackCombo.Width = newWidth;
				}
			}
		}

		private void FillDriverTypes(ComboBox driverCombo, Driver.Type current)
		{
			driverCombo.Items.Clear();

			// Items are added in enum order, so the index counts up to and including the match.
			// Example: values [A, B, C] with B current give index 1. With no match the index ends
			// on the last item.
			int index = -1;
			bool found = false;
			foreach (Driver.Type driverType in Enum.GetValues(typeof(Driver.Type)))
			{
				driverCombo.Items.Add((Driver.LocalisedHandoverAction(simulation.Loc, driverType)));
				if (!found)
				{
					index++;
				}
				if (driverType == current)
				{
					found = true;
				}
			}
			if (driverCombo.Items.Count > 0)
			{
				driverCombo.SelectedIndex = index;
			}
		}

		private void FillPassengerActions(ComboBox combo, ChangePassengers.PassengerAction current)
		{
			combo.Items.Clear();

			// Same rule as FillDriverTypes: the index stops at the matching action, or falls to
			// the last item when nothing matches.
			int index = -1;
			bool found = false;
			foreach (ChangePassengers.PassengerAction passType in Enum.GetValues(typeof(ChangePassengers.PassengerAction)))
			{
				combo.Items.Add((ChangePassengers.LocalisedAction(simulation.Loc, passType)));
				if (!found)
				{
					index++;
				}
				if (passType == current)
				{
					found = true;
				}
			}
			if (combo.Items.Count > 0)
			{
				combo.SelectedIndex = index;
			}
		}

		private void PassengerActionChanged(object sender, EventArgs e)
		{
			RunValidityCheck();
		}

		private void editButton_Click(object sender, EventArgs e)
		{
			// The button only shows the demo-version notice and never enters edit mode.
			Main.NotifyUserDemoVersion();
		}

		/// <summary>
		/// A current-tab edit while prepared orders exist only switches to the prepared tab and
		/// returns, since a current order has no known place among them. Otherwise a selected row
		/// is required in the list that is read.
		/// </summary>
		private void EnterEditMode()
		{
			// Prepared orders the train already has need not line up with its current orders, so
			// a current order has no known place among them: the order to edit is picked there.
			if (editOrderTabs.SelectedTab == CurrentTab && CurrentConsist.PreparedOrders.Count > 0)
			{
				editOrderTabs.SelectedTab = PreparedTab;
				return;
			}
			SuspendLayout();
			editing = true;
			if (editOrderTabs.SelectedTab == CurrentTab)
			{
				// This index can be reused in the prepared list because that list was either just
				// copied from the current orders or, with prepared orders present, the method has
				// already returned.
				int index = currentList.Items.IndexOf(currentList.SelectedItems[0]);

				// if there are no prepared orders, add the current to the prepared so the user can edit them.
				if (CurrentConsist.PreparedOrders.Count == 0)
				{
					CurrentConsist.PreparedOrders = new MovementOrderList(CurrentConsist.CurrentOrders);
					FillDetails(CurrentConsist.PreparedOrders, preparedList, CurrentConsist);
					// Refreshed so the train list shows the new prepared-order count.
					GetCurrentTrains();
				}

				editOrderTabs.SelectedTab = PreparedTab;
				preparedList.Items[index].Selected = true;

				SetListButtonsMode(EditMode.Editing);
				ShowOrder((MovementOrder)preparedList.SelectedItems[0].Tag);
			}
			else
			{
				SetListButtonsMode(EditMode.Editing);
				ShowOrder((MovementOrder)preparedList.SelectedItems[0].Tag);
			}

			ResumeLayout();
		}
		private void cancelEditingButton_Click(object sender, EventArgs e)
		{
			// Deferred spawn, despawn and order changes collected during the edit are applied by a
			// rebuild only when the flag was set.
			Reset();
			if (RequireUpdate)
			{
				GetCurrentTrains();
			}
		}
		private void addButton_Click(object sender, EventArgs e)
		{
			// Like the edit button, this only shows the demo-version notice.
			Main.NotifyUserDemoVersion();
		}
	}
}
