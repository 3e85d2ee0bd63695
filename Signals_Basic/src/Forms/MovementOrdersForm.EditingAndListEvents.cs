/*
 * Handles the movement orders form's editing and list events: it commits edited orders into a
 * train's prepared order list, keeps the list and reorder buttons in step with the selection,
 * paints the order lists, drives the context menus, toggles staffing and hides the form instead of
 * closing it. A committed edit flows through FillOrderProperties, is appended to PreparedOrders
 * only when the editing flag is false, and is then redrawn by FillDetails before GetCurrentTrains
 * refreshes the train list. The handlers share the editing flag, the per-kind pending order
 * fields, CurrentConsist and the consist held in preparedList.Tag. A prepared list is sent to the
 * train by setting its transfer time and then blanking the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.Vehicles;
using RenviRen.MovementOrders;

namespace Signals_Basic.Forms
{
	public partial class MovementOrdersForm : Form
	{
		/// <summary>
		/// Reads the train from preparedList.Tag, so that Tag must hold a Consist before this
		/// button is usable. A train marked ReadyToDie gets only the notice and no order change.
		/// Otherwise the case for EditOrderType fills its pending order, appends it when it is new,
		/// redraws the prepared list and returns the buttons to add-only mode.
		/// </summary>
		private void doneEditingButton_Click(object sender, EventArgs e) {
			var curTrain = (Consist)preparedList.Tag;
			if (curTrain.ReadyToDie) {
				// Display message about it
				var messageResult = MessageBox.Show(
					"Train " + curTrain.ID + " has left the area of responsibility.  "+
					"Orders cannot be issued to this train."
					, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk
				);
				if (messageResult == DialogResult.OK) { }
			}
			else {
				// EditType.None changes nothing but still falls through to the shared clean-up
				// after the switch.
				switch (EditOrderType) {
					case EditType.None:
						break;
					case EditType.Renumber:
						FillOrderProperties(EditType.Renumber);
						// While editing is set nothing is appended, so the list length stays the
						// same and existing nodes keep their positions; only a new order goes to
						// the end.
						if (!editing)
							curTrain.PreparedOrders.AddLast(renumberAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.Turnaround:
						FillOrderProperties(EditType.Turnaround);
						if (!editing)
							curTrain.PreparedOrders.AddLast(turnaroundAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.Couple:
						FillOrderProperties(EditType.Couple);
						if (!editing)
							curTrain.PreparedOrders.AddLast(coupleAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.Uncouple:
						FillOrderProperties(EditType.Uncouple);
						if (!editing)
							curTrain.PreparedOrders.AddLast(uncoupleAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.Call:
						FillOrderProperties(EditType.Call);
						if (!editing)
							curTrain.PreparedOrders.AddLast(callAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.ChangeDriver:
						FillOrderProperties(EditType.ChangeDriver);
						if (!editing)
							curTrain.PreparedOrders.AddLast(driverAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.SpotCars:
						FillOrderProperties(EditType.SpotCars);
						if (!editing)
							curTrain.PreparedOrders.AddLast(spotCarsAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.SpotCarsSpecify:
						FillOrderProperties(EditType.SpotCarsSpecify);
						if (!editing)
							curTrain.PreparedOrders.AddLast(spotCarsSpecifyAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.StableCars:
						FillOrderProperties(EditType.StableCars);
						if (!editing)
							curTrain.PreparedOrders.AddLast(stableCarsAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.PullUp:
						FillOrderProperties(EditType.PullUp);
						if (!editing)
							curTrain.PreparedOrders.AddLast(pullUpAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.StopShort:
						FillOrderProperties(EditType.StopShort);
						if (!editing)
							curTrain.PreparedOrders.AddLast(stopShortAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.StopAhead:
						FillOrderProperties(EditType.StopAhead);
						if (!editing)
							curTrain.PreparedOrders.AddLast(stopAheadAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.SwitchLock:
						FillOrderProperties(EditType.SwitchLock);
						if (!editing)
							curTrain.PreparedOrders.AddLast(switchLockAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.Spur:
						FillOrderProperties(EditType.Spur);
						if (!editing)
							curTrain.PreparedOrders.AddLast(spurAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.TimeTableAssignment:
						FillOrderProperties(EditType.TimeTableAssignment);
						if (!editing)
							curTrain.PreparedOrders.AddLast(ttAssignmentAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.ChangePassengers:
						FillOrderProperties(EditType.ChangePassengers);
						if (!editing)
							curTrain.PreparedOrders.AddLast(changePassengersAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
					case EditType.Target:
						FillOrderProperties(EditType.Target);
						if (!editing)
							curTrain.PreparedOrders.AddLast(targetAdded);
						FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
						SetListButtonsMode(EditMode.AllowAdd);
						break;
				}
			}
			// Runs on every path, including the refused ReadyToDie case, so the sentence and the
			// editing flag are always cleared before the train list is refreshed.
			ClearSentence();
			editing = false;
			GetCurrentTrains();
		}
		
		/// <summary>
		/// Workspace size, location and splitter distance are stored only when RememberWorkspace is
		/// on, and this happens for any close reason.
		/// </summary>
		private void MovementOrdersForm_FormClosing(object sender, FormClosingEventArgs e) {
			if (Properties.Settings.Default.RememberWorkspace) {
				Properties.Settings.Default.MovementOrdersSize = this.Size;
				Properties.Settings.Default.MovementOrdersLocation = this.Location;
				Properties.Settings.Default.MovementOrdersSplitter = superSplitter1.SplitterDistance;
			}
			// Only a user close is turned into a reset and hide, so the same form instance is
			// reused. Other close reasons let the form really close.
			if (e.CloseReason == CloseReason.UserClosing) {
				Reset();
				e.Cancel = true;	// the form was closing normally, so cancel the close and just hide it
				this.Hide();
			}
		}

		/// <summary>
		/// Drops every pending order object and the editing flag, so an unfinished order cannot be
		/// appended the next time the form is used.
		/// </summary>
		private void Reset() {
			ClearSentence();
			SetListButtonsMode(EditMode.AllowAdd);
			renumberAdded = null;
			turnaroundAdded = null;
			coupleAdded = null;
			uncoupleAdded = null;
			callAdded = null;
			driverAdded = null;
			spotCarsAdded = null;
			spotCarsSpecifyAdded = null;
			stableCarsAdded = null;
			pullUpAdded = null;
			stopAheadAdded = null;
			stopShortAdded = null;
			targetAdded= null;
			switchLockAdded = null;
			spurAdded = null;
			changePassengersAdded = null;
			ttAssignmentAdded = null;
			editing = false;
		}

		private void currentList_Resize(object sender, EventArgs e) {
			// The second column takes the client width left after the first column, with a 5 pixel
			// margin. For example, a 400 wide client with a 120 wide first column gives 275.
			currentList.Columns[1].Width = currentList.ClientSize.Width - currentList.Columns[0].Width - 5;
		}

		private void preparedList_Resize(object sender, EventArgs e) {
			preparedList.Columns[1].Width = preparedList.ClientSize.Width - preparedList.Columns[0].Width - 5;
		}

		private void splitContainer1_MouseDown(object sender, MouseEventArgs e) {
			// Remembers the focused control before the splitter is dragged so that MouseUp can
			// give focus back to it.
			focused = getFocused(Controls);
		}

		/// <summary>
		/// Searches depth first and returns the control that holds focus itself. It descends only
		/// into the first child that contains focus, and returns null when no control in the
		/// collection has focus.
		/// </summary>
		private static Control getFocused(Control.ControlCollection controlCollection) {
			foreach (Control c in controlCollection) {
				if (c.Focused) {
					return c;
				}
				else if (c.ContainsFocus) {
					return getFocused(c.Controls);
				}
			}
			return null;
		}

		private void splitContainer1_MouseUp(object sender, MouseEventArgs e) {
			if (focused != null) {
				focused.Focus();
				focused = null;
			}
		}

		private void currentList_SelectedIndexChanged(object sender, EventArgs e) {
			CurrentListSetMode();
		}

		/// <summary>
		/// Exactly one selected row at the first or last index allows edit, add and delete, while a
		/// middle row allows only add and edit. For example, with 5 rows, index 4 allows delete and
		/// index 2 does not. No selection or several selected rows give add-only.
		/// </summary>
		private void CurrentListSetMode() {
			switch (currentList.SelectedItems.Count) {
				case 1:
					if (currentList.SelectedIndices[0] == 0 || currentList.SelectedIndices[0] == currentList.Items.Count - 1)
						SetListButtonsMode(EditMode.AllowEditAddDelete);
					else
						SetListButtonsMode(EditMode.AllowAddEdit);
					break;
				default:
					SetListButtonsMode(EditMode.AllowAdd);
					break;
			}
		}

		private void preparedList_SelectedIndexChanged(object sender, EventArgs e) {
			PreparedListSetMode();
			SetReorderMode();
		}

		private void PreparedListSetMode() {
			// When the train has live orders but no prepared ones, the live orders are copied into
			// a new prepared list. This gives the user something to edit before the button mode is
			// chosen.
			if (currentList.Items.Count > 0 && preparedList.Items.Count == 0) {
				// if there are no prepared orders, but there are a live orders, turn the live orders into prepared orders
				CurrentConsist.PreparedOrders = new MovementOrderList(CurrentConsist.CurrentOrders);
				FillDetails(CurrentConsist.PreparedOrders, preparedList, (Consist)currentList.Tag);
				GetCurrentTrains();
			}
			// Uses the same first-or-last rule as CurrentListSetMode.
			switch (preparedList.SelectedItems.Count) {
				case 1:
				if (preparedList.SelectedIndices[0] == 0 || preparedList.SelectedIndices[0] == preparedList.Items.Count - 1)
					SetListButtonsMode(EditMode.AllowEditAddDelete);
				else
					SetListButtonsMode(EditMode.AllowAddEdit);
					break;
				default:
					SetListButtonsMode(EditMode.AllowAdd);
					break;
			}
		}

		#region Resize & Redraw Events

		private void orderList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
			// The headers of these owner-drawn lists are left to the system, and only the
			// sub-items are custom painted.
			e.DrawDefault = true;
		}

		private void orderList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
			CustomDrawListView(sender as ListView, MAIN_BACKGROUND, e);
		}

		private void MovementOrdersForm_ResizeBegin(object sender, EventArgs e) {
		}

		private void MovementOrdersForm_ResizeEnd(object sender, EventArgs e) {
		}
		/// <summary>
		/// When the train list is re-enabled, rows whose Tag is the same object as CurrentConsist
		/// are selected again, so the highlight returns to the train being edited.
		/// </summary>
		private void orderList_EnabledChanged(object sender, EventArgs e) {
			if (orderList.Enabled) {
				foreach (var l in orderList.Items) {
					if (((ListViewItem)l).Tag == CurrentConsist) {
						((ListViewItem)l).Selected = true;
					}
				}
			}
		}

		private void preparedList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
			e.DrawDefault = true;
		}

		private void preparedList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
			CustomDrawListView(sender as ListView, PREPARED_BACKGROUND, e);
		}

		private void currentList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
			e.DrawDefault = true;
		}

		private void currentList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
			CustomDrawListView(sender as ListView, CURRENT_BACKGROUND, e);
		}

		private void orderList_Resize(object sender, EventArgs e) {
			// The fourth column fills the width left by the first three, minus 5 pixels. Any
			// exception, such as there being fewer than four columns, is swallowed and leaves the
			// widths as they were.
			try {
				orderList.Columns[3].Width = orderList.ClientSize.Width
				                           - orderList.Columns[0].Width
				                           - orderList.Columns[1].Width
				                           - orderList.Columns[2].Width
				                           - 5;
			}
			catch {}
		}

		private void preparedList_DoubleClick(object sender, EventArgs e) {
			this.EnterEditMode();
		}

		private void currentList_DoubleClick(object sender, EventArgs e) {
			this.EnterEditMode();
		}

		private void MovementOrdersForm_Shown(object sender, EventArgs e) {
		}

		private void MovementOrdersForm_Resize(object sender, EventArgs e) {
			// Both splitters are invalidated so they repaint at the new form size.
			superSplitter1.Invalidate();
			splitContainer1.Invalidate();
		}

		private void MovementOrdersForm_Load(object sender, EventArgs e) {
		}

		private void viewConsistToolStripMenuItem_Click(object sender, EventArgs e) {
			// Acts on the first selected train. The "(start - end)" suffix is added only when both
			// StartNX and EndNX are non-empty.
			if (orderList.SelectedItems.Count > 0) {
				var c = (Consist)orderList.SelectedItems[0].Tag;
				string extra = "";
				if (!(String.IsNullOrEmpty(c.EndNX) || String.IsNullOrEmpty(c.StartNX)))
					extra = "(" + c.StartNX + " - " + c.EndNX + ")";
				parent.ConsistViewer = null; // resets the form
				parent.ConsistViewer.ShowConsist(c.ID, extra, c.CurrentDirection, c.Physics, c.Vehicles,
				                                 c.PlatformStopsActual.ToArray(),
				                                 c.PlatformStops.ToArray(),
				                                 c.PlatformStopsHistory.ToArray()
				                                );
			}
		}

		/// <summary>
		/// With exactly one train selected, the train items are shown. The staff item's text
		/// follows HasDriver, and the item is offered only while the train's speed is zero. With
		/// zero or several trains selected, only the info toggle stays visible. Both toggle labels
		/// are set from the current state of the status strip and showUnstaffed.
		/// </summary>
		private void viewConsistContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
			if (orderList.SelectedItems.Count == 1) {
				Consist c = (Consist)orderList.SelectedItems[0].Tag;
				if (c.HasDriver == true) {
					staffToolStripMenuItem.Text = simulation.Loc.Get(3010, "Unstaff");
				}
				else {
					staffToolStripMenuItem.Text = simulation.Loc.Get(3009, "Staff");
				}
				if (c.Speed == 0) {
					staffToolStripMenuItem.Visible = true;
				}
				else {
					staffToolStripMenuItem.Visible = false;
				}
				viewConsistToolStripMenuItem.Visible = true;
				viewTimeTableToolStripMenuItem.Visible = true;
				showHideAdditionalInfo.Visible = true;
			}
			else {
				staffToolStripMenuItem.Visible = false;
				viewConsistToolStripMenuItem.Visible = false;
				viewTimeTableToolStripMenuItem.Visible = false;
				showHideAdditionalInfo.Visible = true;
			}
			if (statusStrip.Visible == true) {
				showHideAdditionalInfo.Text = simulation.Loc.Get(3022, "Hide Additional Train Info");
			}
			else {
				showHideAdditionalInfo.Text = simulation.Loc.Get(3021, "Show Additional Train Info");
			}
			if (showUnstaffed == true) {
				showhideUnstaffedTrainsToolStripMenuItem.Text = simulation.Loc.Get(100084, "Hide Unstaffed Trains");
			}
			else {
				showhideUnstaffedTrainsToolStripMenuItem.Text = simulation.Loc.Get(100085, "Show Unstaffed Trains");
			}
		}

		/// <summary>
		/// A prepared Uncouple disables both couple and uncouple. A prepared Couple, with no
		/// Uncouple, disables only uncouple. Otherwise all five items are enabled.
		/// </summary>
		private void chooseOrderType_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
			// set items depending on what's already there
			if (CurrentConsist.PreparedOrders.Has(MovementOrder.Kind.Uncouple)) { // no coupling or uncoupling
				(chooseOrderType.Items["callDispatcherToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["turnaroundToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["renumberToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["coupleToolStripMenuItem"]).Enabled = false;
				(chooseOrderType.Items["uncoupleToolStripMenuItem"]).Enabled = false;
			}
			else if (CurrentConsist.PreparedOrders.Has(MovementOrder.Kind.Couple)) { // no coupling
				(chooseOrderType.Items["callDispatcherToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["turnaroundToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["renumberToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["coupleToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["uncoupleToolStripMenuItem"]).Enabled = false;
			}
			else { // no conflicts
				(chooseOrderType.Items["callDispatcherToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["turnaroundToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["renumberToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["coupleToolStripMenuItem"]).Enabled = true;
				(chooseOrderType.Items["uncoupleToolStripMenuItem"]).Enabled = true;
			}
			// A one-car consist cannot uncouple, whatever the earlier branch chose. For example, a
			// single car with no prepared orders ends with only uncouple disabled.
			if (CurrentConsist.Vehicles.CarCount == 1) {
				(chooseOrderType.Items["uncoupleToolStripMenuItem"]).Enabled = false;
			}
			// always hide
			changeDriverToolStripMenuItem.Visible = false;
			moveToToolStripMenuItem.Visible = false;
		}

		#endregion

		/// <summary>
		/// The question defaults to No (Button2), so pressing Enter does not send orders. The first
		/// message depends on whether any prepared orders exist.
		/// </summary>
		private void supervisorButton_Click(object sender, System.EventArgs e) {
			string msg1, msg2;
			if (CurrentConsist.PreparedOrders.Count > 0) {
				msg1 = simulation.Loc.Get(3004, "YardMasterWillDeliverMessages");
			}
			else {
				msg1 = simulation.Loc.Get(3007, "YardMasterWillInstructNoOrders");
			}
			msg2 = simulation.Loc.Get(3005, "AreYouSure?");
			string msg = msg1 + "\r\n\r\n" + msg2;

			if (MessageBox.Show(msg, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
				DateTime countdown;
				// The delay is normally between 30 and 60 seconds and becomes 4 to 8 minutes in
				// expert mode. Training mode is checked last, so its 5 seconds overrides both.
				countdown = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(30, 60));
				// if expert mode is checked...
				if (Properties.Settings.Default.MovementOrdersExpert) {
					countdown = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(4*60, 8*60));
				}
				if (simulation != null && simulation.TrainingMode) {
					countdown = simulation.timer.Now.AddSeconds(5);
				}
				CurrentConsist.TimeToTransferPreparedOrders = countdown; // TIMER SET HERE

				// reset form for next train selection
				SetModeToOff();
			}
		}
		
		/// <summary>
		/// Clears the selected train and both lists and turns the list buttons off. SetReorderMode
		/// runs last so the reorder buttons reflect the now empty state.
		/// </summary>
		private void SetModeToOff() {
			CurrentConsist = null;
			currentList.Items.Clear();         // delete all rows
			preparedList.Items.Clear();        // delete all rows
			SetCurrentTabText("");
			SetPreparedTabText("");
			SetListButtonsMode(EditMode.Off);
			SetReorderMode();
		}

		/// <summary>
		/// Acts on the first selected train. The STAFFCONFIRMEXPERT setting skips confirmation.
		/// Otherwise the prompt text is chosen by the current driver state, with the train ID
		/// passed as the TRAIN argument.
		/// </summary>
		private void staffToolStripMenuItem_Click(object sender, EventArgs e) {
			if (orderList.SelectedItems.Count > 0) {
				Consist c = (Consist)orderList.SelectedItems[0].Tag;
				bool goAhead = false;
				if ( (bool)simulation.Settings["STAFFCONFIRMEXPERT"] ) {
					goAhead = true;
				}
				else {
						// display a confirmation dialog
						System.Collections.Generic.Dictionary<string, string> args = new System.Collections.Generic.Dictionary<string, string>();
						args.Add("TRAIN", c.ID);
						string msgCommand;
						if (c.HasDriver == true) {
							msgCommand = simulation.Loc.Get(3012, args);
						}
						else {
							msgCommand = simulation.Loc.Get(3011, args);
						}
						DialogResult result =  MessageBox.Show(msgCommand, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
						if (result == DialogResult.Yes) {
							goAhead = true;
						}
				}
				if (goAhead == true) {
					if (c.HasDriver == false) {
						// Staffing sets TimeOut to 60 seconds plus a random extra of up to 120
						// seconds from now. Unstaffing only clears HasDriver.
						c.TimeOut = simulation.timer.Now.AddSeconds(60 + simulation.RandomProvider.Next(120));
						c.HasDriver = true;
						// if shunt locomotive, prompt the dispatcher to call for shunt later
						if (c.CheckIfCallIsNecessaryForShunting() == true) {
							c.TimeToCallForShunting = simulation.timer.Now;
						}
					}
					else {
						c.HasDriver = false;
					}
					// The train UI is refreshed only after a confirmed change.
					simulation.consistList.UpdateTrainUI();
				}
			}
		}

		private void showhideUnstaffedTrainsToolStripMenuItem_Click(object sender, EventArgs e) {
			showUnstaffed = !showUnstaffed;
			// Flags the form for an update rather than rebuilding the list here.
			this.RequireUpdate = true;
		}

		/// <summary>
		/// Both the passed brush and the waiting brush must be SolidBrush, because they are cast to
		/// read their colour. In an enabled list, a train with locked orders uses the waiting
		/// colour, and a selected row is darkened to 0.75 in every column except the first. In a
		/// disabled list, unselected cells use the system control colour.
		/// </summary>
		private static void CustomDrawListView(ListView listview, Brush backColor, DrawListViewSubItemEventArgs e) {
			SolidBrush m_Background = (SolidBrush)backColor;

			if (listview.Enabled == true) {
				if (e.Item.Tag is Consist && ((Consist)e.Item.Tag).OrdersLocked == true) {
					m_Background = (SolidBrush)WAITING_TO_GET_ORDER;
				}
				if (e.Item.Selected == true && e.ColumnIndex != 0) {
					m_Background = new SolidBrush(Compositing.Operations.Darken(m_Background.Color, 0.75)); // darken by this factor
				}
			}
			else {
				if (e.Item.Selected == true && e.ColumnIndex != 0) {
					m_Background = new SolidBrush(Compositing.Operations.Darken(m_Background.Color, 0.75)); // darken by this factor
				}
				else {
					m_Background = (SolidBrush)SystemBrushes.Control;
				}
			}

			e.Graphics.FillRectangle(m_Background, e.Bounds);

			// Only the first column of a selected row gets the bullet image, since that column is
			// not darkened.
			if (e.ColumnIndex == 0 && e.Item.Selected) {
				Point p = e.Bounds.Location;
				// Right-aligns the image in the cell. For example, a cell at x 0 with width 40 and
				// a 16 wide image draws the image at x 24.
				p.Offset(e.Bounds.Width - Properties.Resources.bullet_go.Width, 0);
				e.Graphics.DrawImageUnscaled(Properties.Resources.bullet_go, p);
			}
			// The text is drawn by the default renderer on top of the custom background.
			e.DrawText();
		}

		/// <summary>
		/// Recomputes the button mode for whichever tab is now showing, then updates the reorder
		/// buttons.
		/// </summary>
		private void editOrderTabs_SelectedIndexChanged(object sender, EventArgs e) {
			if (editOrderTabs.SelectedTab == CurrentTab) {
				CurrentListSetMode();
			}
			if (editOrderTabs.SelectedTab == PreparedTab) {
				PreparedListSetMode();
			}
			SetReorderMode();
		}

		/// <summary>
		/// The current orders tab never allows reordering. On the prepared tab, reordering needs
		/// exactly one selected row among at least two. The first row can move only down and the
		/// last only up. If neither tab is selected, the buttons are left unchanged.
		/// </summary>
		private void SetReorderMode() {
			if (editOrderTabs.SelectedTab == CurrentTab) {
				reorder_down.Enabled = false;
				reorder_up.Enabled = false;
			}
			if (editOrderTabs.SelectedTab == PreparedTab) {
				if (preparedList.SelectedItems.Count == 1 && preparedList.Items.Count > 1) {
					int selectedIndex = preparedList.Items.IndexOf(preparedList.SelectedItems[0]);
					if (selectedIndex == preparedList.Items.Count - 1) {
						// it is last
						reorder_down.Enabled = false;
						reorder_up.Enabled = true;
					}
					else if (selectedIndex == 0) {
						// it is first
						reorder_down.Enabled = true;
						reorder_up.Enabled = false;
					}
					else {
						// it is in the middle
						reorder_down.Enabled = true;
						reorder_up.Enabled = true;
					}
				}
				else {
					reorder_down.Enabled = false;
					reorder_up.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Relies on SetReorderMode having enabled this button only for a single selected row that
		/// is not first, so SelectedItems[0] and the previous node exist. The node is removed and
		/// reinserted before its former predecessor, which swaps the two. For example, with A, B, C
		/// and C selected, the list becomes A, C, B.
		/// </summary>
		private void reorder_up_Click(object sender, EventArgs e) {
			var curTrain = (Consist)preparedList.Tag;
			var preparedOrder = preparedList.SelectedItems[0];
			var preparedNode = curTrain.PreparedOrders.Find((MovementOrder)preparedOrder.Tag);
			var previousNode = preparedNode.Previous;
			curTrain.PreparedOrders.Remove(preparedNode);
			curTrain.PreparedOrders.AddBefore(previousNode, preparedNode);
			// The index is taken before FillDetails rebuilds the rows. The row one above it is
			// then selected, so the moved order stays highlighted.
			int curSelected = preparedList.Items.IndexOf(preparedOrder);
			FillDetails(curTrain.PreparedOrders, preparedList, curTrain);
			preparedList.Items[curSelected-1].Selected = true;
		}
	}
}
