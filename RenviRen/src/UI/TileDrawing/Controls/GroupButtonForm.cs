using System.Drawing;
using System.Windows.Forms;
using RenviRen.UI.TileDrawing.GroupButtons;

namespace RenviRen.UI.TileDrawing.Controls
{
    /// <summary>
    /// The window of the group button panel: shows the controller's view and passes clicks on
    /// it to the controller. Closing it by the user only hides it.
    /// </summary>
    public class GroupButtonForm : Form
    {
        private readonly GroupButtonController controller;
        private readonly PictureBox pictureBox = new PictureBox();

        public GroupButtonForm(GroupButtonController controller)
        {
            this.controller = controller;
            Text = " ";
            ShowIcon = false;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;

            pictureBox.Location = Point.Empty;
            pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBox.Image = controller.View;
            pictureBox.MouseDown += delegate(object sender, MouseEventArgs e) { this.controller.MouseDown(e.Location, e.Button); };
            Controls.Add(pictureBox);
            ClientSize = pictureBox.Size;

            controller.onViewChanged += Controller_onViewChanged;
            FormClosing += GroupButtonForm_FormClosing;
        }

        /// <summary>
        /// Puts the train number a remote player entered on the descriptor tile at tile (grid
        /// coordinates) into the descriptor of that tile's track.
        /// </summary>
        public void SetTrainIDFromMultiplayer(Point tile, string descriptor, RenviRen.Simulation.Sim sim)
        {
            TileGrid grid = sim.TileDisplayGrid;
            if (tile.X < 0 || tile.Y < 0 || tile.X >= grid.TileCountHorz || tile.Y >= grid.TileCountVert)
                return;
            Tile target = grid.Tiles[tile.X, tile.Y];
            if (target != null && target.TrackA != null)
                target.TrackA.UI_Train_ID = descriptor ?? string.Empty;
        }

        private void Controller_onViewChanged()
        {
            pictureBox.Invalidate();
        }

        private void GroupButtonForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Hide();
                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                controller.onViewChanged -= Controller_onViewChanged;
            base.Dispose(disposing);
        }
    }
}
