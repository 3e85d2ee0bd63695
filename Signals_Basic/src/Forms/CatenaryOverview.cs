/*
 * Draws the simulation's catenary plan in a window that can be panned and zoomed, and lets the
 * user operate connectors on it. The constructor loads the plan into an SVGraphic, links its
 * groups to the simulation's catenary groups and connectors through two dictionaries, and then
 * draws once. A power change recolours the linked group and asks for a redraw; while Locked is
 * set, that redraw waits until unlocking, so many changes give one Render. A mouse press either
 * hits a connector rectangle, mapped back through Scale, or starts a drag that moves the
 * PictureBox; on release the drag offset is folded into ZoomPoint and the view is redrawn.
 */
using Common.svgops;
using Common.svgops.Elements;
using Signals_Basic.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.Infrastructure.Catenary;
using Common.Helpers;
using Group = Common.svgops.Elements.Group;


namespace Signals_Basic.Forms
{
    public partial class CatenaryOverview : Form
    {
        /// <summary>
        /// Zoom bounds are checked before multiplying, so Scale can end slightly past them; for
        /// example, 3.7 grows to 3.885.
        /// </summary>
        private const float MAXZOOM = 3.75f;
        private const float MINZOOM = 0.05f;
        private const float ZOOMSTEP = 0.05f;

        /// <summary>
        /// Starting and reset value of Scale, which Render and hit testing both use as the current
        /// zoom.
        /// </summary>
        private const float DEFAULTSCALE = 0.10833f;
        private const float PRIMARY_SCALE_FACTOR = 4f;

        private readonly Color NORMAL_SCHEMATIC_COLOR = Color.FromArgb(50, 50, 50);
        /// <summary>
        /// This field is not read anywhere in this class; Update colours unpowered groups with each
        /// group's UIColor.
        /// </summary>
        private Color UNPOWERED_SCHEMATIC_COLOR = Color.FromArgb(255, 255, 0);

        private readonly Color BACKGROUND = Color.FromArgb(0, 0, 0);

        private Sim simulation;
        private SVGraphic graphic;
        public float Scale { get; set; } = DEFAULTSCALE;

        /// <summary>
        /// ZoomPoint in graphic coordinates, used at load time and by the reset-view button.
        /// </summary>
        private PointF CENTER_POINT = new PointF(-7595.86f, -978.5f);

        private readonly Cursor hand;
        private readonly Cursor grab;

        /// <summary>
        /// Maps each non-power-rail catenary group to its drawn group so that Update can restyle
        /// it; the map is created on first access.
        /// </summary>
        private Dictionary<CatenaryGroup, Group> index;
        private Dictionary<CatenaryGroup, Group> Index
        {
            get { if (index == null) index = new Dictionary<CatenaryGroup, Group>(); return index; }
        }

        /// <summary>
        /// Maps each clickable drawn connector group to its model; IsHitPoint searches only these
        /// groups.
        /// </summary>
        private Dictionary<Group, CatenaryConnector> connectorIndex;
        private Dictionary<Group, CatenaryConnector> ConnectorIndex
        {
            get { if (connectorIndex == null) connectorIndex = new Dictionary<Group, CatenaryConnector>(); return connectorIndex; }
        }

        private bool updateRequired = false;
        /// <summary>
        /// Setting this to true renders at once unless Locked is set. Render runs only when the
        /// value changes from false to true, and the flag is cleared afterwards, so each later
        /// request renders again.
        /// </summary>
        private bool UpdateRequired
        {
            get { return updateRequired; }
            set
            {
                if (updateRequired != value)
                {
                    updateRequired = value;
                    if (!Locked && updateRequired)
                    {
                        Render();
                        updateRequired = false;
                    }
                }
            }
        }

        private bool locked = false;
        /// <summary>
        /// Only a change from true to false has an effect: it renders once if a redraw was
        /// requested while locked, then clears the request.
        /// </summary>
        public bool Locked
        {
            get { return locked; }
            set
            {
                if (Locked && !value)
                {
                    locked = value;
                    if (UpdateRequired)
                    {
                        Render();
                        UpdateRequired = false;
                    }
                }
                else
                    locked = value;
            }
        }

        private bool dragging = false;
        /// <summary>
        /// Ending a drag moves the view by the distance the canvas was dragged, then puts the
        /// canvas back in the centre. Example: with Scale 0.5 and the canvas 40 px right of centre,
        /// difference.X is -40, so ZoomPoint.X grows by 80 graphic units.
        /// </summary>
        public bool Dragging
        {
            get { return dragging; }
            set
            {
                if (dragging != value)
                {
                    dragging = value;

                    // When no longer dragging.
                    if (!dragging)
                    {
                        Point origin = new Point((panel.Width - canvas.Width) / 2, (panel.Height - canvas.Height) / 2);
                        Point backupOrigin = canvas.Location;
                        Point difference = new Point(origin.X - backupOrigin.X, origin.Y - backupOrigin.Y);

                        graphic.ZoomPoint = new PointF(graphic.ZoomPoint.X - difference.X / Scale,
                            graphic.ZoomPoint.Y - difference.Y / Scale);

                        Render();
                        CenterCanvas();
                    }
                }
            }
        }

        private Point dragPoint;
        /// <summary>
        /// Grab position in canvas coordinates; both MouseMove handlers subtract it so the point
        /// under the cursor stays fixed.
        /// </summary>
        public Point DragPoint
        {
            get { return dragPoint; }
            set { dragPoint = value; }
        }

        /// <summary>
        /// The order matters: the canvas must be centred and its bitmap created before LoadGraphic
        /// reads the canvas size and Render draws into canvas.Image.
        /// </summary>
        public CatenaryOverview(Sim simulation)
        {
            InitializeComponent();
            this.simulation = simulation;

            panel.BackColor = BACKGROUND;

            hand = CustomCursors.CreateCursor(Resources.hand, 0, 0);
            grab = CustomCursors.CreateCursor(Resources.grab, 0, 0);

            if (Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Settings.Default.CatenaryOverviewLocation))
                    Location = Settings.Default.CatenaryOverviewLocation;
                if (Is.Valid(Settings.Default.CatenaryOverviewSize))
                    Size = Settings.Default.CatenaryOverviewSize;
            }

            panel.Cursor = hand;

            Scale = DEFAULTSCALE;

            CenterCanvas();

            // The backing bitmap keeps the canvas size it had here; Render draws into it.
            canvas.Image = new Bitmap(canvas.Width, canvas.Height);

            MouseWheel += panel_MouseWheel;

            LoadGraphic();
            Connect();
            Render();
        }

        /// <summary>
        /// Places the canvas in the middle of the panel; this is also the origin that the Dragging
        /// setter measures against.
        /// </summary>
        private void CenterCanvas()
        {
            canvas.Location = new Point((panel.Width - canvas.Width) / 2, (panel.Height - canvas.Height) / 2);
        }

        /// <summary>
        /// Needs LoadGraphic to have run, because both steps search graphic.Groups.
        /// </summary>
        public void Connect()
        {
            ConnectUI();
            ConnectGroups();
        }

        /// <summary>
        /// For each simulation connector, looks under the root group whose ID starts with
        /// CONNECTORS for a subgroup with ID "CNR_" plus the connector's name. If there is no such
        /// root, or the system is not Valid, no connector becomes clickable. An entry that is
        /// already present is skipped.
        /// </summary>
        private void ConnectUI()
        {
            Group connectors = GetRoot("CONNECTORS");
            if (connectors != null && simulation.catenarySystem.Valid)
            {
                for (int i = 0; i < simulation.catenarySystem.Count; i++)
                {
                    CatenaryConnector connectorModel = simulation.catenarySystem[i];

                    string name = "CNR_" + connectorModel.Name;

                    Group uiConnector = connectors.SubGroups.Find(delegate (Group group) { return group.ID == name; });

                    if (uiConnector != null && !ConnectorIndex.ContainsKey(uiConnector))
                        ConnectorIndex.Add(uiConnector, connectorModel);
                }
            }
        }

        /// <summary>
        /// Subscribes to power changes for every group that is not a power rail, even one with no
        /// matching drawing; Update ignores groups that are not in Index.
        /// </summary>
        private void ConnectGroups()
        {
            Group groups = GetRoot("GROUPS");
            if (groups != null)
            {
                for (int i = 0; i < simulation.catenaryGroups.Count; i++)
                {
                    if (!simulation.catenaryGroups[i].IsPowerRail)
                    {
                        simulation.catenaryGroups[i].onPowerChange += CatenaryOverview_onPowerChange;


                        Group group = groups.SubGroups.Find(delegate (Group g) { return g.ID == simulation.catenaryGroups[i].ID; });
                        if (group != null && !Index.ContainsKey(simulation.catenaryGroups[i])) Index.Add(simulation.catenaryGroups[i], group);
                    }
                }
            }
        }

        /// <summary>
        /// Matches by ID prefix and returns the first top-level match, or null if none matches.
        /// </summary>
        private Group GetRoot(string name)
        {
            return graphic.Groups.Find(delegate (Group group) { return group.ID.StartsWith(name); });
        }

        /// <summary>
        /// Unsubscribes every group, including power rails, which were never subscribed; removing a
        /// handler that was never added does nothing.
        /// </summary>
        public void Disconnect()
        {
            for (int i = 0; i < simulation.catenaryGroups.Count; i++)
                simulation.catenaryGroups[i].onPowerChange -= CatenaryOverview_onPowerChange;

            simulation = null;
        }

        private void CatenaryOverview_onPowerChange(CatenaryGroup group)
        {
            Update(group);
        }

        /// <summary>
        /// Powered groups get the normal dark line at width 1, and unpowered groups get their own
        /// UIColor at width 2. Either way a redraw is requested, and it is held back if Locked is
        /// set.
        /// </summary>
        private void Update(CatenaryGroup group)
        {
            if (Index.ContainsKey(group))
            {
                if (group.Powered)
                {
                    index[group].DrawColor = NORMAL_SCHEMATIC_COLOR;
                    index[group].LineWidth = 1;
                }
                else
                {
                    index[group].DrawColor = group.UIColor;
                    index[group].LineWidth = 2;
                }

                UpdateRequired = true;
            }
        }

        /// <summary>
        /// Reads the plan as a byte resource, decodes it as UTF-8 text and parses that text as XML
        /// before building the graphic.
        /// </summary>
        private void LoadGraphic()
        {
            XmlDataDocument xml = new XmlDataDocument();


            var sequence = (byte[])simulation.rmPanel.GetObject("catenary_plan");
            string rmstring = Encoding.UTF8.GetString(sequence);
            
            xml.LoadXml(rmstring);

            // Represents how many times the graphic should zoom in from its original point when initialized.
            graphic = new SVGraphic(xml, PRIMARY_SCALE_FACTOR);

            // Operate on the groups to make them look distinct.
            SetSpecificGraphicProperties(graphic.Groups);

            // Uses the canvas size set in the designer; the graphic uses these half-sizes to
            // centre the drawing.
            graphic.CanvasHalfHeight = canvas.Height / 2;
            graphic.CanvasHalfWidth = canvas.Width / 2;

            graphic.ZoomPoint = CENTER_POINT;
        }

        /// <summary>
        /// Works depth-first through all nested groups. In groups whose ID starts with PLATFORM
        /// every element is filled; in other groups only Rect elements are filled.
        /// </summary>
        private void SetSpecificGraphicProperties(IEnumerable<Group> groups)
        {
            foreach (Group group in groups)
            {
                SetSpecificGraphicProperties(group.SubGroups);

                bool isplatform = group.ID.StartsWith("PLATFORM");

                foreach (Element element in group.Elements)
                {
                    if (isplatform || element is Rect)                    
                        element.Fill = Color.FromArgb(50, 50, 50);
                }
            }
        }

        private void SetLoadTime(long milliseconds)
        {
        }



        private void MainForm_Shown(object sender, EventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Clears the bitmap to black and draws the graphic at the current Scale, then invalidates
        /// the PictureBox so it repaints the updated image.
        /// </summary>
        private void Render()
        {
            Graphics graphics = Graphics.FromImage(canvas.Image);

            graphics.Clear(Color.Black);
            Common.svgops.Render.ToGraphics(graphic, graphics, Scale);
            graphics.Dispose();

            canvas.Invalidate();
        }

        /// <summary>
        /// The window is saved and hidden instead of closed when the user closes it, so the same
        /// instance and its subscriptions stay alive to be shown again; closes for other reasons go
        /// ahead.
        /// </summary>
        private void CatenaryOverview_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Settings.Default.RememberWorkspace)
            {
                Settings.Default.CatenaryOverviewSize = Size;
                Settings.Default.CatenaryOverviewLocation = Location;
            }

            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// Mouse coordinates here are already relative to the canvas. A hit on a connector
        /// dispatches by its type; a miss starts a drag and records the grab point.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseEventArgs e)
        {
            
            Group hitGroup = null;
            if (IsHitPoint(e.Location, out hitGroup))
            {
                if (ConnectorIndex.ContainsKey(hitGroup))
                {
                    CatenaryConnector connector = ConnectorIndex[hitGroup];

                    if (connector is CatenaryParallel)
                    {
                        ClickParallel(connector as CatenaryParallel);
                        return;
                    }
                    
                    if (connector is CatenarySerial)
                    {
                        ClickSerial(connector as CatenarySerial);
                        
                        return;
                    }
                    
                }
            }
            
            else
            {
                Dragging = true;
                DragPoint = e.Location;
                panel.Cursor = grab;
            }

        }

        private void ClickSerial(CatenarySerial cnrSerial)
        {

            // A danger-label mode applies to one click only and is cleared whether or not the
            // connector is Open. Labels change only when Open.
            if (simulation.PlacingDangerLabel)
            {

                if (cnrSerial.State == CatenaryConnector.Status.Open)
                {
                    cnrSerial.Danger = true;
                }

                simulation.PlacingDangerLabel = false;
                return;
            }

            if (simulation.RemovingDangerLabel)
            {
                
                if (cnrSerial.State == CatenaryConnector.Status.Open)
                {
                    cnrSerial.Danger = false;
                }

                simulation.RemovingDangerLabel = false;
                return;
            }


            // While Locked is set, the redraws requested by the move only mark a pending update,
            // and unlocking renders once.
            if (!cnrSerial.Danger)
            {
                Locked = true;
                cnrSerial.MoveRemote();
                Locked = false;
            }

        }

        /// <summary>
        /// Works the same way as ClickSerial: label modes apply to one click only, and otherwise an
        /// unlabelled connector is moved remotely while rendering is locked.
        /// </summary>
        private void ClickParallel(CatenaryParallel cnrParallel)
        {

            if (simulation.PlacingDangerLabel)
            {

                if (cnrParallel.State == CatenaryConnector.Status.Open)
                {
                    cnrParallel.Danger = true;
                }

                simulation.PlacingDangerLabel = false;
                return;
            }

            if (simulation.RemovingDangerLabel)
            {

                if (cnrParallel.State == CatenaryConnector.Status.Open)
                {
                    cnrParallel.Danger = false;
                }

                simulation.RemovingDangerLabel = false;
                return;
            }



            if (!cnrParallel.Danger)
            {
                Locked = true;
                cnrParallel.MoveRemote();
                Locked = false;
            }

        }


        private void canvas_MouseLeave(object sender, EventArgs e)
        {
            Dragging = false;
            panel.Cursor = Cursors.Default;
        }

        private void canvas_MouseUp(object sender, MouseEventArgs e)
        {
            Dragging = false;
            panel.Cursor = hand;
        }

        /// <summary>
        /// Order of priority: dragging, then placing a label, then removing a label, then the hover
        /// cursor. While dragging, the position is converted to panel coordinates by adding the
        /// canvas location, and the grab offset is then taken off.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (Dragging)
            {
                Point mousePosition = e.Location;
                mousePosition.Offset(canvas.Location.X, canvas.Location.Y);
                mousePosition.Offset(-DragPoint.X, -DragPoint.Y);

                canvas.Location = mousePosition;
                Cursor = grab;
                return;
            }

            if(simulation.PlacingDangerLabel)
            {
                Cursor = simulation.DangerLabelCursor;
                return;
            }

            if (simulation.RemovingDangerLabel)
            {
                Cursor = simulation.DangerLabelCancelCursor;
                return;
            }


            Group dummy;
            if (IsHitPoint(e.Location, out dummy))
                Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Converts the panel point to canvas coordinates before hit testing. Unlike a canvas
        /// click, this path calls Move and ignores the danger-label modes.
        /// </summary>
        private void panel_MouseDown(object sender, MouseEventArgs e)
        {
            Group hitGroup = null;
            Point canvasPoint = e.Location;
            canvasPoint.Offset(-canvas.Location.X, -canvas.Location.Y);
            if (IsHitPoint(canvasPoint, out hitGroup))
            {
                if (ConnectorIndex.ContainsKey(hitGroup))
                {
                    CatenaryConnector connector = ConnectorIndex[hitGroup];
                    if (connector is CatenaryParallel)
                    {
                        CatenaryParallel connectorParallel = connector as CatenaryParallel;
                        Locked = true;
                        connectorParallel.Move();
                        Locked = false;
                        return;
                    }
                    if (connector is CatenarySerial)
                    {
                        CatenarySerial connectorSerial = connector as CatenarySerial;
                        Locked = true;
                        connectorSerial.Move();
                        Locked = false;
                        return;
                    }
                }
            }
            else
            {
                Dragging = true;
                panel.Cursor = grab;
                Point dragOffset = e.Location;
                dragOffset.Offset(-canvas.Location.X, -canvas.Location.Y);
                DragPoint = dragOffset;
            }
        }

        /// <summary>
        /// Maps the screen point back into graphic coordinates at the current Scale and tests it
        /// against the first Rect of each connector group. The first group found wins; connector
        /// groups without a Rect can never be hit.
        /// </summary>
        private bool IsHitPoint(Point point, out Group group)
        {
            group = null;

            float x = point.X;
            float y = point.Y;

            foreach (KeyValuePair<Group, CatenaryConnector> pair in ConnectorIndex)
            {
                Group entry = pair.Key;

                Element main = entry.Elements.Find(delegate (Element e) { return e is Rect; });

                if (main != null)
                {

                    PointF altered = Common.svgops.Math.InverseScale(graphic, new PointF(x, y), Scale);

                    if (main.TestRect(altered))
                    {
                        group = entry;
                        break;
                    }
                }
            }

            return group != null;
        }

        private void panel_MouseUp(object sender, MouseEventArgs e)
        {

            Dragging = false;
            panel.Cursor = hand;
        }

        /// <summary>
        /// Here e.Location is already in panel coordinates, so only the grab offset is taken off.
        /// </summary>
        private void panel_MouseMove(object sender, MouseEventArgs e)
        {
            if (Dragging)
            {
                Point mousePosition = e.Location;
                mousePosition.Offset(-DragPoint.X, -DragPoint.Y);
                canvas.Location = mousePosition;
            }
        }

        /// <summary>
        /// Example: from the default 0.10833, one click gives 0.10833 × 1.05 ≈ 0.11375.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (Scale < MAXZOOM)
            {
                Scale *= 1f + ZOOMSTEP;
                Render();
            }
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            if (Scale > MINZOOM)
            {
                Scale *= 1f - ZOOMSTEP;
                Render();
            }
        }

        private void panel_SizeChanged(object sender, EventArgs e)
        {
            CenterCanvas();
        }

        private void toolStrip1_MouseEnter(object sender, EventArgs e)
        {
            panel.Cursor = Cursors.Default;
        }

        private void canvas_MouseEnter(object sender, EventArgs e)
        {
            panel.Cursor = hand;
        }

        private void panel_MouseEnter(object sender, EventArgs e)
        {
            panel.Cursor = hand;
        }

        /// <summary>
        /// Restores the starting zoom point and scale; the canvas position is left unchanged.
        /// </summary>
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            graphic.ZoomPoint = CENTER_POINT;
            Scale = DEFAULTSCALE;
            Render();
        }

        /// <summary>
        /// Delta/120 counts wheel notches and keeps its sign. One notch up multiplies Scale by
        /// 1.05, one notch down by 0.95, and two notches down by 0.9. The two branches differ only
        /// in which bound they check.
        /// </summary>
        private void panel_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (Scale < MAXZOOM)
                {
                    Scale *= 1f + ZOOMSTEP * (e.Delta / 120f);
                    Render();
                }
            }
            else
            {
                if (Scale > MINZOOM)
                {
                    Scale *= 1f + ZOOMSTEP * (e.Delta / 120f);
                    Render();
                }
            }

        }
    }
}
