/*
 * Shows, for each neighbouring AI dispatcher of the simulation, its queue of pending route actions
 * and lets the user steer them. The constructor builds one button per neighbour, subscribes to
 * each neighbour's onDispatchUpdate and selects the first; changing CurrentlyViewedNeighbour
 * restyles the buttons and rebuilds the list through FillData, which also runs when the viewed
 * neighbour raises an update. Each row carries its AI_RouteAction in Tag, and the context menu
 * reads it to offer route setting or revoking, hold and hold-back toggles, and cancel. Rows are
 * owner-drawn in colours that reflect the action's state, and Disconnect unsubscribes and releases
 * the fonts, since a user close only hides the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Common.Helpers;
using RenviRen;
using RenviRen.Interlocking;
using RenviRen.Infrastructure;
using RenviRen.UI.Buttons;
using RenviRen.Simulation;
using Signals_Basic.Properties;

using CoRe = Compositing.Operations;

namespace Signals_Basic.Forms {
    public partial class NeighbourDispatcherForm : Form {
        /// <summary>
        /// Supplies Neighbours, routeList and timer to the handlers below; Disconnect clears it, so
        /// it is only usable between construction and Disconnect.
        /// </summary>
        private Sim simulation;
        // signal box making the dispatching
        private AIDispatcher currentlyViewedNeighbour;

        /// <summary>
        /// Both fonts are derived from the form font in the constructor, shared by every neighbour
        /// button, and disposed in Disconnect.
        /// </summary>
        readonly Font ButtonNormalFont;
        readonly Font ButtonSelectedFont;

        /// <summary>
        /// Installed as the list's ListViewItemSorter; column clicks change its SortColumn and
        /// Order.
        /// </summary>
        private SmartListViewSorter columnSorter;

        #region dispose
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region menu
        /// <summary>
        /// The menu is rebuilt for the single selected row each time it opens; with no row or more
        /// than one selected, or when AddContextItems reports no route entry, opening is cancelled,
        /// so the hold and cancel entries only ever show alongside a route entry.
        /// </summary>
        private void menu_Opening(object sender, CancelEventArgs e) {
            if (dispatcherList.SelectedItems.Count == 1) {
                // Entries from the previous opening would otherwise accumulate.
                menu.Items.Clear();
                ListViewItem item = dispatcherList.SelectedItems[0];
                // FillData stores the action behind each row in its Tag.
                AI_RouteAction action = item.Tag as AI_RouteAction;
                bool additionalElements = AddContextItems(menu, action);
                if (!additionalElements) {
                    e.Cancel = true;
                }
            }
            else {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The route entry depends on the start signal: with no attached route a set-route entry is
        /// offered; with an attached route, a proceed signal gets a revoke entry and a merely
        /// activated one gets a set-route entry that replaces it; an attached route on a signal
        /// that is neither gives no route entry and a false result.
        /// </summary>
        private bool AddContextItems(ContextMenuStrip menu, AI_RouteAction action) {
            bool added = false;
            if (action.StartSignal != null) {
                if (action.StartSignal.AttachedRoute == null) {
                    AddRouteMenuItem(menu, action, ref added);
                }
                else {
                    if (action.StartSignal.IsProceed) {
                        AddRevokeMenuItem(menu, action);
                        added = true;
                    }
                    else if (action.StartSignal.IsActivated) {
                        AddRouteMenuItem(menu, action, ref added);
                    }
                }
            }

            // Rows without a train get no hold entries; otherwise each toggle is offered as add or
            // remove depending on whether the train ID is already in the dispatcher's collection.
            if (action.Train != null) {
            if (!action.Dispatcher.TrainsToBeStopped.Contains(action.Train.ID)) {
                AddHoldTrainMenuItem(action);
            }
            else {
                RemoveHoldTrainMenuItem(action);
            }

            if (!action.Dispatcher.TrainsToBeHeldBack.Contains(action.Train.ID)) {
                AddHoldBackTrainMenuItem(action);
            }
            else {
                RemoveHeldBackTrainMenuItem(action);
            }
            }
            // Cancel is offered for every action, with or without a train.
            AddCancelMenuItem(action);
            return added;
        }

        /// <summary>
        /// Like the other entry builders here, this adds to the form's menu field and puts the
        /// action in Tag for the click handler.
        /// </summary>
        private void RemoveHoldTrainMenuItem(AI_RouteAction action) {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = "Remove Hold";
            item.Tag = action;
            item.Click += removeHoldClick;
            menu.Items.Add(item);
        }

        /// <summary>
        /// Undoes AddStoppedTrain; unlike cancel and route clicks it does not call FillData itself.
        /// </summary>
        private void removeHoldClick(object sender, EventArgs e) {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            AI_RouteAction action = item.Tag as AI_RouteAction;

            action.Dispatcher.RemoveStoppedTrain(action.Train.ID);
        }

        /// <summary>
        /// The "Continue" entry clears a hold-back placed by holdBackTrainClick.
        /// </summary>
        private void RemoveHeldBackTrainMenuItem(AI_RouteAction action) {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = "Continue";
            item.Tag = action;
            item.Click += removeHeldBackClick;
            menu.Items.Add(item);
        }

        private void removeHeldBackClick(object sender, EventArgs e) {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            AI_RouteAction action = item.Tag as AI_RouteAction;

            action.Dispatcher.RemoveHeldBackTrain(action.Train.ID);
        }

        /// <summary>
        /// Hold Back works on TrainsToBeHeldBack, separate from the TrainsToBeStopped set used by
        /// Hold.
        /// </summary>
        private void AddHoldBackTrainMenuItem(AI_RouteAction action) {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = "Hold Back";
            item.Tag = action;
            item.Click += holdBackTrainClick;
            menu.Items.Add(item);
        }

        private void holdBackTrainClick(object sender, EventArgs e) {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            AI_RouteAction action = item.Tag as AI_RouteAction;

            action.Dispatcher.AddHeldBackTrain(action.Train.ID);
        }

        private void AddHoldTrainMenuItem(AI_RouteAction action) {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = "Hold";
            item.Tag = action;
            item.Click += holdTrainClick;
            menu.Items.Add(item);
        }

        private void holdTrainClick(object sender, EventArgs e) {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            AI_RouteAction action = item.Tag as AI_RouteAction;

            action.Dispatcher.AddStoppedTrain(action.Train.ID);
        }

        private void AddCancelMenuItem(AI_RouteAction action) {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = "Cancel";
            item.Tag = action;
            item.Click += cancelItemClick;
            menu.Items.Add(item);
        }

        private void cancelItemClick(object sender, EventArgs e) {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            AI_RouteAction action = item.Tag as AI_RouteAction;
            action.Dispatcher.ToDoList.Remove(action);
            FillData();
        }

        /// <summary>
        /// Tag holds the route attached at menu-building time rather than the action, so
        /// RevokeRouteClick can check the signal still holds that same route.
        /// </summary>
        private void AddRevokeMenuItem(ContextMenuStrip menu, AI_RouteAction action) {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = "Revoke Route";
            item.Tag = action.StartSignal.AttachedRoute;
            item.Click += RevokeRouteClick;
            menu.Items.Add(item);
        }

        /// <summary>
        /// Routes starting at the signal are sorted and reduced to distinct signal, last track and
        /// end button triples, List.Contains using SignalTrackPair.Equals. The flag is set even
        /// when no entry is added.
        /// </summary>
        private void AddRouteMenuItem(ContextMenuStrip menu, AI_RouteAction action, ref bool added) {
            List<Route> matches = new List<Route>(simulation.routeList.FindMatchingRoutes(action.StartSignal));
            matches.Sort(RouteList.SortRoute);
            List<SignalTrackPair> targetTracks = new List<SignalTrackPair>();
            matches.ForEach(rt => {
                SignalTrackPair p = new SignalTrackPair(rt.StartSignal, rt.LastTrack, rt.EndButtonForRoute, action);
                if (!targetTracks.Contains(p)) {
                    targetTracks.Add(p);
                }
            });
            // The test counts routes, not distinct targets: two routes ending at the same track
            // and end button still give a "Set Route..." submenu with a single entry, while one
            // matching route gives no entry at all.
            if (matches.Count > 1) {
                ToolStripMenuItem item = new ToolStripMenuItem();
                item.Text = "Set Route...";
                menu.Items.Add(item);
                foreach (SignalTrackPair sg in targetTracks) {
                    ToolStripMenuItem item2 = new ToolStripMenuItem();
                    item2.Text = string.Format("{0} -> {1}", sg.Signal.Description, sg.Track.FriendlyName);
                    item2.Tag = sg;
                    item2.Click += routeItemClick;
                    item.DropDownItems.Add(item2);
                }
            }
            
            added = true;
        }

        /// <summary>
        /// If the signal has been given another route or none between opening the menu and
        /// clicking, the route comparison fails and nothing is revoked; otherwise the interlocking
        /// releases the route before the signal lets go of it.
        /// </summary>
        private void RevokeRouteClick(object sender, EventArgs e) {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            Route route = item.Tag as Route;
            if (route != null) {
                if (route.StartSignal.AttachedRoute == route) {
                    Interlocking.RevokeRoute(simulation, route);
                    route.StartSignal.DetachRoute();
                }
            }
        }

        private void routeItemClick(object sender, EventArgs e) {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            SignalTrackPair spair = item.Tag as SignalTrackPair;
            // If the signal already holds an activated route, it is put to Normal and that route is
            // revoked first, so the chosen route replaces it rather than sitting on top of it.
            if (spair.Signal.IsActivated && spair.Signal.AttachedRoute != null) {
                spair.Signal.SignalAspect = RenviRen.Signal.VisualAspect.Normal;
                Interlocking.RevokeRoute(simulation, spair.Signal.AttachedRoute);
                spair.Signal.DetachRoute();
            }

            Interlocking.RouteCheck check;

            // Looks up the route from the chosen signal to the chosen end button.
            Route route = simulation.routeList.FindRouteInactiveSignal(spair.Signal, spair.EndButton, out check);
            // Only a found, inactive route is set: it is marked active, its start signal shows
            // Activated, the interlocking sets it, and the action is recorded as Obstructed with
            // NoFurtherActionNeeded, which also turns its row green in DrawSubItem.
            if (route != null && !route.Active) {
                route.Active = true;
                route.StartSignal.SignalAspect = RenviRen.Signal.VisualAspect.Activated;
                Interlocking.SetRoute(simulation, route);
                spair.Action.EndSignal = route.EndButtonForRoute;
                spair.Action.Status = AI_RouteAction.ActionStatus.Obstructed;
                spair.Action.NoFurtherActionNeeded = true;
            }
            // The action is rescheduled to the current simulation time whether or not a route was
            // set.
            spair.Action.NextActionTime = simulation.timer.Now;
            FillData();
        }
        #endregion

        #region CurrentlyViewedNeighbour
        /// <summary>
        /// The setter acts only on change, so clicking the already selected button does nothing;
        /// setting null, as Disconnect does, restyles every button as unselected and empties the
        /// list through FillData's else branch.
        /// </summary>
        private AIDispatcher CurrentlyViewedNeighbour {
            get { return currentlyViewedNeighbour; }
            set {
                if (currentlyViewedNeighbour != value) {
                    currentlyViewedNeighbour = value;
                    SetButtons();
                    FillData();
                }
            }
        }

        /// <summary>
        /// Every control in buttonsPanel is treated as a Button, which holds because only
        /// CreateButton adds to it.
        /// </summary>
        private void SetButtons() {
            foreach (Control c in buttonsPanel.Controls) {
                Button b = c as Button;
                AIDispatcher neighbour = b.Tag as AIDispatcher;
                if ((neighbour != null) && CurrentlyViewedNeighbour == neighbour) {
                    b.Font = ButtonSelectedFont;
                    b.BackColor = Main.SELECTEDBUTTONCOLOR;
                }
                else {
                    b.Font = ButtonNormalFont;
                    b.BackColor = Main.UNSELECTEDBUTTONCOLOR;
                }
            }
        }
        #endregion

        /// <summary>
        /// InitializeComponent must run first because the button fonts derive from the font it
        /// sets; the buttons must exist before the first neighbour is selected so SetButtons can
        /// highlight it.
        /// </summary>
        public NeighbourDispatcherForm(Sim simulation) {
            InitializeComponent();
            this.simulation = simulation;
            ButtonNormalFont = new Font(this.Font, FontStyle.Regular);
            ButtonSelectedFont = new Font(this.Font, FontStyle.Bold);

            #region restore last instance's position and size
            // Location and size are applied only when valid; FormClosing stores them on a non-user
            // close.
            if (Settings.Default.RememberWorkspace) {
                if (Is.Valid(Settings.Default.NeighbourDispatchersLocation)) {
                    Location = Settings.Default.NeighbourDispatchersLocation;
                }
                if (Is.Valid(Settings.Default.NeighbourDispatcherSize)) {
                    Size = Settings.Default.NeighbourDispatcherSize;
                }
            }
            #endregion

            this.columnSorter = new SmartListViewSorter();
            this.dispatcherList.ListViewItemSorter = this.columnSorter;
            Connect();
            CreateButtons();
            if (simulation.Neighbours.Count > 0) {
                CurrentlyViewedNeighbour = simulation.Neighbours[0];
            }
        }

        #region neighbour station buttons
        private void CreateButtons() {
            foreach (AIDispatcher neighbour in simulation.Neighbours) {
                CreateButton(neighbour);
            }
        }

        /// <summary>
        /// Tag links the button to its dispatcher for selector_Click and SetButtons; the initial
        /// LightGray is replaced by SetButtons' colours on the first selection.
        /// </summary>
        private void CreateButton(AIDispatcher neighbour) {
            Button button = new Button();
            button.Name = neighbour.Name;
            button.AutoSize = true;
            button.Tag = neighbour;
            button.UseVisualStyleBackColor = false;
            button.FlatStyle = FlatStyle.Flat;            
            button.BackColor = Color.LightGray;
            button.Text = neighbour.Name;
            button.Click += new EventHandler(selector_Click);
            button.Font = ButtonNormalFont;
            button.ForeColor = SystemColors.ControlText;
            this.buttonsPanel.Controls.Add(button);
        }

        private void selector_Click(object sender, EventArgs e) {
            CurrentlyViewedNeighbour = (sender as Button).Tag as AIDispatcher;
        }
        #endregion

        private void neighbour_onDispatchUpdate(AIDispatcher sender) {
            if (CurrentlyViewedNeighbour == sender) {
                FillData();
            }
        }

        #region Filling the dispatcher data
        /// <summary>
        /// Clearing the items drops the selection, so the selected action is remembered by
        /// reference and the new row whose Tag is the same object is selected again. BeginUpdate
        /// and EndUpdate keep the rebuild from repainting per row.
        /// </summary>
        private void FillData() {
            if (CurrentlyViewedNeighbour != null) {
                this.dispatcherList.BeginUpdate();
                AI_RouteAction selectedAction = null;
                if (this.dispatcherList.SelectedItems.Count > 0) {
                    ListViewItem si = this.dispatcherList.SelectedItems[0];
                    selectedAction = si.Tag as AI_RouteAction;
                }
                this.dispatcherList.Items.Clear();
                foreach (AI_RouteAction action in CurrentlyViewedNeighbour.ToDoList) {
                    ListViewItem item = new ListViewItem(action.StartSignal.Description);
                    if (action.Train != null) {
                        item.SubItems.Add(action.Train.ID);
                    }
                    else {
                        // Placeholder keeps the column positions aligned for rows without a train.
                        item.SubItems.Add(" ---- ");
                    }
                    item.SubItems.Add(action.TargetTrack.FriendlyName);
                    item.SubItems.Add(ComputeActionStatus(action));
                    item.Tag = action;
                    if (action == selectedAction) {
                        item.Selected = true;
                    }
                    this.dispatcherList.Items.Add(item);
                }
                this.dispatcherList.EndUpdate();
            }
            else {
                this.dispatcherList.Items.Clear();
            }
        }

        /// <summary>
        /// The dispatcher supplies the display text for the status value; the initial " -- " is
        /// always overwritten.
        /// </summary>
        private String ComputeActionStatus(AI_RouteAction action) {
            String status = " -- ";

            status = CurrentlyViewedNeighbour.LocalisedActionStatus(action.Status);

            return status;
        }
        #endregion

        #region handling events
        /// <summary>
        /// Pairs with Disconnect over the same Neighbours list; removing a newly built delegate
        /// works because delegate equality compares target and method.
        /// </summary>
        private void Connect() {
            foreach (AIDispatcher neighbour in simulation.Neighbours) {
                neighbour.onDispatchUpdate += new OnNeighbourDispatchUpdate(neighbour_onDispatchUpdate);
            }
        }

        /// <summary>
        /// Unsubscribing comes first so no update can refresh the list; clearing the viewed
        /// neighbour then restyles buttons while the fonts are still alive, and only then are the
        /// fonts disposed and the simulation released.
        /// </summary>
        internal void Disconnect() {
            foreach (AIDispatcher neighbour in simulation.Neighbours) {
                neighbour.onDispatchUpdate -= new OnNeighbourDispatchUpdate(neighbour_onDispatchUpdate);
            }
            this.CurrentlyViewedNeighbour = null;
            this.ButtonNormalFont.Dispose();
            this.ButtonSelectedFont.Dispose();
            this.simulation = null;
        }
        #endregion

        #region save and restore window location and size
        /// <summary>
        /// A user close is cancelled and the form hidden, so it can be shown again with its
        /// subscriptions intact; other close reasons store the window position and size when
        /// RememberWorkspace is on.
        /// </summary>
        private void NeighbourDispatcherForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                this.Hide();
            }
            else {
                if (Settings.Default.RememberWorkspace) {
                    Settings.Default.NeighbourDispatchersLocation = this.Location;
                    Settings.Default.NeighbourDispatcherSize = this.Size;
                }
            }
        }
        #endregion

        /// <summary>
        /// Colour precedence: an alternating stripe by row index, replaced by green when
        /// NoFurtherActionNeeded, else red above 5 attempts or yellow above 2; e.g. 4 attempts
        /// gives yellow and 6 red. A selected row is then darkened with a factor of 0.75. Each
        /// sub-item paints its own bounds, so a row gets one colour across all columns.
        /// </summary>
        private void dispatcherList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
            int i = e.ItemIndex;
            Color backColor = SystemColors.Window;
            if (i % 2 != 0) {
                backColor = Color.FromArgb(246, 246, 246);
            }
            else {
                backColor = Color.FromArgb(255, 255, 255);
            }
            AI_RouteAction action = e.Item.Tag as AI_RouteAction;
            if (action.NoFurtherActionNeeded) {
                backColor = Color.FromArgb(180, 253, 127);
            }
            else {
                if (action.Attempts > 5) {
                    backColor = Color.FromArgb(253, 157, 127);
                }
                else {
                    if (action.Attempts > 2) {
                        backColor = Color.FromArgb(253, 237, 127);
                    }
                }
            }
            if (dispatcherList.SelectedItems.Contains(e.Item)) {
                backColor = CoRe.Darken(backColor, 0.75);
            }

            using (SolidBrush b = new SolidBrush(backColor)) {
                e.Graphics.FillRectangle(b, e.Bounds);
            }
            e.DrawText();
        }

        /// <summary>
        /// Only the cells are custom-drawn; headers use the default look.
        /// </summary>
        private void dispatcherList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
            e.DrawDefault = true;
        }

        private void dispatcherList_DrawItem(object sender, DrawListViewItemEventArgs e) {
            e.DrawText();
        }

        private void dispatcherList_ColumnClick(object sender, ColumnClickEventArgs e) {
            // Determine if clicked column is already the column that is 
            // being sorted.
            if (e.Column == this.columnSorter.SortColumn) {
                // Reverse the current sort direction for this column.
                if (this.columnSorter.Order == SortOrder.Ascending) {
                    this.columnSorter.Order = SortOrder.Descending;
                }
                else {
                    this.columnSorter.Order = SortOrder.Ascending;
                }
            }
            else {
                // Set the column number that is to be sorted; default to ascending.
                this.columnSorter.SortColumn = e.Column;
                this.columnSorter.Order = SortOrder.Ascending;
            }

            // Re-orders the current items with the updated sorter settings.
            this.dispatcherList.Sort();
        }

        private void SetStatusBar(String text) {
            statusBar.Text = text;
        }

        private void ClearStatusBar() {
            statusBar.Text = "";
        }

        /// <summary>
        /// Describes one route target for the set-route submenu, carrying the action so
        /// routeItemClick can update it.
        /// </summary>
        private class SignalTrackPair {
            public Signal Signal { get; private set; }
            public Track Track { get; private set; }
            public EndButton EndButton { get; private set; }
            public AI_RouteAction Action { get; private set; }

            public SignalTrackPair(Signal signal, Track track, EndButton eb, AI_RouteAction action) {
                this.Signal = signal;
                this.Track = track;
                this.EndButton = eb;
                this.Action = action;
            }

            /// <summary>
            /// Equality uses reference comparison of signal, track and end button only; the action
            /// is ignored, which is what lets AddRouteMenuItem drop duplicate targets.
            /// </summary>
            public override bool Equals(object obj) {
                Boolean equal = false;
                SignalTrackPair p = obj as SignalTrackPair;
                if ((p != null) && this.Signal == p.Signal && this.Track == p.Track && this.EndButton == p.EndButton) {
                    equal = true;
                }
                return equal;
            }
        }
    }
}
