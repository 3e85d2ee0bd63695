/*
 * Shows a window listing the pending route actions of the simulation's neighbouring AI
 * dispatchers. The user switches between neighbours with generated buttons and acts on a selected
 * row through a context menu: set or revoke a route, hold or hold back a train, or drop the
 * action. The list is rebuilt by FillData whenever the viewed neighbour changes, a menu command
 * modifies an action, or the viewed dispatcher raises onDispatchUpdate. Rows are owner-drawn so
 * that their colour reflects each action's progress. Connect runs in the constructor and
 * Disconnect must be called to detach the handlers and release the fonts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RenviRen;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;
using RenviRen.Simulation;
using RenviRen.UI.Buttons;

using Common.Helpers;
using Common.Widgets;

namespace Signals_Basic.Forms
{
    public partial class NeighbourDispatcherForm : Form
    {
        #region inner classes

        /// <summary>
        /// Carries one route choice for the "Set Route..." submenu. It holds the route's start
        /// signal, last track and end button, plus the action that the route click handler updates.
        /// </summary>
        private class SignalTrackPair
        {
            public Signal Signal { get; private set; }
            public Track Track { get; private set; }
            public EndButton EndButton { get; private set; }
            public AI_RouteAction Action { get; private set; }

            /// <summary>
            /// Each property is set only here; the private setters keep a pair unchanged once it
            /// has been built.
            /// </summary>
            public SignalTrackPair(Signal signal, Track track, EndButton eb, AI_RouteAction action)
            {
                Signal = signal;
                Track = track;
                EndButton = eb;
                Action = action;
            }
            /// <summary>
            /// Drives the duplicate check in AddRouteMenuItem, where List.Contains uses this
            /// override.
            /// </summary>
            public override bool Equals(object obj)
            {
                bool result = false;
                SignalTrackPair other = obj as SignalTrackPair;

                if (other != null)
                {
                    // Action is left out of the comparison: every pair built in one
                    // AddRouteMenuItem call shares the same action, so only the route end decides
                    // whether two entries are the same.
                    if (Signal == other.Signal && Track == other.Track && EndButton == other.EndButton)
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        #endregion

        #region fields

        /// <summary>
        /// Source of the route list, the neighbours, localised texts and the clock; Disconnect sets
        /// it to null.
        /// </summary>
        Sim simulation;
        /// <summary>
        /// Backing field for CurrentlyViewedNeighbour; set it through the property so the buttons
        /// and list stay in sync.
        /// </summary>
        AIDispatcher currentlyViewedNeighbour;
        /// <summary>
        /// Built from the form font in the constructor and disposed in Disconnect; the selector
        /// buttons share these instances.
        /// </summary>
        readonly Font ButtonNormalFont,
                      ButtonSelectedFont;

        /// <summary>
        /// Assigned as the list's ListViewItemSorter; dispatcherList_ColumnClick changes its column
        /// and order.
        /// </summary>
        SmartListViewSorter columnSorter;

        #endregion
        
        #region event handlers

        /// <summary>
        /// The menu is rebuilt on every opening, so its items always match the action's current
        /// state.
        /// </summary>
        private void menu_Opening(object sender, CancelEventArgs e)
        {
            // MultiSelect is off, so this means exactly one row; with no selection the menu is
            // suppressed.
            if (dispatcherList.SelectedItems.Count == 1)
            {
                // Clears the items and click handlers from the previous opening before new ones
                // are added.
                menu.Items.Clear();

                ListViewItem item = dispatcherList.SelectedItems[0];
                AI_RouteAction action = item.Tag as AI_RouteAction;

                // Each row's Tag is the AI_RouteAction that FillData stored there.
                bool contextItemsAdded = AddContextItems(menu, action);

                if (!contextItemsAdded)
                {
                    e.Cancel = true;
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns true if at least one route or train item was added. The Cancel item is always
        /// appended, but it does not set the result, so an action with neither route nor train
        /// items returns false and menu_Opening cancels the menu.
        /// </summary>
        bool AddContextItems(ContextMenuStrip menu,AI_RouteAction action)
        {
            bool result = false;

            // Route items need a start signal; without one only the train items and Cancel can
            // appear.
            if (action.StartSignal != null)
            {
                // No route is attached. A route is offered unless the status is
                // ROUTE_SET_TO_CHECK.
                if (action.StartSignal.AttachedRoute == null)
                {
                    // route is not set       
                    if (action.Status != AI_RouteAction.ActionStatus.ROUTE_SET_TO_CHECK)
                    {
                        AddRouteMenuItem(menu, action, ref result);
                        result = true;
                    }
                }
                else if (action.StartSignal.IsProceed) 
                {
                    // Once the signal shows proceed, only revoking the attached route is offered.
                    AddRevokeMenuItem(menu,action);
                    result = true;
                }
                else if (action.StartSignal.IsActivated)  
                {
                    // Attached route but not yet proceed: the signal is activated, so a new route
                    // may be chosen, and routeItemClick revokes the old one first.
                    AddRouteMenuItem(menu, action, ref result);
                    result = true;
                }
            }

            // Both the "Hold" and the "Hold Back" pair always produce exactly one item, chosen by
            // whether the train's ID is already in the dispatcher's matching set.
            if (action.Train != null)
            {
            // train has not to be stopped
            if (!action.Dispatcher.TrainsToBeStopped.Contains(action.Train.ID))
            {
                AddHoldTrainMenuItem(action);
                result = true;
            }
            else
            {
                RemoveHoldTrainMenuItem(action);
                result = true;
            }

            if (!action.Dispatcher.TrainsToBeHeldBack.Contains(action.Train.ID))
            {
                AddHoldBackTrainMenuItem(action);
                result = true;
            }
            else
            {
                RemoveHeldBackTrainMenuItem(action);
                result = true;
            }
            }
            AddCancelMenuItem(action);
            return result;
        }

        private void RemoveHoldTrainMenuItem(AI_RouteAction action)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = simulation.Loc.Get(21018, "Remove Hold");
            // The action travels in the item's Tag, so each shared click handler can find its
            // target.
            item.Tag = action;
            item.Click += new EventHandler(removeHoldClick);

            menu.Items.Add(item);

        }
        private void removeHoldClick(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

            AI_RouteAction action = menuItem.Tag as AI_RouteAction;
            // Takes the train ID out of the dispatcher's TrainsToBeStopped, which AddContextItems
            // checks on the next opening.
            action.Dispatcher.RemoveStoppedTrain(action.Train.ID);
        }
        private void RemoveHeldBackTrainMenuItem(AI_RouteAction action)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = simulation.Loc.Get(21019, "Continue");
            item.Tag = action;
            item.Click += new EventHandler(removeHeldBackClick);

            menu.Items.Add(item);

        }
        private void removeHeldBackClick(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

            AI_RouteAction action = menuItem.Tag as AI_RouteAction;
            action.Dispatcher.RemoveHeldBackTrain(action.Train.ID);
        }


        private void AddHoldBackTrainMenuItem(AI_RouteAction action)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = simulation.Loc.Get(21020, "Hold Back");
            item.Tag = action;
            item.Click += new EventHandler(holdBackTrainClick);

            menu.Items.Add(item);
        }

        private void holdBackTrainClick(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

            AI_RouteAction action = menuItem.Tag as AI_RouteAction;
            action.Dispatcher.AddHeldBackTrain(action.Train.ID);
        }

        private void AddHoldTrainMenuItem(AI_RouteAction action)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = simulation.Loc.Get(21021, "Hold");
            item.Tag = action;
            item.Click += new EventHandler(holdTrainClick);

            menu.Items.Add(item);
        }

        private void holdTrainClick(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

            AI_RouteAction action = menuItem.Tag as AI_RouteAction;
            action.Dispatcher.AddStoppedTrain(action.Train.ID);
        }

        private void AddCancelMenuItem(AI_RouteAction action)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = simulation.Loc.Get(21022, "Cancel");
            item.Tag = action;
            item.Click += new EventHandler(cancelItemClick);

            menu.Items.Add(item);
        }
        private void cancelItemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

            AI_RouteAction action = menuItem.Tag as AI_RouteAction;
            action.Dispatcher.ToDoList.Remove(action);

            FillData();
        }



        private void AddRevokeMenuItem(ContextMenuStrip menu, AI_RouteAction action)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = simulation.Loc.Get(21023, "Revoke Route");
            // Unlike the other items, this Tag holds the Route itself, taken when the menu opened.
            item.Tag = action.StartSignal.AttachedRoute;
            item.Click += new EventHandler(RevokeRouteClick);

            menu.Items.Add(item);
        }


        private void AddRouteMenuItem(ContextMenuStrip menu, AI_RouteAction action, ref bool added)
        {
            // Copies the matching routes for the start signal into a new list so it can be sorted
            // here.
            List<Route> allRoutes = new List<Route>(simulation.routeList.FindMatchingRoutes(action.StartSignal));
            allRoutes.Sort(RouteList.SortRoute);

            // Several routes can end at the same signal, track and end button;
            // SignalTrackPair.Equals keeps one entry for each.
            List<SignalTrackPair> targetTracks = new List<SignalTrackPair>();
            allRoutes.ForEach(rt =>
                    {
                        SignalTrackPair stp = new SignalTrackPair(rt.StartSignal, rt.LastTrack, rt.EndButtonForRoute, action);
                        if (!targetTracks.Contains(stp))
                        {
                            targetTracks.Add(stp);
                        }
                    });

            // The submenu appears only when more than one route matches. With zero or one route no
            // item is added here, yet added is still set to true.
            if (allRoutes.Count > 1)
            {
                ToolStripMenuItem item = new ToolStripMenuItem();
                item.Text = simulation.Loc.Get(21024, "Set Route...");

                menu.Items.Add(item);

                foreach (SignalTrackPair stp in targetTracks)
                {
                    ToolStripMenuItem subItem = new ToolStripMenuItem();
                    subItem.Text = stp.Signal.Description + " -> " + stp.Track.FriendlyName;
                    subItem.Tag = stp;
                    subItem.Click += new EventHandler(routeItemClick);

                    item.DropDownItems.Add(subItem);
                }
            }

            // Reported back through ref so the caller can decide whether the menu opens.
            added = true;
        }

        void RevokeRouteClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            Route route = item.Tag as Route;

            // The route was stored when the menu opened. The attachment is checked again so that
            // nothing is revoked if the signal has since taken another route.
            if (route != null && route.StartSignal.AttachedRoute == route)
            {
                //revoke route
                Interlocking.RevokeRoute(simulation, route);

                // Detached after the interlocking revoke, so the signal is free for a new route.
                route.StartSignal.DetachRoute();
            }
        }


        void routeItemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            SignalTrackPair stp = item.Tag as SignalTrackPair;

            // Revoke existing route, if signal is activated
            if (stp.Signal.IsActivated)
            {
                // Only an attached route is revoked. The aspect is set to halt before the
                // interlocking call, and the signal is detached afterwards.
                if (stp.Signal.AttachedRoute != null)
                {
                    stp.Signal.SignalAspect  = RenviRen.Signal.VisualAspect.HaltAspect;
                    // The setting is true only during the interlocking call and is then set to
                    // false, whatever its value was before.
                    Signals_Basic.Properties.Settings.Default.AllowApproachingPassageDemand = true;
                    Interlocking.RevokeRoute(simulation, stp.Signal.AttachedRoute);
                    Signals_Basic.Properties.Settings.Default.AllowApproachingPassageDemand = false;
                    stp.Signal.DetachRoute();
                }
            }

            // Determine route and set it

            Interlocking.RouteCheck check;
            // Looks the route up from the pair's signal and end button; check receives the
            // interlocking result.
            Route route = simulation.routeList.FindRouteInactiveSignal(stp.Signal, stp.EndButton, out check);

            // An active route, or none, is left alone. The action still gets a new NextActionTime
            // and the list is refreshed.
            if (route != null && !route.Active)
            {
                route.Active = true;
                route.StartSignal.SignalAspect = RenviRen.Signal.VisualAspect.DriveAspect;

                Signals_Basic.Properties.Settings.Default.AllowApproachingPassageDemand = true;
                Interlocking.SetRoute(simulation, route);
                Signals_Basic.Properties.Settings.Default.AllowApproachingPassageDemand = false;

                // Marks the action as handled. NoFurtherActionNeeded makes
                // dispatcherList_DrawSubItem paint the row green.
                stp.Action.EndSignal = route.EndButtonForRoute;
                stp.Action.Status = AI_RouteAction.ActionStatus.ZS1_PASSAGE_REQUEST;
                stp.Action.NoFurtherActionNeeded = true;
            }

            // Runs whether or not a route was set, so the action is due again at the current
            // simulation time.
            stp.Action.NextActionTime = simulation.timer.Now;
            FillData();
        }

        #endregion


        /// <summary>
        /// Changing the value restyles the buttons and rebuilds the list. Assigning the value
        /// already shown does nothing.
        /// </summary>
        AIDispatcher CurrentlyViewedNeighbour
        {
            get
            {
                return currentlyViewedNeighbour;
            }
            set 
            {
                if (currentlyViewedNeighbour != value)
                {
                    currentlyViewedNeighbour = value;
                    SetButtons();
                    FillData();
                }
            }
        }

        /// <summary>
        /// Highlights the button whose Tag is the viewed dispatcher with a bold font and the
        /// selected colour; every other button is reset.
        /// </summary>
        void SetButtons()
        {
            foreach (Control ctl in buttonsPanel.Controls)
            {
                Button button = ctl as Button;
                AIDispatcher tag = button.Tag as AIDispatcher;

                // When CurrentlyViewedNeighbour is null, every button falls to the normal style.
                if (tag != null && CurrentlyViewedNeighbour == tag)
                {
                    button.Font = ButtonSelectedFont;
                    button.BackColor = Main.SELECTEDBUTTONCOLOR;
                }
                else
                {
                    button.Font = ButtonNormalFont;
                    button.BackColor = Main.UNSELECTEDBUTTONCOLOR;
                }
            }
        }

        public NeighbourDispatcherForm(Sim simulation)
        {
            InitializeComponent();

            this.simulation = simulation;
            
            // The fonts derive from Font, which InitializeComponent has already set, and must
            // exist before CreateButtons and the first SetButtons.
            ButtonNormalFont = new Font(Font,FontStyle.Regular);
            ButtonSelectedFont = new Font(Font, FontStyle.Bold);

            // Restores the saved position and size only when they are valid; the FormClosing
            // handler stores them.
            if (Signals_Basic.Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Signals_Basic.Properties.Settings.Default.NeighbourDispatchersLocation))
                {
                    Location = Signals_Basic.Properties.Settings.Default.NeighbourDispatchersLocation;

                }
                if (Is.Valid(Signals_Basic.Properties.Settings.Default.NeighbourDispatcherSize))
                {
                    Size = Signals_Basic.Properties.Settings.Default.NeighbourDispatcherSize;
                }
            }

            // The sorter is attached before any data is loaded, so the list uses it from the first
            // fill.
            columnSorter = new SmartListViewSorter();
            dispatcherList.ListViewItemSorter = columnSorter;

            // Handlers and buttons exist before the first neighbour is selected, because that
            // assignment runs SetButtons and FillData.
            Connect();
            CreateButtons();

            // Without neighbours nothing is selected, and the list stays empty.
            if (simulation.Neighbours.Count > 0)
            {
                CurrentlyViewedNeighbour = simulation.Neighbours[0];
            }
        }

        private void CreateButtons()
        {
            foreach (AIDispatcher neighbour in simulation.Neighbours)
            {
                CreateButton(neighbour);
            }
        }

        private void CreateButton(AIDispatcher neighbour)
        {
            Button selector = new Button();

            selector.Name = neighbour.Name;
            selector.AutoSize = true;
            selector.Tag = neighbour;
            selector.UseVisualStyleBackColor = false;
            selector.FlatStyle = FlatStyle.Flat;
            // The colour is overwritten by SetButtons as soon as a neighbour is selected.
            selector.BackColor = Color.LightGray;

            selector.Text = neighbour.Name;
            selector.Click += new EventHandler(selector_Click);

            selector.Font = ButtonNormalFont;
            selector.ForeColor = SystemColors.ControlText;

            buttonsPanel.Controls.Add(selector);
        }

        void selector_Click(object sender, EventArgs e)
        {
            Button selector = sender as Button;
            // The Tag is the dispatcher set in CreateButton; selecting a button that is already
            // selected changes nothing, because of the setter's check.
            CurrentlyViewedNeighbour = selector.Tag as AIDispatcher;
        }

        #region Handle Events

        void neighbour_onDispatchUpdate(AIDispatcher sender)
        {
            // Updates from neighbours not on screen are ignored; their data is read when their
            // button is clicked.
            if(CurrentlyViewedNeighbour == sender)
            {
                FillData();
            }
        }

        #endregion

        #region Methods

        void FillData()
        {
            if (CurrentlyViewedNeighbour != null)
            {
                dispatcherList.BeginUpdate();

                AI_RouteAction currentSelected = null;

                if (dispatcherList.SelectedItems.Count > 0)
                {
                    ListViewItem lvi = dispatcherList.SelectedItems[0];
                    currentSelected = lvi.Tag as AI_RouteAction;
                }
                dispatcherList.Items.Clear();

                foreach (AI_RouteAction action in CurrentlyViewedNeighbour.ToDoList)
                {
                    ListViewItem item = new ListViewItem(action.StartSignal.Description);
                    if (action.Train != null)
                    {
                        item.SubItems.Add(action.Train.ID);
                    }
                    else
                    {
                        // Placeholder for actions without a train, so the Target and Status
                        // columns stay in their places.
                        item.SubItems.Add(" ---- ");
                    }

                    item.SubItems.Add(action.TargetTrack.FriendlyName);
                    item.SubItems.Add(ComputeActionStatus(action));

                    item.Tag = action;

                    if (action == currentSelected)
                        item.Selected = true;

                    dispatcherList.Items.Add(item);
                }

                // Pairs with BeginUpdate; both stay in the same branch so the calls always match.
                dispatcherList.EndUpdate();
            }
            else
            {
                // Happens when Disconnect sets the viewed neighbour to null.
                dispatcherList.Items.Clear();
            }
        }

        string ComputeActionStatus(AI_RouteAction action)
        {
            String result = " -- ";

            // The localised status comes from the viewed dispatcher, followed by a space and the
            // text from GetAdditionalDebugInfo.
            result = CurrentlyViewedNeighbour.LocalisedActionStatus(action.Status) + " " + GetAdditionalDebugInfo(action);
                        
            return result;
        }

        string GetAdditionalDebugInfo(AI_RouteAction action)
        {
            // Returns an empty string, so the status column shows the localised status and a
            // trailing space.
            string info = string.Empty;

            return info;
        }


        void Connect()
        {
            foreach (AIDispatcher neighbour in this.simulation.Neighbours)
            {
                // One handler serves all neighbours; neighbour_onDispatchUpdate filters on the
                // sender.
                neighbour.onDispatchUpdate += new OnNeighbourDispatchUpdate(neighbour_onDispatchUpdate);
            }
        }

        internal void Disconnect()
        {
            foreach (AIDispatcher neighbour in this.simulation.Neighbours)
            {
                // A new delegate for the same instance and method compares equal, so this removes
                // the handler added in Connect.
                neighbour.onDispatchUpdate -= new OnNeighbourDispatchUpdate(neighbour_onDispatchUpdate);
            }
            // The fonts are disposed before the viewed neighbour is cleared, and that step then
            // runs SetButtons, which assigns ButtonNormalFont to every button.
            ButtonNormalFont.Dispose();
            ButtonSelectedFont.Dispose();

            // Going through the setter also clears the list, via FillData.
            CurrentlyViewedNeighbour = null;
            simulation = null;
        }

        #endregion

        private void NeighbourDispatcherForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close by the user only hides the form, so the instance and its handlers stay
            // alive, and no workspace values are saved on this path.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                return;
            }
            // Location and size are stored for other close reasons, such as an application
            // shutdown; the constructor reads them back.
            if (Signals_Basic.Properties.Settings.Default.RememberWorkspace)
            {
                Signals_Basic.Properties.Settings.Default.NeighbourDispatchersLocation = Location;
                Signals_Basic.Properties.Settings.Default.NeighbourDispatcherSize = Size;
            }
        }

        private void dispatcherList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            int itemIndex = e.ItemIndex;
            Color color = SystemColors.Window;

            // Alternating background: odd rows are light grey and even rows white. Row 3, for
            // example, is grey unless a status colour replaces it.
            if (itemIndex % 2 != 0)
            {
                color = Color.FromArgb(246, 246, 246);
            }
            else
            {
                color = Color.FromArgb(255, 255, 255);
            }

            AI_RouteAction action = e.Item.Tag as AI_RouteAction;

            // The status colour replaces the stripe in a fixed order: green when finished, red
            // above five attempts, yellow above two. With 4 attempts the row is yellow; with 6 it
            // is red, because that test comes first.
            if (action.NoFurtherActionNeeded)
            {
                color = Color.FromArgb(180, 253, 127);
            }
            else if (action.Attempts > 5)
            {
                color = Color.FromArgb(253, 157, 127);
            }
            else if (action.Attempts > 2)
            {
                color = Color.FromArgb(253, 237, 127);
            }

            // Selection darkens whatever colour was chosen, so a selected row still shows its
            // status.
            if (dispatcherList.SelectedItems.Contains(e.Item))
            {
                color = Compositing.Operations.Darken(color, 0.75);
            }

            // The brush is disposed at once, because this runs for every subitem on every repaint.
            using (SolidBrush b = new SolidBrush(color))
                e.Graphics.FillRectangle(b, e.Bounds);

            e.DrawText();
        }

        private void dispatcherList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            // Only rows are custom drawn; headers keep the system look.
            e.DrawDefault = true;
        }

        private void dispatcherList_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawText();
        }

        private void dispatcherList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // A click on the sorted column reverses its order. For example, column 2 clicked twice
            // gives ascending and then descending.
            if (e.Column == columnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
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
                // Set the column number that is to be sorted; default to ascending.
                columnSorter.SortColumn = e.Column;
                // A new sort column always starts ascending.
                columnSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            dispatcherList.Sort();
        } 

        void SetStatusBar(string text)
        {
            // Writes the StatusStrip's own Text; empty text clears it.
            statusBar.Text = text;
        }
        void ClearStatusBar()
        {
            statusBar.Text = "";
        }
    }
}
