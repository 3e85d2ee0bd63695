/*
 * Renders a rectangular block of a tile grid into a bitmap at a chosen scale, with an optional
 * text label above it, and offers a context menu for resizing, moving, deleting and window
 * options. Construction subscribes to the grid's tile-update event, then sets the label, sizes the
 * bitmap and draws, in that order, because the bitmap's size and position depend on the label
 * height and scale; SetScale repeats the same sequence. Canvas mouse events are forwarded as
 * TileWatchMouseEventArgs when a handler is attached, and otherwise a press is handled here by
 * opening the menu or hit-testing the grid. Delete, move, same-size and MDI requests are not
 * carried out here but raised through onChangeRequested for the owner to perform.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RenviRen.Properties;

namespace RenviRen.UI.TileDrawing.Controls
{

    public class TileWatch : UserControl
    {
        #region events
        /// <summary>
        /// Starts with an empty handler so the menu handlers can raise it without a null check even
        /// when nobody subscribes.
        /// </summary>
        public event OnTileWatchChangeRequested onChangeRequested = delegate(TileWatch a, TileWatchChange b) { return;  };
        /// <summary>
        /// Stays null until someone subscribes; the canvas handlers test for that, and a press
        /// falls back to DoMouseDown when it is null.
        /// </summary>
        public event OnMouseInteraction onMouseInteraction;
        #endregion

        #region accessors
        public bool IsFreeForm { get; set; }
        /// <summary>
        /// Given in tile units: X and Y index Grid.Tiles directly, and Width and Height count
        /// columns and rows.
        /// </summary>
        public Rectangle Area { get; private set; }
        /// <summary>
        /// Setting this alone neither resizes nor redraws; SetScale does both.
        /// </summary>
        public float Scale { get; set; }
        #endregion

        #region statics
        /// <summary>
        /// Menu scale presets. contextMenu_Opening compares Scale to them with exact float
        /// equality, so an imported scale matching none leaves every size item unchecked.
        /// </summary>
        private const float SCALE_TINY = 0.5f;
        private const float SCALE_SMALL = 0.75f;
        private const float SCALE_MEDIUM = 1f;
        private const float SCALE_LARGE = 1.5f;
        private const float SCALE_HUGE = 2.5f;

        /// <summary>
        /// Unscaled pixel size of one tile, used to size the bitmap and to offset both drawing and
        /// click points. A 3 by 2 area at scale 1 gives a 290 by 122 bitmap after int truncation.
        /// </summary>
        private const float COL_WIDTH = 96.886665f;
        private const float ROW_HEIGHT = 61f;

        #endregion

        #region class vars
        private TileGrid Grid;
        private Size PixelSize;
        /// <summary>
        /// Designer height of the label, kept so it can be restored after being shrunk or set to
        /// zero.
        /// </summary>
        private int OriginalLabelHeight;
        /// <summary>
        /// Static, so shared by every watch: the normal font is taken from the first label that
        /// sets it, and the small font is created once on demand.
        /// </summary>
        private static Font NormalLabelFont;
        private static Font SmallLabelFont;

        private IContainer components;
        private PictureBox canvas;
        private Label label;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem tinyMenu;
        private ToolStripMenuItem smallMenu;
        private ToolStripMenuItem mediumMenu;
        private ToolStripMenuItem largeMenu;
        private ToolStripMenuItem hugeMenu;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripMenuItem moveUpToolStripMenuItem;
        private ToolStripMenuItem moveToolStripMenuItem;
        private ToolStripSeparator splitterMenu;
        private ToolStripMenuItem setAllToThisSizeToolStripMenuItem;
        private ToolStripMenuItem toggleLabelToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem toggleMDIToolStripMenuItem;
        private ToolStripMenuItem alwaysOnTopToolStripMenuItem;
        #endregion

        #region constructors
        /// <summary>
        /// Class that holds a Tilegrid area, an image, and its own context menu
        /// </summary>
        /// <param name="Grid">The parent tile grid</param>
        /// <param name="area">The area of the grid this class should own</param>
        public TileWatch(TileGrid Grid, Rectangle area)
        {
            InitializeComponent();
            // Read before anything can shrink or hide the label.
            OriginalLabelHeight = label.Height;
            Scale = 1f;
            if (NormalLabelFont == null)
            {
                NormalLabelFont = label.Font;
            }
            Init(Grid, area);
        }

        private Font GetSmallFont()
        {
            if (SmallLabelFont == null)
            {
                SmallLabelFont = new Font(label.Font.FontFamily, 6.3f, FontStyle.Regular);
            }

            return SmallLabelFont;
        }

        /// <summary>
        /// Special construct of a tile watch from an import
        /// </summary>
        /// <param name="Grid">The parent tile grid</param>
        /// <param name="area">The area of the grid this class should own</param>
        /// <param name="scale">The drawing scale</param>
        /// <param name="labelVisible">Whether the label is shown</param>
        public TileWatch(TileGrid Grid, Rectangle area, float scale, bool labelVisible)
        {
            // A zero label height here makes InitialiseImage place the canvas at the top and leave
            // no room for the label.
            InitializeComponent();
            OriginalLabelHeight = label.Height;
            if (!labelVisible)
            {
                label.Height = 0;
                canvas.Top = 0;
            }
            this.Scale = scale;
            Init(Grid, area);
        }

        private void Init(TileGrid Grid, Rectangle area)
        {
            this.Area = area;
            this.Grid = Grid;
            // Removed again only when the delete item is chosen.
            Grid.OnTileUpdate += Grid_OnTileUpdate;
            SetLabel();
            InitialiseImage();

            Draw();
        }
        #endregion

        #region methods
        private void SetLabel()
        {
            // At scale 0.75 or below the label shows ComputedOperationNumber, or TileInfo when
            // that is null or empty, in the small font at 75% height; a zero height is left alone
            // so a hidden label stays hidden.
            if(Scale <= SCALE_SMALL)
            {
                string n = Grid.Tiles[Area.X, Area.Y].ComputedOperationNumber;
                if (string.IsNullOrEmpty(n))
                {
                    n = Grid.Tiles[Area.X, Area.Y].TileInfo;
                }
                label.Text = n;
                label.Font = GetSmallFont();
                if (label.Height != 0) label.Height = (int)(OriginalLabelHeight * 0.75f);
            }
            else
            {
                label.Text = Grid.Tiles[Area.X, Area.Y].TileInfo;
                label.Font = NormalLabelFont;
                if (label.Height != 0) label.Height = OriginalLabelHeight;
            }
        }

        private void InitialiseImage()
        {
            PixelSize = new Size((int)(Area.Width * COL_WIDTH * Scale), (int)(Area.Height * ROW_HEIGHT * Scale));
            if(canvas.Image != null)
            {
                // The previous bitmap is disposed before a new one of the new size replaces it.
                canvas.Image.Dispose();
            }
            canvas.Size = PixelSize;
            canvas.Image = new Bitmap(PixelSize.Width, PixelSize.Height);
            // The canvas sits just below the label, and the control's client area is sized to hold
            // both.
            canvas.Location = new Point(0, label.Height);
            this.ClientSize = new Size(canvas.Width, canvas.Height + label.Height);
        }

        private void Draw()
        {
            using (Graphics g = Graphics.FromImage(canvas.Image))
            {
                Matrix ma = new Matrix();
                // Shifts drawing left and up by the area's offset at the current scale, so the
                // area's top-left corner falls on the bitmap origin. For Area.X 4 at scale 1.5 the
                // shift is about 581.3 pixels.
                ma.Translate(-Area.X * COL_WIDTH * Scale, -Area.Y * ROW_HEIGHT * Scale);
                g.Transform = ma;

                for (int x = Area.X; x < Area.Right; x++)
                {
                    for (int y = Area.Y; y < Area.Bottom; y++)
                    {

                        // A tile whose left neighbour is a train descriptor is skipped; a
                        // descriptor instead draws its right neighbour first and then itself, even
                        // when that neighbour lies past Area.Right. Column 0 has no left
                        // neighbour, so it is always drawn.
                        bool ok = (x <= 0 || Grid.Tiles[x - 1, y].IsTrainDescriptor == false);
                        if (ok)
                        {
                            if (Grid.Tiles[x, y].IsTrainDescriptor)
                            {
                                Grid.Tiles[x + 1, y].Draw(g, Scale, true);
                            }
                            Grid.Tiles[x, y].Draw(g, Scale, true);
                        }
                    }
                }
            }
            // The bitmap was changed in place, so the PictureBox must be told to repaint.
            canvas.Invalidate();
        }
        #endregion

        #region events
        private void Grid_OnTileUpdate(Tile tile)
        {
            // Any update to a tile inside Area redraws the whole area; updates outside it are
            // ignored.
            if (Area.Contains(tile.Location))
            {
                Draw();
            }
        }
        private void contextMenu_Opening(object sender, CancelEventArgs e)
        {
            if(IsFreeForm)
            {
                // Free-form watches have no list position, so the move items are hidden for them.
                moveToolStripMenuItem.Visible = false;
                moveUpToolStripMenuItem.Visible = false;
            }
            tinyMenu.Checked = Scale == SCALE_TINY;
            smallMenu.Checked = Scale == SCALE_SMALL;
            mediumMenu.Checked = Scale == SCALE_MEDIUM;
            largeMenu.Checked = Scale == SCALE_LARGE;
            hugeMenu.Checked = Scale == SCALE_HUGE;
            // The always-on-top item appears only when the grandparent is a Form, is enabled only
            // when that form is not an MDI child, and its check mirrors TopMost.
            Form parentForm = this.Parent.Parent as Form;
            if (parentForm != null)
            {
                alwaysOnTopToolStripMenuItem.Visible = true;
                if(parentForm.MdiParent == null)
                {
                    alwaysOnTopToolStripMenuItem.Enabled = true;
                }
                else
                {
                    alwaysOnTopToolStripMenuItem.Enabled = false;
                }
                if(parentForm.TopMost)
                {
                    alwaysOnTopToolStripMenuItem.Checked = true;
                }
                else
                {
                    alwaysOnTopToolStripMenuItem.Checked = false;
                }
            }
            else
            {
                alwaysOnTopToolStripMenuItem.Visible = false;
            }

        }

        private void tinyMenu_Click(object sender, EventArgs e)
        {
            SetScale(TileWatch.SCALE_TINY);
        }

        private void smallMenu_Click(object sender, EventArgs e)
        {
            SetScale(TileWatch.SCALE_SMALL);
        }

        private void mediumMenu_Click(object sender, EventArgs e)
        {
            SetScale(TileWatch.SCALE_MEDIUM);
        }

        private void largeMenu_Click(object sender, EventArgs e)
        {
            SetScale(TileWatch.SCALE_LARGE);

        }

        private void hugeMenu_Click(object sender, EventArgs e)
        {
            SetScale(TileWatch.SCALE_HUGE);

        }

        private void canvas_MouseDown(object sender, MouseEventArgs e)
        {
            if (onMouseInteraction != null)
            {
                TileWatchMouseEventArgs we = new TileWatchMouseEventArgs(TileWatchMouseEventArgs.InteractionType.Down, e.X, e.Y, e.Button);
                onMouseInteraction(this, we);
            }
            else
            {
                DoMouseDown(e);
            }
        }

        /// <summary>
        /// Internal so an owner that handles forwarded events can still use the default behaviour.
        /// A right press opens the menu at the click's screen position; a left press passes the hit
        /// type and tile to Grid.MouseDown only when the hit test succeeds.
        /// </summary>
        internal void DoMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                contextMenu.Show(canvas.PointToScreen(e.Location));
            }
            else if (e.Button == MouseButtons.Left)
            {
                string type;
                Tile t;
                if (Grid.TestHit(Point.Round(GetClickPoint(e)), out type, out t, true))
                {
                    Grid.MouseDown(type, t, e.Button);
                }
            }
        }

        /// <summary>
        /// Runs the same hit test as a left press and reports only whether it found something.
        /// </summary>
        internal bool IsButton(MouseEventArgs e)
        {
            string type;
            Tile t;
            return Grid.TestHit(Point.Round(GetClickPoint(e)), out type, out t, true);
        }



        /// <summary>
        /// Turns a canvas pixel into a grid point: undo this watch's scale, add the area's pixel
        /// offset, then apply the grid's own scale. For Area.X 2, e.X 150, Scale 1.5 and Grid.Scale
        /// 1, x is 193.77 + 100 = 293.77.
        /// </summary>
        private PointF GetClickPoint(MouseEventArgs e)
        {
            PointF Point = new PointF(
            (Area.X * COL_WIDTH + e.X / Scale) * Grid.Scale,
            (Area.Y * ROW_HEIGHT + e.Y / Scale) * Grid.Scale);
            return Point;
        }
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Unsubscribed first so the removed watch stops redrawing on later tile updates.
            Grid.OnTileUpdate -= Grid_OnTileUpdate;
            onChangeRequested(this, TileWatchChange.Delete);

        }

        private void moveUpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            onChangeRequested(this, TileWatchChange.MoveUp);
        }

        private void moveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            onChangeRequested(this, TileWatchChange.MoveDown);
        }

        /// <summary>
        /// Comma-separated X, Y, width, height, scale and label flag, written with invariant
        /// culture so the scale always uses a dot and cannot add a comma; 4,0,3,2,0.75,1 is an
        /// example. The fields match the importing constructor's parameters.
        /// </summary>
        public string ExportInfo
        {
            get { return string.Format("{0},{1},{2},{3},{4},{5}",
                Area.X.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Area.Y.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Area.Width.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Area.Height.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Scale.ToString(System.Globalization.CultureInfo.InvariantCulture),
                label.Height == 0 ? "0" : "1"
                ) 
            ; }
        }

        private void setAllToThisSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            onChangeRequested(this, TileWatchChange.SetSameSize);


        }

        /// <summary>
        /// Label first, because its height sets the canvas position and client size that
        /// InitialiseImage computes before Draw fills the new bitmap.
        /// </summary>
        internal void SetScale(float s)
        {
            Scale = s;
            SetLabel();
            InitialiseImage();

            Draw();
        }

        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (onMouseInteraction != null)
            {
                TileWatchMouseEventArgs we = new TileWatchMouseEventArgs(TileWatchMouseEventArgs.InteractionType.Move, e.X, e.Y, e.Button);
                onMouseInteraction(this, we);
            }
        }

        private void canvas_MouseUp(object sender, MouseEventArgs e)
        {
            if (onMouseInteraction != null)
            {
                TileWatchMouseEventArgs we = new TileWatchMouseEventArgs(TileWatchMouseEventArgs.InteractionType.Up, e.X, e.Y, e.Button);
                onMouseInteraction(this, we);
            }
        }

        /// <summary>
        /// Shows or hides the label. At small scales the restored height is 70% of the original, so
        /// 20 becomes 14. For free-form watches Top moves by the same amount in the opposite
        /// direction, so the canvas keeps its place on screen.
        /// </summary>
        private void toggleLabelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int h = OriginalLabelHeight;
            if (Scale <= SCALE_SMALL)
            {
                h = (int)(OriginalLabelHeight * 0.7f);
            }

            if (label.Height == 0)
            {
                label.Height = h;
                canvas.Top = h;
                if (IsFreeForm) // can only do this for free forms
                {
                    this.Top -= h;
                }
            }
            else
            {
                label.Height = 0;
                canvas.Top = 0;
                if (IsFreeForm)
                {
                    this.Top += h;
                }
            }
        }

        /// <summary>
        /// A right press on the label opens the same menu as one on the canvas.
        /// </summary>
        private void label1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                contextMenu.Show(label.PointToScreen(e.Location));
            }
        }

        private void toggleMDIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            onChangeRequested(this, TileWatchChange.ToggleMDI);
        }

        private void alwaysOnTopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form parentForm = this.Parent.Parent as Form;
            if (parentForm != null)
            {
                // Toggles TopMost on the grandparent form, when it is one.
                parentForm.TopMost = !parentForm.TopMost;
            }
        }
        #endregion

        #region designer
        /// <summary>
        /// Disposing the components container also disposes the context menu created inside it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TileWatch));
            this.label = new System.Windows.Forms.Label();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.moveUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleLabelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitterMenu = new System.Windows.Forms.ToolStripSeparator();
            this.tinyMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.smallMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mediumMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.largeMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.hugeMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.setAllToThisSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.toggleMDIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alwaysOnTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.canvas = new System.Windows.Forms.PictureBox();
            this.contextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // label
            // 
            resources.ApplyResources(this.label, "label");
            this.label.AutoEllipsis = true;
            this.label.BackColor = System.Drawing.SystemColors.Window;
            this.label.Name = "label";
            this.label.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label1_MouseDown);
            // 
            // contextMenu
            // 
            resources.ApplyResources(this.contextMenu, "contextMenu");
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.moveUpToolStripMenuItem,
            this.moveToolStripMenuItem,
            this.toggleLabelToolStripMenuItem,
            this.splitterMenu,
            this.tinyMenu,
            this.smallMenu,
            this.mediumMenu,
            this.largeMenu,
            this.hugeMenu,
            this.setAllToThisSizeToolStripMenuItem,
            this.toolStripMenuItem1,
            this.deleteToolStripMenuItem,
            this.toolStripMenuItem2,
            this.toggleMDIToolStripMenuItem,
            this.alwaysOnTopToolStripMenuItem});
            this.contextMenu.Name = "contextMenuStrip1";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
            // 
            // moveUpToolStripMenuItem
            // 
            resources.ApplyResources(this.moveUpToolStripMenuItem, "moveUpToolStripMenuItem");
            this.moveUpToolStripMenuItem.Image = Resources.arrow_up;
            this.moveUpToolStripMenuItem.Name = "moveUpToolStripMenuItem";
            this.moveUpToolStripMenuItem.Click += new System.EventHandler(this.moveUpToolStripMenuItem_Click);
            // 
            // moveToolStripMenuItem
            // 
            resources.ApplyResources(this.moveToolStripMenuItem, "moveToolStripMenuItem");
            this.moveToolStripMenuItem.Image = Resources.arrow_down;
            this.moveToolStripMenuItem.Name = "moveToolStripMenuItem";
            this.moveToolStripMenuItem.Click += new System.EventHandler(this.moveToolStripMenuItem_Click);
            // 
            // toggleLabelToolStripMenuItem
            // 
            resources.ApplyResources(this.toggleLabelToolStripMenuItem, "toggleLabelToolStripMenuItem");
            this.toggleLabelToolStripMenuItem.Name = "toggleLabelToolStripMenuItem";
            this.toggleLabelToolStripMenuItem.Click += new System.EventHandler(this.toggleLabelToolStripMenuItem_Click);
            // 
            // splitterMenu
            // 
            resources.ApplyResources(this.splitterMenu, "splitterMenu");
            this.splitterMenu.Name = "splitterMenu";
            // 
            // tinyMenu
            // 
            resources.ApplyResources(this.tinyMenu, "tinyMenu");
            this.tinyMenu.Name = "tinyMenu";
            this.tinyMenu.Click += new System.EventHandler(this.tinyMenu_Click);
            // 
            // smallMenu
            // 
            resources.ApplyResources(this.smallMenu, "smallMenu");
            this.smallMenu.Name = "smallMenu";
            this.smallMenu.Click += new System.EventHandler(this.smallMenu_Click);
            // 
            // mediumMenu
            // 
            resources.ApplyResources(this.mediumMenu, "mediumMenu");
            this.mediumMenu.Name = "mediumMenu";
            this.mediumMenu.Click += new System.EventHandler(this.mediumMenu_Click);
            // 
            // largeMenu
            // 
            resources.ApplyResources(this.largeMenu, "largeMenu");
            this.largeMenu.Name = "largeMenu";
            this.largeMenu.Click += new System.EventHandler(this.largeMenu_Click);
            // 
            // hugeMenu
            // 
            resources.ApplyResources(this.hugeMenu, "hugeMenu");
            this.hugeMenu.Name = "hugeMenu";
            this.hugeMenu.Click += new System.EventHandler(this.hugeMenu_Click);
            // 
            // setAllToThisSizeToolStripMenuItem
            // 
            resources.ApplyResources(this.setAllToThisSizeToolStripMenuItem, "setAllToThisSizeToolStripMenuItem");
            this.setAllToThisSizeToolStripMenuItem.Name = "setAllToThisSizeToolStripMenuItem";
            this.setAllToThisSizeToolStripMenuItem.Click += new System.EventHandler(this.setAllToThisSizeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            // 
            // deleteToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Image = Resources.cross;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            // 
            // toggleMDIToolStripMenuItem
            // 
            resources.ApplyResources(this.toggleMDIToolStripMenuItem, "toggleMDIToolStripMenuItem");
            this.toggleMDIToolStripMenuItem.Name = "toggleMDIToolStripMenuItem";
            this.toggleMDIToolStripMenuItem.Click += new System.EventHandler(this.toggleMDIToolStripMenuItem_Click);
            // 
            // alwaysOnTopToolStripMenuItem
            // 
            resources.ApplyResources(this.alwaysOnTopToolStripMenuItem, "alwaysOnTopToolStripMenuItem");
            this.alwaysOnTopToolStripMenuItem.Name = "alwaysOnTopToolStripMenuItem";
            this.alwaysOnTopToolStripMenuItem.Click += new System.EventHandler(this.alwaysOnTopToolStripMenuItem_Click);
            // 
            // canvas
            // 
            resources.ApplyResources(this.canvas, "canvas");
            this.canvas.Name = "canvas";
            this.canvas.TabStop = false;
            this.canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseMove);
            this.canvas.MouseDown += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseDown);
            this.canvas.MouseUp += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseUp);
            // 
            // TileWatch
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label);
            this.Controls.Add(this.canvas);
            this.Name = "TileWatch";
            this.contextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }

    /// <summary>
    /// Adds which kind of interaction happened to a plain mouse event, with a click count of 1 and
    /// a wheel delta of 0 passed to the base class.
    /// </summary>
    public class TileWatchMouseEventArgs : MouseEventArgs
    {
        public enum InteractionType { Down = 0, Up = 1, Move = 2 }
        public InteractionType Type { get; private set; }
        public TileWatchMouseEventArgs(InteractionType type, int x, int y, MouseButtons button)
            : base(button, 1, x, y, 0)
        {
            this.Type = type;
        }
    }
}
