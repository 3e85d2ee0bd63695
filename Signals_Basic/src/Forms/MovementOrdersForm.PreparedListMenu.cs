/*
 * Handles the movement orders window's prepared-list menu and related menu items. The consist held
 * in the prepared list's Tag owns the PreparedOrders linked list that is reordered or cleared, and
 * the list view is rebuilt or emptied to match. Each "add" handler sets EditOrderType and builds a
 * user-created order with placeholder values (int.MinValue, empty strings, -1). It then shows that
 * order in its editor together with a template and switches the list buttons to Adding mode. Other
 * handlers open the timetable viewer for the selected train and toggle the status strip.
 */
namespace Signals_Basic.Forms
{
    using RenviRen;
    using RenviRen.MovementOrders;
    using RenviRen.Vehicles;
    using Common.Helpers;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using OrderType = RenviRen.MovementOrders.MovementOrder.Kind;

    /// <summary>
    /// Provides the window in which you enter the movement orders for the selected train.
    /// </summary>
    public partial class MovementOrdersForm : Form
    {
        private void reorder_down_Click(object sender, EventArgs e)
        {
            Consist consist = (Consist)preparedList.Tag;
            ListViewItem item = preparedList.SelectedItems[0];
            MovementOrderList mol = consist.PreparedOrders;

            // Swaps the selected order with its successor by removing its node and reinserting it
            // after the old next node. For example, with A, B, C and B selected, opn is C, removal
            // leaves A, C, and AddAfter gives A, C, B. This relies on a selected item that is not
            // the last one.
            LinkedListNode<MovementOrder> opm = mol.Find((MovementOrder)item.Tag);
            LinkedListNode<MovementOrder> opn = opm.Next;
            mol.Remove(opm);
            mol.AddAfter(opn, opm);

            // The index is read before FillDetails rebuilds the items, so selecting index + 1
            // keeps the moved order selected.
            int index = preparedList.Items.IndexOf(item);
            FillDetails(mol, preparedList, consist);
            preparedList.Items[index + 1].Selected = true;
        }

        private void preparedListContext_Opening(object sender, CancelEventArgs e)
        {
            // An empty list shows no menu at all; otherwise the delete-all text is localized with
            // the current consist's ID filled into the TRAIN macro.
            if (preparedList.Items.Count == 0) { e.Cancel = true; return; }
            deleteAllPreparedToolStripMenuItem.Text = simulation.Loc.Get(3013u, StringHelper.Macro("TRAIN", currentConsist.ID));
        }
        private void deleteAllPreparedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // With the expert setting on, orders are deleted without asking; otherwise a Yes/No
            // prompt defaults to No.
            if (Properties.Settings.Default.DeletePrepOrdersExpert)
            {
                DeleteAllPreppedOrdersAndUpdate();
                return;
            }
            string message = simulation.Loc.Get(3014u, StringHelper.Macro("TRAIN", currentConsist.ID));
            if (MessageBox.Show(message, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                DeleteAllPreppedOrdersAndUpdate();
            }
        }
        private void DeleteAllPreppedOrdersAndUpdate()
        {
            ((Consist)preparedList.Tag).PreparedOrders.Clear();
            preparedList.Items.Clear();
            // With no prepared orders left, the buttons only allow adding, and the train list is
            // refreshed.
            SetListButtonsMode(EditMode.AllowAdd);
            GetCurrentTrains();
        }
        private void plainRenumberToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EditOrderType = EditType.Renumber;
            renumberAdded = new RenumberOrder(int.MinValue, null, int.MinValue, "", "", "", default(bool), -1) { UserCreated = true };
            // Renumber and timetable assignment use the first template of their kind, while
            // passenger changes and targets ask the simulation for a template matching the consist
            // and order.
            ShowRenumber(renumberAdded, simulation.movementOrderTemplates[OrderType.Renumber][0]);
            SetListButtonsMode(EditMode.Adding);
        }
        private void renumberAssignToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EditOrderType = EditType.TimeTableAssignment;
            // The assignment's default time is five minutes after the simulation clock's current
            // time.
            ttAssignmentAdded = new TimeTableAssignmentOrder(int.MinValue, null, int.MinValue, "", "", string.Empty, -1, simulation.timer.Now.AddMinutes(5), string.Empty, true, -1) { UserCreated = true };
            ShowTTAssignment(ttAssignmentAdded, simulation.movementOrderTemplates[OrderType.TimeTableAssignment][0]);
            SetListButtonsMode(EditMode.Adding);
        }
        private void viewTimeTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The selected row's Tag holds the Consist, whose ID is passed to the timetable
            // viewer.
            if (orderList.SelectedItems.Count > 0)
            {
                Consist currentMovement = (Consist)orderList.SelectedItems[0].Tag;
                parent.TimeTableViewer.ShowWithTrainID(currentMovement.ID);
            }
        }
        private void showHideAdditionalInfo_Click(object sender, EventArgs e)
        {
            statusStrip.Visible = !statusStrip.Visible;
            // When the status strip is visible, the order list is shortened by its height so both
            // fit in the splitter's first panel.
            if (statusStrip.Visible) { orderList.Height = superSplitter1.Panel1.Height - statusStrip.Height; }
            else { orderList.Height = superSplitter1.Panel1.Height; }
        }
        private void changePassengersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EditOrderType = EditType.ChangePassengers;
            changePassengersAdded = new ChangePassengers(int.MinValue, null, int.MinValue, -1, "", "", ChangePassengers.PassengerAction.NewPassengersBoard) { UserCreated = true };
            ShowChangePassengers(changePassengersAdded, simulation.GetMOTemplate(CurrentConsist, changePassengersAdded));
            SetListButtonsMode(EditMode.Adding);
        }
        private void moveToToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EditOrderType = EditType.Target;
            targetAdded = new RenviRen.MovementOrders.TargetOrder(int.MinValue, string.Empty, -1, string.Empty, string.Empty, -1) { UserCreated = true };
            ShowTargetOrder(targetAdded, simulation.GetMOTemplate(CurrentConsist, targetAdded));
            SetListButtonsMode(EditMode.Adding);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are disposed only on an explicit Dispose call, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
