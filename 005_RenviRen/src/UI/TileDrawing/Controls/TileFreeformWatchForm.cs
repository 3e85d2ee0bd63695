using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace RenviRen.UI.TileDrawing.Controls
{
    /// <summary>
    /// The free-form panel observer: tile watches placed anywhere on one surface. A watch is
    /// dragged by pressing on it off its buttons; a press on a button works the panel as usual.
    /// Each watch's menu deletes it, gives all watches its size or asks the main window to take
    /// the form in or out of itself. Key presses go on to the main window.
    /// </summary>
    public class TileFreeformWatchForm : Form
    {
        private const int GAP = 8;

        private readonly Panel surface = new Panel();
        private TileWatch dragged;
        private Point dragOffset;

        public event TileWatchFormKeyDown OnTileWatchFormKeyDown;
        public event ToggleMDIRequested OnTileWatchFormToggleMDI;

        public TileFreeformWatchForm()
        {
            ShowInTaskbar = false;
            KeyPreview = true;
            ClientSize = new Size(480, 360);
            surface.Dock = DockStyle.Fill;
            surface.AutoScroll = true;
            Controls.Add(surface);
        }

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
        /// The watches, each as its ExportInfo (x,y,width,height,scale,label) followed by its
        /// place on the surface (left,top), separated by semicolons.
        /// </summary>
        public string ExportTiles()
        {
            List<string> items = new List<string>();
            foreach (Control control in surface.Controls)
            {
                TileWatch watch = control as TileWatch;
                if (watch != null)
                    items.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", watch.ExportInfo, watch.Left, watch.Top));
            }
            return string.Join(";", items.ToArray());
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
                int x, y, w, h, left, top;
                float scale;
                if (f.Length >= 8
                    && int.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x)
                    && int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y)
                    && int.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out w)
                    && int.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out h)
                    && float.TryParse(f[4], NumberStyles.Float, CultureInfo.InvariantCulture, out scale)
                    && int.TryParse(f[6], NumberStyles.Integer, CultureInfo.InvariantCulture, out left)
                    && int.TryParse(f[7], NumberStyles.Integer, CultureInfo.InvariantCulture, out top))
                {
                    Add(new TileWatch(grid, new Rectangle(x, y, w, h), scale, f[5] != "0"), new Point(left, top));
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

        private void watch_onChangeRequested(TileWatch sender, TileWatchChange change)
        {
            switch (change)
            {
                case TileWatchChange.Delete:
                    surface.Controls.Remove(sender);
                    sender.Dispose();
                    break;
                case TileWatchChange.SetSameSize:
                    foreach (Control control in surface.Controls)
                    {
                        TileWatch watch = control as TileWatch;
                        if (watch != null && watch != sender) watch.SetScale(sender.Scale);
                    }
                    break;
                case TileWatchChange.ToggleMDI:
                    if (OnTileWatchFormToggleMDI != null) OnTileWatchFormToggleMDI(this);
                    break;
                case TileWatchChange.ToggleOnTop:
                    TopMost = !TopMost;
                    break;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (OnTileWatchFormKeyDown != null) OnTileWatchFormKeyDown(e);
        }

        /// <summary>
        /// Closing by the user only hides the window, so its watches stay.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
