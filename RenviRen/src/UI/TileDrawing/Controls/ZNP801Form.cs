/*
 * Shows the controller's View bitmap in a fixed-size tool window and forwards mouse and key input
 * from it to the ZNP801Controller. The constructor subscribes to three controller events, and
 * Unload removes them again; until Unload runs, the controller's events keep delegates that point
 * at this form. Controller events drive the view: a view change repaints the picture box, an info
 * text change retitles the window, and a context request opens the menu. The context menu switches
 * between three fixed scales, toggles TopMost, and raises onToggleMDI so that a subscriber can
 * move the form into or out of an MDI parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.UI.TileDrawing.GroupButtons;
using RenviRen.UI.TileDrawing.Neighbours;
using RenviRen.UI.TileDrawing.NumberEntry;

namespace RenviRen.UI.TileDrawing.Controls
{
    public partial class ZNP801Form : Form
    {
        private ZNP801Controller Controller;

        public event ToggleMDIRequested onToggleMDI = delegate { };

        /// <summary>
        /// InitializeComponent must run first because it creates pictureBox and the menu that the
        /// later steps use. InitView then sizes the window to the controller's current View.
        /// </summary>
        public ZNP801Form(ZNP801Controller Controller)
        {
            InitializeComponent();
            this.Controller = Controller;
            Controller.onViewChanged += new ViewChanged(Controller_onViewChanged);
            Controller.onInfoTextChanged += new InfoTextChanged(Controller_onInfoTextChanged);
            Controller.onShowContext += new ContextRequested(Controller_onShowContext);
            pictureBox.Location = Point.Empty;
            InitView();
            pictureBox.MouseMove += new MouseEventHandler(pictureBox_MouseMove);
            pictureBox.MouseDown += new MouseEventHandler(pictureBox_MouseDown);
            this.Text = "ZNP801";
        }

        /// <summary>
        /// Removing a newly built delegate works because delegate removal matches on target and
        /// method, not on the delegate instance.
        /// </summary>
        public void Unload()
        {
            Controller.onViewChanged -= new ViewChanged(Controller_onViewChanged);
            Controller.onInfoTextChanged -= new InfoTextChanged(Controller_onInfoTextChanged);
            Controller.onShowContext -= new ContextRequested(Controller_onShowContext);
        }

        /// <summary>
        /// Reads Controller.View afresh on each call, so after SetScale calls ReScale the form
        /// picks up the current bitmap. It matches both the picture box and the client area to that
        /// bitmap's size.
        /// </summary>
        private void InitView()
        {
            pictureBox.Image = Controller.View;
            pictureBox.Size = Controller.View.Size;
            ClientSize = Controller.View.Size;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
        }

        /// <summary>
        /// The point is taken in pictureBox client coordinates, because the menu is shown relative
        /// to the picture box.
        /// </summary>
        private void Controller_onShowContext(Point p)
        {
            contextMenuStrip.Show(pictureBox, p);
        }

        private void pictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            Controller.MouseDown(e.Location, e.Button);
        }

        private void pictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            Controller.MouseMove(e.Location);
        }

        /// <summary>
        /// Inside an MDI parent the title drops the ZNP801 prefix but keeps a leading space.
        /// </summary>
        private void Controller_onInfoTextChanged(string text)
        {
            if (MdiParent == null)
            {
                this.Text = "ZNP801 " + text;
            }
            else
            {
                this.Text = " " + text;
            }
        }

        /// <summary>
        /// This only invalidates, so the picture box repaints whatever bitmap its Image already
        /// holds. Drawing into a bitmap other than the one InitView assigned would not show.
        /// </summary>
        private void Controller_onViewChanged()
        {
            pictureBox.Invalidate();
        }

        /// <summary>
        /// A user close only hides the form, so it can be shown again. Closes for other reasons,
        /// such as application exit, go through.
        /// </summary>
        private void ZNP801Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Every key goes to the controller first. J then also hides this form. Space brings up the
        /// simulation's number entry form when one exists, showing it if it is hidden and raising
        /// it if it is visible but not focused.
        /// </summary>
        private void ZNP801Form_KeyDown(object sender, KeyEventArgs e)
        {
            Controller.KeyDown(e.KeyCode);
            if (e.KeyCode == Keys.J)
            {
                this.Hide();
            }
            else if (e.KeyCode == Keys.Space && Controller.simulation.numberEntryForm != null)
            {
                var numberEntryForm = Controller.simulation.numberEntryForm;
                if (numberEntryForm.Visible)
                {
                    if (!numberEntryForm.Focused)
                    {
                        numberEntryForm.BringToFront();
                    }
                }
                else
                {
                    numberEntryForm.Show();
                    numberEntryForm.BringToFront();
                }
            }
        }

        /// <summary>
        /// Only when the form is docked in an MDI parent are the simulation's shortcuts turned off
        /// while it has focus; Leave turns them back on, so the two handlers must stay paired.
        /// </summary>
        private void ZNP801Form_Enter(object sender, EventArgs e)
        {
            if (MdiParent != null)
            {
                Controller.simulation.DisableShortCuts();
            }
        }

        private void ZNP801Form_Leave(object sender, EventArgs e)
        {
            if (MdiParent != null)
            {
                Controller.simulation.EnableShortCuts();
            }
        }

        /// <summary>
        /// Checks use exact float equality, so a scale other than 0.75, 1 or 1.5 leaves all three
        /// size items unchecked. Stay on top is disabled inside an MDI parent.
        /// </summary>
        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            smallSizeToolStripMenuItem.Checked = Controller.Scale == 0.75f;
            normalSizeToolStripMenuItem.Checked = Controller.Scale == 1f;
            largeSizeToolStripMenuItem.Checked = Controller.Scale == 1.5f;
            stayOnTopToolStripMenuItem.Checked = TopMost;
            stayOnTopToolStripMenuItem.Enabled = MdiParent == null;
        }

        private void smallSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetScale(0.75f);
        }

        /// <summary>
        /// Skips the rescale and relayout when the scale is unchanged; for example, choosing Normal
        /// while at 1f does nothing.
        /// </summary>
        private void SetScale(float scale)
        {
            if (Controller.Scale != scale)
            {
                Controller.ReScale(scale);
                InitView();
            }
        }

        private void normalSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetScale(1f);
        }

        private void largeSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetScale(1.5f);
        }

        private void stayOnTopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TopMost = !TopMost;
        }

        /// <summary>
        /// The form does not change MdiParent itself; a subscriber to onToggleMDI has to do that.
        /// </summary>
        private void insideOutsideOfWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            onToggleMDI(this);
        }
    }
}
