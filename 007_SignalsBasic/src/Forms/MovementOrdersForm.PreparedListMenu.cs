/*
 * Handles the movement-orders window's prepared-order list, its context menu, the train list and
 * the status strip. Prepared orders live in a linked list on the consist stored in
 * preparedList.Tag; handlers change that list and then redraw it with FillDetails, or clear it and
 * refresh the trains with GetCurrentTrains. Each add-order menu item follows one sequence: set
 * EditOrderType, build a blank user-created order, show its editor with a template, then switch
 * the list buttons to Adding. EditTrain lets other windows open a train here, gated by
 * CanEditExternalTrain.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Common.Helpers;
using Common.UI.Forms;
using Common.Widgets;
using Signals_Basic.Properties;
using RenviRen.MovementOrders;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using Timer = RenviRen.Simulation.Timer;

namespace Signals_Basic.Forms
{
  public partial class MovementOrdersForm : Form
  {
    private enum PreparedListEditMode { EmptyList, AllowAdd, Adding, Editing }
    private enum PreparedListEditType { Target, ChangePassengers, Renumber, TimeTableAssignment, NonSet }

    /// <summary>
    /// Moves the selected prepared order one place later, in both the stored list and the view.
    /// </summary>
    private void reorder_down_Click(object sender, EventArgs e)
    {
      Consist parked = (Consist)preparedList.Tag;
      ListViewItem it = preparedList.SelectedItems[0];
      MovementOrderList l = parked.PreparedOrders;
      LinkedListNode<MovementOrder> node = l.Find((MovementOrder)it.Tag);
      // The successor must be read before Remove, because a removed LinkedListNode no longer
      // reports its neighbours.
      LinkedListNode<MovementOrder> next = node.Next;
      l.Remove(node);
      // Example: orders A, B, C with B selected; B is removed and re-added after C, giving A, C,
      // B, and the row selection moves from index 1 to index 2.
      l.AddAfter(next, node);
      int idx = preparedList.Items.IndexOf(it);
      FillDetails(l, preparedList, parked);
      preparedList.Items[idx + 1].Selected = true;
    }

    private void preparedListContext_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // An empty list has nothing to act on, so the menu is not shown at all.
      if (preparedList.Items.Count == 0)
      {
        e.Cancel = true;
        return;
      }
      deleteAllPreparedToolStripMenuItem.Text = simulation.Loc.Get(3013, StringHelper.Macro("TRAIN", currentConsist.ID));
    }

    private void deleteAllPreparedToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // With this setting on, all prepared orders are deleted without asking.
      if (Settings.Default.DeletePrepOrdersExpert)
      {
        DeleteAllPreppedOrdersAndUpdate();
        return;
      }

      string must_ask = simulation.Loc.Get(3014, StringHelper.Macro("TRAIN", currentConsist.ID));
      // The default button is No, so pressing Enter does not delete.
      if (MessageBox.Show(must_ask, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
      {
        DeleteAllPreppedOrdersAndUpdate();
      }
      return;
    }

    private void DeleteAllPreppedOrdersAndUpdate()
    {
      (preparedList.Tag as Consist).PreparedOrders.Clear();
      preparedList.Items.Clear();
      SetListButtonsMode(EditMode.AllowAdd);
      GetCurrentTrains();
    }

    private void plainRenumberToolStripMenuItem_Click(object sender, EventArgs e)
    {
      EditOrderType = EditType.Renumber;
      // The int.MinValue and -1 arguments are placeholders for a new order whose fields are filled
      // in the editor.
      renumberAdded = new RenumberOrder(int.MinValue, null, int.MinValue, "", "", "", false, -1);
      renumberAdded.UserCreated = true;
      ShowRenumber(renumberAdded, simulation.movementOrderTemplates[MovementOrder.Kind.Renumber][0]);
      SetListButtonsMode(EditMode.Adding);
    }

    private void renumberAssignToolStripMenuItem_Click(object sender, EventArgs e)
    {
      EditOrderType = EditType.TimeTableAssignment;
      // A new timetable assignment defaults to five minutes after the current simulation time.
      ttAssignmentAdded = new TimeTableAssignmentOrder(int.MinValue, null, int.MinValue, "", "", "", -1, simulation.timer.Now.AddMinutes(5), "", true, -1);
      ttAssignmentAdded.UserCreated = true;
      ShowTTAssignment(ttAssignmentAdded, simulation.movementOrderTemplates[MovementOrder.Kind.TT_Assignment][0]);
      SetListButtonsMode(EditMode.Adding);
    }

    private void viewTimeTableToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // Uses only the first selected train and does nothing when none is selected.
      if (orderList.SelectedItems.Count > 0)
      {
        Consist consist = (Consist)orderList.SelectedItems[0].Tag;
        parent.TimeTableViewer.ShowWithTrainID(consist.ID);
      }
    }

    private void showHideAdditionalInfo_Click(object sender, EventArgs e)
    {
      statusStrip.Visible = !statusStrip.Visible;
      if (statusStrip.Visible)
      {
        // Keeps the order list filling the panel, leaving room for the status strip only while it
        // is visible.
        orderList.Height = superSplitter1.Panel1.Height - statusStrip.Height;
      }
      else
      {
        orderList.Height = superSplitter1.Panel1.Height;
      }
    }

    private void changePassengersToolStripMenuItem_Click(object sender, EventArgs e)
    {
      EditOrderType = EditType.ChangePassengers;
      changePassengersAdded = new ChangePassengers(int.MinValue, null, int.MinValue, -1, "", "", ChangePassengers.PassengerAction.Board);
      changePassengersAdded.UserCreated = true;
      ShowChangePassengers(changePassengersAdded, simulation.GetMOTemplate(CurrentConsist, changePassengersAdded));
      
      SetListButtonsMode(EditMode.Adding);
    }

    private void moveToToolStripMenuItem_Click(object sender, EventArgs e)
    {
      EditOrderType = EditType.Target;
      targetAdded = new TargetOrder(int.MinValue, "", -1, "", "", 0);
      targetAdded.UserCreated = true;
      ShowTargetOrder(targetAdded, simulation.GetMOTemplate(CurrentConsist, targetAdded));
      SetListButtonsMode(EditMode.Adding);
    }

    public bool ShowTrainsInOutsideAreas
    {
      get;
      set;
    }

    private void showTrainsInOutsideAreasToolStripMenuItem_Click(object sender, EventArgs e)
    {
      ShowTrainsInOutsideAreas = !ShowTrainsInOutsideAreas;
      GetCurrentTrains();
    }

    private void orderList_ColumnClick(object sender, ColumnClickEventArgs e)
    {
      // Clicking the sorted column flips its direction; another column starts ascending. Example:
      // sorted ascending on column 2, a click on 2 gives descending, a click on 0 gives ascending
      // on 0.
      if (e.Column == columnSorter.SortColumn)
      {
        if (columnSorter.Order == SortOrder.Ascending)
        {
          columnSorter.Order = SortOrder.Descending;
        }
        else
        {
          columnSorter.Order = SortOrder.Ascending;
        }
      }
      else
      {
        columnSorter.SortColumn = e.Column;
        columnSorter.Order = SortOrder.Ascending;
      }

      this.orderList.Sort();
    }

    // any "user control", such as opening or closing the RCForm, is blocked when this is false
    internal bool CanEditExternalTrain
    {
      get
      {
        bool can = true;
        if (!this.orderList.Enabled)
        {
          can = false;
        }

        return can;
      }
    }

    internal void EditTrain(Consist consist)
    {
      // The window is shown or raised even when editing is blocked below.
      if (!this.Visible)
      {
        Show();
      }
      else
      {
        this.BringToFront();
      }

      if (!CanEditExternalTrain)
      {
        return;
      }

      bool went_ok = false;

      this.orderList.Focus();
      // Rows for other trains are deselected first, so only the requested train stays selected.
      foreach (ListViewItem item in this.orderList.Items)
      {
        if ((item.Tag as Consist) != consist)
        {
          item.Selected = false;
        }
      }

      foreach (ListViewItem item in this.orderList.Items)
      {
        Consist item_consist = (Consist)item.Tag;
        if (item_consist == consist)
        {
          went_ok = true;
          item.Selected = true;
        }
      }

      // The details and tab change only when the train was found in the list.
      if (went_ok)
      {
        FillDetails();
        editOrderTabs.SelectedTab = CurrentTab;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

  }
}
