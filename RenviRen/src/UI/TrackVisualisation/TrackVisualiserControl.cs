using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Common.Helpers;

namespace RenviRen.UI.TrackVisualisation
{
    public class TrackVisualiserControl : System.Windows.Forms.UserControl
    {
        struct TrainBoundInfo
        {
            /// <summary>
            /// Gets or sets the rectangle containing the train block
            /// </summary>
            RectangleF Rect { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the block is jagged on the left side
            /// </summary>
            public bool JaggedLeft { get; private set; }

            /// <summary>
            /// Gets or sets a value indicating whether the block is jagged on the right side
            /// </summary>
            public bool JaggedRight { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="TrainBoundInfo"/> structure
            /// </summary>
            /// <param name="rect">Rect value</param>
            /// <param name="jaggedLeft">VAlue for <see cref="JaggedLeft"/></param>
            /// <param name="jaggedRight">Value for <see cref="JaggedRight"/></param>
            public TrainBoundInfo(RectangleF rect, bool jaggedLeft, bool jaggedRight)
                : this()
            {
                JaggedLeft = jaggedLeft;
                JaggedRight = jaggedRight;
                Rect = rect;
            }

            /// <summary>
            /// Gets the width of the train block
            /// </summary>
            public float Width
            {
                get
                {
                    return Rect.Width;
                }
            }

            /// <summary>
            /// Gets or sets the height of the train block
            /// </summary>
            public float Height
            {
                get
                {
                    return Rect.Height;
                }
            }

            /// <summary>
            /// Gets or sets the top coordinate of the train block
            /// </summary>
            public float Top
            {
                get
                {
                    return Rect.Top;
                }
            }

            /// <summary>
            /// Gets or sets the left coordinate of the train block
            /// </summary>
            public float Left
            {
                get
                {
                    return Rect.Left;
                }
            }

            /// <summary>
            /// Gets or sets the bottom coordinate of the blocl
            /// </summary>
            public float Bottom
            {
                get
                {
                    return Rect.Bottom;
                }
            }

            /// <summary>
            /// Gets or sets the right coordinate of the train block
            /// </summary>
            public float Right
            {
                get
                {
                    return Rect.Right;
                }
            }
        }

        #region Constants

        int DiagramWidth = 1000;
        int DiagramHeight = 140;
        int MarginTop = 20, MarginBottom = 20, MarginLeft = 20, MarginRight = 20;

        float BLUELIGHT_SZ = 6;
        float STOPMARKER_SZ = 5;

        float PlatformHeightPercent = 0.25f;
        float PlatformFontTextHeight = 0.5f;
        float TrackHeightPercent = 0.35f;
        float ConsistHeightPercent = 0.15f;
        float ConsistFontTextHeight = 0.5f;

        float PlatformTrackHeightSpacePercent = 0.13f;
        float TrackConsistHeightSpacePercent = 0.12f;

        System.Drawing.Color ColourBackground = Color.Black;
        System.Drawing.Color ColourPlatform = Color.Gray;
        System.Drawing.Color ColourPlatformText = Color.White;
        System.Drawing.Color ColourTrack = Color.LightGray;
        System.Drawing.Color ColourSwitchTrack = Color.Yellow;
        System.Drawing.Color ColourCascadeTrack = Color.Green;
        System.Drawing.Color ColourConsist = Color.LightGray;
        System.Drawing.Color ColourConsistText = Color.Black;
        System.Drawing.Color ColourConsistArrow = Color.Green;
        System.Drawing.Color ColourBlueLightOn = Color.FromArgb(1, 121, 255);
        System.Drawing.Color ColourBlueLightOff = Color.FromArgb(192, 192, 192);
        #endregion

        #region Properties

        float PlatformLength
        {
            get
            {
                return (float)this.Platform.Length;
            }
        }

        float TotalLength
        {
            get
            {
                // The margin is added on both sides, so the platform is centred with
                // PlatformMargin of space before and after it.
                return PlatformLength + 2 * (PlatformMargin);
            }
        }

        float ComputedScale
        {
            get
            {
                // Pixels per unit length: DiagramWidth over platform length plus both margins. For
                // example, a 600-long platform with margin 200 gives 1000 / 1000 = 1 pixel per
                // unit. A zero total length yields infinity.
                return DiagramWidth / TotalLength;
            }
        }

        float platformMargin = 200;
        /// <summary>
        /// Gets or sets the amount of space (leeway) before and after the platform
        /// </summary>
        public float PlatformMargin
        {
            get
            {
                return platformMargin;
            }
            set
            {
                // A relayout and a forced redraw happen only on a real change, because every
                // layout call rebuilds TrackBounds.
                if (platformMargin != value)
                {
                    platformMargin = value;
                    // The layout must be recomputed before the redraw, since the render methods
                    // read PlatformBounds and TrackBounds.
                    LayoutStaticItems();
                    monitor.ForceRedraw();
                }
            }
        }

        internal Infrastructure.Platforms.Platform Platform
        {
            get
            {
                return monitor.Platform;
            }
        }

        internal string Station
        {
            get
            {
                return this.Platform.Station;
            }
        }

        /// <summary>
        /// Gets the list of tracks linked to this Platform
        /// </summary>
        List<RenviRen.Infrastructure.Track> PlatformTracks
        {
            get
            {
                if (platformTracks == null)
                {
                    // The tracks are copied into a new list so that EnsureOrder can reverse it
                    // without touching the platform's own collection. The list is built once and
                    // cached, so later changes to ConstituentTracks are not seen.
                    platformTracks = new List<RenviRen.Infrastructure.Track>(this.Platform.ConstituentTracks);
                    EnsureOrder(platformTracks);
                }
                return platformTracks;
            }
        }

        /// <summary>
        /// Ensures the order in which the specified list appears
        /// </summary>
        /// <param name="platformTracks">Platform Tracks</param>
        void EnsureOrder(List<RenviRen.Infrastructure.Track> platformTracks)
        {
            if (platformTracks.Count > 1)
            {
                bool ok = false;
                for (int i = 0; i < platformTracks.Count - 1; i++)
                {
                    // The order is judged from the first consecutive pair whose track exists in
                    // the network. The list is reversed when the next track in line is found to
                    // the left.
                    if (simulation.network.Exists("T" + platformTracks[i]))
                    {
                        Infrastructure.Track rightTrack =
                            simulation.network.NextTrack(platformTracks[i], Direction.Right);
                        Infrastructure.Track leftTrack =
                            simulation.network.NextTrack(platformTracks[i], Direction.Left);

                        if (rightTrack == platformTracks[i + 1])
                        {
                            // this means that the order of the tracks is correct.
                            ok = true;
                        }
                        else if (leftTrack == platformTracks[i + 1])
                        {
                            // the list needs to be reversed.
                            platformTracks.Reverse();
                            ok = true;
                            // After a reversal the scan stops, because the indices now refer to
                            // the reversed list.
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        #region Constructor and event handling

        PlatformMonitor monitor;
        List<RenviRen.Infrastructure.Track> platformTracks;

        System.Drawing.Bitmap DiagramImage;

        System.Drawing.RectangleF PlatformBounds;
        Dictionary<RenviRen.Infrastructure.Track, RectangleF> TrackBounds =
            new Dictionary<RenviRen.Infrastructure.Track, RectangleF>();
        Dictionary<Vehicles.Consist, List<TrainBoundInfo>> TrainBounds =
            new Dictionary<Vehicles.Consist, List<TrainBoundInfo>>();

        RenviRen.Simulation.Sim simulation;

        /// <summary>
        /// Initializes a new instance of the TrackVisualiserControl class
        /// </summary>
        /// <param name="monitor">PlatofmrMonitor object used to monitor the platform</param>
        /// <param name="simulation">Link to the simulation</param>
        public TrackVisualiserControl(
            PlatformMonitor monitor,
            RenviRen.Simulation.Sim simulation
            )
        {
            InitializeComponent();

            this.monitor = monitor;
            this.monitor.OnPlatformChanged += new PlatformMonitorChanged(monitor_OnPlatformChanged);

            this.simulation = simulation;
            this.Width = DiagramWidth + MarginLeft + MarginRight;
            this.Height = DiagramHeight + MarginTop + MarginBottom;

            this.canvas.Location = new Point(MarginLeft, MarginTop);
            this.canvas.Size = new Size(DiagramWidth, DiagramHeight);
            this.DiagramImage = new Bitmap(DiagramWidth, DiagramHeight);
            this.canvas.Image = this.DiagramImage;

            // The Station Diagram is generated in two separate shots.
            // The first shot just computes and renders the static parts - the ones that change very little.
            // These are the platform on which passengers board and alight the trains,
            // and the individual tracks that lead into and away from this platform.

            // However, albeit the fact that they do not change location at all as long as the enclosing
            // form(s) or control(s) are not resized, they do change some attributes (colours) relatively
            // quickly so they must be re-rendered once in a while. It is up to the programmer to decide
            // what constitutes "once in a while".

            // The second shot encompasses the computations to render the dynamic portion.
            // These include consists (trains) and aspects shown by the signals

            LayoutStaticItems();            // to place the platform and tracks appropriately
            // The layout has already filled TrackBounds and PlatformBounds before this call.
            // ForceRedraw depends on that, since RenderTracks indexes TrackBounds by track.
            monitor.ForceRedraw();      // this will cause both first and second shots to be done
        }

        #endregion

        /// <summary>
        /// Invoked when the platform contents change
        /// </summary>
        /// <param name="sender">Object that calls this</param>
        /// <param name="e">PlatformMonitorChangedEventArgs object.</param>
        void monitor_OnPlatformChanged(PlatformMonitor sender, PlatformMonitorChangedEventArgs e)
        {
            // But first, we will have to discover the nature of the change in the platform components.
            // We already have that information in the second parameter:
            // PlatformMonitorChangeKind.Static implies that we have to redraw the static bits again.
            // PlatformMonitorChangeKind.Network implies that we have to redraw the tracks.
            // PlatformMonitorChangeKind.Traffic implies that we have to re-compute the list of
            // trains on the platform, but that's it; the entire thing will be redrawn anyway.

            using (Graphics g = Graphics.FromImage(DiagramImage))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                g.SmoothingMode = SmoothingMode.HighQuality;

                // The flags are tested independently, so one event may trigger any combination.
                // They are applied in the order static, tracks, traffic, so trains are painted
                // last, over everything else.
                if ((e.Changed & PlatformMonitorChangeKind.Static) == PlatformMonitorChangeKind.Static)
                {
                    RenderStatic(g);
                }

                if ((e.Changed & PlatformMonitorChangeKind.Network) == PlatformMonitorChangeKind.Network)
                {
                    RenderTracks(g);
                }

                if ((e.Changed & PlatformMonitorChangeKind.Traffic) == PlatformMonitorChangeKind.Traffic)
                {
                    // Bounds must be recomputed before rendering, because RenderConsists only
                    // reads TrainBounds.
                    ComputeConsists(e.Consists);
                    RenderConsists(g);
                }
            }
        }

        /// <summary>
        /// Render the consists (trains) at the platform
        /// </summary>
        /// <param name="g">Graphics object to render upon</param>
        void RenderConsists(Graphics g)
        {
            System.Drawing.RectangleF boundaries;

            // clear the area in which consists (trains) will be displayed.
            using (SolidBrush b = new SolidBrush(ColourBackground))
            {
                float left = 0, height = ConsistHeightPercent * DiagramHeight, width = DiagramWidth, top = 0;
                if (Platform.VisualOrientation == RenviRen.Infrastructure.Platforms.Platform.Orientation.Below)
                {
                    // The consist band sits beyond the track band, on the side away from the
                    // platform. With the platform below and DiagramHeight 140, the platform top is
                    // 105, and the band spans 105 − 84 − 21 = 0 to 21.
                    top = PlatformBounds.Top - (PlatformTrackHeightSpacePercent + TrackHeightPercent + TrackConsistHeightSpacePercent) * DiagramHeight - height;
                }
                else
                {
                    // With the platform above, the band starts at 35 + 84 = 119 and is 21 high,
                    // ending exactly at the 140 bottom edge.
                    top = PlatformBounds.Bottom + (PlatformTrackHeightSpacePercent + TrackHeightPercent + TrackConsistHeightSpacePercent) * DiagramHeight;
                }

                boundaries = new RectangleF(left, top, width, height);
                g.FillRectangle(b, boundaries);
            }

            if (TrainBounds.Count > 0)
            {
                Dictionary<Vehicles.Consist, List<TrainBoundInfo>>.Enumerator consists = this.TrainBounds.GetEnumerator();
                using (SolidBrush trainBrush = new SolidBrush(ColourConsist))
                {
                    using (SolidBrush arrowBrush = new SolidBrush(ColourConsistArrow))
                    {
                        using (SolidBrush trainTextBrush = new SolidBrush(ColourConsistText))
                        {
                            while (consists.MoveNext())
                            {
                                if (consists.Current.Value.Count > 0)
                                {
                                    // Font size follows the height of the consist's first block.
                                    // All blocks of one consist share the same top and bottom, so
                                    // one font serves them all.
                                    using (Font trainFont = new Font(FontFamily.GenericSansSerif, consists.Current.Value[0].Height * this.ConsistFontTextHeight))
                                    {
                                        foreach (TrainBoundInfo trainBound in consists.Current.Value)
                                        {
                                            // The rectangle is inset by 1 pixel at top and bottom,
                                            // so adjacent rows never touch the cleared band edges.
                                            RectangleF rect = new RectangleF(trainBound.Left, trainBound.Top + 1, trainBound.Width, trainBound.Height - 2);
                                            // Blocks 5 pixels wide or less get no body, because
                                            // the 5-pixel corner arcs in DrawTrainSegment need at
                                            // least that much room. The ID text and arrow are
                                            // still checked separately.
                                            if (rect.Width > 5)
                                            {
                                                // First draw the train as a rectangle.
                                                DrawTrainSegment(g, trainBrush, rect, trainBound.JaggedLeft, trainBound.JaggedRight);
                                            }

                                            // Next, write the ID of the consist within it
                                            SizeF textSize = g.MeasureString(consists.Current.Key.ID, trainFont);
                                            // The ID is written only when the segment leaves 10
                                            // pixels of slack on each side of the text. Otherwise
                                            // the block is drawn unlabelled.
                                            if (rect.Width > textSize.Width + 20)
                                            {
                                                g.DrawStringAligned(consists.Current.Key.ID, trainFont, trainTextBrush, rect.Left + rect.Width / 2, rect.Top + rect.Height / 2, GraphicsExtension.Alignment.Center);
                                            }

                                            // And now, if the consist is not jagged, draw an arrow head to indicate
                                            // its direction
                                            bool ArrowShow = false;
                                            PointF[] ArrowHead = new PointF[3];
                                            // Arrow depth is Height * cos(60°), i.e. half the
                                            // block height. With a block 21 high after the 1-pixel
                                            // insets that gives an arrow 10.5 deep.
                                            float ArrowLength = trainBound.Height * (float)Math.Cos(1.0471975511965976);
                                            if (consists.Current.Key.CurrentDirection == Vehicles.Direction.Left)
                                            {
                                                if (!trainBound.JaggedLeft)
                                                {
                                                    ArrowHead[0] = new PointF(ArrowLength + rect.Left, rect.Top);
                                                    ArrowHead[1] = new PointF(ArrowLength + rect.Left, rect.Bottom);
                                                    ArrowHead[2] = new PointF(rect.Left, rect.Top + rect.Height / 2);
                                                    ArrowShow = true;
                                                }
                                            }
                                            else
                                            {
                                                if (!trainBound.JaggedRight)
                                                {
                                                    ArrowHead[0] = new PointF(rect.Right - ArrowLength, rect.Top);
                                                    ArrowHead[1] = new PointF(rect.Right - ArrowLength, rect.Bottom);
                                                    ArrowHead[2] = new PointF(rect.Right, rect.Top + rect.Height / 2);
                                                    ArrowShow = true;
                                                }
                                            }

                                            // The arrow is drawn only when the block is wider than
                                            // its depth, so a very short segment shows no arrow.
                                            if (ArrowShow && rect.Width > ArrowLength)
                                            {
                                                g.FillPolygon(arrowBrush, ArrowHead);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Now save the changes
            Rectangle invalidRect = Rectangle.Ceiling(boundaries);
            // The area is grown by 2 pixels each side so that antialiased edges at the band border
            // are repainted too.
            invalidRect.Inflate(2, 2);
            canvas.Invalidate(invalidRect);
        }

        /// <summary>
        /// Draws a segment of the train
        /// </summary>
        /// <param name="g">Graphics object to use</param>
        /// <param name="b">Brush to use</param>
        /// <param name="rect">Rectangle bounds of train segment</param>
        /// <param name="jaggedLeft">True if the segment is jagged on the left-hand-side</param>
        /// <param name="jaggedRight">True if the segment is jagged on the 
        /// right-hand-side</param>
        private void DrawTrainSegment(Graphics g, SolidBrush b, RectangleF rect,
            bool jaggedLeft, bool jaggedRight)
        {
            float Corner = 5;
            float Jaggedness = 3;
            float areaLeft = rect.X;
            float areaTop = rect.Y;
            float areaWidth = rect.Width;
            float areaHeight = rect.Height;

            float areaRight = areaLeft + areaWidth;
            float areaBottom = areaTop + areaHeight;

            float innerTop = areaTop + Corner;
            float innerLeft = areaLeft + Corner;
            float innerRight = areaRight - Corner;
            float innerBottom = areaBottom - Corner;

            float diameter = Corner * 2;
            // These are the x and y positions of the right and bottom corner arcs, each one
            // diameter in from the far edge. They are used as arc origins, not as sizes.
            float innerWidth = areaRight - diameter;
            float innerHeight = areaBottom - diameter;

            GraphicsPath path = new GraphicsPath();
            path.StartFigure();
            path.AddLine(innerLeft, areaTop, innerRight, areaTop);
            if (!jaggedRight)
            {
                path.AddArc(innerWidth, areaTop, diameter, diameter, 270, 90);
                path.AddLine(areaRight, innerTop, areaRight, innerBottom);
                path.AddArc(innerWidth, innerHeight, diameter, diameter, 0, 90);
            }
            else
            {
                path.AddLine(innerRight, areaTop, areaRight, areaTop);
                // The jagged edge zig-zags Jaggedness pixels inward at the quarter points: top, ¼
                // in, ½ out, ¾ in, bottom.
                path.AddLine(areaRight, areaTop, areaRight - Jaggedness, areaTop + areaHeight / 4);
                path.AddLine(areaRight - Jaggedness, areaTop + areaHeight / 4, areaRight, areaTop + areaHeight / 2);
                path.AddLine(areaRight, areaTop + areaHeight / 2, areaRight - Jaggedness, areaBottom - areaHeight / 4);
                path.AddLine(areaRight - Jaggedness, areaBottom - areaHeight / 4, areaRight, areaBottom);
                path.AddLine(areaRight, areaBottom, innerRight, areaBottom);
            }

            path.AddLine(innerRight, areaBottom, innerLeft, areaBottom);
            if (!jaggedLeft)
            {
                path.AddArc(areaLeft, innerHeight, diameter, diameter, 90, 90);
                path.AddLine(areaLeft, innerBottom, areaLeft, innerTop);
                path.AddArc(areaLeft, areaTop, diameter, diameter, 180, 90);
            }
            else
            {
                path.AddLine(innerLeft, areaBottom, areaLeft, areaBottom);
                path.AddLine(areaLeft, areaBottom, areaLeft + Jaggedness, areaBottom - areaHeight / 4);
                path.AddLine(areaLeft + Jaggedness, areaBottom - areaHeight / 4, areaLeft, areaBottom - areaHeight / 2);
                path.AddLine(areaLeft, areaBottom - areaHeight / 2, areaLeft + Jaggedness, areaTop + areaHeight / 4);
                path.AddLine(areaLeft + Jaggedness, areaTop + areaHeight / 4, areaLeft, areaTop);
                path.AddLine(areaLeft, areaTop, innerLeft, areaTop);
            }

            path.CloseFigure();

            // The bounding box is blacked out first, so the jagged notches and rounded corners
            // show background instead of the previous drawing.
            g.FillRectangle(Brushes.Black, rect);
            g.FillPath(b, path);
        }

        /// <summary>
        /// Renders a consist jagged on its right hand side
        /// </summary>
        /// <param name="rect">Rectangle bound of consist</param>
        /// <param name="g">Graphics object to render it upon</param>
        /// <param name="b">Brush to use</param>
        private void DrawJaggedRight(RectangleF rect, Graphics g, SolidBrush b)
        {
            PointF[] triangle = new PointF[7];

            g.FillRectangle(Brushes.Black, rect);

            triangle[0] = new PointF(rect.Right, rect.Top);
            triangle[1] = new PointF(rect.Left, rect.Top);
            triangle[2] = new PointF(rect.Left, rect.Bottom);
            triangle[3] = new PointF(rect.Right, rect.Bottom);
            triangle[4] = new PointF(rect.Right - 5, rect.Bottom - rect.Height / 4);
            triangle[5] = new PointF(rect.Right, rect.Bottom - rect.Height / 2);
            triangle[6] = new PointF(rect.Right - 5, rect.Top + rect.Height / 4);

            g.FillPolygon(b, triangle);
        }

        /// <summary>
        /// Renders a consist jagged on its left hand side
        /// </summary>
        /// <param name="rect">Rectangle bound of consist</param>
        /// <param name="g">Graphics object to render it upon</param>
        /// <param name="b">Brush to use</param>
        private void DrawJaggedLeft(RectangleF rect, Graphics g, SolidBrush b)
        {
            PointF[] triangle = new PointF[7];

            g.FillRectangle(Brushes.Black, rect);

            triangle[0] = new PointF(rect.X, rect.Y);
            triangle[1] = new PointF(rect.Right, rect.Top);
            triangle[2] = new PointF(rect.Right, rect.Bottom);
            triangle[3] = new PointF(rect.X, rect.Bottom);
            triangle[4] = new PointF(rect.X + 5, rect.Bottom - rect.Height / 4);
            triangle[5] = new PointF(rect.X, rect.Bottom - rect.Height / 2);
            triangle[6] = new PointF(rect.X + 5, rect.Top + rect.Height / 4);

            g.FillPolygon(b, triangle);
        }

        /// <summary>
        /// (Re)render the static portions of the diagram
        /// </summary>
        /// <param name="g">Graphics object used to render stuff upon</param>
        void RenderStatic(Graphics g)
        {
            RenderPlatform(g);
        }

        /// <summary>
        /// Render all the tracks that constitute this platform
        /// </summary>
        /// <param name="g">Graphics object to render upon</param>
        void RenderTracks(Graphics g)
        {
            using (SolidBrush textBrush = new SolidBrush(System.Drawing.Color.White))
            {
                using (SolidBrush backBrush = new SolidBrush(ColourBackground))
                {
                    using (Font trackFont = new System.Drawing.Font(FontFamily.GenericSansSerif, 10))
                    {
                        for (int i = 0; i < PlatformTracks.Count; i++)
                        {
                            RenviRen.Infrastructure.Track track = this.PlatformTracks[i];

                            // clear the track's rendering area, and some space below it.
                            RectangleF clearbounds = TrackBounds[track];
                            RectangleF cleared = new RectangleF(clearbounds.Location, this.TrackBounds[track].Size);
                            // The cleared area reaches 15 pixels beyond the track above and below,
                            // because the indicator arms, stop-marker labels and track name are
                            // drawn there.
                            cleared.Inflate(0, 15);
                            g.FillRectangle(backBrush, cleared);

                            // Compute here, to simplify
                            RectangleF bounds = TrackBounds[track];
                            Color trackColour = System.Drawing.Color.White;
                            if (track.linksToSwitches != null
                                && track.linksToSwitches.Length > 0)
                            {
                                trackColour = ColourSwitchTrack;
                            }

                            // Cascade colouring is checked after switch colouring, so it wins when
                            // a track has both.
                            if (track.CascadeDirection != Direction.Neutral)
                            {
                                trackColour = ColourCascadeTrack;
                            }

                            using (Pen trackPen = new Pen(trackColour))
                            {
                                PointF LeftPoint = new PointF(bounds.Left, bounds.Top + bounds.Height / 2);
                                PointF RightPoint = new PointF(bounds.Right, bounds.Top + bounds.Height / 2);

                                // For a leftward cascade the line is drawn right to left, so the
                                // end cap arrow points left.
                                if (track.CascadeDirection == Direction.Left)
                                {
                                    // swap the two points around
                                    PointF temp = LeftPoint;
                                    LeftPoint = RightPoint;
                                    RightPoint = temp;
                                }

                                if (track.CascadeDirection != Direction.Neutral)
                                {
                                    trackPen.CustomEndCap = new AdjustableArrowCap(6, 8);
                                }

                                // draw horizontal line (track)
                                trackPen.Width = 2;
                                g.DrawLine(trackPen, LeftPoint, RightPoint);
                                string trackname = "--";
                                trackname = string.Format("{0}",
                                    this.simulation.TrackAliases.GetBestAlias(track));
                                SizeF trackNameSize = g.MeasureString("A", trackFont);

                                // The track text is written above the track line.
                                RectangleF trackNameDrawingSize = bounds;
                                // A track starting off-canvas has its name drawn at x = 5 so the
                                // label stays visible.
                                if (trackNameDrawingSize.X < 0)
                                {
                                    trackNameDrawingSize.X = 5;
                                }
                                g.DrawString(trackname, trackFont, textBrush, new PointF(trackNameDrawingSize.Left, trackNameDrawingSize.Top + bounds.Height / 2 - trackNameSize.Height));
                                // The points are drawn here and again in the second loop. The
                                // second pass paints them over the next track's clearing, whose
                                // inflated area can overlap markers near the boundary.
                                DrawInterestingPoints(g, track, this.TrackBounds[track]);
                            }

                            // draw vertical lines at beginning and end
                            using (Pen trackEndsPen = new Pen(System.Drawing.Color.White))
                            {
                                float trackMidLeft = bounds.Top + bounds.Height / 2;
                                float trackMidRight = bounds.Height / 4;
                                g.DrawLine(trackEndsPen, new PointF(bounds.Left, trackMidLeft - trackMidRight), new PointF(bounds.Left, trackMidLeft + trackMidRight));
                                // Every track draws a tick at its left end. Only the last one adds
                                // the right-end tick, so shared boundaries are not drawn twice.
                                if (i == this.PlatformTracks.Count - 1)
                                {
                                    g.DrawLine(trackEndsPen, new PointF(bounds.Right, trackMidLeft - trackMidRight), new PointF(bounds.Right, trackMidLeft + trackMidRight));
                                }
                            }
                        }

                        // draw the interesting points:
                        // - points from which the trains can access the platform
                        // - the train marker (showing how long a train can be at most
                        //   for it to fit to the platform)
                        for (int i = 0; i < PlatformTracks.Count; i++)
                        {
                            DrawInterestingPoints(g, PlatformTracks[i], this.TrackBounds[PlatformTracks[i]]);
                        }

                        // invalidate the regions that we have redrawn
                        foreach (RectangleF rect in this.TrackBounds.Values)
                        {
                            RectangleF invalidrect = new RectangleF(rect.Location, rect.Size);
                            invalidrect.Inflate(0, 15);
                            this.canvas.Invalidate(Rectangle.Ceiling(invalidrect));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws points of interest on a track
        /// </summary>
        /// <param name="g">Graphics object to render it upon</param>
        /// <param name="t">Track to draw points of interest for </param>
        /// <param name="rect">Rectangle the track is drawn into (boundaries)</param>
        void DrawInterestingPoints(Graphics g, RenviRen.Infrastructure.Track t,
            RectangleF rect)
        {
            // points from which the drivers can access the perrons:
            using (Pen p = new Pen(ColourTrack))
            {
                foreach (RenviRen.UI.Buttons.PlatformStopButton btn in simulation.PlatformStopButtons)
                {
                    if (btn.Track == t)
                    {
                        DrawBlueLight(g, p, t, rect, btn);
                    }
                }

                for (int i = 0; i < t.PlatformStopMarkers.Count; i++)
                {
                    DrawStopMarker(g, p, rect, t.PlatformStopMarkers[i]);
                }
            }
        }

        /// <summary>
        /// Draws a stop marker for a platform
        /// </summary>
        /// <param name="g">Graphics object to render it upon</param>
        /// <param name="p">Pen to use</param>
        /// <param name="rect">Rectangle bounding marker</param>
        /// <param name="item">Stop marker in question</param>
        void DrawStopMarker(Graphics g, Pen p, RectangleF rect, Infrastructure.Platforms.PlatformStopMarkerItem item)
        {
            using (Font tinyFont = new Font(FontFamily.GenericSansSerif, 7))
            {
                using (Font bigFont = new Font(FontFamily.GenericSansSerif, 14))
                {
                    using (SolidBrush b = new SolidBrush(this.ColourTrack))
                    {
                        if (item.Direction == Vehicles.Direction.Right)
                        {
                            PointF arrow = DrawIndicatorArm(g, p, Vehicles.Direction.Right, rect, item.stopPointFromLeft * ComputedScale, 0.6f);
                            RectangleF marker = RectangleF.FromLTRB(
                                arrow.X,
                                arrow.Y - this.STOPMARKER_SZ / 2,
                                arrow.X + this.STOPMARKER_SZ,
                                arrow.Y + this.STOPMARKER_SZ / 2);
                            g.DrawRectangle(p, marker.X, marker.Y, marker.Width, marker.Height);
                            string text = string.Format("{0}", item.DisplayTrainLength);
                            Font markerFont = tinyFont;
                            // An infinite length is written in the larger font, so the single
                            // symbol reads at the same visual weight as the numbers.
                            if (text == "∞")
                            {
                                markerFont = bigFont;
                            }
                            g.DrawStringAligned(text, markerFont, b, arrow.X, marker.Bottom, GraphicsExtension.Alignment.TopCenter);
                        }
                        else
                        {
                            PointF arrow = DrawIndicatorArm(g, p, Vehicles.Direction.Left, rect, item.stopPointFromLeft * ComputedScale, 0.6f);
                            RectangleF marker = RectangleF.FromLTRB(
                                arrow.X - this.STOPMARKER_SZ,
                                arrow.Y - this.STOPMARKER_SZ / 2,
                                arrow.X,
                                arrow.Y + this.STOPMARKER_SZ / 2);
                            g.DrawRectangle(p, marker.X, marker.Y, marker.Width, marker.Height);
                            string text = string.Format("{0}", item.DisplayTrainLength);
                            Font markerFont = tinyFont;
                            if (text == "∞")
                            {
                                markerFont = bigFont;
                            }
                            g.DrawStringAligned(text, markerFont, b, arrow.X, marker.Top, GraphicsExtension.Alignment.TopRight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a blue light the way it'd appear on a warden
        /// </summary>
        /// <param name="g">Graphics object to draw it upon</param>
        /// <param name="p">Pen to use</param>
        /// <param name="t">Track object representing the perron on which to render it</param>
        /// <param name="rect">Rectangle indicating the boundaries of the track</param>
        /// <param name="button">PlatformStopButton representing the button whose
        /// blue light we ought to draw</param>
        void DrawBlueLight(Graphics g, Pen p, RenviRen.Infrastructure.Track t,
            RectangleF rect, RenviRen.UI.Buttons.PlatformStopButton button)
        {
            // draw some nice blue light
            Color BlueLightColor = ColourBlueLightOff;
            if (button.Lit)
            {
                BlueLightColor = ColourBlueLightOn;
            }

            using (SolidBrush b = new SolidBrush(BlueLightColor))
            {
                if (button.ValidDirection == Direction.Right)
                {
                    // Blue lights use a full-height arm (1) while stop markers use 0.6, so the two
                    // never overlap at the same position.
                    PointF btn = DrawIndicatorArm(g, p, Vehicles.Direction.Right, rect, button.DistanceFromLeft * ComputedScale, 1);

                    RectangleF blueLight = RectangleF.FromLTRB(
                        btn.X,
                        btn.Y - this.BLUELIGHT_SZ / 2,
                        btn.X + this.BLUELIGHT_SZ,
                        btn.Y + this.BLUELIGHT_SZ / 2);

                    g.FillEllipse(b, blueLight);
                }
                else
                {
                    PointF btn = DrawIndicatorArm(g, p, Vehicles.Direction.Left, rect, button.DistanceFromLeft * ComputedScale, 1);

                    RectangleF blueLight = RectangleF.FromLTRB(
                        btn.X - this.BLUELIGHT_SZ,
                        btn.Y - this.BLUELIGHT_SZ / 2,
                        btn.X,
                        btn.Y + this.BLUELIGHT_SZ / 2);

                    g.FillEllipse(b, blueLight);
                }
            }
        }

        /// <summary>
        /// Draws an arm with an arrow head at here for purposes of indicator display
        /// </summary>
        /// <param name="g">Graphics object to draw it upon</param>
        /// <param name="p">Pen to use</param>
        /// <param name="direction">Direction in which the arrow should point</param>
        /// <param name="rect">Rectangle indicating the dimension of the track</param>
        /// <param name="distFromLeft">Distance in px from the left side of the track</param>
        /// <param name="heightPercent">How high the arm should be in comparison with the track</param>
        /// <returns>The end point of the arm</returns>
        private PointF DrawIndicatorArm(Graphics g, Pen p, Vehicles.Direction direction,
            RectangleF rect, float distFromLeft, float heightPercent)
        {
            PointF tail;

            PointF start = new PointF(rect.Left + distFromLeft, rect.Top + rect.Height / 2);
            if (direction == Vehicles.Direction.Right)
            {                
                // A right-facing arm drops below the centre line by heightPercent of half the
                // track height. For example, 0.6 on a 49-high track gives about 14.7 pixels. The
                // 5-pixel tail points right.
                PointF bottom = new PointF(start.X, rect.Bottom - rect.Height / 2 + rect.Height * heightPercent / 2);
                tail = new PointF(bottom.X + 5, bottom.Y);
                g.DrawLine(p, start, bottom);
                g.DrawLine(p, bottom, tail);
            }
            else
            {                
                // A left-facing arm rises above the centre line by the same amount, with its tail
                // pointing left. Left and right items therefore sit on opposite sides of the
                // track.
                PointF top = new PointF(start.X, rect.Top + rect.Height / 2 - rect.Height * heightPercent / 2);
                tail = new PointF(top.X - 5, top.Y);
                g.DrawLine(p, start, top);
                g.DrawLine(p, top, tail);
            }
            return tail;
        }

        /// <summary>
        /// Render the platform body
        /// </summary>
        /// <param name="g">Graphics object used to display contents of platform with</param>
        void RenderPlatform(Graphics g)
        {
            using (SolidBrush b = new SolidBrush(ColourPlatform))
            {
                using (SolidBrush textBrush = new SolidBrush(ColourPlatformText))
                {
                    using (Font f = new Font(FontFamily.GenericSansSerif, PlatformBounds.Height * this.PlatformFontTextHeight))
                    {
                        // Timetable stops get no filled body, only the platform number.
                        if (!Platform.IsTimeTableStop)
                        {
                            g.FillRectangle(b, PlatformBounds);
                        }
                        g.DrawStringAligned(Platform.Number, f, textBrush,
                            PlatformBounds.Left + PlatformBounds.Width / 2,
                            PlatformBounds.Top + PlatformBounds.Height / 2, GraphicsExtension.Alignment.Center);
                    }
                }
            }
        }

        /// <summary>
        /// Configure the way boxes should be placed
        /// </summary>
        void LayoutStaticItems()
        {
            float PlatformHeight = DiagramHeight * PlatformHeightPercent;
            float PlatformWidth = PlatformLength * ComputedScale;
            float X_PlatformImageStart = PlatformMargin * ComputedScale;
            float Y_PlatformImageStart;
            if (Platform.VisualOrientation == RenviRen.Infrastructure.Platforms.Platform.Orientation.Below)
            {
                // The platform is drawn at the bottom or top edge. The track and consist bands
                // stack away from it toward the other edge.
                Y_PlatformImageStart = DiagramHeight - PlatformHeight;
            }
            else
            {
                Y_PlatformImageStart = 0;
            }
            this.PlatformBounds = new RectangleF(
                X_PlatformImageStart,
                Y_PlatformImageStart,
                PlatformWidth,
                PlatformHeight);

            // Now compute the track bounds for each track in the platform
            this.TrackBounds.Clear();
            // The first track starts DistanceSignalLeft (scaled) before the platform's left edge,
            // and the tracks are laid end to end from there. A track can therefore start at a
            // negative X when the distance exceeds the margin.
            float x = PlatformBounds.Left - Platform.DistanceSignalLeft * ComputedScale;
            for (int i = 0; i < this.PlatformTracks.Count; i++)
            {
                RenviRen.Infrastructure.Track track = this.PlatformTracks[i];
                float width = track.Length * ComputedScale;
                float height = TrackHeightPercent * DiagramHeight;
                float left = x;
                float top = 0;
                if (Platform.VisualOrientation == RenviRen.Infrastructure.Platforms.Platform.Orientation.Below)
                {
                    top = PlatformBounds.Top - DiagramHeight * PlatformTrackHeightSpacePercent - height;
                }
                else
                {
                    top = PlatformBounds.Bottom + DiagramHeight * PlatformTrackHeightSpacePercent;
                }
                RectangleF trBound = new RectangleF(left, top, width, height);

                // Compute the bounds information needed to render consists, etc.
                this.TrackBounds.Add(track, trBound);
                // x advances by the scaled track length, so the tracks abut with no gaps. This
                // relies on PlatformTracks already being in left-to-right order.
                x += track.Length * ComputedScale;
            }
        }

        /// <summary>
        /// Computes the bounds of the specified consists
        /// </summary>
        /// <param name="consists">Consist objects</param>
        void ComputeConsists(List<Vehicles.Consist> consists)
        {
            // TrainBounds is rebuilt on every call, so a consist that left the platform loses its
            // earlier entry.
            TrainBounds.Clear();
            foreach (Vehicles.Consist train in consists)
            {
                // Only live consists with at least one of their end tracks among the platform
                // tracks get bounds.
                if (!train.Terminated && train.On.Count > 0 &&
                    (TrackBounds.ContainsKey(train.On.Last) ||
                    TrackBounds.ContainsKey(train.On.First)))
                {
                    float top = 0;
                    float bottom = 0;
                    if (Platform.VisualOrientation == RenviRen.Infrastructure.Platforms.Platform.Orientation.Below)
                    {
                        // These coordinates must match the band cleared in RenderConsists.
                        // Otherwise old train images would be left behind.
                        bottom = PlatformBounds.Top - (PlatformTrackHeightSpacePercent + TrackHeightPercent + TrackConsistHeightSpacePercent) * DiagramHeight;
                        top = bottom - ConsistHeightPercent * DiagramHeight;
                    }
                    else
                    {
                        top = PlatformBounds.Bottom + (PlatformTrackHeightSpacePercent + TrackHeightPercent + TrackConsistHeightSpacePercent) * DiagramHeight;
                        bottom = top + ConsistHeightPercent * DiagramHeight;
                    }

                    ComputeTrainBounds(train, bottom, top);
                }
            }
        }

        /// <summary>
        /// Compute the bounds inside which a train (consist) should be drawn
        /// </summary>
        /// <param name="c">Consist whose bounds are computed</param>
        /// <param name="bottom">Bottom coordinate of the consist area</param>
        /// <param name="top">Top coordinate of the consist area</param>
        /// <remarks>If the consist occupies multiple tracks in the platform, this method
        /// stores a list of bounding rectangles. Else, the "list" will contain exactyl one
        /// rectangle (just to simplify multiple-track consist rendering).</remarks>
        void ComputeTrainBounds(Vehicles.Consist c, float bottom, float top)
        {
            // since the consist could have changed location, or maybe even at a totally different platform, we
            // have to recompute all of its places on the platform.
            if (!TrainBounds.ContainsKey(c))
                TrainBounds.Add(c, new List<TrainBoundInfo>());

            // The list is cleared rather than appended to. A consist that moved, or is now only
            // partly on the platform, must not keep stale rectangles.
            TrainBounds[c].Clear();
            float left = 0, right = 0;
            Vehicles.ConsistQueue queue = new Vehicles.ConsistQueue();
            queue.Enqueue(c.On);
            if (c.CurrentDirection == Vehicles.Direction.Left)
            {
                // GetAdjacentTracks expects the tracks in left-to-right order. A left-moving
                // consist lists them front-first, so its order is reversed here.
                queue.Reverse();
            }

            List<Vehicles.ConsistQueue> queues = Vehicles.ConsistQueue.GetAdjacentTracks(
                queue, new List<RenviRen.Infrastructure.Track>(
                    this.Platform.ConstituentTracks));


            foreach (Vehicles.ConsistQueue txlist in queues)
            {
                // Each adjacent run of tracks spans from the left edge of its first track to the
                // right edge of its last. The ends are then trimmed by the consist's distances
                // where the consist actually ends inside this run.
                RectangleF bounds = TrackBounds[txlist.First];
                left = bounds.Left;
                right = TrackBounds[txlist.Last].Right;
                bool leftJagged = false;
                bool rightJagged = false;

                // We have to Jag up the rectangle, if the train is not fully inside this platform
                // because in that case, it seems that the left and right coordinates are clipped

                if (c.CurrentDirection == Vehicles.Direction.Right)
                {
                    // Moving right, the front of the train is on On.Last. If that track ends this
                    // run, the right edge is pulled back by DistanceInFront. Otherwise the train
                    // continues past the run, and the edge is drawn jagged.
                    if (c.On.Last == txlist.Last)
                    {
                        right -= (float)c.DistanceInFront * ComputedScale;
                    }
                    else
                    {
                        rightJagged = true;
                    }

                    // The rear is on On.First. If it starts this run, the left edge moves in by
                    // Distance. Otherwise the train extends beyond the run to the left.
                    if (c.On.First == txlist.First)
                    {
                        left += (float)c.Distance * ComputedScale;
                    }
                    else
                    {
                        leftJagged = true;
                    }
                }
                else
                {
                    // Moving left, the queue was reversed, so the front (On.Last) lies at the
                    // run's first, leftmost track. The trimming therefore mirrors the right-moving
                    // case.
                    if (c.On.Last == txlist.First)
                    {
                        left += (float)c.DistanceInFront * ComputedScale;
                    }
                    else
                    {
                        leftJagged = true;
                    }

                    if (c.On.First == txlist.Last)
                    {
                        right -= (float)c.Distance * ComputedScale;
                    }
                    else
                    {
                        rightJagged = true;
                    }
                }

                TrainBounds[c].Add(new TrainBoundInfo(RectangleF.FromLTRB(left,
                    top, right, bottom), leftJagged, rightJagged));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.canvas = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // canvas
            // 
            this.canvas.Location = new System.Drawing.Point(0, 0);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(665, 318);
            this.canvas.TabIndex = 0;
            this.canvas.TabStop = false;
            // 
            // TrackVisualiserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.canvas);
            this.Name = "TrackVisualiserControl";
            this.Size = new System.Drawing.Size(688, 347);
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.PictureBox canvas;
    }
}
