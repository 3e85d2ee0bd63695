/*
 * A tool window that lists salary entries newest first, each with time, localized reason and
 * amount. The constructor can restore the saved position and size, subscribes to salary changes,
 * and loads the entries that already exist. Each change inserts the latest entry at the top and
 * trims the list to 25 rows. After every change the list's height is recomputed from header and
 * row heights recorded while the owner-drawn list paints. A user close only hides the form, and
 * Disconnect unsubscribes it from the salary.
 */
using System.Windows.Forms;
using Signals_Basic.Properties;
using Common.Helpers;
using System.Drawing;
using RenviRen.Simulation;
using RenviRen.GamePlay;
using System;

namespace Signals_Basic.Forms {
    public partial class SalaryViewer : Form {
        private Sim Simulation;
        /// <summary>
        /// Both heights stay 0 until the draw handlers first record them.
        /// </summary>
        private int headerHeight = 0;
        private int rowHeight = 0;

        public SalaryViewer(Sim Simulation, Form parent) {
            InitializeComponent();
            this.Simulation = Simulation;

            if(Settings.Default.RememberWorkspace) {
                if(Common.Helpers.Is.Valid(Settings.Default.SalaryViewerLocation)) this.Location = Settings.Default.SalaryViewerLocation;
                if(Is.Valid(Settings.Default.SalaryViewerSize)) this.Size = Settings.Default.SalaryViewerSize;
            }

            Simulation.salary.salaryChange += new SalaryChange(salary_salaryChange);
            // The middle column takes the leftover width; for example a list 300 wide with outer
            // columns of 80 and 60 gives it 160.
            listview.Columns[1].Width = listview.Width - listview.Columns[0].Width - listview.Columns[2].Width;

            // Each entry is inserted at index 0, so the last one in the salary ends up on top.
            for(int x = 0; x < Simulation.salary.Count; x++) {
                AddItem(Simulation.salary[x]);
            }
        }

        public void Disconnect() {
            Simulation.salary.salaryChange -= new SalaryChange(salary_salaryChange);
            Simulation = null;
        }

        private void AddItem(SalaryItem salaryItem) {
            ListViewItem lvi = new ListViewItem(DateHelper.FormatTime(salaryItem.Time));
            lvi.SubItems.Add(Simulation.Loc.Get((uint)salaryItem.Reason));
            lvi.SubItems.Add(salaryItem.Amount.ToString());
            listview.Items.Insert(0, lvi);
            
            Common.Widgets.SuperListView.ComputeHeight(listview, rowHeight, headerHeight);
        }

        private void salary_salaryChange(int newValue) {
            // Only the newest entry is added for each change.
            AddItem(Simulation.salary.Last);
            CullOldSalaryItems();
        }

        private void CullOldSalaryItems() {
            // Rows are removed from the bottom, which holds the oldest entries, until 25 remain.
            while(listview.Items.Count > 25) {
                listview.Items.RemoveAt(listview.Items.Count - 1);
            }

            Common.Widgets.SuperListView.ComputeHeight(listview, rowHeight, headerHeight);
        }

        private void SalaryViewer_FormClosing(object sender, FormClosingEventArgs e) {
            if(Settings.Default.RememberWorkspace) {
                Settings.Default.SalaryViewerSize = this.Size;
                Settings.Default.SalaryViewerLocation = this.Location;
            }

            // A user close is cancelled and the form is hidden so the instance can be shown again;
            // other close reasons go ahead.
            if(e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void SalaryViewer_Resize(object sender, System.EventArgs e) {
            
        }

        private void listview_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
            rowHeight = e.Bounds.Height;

            SolidBrush fillBrush;
            // The amount is parsed back from the third column's text; negative amounts get a red
            // fill, and other rows alternate light grey and white.
            if(Convert.ToInt32(e.Item.SubItems[2].Text) < 0) {
                fillBrush = new SolidBrush(Color.FromArgb(255, 147, 147));
            } else {
                if(e.ItemIndex % 2 != 0) {
                    fillBrush = new SolidBrush(Color.FromArgb(246, 246, 246));
                } else {
                    fillBrush = new SolidBrush(Color.FromArgb(255, 255, 255));
                }
            }

            e.Graphics.FillRectangle(fillBrush, e.Bounds);
            e.DrawText();

            fillBrush.Dispose();
        }

        private void listview_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
            headerHeight = e.Bounds.Height;
            e.DrawDefault = true;
        }

        private void SalaryViewer_ResizeEnd(object sender, System.EventArgs e) {
            listview.Columns[1].Width = listview.Width - listview.Columns[0].Width - listview.Columns[2].Width;
        }

        /// <summary>
        /// Runs on Load, once the layout has set the list's width.
        /// </summary>
        private void SalaryViewer_Shown(object sender, System.EventArgs e) {
            listview.Columns[1].Width = listview.Width - listview.Columns[0].Width - listview.Columns[2].Width;
            Common.Widgets.SuperListView.ComputeHeight(listview, rowHeight, headerHeight);
        }
    }
}
