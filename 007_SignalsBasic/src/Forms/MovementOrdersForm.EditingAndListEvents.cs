/*
 * Handles the events of a movement-orders window that edits the orders of one train (Consist) at a
 * time. The consist being edited sits in preparedList.Tag. The done button files the pending order
 * for the chosen edit type into that consist's PreparedOrders, redraws the list with FillDetails,
 * then clears the sentence and the editing flag. List selection and tab changes decide which
 * add/edit/delete and reorder buttons are enabled. Other handlers hide the form instead of closing
 * it, paint the three list views by hand, set up the context menus, toggle a train's driver, and
 * set when the prepared orders are handed over, with a random delay.
 */
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System;
using Common;
using Compositing;
using Signals_Basic.Properties;
using System.Collections.Generic;
using RenviRen.MovementOrders;
using RenviRen.Detectors;
using RenviRen.Conflicts;
using RenviRen.Conflicts.Paths;
using RenviRen.Utils;
using RenviRen.Vehicles;
using RenviRen.TimeTables;

namespace Signals_Basic.Forms
{
    public partial class MovementOrdersForm : Form
    {
        /// <summary>
        /// Commits the order being built. If the train has left the area, it only shows a notice
        /// and adds nothing. Otherwise each edit type follows one pattern: FillOrderProperties runs
        /// first for that type. Only when editing is false is the matching pending order field
        /// appended. The list is then rebuilt and the buttons go back to AllowAdd. The cleanup
        /// after the if/else runs in every case.
        /// </summary>
        private void doneEditingButton_Click(object sender, EventArgs e)
        {
            // The cast needs preparedList.Tag to hold a Consist. With a null Tag, consist is null
            // and the ReadyToDie read below throws.
            Consist consist = (Consist)this.preparedList.Tag;

            if (consist.ReadyToDie)
            {
                // The result check has nothing inside, so the dialog only informs the user. No
                // order reaches PreparedOrders for a departed train.
                if (MessageBox.Show("Train " + consist.ID + " has left the area of responsibility.  Orders cannot be issued to this train.", "",
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk)
                        == DialogResult.OK)
                {
                }
            }
            else
            {
                switch (EditOrderType)
                {
                    // None adds nothing and goes straight to the shared cleanup below.
                    case MovementOrdersForm.EditType.None:
                        break;

                    case MovementOrdersForm.EditType.Renumber:
                        FillOrderProperties(EditOrderType);
                        // When editing is true, the order is not appended again, so changes are
                        // only shown by the redraw below.
                        if (!editing)
                        {
                            // AddLast puts the new order after every order already prepared for
                            // this consist, so it comes last in the sequence.
                            consist.PreparedOrders.AddLast(renumberAdded);
                        }

                        // The list view is rebuilt from the linked list, so the new order only
                        // appears on screen after this call.
                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.Turnaround:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(turnaroundAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.Couple:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(coupleAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.Uncouple:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(uncoupleAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.Call:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(callAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.ChangeDriver:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(driverAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.SpotCars:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(spotCarsAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.SpotCarsSpecify:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(spotCarsSpecifyAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.StableCars:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(stableCarsAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.PullUp:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(pullUpAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.StopShort:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(stopShortAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.StopAhead:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(stopAheadAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.SwitchLock:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(switchLockAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.Spur:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(spurAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.TimeTableAssignment:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(ttAssignmentAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.ChangePassengers:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(changePassengersAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;

                    case MovementOrdersForm.EditType.Target:
                        FillOrderProperties(EditOrderType);
                        if (!editing)
                        {
                            consist.PreparedOrders.AddLast(targetAdded);
                        }

                        FillDetails(consist.PreparedOrders, preparedList, consist);
                        SetListButtonsMode(EditMode.AllowAdd);
                        break;
                }
            }
            // This runs for the departed-train branch too, so the sentence and the editing flag
            // are always reset after a click.
            ClearSentence();
            this.editing = false;
            // GetCurrentTrains runs after editing is set back to false, once the list is up to
            // date.
            GetCurrentTrains();
        }

        /// <summary>
        /// The workspace is saved before the close reason is checked, so it is stored on every
        /// close, not only on the user-cancelled ones.
        /// </summary>
        private void MovementOrdersForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Settings.Default.RememberWorkspace)
            {
                Settings.Default.MovementOrdersSize = this.Size;
                Settings.Default.MovementOrdersLocation = this.Location;
                Settings.Default.MovementOrdersSplitter = this.superSplitter1.SplitterDistance;
            }

            // Only a close started by the user is cancelled. The form is reset and hidden so the
            // same instance can be shown again. Other close reasons, such as application shutdown,
            // go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                //don't close

                Reset();
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Drops every pending "...Added" order and clears editing, so an order begun before the
        /// form was hidden does not carry over into the next session.
        /// </summary>
        private void Reset()
        {
            ClearSentence();
            SetListButtonsMode(EditMode.AllowAdd);
            this.renumberAdded = null;
            this.turnaroundAdded = null;
            this.coupleAdded = null;
            this.uncoupleAdded = null;
            this.callAdded = null;
            this.driverAdded = null;
            this.spotCarsAdded = null;
            this.spotCarsSpecifyAdded = null;
            this.stableCarsAdded = null;
            this.pullUpAdded = null;
            this.stopAheadAdded = null;
            this.stopShortAdded = null;
            this.targetAdded = null;
            this.switchLockAdded = null;
            this.spurAdded = null;
            this.changePassengersAdded = null;
            this.ttAssignmentAdded = null;

            editing = false;
        }

        private void currentList_Resize(object sender, EventArgs e)
        {
            // Column 1 takes the width left after column 0, minus a 5-pixel margin. For example, a
            // client width of 400 with column 0 at 100 gives 295.
            currentList.Columns[1].Width = currentList.ClientSize.Width - currentList.Columns[0].Width - 5;
        }

        private void preparedList_Resize(object sender, EventArgs e)
        {
            preparedList.Columns[1].Width = preparedList.ClientSize.Width - preparedList.Columns[0].Width - 5;
        }

        private void splitContainer1_MouseDown(object sender, MouseEventArgs e)
        {
            // Records the control that had focus when the mouse went down on the splitter. MouseUp
            // puts focus back on it after the drag.
            focused = getFocused(this.Controls);
        }

        /// <summary>
        /// Searches the control tree for the focused control. It returns a control whose Focused is
        /// true, or it descends into the first container whose ContainsFocus is true. It returns
        /// null when nothing in the collection has focus.
        /// </summary>
        private static Control getFocused(Control.ControlCollection controlCollection)
        {
            foreach (Control c in controlCollection)
            {
                if (c.Focused) return c;
                else if (c.ContainsFocus) return getFocused(c.Controls);
            }
            return null;
        }

        private void splitContainer1_MouseUp(object sender, MouseEventArgs e)
        {
            if (focused != null)
            {
                // The stored control is cleared after use so a later MouseUp without a recorded
                // control does nothing.
                focused.Focus();
                focused = null;
            }
        }

        private void currentList_SelectedIndexChanged(object sender, EventArgs e)
        {
            CurrentListSetMode();
        }

        /// <summary>
        /// With exactly one row selected, the first or last row also allows delete, and a middle
        /// row allows only add and edit. Zero or several selected rows allow add only. For example,
        /// with 5 rows, selecting index 4 gives AllowEditAddDelete and index 2 gives AllowAddEdit.
        /// </summary>
        private void CurrentListSetMode()
        {
            if (currentList.SelectedItems.Count == 1)
            {
                if (currentList.SelectedIndices[0] == 0
                || currentList.SelectedIndices[0] == currentList.Items.Count - 1)
                {
                    SetListButtonsMode(EditMode.AllowEditAddDelete);
                }
                else
                {
                    SetListButtonsMode(EditMode.AllowAddEdit);
                }
            }
            else
            {
                SetListButtonsMode(EditMode.AllowAdd);
            }
        }

        private void preparedList_SelectedIndexChanged(object sender, EventArgs e)
        {
            PreparedListSetMode();
            SetReorderMode();
        }

        private void PreparedListSetMode()
        {
            // If the current list shows orders but the prepared list is empty, the prepared orders
            // are rebuilt from CurrentOrders and shown again. The consist passed to FillDetails
            // here comes from currentList.Tag.
            if (currentList.Items.Count > 0 && preparedList.Items.Count == 0) //Playing with consists using orders and then changing the consist.

            {
                CurrentConsist.PreparedOrders = new MovementOrderList(CurrentConsist.CurrentOrders);
                FillDetails(CurrentConsist.PreparedOrders, preparedList, (Consist)currentList.Tag);
                GetCurrentTrains();
            }
            // Same selection rules as CurrentListSetMode, applied to the prepared list.
            if (preparedList.SelectedItems.Count == 1)
            {
                if (preparedList.SelectedIndices[0] == 0
                || preparedList.SelectedIndices[0] == preparedList.Items.Count - 1)
                {
                    SetListButtonsMode(EditMode.AllowEditAddDelete);
                }
                else
                {
                    SetListButtonsMode(EditMode.AllowAddEdit);
                }
            }
            else
            {
                SetListButtonsMode(EditMode.AllowAdd);
            }
        }

        private void orderList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            // Headers use default drawing, while the cells are painted by CustomDrawListView.
            e.DrawDefault = true;
        }

        private void orderList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // The three lists share one painter and differ only in base colour: MAIN_BACKGROUND
            // here, PREPARED_BACKGROUND and CURRENT_BACKGROUND below.
            CustomDrawListView(sender as ListView, this.MAIN_BACKGROUND, e);
        }

        private void MovementOrdersForm_ResizeBegin(object sender, EventArgs e)
        {
        }

        private void MovementOrdersForm_ResizeEnd(object sender, EventArgs e)
        {
        }

        private void orderList_EnabledChanged(object sender, EventArgs e)
        {
            // When the train list is enabled again, every row whose Tag is the same object as
            // CurrentConsist is reselected, so the highlight follows the train being edited.
            if (orderList.Enabled)
            {
                foreach (ListViewItem item in orderList.Items)
                {
                    if (item.Tag == this.CurrentConsist)
                    {
                        item.Selected = true;
                    }
                }
            }
        }

        private void preparedList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void preparedList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            CustomDrawListView(sender as ListView, this.PREPARED_BACKGROUND, e);
        }

        private void currentList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void currentList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            CustomDrawListView(sender as ListView, this.CURRENT_BACKGROUND, e);
        }

        private void orderList_Resize(object sender, EventArgs e)
        {
            try
            {
                // Column 3 fills the width left after columns 0 to 2, minus 5 pixels. Any
                // exception is swallowed, so a resize with fewer than four columns leaves the
                // widths as they were.
                orderList.Columns[3].Width = orderList.ClientSize.Width - orderList.Columns[0].Width - orderList.Columns[1].Width - orderList.Columns[2].Width - 5;
            }
            catch { }
        }

        private void preparedList_DoubleClick(object sender, EventArgs e)
        {
            // A double-click on either order list only calls NotifyUserDemoVersion. It opens no
            // editor.
            Main.NotifyUserDemoVersion();
        }

        private void currentList_DoubleClick(object sender, EventArgs e)
        {
            Main.NotifyUserDemoVersion();
        }

        private void MovementOrdersForm_Shown(object sender, EventArgs e)
        {
        }

        private void MovementOrdersForm_Resize(object sender, EventArgs e)
        {
            // Both splitters are invalidated so they repaint at the new size.
            this.superSplitter1.Invalidate();
            this.splitContainer1.Invalidate();
        }

        private void MovementOrdersForm_Load(object sender, EventArgs e)
        {
        }

        private void viewConsistToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only the first selected train is shown, even when several rows are selected.
            if (orderList.SelectedItems.Count > 0)
            {
                Consist con = (Consist)orderList.SelectedItems[0].Tag;
                string section = "";
                // The section label is built only when both ends are non-empty. For example,
                // StartNX "A" and EndNX "B" give "(A - B)". Otherwise an empty string is passed.
                if (!String.IsNullOrEmpty(con.EndNX) && !String.IsNullOrEmpty(con.StartNX))
                {
                    section = "(" + con.StartNX + " - " + con.EndNX + ")";
                }
                parent.ConsistViewer = null;
                parent.ConsistViewer.ShowConsist(con.ID, section, con.CurrentDirection, con.Physics, con.Vehicles, con.PlatformStopsActual.ToArray(), con.PlatformStops.ToArray(), con.PlatformStopsHistory.ToArray());
            }
        }

        private void viewConsistContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With exactly one train selected, the staff item reads Unstaff or Staff according to
            // HasDriver, and the view items are shown. Any other selection count hides the staff
            // and view items. The additional-info item is visible in both cases.
            if (this.orderList.SelectedItems.Count == 1)
            {
                Consist con = (Consist)orderList.SelectedItems[0].Tag;
                if (con.HasDriver)
                {
                    this.staffToolStripMenuItem.Text = simulation.Loc.Get(3010, "Unstaff");
                }
                else
                {
                    this.staffToolStripMenuItem.Text = simulation.Loc.Get(3009, "Staff");
                }

                // The staff item shows only when Speed is exactly 0, so a moving train cannot be
                // staffed or unstaffed from this menu.
                if (con.Speed == 0)
                {
                    this.staffToolStripMenuItem.Visible = true;
                }
                else //don't allow train to be unstaffed while moving
                {
                    this.staffToolStripMenuItem.Visible = false;
                }
                this.viewConsistToolStripMenuItem.Visible = true;
                this.viewTimeTableToolStripMenuItem.Visible = true;
                this.showHideAdditionalInfo.Visible = true;
            }
            else
            {
                this.staffToolStripMenuItem.Visible = false;
                this.viewConsistToolStripMenuItem.Visible = false;
                this.viewTimeTableToolStripMenuItem.Visible = false;
                this.showHideAdditionalInfo.Visible = true;
            }

            // The menu text follows the status strip's visibility and the showUnstaffed flag.
            // Loc.Get takes a numeric key plus fallback text.
            if (this.statusStrip.Visible)
            {
                this.showHideAdditionalInfo.Text = simulation.Loc.Get(3022, "Hide Additional Train Info");
            }
            else
            {
                this.showHideAdditionalInfo.Text = simulation.Loc.Get(3021, "Show Additional Train Info");
            }

            if (showUnstaffed)
            {
                this.showhideUnstaffedTrainsToolStripMenuItem.Text = simulation.Loc.Get(100084, "Hide Unstaffed Trains");
            }
            else
            {
                this.showhideUnstaffedTrainsToolStripMenuItem.Text = simulation.Loc.Get(100085, "Show Unstaffed Trains");
            }

            this.showTrainsInOutsideAreasToolStripMenuItem.Visible = false;
        }

        private void chooseOrderType_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The checks run in order, so Renumber wins. A prepared Renumber disables both couple
            // and uncouple. A prepared Turnaround without Renumber disables only uncouple.
            // Otherwise all five items are enabled.
            if (CurrentConsist.PreparedOrders.Has(MovementOrder.Kind.Renumber))
            {
                this.chooseOrderType.Items["callDispatcherToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["turnAroundToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["renumberToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["coupleToolStripMenuItem"].Enabled = false;
                this.chooseOrderType.Items["uncoupleToolStripMenuItem"].Enabled = false;
            }
            else if (CurrentConsist.PreparedOrders.Has(MovementOrder.Kind.Turnaround))
            {
                this.chooseOrderType.Items["callDispatcherToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["turnAroundToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["renumberToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["coupleToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["uncoupleToolStripMenuItem"].Enabled = false;
            }
            else
            {
                this.chooseOrderType.Items["callDispatcherToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["turnAroundToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["renumberToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["coupleToolStripMenuItem"].Enabled = true;
                this.chooseOrderType.Items["uncoupleToolStripMenuItem"].Enabled = true;
            }

            // This runs after the checks above, so a one-car consist never offers uncouple,
            // whatever orders are prepared.
            if (CurrentConsist.Vehicles.CarCount == 1)
            {
                //Trains with only 1 car should not be able to Uncouple.
                this.chooseOrderType.Items["uncoupleToolStripMenuItem"].Enabled = false;
            }
            // These two items are hidden every time the menu opens.
            this.changePassengersToolStripMenuItem.Visible = false;
            this.moveToToolStripMenuItem.Visible = false;
        }

        private void supervisorButton_Click(object sender, EventArgs e)
        {
            string message;
            // The prompt depends on whether any prepared orders exist. The default button is No
            // (Button2), so pressing Enter does not confirm.
            if (CurrentConsist.PreparedOrders.Count > 0)
            {
                message = simulation.Loc.Get(3004, "YardMasterWillDeliverMessages");
            }
            else
            {
                message = simulation.Loc.Get(3007, "YardMasterWillInstructNoOrders");
            }
            string confirm = simulation.Loc.Get(3005, "AreYouSure?");

            string dialog = message + "\r\n\r\n" + confirm;
            if (MessageBox.Show(dialog, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {

                // Random.Next excludes its upper bound, so the normal delay is 30 to 59 seconds.
                // Expert mode replaces it with 240 to 479 seconds. Training mode is checked last
                // and overrides both with 5 seconds.
                DateTime newTimeTransferOrders = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(30, 60));

                if (Settings.Default.MovementOrdersExpert)
                {
                    newTimeTransferOrders = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(240, 480));
                }

                if (simulation != null && simulation.TrainingMode)
                {
                    newTimeTransferOrders = simulation.timer.Now.AddSeconds(5);
                }

                // The hand-over time is stored before SetModeToOff, which sets CurrentConsist to
                // null.
                CurrentConsist.TimeToTransferPreparedOrders = newTimeTransferOrders;
                SetModeToOff();
            }
        }

        /// <summary>
        /// Leaves editing mode: there is no current consist, both order lists and tab captions are
        /// emptied, the list buttons go to Off, and the reorder buttons are recomputed for the now
        /// empty list.
        /// </summary>
        private void SetModeToOff()
        {
            CurrentConsist = null;
            currentList.Items.Clear();
            preparedList.Items.Clear();
            SetCurrentTabText("");
            SetPreparedTabText("");
            SetListButtonsMode(EditMode.Off);
            SetReorderMode();
        }

        private void staffToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (orderList.SelectedItems.Count > 0)
            {
                Consist consist = (Consist)orderList.SelectedItems[0].Tag;
                bool proceed = false;

                // When the STAFFCONFIRMEXPERT setting is true, the toggle happens at once.
                // Otherwise a Yes/No prompt names the train through the TRAIN parameter. Key 3012
                // is used when a driver is present and 3011 when none is.
                if ((bool)simulation.Settings["STAFFCONFIRMEXPERT"])
                {
                    proceed = true;
                }
                else
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("TRAIN", consist.ID);
                    string message = "";

                    if (consist.HasDriver)
                    {
                        message = simulation.Loc.Get(3012, parameters);
                    }
                    else
                    {
                        message = simulation.Loc.Get(3011, parameters);
                    }

                    DialogResult result = MessageBox.Show(message, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        proceed = true;
                    }
                }
                if (proceed)
                {
                    if (!consist.HasDriver)
                    {
                        // Staffing sets TimeOut to 60 plus Next(120) seconds from now, which is 60
                        // to 179 seconds. For example, Next returning 45 gives 105 seconds.
                        consist.TimeOut = simulation.timer.Now.AddSeconds(60 + simulation.RandomProvider.Next(120));
                        consist.HasDriver = true;
                        // If the consist says it needs a shunting call, the call time is set to
                        // now so it is due at once.
                        if (consist.CheckIfCallIsNecessaryForShunting())
                        {
                            consist.TimeToCallForShunting = simulation.timer.Now;
                        }
                    }
                    else
                    {
                        // Unstaffing only clears HasDriver. TimeOut and the shunting call time are
                        // left as they are.
                        consist.HasDriver = false;
                    }

                    this.simulation.consistList.UpdateTrainUI();
                }
            }
        }

        private void showhideUnstaffedTrainsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.showUnstaffed = !this.showUnstaffed;
            // The flag only marks the list for refresh. The rows are rebuilt later wherever
            // RequireUpdate is read.
            this.RequireUpdate = true;
        }

        /// <summary>
        /// Paints one cell. When the list is enabled, it starts from the given brush, switches to
        /// WAITING_TO_GET_ORDER for a consist whose orders are locked, and darkens selected cells
        /// to 0.75 except in column 0. When the list is disabled, it uses the system control colour
        /// unless the cell is a selected non-first column. Every brush is cast to SolidBrush so its
        /// Colour can be read for darkening.
        /// </summary>
        private static void CustomDrawListView(ListView listview, Brush backColor, DrawListViewSubItemEventArgs e)
        {
            SolidBrush finalBG = (SolidBrush)backColor;

            if (listview.Enabled)
            {
                if (e.Item.Tag is Consist && ((Consist)e.Item.Tag).OrdersLocked)
                {
                    finalBG = (SolidBrush)WAITING_TO_GET_ORDER;
                }

                if (e.Item.Selected && e.ColumnIndex != 0)
                {
                    finalBG = new SolidBrush(Operations.Darken(finalBG.Color, 0.75));
                }
            }
            else
            {
                if (e.Item.Selected && e.ColumnIndex != 0)
                {
                    finalBG = new SolidBrush(Operations.Darken(finalBG.Color, 0.75));
                }
                else
                {
                    finalBG = (SolidBrush)SystemBrushes.Control;
                }
            }

            // The background is filled first, and DrawText at the end writes the default text over
            // it.
            e.Graphics.FillRectangle(finalBG, e.Bounds); //colorize background

            if (e.ColumnIndex == 0)
            {
                if (e.Item.Selected)
                {
                    // The bullet is right-aligned in the first column. For example, a cell 60 wide
                    // with a 16-pixel bullet puts the image 44 pixels from the cell's left edge.
                    Point bulletPosition = e.Bounds.Location; bulletPosition.Offset(e.Bounds.Width - Resources.bullet_go.Width, 0);
                    e.Graphics.DrawImageUnscaled(Resources.bullet_go, bulletPosition);
                }
            }

            e.DrawText();
        }

        private void editOrderTabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the list on the selected tab sets the button mode, so switching tabs re-applies
            // that list's selection rules.
            if (editOrderTabs.SelectedTab == this.CurrentTab)
            {
                CurrentListSetMode();
            }
            if (editOrderTabs.SelectedTab == this.PreparedTab)
            {
                PreparedListSetMode();
            }

            SetReorderMode();
        }

        private void SetReorderMode()
        {
            // The current tab never allows reordering. On the prepared tab, reordering needs
            // exactly one selected row among at least two. The last row can move up only, the
            // first row down only, and a middle row either way. For example, with 3 rows, index 1
            // enables both buttons.
            if (editOrderTabs.SelectedTab == this.CurrentTab)
            {
                this.reorder_down.Enabled = false;
                this.reorder_up.Enabled = false;
            }
            if (editOrderTabs.SelectedTab == this.PreparedTab)
            {
                if (this.preparedList.SelectedItems.Count == 1 && preparedList.Items.Count > 1)
                {
                    int index = this.preparedList.Items.IndexOf(this.preparedList.SelectedItems[0]);

                    if (index == preparedList.Items.Count - 1)
                    {
                        this.reorder_down.Enabled = false;
                        this.reorder_up.Enabled = true;
                    }
                    else if (index == 0)
                    {
                        this.reorder_down.Enabled = true;
                        this.reorder_up.Enabled = false;
                    }
                    else
                    {
                        this.reorder_down.Enabled = true;
                        this.reorder_up.Enabled = true;
                    }
                }
                else
                {
                    this.reorder_down.Enabled = false;
                    this.reorder_up.Enabled = false;
                }
            }
        }

        private void reorder_up_Click(object sender, EventArgs e)
        {
            // Relies on SetReorderMode having disabled up for the first row. There, node.Previous
            // would be null and AddBefore would throw.
            Consist consist = (Consist)preparedList.Tag;
            ListViewItem item = preparedList.SelectedItems[0];
            LinkedListNode<MovementOrder> node;
            node = consist.PreparedOrders.Find((MovementOrder)item.Tag);
            LinkedListNode<MovementOrder> newLocation;
            newLocation = node.Previous;
            // The node is removed, then inserted before its old predecessor, which swaps the two
            // orders. For example, A,B,C with C selected becomes A,C,B.
            consist.PreparedOrders.Remove(node);
            consist.PreparedOrders.AddBefore(newLocation, node);
            int index = preparedList.Items.IndexOf(item);
            FillDetails(consist.PreparedOrders, preparedList, consist);
            // FillDetails rebuilds the rows, so the moved order is reselected at its new index. In
            // the A,B,C example that is index 1.
            preparedList.Items[index - 1].Selected = true;
        }
    }
}
