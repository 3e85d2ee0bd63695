using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace RenviRen.UI.TileDrawing.Controls
{
    /// <summary>
    /// What the panel observer and the free-form one share: a window of tile watches whose key
    /// presses go on to the main window and which closing by the user only hides. A watch's menu
    /// deletes it, gives all watches its size, keeps the window on top or asks the main window to
    /// take the form in or out of itself.
    /// </summary>
    public abstract class TileWatchFormBase : Form
    {
        public event TileWatchFormKeyDown OnTileWatchFormKeyDown;
        public event ToggleMDIRequested OnTileWatchFormToggleMDI;

        protected TileWatchFormBase()
        {
            ShowInTaskbar = false;
            KeyPreview = true;
        }

        /// <summary>
        /// The control the watches are placed on.
        /// </summary>
        protected abstract Control Surface { get; }

        /// <summary>
        /// The watches, each as ExportItem gives it, separated by semicolons.
        /// </summary>
        public string ExportTiles()
        {
            List<string> items = new List<string>();
            foreach (Control control in Surface.Controls)
            {
                TileWatch watch = control as TileWatch;
                if (watch != null) items.Add(ExportItem(watch));
            }
            return string.Join(";", items.ToArray());
        }

        /// <summary>
        /// One watch of ExportTiles: its ExportInfo (x,y,width,height,scale,label).
        /// </summary>
        protected virtual string ExportItem(TileWatch watch)
        {
            return watch.ExportInfo;
        }

        /// <summary>
        /// The watch of grid that the fields x,y,width,height,scale,label of an export item give,
        /// or null when they do not parse.
        /// </summary>
        protected static TileWatch ParseWatch(TileGrid grid, string[] f)
        {
            int x, y, w, h;
            float scale;
            if (f.Length >= 6
                && int.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x)
                && int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y)
                && int.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out w)
                && int.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out h)
                && float.TryParse(f[4], NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
            {
                return new TileWatch(grid, new Rectangle(x, y, w, h), scale, f[5] != "0");
            }
            return null;
        }

        protected virtual void watch_onChangeRequested(TileWatch sender, TileWatchChange change)
        {
            switch (change)
            {
                case TileWatchChange.Delete:
                    Surface.Controls.Remove(sender);
                    sender.Dispose();
                    break;
                case TileWatchChange.SetSameSize:
                    foreach (Control control in Surface.Controls)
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
