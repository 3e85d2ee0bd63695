using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace RenviRen.UI.TileDrawing.Controls
{
    /// <summary>
    /// The free-form panel observer: tile watches placed anywhere on one surface. A watch is
    /// dragged by pressing on it off its buttons; a press on a button works the panel as usual.
    /// The rest: TileWatchFormBase.
    /// </summary>
    public class TileFreeformWatchForm : TileWatchFormBase
    {
        private const int GAP = 8;

        private readonly Panel surface = new Panel();
        private TileWatch dragged;
        private Point dragOffset;

        public TileFreeformWatchForm()
        {
            ClientSize = new Size(480, 360);
            surface.Dock = DockStyle.Fill;
            surface.AutoScroll = true;
            Controls.Add(surface);
        }

        protected override Control Surface { get { return surface; } }

        /// <summary>
        /// Adds a watch on area (in tiles) of grid, placed below the lowest watch.
        /// </summary>
        public void AddArea(TileGrid grid, Rectangle area)
        {
            int top = GAP;
            foreach (Control control in surface.Controls)
            {
                if (control.Bottom + GAP > top) top = control.Bottom + GAP;
            }
            Add(new TileWatch(grid, area), new Point(GAP, top));
        }

        private void Add(TileWatch watch, Point location)
        {
            watch.IsFreeForm = true;
            watch.Location = location;
            watch.onChangeRequested += watch_onChangeRequested;
            watch.onMouseInteraction += watch_onMouseInteraction;
            surface.Controls.Add(watch);
        }

        /// <summary>
        /// A watch as its ExportInfo (x,y,width,height,scale,label) followed by its place on the
        /// surface (left,top).
        /// </summary>
        protected override string ExportItem(TileWatch watch)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", watch.ExportInfo, watch.Left, watch.Top);
        }

        /// <summary>
        /// Adds the watches of an ExportTiles string at their places; items that do not parse
        /// are skipped.
        /// </summary>
        public void Import(TileGrid grid, string tiles)
        {
            foreach (string item in (tiles ?? string.Empty).Split(';'))
            {
                string[] f = item.Split(',');
                int left, top;
                TileWatch watch;
                if (f.Length >= 8
                    && int.TryParse(f[6], NumberStyles.Integer, CultureInfo.InvariantCulture, out left)
                    && int.TryParse(f[7], NumberStyles.Integer, CultureInfo.InvariantCulture, out top)
                    && (watch = ParseWatch(grid, f)) != null)
                {
                    Add(watch, new Point(left, top));
                }
            }
        }

        private void watch_onMouseInteraction(TileWatch sender, TileWatchMouseEventArgs e)
        {
            switch (e.Type)
            {
                case TileWatchMouseEventArgs.InteractionType.Down:
                    if (e.Button == MouseButtons.Left && !sender.IsButton(e))
                    {
                        dragged = sender;
                        dragOffset = e.Location;
                        sender.BringToFront();
                    }
                    else
                    {
                        sender.DoMouseDown(e);
                    }
                    break;
                case TileWatchMouseEventArgs.InteractionType.Move:
                    if (dragged == sender)
                    {
                        sender.Location = new Point(sender.Left + e.X - dragOffset.X, sender.Top + e.Y - dragOffset.Y);
                    }
                    break;
                case TileWatchMouseEventArgs.InteractionType.Up:
                    dragged = null;
                    break;
            }
        }
    }
}
