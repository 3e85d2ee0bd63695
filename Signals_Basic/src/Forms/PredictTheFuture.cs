/*
 * Keeps a topmost tool window listing engineering works, and mirrors the simulation's start and
 * completion events onto its rows. Add builds each row and attaches a CustomListItem tag. The
 * event handlers then find rows through those tags, highlighting them on start and removing them
 * on completion. The owner-draw handlers record the row and header heights into shared fields that
 * SuperListView.ComputeHeight reads after every change. Each Add also republishes the whole list
 * to multiplayer when it is enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.GamePlay;
using Common.Helpers;
using System.Drawing;
using Common.Widgets;
using Common.Multiplayer.MPTypes;

namespace Signals_Basic.Forms
{
    public partial class PredictTheFuture : Form
    {
        public Sim Simulation { get; set; }

        /// <summary>
        /// Saved position and size are applied only when remembering is on and each value passes
        /// Is.Valid. Otherwise the designer defaults stay.
        /// </summary>
        public PredictTheFuture(string title, Sim simulation)
        {
            InitializeComponent();
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if(Is.Valid(Properties.Settings.Default.EngineeringWorksLocation))
                {
                    this.Location = Properties.Settings.Default.EngineeringWorksLocation;
                }
                if (Is.Valid(Properties.Settings.Default.EngineeringWorksSize))
                {
                    this.Size = Properties.Settings.Default.EngineeringWorksSize;
                }
            }

            this.Simulation = simulation;
            // These subscriptions keep the form reachable from the simulation until Disconnect
            // removes them.
            this.Simulation.works.engineeringWorksComplete += new EngineeringWorksCompleted(works_engineeringWorksComplete);
            this.Simulation.works.engineeringWorksStarted += new EngineeringWorksStarted(works_engineeringWorksStarted);
            // The last column fills the leftover width: with a 500-pixel client area and columns
            // of 100, 80, 60 and 60, location gets 200.
            dataListView.Columns[4].Width = this.ClientRectangle.Width - (dataListView.Columns[0].Width + dataListView.Columns[1].Width + dataListView.Columns[2].Width + dataListView.Columns[3].Width);
        }

        /// <summary>
        /// Removing works with new delegates because delegate equality compares target and method.
        /// Simulation is null afterwards, so publishing must not run until it is set again.
        /// </summary>
        public void Disconnect()
        {
            this.Simulation.works.engineeringWorksComplete -= new EngineeringWorksCompleted(works_engineeringWorksComplete);
            this.Simulation.works.engineeringWorksStarted -= new EngineeringWorksStarted(works_engineeringWorksStarted);
            this.Simulation = null;
        }

        private void works_engineeringWorksStarted(EngineeringWorkItem item)
        {
            foreach (ListViewItem i in this.dataListView.Items)
            {
                // Rows are matched by start and end time, not by ID, so every row with equal times
                // is highlighted. Each match triggers its own synchronous repaint.
                if (item.EndTime == ((CustomListItem)i.Tag).EndTime && item.StartTime == ((CustomListItem)i.Tag).StartTime)
                {
                    ((CustomListItem)i.Tag).Hilight = true;
                    this.dataListView.Invalidate();
                    this.dataListView.Update();
                }
            }
        }

        private void works_engineeringWorksComplete(EngineeringWorkItem item)
        {
            int i = 0;
            ListViewItem o = null;
            // Only the first row with a matching ID is removed. The list is not republished to
            // multiplayer here.
            for (; i < this.dataListView.Items.Count; i++)
            {
                o = this.dataListView.Items[i];
                CustomListItem j = (CustomListItem) o.Tag;
                if (item.ID == j.ID)
                {
                    this.dataListView.Items.RemoveAt(i);
                    this.dataListView.Invalidate();
                    break;
                }
            }
            // Height is recomputed even when no row matched. It uses the last heights recorded
            // while drawing, which are 0 until the first paint.
            SuperListView.ComputeHeight(dataListView, rowHeight, headerHeight);
        }

        internal void Add(string type, int colourType, DateTime start, DateTime end, string location, Guid id)
        {
            ListViewItem o = new ListViewItem(type);
            o.SubItems.Add(DateHelper.FormatDate(start));
            o.SubItems.Add(DateHelper.FormatTime(start));
            o.Tag = new CustomListItem(start, end, colourType, id);
            // An end of DateTime.MaxValue marks open-ended work and shows " -- ". The row always
            // gets five columns, and publishing reads column 4 as the location.
            if (end != DateTime.MaxValue)
            {
                o.SubItems.Add(DateHelper.FormatTime(end));
            }
            else
            {
                o.SubItems.Add(" -- ");
            }
            o.SubItems.Add(location);
            this.dataListView.Items.Add(o);
            SuperListView.ComputeHeight(dataListView, rowHeight, headerHeight);
            // Every Add republishes the full list rather than just the new row.
            PublishMultiPlayerEngineeringWorks();
        }

        void PublishMultiPlayerEngineeringWorks()
        {
            List<Engineering> engWorkList = new List<Engineering>();
            foreach (ListViewItem item in this.dataListView.Items)
            {
                CustomListItem tag = (CustomListItem)item.Tag;
                // Type 0 maps to Possession and 1 to Disruption, and any other type is left out.
                // For example, rows of types 0, 1 and 2 send two entries.
                Engineering.EngType type = 0;
                bool add = false;
                if (tag.Type == 0)
                {
                    type = Engineering.EngType.Possession;
                    add = true;
                }
                else if (tag.Type == 1)
                {
                    type = Engineering.EngType.Disruption;
                    add = true;
                }
                if (add && this.Simulation.Multiplayer.Enabled)
                {
                    // The date argument is the start's date part. The highlight flag is sent so
                    // others see which works are active.
                    engWorkList.Add(new Engineering(type, item.Text, tag.StartTime.Date, tag.StartTime, tag.EndTime, item.SubItems[4].Text, tag.Hilight));
                }
            }
            if (this.Simulation.Multiplayer.Enabled)
            {
                this.Simulation.Multiplayer.SetEngineeringWork(engWorkList.ToArray());
            }
        }

        private void PredictTheFuture_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Properties.Settings.Default.RememberWorkspace)
            {
                Properties.Settings.Default.EngineeringWorksLocation = this.Location;
                Properties.Settings.Default.EngineeringWorksSize = this.Size;
            }
            // A user close is cancelled and the form is hidden, so the same instance can be shown
            // again. Other close reasons let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void PredictTheFuture_Resize(object sender, EventArgs e)
        {
            // This repeats the constructor's fill rule so the location column tracks the window
            // width.
            dataListView.Columns[4].Width = this.ClientRectangle.Width - (dataListView.Columns[0].Width + dataListView.Columns[1].Width + dataListView.Columns[2].Width + dataListView.Columns[3].Width);
            SuperListView.ComputeHeight(dataListView,rowHeight, headerHeight);
        }

        /// <summary>
        /// These are written by the draw handlers and read by ComputeHeight. They stay 0 until
        /// something is painted.
        /// </summary>
        int headerHeight;
        int rowHeight;

        private void dataListView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {

        }

        private void dataListView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            headerHeight = e.Bounds.Height;
        }

        private void dataListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            this.rowHeight = e.Bounds.Height;
            SolidBrush brush;
            // Odd-indexed rows get light grey and even ones white. A highlighted row overrides the
            // stripe by type: 0 is blue, 1 is red, anything else is yellow.
            if (e.ItemIndex % 2 != 0)
            {
                brush = new SolidBrush(Color.FromArgb(246, 246, 246));
            }
            else
            {
                brush = new SolidBrush(Color.FromArgb(255, 255, 255));
            }
            CustomListItem item = (CustomListItem)e.Item.Tag;
            if (item.Type == 0 && item.Hilight)
            {
                brush = new SolidBrush(Color.FromArgb(135, 166, 255));
            }

            if (item.Type == 1 && item.Hilight)
            {
                brush = new SolidBrush(Color.FromArgb(255, 108, 108));
            }
            
            if (item.Type != 0 && item.Type != 1 && item.Hilight)
            {
                brush = new SolidBrush(Color.FromArgb(254, 237, 144));
            }

            // Each subitem fills its own bounds before the default text is drawn over it. The
            // brush is disposed here because a new one is created on every call.
            e.Graphics.FillRectangle(brush, e.Bounds);
            brush.Dispose();
            e.DrawText();
        }


        private void PredictTheFuture_ResizeEnd(object sender, EventArgs e)
        {
        }


        private void PredictTheFuture_Shown(object sender, EventArgs e)
        {
            // When the form is shown, height is computed from whatever row and header heights
            // drawing has recorded so far.
            SuperListView.ComputeHeight(dataListView, rowHeight, headerHeight);
        }
    }
}
