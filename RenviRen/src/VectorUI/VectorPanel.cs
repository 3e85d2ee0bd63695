/*
 * Shows the simulation's track layout as a vector drawing that can be zoomed and dragged, and
 * keeps the drawing in step with the simulation. LoadGraphic reads the drawing from an XML
 * resource. Connect then pairs switches, tracks, signals, end buttons, sections and route-mode
 * groups with drawing groups by ID prefix, subscribes to their events and records hit rectangles
 * in drawing coordinates. Simulation events turn prefixed sub-group layers on or off and set
 * UpdateRequired, which redraws the visible area into the canvas bitmap at once, or after the last
 * unlock if a lock is held. Mouse input is mapped back to drawing coordinates for hit tests, and
 * after-draw callbacks paint train descriptors and violet selection frames over the groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Common.Debug;
using Common.Helpers;
using Common.VectorUI;
using Common.VectorUI.Elements;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;
using RenviRen.Properties;
using RenviRen.Simulation;
using RenviRen.UI.Buttons;
using Group = Common.VectorUI.Group;

namespace RenviRen.VectorUI
{
    public class VectorPanel : Form
    {
        /// <summary>
        /// The zoom limits are checked before each step, not after it, so the scale can pass a
        /// limit by one step. For example, at 5.7 one zoom-in by 1.1 gives 6.27.
        /// </summary>
        private const float MAXZOOM = 5.75f;
        private const float MINZOOM = 0.2f;
        /// <summary>
        /// Fraction added or removed per wheel notch of 120 delta units. One notch up multiplies
        /// the scale by 1.1 and one notch down multiplies it by 0.9.
        /// </summary>
        private const float ZOOMSTEP = 0.1f;
        private const float DEFAULTSCALE = 1.0f;
        private const float PRIMARY_SCALE_FACTOR = 1.0f;

        private int renderNumber;

        /// <summary>
        /// Its DoWork renders, and its completion handler starts another run while an update is
        /// still pending.
        /// </summary>
        private BackgroundWorker renderingWorker;

        private Sim simulation;
        private VectorGraphic graphic;

        /// <summary>
        /// Cursors built from image resources with the hotspot at the top-left pixel.
        /// </summary>
        private readonly Cursor hand;
        private readonly Cursor grab;

        /// <summary>
        /// Each simulation object maps to its drawing group. Connect fills these indexes. The
        /// Render* methods look objects up with the indexer, so a caller must make sure the key is
        /// present.
        /// </summary>
        private readonly Dictionary<Switch, Group> switchIndex;
        private readonly Dictionary<Track, Group> trackIndex;
        private readonly Dictionary<Signal, Group> signalIndex;
        private readonly Dictionary<EndButton, Group> endButtonIndex;

        /// <summary>
        /// Backing flag for UpdateRequired. It stays true only while a redraw waits for the lock to
        /// be released.
        /// </summary>
        private bool updateRequired;
        /// <summary>
        /// Nesting depth of lock requests from the simulation and from Init. Redraws are held back
        /// while it is above zero.
        /// </summary>
        private int lockCount;

        /// <summary>
        /// Drag state shared by the canvas and panel mouse handlers. Ending a drag through the
        /// Dragging property commits the pan.
        /// </summary>
        private bool dragging;
        private Point dragPoint;

        /// <summary>
        /// Lazily cached top-level groups of the drawing. Each one is found by exact ID on first
        /// use.
        /// </summary>
        private Group elementsGroup;
        private Group zoomRectsGroup;
        private Group descriptorsGroup;
        private Group staticGroup;
        private IContainer components;
        public PictureBox canvas;

        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton2;
        private ToolStripButton toolStripButton3;
        private Panel panel;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripLabel hoverTextLabel;
        private ToolStripButton toggleRealTNV;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton toggleMDI;
        /// <summary>
        /// Add and remove go to a private delegate, so subscribers receive this form when the MDI
        /// toggle button is clicked.
        /// </summary>
        public event UI.TileDrawing.Controls.ToggleMDIRequested toggleMDIRequested
        {
            add { toggleMDIRequestedHandler += value; }
            remove { toggleMDIRequestedHandler -= value; }
        }

        /// <summary>
        /// Starts as an empty lambda, so toggleMDI_Click can invoke it when nobody has subscribed.
        /// </summary>
        private UI.TileDrawing.Controls.ToggleMDIRequested toggleMDIRequestedHandler = (form) => { };

        /// <summary>
        /// Held negated: a ZoomPoint of (-x, -y) puts drawing point (x, y) at the centre of the
        /// view. CurrentViewRect and ZoomAreaButtonClick both use this rule.
        /// </summary>
        public PointF ZoomPoint { get { return graphic.ZoomPoint; } set { graphic.ZoomPoint = value; } }
        /// <summary>
        /// When true, descriptors show the real IDs of the occupying trains, and a click on a track
        /// with several trains steps through them. It is false by default.
        /// </summary>
        public bool ShowRealTrainIDs { get; set; }

        /// <summary>
        /// Named view rectangles taken from the ZOOMRECTS group by Init, plus an "ALL" entry. The
        /// empty rectangle of "ALL" is replaced by the whole drawing's bounds when its button is
        /// clicked.
        /// </summary>
        public Dictionary<string, RectangleF> ZoomAreas { get; set; }

        /// <summary>
        /// Setting true while unlocked renders at once and clears the flag again, so reads return
        /// true only while a lock is held. Setting true while locked only records the redraw.
        /// Setting the current value does nothing, so many requests made under one lock lead to a
        /// single render when the lock is released.
        /// </summary>
        private bool UpdateRequired
        {
            get
            {
                return updateRequired;
            }
            set
            {
                if (updateRequired != value)
                {
                    updateRequired = value;
                    if (!Locked && updateRequired)
                    {
                        // The flag is cleared straight after the render, so the next request
                        // counts as a change again.
                        Render(false);
                        updateRequired = false;
                    }
                }
            }
        }

        /// <summary>
        /// A drop from locked to zero flushes a pending redraw: it renders, then clears the flag.
        /// Clearing does not render again, because the UpdateRequired setter only renders on a
        /// change to true. Any other value is stored unchanged.
        /// </summary>
        private int LockCount
        {
            get
            {
                return lockCount;
            }
            set
            {
                // Only the step down to zero while locked gets special handling. Raising the
                // count, or lowering it to a value still above zero, just stores the number.
                if (Locked && value == 0)
                {
                    lockCount = 0;
                    if (UpdateRequired)
                    {
                        Render(false);
                        UpdateRequired = false;
                    }
                }
                else
                {
                    lockCount = value;
                }
            }
        }

        /// <summary>
        /// Locked means the count is strictly positive, so zero or a negative count both count as
        /// unlocked.
        /// </summary>
        private bool Locked
        {
            get { return lockCount > 0; }
        }

        /// <summary>
        /// Ending a drag turns the canvas displacement into a shift of the zoom point, redraws, and
        /// moves the canvas back to the centre. The drag therefore becomes a pan of the drawing,
        /// and the canvas itself never stays off-centre.
        /// </summary>
        public bool Dragging
        {
            get
            {
                return dragging;
            }
            set
            {
                if (dragging != value)
                {
                    dragging = value;
                    if (!dragging)
                    {
                        // Example: a panel 800 wide and a canvas 1000 wide give a centred X of
                        // -100. If the canvas was dragged to X = -40, the offset X is -60. At
                        // scale 2, ZoomPoint.X then grows by 30 drawing units.
                        Point centered = new Point((panel.Width - canvas.Width) / 2, (panel.Height - canvas.Height) / 2);
                        Point current = canvas.Location;
                        Point offset = new Point(centered.X - current.X, centered.Y - current.Y);
                        // The pixel offset is divided by Scale, a float, so the division is not
                        // done in integers and the shift is in drawing units.
                        graphic.ZoomPoint = new PointF(graphic.ZoomPoint.X - offset.X / Scale, graphic.ZoomPoint.Y - offset.Y / Scale);
                        // The bitmap is cleared in full because the whole view has moved. A
                        // partial clear would leave pixels from the old view outside the new
                        // rectangle.
                        Render(true);
                        CenterCanvas();
                    }
                }
            }
        }

        /// <summary>
        /// Position of the grab inside the canvas, in canvas pixels. The move handlers subtract it
        /// so the same canvas pixel stays under the pointer.
        /// </summary>
        public Point DragPoint
        {
            get { return dragPoint; }
            set { dragPoint = value; }
        }

        /// <summary>
        /// The order of the last four calls matters. LoadGraphic creates the graphic and the
        /// bitmap, CenterCanvas places the canvas, Connect fills the indexes and hit tables, and
        /// Init paints the first state from those indexes.
        /// </summary>
        public VectorPanel(Sim simulation, bool isMDI)
        {
            this.InitializeComponent();

            // The worker's two handlers are wired here. Only renderComplete starts a run, and it
            // does so once a run has finished.
            renderingWorker = new BackgroundWorker();
            renderingWorker.DoWork += new DoWorkEventHandler(this.renderInThread);
            renderingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.renderComplete);

            // The black background matches the colour Render uses to clear, so margins around the
            // canvas look the same as blank drawing.
            panel.BackColor = Color.Black;

            this.simulation = simulation;

            hand = CustomCursors.CreateCursor(Resources.hand, 0, 0);
            grab = CustomCursors.CreateCursor(Resources.grab, 0, 0);
            panel.Cursor = Cursors.Default;

            // The Scale property only stores the value in the scale field.
            Scale = DEFAULTSCALE;

            // Wheel events come from the form itself and are handled by panel_MouseWheel.
            MouseWheel += panel_MouseWheel;

            switchIndex = new Dictionary<Switch, Group>();
            trackIndex = new Dictionary<Track, Group>();
            signalIndex = new Dictionary<Signal, Group>();
            endButtonIndex = new Dictionary<EndButton, Group>();

            // ShowRealTrainIDs is still false here, so the toggle starts unchecked.
            toggleRealTNV.Checked = ShowRealTrainIDs;

            // The MDI flag sets the border style and sets the toggle icon and tooltip to the
            // opposite action. The tooltip text comes from the localisation table, with the given
            // English fallback.
            if (isMDI)
            {
                FormBorderStyle = FormBorderStyle.SizableToolWindow;
                toggleMDI.Image = Resources.app_nonmdi;
                toggleMDI.ToolTipText = simulation.Loc.Get(90021u, "Break out of MDI");
            }
            else
            {
                FormBorderStyle = FormBorderStyle.Sizable;
                toggleMDI.Image = Resources.app_mdi;
                toggleMDI.ToolTipText = simulation.Loc.Get(90022u, "Add to MDI");
            }

            // Sets the toggle icon to match ShowRealTrainIDs.
            SetTNVButton();

            LoadGraphic();
            CenterCanvas();
            Connect();
            Init();
        }

        /// <summary>
        /// Writes the scale field directly, then takes the zoom point from the location as given.
        /// The location therefore follows the negated ZoomPoint rule. The redraw is held back if a
        /// lock is active.
        /// </summary>
        public void SetView(float scale, Point location)
        {
            this.scale = scale;
            ZoomPoint = new PointF(location.X, location.Y);
            UpdateRequired = true;
        }

        /// <summary>
        /// Starts another background render only when an update is still pending and no lock is
        /// held. IsBusy is checked because a BackgroundWorker throws InvalidOperationException when
        /// RunWorkerAsync is called while it is still running.
        /// </summary>
        private void renderComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (UpdateRequired && !Locked && !renderingWorker.IsBusy)
            {
                renderingWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread. It logs the current render number at Critical severity, then
        /// draws into the canvas bitmap through Render.
        /// </summary>
        private void renderInThread(object sender, DoWorkEventArgs e)
        {
            simulation.Console.Write("Starting Render #" + renderNumber + "...", Severity.Critical);
            Render(false);
        }

        /// <summary>
        /// Sets the first visibility of the top-level groups, then paints the current state of each
        /// indexed switch, track and signal, then builds one toolbar button per zoom area.
        /// </summary>
        private void Init()
        {
            SetHoverText("");

            // Static and descriptor groups are shown. The zoom rectangles are hidden because only
            // their bounds are used.
            Enable("STATIC", true);
            Enable("DESCRIPTORS", true);
            Enable("ZOOMRECTS", false);

            StaticGroup.IntersectOverride = true;

            // Each RenderSwitch, RenderTrack and RenderSignal call below requests a redraw.
            // Holding a lock around the three loops collapses them into a single render when the
            // count returns to zero.
            LockCount++;

            foreach (Switch sw in simulation.switches)
            {
                // Objects that have no group in the drawing are not in the index. The Render*
                // methods would throw on them, so they are skipped.
                if (switchIndex.ContainsKey(sw))
                {
                    RenderSwitch(sw);
                }
            }

            foreach (Track trk in simulation.tracks)
            {
                if (trackIndex.ContainsKey(trk))
                {
                    RenderTrack(trk);
                }
            }

            foreach (Signal sig in simulation.signals)
            {
                if (signalIndex.ContainsKey(sig))
                {
                    RenderSignal(sig);
                }
            }

            // Releasing the lock renders once if any of the calls above requested a redraw.
            LockCount--;

            ZoomAreas = new Dictionary<string, RectangleF>();
            const bool showAllButton = true;

            if (ZoomRectsGroup != null)
            {
                if (showAllButton)
                {
                    // Special: add all view
                    ZoomAreas.Add("ALL", RectangleF.Empty);
                }

                // Only sub-groups whose ID starts with "ZR_" count, and the text after the prefix
                // becomes the key, so "ZR_NORTH" gives "NORTH". Dictionary.Add throws if two
                // groups give the same key, or if one gives "ALL".
                foreach (Group group in ZoomRectsGroup.SubGroups)
                {
                    if (!group.ID.StartsWith("ZR_")) continue;
                    var index = group.ID.Substring(3);
                    // The area's rectangle is the bounding box of the vertices of the group's own
                    // elements and of its direct sub-groups, in drawing coordinates.
                    var bounds = BoundingBox.Bounds(ComputeBounds(group));
                    ZoomAreas.Add(index, bounds);
                }
            }

            // Buttons are inserted straight after the first separator, one position further for
            // each entry, so they keep the enumeration order of ZoomAreas.
            int insertIndex = toolStrip1.Items.IndexOf(toolStripSeparator1) + 1;
            int offset = 0;
            foreach (var kvp in ZoomAreas)
            {
                CreateZoomAreaButton(kvp.Key, insertIndex + offset);
                offset++;
            }
        }

        /// <summary>
        /// The area key is stored in Tag so the click handler can look the area up again. The ALL
        /// button has no text and shows only an icon. The other buttons show the key in title case.
        /// </summary>
        private void CreateZoomAreaButton(string s, int index)
        {
            string heading = s;
            if (s == "ALL")
            {
                heading = "";
            }

            var button = new ToolStripButton(StringHelper.TitleCase(heading));
            button.AutoSize = true;
            button.Tag = s;
            button.Click += ZoomAreaButtonClick;
            if (s == "ALL")
            {
                button.Image = Resources.asterisk_green;
                button.DisplayStyle = ToolStripItemDisplayStyle.Image;
            }
            else
            {
                button.DisplayStyle = ToolStripItemDisplayStyle.Text;
            }
            toolStrip1.Items.Insert(index, button);
        }

        /// <summary>
        /// Centres the view on the middle of the area, using the negated zoom point. It then sets
        /// the window width to match the area's aspect ratio at the current client height, and
        /// picks the scale so the area's height fills that height. Example: a 400×200 area with a
        /// client height of 300 gives ratio 2, a client width of 600 and a scale of 1.5.
        /// </summary>
        private void ZoomAreaButtonClick(object sender, EventArgs e)
        {
            string index = (sender as ToolStripButton).Tag as string;
            if (ZoomAreas.ContainsKey(index))
            {
                RectangleF bounds = ZoomAreas[index];
                if (index == "ALL")
                {
                    // ALL stands for the bounds of the whole drawing rather than a stored
                    // rectangle.
                    bounds = graphic.Bounds;
                }
                graphic.ZoomPoint = new PointF(-(bounds.X + (bounds.Width / 2f)), -(bounds.Y + (bounds.Height / 2f)));
                float ratio = bounds.Width / bounds.Height;
                float width = this.ClientSize.Height * ratio;
                // Width is rounded to whole pixels while the height stays unchanged, so only the
                // horizontal size of the form changes.
                ClientSize = new Size((int) System.Math.Round(width, 0), ClientSize.Height);
                Scale = ClientSize.Height / bounds.Height;
                UpdateRequired = true;
            }
        }

        private void SetHoverText(string p)
        {
            hoverTextLabel.Text = p;
        }

        /// <summary>
        /// Looks up a top-level group by exact ID and sets its visibility. A name that is not in
        /// the drawing is ignored.
        /// </summary>
        private void Enable(string groupName, bool value)
        {
            Group group = graphic.Groups.Find(g => g.ID == groupName);
            if (group != null)
            {
                group.Visible = value;
            }
        }

        ~VectorPanel()
        {
        }

        /// <summary>
        /// Scales by 1 + 0.1 × notches, where one notch is 120 delta units: one notch up gives ×1.1
        /// and two notches down give ×0.8. The limit is checked before the step, and only in the
        /// direction of travel. It renders directly instead of going through UpdateRequired, so it
        /// also draws while a lock is held.
        /// </summary>
        private void panel_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (scale < MAXZOOM)
                {
                    scale *= (float)(1.0f + ZOOMSTEP * (e.Delta / 120f));
                    Render(false);
                }
            }
            else
            {
                // A delta of zero also lands here. It multiplies by 1 and redraws the unchanged
                // view.
                if (scale > MINZOOM)
                {
                    scale *= (float)(1.0f + ZOOMSTEP * (e.Delta / 120f));
                    Render(false);
                }
            }
        }

        /// <summary>
        /// Zoom in by 10%. The zoom-out button multiplies by 0.9, so one click in and one click out
        /// leave 0.99 of the starting scale.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (scale < MAXZOOM)
            {
                scale *= 1.1f;
                UpdateRequired = true;
            }
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            if (scale > MINZOOM)
            {
                scale *= 0.9f;
                UpdateRequired = true;
            }
        }

        /// <summary>
        /// Goes back to the starting view: centred on the bitmap's middle, using the negated half
        /// sizes, at scale 1.
        /// </summary>
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            graphic.ZoomPoint = new PointF(-graphic.CanvasHalfWidth, -graphic.CanvasHalfHeight);
            scale = DEFAULTSCALE;
            UpdateRequired = true;
        }

        /// <summary>
        /// MouseClick fires after MouseUp, so a click leaves Dragging cleared.
        /// </summary>
        private void canvas_MouseClick(object sender, MouseEventArgs e)
        {

            Dragging = false;
            // DragPoint is refreshed even though no drag is active. The next MouseDown overwrites
            // it before any drag uses it.
            DragPoint = e.Location;
            panel.Cursor = Cursors.Default;
        }

        /// <summary>
        /// A left-button hit acts on the object under the pointer. A miss with any button starts a
        /// drag, with the grab point in canvas coordinates as needed by canvas_MouseMove. A hit
        /// with any other button does nothing.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseEventArgs e)
        {
            object clicked;
            if (IsHit(e.Location, out clicked))
            {
                if (e.Button == MouseButtons.Left)
                {
                    // A signal makes the route-mode group of its start track the active group, and
                    // passes the signal to that group's SetSignal. Signals with no start track, or
                    // whose group has no route-mode group, are ignored.
                    if (clicked is Signal)
                    {
                        Signal s = clicked as Signal;
                        if (s.StartTrack != null && s.StartTrack.LogicalGroup.RouteModeGroup != null)
                        {
                            simulation.CurrentActiveModeGroup = s.StartTrack.LogicalGroup.RouteModeGroup;
                            s.StartTrack.LogicalGroup.RouteModeGroup.SetSignal(s);
                        }
                    }

                    // IsHit returns a single object, so even though this check is a separate if,
                    // only one of the branches can apply.
                    if (clicked is EndButton)
                    {
                        var eb = clicked as EndButton;
                        if (eb.LogicalGroup != null)
                        {
                            simulation.CurrentActiveModeGroup = eb.LogicalGroup.RouteModeGroup;
                            eb.LogicalGroup.RouteModeGroup.SetEndButton(eb);
                        }
                    }
                    else if (clicked is KeyValuePair<RouteModeGroup, RouteModeGroup.Mode>)
                    {
                        var mode = (KeyValuePair<RouteModeGroup, RouteModeGroup.Mode>)clicked;
                        var routemodegroup = mode.Key;
                        this.simulation.CurrentActiveModeGroup = routemodegroup;
                        routemodegroup.CurrentMode = mode.Value;
                        
                    }
                    else if (clicked is Track)
                    {
                        var track = clicked as Track;
                        // The train counter moves only when real IDs are shown and more than one
                        // train is present. OnDescriptorDraw brings the counter back into range
                        // before it uses it.
                        if (ShowRealTrainIDs && track.OccupyingTrains.Count > 1)
                        {
                            track.CurrentTrainCycle += 1;
                            UpdateRequired = true;
                        }
                    }
                }
            }
            else
            {
                Dragging = true;
                DragPoint = e.Location;
                panel.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Maps the pointer from canvas pixels to drawing coordinates with the inverse of the
        /// render transform, then tests the hit tables. Signals and end buttons are both always
        /// searched, so a hit on an end button replaces a hit on a signal. Mode buttons and tracks
        /// are searched only if nothing has matched yet. Within one table, the first containing
        /// rectangle in enumeration order wins.
        /// </summary>
        private bool IsHit(Point point, out Object clicked)
        {
            clicked = null;
            var adjusted = Common.VectorUI.Math.InverseScale(graphic, new PointF(point.X, point.Y), Scale);

            // Adjust our point here based on the difference in graphic bounds and our bitmap

            // signalHitRects
            foreach (var rect in signalHitRects)
            {
                var key = rect.Key;
                if (key.Contains(adjusted))
                {
                    clicked = signalHitRects[key];
                    break;
                }
            }

            // endButtonHitRects
            foreach (var rect in endButtonHitRects)
            {
                var key = rect.Key;
                if (key.Contains(adjusted))
                {
                    clicked = endButtonHitRects[key];
                    break;
                }
            }

            // modeHitRects
            if (clicked == null) foreach (var rect in modeHitRects)
            {
                var key = rect.Key;
                if (key.Contains(adjusted))
                {
                    clicked = modeHitRects[key];
                    break;
                }
            }

            // trackHitRects
            if (clicked == null) foreach (var rect in trackHitRects)
            {
                var key = rect.Key;
                if (key.Contains(adjusted))
                {
                    clicked = trackHitRects[key];
                    break;
                }
            }

            // The result is true exactly when one of the tables gave an object, so callers can
            // rely on clicked being non-null.
            return (clicked != null);
        }

        private void canvas_MouseEnter(object sender, EventArgs e)
        {
            panel.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Leaving the canvas during a drag ends it, and the Dragging setter commits the pan.
        /// </summary>
        private void canvas_MouseLeave(object sender, EventArgs e)
        {
            Dragging = false;
            panel.Cursor = Cursors.Default;
        }

        /// <summary>
        /// While dragging, this moves the canvas with the pointer. Otherwise it hit-tests the
        /// pointer and shows a short description of the object in the toolbar label.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (Dragging)
            {
                Point location = e.Location;
                // e.Location is relative to the canvas. Adding the canvas location gives the point
                // in the panel, and subtracting DragPoint keeps the grabbed pixel under the
                // pointer. Example: with the canvas at (-100,-50) and a grab at (300,200), moving
                // to (310,205) puts the canvas at (-90,-45).
                location.Offset(canvas.Location.X, canvas.Location.Y);
                location.Offset(-DragPoint.X, -DragPoint.Y);
                canvas.Location = location;

            }
            else
            {
                // What was clicked
                Object clicked = null;

                var hoverText = "";
                // The cursor is reset first, so only the hit branches that set the hand cursor
                // leave it changed.
                panel.Cursor = Cursors.Default;
                if (IsHit(e.Location, out clicked))
                {
                    // change cursor to hand when over a signal
                    if (clicked is Signal)
                    {
                        // Signals, end buttons and mode buttons show a hand cursor because a click
                        // on them acts. Tracks only get text. Mode buttons get the cursor but add
                        // no text.
                        var hitSignal = clicked as Signal;
                        hoverText += " " + hitSignal.Description;
                        panel.Cursor = Cursors.Hand;
                    }
                    else if (clicked is EndButton)
                    {
                        var hitEndButton = clicked as EndButton;
                        hoverText += " " + hitEndButton.FriendlyName;
                        panel.Cursor = Cursors.Hand;
                    }
                    else if (clicked is KeyValuePair<RouteModeGroup, RouteModeGroup.Mode>)
                    {

                        var modeButton = (KeyValuePair<RouteModeGroup, RouteModeGroup.Mode>)clicked;
                        panel.Cursor = Cursors.Hand;
                    }
                    else if (clicked is Switch)
                    {
                        var hitSwitch = clicked as Switch;
                        hoverText += " " + hitSwitch.Description;
                    }
                    else if (clicked is Track)
                    {
                        var hitTrack = clicked as Track;
                        // Tracks show both the description and the friendly name, for example "T12
                        // (Platform 1)".
                        hoverText += " " + hitTrack.Description + " (" + hitTrack.FriendlyName + ")";
                    }
                }
                else
                {
                    panel.Cursor = Cursors.Default;
                }
                // show status bar help here
                SetHoverText(hoverText);
            }
        }

        /// <summary>
        /// Releasing the button ends a drag, which commits the pan through the Dragging setter.
        /// </summary>
        private void canvas_MouseUp(object sender, MouseEventArgs e)
        {
            Dragging = false;
            panel.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Pressing on the margin outside the canvas also starts a drag. Subtracting the canvas
        /// location turns the panel point into the same canvas-relative DragPoint that
        /// canvas_MouseDown stores.
        /// </summary>
        private void panel_MouseDown(object sender, MouseEventArgs e)
        {
            Dragging = true;
            panel.Cursor = grab;
            panel.Cursor = Cursors.Default;
            Point dragPoint = e.Location;
            dragPoint.Offset(-canvas.Location.X, -canvas.Location.Y);
            DragPoint = dragPoint;
        }

        private void panel_MouseEnter(object sender, EventArgs e)
        {
            panel.Cursor = Cursors.Default;
        }

        private void panel_MouseMove(object sender, MouseEventArgs e)
        {
            if (Dragging)
            {
                // Panel coordinates minus the grab point give the new canvas location directly,
                // because DragPoint is relative to the canvas.
                Point dragPoint = e.Location;
                dragPoint.Offset(-DragPoint.X, -DragPoint.Y);
                canvas.Location = dragPoint;
            }
        }

        private void panel_MouseUp(object sender, MouseEventArgs e)
        {
            Dragging = false;
            panel.Cursor = Cursors.Default;
        }

        /// <summary>
        /// A resize moves the centre and changes how much of the drawing is visible, so the canvas
        /// is re-centred and a redraw is requested.
        /// </summary>
        private void panel_SizeChanged(object sender, EventArgs e)
        {
            CenterCanvas();
            UpdateRequired = true;
        }

        #region Rendering

        /// <summary>
        /// Visible region in drawing coordinates: the panel size divided by the scale, centred on
        /// the negated zoom point. Example: a panel of 800×600 at scale 2 with ZoomPoint
        /// (-500,-300) gives a 400×300 rectangle at (300,150).
        /// </summary>
        private RectangleF CurrentViewRect
        {
            get
            {
                SizeF canvasViewSize = new SizeF(panel.Width / Scale, panel.Height / Scale);
                PointF loc = graphic.ZoomPoint;
                return new RectangleF(-loc.X - canvasViewSize.Width / 2, -graphic.ZoomPoint.Y - canvasViewSize.Height / 2,
                    canvasViewSize.Width, canvasViewSize.Height);
            }
        }

        /// <summary>
        /// Maps the view rectangle to bitmap pixels, blanks that area or the whole bitmap, redraws
        /// the groups through the vector library for the current view, and invalidates only the
        /// pixels that were touched. The after-draw callbacks for descriptors and selection frames
        /// run during this drawing pass.
        /// </summary>
        private void Render(bool clearAll)
        {
            using (var g = Graphics.FromImage(canvas.Image))
            {
                var inc = Common.VectorUI.Math.Scale(graphic, CurrentViewRect, Scale);
                // Inflate adds the given size on every side, and both margins are 5% of the width.
                // A pixel area 1000 wide gets 50 on each side and ends up 1100 wide, which also
                // covers strokes drawn just outside the edge.
                inc.Inflate(new SizeF(inc.Width*0.05f, inc.Width*0.05f));
                if (clearAll)
                {
                    g.Clear(Color.Black);
                }
                else
                {
                    g.FillRectangle(Brushes.Black, inc);
                }

                // The view is passed in drawing coordinates. The library is given the same scale
                // that was used for the clear area, so the cleared region and the drawn region
                // line up.
                Common.VectorUI.Render.ToGraphics(graphic, g, Scale, CurrentViewRect);
                canvas.Invalidate(Rectangle.Ceiling(inc));
            }
        }

        #endregion

        #region Rendering Callbacks

        /// <summary>
        /// Chooses which aspect layers of the signal group are visible by ID prefix. CLEAR is shown
        /// for a proceed with the Proceed aspect, SHUNT for TurnedDownProceed, and FLEETED, AUTO
        /// and CLEAR together for any other proceed. STOP is shown when the signal is not at
        /// proceed. TurnedUpProceed falls into the third case, and its green bar is added by
        /// Signal_OnAfterDrawGroup.
        /// </summary>
        private void RenderSignal(Signal sig)
        {
            Group group = signalIndex[sig];

            if (sig.IsProceed && sig.SignalAspect == Signal.VisualAspect.Proceed)
            {
                foreach (Group subGroup in group.SubGroups)
                {
                    if (subGroup.ID.StartsWith("CLEAR"))
                    {
                        subGroup.Visible = true;
                    }
                    else
                    {
                        subGroup.Visible = false;
                    }
                }
            }
            else if (sig.IsProceed && sig.SignalAspect == Signal.VisualAspect.TurnedDownProceed)
            {
                foreach (Group subGroup in group.SubGroups)
                {

                    if (subGroup.ID.StartsWith("SHUNT"))
                    {
                        subGroup.Visible = true;
                    }
                    else
                    {
                        subGroup.Visible = false;
                    }
                }
            }
            else if (sig.IsProceed) // Restricting
            {
                foreach (Group subGroup in group.SubGroups)
                {
                    if (subGroup.ID.StartsWith("FLEETED"))
                    {
                        subGroup.Visible = true;
                    }
                    else if (subGroup.ID.StartsWith("AUTO"))
                    {
                        subGroup.Visible = true;
                    }
                    else if (subGroup.ID.StartsWith("CLEAR"))
                    {
                        subGroup.Visible = true;
                    }
                    else
                    {
                        subGroup.Visible = false;
                    }
                }
            }
            else // Stop
            {
                foreach (Group subGroup in group.SubGroups)
                {

                    if (subGroup.ID.StartsWith("STOP"))
                    {
                        subGroup.Visible = true;
                    }
                    else
                    {
                        subGroup.Visible = false;
                    }
                }
            }

            // Requests a redraw. Under a lock this only sets the pending flag.
            UpdateRequired = true;
        }

        /// <summary>
        /// Shows one of four layer sets on the track group. OCCUPIED, without the directional
        /// variants, is shown when occupied with no cascade direction. OCCUPIED_RIGHT or
        /// OCCUPIED_LEFT is shown when occupied with a direction. DEFAULT is shown when free and
        /// neutral, and ROUTE_RIGHT or ROUTE_LEFT when free with a direction. Every other sub-group
        /// is hidden.
        /// </summary>
        private void RenderTrack(Track track)
        {
            Group trackGroup = trackIndex[track];
            if (track.Occupied)
            {
                if (track.CascadeDirection == Direction.Neutral)
                {
                    foreach (Group g in trackGroup.SubGroups)
                    {
                        // The directional IDs also start with "OCCUPIED", so they have to be
                        // excluded by name to keep the neutral view to the plain layer.
                        if (g.ID.StartsWith("OCCUPIED") && !(g.ID.StartsWith("OCCUPIED_RIGHT") || g.ID.StartsWith("OCCUPIED_LEFT")))
                        {
                            g.Visible = true;
                        }
                        else
                        {
                            g.Visible = false;
                        }
                    }
                }
                else
                {
                    foreach (Group g in trackGroup.SubGroups)
                    {
                        if (track.CascadeDirection == Direction.Right && g.ID.StartsWith("OCCUPIED_RIGHT"))
                        {
                            g.Visible = true;
                        }
                        else if (track.CascadeDirection == Direction.Left && g.ID.StartsWith("OCCUPIED_LEFT"))
                        {
                            g.Visible = true;
                        }
                        else
                        {
                            g.Visible = false;
                        }
                    }
                }
            }
            else
            {
                if (track.CascadeDirection == Direction.Neutral)
                {
                    foreach (Group g in trackGroup.SubGroups)
                    {
                        if (g.ID.StartsWith("DEFAULT"))
                        {
                            g.Visible = true;
                        }
                        else
                        {
                            g.Visible = false;
                        }
                    }
                }
                else
                {
                    foreach (Group g in trackGroup.SubGroups)
                    {
                        if (track.CascadeDirection == Direction.Right && g.ID.StartsWith("ROUTE_RIGHT"))
                        {
                            g.Visible = true;
                        }
                        else if (track.CascadeDirection == Direction.Left && g.ID.StartsWith("ROUTE_LEFT"))
                        {
                            g.Visible = true;
                        }
                        else
                        {
                            g.Visible = false;
                        }
                    }
                }
            }
            UpdateRequired = true;
        }

        /// <summary>
        /// Sends each sub-group of the switch to a renderer chosen by prefix. The EXTENDED prefixes
        /// are tested before plain NORMAL and REVERSE because "NORMAL_EXTENDED" also starts with
        /// "NORMAL". Reordering these tests would make the position renderer handle the extended
        /// parts. Sub-groups with other prefixes are left untouched.
        /// </summary>
        private void RenderSwitch(Switch sw)
        {
            Group group = switchIndex[sw];
            foreach (Group subGroup in group.SubGroups)
            {
                if (subGroup.ID.StartsWith("BASE"))
                {
                    RenderSwitchBase(sw, subGroup);
                }
                else if (subGroup.ID.StartsWith("NORMAL_EXTENDED"))
                {
                    RenderSwitchExtendedNormal(sw, subGroup);
                }
                else if (subGroup.ID.StartsWith("REVERSE_EXTENDED"))
                {
                    RenderSwitchExtendedReverse(sw, subGroup);
                }
                else if (subGroup.ID.StartsWith("NORMAL"))
                {
                    RenderSwitchPosition(sw, Switch.State.Normal, subGroup);
                }
                else if (subGroup.ID.StartsWith("REVERSE"))
                {
                    RenderSwitchPosition(sw, Switch.State.Reverse, subGroup);
                }
            }
            UpdateRequired = true;
        }

        /// <summary>
        /// Lights a position layer only when the switch actually lies in that position, so the
        /// other limb goes dark. When the linked track is occupied, every sub-group starting with
        /// "OCCUPIED" is shown in both the neutral and the directional branch. When the track is
        /// free and neutral, DEFAULT is shown if the switch is unlocked and ROUTE-prefixed layers
        /// if it is locked. When the track is free with a direction, ROUTE-prefixed layers are
        /// shown.
        /// </summary>
        private void RenderSwitchPosition(Switch sw, Switch.State position, Group subGroup)
        {
            if (sw.LinkedTrackOccupied)
            {
                if (sw.LinkedTrack.CascadeDirection == Direction.Neutral)
                {
                    foreach (Group g in subGroup.SubGroups)
                    {
                        if (g.ID.StartsWith("OCCUPIED") && sw.SwitchStateRealLife == position)
                        {
                            g.Visible = true;
                        }
                        else
                        {
                            g.Visible = false;
                        }
                    }
                }
                else
                {
                    foreach (Group g in subGroup.SubGroups)
                    {
                        if (g.ID.StartsWith("OCCUPIED_RIGHT") && sw.LinkedTrack.CascadeDirection == Direction.Right && sw.SwitchStateRealLife == position)
                        {
                            g.Visible = true;
                        }
                        else if (g.ID.StartsWith("OCCUPIED_LEFT") && sw.LinkedTrack.CascadeDirection == Direction.Left && sw.SwitchStateRealLife == position)
                        {
                            g.Visible = true;
                        }
                        else if (g.ID.StartsWith("OCCUPIED") && sw.SwitchStateRealLife == position)
                        {
                            g.Visible = true;
                        }
                        else
                        {
                            g.Visible = false;
                        }
                    }
                }
            }
            else
            {
                if (sw.LinkedTrack.CascadeDirection == Direction.Neutral)
                {
                    foreach (Group g in subGroup.SubGroups)
                    {
                        if (g.ID.StartsWith("DEFAULT") && sw.SwitchStateRealLife == position && !sw.Locked)
                        {
                            g.Visible = true;
                        }
                        else if (g.ID.StartsWith("ROUTE") && sw.SwitchStateRealLife == position && sw.Locked)
                        {
                            g.Visible = true;
                        }
                        else
                        {
                            g.Visible = false;
                        }
                    }
                }
                else
                {
                    foreach (Group g in subGroup.SubGroups)
                    {
                        if (g.ID.StartsWith("ROUTE") && sw.SwitchStateRealLife == position)
                        {
                            g.Visible = true;
                        }
                        else
                        {
                            g.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base layer follows the linked track the way RenderTrack does, but only while
        /// RouteStatus is above zero. At zero or below it shows DEFAULT only, even when the track
        /// is occupied. Unlike the position layers, it does not depend on which way the switch
        /// lies.
        /// </summary>
        private void RenderSwitchBase(Switch sw, Group subGroup)
        {
            if (sw.RouteStatus > 0)
            {
                if (sw.LinkedTrackOccupied)
                {
                    if (sw.LinkedTrack.CascadeDirection == Direction.Neutral)
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("OCCUPIED_RIGHT"))
                            {
                                g.Visible = false;
                            }
                            else if (g.ID.StartsWith("OCCUPIED_LEFT"))
                            {
                                g.Visible = false;
                            }
                            else if (g.ID.StartsWith("OCCUPIED"))
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("OCCUPIED_RIGHT") && sw.LinkedTrack.CascadeDirection == Direction.Right)
                            {
                                g.Visible = true;
                            }
                            else if (g.ID.StartsWith("OCCUPIED_LEFT") && sw.LinkedTrack.CascadeDirection == Direction.Left)
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                }
                else
                {
                    if (sw.LinkedTrack.CascadeDirection == Direction.Neutral)
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("DEFAULT"))
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("ROUTE_RIGHT") && sw.LinkedTrack.CascadeDirection == Direction.Right)
                            {
                                g.Visible = true;
                            }
                            else if (g.ID.StartsWith("ROUTE_LEFT") && sw.LinkedTrack.CascadeDirection == Direction.Left)
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (Group g in subGroup.SubGroups)
                {
                    if (g.ID.StartsWith("DEFAULT"))
                    {
                        g.Visible = true;
                    }
                    else
                    {
                        g.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Works like RenderSwitchBase, with one extra rule. While a route holds the switch, this
        /// part shows DEFAULT unless the switch actually lies Normal, so only the limb in use takes
        /// the route or occupied colour.
        /// </summary>
        private void RenderSwitchExtendedNormal(Switch sw, Group subGroup)
        {
            if (sw.RouteStatus > 0)
            {
                if (sw.SwitchStateRealLife != Switch.State.Normal)
                {
                    foreach (Group g in subGroup.SubGroups)
                    {
                        if (g.ID.StartsWith("DEFAULT"))
                        {
                            g.Visible = true;
                        }
                        else
                        {
                            g.Visible = false;
                        }
                    }
                }
                else if (sw.LinkedTrackOccupied)
                {
                    if (sw.LinkedTrack.CascadeDirection == Direction.Neutral)
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("OCCUPIED_RIGHT"))
                            {
                                g.Visible = false;
                            }
                            else if (g.ID.StartsWith("OCCUPIED_LEFT"))
                            {
                                g.Visible = false;
                            }
                            else if (g.ID.StartsWith("OCCUPIED"))
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("OCCUPIED_RIGHT") && sw.LinkedTrack.CascadeDirection == Direction.Right)
                            {
                                g.Visible = true;
                            }
                            else if (g.ID.StartsWith("OCCUPIED_LEFT") && sw.LinkedTrack.CascadeDirection == Direction.Left)
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                }
                else
                {
                    if (sw.LinkedTrack.CascadeDirection == Direction.Neutral)
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("DEFAULT"))
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("ROUTE_RIGHT") && sw.LinkedTrack.CascadeDirection == Direction.Right)
                            {
                                g.Visible = true;
                            }
                            else if (g.ID.StartsWith("ROUTE_LEFT") && sw.LinkedTrack.CascadeDirection == Direction.Left)
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (Group g in subGroup.SubGroups)
                {
                    if (g.ID.StartsWith("DEFAULT"))
                    {
                        g.Visible = true;
                    }
                    else
                    {
                        g.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// The mirror of RenderSwitchExtendedNormal for the Reverse limb. The DEFAULT layer is used
        /// whenever the switch does not actually lie Reverse, or when RouteStatus is zero or below.
        /// </summary>
        private void RenderSwitchExtendedReverse(Switch sw, Group subGroup)
        {
            if (sw.RouteStatus > 0)
            {
                if (sw.SwitchStateRealLife != Switch.State.Reverse)
                {
                    foreach (Group g in subGroup.SubGroups)
                    {
                        if (g.ID.StartsWith("DEFAULT"))
                        {
                            g.Visible = true;
                        }
                        else
                        {
                            g.Visible = false;
                        }
                    }
                }
                else if (sw.LinkedTrackOccupied)
                {
                    if (sw.LinkedTrack.CascadeDirection == Direction.Neutral)
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("OCCUPIED_RIGHT"))
                            {
                                g.Visible = false;
                            }
                            else if (g.ID.StartsWith("OCCUPIED_LEFT"))
                            {
                                g.Visible = false;
                            }
                            else if (g.ID.StartsWith("OCCUPIED"))
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("OCCUPIED_RIGHT") && sw.LinkedTrack.CascadeDirection == Direction.Right)
                            {
                                g.Visible = true;
                            }
                            else if (g.ID.StartsWith("OCCUPIED_LEFT") && sw.LinkedTrack.CascadeDirection == Direction.Left)
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                }
                else
                {
                    if (sw.LinkedTrack.CascadeDirection == Direction.Neutral)
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("DEFAULT"))
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        foreach (Group g in subGroup.SubGroups)
                        {
                            if (g.ID.StartsWith("ROUTE_RIGHT") && sw.LinkedTrack.CascadeDirection == Direction.Right)
                            {
                                g.Visible = true;
                            }
                            else if (g.ID.StartsWith("ROUTE_LEFT") && sw.LinkedTrack.CascadeDirection == Direction.Left)
                            {
                                g.Visible = true;
                            }
                            else
                            {
                                g.Visible = false;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (Group g in subGroup.SubGroups)
                {
                    if (g.ID.StartsWith("DEFAULT"))
                    {
                        g.Visible = true;
                    }
                    else
                    {
                        g.Visible = false;
                    }
                }
            }
        }

        #endregion

        #region Miscellanious Funcs

        /// <summary>
        /// Centres the canvas in the panel. When the canvas is larger, the offsets are negative: an
        /// 800 px panel and a 1000 px canvas give X = -100.
        /// </summary>
        private void CenterCanvas()
        {
            canvas.Location = new Point((panel.Width - canvas.Width)/2, (panel.Height - canvas.Height)/2);
        }

        /// <summary>
        /// Loads the drawing from the PCL_SGRA panel resource as XML. A null XmlResolver means
        /// external references are not resolved, while DTD processing is allowed. The canvas bitmap
        /// is created once at the drawing's full size at default scale, and later zooming and
        /// panning redraw into this same bitmap.
        /// </summary>
        private void LoadGraphic()
        {
            XmlDataDocument document = new XmlDataDocument();
            using (Stream s = new MemoryStream((byte[])simulation.rmPanel.GetObject("PCL_SGRA")))
            {
                XmlReaderSettings xrs = new XmlReaderSettings();
                xrs.XmlResolver = null;
                xrs.ProhibitDtd = false;

                XmlReader reader = XmlReader.Create(s, xrs);

                document.Load(reader);
            }
            graphic = new VectorGraphic(document, DEFAULTSCALE);

            canvas.Width = graphic.Bounds.Width;
            canvas.Height = graphic.Bounds.Height;
            canvas.Image = new Bitmap(canvas.Width, canvas.Height);
            
            // Half sizes are kept on the graphic. The initial view and the reset button both
            // centre on them, with the negated zoom point.
            graphic.CanvasHalfHeight = canvas.Height/2;
            graphic.CanvasHalfWidth = canvas.Width/2;

            graphic.ZoomPoint = new PointF(-graphic.CanvasHalfWidth, -graphic.CanvasHalfHeight);
        }

        private void SetLoadTime(long p)
        {
            
        }

        #endregion

        #region hooking up

        /// <summary>
        /// Links each simulation object to its drawing group and builds the tables that IsHit and
        /// the after-draw callbacks use. Hit rectangles are stored in drawing coordinates, so they
        /// need no update on zoom or pan. Objects with no matching group are skipped without error.
        /// </summary>
        private void Connect()
        {
            // Simulation lock and unlock raise and lower LockCount, so a batch of simulation
            // changes ends in one render.
            simulation.lockAuxUI += new LockAuxiliaryUI(lockPanel);
            simulation.unlockAuxUI += new LockAuxiliaryUI(unlockPanel);

            foreach (Switch sw in simulation.switches)
            {
                Group group = FindSwitch(sw);
                if (group != null)
                {
                    // Dictionary.Add throws if the same switch object appears twice in the
                    // simulation's list.
                    switchIndex.Add(sw, group);

                    sw.lockchange += switch_Lock_Change;
                    sw.stateChangeRealLife += switch_YardState_Change;
                    sw.stateChangeRealLifeOOC += switch_YardState_ChangeOOC;
                    sw.switchLinkedTrackOccChange += switch_LinkedTrack_Occ_Change;
                    sw.switchLinkedTrackCascadeChange += sw_switchLinkedTrackCascadeChange;
                }
            }

            foreach (EndButton eb in simulation.endbuttons)
            {
                Group group = FindEndButton(eb);
                if (group != null)
                {
                    endButtonIndex.Add(eb, group);
                    RectangleF hitRect = BoundingBox.Bounds(ComputeBounds(group));
                    // Rectangles are used as dictionary keys by value, so when two end buttons
                    // have identical bounds the first one keeps the entry.
                    if (!endButtonHitRects.ContainsKey(hitRect))
                    {
                        endButtonHitRects.Add(hitRect, eb);
                    }
                    // The after-draw hook adds the selection frame once the group has been drawn.
                    group.OnAfterDrawGroup += EndButton_OnAfterDraw;
                }
            }

            foreach (Track trk in simulation.tracks)
            {
                Group group = FindTrack(trk);
                if (group != null)
                {
                    trackIndex.Add(trk, group);

                    // Occupancy, cascade and real-descriptor events each lead to a relayer or a
                    // redraw of this track.
                    trk.OnOccupy += On_Track_Occupy;
                    trk.OnDeoccupy += On_Track_Deoccupy;
                    trk.onCascadeChange += On_Track_CascadeChange;
                    trk.onRealDescriptorChange += trk_onRealDescriptorChange;




                    group.Tag = trk;
                }
            }

            foreach (Signal sig in simulation.signals)
            {
                Group group = FindSignal(sig);
                if (group != null)
                {
                    signalIndex.Add(sig, group);

                    sig.onLogAspectChange += new LogAspectChange(On_Signal_Aspect_Change);
                    sig.onWarningChange += new OnWarningChange(On_Signal_Warning_Change);

                    // The signal's hit area is its bounding box grown by half its height on every
                    // side. A 10×20 box becomes 30×40, which makes small signal heads easier to
                    // click.
                    RectangleF hitRect = BoundingBox.Bounds(ComputeBounds(group));
                    float inflate = hitRect.Height*0.5f;

                    hitRect.Inflate(inflate, inflate);
                    if (!signalHitRects.ContainsKey(hitRect))
                    {
                        signalHitRects.Add(hitRect, sig);
                    }

                    // Signal_OnAfterDrawGroup reads the signal back from Tag.
                    group.Tag = sig;

                    group.OnAfterDrawGroup += new AfterDrawGroup(Signal_OnAfterDrawGroup);
                }
            }

            // A second pass over the tracks looks for descriptor boxes in DESCRIPTORS. The box
            // serves both as the drawing area for the train ID and as the track's hit rectangle,
            // so clicking a descriptor hits its track.
            foreach (Track trk in simulation.tracks)
            {
                Group group = FindDescriptor(trk);
                if (group != null)
                {
                    RectangleF bounds;

                    group.OnAfterDrawGroup += new AfterDrawGroup(OnDescriptorDraw);
                    descriptorIndex.Add(group, trk);
                    bounds = BoundingBox.Bounds(ComputeBounds(group));
                    trk.onTrainDescriptorChange += TrainDescriptorChange;

                    descriptorBoxIndex.Add(group, bounds);
                    trackHitRects.Add(bounds, trk);
                }
            }

            // Each section gets one DescriptorHelper. All of its ABS_ descriptor sub-groups are
            // handed to the helper, mapped back to the section, and hooked to OnDescriptorDraw so
            // trains are drawn into them.
            foreach (Section sec in simulation.sections)
            {
                Group group = FindDescriptor(sec);
                if (group != null)
                {
                    if (!sectionIndex.ContainsKey(sec))
                    {
                        sectionIndex.Add(sec, new DescriptorHelper(sec));
                    }

                    var subbers = SectionDescriptors(sec);
                    sectionIndex[sec].Add(subbers);
                    sectionIndex[sec].descriptorChange += SectionDescriptorChange;

                    foreach (Group subber in subbers)
                    {
                        sectionDescriptorIndex.Add(subber, sec);
                        subber.OnAfterDrawGroup += new AfterDrawGroup(OnDescriptorDraw);
                    }
                    
                    sectionBoxIndex.Add(group, BoundingBox.Bounds(ComputeBounds(group)));
                }
            }

            // Keys of RouteModeGroups are the drawing IDs of the mode-button groups. The
            // mode-change handler is attached even when the drawing has no such group.
            foreach (var value in simulation.RouteModeGroups)
            {
                value.Value.OnModeChange += RouteModeGroup_ModeChange;
                var group = FindGroup(ElementsGroup, value.Key);
                if (group != null)
                {
                    foreach (var subGroup in group.SubGroups)
                    {
                        var subGroupID = subGroup.ID;
                        if (subGroupID.StartsWith("BUTTON_"))
                        {
                            // "BUTTON_" is seven characters long, so "BUTTON_X" becomes "X". The
                            // sub-group is renamed for good, and ButtonDraw later passes this bare
                            // name to IsActive.
                            subGroupID = subGroupID.Substring(7);
                        }
                        // The rename is applied to every sub-group, including ones that do not
                        // parse as a mode.
                        subGroup.ID = subGroupID;
                        var mode = RouteModeGroup.GetModeFromString(subGroupID);
                        // Only names that parse to a known mode get a hit rectangle, an owner
                        // entry and a draw hook. Other sub-groups stay inert.
                        if(mode != RouteModeGroup.Mode.Unknown)
                        {
                            RectangleF modeHitRect = BoundingBox.Bounds(ComputeBounds(subGroup));
                            if (!modeHitRects.ContainsKey(modeHitRect))
                            {
                                modeHitRects.Add(modeHitRect, new KeyValuePair<RouteModeGroup, RouteModeGroup.Mode>(value.Value, mode));
                            }
                            if(!routeModeGroups.ContainsKey(subGroup))
                            {
                                routeModeGroups.Add(subGroup, value.Value);
                            }
                            subGroup.OnAfterDrawGroup += new AfterDrawGroup(ButtonDraw);
                        }
                    }
                   
                }
            }
        }

        void trk_onRealDescriptorChange(Track sender)
        {
            UpdateRequired = true;
        }

        /// <summary>
        /// Matches an ID equal to the section's ID or continuing with '_', so "ABS_1" does not
        /// collect groups whose IDs start with "ABS_12".
        /// </summary>
        private IEnumerable<Group> SectionDescriptors(Section section)
        {
            // The list follows the order of the DESCRIPTORS sub-groups in the drawing, and this is
            // the order the helper receives them in.
            return DescriptorsGroup.SubGroups.FindAll((vg) => vg.ID == "ABS_" + section.Description || vg.ID.StartsWith("ABS_" + section.Description + "_"));
        }

        private void SectionDescriptorChange(Section section)
        {
            UpdateRequired = true;
        }

        private void TrainDescriptorChange(Track track)
        {
            UpdateRequired = true;
        }

        /// <summary>
        /// Paints a train ID into a descriptor box after its group has been drawn. Track boxes show
        /// either the real ID of the selected train or the track's UI train ID. Section boxes show
        /// the train whose position in the section's list matches the box's position in the
        /// helper's list of groups.
        /// </summary>
        private void OnDescriptorDraw(Group sender, Graphics g)
        {
            if (descriptorIndex.ContainsKey(sender) && descriptorBoxIndex.ContainsKey(sender))
            {
                var track = descriptorIndex[sender];
                if (ShowRealTrainIDs)
                {
                    if (track.OccupyingTrainIDs.Count > 0)
                    {
                        // The train counter is clamped into range. A value past the end is also
                        // stored back, so the next click starts from the last valid index.
                        int cycle = track.CurrentTrainCycle;
                        if (cycle < 0)
                        {
                            cycle = 0;
                        } else if (cycle >= track.OccupyingTrains.Count)
                        {
                            cycle = track.OccupyingTrains.Count - 1;
                            track.CurrentTrainCycle = cycle;
                        }
                        // With several trains the box is drawn in orange, which marks that
                        // clicking the track steps through them.
                        bool isMultiple = track.OccupyingTrains.Count > 1;
                        DrawDescriptorReal(g, track.OccupyingTrainIDs[cycle], descriptorBoxIndex[sender], isMultiple);
                    }
                }
                else
                {
                    DrawDescriptorTNV(g, descriptorIndex[sender].UI_Train_ID, descriptorBoxIndex[sender]);
                }
            }
            else if (sectionDescriptorIndex.ContainsKey(sender) && sectionBoxIndex.ContainsKey(sender))
            {
                var section = sectionDescriptorIndex[sender];
                var occupyingtrains = new List<string>(section.OccupyingTrains);
                if (occupyingtrains.Count > 0)
                {
                    // When the section's direction flag differs from the helper's normal
                    // direction, the list is reversed. For example, trains [A,B] become [B,A], so
                    // the second box shows A.
                    if (section.DirectionFlag != sectionIndex[section].NormalDirection)
                    {
                        occupyingtrains.Reverse();
                    }
                    var graphicsGroups = new List<Group>(sectionIndex[section].GraphicsGroups);
                    int index = graphicsGroups.IndexOf(sender);
                    // Boxes beyond the number of trains get no train ID.
                    if (index >= 0 && index < occupyingtrains.Count)
                    {
                        Group graphicGroup = sectionIndex[section].GraphicsGroups[index];
                        RectangleF bounds = BoundingBox.Bounds(ComputeBounds(graphicGroup));
                        DrawDescriptorTNV(g, occupyingtrains[index], bounds);
                    }
                }
            }
        }

        /// <summary>
        /// Draws white text on black inside the box, scaled to pixels. The font is 58% of the box
        /// height, so a 20 px box gets an 11.6 font size. A null or empty ID draws nothing, and the
        /// group's own drawing stays visible.
        /// </summary>
        private void DrawDescriptorTNV(Graphics g, string descriptor, RectangleF defaultBounds)
        {
            if (!string.IsNullOrEmpty(descriptor))
            {
                RectangleF scaled = new RectangleF();
                scaled = Common.VectorUI.Math.Scale(graphic, defaultBounds, Scale);
                g.FillRectangle(Brushes.Black, scaled);
                using (var f = new Font(FontFamily.GenericSansSerif, scaled.Height*0.58f))
                {
                    // The text is clipped to the box so a long ID cannot spill over the layout.
                    // The clip is then reset to an infinite region so later groups draw normally.
                    g.Clip = new Region(scaled);
                    var size = g.MeasureString(descriptor, f);
                    var point = new PointF(scaled.X + ((scaled.Width - size.Width)/2),
                        scaled.Y + ((scaled.Height - size.Height)/2));
                    g.DrawString(descriptor, f, Brushes.White, point);
                    g.Clip = new Region();
                }
            }
        }

        /// <summary>
        /// Same layout as DrawDescriptorTNV with the colours inverted: black text on a white box,
        /// or on an orange box when several trains share the track.
        /// </summary>
        private void DrawDescriptorReal(Graphics g, string descriptor, RectangleF defaultBounds, bool isMultiple)
        {
            if (!string.IsNullOrEmpty(descriptor))
            {
                RectangleF scaled = new RectangleF();
                scaled = Common.VectorUI.Math.Scale(graphic, defaultBounds, Scale);
                Brush color = Brushes.White;
                if (isMultiple)
                {
                    color = Brushes.Orange;
                }
                g.FillRectangle(color, scaled);
                using (var f = new Font(FontFamily.GenericSansSerif, scaled.Height * 0.58f))
                {
                    g.Clip = new Region(scaled);
                    var size = g.MeasureString(descriptor, f);
                    var point = new PointF(scaled.X + ((scaled.Width - size.Width) / 2),
                        scaled.Y + ((scaled.Height - size.Height) / 2));
                    g.DrawString(descriptor, f, Brushes.Black, point);
                    g.Clip = new Region();
                }
            }
        }

        /// <summary>
        /// Finds the end button that owns the drawn group with a linear search. If it is the
        /// selected end button of its route-mode group, a violet frame is drawn around it. The
        /// search stops at the first button whose group matches and that has a logical group.
        /// </summary>
        private void EndButton_OnAfterDraw(Group sender, Graphics g)
        {
            foreach (var kvp in endButtonIndex)
            {
                if (kvp.Value == sender && kvp.Key.LogicalGroup != null)
                {
                    var routeModeGroup = kvp.Key.LogicalGroup.RouteModeGroup;
                    if (routeModeGroup.SelectedEndButton == kvp.Key)
                    {
                        RectangleF bounds = BoundingBox.Bounds(ComputeBounds(sender));
                        // The frame sits 3 drawing units outside the bounds before scaling. The
                        // pen width also scales: at scale 1.5 it is 6 px.
                        bounds.Inflate(3, 3);
                        bounds = Common.VectorUI.Math.Scale(graphic, bounds, Scale);
                        Pen pen = new Pen(Color.Violet);
                        try
                        {
                            pen.Width = 4*Scale;
                            pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                            g.DrawRectangle(pen, bounds.Left, bounds.Top, bounds.Width, bounds.Height);
                        }
                        finally
                        {
                            pen.Dispose();
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Adds two overlays. A lime bar 20% of the signal's height is drawn just under its box
        /// when the aspect is TurnedUpProceed. A violet frame is drawn when the signal is the
        /// selected or end-button signal of its start track's route-mode group.
        /// </summary>
        private void Signal_OnAfterDrawGroup(Group sender, Graphics g)
        {
            var signal = sender.Tag as Signal;
            if (signal.SignalAspect == Signal.VisualAspect.TurnedUpProceed)
            {
                var bounds = Common.VectorUI.Math.Scale(graphic, BoundingBox.Bounds(ComputeBounds(sender)), Scale);
                // The bar starts at the bottom edge of the scaled box, so it lies outside the
                // signal's own shapes.
                var shunt = new RectangleF(bounds.Left, bounds.Bottom, bounds.Width, bounds.Height*0.2f);
                g.FillRectangle(Brushes.LimeGreen, shunt);
            }
            if (signal.StartTrack != null)
            {
                var routeGroup = signal.StartTrack.LogicalGroup.RouteModeGroup;
                if (routeGroup != null && (routeGroup.SelectedSignal == signal ||
                    routeGroup.EndButtonSignal == signal))
                {
                    RectangleF bounds = BoundingBox.Bounds(ComputeBounds(sender));
                    bounds.Inflate(3, 3);
                    bounds = Common.VectorUI.Math.Scale(graphic, bounds, Scale);
                    Pen pen = new Pen(Color.Violet);
                    try
                    {
                        pen.Width = 4*Scale;
                        pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        g.DrawRectangle(pen, bounds.Left, bounds.Top, bounds.Width, bounds.Height);
                    }
                    finally
                    {
                        pen.Dispose();
                    }
                }

            }
            
        }


        private void RouteModeGroup_ModeChange(RouteModeGroup sender)
        {
            UpdateRequired = true;
        }
        /// <summary>
        /// Frames a mode button when its owning group reports the sub-group's mode name, already
        /// stripped of "BUTTON_" in Connect, as active.
        /// </summary>
        private void ButtonDraw(Group sender, Graphics g)
        {

            if (routeModeGroups.ContainsKey(sender))
            {
                var group = routeModeGroups[sender];
                if (group.IsActive(sender.ID))
                {
                    RectangleF bounds = BoundingBox.Bounds(ComputeBounds(sender));
                    bounds.Inflate(3, 3);
                    bounds = Common.VectorUI.Math.Scale(graphic, bounds, Scale);
                    Pen pen = new Pen(Color.Violet);
                    try
                    {
                        pen.Width = 4 * Scale;
                        pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        g.DrawRectangle(pen, bounds.Left, bounds.Top, bounds.Width, bounds.Height);
                    }
                    finally
                    {
                        pen.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Lock and unlock calls are meant to be paired. The unlock that brings the count to zero
        /// renders any redraw that was held back.
        /// </summary>
        void unlockPanel()
        {
            LockCount--;
        }

        void lockPanel()
        {
            LockCount++;
        }
        /// <summary>
        /// Detaches the event handlers that are tied to switches, tracks and signals, clears the
        /// switch and track indexes, and drops the reference to the simulation.
        /// </summary>
        public void Disconnect()
        {
            foreach (var kvp in switchIndex)
            {
                var sw = kvp.Key;
                sw.onSwitchRouteIncr -= switch_Route_Increase;
                sw.onSwitchRouteDecr -= switch_Route_Decrease;
                sw.lockchange -= switch_Lock_Change;
                sw.stateChangeRealLife -= switch_YardState_Change;
                sw.stateChangeRealLifeOOC -= switch_YardState_ChangeOOC;
                sw.switchLinkedTrackOccChange -= switch_LinkedTrack_Occ_Change;
                sw.switchLinkedTrackCascadeChange -= sw_switchLinkedTrackCascadeChange;
            }
            foreach (var kvp in trackIndex)
            {
                var track = kvp.Key;
                track.OnOccupy -= On_Track_Occupy;
                track.OnDeoccupy -= On_Track_Deoccupy;
                track.onCascadeChange -= On_Track_CascadeChange;
                track.onRealDescriptorChange -= trk_onRealDescriptorChange;
            }
            foreach (var kvp in signalIndex)
            {
                var sig = kvp.Key;
                sig.onLogAspectChange -= new LogAspectChange(On_Signal_Aspect_Change);
            }

            trackIndex.Clear();
            switchIndex.Clear();

            simulation = null;
        }

        /// <summary>
        /// Collects the vertices of the group's own elements and of its direct sub-groups only,
        /// without going deeper. Only polygons, rectangles and polylines add points. Callers turn
        /// the points into a rectangle with BoundingBox.Bounds.
        /// </summary>
        private PointF[] ComputeBounds(Group group)
        {
            List<PointF> points = new List<PointF>();
            foreach (Group g in group.SubGroups)
            {
                CollectPoints(points, g.Elements);
            }
            CollectPoints(points, group.Elements);

            return points.ToArray();
        }

        private static void CollectPoints(List<PointF> points, IEnumerable<Element> elements)
        {
            foreach (Element e in elements)
            {
                if (e is Polygon)
                {
                    points.AddRange((e as Polygon).Points);
                }
                else if (e is Rect)
                {
                    points.AddRange((e as Rect).Points);
                }
                else if (e is Polyline)
                {
                    points.AddRange((e as Polyline).Points);
                }
            }
        }

        /// <summary>
        /// Drawing group IDs are a kind prefix followed by the object's name, optionally followed
        /// by "_" and more text. FindGroup applies that rule.
        /// </summary>
        private Group FindSwitch(Switch sw)
        {
            return FindGroup(ElementsGroup, "SWITCH_" + sw.Description);
        }

        private Group FindEndButton(EndButton eb)
        {
            return FindGroup(ElementsGroup, "EXIT_" + eb.FriendlyName);
        }

        private Group FindTrack(Track trk)
        {
            return FindGroup(ElementsGroup, "TRACK_" + trk.Description);
        }

        private Group FindSignal(Signal sig)
        {
            return FindGroup(ElementsGroup, "SIGNAL_" + sig.Description);
        }

        private Group FindDescriptor(Track track)
        {
            return FindGroup(DescriptorsGroup, "TRACK_" + track.Description);
        }

        private Group FindDescriptor(Section section)
        {
            return FindGroup(DescriptorsGroup, "ABS_" + section.Description);
        }

        /// <summary>
        /// Caches the group after the first successful lookup. A null result is not cached, so a
        /// missing group is searched for again on every access.
        /// </summary>
        private Group ElementsGroup
        {
            get
            {
                if (elementsGroup == null)
                {
                    elementsGroup = graphic.Groups.Find(group => group.ID == "ELEMENTS");
                }
                return elementsGroup;
            }
        }

        private Group ZoomRectsGroup
        {
            get
            {
                if (zoomRectsGroup == null)
                {
                    zoomRectsGroup = graphic.Groups.Find(group => group.ID == "ZOOMRECTS");
                }
                return zoomRectsGroup;
            }
        }

        private Group DescriptorsGroup
        {
            get
            {
                if (descriptorsGroup == null)
                {
                    descriptorsGroup = graphic.Groups.Find(group => group.ID == "DESCRIPTORS");
                }
                return descriptorsGroup;
            }
        }

        private Group StaticGroup
        {
            get
            {
                if (staticGroup == null)
                {
                    staticGroup = graphic.Groups.Find(group => group.ID == "STATIC");
                }
                return staticGroup;
            }
        }

        /// <summary>
        /// Searches direct sub-groups only and returns the first match in list order. An ID matches
        /// when it equals the key or continues with "_". For example, "TRACK_12" matches "TRACK_12"
        /// and "TRACK_12_A" but not "TRACK_123".
        /// </summary>
        private Group FindGroup(Group root, string toMatch)
        {
            return root.SubGroups.Find(group =>
            {
                bool okay = false;
                if (group.ID.StartsWith(toMatch))
                {
                    int len = toMatch.Length;
                    if (group.ID.Length == len)
                    {
                        okay = true;
                    }
                    else if (group.ID.Length > len && group.ID[len] == '_')
                    {
                        okay = true;
                    }
                }
                return okay;
            });
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Each handler below works out the whole layer set again for the changed object instead of
        /// applying only the change. The Render* method it calls ends by requesting a redraw.
        /// </summary>
        private void On_Signal_Aspect_Change(Signal signal, Signal.VisualAspect aspect)
        {
            RenderSignal(signal);
        }

        private void On_Signal_Warning_Change(object sender, EventArgs e)
        {
            RenderSignal(sender as Signal);
        }

        private void On_Track_CascadeChange(Track track, CascadeEventArgs args)
        {
            RenderTrack(track);
        }

        private void On_Track_Occupy(object sender, EventArgs e)
        {
            RenderTrack((Track)sender);
        }

        private void On_Track_Deoccupy(object sender, EventArgs e)
        {
            RenderTrack((Track)sender);
        }

        private void sw_switchLinkedTrackCascadeChange(Switch sender)
        {
            RenderSwitch(sender);
        }

        private void switch_LinkedTrack_Occ_Change(object sender)
        {
            RenderSwitch(sender as Switch);
        }

        private void switch_YardState_ChangeOOC(object sender, SwitchStateChangeArgs e)
        {
            RenderSwitch(sender as Switch);
        }

        private void switch_YardState_Change(object sender, SwitchStateChangeArgs e)
        {
            RenderSwitch(sender as Switch);
        }

        private void switch_Lock_Change(object sender, EventArgs e)
        {
            RenderSwitch(sender as Switch);
        }

        private void switch_Route_Decrease(object sender)
        {
            RenderSwitch(sender as Switch);
        }

        private void switch_Route_Increase(object sender)
        {
            RenderSwitch(sender as Switch);
        }
        #endregion

        #region Non-UI Fields

        private bool debugoutput = true;
        #endregion

        /// <summary>
        /// Zoom factor from drawing units to bitmap pixels. The zoom handlers and SetView write
        /// this field directly instead of going through the property.
        /// </summary>
        private float scale = 1.0f;
        public float Scale
        {
            get
            {
                float scale = this.scale;
                return scale;
            }
            set
            {
                scale = value;
            }
        }


        /// <summary>
        /// A section maps to the helper that holds its descriptor groups and raises its
        /// descriptor-change event.
        /// </summary>
        private Dictionary<Section, DescriptorHelper> sectionIndex = new Dictionary<Section, DescriptorHelper>();
        /// <summary>
        /// Reverse lookup from a section descriptor group to its section, used by OnDescriptorDraw
        /// to tell section boxes from track boxes.
        /// </summary>
        private readonly Dictionary<Group, Section> sectionDescriptorIndex = new Dictionary<Group, Section>();
        private readonly Dictionary<Group, RectangleF> sectionBoxIndex = new Dictionary<Group, RectangleF>();

        /// <summary>
        /// Track descriptor boxes: the group maps to its track and to its box in drawing
        /// coordinates.
        /// </summary>
        private readonly Dictionary<Group, Track> descriptorIndex = new Dictionary<Group, Track>();
        private readonly Dictionary<Group, RectangleF> descriptorBoxIndex = new Dictionary<Group,RectangleF>();

        /// <summary>
        /// Hit tables keyed by rectangles in drawing coordinates. IsHit scans them in order:
        /// signals, end buttons, mode buttons, tracks. Identical rectangles share one key.
        /// </summary>
        private Dictionary<RectangleF, Track> trackHitRects = new Dictionary<RectangleF, Track>();
        private Dictionary<RectangleF, Signal> signalHitRects = new Dictionary<RectangleF, Signal>();
        private Dictionary<RectangleF, EndButton> endButtonHitRects = new Dictionary<RectangleF, EndButton>();
        private Dictionary<RectangleF, KeyValuePair<RouteModeGroup, RouteModeGroup.Mode>> modeHitRects = new Dictionary<RectangleF, KeyValuePair<RouteModeGroup, RouteModeGroup.Mode>>();
        /// <summary>
        /// Maps each mode-button sub-group to its owning route-mode group for ButtonDraw.
        /// </summary>
        private Dictionary<Group, RouteModeGroup> routeModeGroups = new Dictionary<Group, RouteModeGroup>();

        private void VectorPanel_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        #region toggleRealTNV
        /// <summary>
        /// With CheckOnClick set, the button changes its Checked state before Click is raised, so
        /// Checked already holds the new setting here.
        /// </summary>
        private void toggleRealTNV_Click(object sender, EventArgs e)
        {
            ShowRealTrainIDs = toggleRealTNV.Checked;
            SetTNVButton();
            UpdateRequired = true;
        }

        /// <summary>
        /// Picks the toggle icon from the current setting: tnv_off while real IDs are shown, tnv_on
        /// otherwise.
        /// </summary>
        private void SetTNVButton()
        {
            if (ShowRealTrainIDs)
            {
                toggleRealTNV.Image = Resources.tnv_off;
            } else
            {
                toggleRealTNV.Image = Resources.tnv_on;
            }
        }
        #endregion

        /// <summary>
        /// A close by the user only hides the form and cancels the close, so the panel and its
        /// subscriptions stay alive for the next show. Other close reasons close it normally.
        /// </summary>
        private void VectorPanel_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                // hide the form until the user clicks the icon in the taskbar
                this.Hide();
            }

        }
        #region toggleMDI
        /// <summary>
        /// Passes this form to the subscribers. The delegate starts as a no-op, so it is never
        /// null.
        /// </summary>
        private void toggleMDI_Click(object sender, EventArgs e)
        {
            toggleMDIRequestedHandler.Invoke(this);
        }

        #endregion

        private void VectorPanel_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        /// <summary>
        /// KeyPreview lets the form see keys before its child controls. They are forwarded to the
        /// simulation only while the form is not an MDI child.
        /// </summary>
        private void VectorPanel_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.MdiParent == null)  // only process if not dockable
                simulation.TriggerKeyDown(e);
        }

        private void VectorPanel_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.MdiParent == null)
                simulation.TriggerKeyUp(e);
        }

        /// <summary>
        /// Disposes the designer container when there is one, then lets the form release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and the black panel that holds the canvas picture box. Init later
        /// inserts the zoom-area buttons after the first separator. The form is TopMost, and the
        /// constructor overrides the border style set here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VectorPanel));
            this.toolStrip1 = new ToolStrip();
            this.toggleMDI = new ToolStripButton();
            this.toggleRealTNV = new ToolStripButton();
            this.toolStripButton1 = new ToolStripButton();
            this.toolStripButton2 = new ToolStripButton();
            this.toolStripButton3 = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.hoverTextLabel = new ToolStripLabel();
            this.panel = new Panel();
            this.canvas = new PictureBox();
            this.toolStrip1.SuspendLayout();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.AccessibleDescription = null;
            this.toolStrip1.AccessibleName = null;
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.BackgroundImage = null;
            this.toolStrip1.Font = null;
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.toggleMDI,
            this.toggleRealTNV,
            this.toolStripButton1,
            this.toolStripButton2,
            this.toolStripButton3,
            this.toolStripSeparator1,
            this.toolStripSeparator2,
            this.hoverTextLabel});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = ToolStripRenderMode.System;
            // 
            // toggleMDI
            // 
            this.toggleMDI.AccessibleDescription = null;
            this.toggleMDI.AccessibleName = null;
            resources.ApplyResources(this.toggleMDI, "toggleMDI");
            this.toggleMDI.BackgroundImage = null;
            this.toggleMDI.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toggleMDI.Image = Resources.app_nonmdi;
            this.toggleMDI.Name = "toggleMDI";
            this.toggleMDI.Click += new EventHandler(this.toggleMDI_Click);
            // 
            // toggleRealTNV
            // 
            this.toggleRealTNV.AccessibleDescription = null;
            this.toggleRealTNV.AccessibleName = null;
            resources.ApplyResources(this.toggleRealTNV, "toggleRealTNV");
            this.toggleRealTNV.BackColor = SystemColors.Control;
            this.toggleRealTNV.BackgroundImage = null;
            this.toggleRealTNV.CheckOnClick = true;
            this.toggleRealTNV.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toggleRealTNV.Image = Resources.tnv_on;
            this.toggleRealTNV.Name = "toggleRealTNV";
            this.toggleRealTNV.Click += new EventHandler(this.toggleRealTNV_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.AccessibleDescription = null;
            this.toolStripButton1.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.BackgroundImage = null;
            this.toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = Resources.zoom_in;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Click += new EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.AccessibleDescription = null;
            this.toolStripButton2.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            this.toolStripButton2.BackgroundImage = null;
            this.toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = Resources.zoom_out;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Click += new EventHandler(this.toolStripButton2_Click);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.AccessibleDescription = null;
            this.toolStripButton3.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton3, "toolStripButton3");
            this.toolStripButton3.BackgroundImage = null;
            this.toolStripButton3.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButton3.Image = Resources.arrow_out;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Click += new EventHandler(this.toolStripButton3_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.AccessibleDescription = null;
            this.toolStripSeparator1.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.AccessibleDescription = null;
            this.toolStripSeparator2.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // hoverTextLabel
            // 
            this.hoverTextLabel.AccessibleDescription = null;
            this.hoverTextLabel.AccessibleName = null;
            resources.ApplyResources(this.hoverTextLabel, "hoverTextLabel");
            this.hoverTextLabel.BackgroundImage = null;
            this.hoverTextLabel.Name = "hoverTextLabel";
            // 
            // panel
            // 
            this.panel.AccessibleDescription = null;
            this.panel.AccessibleName = null;
            resources.ApplyResources(this.panel, "panel");
            this.panel.BackColor = Color.Black;
            this.panel.BackgroundImage = null;
            this.panel.Controls.Add(this.canvas);
            this.panel.Font = null;
            this.panel.Name = "panel";
            this.panel.MouseMove += new MouseEventHandler(this.panel_MouseMove);
            this.panel.MouseDown += new MouseEventHandler(this.panel_MouseDown);
            this.panel.MouseUp += new MouseEventHandler(this.panel_MouseUp);
            this.panel.SizeChanged += new EventHandler(this.panel_SizeChanged);
            this.panel.MouseEnter += new EventHandler(this.panel_MouseEnter);
            // 
            // canvas
            // 
            this.canvas.AccessibleDescription = null;
            this.canvas.AccessibleName = null;
            resources.ApplyResources(this.canvas, "canvas");
            this.canvas.BackColor = Color.Black;
            this.canvas.BackgroundImage = null;
            this.canvas.Font = null;
            this.canvas.ImageLocation = null;
            this.canvas.Name = "canvas";
            this.canvas.TabStop = false;
            this.canvas.MouseLeave += new EventHandler(this.canvas_MouseLeave);
            this.canvas.MouseMove += new MouseEventHandler(this.canvas_MouseMove);
            this.canvas.MouseClick += new MouseEventHandler(this.canvas_MouseClick);
            this.canvas.MouseDown += new MouseEventHandler(this.canvas_MouseDown);
            this.canvas.MouseUp += new MouseEventHandler(this.canvas_MouseUp);
            this.canvas.MouseEnter += new EventHandler(this.canvas_MouseEnter);
            // 
            // VectorPanel
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.panel);
            this.Controls.Add(this.toolStrip1);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Icon = null;
            this.KeyPreview = true;
            this.Name = "VectorPanel";
            this.TopMost = true;
            this.FormClosed += new FormClosedEventHandler(this.VectorPanel_FormClosed);
            this.KeyPress += new KeyPressEventHandler(this.VectorPanel_KeyPress);
            this.KeyUp += new KeyEventHandler(this.VectorPanel_KeyUp);
            this.FormClosing += new FormClosingEventHandler(this.VectorPanel_FormClosing);
            this.KeyDown += new KeyEventHandler(this.VectorPanel_KeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
