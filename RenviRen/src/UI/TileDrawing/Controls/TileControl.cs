/*
 * Draws a tile grid onto one of three prebuilt bitmaps, chosen by the display width, shown in a
 * PictureBox. InitImages builds those bitmaps from ImageSize and must run before SizeControl, and
 * Unload disposes them. Assigning Grid subscribes to its tile update event, whose handler redraws
 * the changed tile, any tile to its right that a descriptor tile affects, train IDs and
 * overlapping panel magnets, invalidating only the rectangles it touched. Magnet drags are
 * bracketed by BeginMoveMagnet and EndMoveMagnet, which hide and show the magnet and hand the move
 * to the grid's simulation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;
using RenviRen.UI.TileDrawing.TileItems;

namespace RenviRen.UI.TileDrawing.Controls {

    public class TileControl : UserControl {
        /// <summary>
        /// Full, roughly two-thirds and roughly one-third size drawing surfaces.
        /// </summary>
        Bitmap Large, Medium, Small;
        private TileGrid grid;
        private System.ComponentModel.IContainer components;
        internal PictureBox canvas;

        public TileControl() {
            InitializeComponent();
        }

        public Size ImageSize { get; set; }

        /// <summary>
        /// On any exception a message is shown and any bitmap not yet created is left unassigned.
        /// </summary>
        internal void InitImages() {
            try {
                this.Large = new Bitmap(ImageSize.Width, ImageSize.Height);
                this.Medium = new Bitmap((int)Math.Ceiling(ImageSize.Width * 0.66f), (int)Math.Ceiling(ImageSize.Height * 0.66f));
                this.Small = new Bitmap((int)Math.Ceiling(ImageSize.Width * 0.33f), (int)Math.Ceiling(ImageSize.Height * 0.33f));
            }
            catch {
                MessageBox.Show("The system was unable to allocate enough memory for the graphics. Please reset the settings and start the application again");
            }
        }

        public void SizeControl(float width, float height, bool createImage) {
            this.canvas.Size = Size.Ceiling(new SizeF(width, height));
            this.ClientSize = this.canvas.Size;
            // For a 1000 pixel wide ImageSize, Medium is about 660 and Small about 330 wide, so a
            // width of 700 selects Large, 500 selects Medium and 300 selects Small.
            if (width > Medium.Width) {
                this.canvas.Image=Large;
            }
            else if (width > Small.Width) { this.canvas.Image = Medium; }
            else {
                 this.canvas.Image = Small;
            }
        }

        internal TileGrid Grid {
            get { return grid; }
            // Assigning the same grid again does nothing, and switching grids detaches from the
            // old one first, so the handler is never attached twice or left on a replaced grid.
            set {
                if (this.grid != value) {
                    if (this.grid != null) { grid.OnTileUpdate -= this.grid_OnTileUpdate; }
                    this.grid = value;
                    if (grid != null) {
                        grid.OnTileUpdate += this.grid_OnTileUpdate;
                    }
                }
            }
        }

        void grid_OnTileUpdate(Tile tile) {
            // IsDrawing stops a tile from being redrawn again while it is already being drawn.
            if (!tile.IsDrawing) {
                tile.IsDrawing = true;
                var t = tile.StaticDrawRequired;
                var x = tile.BaseDrawRequired;
                try {
                    // A tile whose left neighbour is a train descriptor is skipped here, because
                    // the descriptor branch below draws the tile to a descriptor's right; the
                    // empty catch ignores any failure while reading the neighbour.
                    if (tile.X > 0 && Grid.Tiles[tile.X - 1, tile.Y] != null && Grid.Tiles[tile.X - 1, tile.Y].IsTrainDescriptor)
                        return;
                }
                catch {
                }
                using (var g = Graphics.FromImage(canvas.Image)) {

                    // Descriptor tiles also redraw the tile to their right, but only when one
                    // exists inside the grid's horizontal count.
                    if (tile.IsTrainDescriptor && Grid.TileCountHorz - 1 > tile.X) {
                        var rect = Grid.Tiles[tile.X + 1, tile.Y].Draw(g, Grid.Scale, false);
                        this.canvas.Invalidate(rect);
                        if (Grid.CurrentRenderMode == RenderMode.Standard)
                            DrawMagnets(g, rect);
                    }
                    if (tile.IsBlockDescriptor && Grid.TileCountHorz - 1 > tile.X) {
                        var rect = Grid.Tiles[tile.X + 1, tile.Y].Draw(g, Grid.Scale, false);
                        this.canvas.Invalidate(rect);
                        if (Grid.CurrentRenderMode == RenderMode.Standard)
                            DrawMagnets(g, rect);
                    }
                    // Train IDs and magnets are drawn over tiles only in standard render mode.
                    if (tile.WithinView) {
                        var rect = tile.Draw(g, Grid.Scale, false);
                        this.canvas.Invalidate(rect);
                        if (Grid.CurrentRenderMode == RenderMode.Standard) {
                            DrawDescriptors(g, tile);
                            DrawMagnets(g, rect);
                        }
                    }
                }
                tile.IsDrawing = false;
            }
        }

        void DrawDescriptors(Graphics g, Tile tile) {
            Grid.DrawTrainIDs(g, tile);
        }

        /// <summary>
        /// Magnet positions and sizes are unscaled, so at scale 2 a magnet at (10,5) sized 20 by 10
        /// covers (20,10,40,20) on the canvas; only visible magnets overlapping the redrawn area
        /// are painted.
        /// </summary>
        void DrawMagnets(Graphics g, Rectangle area) {
            foreach (var m in grid.simulation.PanelMagnets.CurrentMagnets) {
                var r = new RectangleF(grid.Scale * m.Location.X, grid.Scale * m.Location.Y, m.Size.Width *grid.Scale, m.Size.Height *grid.Scale);
                if (m.IsVisible && area.IntersectsWith(Rectangle.Ceiling(r))) {
                    var transform = new System.Drawing.Drawing2D.Matrix();
                    transform.Translate(grid.Scale * m.Location.X, grid.Scale * m.Location.Y);
                    g.Transform = transform;
                    PanelMagnet.RenderMagnet(m, g, grid.Scale);
                    // The transform is reset to identity so later drawing on the same Graphics is
                    // not offset.
                    g.Transform = new System.Drawing.Drawing2D.Matrix();
                    // Invalidates the union so both the redrawn area and the whole magnet are
                    // repainted.
                    var sr = Rectangle.Union(area, Rectangle.Ceiling(r));
                    this.canvas.Invalidate(sr);
                }
            }
        }

        /// <summary>
        /// The magnet is hidden and ForceTileErase is held true only for this redraw, so the tiles
        /// under its bounds are repainted without it before the simulation starts the move.
        /// </summary>
        internal void BeginMoveMagnet(PanelMagnet magnet, Point point) {
            magnet.DragCoordinates = point;
            magnet.IsVisible = false;
            grid.ForceTileErase = true;
            grid.NotifyRedrawNeeded(magnet.Bounds);
            grid.ForceTileErase = false;
            grid.simulation.BeginMoveMagnet(magnet, point);
        }

        internal void EndMoveMagnet(Point point) {
            var M = grid.simulation.CurrentMovingMagnet;
            M.IsVisible = true;
            // Converts the canvas point back to unscaled units by dividing by the grid scale; at
            // scale 2, (100,60) becomes (50,30).
            var newPoint = new PointF(point.X / this.Grid.Scale, point.Y / this.Grid.Scale );
            grid.simulation.EndMoveMagnet(M, newPoint.Subtract(M.DragCoordinates));
            grid.NotifyRedrawNeeded(M.Bounds);
        }

        /// <summary>
        /// Null checks cover bitmaps that InitImages never created.
        /// </summary>
        internal void Unload() {
            if (Large != null) {
                Large.Dispose();
            }
            if (Medium != null) {
                Medium.Dispose();
            }
            if (Small != null) {
                Small.Dispose();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            canvas = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // canvas
            // 
            canvas.Location = new Point(0, 0);
            canvas.Name = "canvas";
            canvas.Size = new Size(550, 299);
            canvas.TabIndex = 0;
            canvas.TabStop = false;
            // 
            // TileControl
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(canvas);
            Name = "TileControl";
            Size = new Size(582, 333);
            ((System.ComponentModel.ISupportInitialize)(canvas)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
