/*
 * Shows a notebook tool window inside the main MDI window that collects timestamped notes from the
 * simulation's schedule and consist list, and from the user. Handlers hooked up in the constructor
 * format each message and pass it with a time to ReceiveAtStart, which inserts it into the current
 * list, sorts the list and resizes it. Typed notes go through Receive, which stamps them with the
 * simulation clock instead. Right-clicking a current note moves it to a history list that keeps at
 * most five entries. When the user closes the window it is only hidden, so notes survive until
 * Disconnect detaches it from the simulation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Signals_Basic
{
    /// <summary>
    /// Tool window holding two stacked owner-drawn lists of notes: current notes in the top panel
    /// and greyed history in the bottom panel, plus a text box and a button for typed notes.
    /// </summary>
    public class NoteForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Common.Widgets.SuperSplitter splitContainer;
        private Common.Widgets.SuperListView currentNotes;
        private ColumnHeader text;
        private Common.Widgets.SuperListView historyNotes;
        private ColumnHeader columnHeader1;
        private ScrollableControl scrollableControl1;
        private ScrollableControl scrollableControl2;
        private TextBox userNoteBox;
        private Button userCommit;
        /// <summary>
        /// Control that had focus when a mouse press began on the splitter; MouseUp gives focus
        /// back to it and then clears it.
        /// </summary>
        private Control focused;
        private RenviRen.Simulation.Sim simulation;
        /// <summary>
        /// Set by the first schedule or consist push that arrives after the briefing is shown, so
        /// the window is brought forward automatically only that once.
        /// </summary>
        private bool BringToFrontOnStart = false;
        private Main parent;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NoteForm));
            this.splitContainer = new Common.Widgets.SuperSplitter();
            this.scrollableControl1 = new System.Windows.Forms.ScrollableControl();
            this.currentNotes = new Common.Widgets.SuperListView();
            this.text = new System.Windows.Forms.ColumnHeader();
            this.scrollableControl2 = new System.Windows.Forms.ScrollableControl();
            this.historyNotes = new Common.Widgets.SuperListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.userNoteBox = new System.Windows.Forms.TextBox();
            this.userCommit = new System.Windows.Forms.Button();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.scrollableControl1.SuspendLayout();
            this.scrollableControl2.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.splitContainer, "splitContainer");
            this.splitContainer.ControlBorders = Common.Widgets.SuperSplitter.Borders.None;
            this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Panel1.Controls.Add(this.scrollableControl1);
            this.splitContainer.Panel2.Controls.Add(this.scrollableControl2);
            this.splitContainer.Resize += new System.EventHandler(this.splitContainer1_Resize);
            this.splitContainer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.splitContainer_MouseDown);
            this.splitContainer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.splitContainer_MouseUp);
            resources.ApplyResources(this.scrollableControl1, "scrollableControl1");
            this.scrollableControl1.BackColor = System.Drawing.Color.White;
            this.scrollableControl1.Controls.Add(this.currentNotes);
            this.scrollableControl1.Name = "scrollableControl1";
            this.currentNotes.BackColor = System.Drawing.Color.White;
            this.currentNotes.BorderStyle = BorderStyle.None;
            this.currentNotes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]{
                    this.text
                });
            resources.ApplyResources(this.currentNotes, "currentNotes");
            this.currentNotes.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.currentNotes.HideSelection = false;
            this.currentNotes.MultiSelect = false;
            this.currentNotes.Name = "currentNotes";
            this.currentNotes.OwnerDraw = true;
            this.currentNotes.Scrollable = false;
            this.currentNotes.UseCompatibleStateImageBehavior = false;
            this.currentNotes.View = System.Windows.Forms.View.Details;
            this.currentNotes.MouseClick += new System.Windows.Forms.MouseEventHandler(this.currentNotes_MouseClick);
            this.currentNotes.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.currentNotes_DrawSubItem);
            resources.ApplyResources(this.scrollableControl2, "scrollableControl2");
            this.scrollableControl2.BackColor = System.Drawing.Color.White;
            this.scrollableControl2.Controls.Add(this.historyNotes);
            this.scrollableControl2.Name = "scrollableControl2";
            this.historyNotes.BackColor = System.Drawing.Color.White;
            this.historyNotes.BorderStyle = BorderStyle.None;
            this.historyNotes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]{
                    this.columnHeader1
                });
            resources.ApplyResources(this.historyNotes, "historyNotes");
            this.historyNotes.ForeColor = System.Drawing.Color.DarkGray;
            this.historyNotes.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.historyNotes.HideSelection = false;
            this.historyNotes.MultiSelect = false;
            this.historyNotes.Name = "historyNotes";
            this.historyNotes.OwnerDraw = true;
            this.historyNotes.Scrollable = false;
            this.historyNotes.UseCompatibleStateImageBehavior = false;
            this.historyNotes.View = System.Windows.Forms.View.Details;
            this.historyNotes.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.historyNotes_DrawSubItem);
            resources.ApplyResources(this.userNoteBox, "userNoteBox");
            this.userNoteBox.BackColor = System.Drawing.Color.White;
            this.userNoteBox.ForeColor = System.Drawing.Color.Black;
            this.userNoteBox.Name = "userNoteBox";
            this.userNoteBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.userNoteBox_KeyDown);
            this.userNoteBox.Leave += new System.EventHandler(this.userNoteBox_Leave);
            this.userNoteBox.Enter += new System.EventHandler(this.userNoteBox_Enter);
            resources.ApplyResources(this.userCommit, "userCommit");
            this.userCommit.Image = Signals_Basic.Properties.Resources.pencil;
            this.userCommit.Name = "userCommit";
            this.userCommit.UseVisualStyleBackColor = true;
            this.userCommit.Click += new System.EventHandler(this.button1_Click);
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.userCommit);
            this.Controls.Add(this.userNoteBox);
            this.Controls.Add(this.splitContainer);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NoteForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Load += new System.EventHandler(this.NoteForm_Load);
            this.Shown += new System.EventHandler(this.NoteForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NoteForm_FormClosing);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.scrollableControl1.ResumeLayout(false);
            this.scrollableControl2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Row heights in pixels for the history and current lists. They stay at 30 until the
        /// DrawSubItem handlers record the real drawn height, and ComputeHeight uses them to size
        /// each list.
        /// </summary>
        private int rowHeightBottom = 30;
        private int rowHeightTop = 30;

        /// <summary>
        /// Construct a new Notes Window, with which time-table writers can take notes of things
        /// that happen while the simulation is running. These notes are all timed, and are appendable
        /// to the schedule file.
        /// <para>The simulation reference is used for the following actions</para>
        /// <list type="bullet">
        /// <item>Get the simulated Time of day for timestamping notes as they're received</item>
        /// <item>Hook a notes receiver to the time table</item>
        /// <item>Enable keyboard shortcut responses while the user is editing notes</item>
        /// </list>
        /// </summary>
        /// <param name="simulation">Simulation to use for timestamping, etc</param>
        /// <param name="parent">Main window, the only valid Mdi parent for this window</param>
        public NoteForm(RenviRen.Simulation.Sim simulation, Main parent)
        {
            // Controls must exist before the saved splitter distance and the column widths below
            // are applied.
            InitializeComponent();
            // These three subscriptions must match the ones Disconnect removes, or the simulation
            // keeps calling into this form.
            simulation.schedule.PushToNoteForm += new RenviRen.TimeTable.OnPushToNoteForm(schedule_PushToNoteForm);
            simulation.consistList.onPushToNoteForm += new RenviRen.Vehicles.OnPushToNoteForm(consistList_onPushToNoteForm);
            simulation.schedule.PushToNoteFormPrespawned += new RenviRen.TimeTable.OnPushToNoteFormPrespawned(schedule_PushToNoteFormPrespawned);
            this.parent = parent;
            this.MdiParent = parent;
            this.simulation = simulation;

            // Each saved value is applied only if Common.Helpers.Is.Valid accepts it; otherwise
            // the designer defaults stay.
            if (Signals_Basic.Properties.Settings.Default.RememberWorkspace)
            {
                if (Common.Helpers.Is.Valid(Signals_Basic.Properties.Settings.Default.NotebookLocation))
                    this.Location = Signals_Basic.Properties.Settings.Default.NotebookLocation;
                if (Common.Helpers.Is.Valid(Signals_Basic.Properties.Settings.Default.NotebookSize))
                    this.Size = Signals_Basic.Properties.Settings.Default.NotebookSize;
                if (Common.Helpers.Is.Valid(Signals_Basic.Properties.Settings.Default.NotebookSplitter))
                    this.splitContainer.SplitterDistance = Signals_Basic.Properties.Settings.Default.NotebookSplitter;
            }

            // Columns span the splitter width minus 2, so with headers hidden each note fills a
            // whole row; the Resize handler keeps this in step.
            this.currentNotes.Columns[0].Width = this.splitContainer.Width - 2;
            this.historyNotes.Columns[0].Width = this.splitContainer.Width - 2;
            this.currentNotes.ListViewItemSorter = new ListViewColumnSorter();
        }

        /// <summary>
        /// Detaches the form from the simulation and nulls the reference, which the text box focus
        /// handlers test before touching shortcuts.
        /// </summary>
        public void Disconnect()
        {
            simulation.schedule.PushToNoteForm -= new RenviRen.TimeTable.OnPushToNoteForm(schedule_PushToNoteForm);
            simulation.consistList.onPushToNoteForm -= new RenviRen.Vehicles.OnPushToNoteForm(consistList_onPushToNoteForm);
            simulation.schedule.PushToNoteFormPrespawned -= new RenviRen.TimeTable.OnPushToNoteFormPrespawned(schedule_PushToNoteFormPrespawned);
            simulation = null;
        }

        private void schedule_PushToNoteFormPrespawned(string text)
        {
            this.ReceiveAtStart(text, simulation.timer.Now);
        }

        private void consistList_onPushToNoteForm(RenviRen.Infrastructure.Track track, List<RenviRen.Vehicles.ConsistList.StabledInfo> infoList)
        {
            // Builds one line per track, for example track P1 with train 1A23 at 40: "P1:     1A23
            // 40m     ", with a further ID and distance group for each extra stabled train.
            StringBuilder builder = new StringBuilder();
            builder.Append(track.FriendlyName);
            builder.Append(":     ");
            foreach (RenviRen.Vehicles.ConsistList.StabledInfo info in infoList)
            {
                builder.Append(info.trainID);
                builder.Append("   ");
                builder.Append(info.distance + "m");
                builder.Append("     ");
            }

            this.ReceiveAtStart(builder.ToString(), simulation.timer.Now);

            // This is a bit odd, but it's the only possible(?) time to instigate this action.
            if (!this.BringToFrontOnStart && parent.BriefingShown)
            {
                // Only the first push after the briefing is shown reaches here, because the flag
                // is never reset in this class.
                this.BringToFrontOnStart = true;
                this.Show();
                this.BringToFront();
            }
        }

        private void schedule_PushToNoteForm(RenviRen.TimeTable.TimeTableItem item, RenviRen.TimeTable.TimeTableItem followingOnitem)
        {
            // Example: type 2, ID A10, electric with front pantograph only, not FAC, 3.7 minutes
            // late gives "2 A10 E + 3", then the follow-on train is appended if one is given.
            string note = item.Train_Type + " " + item.Train_ID + " ";
            string traction;
            // The direction defaults to Left and becomes Right only when the entry track spawns
            // rightward, so the vehicle list is built facing the way the train enters.
            RenviRen.Vehicles.Direction direction = RenviRen.Vehicles.Direction.Left;
            RenviRen.Infrastructure.Track entryTrack = simulation.TrackByDescription(item.EntryPoint);
            if (entryTrack.SpawnDirection == RenviRen.Direction.Right)
                direction = RenviRen.Vehicles.Direction.Right;

            RenviRen.Vehicles.RollingStockList vehicles = simulation.schedule.GetVehicles(item, direction);
            // Electric trains are "E" when only the front pantograph is present and "ET"
            // otherwise; every non-electric train is "D".
            if (vehicles.IsElectricTrain)
            {
                if (vehicles.HasFrontPantographOnly)
                    traction = "E";
                else
                    traction = "ET";
            }
            else
            {
                traction = "D";
            }
            note += traction;
            if (item.FAC)
                note += " FAC";
            note += " + ";
            // Truncation drops the fraction toward zero, so 3.7 becomes 3 and -0.5 becomes 0.
            note += (int)Math.Truncate(item.MinutesDelayed);
            if ((object)followingOnitem != null)
                note += " " + simulation.Loc.Get(0x48, " after") + " " + followingOnitem.Train_Type + " " + followingOnitem.Train_ID;

            // Stamped with the train's expected time rather than the current clock, so the sort
            // places it by schedule.
            this.ReceiveAtStart(note, item.ExpectedTime);
            if (!this.BringToFrontOnStart && parent.BriefingShown)
            {
                BringToFrontOnStart = true;
                this.Show();
                this.BringToFront();
            }
        }

        /// <summary>
        /// NoteForm failed to show/instantiate in the correct order. These two functions are for the spawn list notes to insert in the correct title order.
        /// </summary>
        public void ReceiveAtStart(string text, DateTime time)
        {
            // The prefix uses 24-hour time, for example "[14:05] ". The Tag keeps the full
            // DateTime alongside the text.
            ListViewItem item = new ListViewItem(time.ToString("[HH:mm] ") + text);
            item.Tag = time;
            // Inserting at the top and then sorting leaves the final order to the
            // ListViewColumnSorter set in the constructor.
            this.currentNotes.Items.Insert(0, item);
            this.currentNotes.Sort();
            // The list has scrolling off, so it must be resized after each insert for the new row
            // to show.
            Common.Widgets.SuperListView.ComputeHeight(currentNotes, rowHeightTop, 0);
        }

        public void Receive(string text)
        {
            // Same as ReceiveAtStart but timed by the simulation clock; it needs a connected
            // simulation.
            ListViewItem item = new ListViewItem(simulation.timer.Now.ToString("[HH:mm] ") + text);
            item.Tag = simulation.timer.Now;
            this.currentNotes.Items.Insert(0, item);
            this.currentNotes.Sort();
            Common.Widgets.SuperListView.ComputeHeight(currentNotes, rowHeightTop, 0);
        }

        private void MoveToHistory(int index)
        {
            // Moves the same ListViewItem object, so its text and Tag carry over unchanged into
            // history.
            ListViewItem item = this.currentNotes.Items[index];
            this.currentNotes.Items.Remove(item);
            this.historyNotes.Items.Insert(0, item);
            // Newest history sits at the top; adding a sixth entry removes the oldest one at the
            // bottom.
            if (this.historyNotes.Items.Count > 5)
                this.historyNotes.Items.RemoveAt(this.historyNotes.Items.Count - 1);

            // The current list is resized by a different helper depending on whether more than one
            // note remains after the move.
            if (this.currentNotes.Items.Count > 1)
                Common.Widgets.SuperListView.ComputeHeightSmaller(currentNotes, rowHeightTop, 0);
            else
                Common.Widgets.SuperListView.ComputeHeight(currentNotes, rowHeightTop, 0);

            Common.Widgets.SuperListView.ComputeHeight(historyNotes, rowHeightBottom, 0);
        }

        /// <summary>
        /// The visible width of the list-view is always 0 left over; the vertical scroll
        /// is an overlay.
        /// </summary>
        private void splitContainer1_Resize(object sender, EventArgs e)
        {
            // Rewidens both single columns whenever the splitter resizes, matching the
            // constructor.
            this.currentNotes.Columns[0].Width = this.splitContainer.Width - 2;
            this.historyNotes.Columns[0].Width = this.splitContainer.Width - 2;
        }

        private void currentNotes_MouseClick(object sender, MouseEventArgs e)
        {
            // Acts only on a right-click with exactly one selected note; MultiSelect is off, so
            // there is at most one.
            if (e.Button == MouseButtons.Right)
                if (this.currentNotes.SelectedIndices.Count == 1)
                    this.MoveToHistory(this.currentNotes.SelectedIndices[0]);
        }

        private void NoteForm_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// When closing, we want to Hide the form, rather than close it. This way it retains its contents. When
        /// a time-table is (re)loaded, the content will need to be cleared.
        /// </summary>
        private void NoteForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Position, size and splitter distance are stored on every close attempt, including
            // ones that only hide the window.
            if (Signals_Basic.Properties.Settings.Default.RememberWorkspace)
            {
                Signals_Basic.Properties.Settings.Default.NotebookLocation = this.Location;
                Signals_Basic.Properties.Settings.Default.NotebookSize = this.Size;
                Signals_Basic.Properties.Settings.Default.NotebookSplitter = this.splitContainer.SplitterDistance;
            }
            // Only a user close is cancelled and turned into a hide; other close reasons let the
            // form close for real.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void splitContainer_MouseDown(object sender, MouseEventArgs e)
        {
            // We need to detect which control consumed the mouse down event, that was inside my tool window

            this.focused = getFocused(this.Controls);
        }

        /// <summary>
        /// Depth-first search for the focused control: it returns a directly focused control, or
        /// descends into the first child that contains focus, and returns null if nothing is found.
        /// </summary>
        private Control getFocused(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (control.Focused)
                    return control;
                else if (control.ContainsFocus)
                    return getFocused(control.Controls);
            }
            return null;
        }

        private void splitContainer_MouseUp(object sender, MouseEventArgs e)
        {
            // We move the focus back to that control, because, for some reason
            // the parent form of the SplitContainer was capturing focus.
            if (this.focused != null)
            {
                // Restores the focus recorded on MouseDown and then forgets it, so the next press
                // starts fresh.
                this.focused.Focus();
                this.focused = null;
            }
        }

        private void NoteForm_Shown(object sender, EventArgs e)
        {
            // Resizes both lists once the form is visible, using the row heights known so far.
            Common.Widgets.SuperListView.ComputeHeight(currentNotes, rowHeightTop, 0);
            Common.Widgets.SuperListView.ComputeHeight(historyNotes, rowHeightBottom, 0);
        }

        private void currentNotes_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // We monitor height
            rowHeightTop = e.Bounds.Height;

            // White background on each cell before the default text drawing, which keeps each
            // list's ForeColor.
            e.Graphics.FillRectangle(Brushes.White, e.Bounds);
            e.DrawText();
        }

        private void historyNotes_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // We monitor height
            rowHeightBottom = e.Bounds.Height;

            e.Graphics.FillRectangle(Brushes.White, e.Bounds);
            e.DrawText();
        }

        internal string[] GetNotes()
        {
            // Returns only the current notes, each with its timestamp prefix, in the list's
            // present sorted order; history is left out.
            string[] notes = new string[this.currentNotes.Items.Count];
            for (int i = 0; i < this.currentNotes.Items.Count; i++)
            {
                ListViewItem item = this.currentNotes.Items[i];
                notes[i] = item.Text;
            }
            return notes;
        }

        #region Users can insert their own notes

        private void button1_Click(object sender, EventArgs e)
        {
            // The button and the Return key both add the box text as a note stamped with the
            // simulation's current time and then empty the box.
            Receive(this.userNoteBox.Text);
            this.userNoteBox.Clear();
        }

        private void userNoteBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                Receive(this.userNoteBox.Text);
                this.userNoteBox.Clear();
            }
        }

        private void userNoteBox_Enter(object sender, EventArgs e)
        {

            // Signals shortcuts remain if simulation was not yet initialized
            if (this.simulation != null)
            {
                // Turns off simulation keyboard shortcuts while typing, and tints the box to show
                // that state.
                simulation.DisableShortCuts();
                this.userNoteBox.BackColor = Color.LemonChiffon;
            }
        }

        private void userNoteBox_Leave(object sender, EventArgs e)
        {
            if (this.simulation != null)
            {
                // Turns shortcuts back on and clears the tint when focus leaves the box.
                simulation.EnableShortCuts();
                this.userNoteBox.BackColor = Color.White;
            }
        }

        #endregion
    }
}
