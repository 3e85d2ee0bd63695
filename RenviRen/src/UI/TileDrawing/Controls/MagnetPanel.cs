using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.UI.TileDrawing.TileItems;

namespace RenviRen.UI.TileDrawing.Controls
{
    /// <summary>
    /// The magnet bin in the corner of the tile panel. Closed it shows only its tab; open it shows
    /// one icon per magnet template. Pressing an icon takes a new magnet of that template out of
    /// the bin and hangs it on the cursor, to be dropped on the panel like a moved magnet.
    /// Hovering an icon raises onHoverText with the template's name in the language in use.
    /// </summary>
    public class MagnetPanel : Panel
    {
        private const int TAB_WIDTH = 16;
        private const int ICON_SIZE = 40;

        private readonly Sim simulation;
        private readonly List<KeyValuePair<string, Bitmap>> icons = new List<KeyValuePair<string, Bitmap>>();
        private MagnetPanelState state = MagnetPanelState.Closed;
        private string hovered;

        public event OnHoverText onHoverText;

        public MagnetPanel(Sim simulation)
        {
            this.simulation = simulation;
            DoubleBuffered = true;
            BackColor = SystemColors.Control;
            BorderStyle = BorderStyle.FixedSingle;
            Size = new Size(TAB_WIDTH, ICON_SIZE);
        }

        private void LoadIcons()
        {
            if (icons.Count > 0 || simulation.PanelMagnets == null)
                return;
            foreach (KeyValuePair<string, PanelMagnetManager.Template> kvp in simulation.PanelMagnets.Templates)
            {
                PanelMagnet magnet = new PanelMagnet(kvp.Key, PointF.Empty, kvp.Value.xmlTemplate);
                Bitmap icon = new Bitmap(ICON_SIZE, ICON_SIZE);
                if (magnet.Size.Width > 0 && magnet.Size.Height > 0)
                {
                    // Each template is shrunk or grown to fill the icon square.
                    float scale = Math.Min(ICON_SIZE / magnet.Size.Width, ICON_SIZE / magnet.Size.Height);
                    using (Graphics g = Graphics.FromImage(icon))
                    {
                        PanelMagnet.RenderMagnet(magnet, g, scale);
                    }
                }
                icons.Add(new KeyValuePair<string, Bitmap>(kvp.Key, icon));
            }
        }

        private void SetState(MagnetPanelState value)
        {
            state = value;
            if (state == MagnetPanelState.Open)
            {
                LoadIcons();
                Size = new Size(TAB_WIDTH + Math.Max(1, icons.Count) * ICON_SIZE, ICON_SIZE);
            }
            else
            {
                Size = new Size(TAB_WIDTH, ICON_SIZE);
            }
            Invalidate();
        }

        /// <summary>
        /// The template of the icon at p, or null on the tab or empty space.
        /// </summary>
        private string TemplateAt(Point p)
        {
            if (state != MagnetPanelState.Open || p.X < TAB_WIDTH)
                return null;
            int index = (p.X - TAB_WIDTH) / ICON_SIZE;
            return index < icons.Count ? icons[index].Key : null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.FillRectangle(SystemBrushes.ControlDark, 0, 0, TAB_WIDTH, Height);
            if (state != MagnetPanelState.Open)
                return;
            for (int i = 0; i < icons.Count; i++)
            {
                e.Graphics.DrawImage(icons[i].Value, TAB_WIDTH + i * ICON_SIZE, 0);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            if (e.X < TAB_WIDTH)
            {
                SetState(state == MagnetPanelState.Open ? MagnetPanelState.Closed : MagnetPanelState.Open);
                return;
            }
            string name = TemplateAt(e.Location);
            if (name == null || simulation.IsMovingMagnet)
                return;
            simulation.PanelMagnets.FromTemplate(name, 0, 0);
            List<PanelMagnet> magnets = simulation.PanelMagnets.CurrentMagnets;
            PanelMagnet magnet = magnets[magnets.Count - 1];
            // The magnet is carried by its centre, and shows again where it is dropped.
            Point hotspot = new Point((int)(magnet.Size.Width / 2), (int)(magnet.Size.Height / 2));
            magnet.DragCoordinates = hotspot;
            magnet.IsVisible = false;
            simulation.BeginMoveMagnet(magnet, hotspot);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string name = TemplateAt(e.Location);
            if (name == hovered)
                return;
            hovered = name;
            if (onHoverText != null)
                onHoverText(this, new SimObjectHoverArgs(name == null ? string.Empty : HoverText(name)));
        }

        private string HoverText(string name)
        {
            Dictionary<string, string> names = simulation.PanelMagnets.Templates[name].names;
            string text;
            if (names != null && names.TryGetValue(simulation.Loc.Language.ToLower(), out text) && !string.IsNullOrEmpty(text))
                return text;
            return name;
        }

        /// <summary>
        /// Releases the icons; the bin reloads them when it is opened again.
        /// </summary>
        internal void Unload()
        {
            foreach (KeyValuePair<string, Bitmap> icon in icons)
                icon.Value.Dispose();
            icons.Clear();
            SetState(MagnetPanelState.Closed);
        }
    }
}
