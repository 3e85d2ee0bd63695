/*
 * Hosts a TileControl that draws a TileGrid, with a MagnetPanel on top, and handles zooming,
 * panning, hover text and clicks. Zoom requests from the mouse wheel or SetZoomPercent are clamped
 * and queued, and a 50 ms timer applies the newest one. While zooming, the grid runs in Lite mode:
 * the control is hidden and a snapshot bitmap is stretched over its bounds. Once 550 ms pass with
 * no zoom activity, the timer restores Standard mode and redraws everything. SetPreset bypasses
 * the queue and applies a stored scale and center directly. Mouse handlers on the canvas forward
 * magnet, tile and context-menu actions to the grid and simulation.
 */
namespace RenviRen.UI.TileDrawing.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Common.Helpers;
    using RenviRen.UI.TileDrawing.Zoom;
    using System.Drawing.Drawing2D;
    using RenviRen.Simulation;
    using RenviRen.UI.TileDrawing.TileItems;

    public class TileForm : Form
    {
        /// <summary>
        /// The setter snapshots the canvas into ZoomImage only on the switch from false to true, so
        /// Lite-mode painting starts from the current view. Every set to true also refreshes
        /// lastZoomTime, which drawTimer_Tick measures the 550 ms idle period against.
        /// </summary>
        internal Boolean IsZooming
        {
            get
            {
                return isZooming;
            }
            set
            {
                if (!isZooming) 
                {
                    if (value)
                    {
                        simulation.TileDisplayGrid.ResetAndDrawButtons();
                        SaveCurrImageForZoom();
                    }
                }
                isZooming = value;
                // Each wheel notch moves this stamp forward, so the Standard redraw waits until
                // 550 ms after the last notch, not the first.
                if (isZooming) { lastZoomTime = DateTime.Now; }
            }
        }

        /// <summary>
        /// Client-area center in the tile control's own pixel coordinates, rounded. Example: client
        /// 800x600 with the control at (-100,-50) gives (500,350).
        /// </summary>
        internal Point TileControlCenter
        {
            get
            {
                SizeF clientHalf=new SizeF(this.ClientSize.Width/2f, this.ClientSize.Height/2f);

                PointF R = new PointF(clientHalf.Width - this.tileControl.Location.X, this.ClientSize.Height / 2f - this.tileControl.Location.Y);

                return Point.Round( R );
            }
        }

        internal float CurrentScale
        {
            get
            {
                return this.tileControl.Grid.Scale;
            }
        }

        internal PointF CurrentCenter
        {
            get
            {
                return ComputeCurrentCenter();
            }
        }

        /// <summary>
        /// Same point as TileControlCenter but divided by the grid scale, before rounding. With the
        /// example above and scale 0.5 this gives (1000,700).
        /// </summary>
        private PointF ComputeCurrentCenter()
        {
            PointF Result;

            SizeF clientHalf = new SizeF(ClientSize.Width / 2f, ClientSize.Height / 2f);

            PointF LastCenter = new PointF(
                (clientHalf.Width - tileControl.Location.X) / tileControl.Grid.Scale,
                (clientHalf.Height - tileControl.Location.Y) / tileControl.Grid.Scale);

            Result = LastCenter;

            return Result;
        }

        /// <summary>
        /// Scales requested since the last timer tick; the tick uses only the newest entry and
        /// discards the rest.
        /// </summary>
        private List<Single> ScaleQueue = new List<float>();

        /// <summary>
        /// MagnetBin is added to Controls before InitializeComponent adds tileControl, which gives
        /// it the lower index and the front of the z-order.
        /// </summary>
        public TileForm(TileGrid Grid)
        {
            MagnetBin = new MagnetPanel(Grid.simulation);
            this.Controls.Add(MagnetBin);
            MagnetBin.Location = new Point(0, 0);
            MagnetBin.onHoverText += MagnetBin_onHoverText;

            this.InitializeComponent();

            this.tileControl.Grid = Grid;

            Grid.Enabled = true;

            // The backing image is sized for scale 1.6, the upper clamp in ZoomTo, so it can hold
            // the whole grid at the largest zoom.
            this.tileControl.ImageSize = new Size(
                (int)Math.Ceiling(Grid.TileCountHorz * 1.6f * TileGrid.CellWidth),
                (int)Math.Ceiling(Grid.TileCountVert * 1.6f * TileGrid.CellHeight));

            this.tileControl.InitImages();
            this.tileControl.SizeControl(this.tileControl.Grid.Width * Grid.Scale, this.tileControl.Grid.Height * Grid.Scale, true);

            this.tileControl.canvas.MouseDown += canvas_MouseDown;
            this.tileControl.canvas.MouseMove += canvas_MouseMove;
            this.tileControl.canvas.MouseUp += canvas_MouseUp;

            this.SetBaseRedrawRequired(true);
            Grid.UpdateAll();
            Grid.UpdateAll();
            LastDrawnSize = this.tileControl.Size;


            // The timer is created stopped; ZoomTo starts it and drawTimer_Tick stops it once a
            // zoom settles.
            drawTimer = new Timer();
            drawTimer.Interval = 50;
            drawTimer.Tick += new EventHandler(drawTimer_Tick);

            
            this.MouseWheel += new MouseEventHandler(TileForm_MouseWheel);

            SetupZoomImage();
        }

        /// <summary>
        /// Allocates ZoomImage at a quarter of the grid's pixel size and renders every non-null
        /// tile into it at scale 0.25. The grid's scale is swapped temporarily and restored
        /// afterwards. The first pass forces BaseDrawRequired on each tile before drawing; the
        /// second pass draws again without forcing it. Example: a 4000x2000 grid gives a 1000x500
        /// bitmap.
        /// </summary>
        private void SetupZoomImage()
        {
            TileGrid G = tileControl.Grid;
            Single TargetScale = 0.25f;
            
            ZoomImage = new Bitmap(
                (Int32)(G.Width  * TargetScale),
                (Int32)(G.Height * TargetScale));

            G.CurrentRenderMode = RenderMode.Standard;
            Single OldScale = G.Scale;

            G.Scale = TargetScale;

            using (Graphics R = Graphics.FromImage(this.ZoomImage))
            {
                R.Clear(BackColor);
                for (Int32 x = 0; x < G.TileCountHorz; x++)
                {
                    for (Int32 y = 0; y < G.TileCountVert; y++)
                    {
                        Tile T = G.Tiles[x, y];

                        if (T != null)
                        {
                            T.BaseDrawRequired = true;
                            T.Draw(R, TargetScale, false);
                        }
                    }
                }

                for (Int32 x = 0; x < G.TileCountHorz; x++)
                {
                    for (Int32 y = 0; y < G.TileCountVert; y++)
                    {
                        Tile T = G.Tiles[x, y];
                        if (T != null)
                        {
                            T.Draw(R, TargetScale, false);
                        }
                    }
                }
            }

            // Restoring the scale keeps the live view at its real zoom after the off-screen
            // render.
            G.Scale = OldScale;
            G.CurrentRenderMode = RenderMode.Standard;
        }

        private void SetBaseRedrawRequired(Boolean value)
        {
            this.tileControl.Grid.SetBaseRedrawRequired(value);
        }
        
        private void SetStaticRedrawRequired(Boolean value)
        {
            this.tileControl.Grid.SetStaticRedrawRequired(value);
        }
        
        /// <summary>
        /// Marks which tiles lie within the viewport plus a margin of 2.5 tiles on each side. Tile
        /// bounds are grid index times the ceiling of the scaled cell size. A tile entering view is
        /// flagged and, if draw is true, updated; a tile already in view is not updated again; a
        /// tile outside the margin is cleared.
        /// </summary>
        public void SetTileVisibility(Boolean draw)
        {
            if (this.tileControl == null) { throw new NullReferenceException("tileControl"); }
            if (this.tileControl.Grid == null) { throw new NullReferenceException("tileControl.Grid"); }

            // The viewport is expressed in control coordinates, so the control's negative offset
            // becomes the rectangle's origin.
            Rectangle Viewing = new Rectangle(-this.tileControl.Location.X, -this.tileControl.Location.Y, this.ClientSize.Width, this.ClientSize.Height);

            Size TileSize = Size.Ceiling( new SizeF(TileGrid.CellWidth * tileControl.Grid.Scale, TileGrid.CellHeight * tileControl.Grid.Scale));
            // Example: a 20x20 tile inflates the rectangle by 50 pixels on every side.
            Viewing.Inflate((Int32)Math.Ceiling(TileSize.Width * 2.5f), (Int32)Math.Ceiling(TileSize.Height * 2.5f));

            for (Int32 i = 0; i < tileControl.Grid.TileCountHorz; i++)
            {
                for (Int32 j = 0; j < tileControl.Grid.TileCountVert; j++)
                {
                    if (this.tileControl.Grid.Tiles[i, j] != null)
                    {
                        Rectangle Bounds = new Rectangle(i * TileSize.Width, j * TileSize.Height, TileSize.Width, TileSize.Height);

                        if (Viewing.IntersectsWith(Bounds))
                        {
                            if (!this.tileControl.Grid.Tiles[i, j].WithinView)
                            {
                                this.tileControl.Grid.Tiles[i, j].WithinView = true;
                                if (draw)
                                {
                                    this.tileControl.Grid.Update(this.tileControl.Grid.Tiles[i, j]);
                                }
                            }
                        }
                        else
                        {
                            this.tileControl.Grid.Tiles[i, j].WithinView = false;
                        }
                    }
                }
            }
        }

        private void MagnetBin_onHoverText(Object sender, SimObjectHoverArgs e)
        {
            // PadLeft(1) turns empty hover text into a single space and leaves longer text
            // unchanged.
            this.Text = e.Text.PadLeft(1, ' ');
        }

        /// <summary>
        /// Works in two phases. First, if zooming has been idle for more than 550 ms, it ends the
        /// zoom with a full Standard redraw. Second, if scales are queued, it applies the newest
        /// one. The timer is stopped in either phase. It is restarted through DoScale, or directly
        /// when the scale did not change, so it keeps ticking until the idle phase stops it.
        /// </summary>
        private void drawTimer_Tick(Object sender, EventArgs e)
        {
            TimeSpan TimeSinceLastMovement = DateTime.Now - lastZoomTime;

            if (IsZooming && TimeSinceLastMovement.TotalMilliseconds > 550)
            {
                IsZooming = false;
                drawTimer.Stop();

                Console.WriteLine("Standard");

                this.tileControl.SizeControl(this.tileControl.Grid.Width * this.tileControl.Grid.Scale, this.tileControl.Grid.Height * this.tileControl.Grid.Scale, false);
                this.tileControl.Grid.CurrentRenderMode = RenderMode.Standard;
                this.tileControl.Grid.Enabled = true;
                tileControl.Visible = true;
                this.SetBaseRedrawRequired(true);
                this.tileControl.Grid.UpdateAll();
                this.tileControl.Grid.UpdateAll();
                this.LastDrawnSize = tileControl.Size;

               
            }

            if (ScaleQueue.Count > 0)
            {
                drawTimer.Stop();

                Console.WriteLine("Lite");

                // Only the last request counts, so several wheel notches within one 50 ms tick
                // collapse into a single rescale.
                Single scale = ScaleQueue[ScaleQueue.Count - 1];

                ScaleQueue.Clear();

                Single OldScale = this.tileControl.Grid.Scale;

                // The zoom UI is updated with the new scale only between ConnectEvent(false) and
                // ConnectEvent(true).
                simulation.ZoomPresetManager.UIForm.ConnectEvent(false);
                this.tileControl.Grid.Scale = scale;
                simulation.ZoomPresetManager.UIForm.ForceZoom(scale);
                simulation.ZoomPresetManager.UIForm.ConnectEvent(true);

                if (scale != OldScale)
                {
                    // The old scale is passed along so ConfigureTileControl can keep the same grid
                    // point at the center of the client area.
                    DoScale(OldScale);
                }
                else
                {
                    drawTimer.Start();
                }
            }
        }

        /// <summary>
        /// Any wheel movement marks the view as no longer matching a preset. A positive delta zooms
        /// in; zero or negative zooms out.
        /// </summary>
        private void TileForm_MouseWheel(Object sender, MouseEventArgs e)
        {

            this.tileControl.Grid.simulation.ZoomPresetManager.NotifyNonPreset();
            this.IsZooming = true;
        
            if (e.Delta > 0)
            {
                ZoomInSingleStep();
            }
            else
            {
                ZoomOutSingleStep();
            }
        }

        /// <summary>
        /// Each step divides or multiplies the scale by 1.075; for example 1.0 becomes about 0.930
        /// or 1.075. ZoomTo then clamps the result.
        /// </summary>
        internal void ZoomOutSingleStep()
        {
            ZoomTo(this.tileControl.Grid.Scale / 1.075f);
        }

        internal void ZoomInSingleStep()
        {
            ZoomTo(this.tileControl.Grid.Scale * 1.075f);
        }

        /// <summary>
        /// Makes sure the timer runs so the idle check can eventually restore Standard mode. It
        /// then switches to Lite mode, hides the control, and repositions it. PointF.Empty tells
        /// ConfigureTileControl to keep the current center.
        /// </summary>
        private void DoScale(Single oldScale)
        {
            if (!drawTimer.Enabled)
            {
                drawTimer.Start();
            }

            this.tileControl.Grid.CurrentRenderMode = RenderMode.Lite;
            tileControl.Visible = false;
            ConfigureTileControl(oldScale, PointF.Empty);
        }

        /// <summary>
        /// Copies the top-left ClientSize area of the canvas image into the whole ZoomImage with
        /// nearest-neighbour scaling. ZoomImage must already exist; the constructor creates it.
        /// </summary>
        private void SaveCurrImageForZoom()
        {
            using (Graphics G = Graphics.FromImage(ZoomImage))
            {
                G.InterpolationMode = InterpolationMode.NearestNeighbor;
                G.DrawImage(this.tileControl.canvas.Image, 
                    new Rectangle(0, 0, ZoomImage.Width, ZoomImage.Height),
                    new Rectangle(Point.Empty, this.tileControl.ClientSize),
                    GraphicsUnit.Pixel);
            }
        }



        /// <summary>
        /// Clamps to the range 0.1 to 1.6, so 1.7 becomes 1.6 and 0.05 becomes 0.1, then queues the
        /// value for the next tick.
        /// </summary>
        private void ZoomTo(float scale)
        {
            scale = Math.Max(0.1f, scale);
            scale = Math.Min(1.6f, scale);

            ScaleQueue.Add(scale);
            drawTimer.Start();
        }

        private RectangleF ViewingRect
        {
            get
            {
                SizeF Size = new SizeF(this.ClientSize.Width / tileControl.Grid.Scale, this.ClientSize.Height / tileControl.Grid.Scale);
                PointF Location = new PointF(-tileControl.Location.X * tileControl.Grid.Scale, -tileControl.Location.Y * tileControl.Grid.Scale);
                

                return new RectangleF(Location, Size);
            }
        }

        /// <summary>
        /// Resizes the control for the current grid scale and places it. With an empty
        /// desiredCenter, it shifts the control so the grid point under the client center before
        /// the rescale stays there. Otherwise it puts desiredCenter, in control pixels, at the
        /// client center.
        /// </summary>
        private void ConfigureTileControl(Single oldScale, PointF desiredCenter)
        {

            if (tileControl.Grid.CurrentRenderMode == RenderMode.Lite)
            {
                tileControl.Grid.Enabled = false;
            }
            else
            {
                tileControl.Grid.Enabled = true;
            }
            
            SizeF clientHalf = new SizeF(this.ClientSize.Width / 2f, this.ClientSize.Height / 2f);


            // Worked case: half-client (400,300), location (0,0), old scale 1, new scale 2.
            // LastCenter is (400,300) and NextCenter is (200,150), so Diff is (400,300). The new
            // location (-400,-300) puts grid point (400,300) back at the center.
            PointF LastCenter = new PointF(
                (clientHalf.Width  - this.tileControl.Location.X) / oldScale , 
                (clientHalf.Height - this.tileControl.Location.Y) / oldScale);

            PointF NextCenter = new PointF(
                (clientHalf.Width  - this.tileControl.Location.X) / this.tileControl.Grid.Scale,
                (clientHalf.Height - this.tileControl.Location.Y) / this.tileControl.Grid.Scale);

            SizeF Diff = new SizeF((LastCenter.X - NextCenter.X) * this.tileControl.Grid.Scale, (LastCenter.Y - NextCenter.Y) * this.tileControl.Grid.Scale);

            this.tileControl.SizeControl(this.tileControl.Grid.Width * this.tileControl.Grid.Scale, this.tileControl.Grid.Height * this.tileControl.Grid.Scale, false);

            // PointF.Empty is the sentinel for "keep the current center", so a requested center of
            // exactly (0,0) is treated the same way.
            if (desiredCenter == PointF.Empty)
            {
                this.tileControl.Location = new Point(this.tileControl.Location.X - (int) Math.Round(Diff.Width), this.tileControl.Location.Y - (int) Math.Round(Diff.Height));
            }
            else
            {
                // Values are truncated toward zero. Example: half-client (400,300) and center
                // (1000,700) place the control at (-600,-400).
                int x = (int)(clientHalf.Width - desiredCenter.X);
                int y = (int)(clientHalf.Height - desiredCenter.Y);

                this.tileControl.Location = new Point(x, y);
            }

            // In Lite mode, paints ZoomImage stretched over the control's bounds straight onto the
            // form window. It then clears the rest of the form bounds, outside that rectangle,
            // with BackColor.
            if (tileControl.Grid.CurrentRenderMode == RenderMode.Lite)
            {
                using (Graphics G=Graphics.FromHwnd(this.Handle))
                {
                    Image L = ZoomImage;

                    Rectangle Screen=this.tileControl.Bounds;

                    G.DrawImage(L, Screen);

                    var Scr = new Region(Screen);
                    var Others=new Region(this.Bounds);

                    Others.Exclude(Scr);

                    G.Clip = Others;
                    G.Clear(this.BackColor);
                    
                }

            }

            // In Lite mode the control stays hidden until drawTimer_Tick makes it visible again.
            if (tileControl.Grid.CurrentRenderMode != RenderMode.Lite)
            {
                tileControl.Visible = true;
            }
        }

        public Boolean Dragging
        {
            get;
            set;
        }

        public Point DragPoint
        {
            get
            {
                return this.dragPoint;
            }
            set
            {
                this.dragPoint = value;
            }
        }


        private void canvas_MouseUp(object sender, MouseEventArgs e)
        {
            if (tileControl.Grid.simulation.IsMovingMagnet)
            {
                this.tileControl.EndMoveMagnet(e.Location);
            }
            else
            {
                Dragging = false;

            }
        }

        /// <summary>
        /// While dragging, the control moves by the cursor's offset from DragPoint. Because canvas
        /// coordinates move with the control, the grabbed point stays under the cursor. Example:
        /// DragPoint (50,50), control at (0,0), cursor at (60,55) moves the control to (10,5).
        /// Otherwise it builds hover text for the form title.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (Dragging)
            {
                var P = e.Location;
                
                P.Offset(this.tileControl.Location);
                P.Offset(-DragPoint.X, -DragPoint.Y);

                tileControl.Location = P;

                

                tileControl.Grid.simulation.ZoomPresetManager.NotifyNonPreset();
            }
            else
            {
                // The text starts as one space, so the comparison with " " below detects that no
                // hit part contributed anything.
                String txt = " ";
                Tile T = null;
                String clicked="";
                if (TestHit(e.Location, out clicked, out T))
                {
                    // Part names are matched by substring in this fixed order, so the first
                    // matching name wins.
                    if (clicked.Contains("SIGNALA"))
                    {
                        if (T.SignalA != null)
                        {
                            txt += T.SignalA.SignalTypeDescription + " " + T.SignalA.Description;
                        }
                    }
                    else if (clicked.Contains("SIGNALB"))
                    {
                        if (T.SignalB != null)
                        {
                            txt += T.SignalB.SignalTypeDescription + " " + T.SignalB.Description;
                        }
                    }
                    else if (clicked.Contains("ENDRIGHTA"))
                    {
                        if (T.TrackA != null)
                        {
                            txt += T.TrackA.FriendlyName;
                        }
                    }
                    else if (clicked.Contains("ENDRIGHTB"))
                    {
                        if (T.TrackA != null)
                        {
                            txt += T.TrackA.FriendlyName;
                        }
                    }
                    else if (clicked.Contains("SWITCHA"))
                    {
                        if (T.SwitchA != null)
                        {
                            txt += T.SwitchA.Description;
                        }
                    }
                    else if (clicked.Contains("SWITCHB"))
                    {
                        if (T.SwitchB != null)
                        {
                            txt += T.SwitchB.Description;
                        }
                    }
                }

                // This fallback runs whenever TestHit left a tile in T with a track, whether or
                // not a part was hit. In certified multiplayer, a track that has switches also
                // shows its length, maximum speed and description.
                if (T!=null && T.TrackA!=null && txt==" ")
                {
                    if (!simulation.IsCertifiedMultiPlayer)
                    {
                        txt += T.TrackA.FriendlyName;
                    }
                    else
                    {
                        if (T.TrackA.switches.Count == 0)
                        {
                            txt += T.TrackA.FriendlyName;
                        }
                        else
                        {
                            txt += T.TrackA.FriendlyName + " (" + T.TrackA.Length + " m.) V-Max = " + T.TrackA.MaxSpeed + " km/h [TRACK: " + T.TrackA.Description + "]";
                        }
                    }
                }

                // The title is assigned only when it differs, so unchanged hover text does not
                // reset it on every move.
                if (this.Text != txt)
                {
                    if (String.IsNullOrEmpty(txt)) { txt = " "; }
                    this.Text = txt;
                }
            }
        }

        /// <summary>
        /// Focusing first lets the form receive the MouseWheel events that drive zooming.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseEventArgs e)
        {
            this.Focus();

            if (e.Button == MouseButtons.Left)
            {
                // A click while a magnet is moving ends the move there; a free-text magnet first
                // gets its edit dialog.
                if (this.tileControl.Grid.simulation.IsMovingMagnet)
                {
                    EditFreeTextMagnet(e.Location, tileControl.Grid.simulation.CurrentMovingMagnet);
                    this.tileControl.EndMoveMagnet(e.Location);
                }
                else
                {
                    // When CTRL is required and held, the left button always pans, even over
                    // magnets or tiles.
                    if ((this.tileControl.Grid.PanningRequiresCTRL) && (tileControl.Grid.simulation.CTRL))
                    {
                        { Dragging = true; }
                        DragPoint = e.Location;
                    }
                    else
                    {
                        PanelMagnet magnet;
                        String clicked;
                        Tile tile;
                        // Magnets are tested before tile parts, and panning is the last resort. So
                        // with PanningRequiresCTRL set and CTRL not held, a click on empty space
                        // does nothing.
                        if (TestHit(e.Location, out magnet))
                        {
                            DragMagnet(e.Location, magnet);
                        }
                        else if (TestHit(e.Location, out clicked, out tile))
                        {
                            DoMouseDown(clicked, tile, e.Button);
                        }
                        else if (!this.tileControl.Grid.PanningRequiresCTRL)
                        {
                            { Dragging = true; }

                            DragPoint = e.Location;
                        }
                    }
                }
            }

            if (e.Button == MouseButtons.Right)
            {
                PanelMagnet magnet;
                if (TestHit(e.Location, out magnet))
                {
                    EditFreeTextMagnet(e.Location, magnet);
                }
                else
                {
                    // The tile is stored so the watch menu items can act on it after the menu
                    // closes. The menu opens only for tiles reporting IsInteresting, one pixel
                    // below and to the right of the cursor.
                    this.recentContextClick=this.tileControl.Grid.TileAtPoint(e.Location);

                    if (this.recentContextClick != null)
                    {
                        if (this.recentContextClick.IsInteresting)
                        {
                            var M = this.tileControl.canvas.PointToScreen(e.Location);

                            this.contextMenu.Show( M.Add(new Point(1,1)));
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the canvas pixel to grid units and subtracts the magnet's location to get the
        /// grab offset. Example: scale 0.5 and click (100,40) give (200,80); a magnet at (180,70)
        /// gives offset (20,10).
        /// </summary>
        private void DragMagnet(Point location, PanelMagnet magnet)
        {
            PointF Point = new PointF(location.X / tileControl.Grid.Scale, location.Y / tileControl.Grid.Scale);


            Point = Point.Subtract(magnet.Location);

            tileControl.BeginMoveMagnet(magnet, System.Drawing.Point.Round(Point));

        }

        /// <summary>
        /// Only free-text magnets are edited. The dialog opens at the click, converted from canvas
        /// to form client coordinates and then to screen coordinates. On OK it redraws the magnet's
        /// bounds and sends the repackaged magnet set through the multiplayer link.
        /// </summary>
        private void EditFreeTextMagnet(Point location, PanelMagnet magnet)
        {
            if (magnet.IsFreeText)
            {
                using (MagnetTextEditForm W = new MagnetTextEditForm(magnet.Text, magnet.BackColor))
                {
                    W.Location = this.PointToScreen(new Point(location.X + tileControl.Location.X, location.Y + tileControl.Location.Y));

                    if (W.ShowDialog() == DialogResult.OK)
                    {
                        magnet.Text = W.FreeText;
                        magnet.BackColor = W.SelectedColor;
                        tileControl.Grid.NotifyRedrawNeeded(magnet.Bounds);
                        simulation.Multiplayer.UpdateMagnets(simulation.PanelMagnets.PackageMagnets());
                    }
                }
            }
        }

        private void DoMouseDown(String clicked, Tile tile, MouseButtons mouseButtons)
        {
            tileControl.Grid.MouseDown(clicked, tile, mouseButtons);
        }
        
        private Boolean TestHit(Point p, out PanelMagnet magnet)
        {
            return tileControl.Grid.TestHit(p, out magnet);
        }

        /// <summary>
        /// The tile hit test always passes false as its last argument.
        /// </summary>
        private Boolean TestHit(Point p, out String clicked, out Tile tile)
        {
            return tileControl.Grid.TestHit(p, out clicked, out tile, false);
        }

        /// <summary>
        /// Writes the grid's lowercase scale member directly instead of the Scale property, then
        /// activates the preset. It lays out in Standard mode around the preset's center. A full
        /// redraw happens only when the zoom actually changed. Setting IsZooming to false never
        /// takes a snapshot, and it makes the timer's idle branch a no-op.
        /// </summary>
        public void SetPreset(ZoomPreset preset)
        {
            float OldScale = this.tileControl.Grid.Scale;
            this.tileControl.Grid.scale = preset.Zoom;
            preset.Activate();

            this.tileControl.Grid.CurrentRenderMode = RenderMode.Standard;

            ConfigureTileControl(OldScale, preset.Center); //<~~notice!! If we don;t pass preset.center, we'll get the old center!

            if (OldScale != preset.Zoom)
            {
                this.SetBaseRedrawRequired(true);
                this.tileControl.Grid.UpdateAll();
                this.tileControl.Grid.UpdateAll();
            }

            this.IsZooming = false;
            tileControl.Visible = true;
        }

        internal void TogglePanelMagnets()
        {
            this.MagnetBin.Visible = !this.MagnetBin.Visible;
        }

        /// <summary>
        /// Maps a fraction linearly onto the ZoomTo clamp range: 0 gives 0.1, 0.5 gives 0.85, and 1
        /// gives 1.6.
        /// </summary>
        internal void SetZoomPercent(Single percent)
        {
            Single zoom = (1.5f * percent) + 0.1f;
            this.IsZooming = true;
            ZoomTo(zoom);
        }

        private void TileForm_SizeChanged(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Reads through tileControl.Grid, so it cannot be used before the constructor assigns the
        /// grid.
        /// </summary>
        private Sim simulation
        {
            get
            {
                return tileControl.Grid.simulation;
            }
        }

        /// <summary>
        /// Adds a watch rectangle in tile indices. A train or block descriptor is watched as 2x1
        /// starting at itself. A tile whose left neighbour is a descriptor is watched as 2x1
        /// starting at that neighbour, for example tile (5,3) gives rectangle (4,3,2,1). Any other
        /// tile is watched as 1x1.
        /// </summary>
        private void ComputeAndAddWatchArea(Tile t, Boolean isFreeForm)
        {
            int X = t.X;
            int Y = t.Y;


            if (t.IsTrainDescriptor || t.IsBlockDescriptor)
            {
                simulation.AddTileWatch(new Rectangle(new Point(X, Y), new Size(2, 1)), isFreeForm);
            }
            else
            {
                // The X > 0 check keeps the lookup off index -1 for tiles in the first column.
                if (X > 0 && tileControl.Grid.Tiles[X - 1, Y] != null)
                {
                    if (tileControl.Grid.Tiles[X - 1, Y].IsTrainDescriptor || tileControl.Grid.Tiles[X - 1, Y].IsBlockDescriptor)
                    {
                        simulation.AddTileWatch(new Rectangle(new Point(X - 1, Y), new Size(2, 1)), isFreeForm);
                        return;
                    }
                }

                simulation.AddTileWatch(new Rectangle(new Point(X, Y), new Size(1, 1)), isFreeForm);
            }
        }

        private void TileForm_MouseDown(object sender, MouseEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// recentContextClick comes from the right-click that opened the menu, which only opens
        /// when that tile is non-null.
        /// </summary>
        private void addToWatchesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ComputeAndAddWatchArea(recentContextClick, false);
        }

        private void addToFreeformWatches_Click(object sender, EventArgs e)
        {
            ComputeAndAddWatchArea(recentContextClick, true);
        }

        /// <summary>
        /// Components are disposed only when disposing is true. ZoomImage is disposed on every path
        /// with any exception swallowed, and then set to null so a second call skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            if (ZoomImage != null)
            {
                try
                {
                    ZoomImage.Dispose();
                }
                catch
                {
                }
                ZoomImage = null;
            }
            
            base.Dispose(disposing);
        }


        internal MagnetPanel MagnetBin;
        
        /// <summary>
        /// Ticks every 50 ms and drives both the queued rescale and the idle return to Standard
        /// mode.
        /// </summary>
        private System.Windows.Forms.Timer drawTimer;
        private DateTime lastZoomTime;
        private Boolean isZooming;

        /// <summary>
        /// Holds the image stretched over the control during Lite-mode zooming. The constructor
        /// renders it at quarter scale, and each new zoom overwrites it with a snapshot of the
        /// canvas.
        /// </summary>
        private Bitmap ZoomImage;
        private Size LastDrawnSize;
        Point dragPoint;
        Tile recentContextClick;
        private IContainer components;
        private System.Windows.Forms.ToolStripMenuItem addToWatchesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addToFreeformWatches;
        internal TileControl tileControl;
        private System.Windows.Forms.ContextMenuStrip contextMenu;


        /// <summary>
        /// ImageSize is set to zero here, and the constructor replaces it with the grid-based size.
        /// Layout and text come from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TileForm));
            this.tileControl = new TileControl();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addToWatchesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addToFreeformWatches = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // tileControl
            // 
            this.tileControl.ImageSize = new System.Drawing.Size(0, 0);
            resources.ApplyResources(this.tileControl, "tileControl");
            this.tileControl.Name = "tileControl";
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToWatchesToolStripMenuItem,this.addToFreeformWatches});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.RenderMode = ToolStripRenderMode.System;
            resources.ApplyResources(this.contextMenu, "contextMenu");
            // 
            // addToWatchesToolStripMenuItem
            // 
            this.addToWatchesToolStripMenuItem.Name = "addToWatchesToolStripMenuItem";
            resources.ApplyResources(this.addToWatchesToolStripMenuItem, "addToWatchesToolStripMenuItem");
            this.addToWatchesToolStripMenuItem.Click += addToWatchesToolStripMenuItem_Click;
            // 
            // addToFreeformWatches
            // 
            this.addToFreeformWatches.Name = "addToFreeformWatches";
            resources.ApplyResources(this.addToFreeformWatches, "addToFreeformWatches");
            this.addToFreeformWatches.Click +=addToFreeformWatches_Click;
            // 
            // TileForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.ControlBox = false;
            this.Controls.Add(this.tileControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "TileForm";
            this.SizeChanged += new System.EventHandler(this.TileForm_SizeChanged);
            this.MouseDown += TileForm_MouseDown;
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
