/*
 * Shows the simulation's bridge schedule as an owner-drawn list with one row per bridge event:
 * bridge name, open and close times, and a status text. The constructor restores the saved
 * location and size when workspace memory is on, subscribes to the schedule's update event and
 * fills the list. Each update clears and rebuilds every row from the schedule. Closing by the user
 * only hides the window, so the subscription stays live until Disconnect is called.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;
using Signals_Basic.Properties;
using RenviRen.Infrastructure.Bridges;
using RenviRen.Simulation;

namespace Signals_Basic.Forms
{
    public class BridgeScheduleWindow : Form
    {
        /// <summary>
        /// Held but not read anywhere in the code shown.
        /// </summary>
        private Main parent;
        private Sim simulation;
        private IContainer components;
        private Common.Widgets.SuperListView bridgeSchedList;
        private ColumnHeader bridgeColumn;
        private ColumnHeader openColumn;
        private ColumnHeader closeColumn;
        private ColumnHeader infoColumn;

        public BridgeScheduleWindow(Main parent, Sim simulation)
        {
            InitializeComponent();

            this.parent = parent;
            this.simulation = simulation;

            // Saved values are applied only when they pass Is.Valid, otherwise the designer
            // defaults stand.
            if (Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Settings.Default.BridgeScheduleLocation))
                {
                    Location = Settings.Default.BridgeScheduleLocation;
                }
                if (Is.Valid(Settings.Default.BridgeScheduleSize))
                {
                    Size = Settings.Default.BridgeScheduleSize;
                }
            }

            Connect();
            Fill();
        }

        /// <summary>
        /// Rebuilds the whole list rather than patching rows, so row order always follows the
        /// schedule's event order.
        /// </summary>
        void BridgeSchedule_onUpdate()
        {
            Clear();
            Fill();
        }

        void Clear()
        {
            // BeginUpdate and EndUpdate bracket the change so the list repaints once.
            bridgeSchedList.BeginUpdate();
            bridgeSchedList.Items.Clear();
            bridgeSchedList.EndUpdate();
        }

        void Fill()
        {
            bridgeSchedList.BeginUpdate();

            foreach (BridgeEvent event_i in simulation.BridgeSchedule.BridgeEvents)
            {
                // Events store only a group name; the group is looked up to get the display name.
                BridgeGroup bridge = simulation.BridgeSchedule.BridgeGroupWithName(event_i.BridgeGroup);
                ListViewItem entry = new ListViewItem(bridge.FriendlyName);

                entry.SubItems.Add(DateHelper.FormatTime(event_i.OpenTime));
                entry.SubItems.Add(DateHelper.FormatTime(event_i.CloseTime));
                entry.SubItems.Add(Info(event_i));

                // The event is kept on the row so the drawing handler can colour it by state.
                entry.Tag = event_i;

                bridgeSchedList.Items.Add(entry);
            }

            bridgeSchedList.EndUpdate();
        }

        string Info(BridgeEvent item)
        {
            string infoText;
            string noText = "--";

            // Several states share text: three show "Complete" and two show "Approved". Default and
            // unlisted states show "--".
            switch(item.CurrentState)
            {
                case BridgeEventState.CallComplete:
                    infoText = "Complete";
                    break;
                case BridgeEventState.Cancelled:
                    infoText = "Cancelled";
                    break;
                case BridgeEventState.Complain:
                    infoText = "Approved";
                    break;
                case BridgeEventState.Done:
                    infoText = "Complete";
                    break;
                case BridgeEventState.Default:
                    infoText = noText;
                    break;
                case BridgeEventState.Deferred:
                    infoText = "Delayed";
                    break;
                case BridgeEventState.InProgress:
                    infoText = "In Progress...";
                    break;
                case BridgeEventState.RequestBegin:
                    infoText = "Starting...";
                    break;
                case BridgeEventState.Waiting:
                    infoText = "Approved";
                    break;
                case BridgeEventState.Complete:
                    infoText = "Complete";
                    break;
                default:
                    infoText = noText;
                    break;
            }

            return infoText;
        }

        void Connect()
        {
            // Paired with Disconnect, which removes a matching delegate for the same handler.
            simulation.BridgeSchedule.onUpdate +=
                new OnBridgeScheduleUpdate(BridgeSchedule_onUpdate);
        }

        /// <summary>
        /// Must be called by the owner before disposal, because hiding on close never unsubscribes.
        /// </summary>
        internal void Disconnect()
        {
            simulation.BridgeSchedule.onUpdate -=
                new OnBridgeScheduleUpdate(BridgeSchedule_onUpdate);
        }

        private void BridgeScheduleWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Settings.Default.RememberWorkspace)
            {
                // Stores size and visibility; location is read at start but not written here.
                Settings.Default.BridgeScheduleSize = Size;
                Settings.Default.BridgeScheduleVisible = Visible;
            }

            // A user close is cancelled and turned into Hide, keeping the instance reusable; other
            // close reasons proceed normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void bridgeSchedList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            // Headers are drawn by the system; only cells are custom-drawn.
            e.DrawDefault = true;
        }

        private void bridgeSchedList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // Relies on Fill having set every row's Tag to its BridgeEvent.
            BridgeEvent bridgeEvent = e.Item.Tag as BridgeEvent;
            SolidBrush brush;

            // Colour precedence is Deferred, then InProgress, then the completed states. Any other
            // state gets alternating row shades by index, so odd rows are light grey.
            if (bridgeEvent.CurrentState == BridgeEventState.Deferred)
            {
                brush = new SolidBrush(Color.FromArgb(253, 237, 127));
            }
            else if (bridgeEvent.CurrentState == BridgeEventState.InProgress)
            {
                brush = new SolidBrush(Color.FromArgb(253, 157, 127));
            }
            else if (bridgeEvent.CurrentState == BridgeEventState.Done ||
                bridgeEvent.CurrentState == BridgeEventState.Complete ||
                bridgeEvent.CurrentState == BridgeEventState.CallComplete)
            {
                brush = new SolidBrush(Color.FromArgb(178, 255, 117));
            }
            else
            {
                if (e.ItemIndex % 2 != 0)
                {
                    brush = new SolidBrush(Color.FromArgb(246, 246, 246));
                }
                else
                {
                    brush = new SolidBrush(Color.FromArgb(255, 255, 255));
                }
            }

            // A selected row keeps its state colour but darkened by a factor of 0.75, so state
            // stays visible under selection.
            if (bridgeSchedList.SelectedItems.Contains(e.Item))
            {
                brush = new SolidBrush(Compositing.Operations.Darken(brush.Color, 0.75));
            }

            // Paints the cell background, then lets the list draw the text on top.
            e.Graphics.FillRectangle(brush, e.Bounds);
            e.DrawText();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OwnerDraw on the list routes painting through the two draw handlers, and manual start
        /// position lets the restored location take effect.
        /// </summary>
        private void InitializeComponent()
        {
            this.bridgeSchedList = new Common.Widgets.SuperListView();
            this.bridgeColumn = new System.Windows.Forms.ColumnHeader();
            this.openColumn = new System.Windows.Forms.ColumnHeader();
            this.closeColumn = new System.Windows.Forms.ColumnHeader();
            this.infoColumn = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // bridgeSchedList
            // 
            this.bridgeSchedList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.bridgeSchedList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.bridgeColumn,
            this.openColumn,
            this.closeColumn,
            this.infoColumn});
            this.bridgeSchedList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bridgeSchedList.FullRowSelect = true;
            this.bridgeSchedList.HideSelection = false;
            this.bridgeSchedList.Location = new System.Drawing.Point(0, 0);
            this.bridgeSchedList.MultiSelect = false;
            this.bridgeSchedList.Name = "bridgeSchedList";
            this.bridgeSchedList.OwnerDraw = true;
            this.bridgeSchedList.Size = new System.Drawing.Size(524, 180);
            this.bridgeSchedList.TabIndex = 0;
            this.bridgeSchedList.UseCompatibleStateImageBehavior = false;
            this.bridgeSchedList.View = System.Windows.Forms.View.Details;
            this.bridgeSchedList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.bridgeSchedList_DrawColumnHeader);
            this.bridgeSchedList.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.bridgeSchedList_DrawSubItem);
            // 
            // bridgeColumn
            // 
            this.bridgeColumn.Text = "Bridge";
            this.bridgeColumn.Width = 174;
            // 
            // openColumn
            // 
            this.openColumn.Text = "Open";
            // 
            // closeColumn
            // 
            this.closeColumn.Text = "Close ";
            // 
            // infoColumn
            // 
            this.infoColumn.Text = "Info";
            this.infoColumn.Width = 200;
            // 
            // BridgeScheduleWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(524, 180);
            this.Controls.Add(this.bridgeSchedList);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "BridgeScheduleWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Bridge Schedule";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BridgeScheduleWindow_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
