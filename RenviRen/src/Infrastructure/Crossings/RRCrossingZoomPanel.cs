using System.Drawing;
using System.Windows.Forms;

namespace RenviRen.Infrastructure.Crossings
{
    /// <summary>
    /// The enlarged view of a crossing sub panel: one line per crossing of the sub panel, its
    /// light and its street, shown while the sub panel is shown and redrawn when its lights change.
    /// </summary>
    public class RRCrossingZoomPanel : Control
    {
        private const int LINES = 14;
        private const int LINE_HEIGHT = 16;

        private RRCrossingSubPanel subPanel;

        public Simulation.Sim Simulation { get; set; }

        public RRCrossingZoomPanel()
        {
            this.DoubleBuffered = true;
            this.Visible = false;
            // Fourteen lines of 16 pixels plus a 2-pixel margin above and below give 228 pixels of
            // height.
            this.Size = new Size(220, LINES * LINE_HEIGHT + 4);
            this.BackColor = Color.Black;
            this.ForeColor = Color.White;
        }

        public void Connect(Simulation.Sim simulation, RRCrossingSubPanel subPanel)
        {
            this.Simulation = simulation;
            this.subPanel = subPanel;
            // These anonymous handlers cannot be detached, so connecting again adds a second set.
            subPanel.onShowSubPanel += delegate { this.Visible = true; this.BringToFront(); };
            subPanel.onHideSubPanel += delegate { this.Visible = false; };
            subPanel.onDrawRequired += delegate { this.Invalidate(); };
            subPanel.onDrawRequiredSpecific += delegate { this.Invalidate(); };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Before Connect only the black background is painted.
            if (subPanel == null)
                return;
            using (SolidBrush text = new SolidBrush(this.ForeColor))
            {
                for (int index = 0; index < LINES; index++)
                {
                    if (!subPanel.Defined(index))
                        continue;
                    int y = 2 + index * LINE_HEIGHT;
                    // A 12-pixel dot inset by 2 pixels, red while State reports true and dim gray
                    // otherwise.
                    e.Graphics.FillEllipse(subPanel.State(index) ? Brushes.Red : Brushes.DimGray, 2, y + 2, LINE_HEIGHT - 4, LINE_HEIGHT - 4);
                    RRCrossingGroup group = subPanel[index];
                    // Falls back to the group name when the street name is null or empty.
                    e.Graphics.DrawString(string.IsNullOrEmpty(group.StreetName) ? group.Name : group.StreetName, this.Font, text, LINE_HEIGHT + 2, y);
                }
            }
        }
    }
}
