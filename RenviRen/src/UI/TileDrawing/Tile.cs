/*
 * Represents one cell of the panel grid. It holds the cell's vector graphic and binds it to up to
 * two tracks, switches and signals, a distant signal, level-crossing objects and end buttons. Each
 * setter moves event subscriptions to the new object. Every handler funnels into a Configure
 * method, which shows or hides graphic elements by ID prefix and then asks the TileGrid to update
 * this tile. Draw later renders the graphic and the descriptor text. After an erase it also
 * repaints the parts of neighbouring tiles that overlap this cell. ComputeDrawProperties must run
 * before Draw, so that the neighbour checks have data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using Common.Helpers;
using Common.Multiplayer.MPTypes;
using Common.TileTypes;
using Common.VectorUI;
using Common.VectorUI.Elements;
using RenviRen.Infrastructure;
using Switch = RenviRen.Infrastructure.Switch;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Simulation;
using RenviRen.UI.Buttons;
using RenviRen.UI.TileDrawing.GroupButtons;
using RenviRen.UI.TileDrawing.TileItems;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Group = Common.VectorUI.Group;

namespace RenviRen.UI.TileDrawing
{
    /// <summary>
    /// The debugger shows the grid coordinates followed by the names of the bound objects, taken
    /// from DEBUGInfo.
    /// </summary>
    [DebuggerDisplay("{DEBUGInfo}")]
    public class Tile
    {
        /// <summary>
        /// Consumed by Draw. When this is set and StaticDrawRequired is not, the next draw renders
        /// only base groups and the flag is cleared.
        /// </summary>
        private bool baseDrawRequired = false;
        /// <summary>
        /// Backing field for IsDrawing; Draw itself neither reads nor sets it.
        /// </summary>
        private bool isDrawing = false;

        /// <summary>
        /// Line segments for the lite render mode, with endpoints in sixths of a cell; the list is
        /// created on first access through Lines.
        /// </summary>
        internal List<TileLine> lines = null;

        /// <summary>
        /// Set to true by the constructor; this class only stores it.
        /// </summary>
        public bool WithinView { get; set; }

        /// <summary>
        /// Union of group bounds, filled by ComputeBounds and returned by Bounds; it stays an empty
        /// rectangle until ComputeBounds has run.
        /// </summary>
        public RectangleF bounds = new RectangleF();

        /// <summary>
        /// Grid column; with Y it is fixed at construction and used both as the index into
        /// Grid.Tiles and to place the cell at X*CellWidth, Y*CellHeight.
        /// </summary>
        public int X { get; private set; }
        public int Y { get; private set; }

        /// <summary>
        /// Owning grid. Drawing, descriptor and signal code dereference it directly, so those paths
        /// need it assigned; only Enabled and a few handlers check it for null.
        /// </summary>
        public TileGrid Grid { get; set; }

        /// <summary>
        /// Vector drawing for this tile; the constructor places its origin one cell left of and
        /// above the tile's own cell.
        /// </summary>
        public VectorGraphic Graphic { get; private set; }

        /// <summary>
        /// Supplies the track list, the multiplayer link, the panel settings, the seven-segment
        /// renderers and the collar placement modes used by drawing and mouse handling.
        /// </summary>
        private Simulation.Sim simulation = null;

        /// <summary>
        /// Each has* flag records that the matching is* value has already been derived from
        /// tileItems, so the list is scanned at most once per flag.
        /// </summary>
        private bool hasComputedTrainDescriptor = false;
        private bool hasComputedBlockDescriptor = false;

        private bool hasComputedSmallTrainDescriptor = false;
        private bool hasComputedSmallBlockDescriptor = false;

        /// <summary>
        /// Cached answers for the Is*Descriptor properties; they are meaningful only once the
        /// matching has* flag is true.
        /// </summary>
        private bool isTrainDescriptor = false;
        private bool isSmallTrainDescriptor = false;
        private bool isSmallBlockDescriptor = false;
        private bool isBlockDescriptor = false;

        /// <summary>
        /// Backing fields for the bound simulation objects; the public setters keep event
        /// subscriptions in step with whatever these hold.
        /// </summary>
        private Track trackA;
        private RRCrossingGroup rrCGroup;
        private RRCrossing rrCrossing;
        private Track trackB;
        private EndButton endButtonA;
        private EndButton endButtonB;
        private Switch switchA;
        private Switch switchB;
        private DistantSignal distantSignalA;
        private Signal signalA;
        private Signal signalB;

        /// <summary>
        /// Public fields that are also created lazily through ExtensionA/ExtensionB. A non-null
        /// BelongsTo on ExtensionA makes the track code draw this tile as part of that switch.
        /// </summary>
        public TileExtension extensionA;
        public TileExtension extensionB;

        /// <summary>
        /// Scale of the current Draw call. The label, highlight and collar callbacks fired during
        /// rendering read it to convert group bounds from graphic units to pixels.
        /// </summary>
        private float AuxiliaryScale;

        /// <summary>
        /// Group selected by SetRoot. While it is non-null, SetSignal searches only its subgroups.
        /// ConfigureSignal clears it again before returning, so other callers see null.
        /// </summary>
        private Group root;

        /// <summary>
        /// Buttons and descriptor markers placed on this tile; read by the Is*Descriptor caches,
        /// the number lookups, Draw's erase loop and MouseDown.
        /// </summary>
        private List<TileItem> tileItems;
        /// <summary>
        /// Maps a drawn group back to its tile item, so the before/after group draw hooks can find
        /// the button being painted.
        /// </summary>
        private Dictionary<Group, TileItem> groupIndex;

        /// <summary>
        /// Checked before BaseDrawRequired in Draw. When set, the next draw renders static groups
        /// only and the flag is cleared.
        /// </summary>
        public bool StaticDrawRequired { get; set; }

        public bool BaseDrawRequired {
            get { return baseDrawRequired; }
            set { baseDrawRequired = value; }
        }

        public bool IsDrawing {
            get { return isDrawing; }
            set { isDrawing = value; }
        }

        /// <summary>
        /// Created on first read, so callers can add lines without a null check.
        /// </summary>
        internal List<TileLine> Lines {
            get { return lines ?? (lines = new List<TileLine>()); }
        }

        /// <summary>
        /// False when no grid is attached or the grid is disabled. The Configure methods then still
        /// change element visibility but skip Grid.Update.
        /// </summary>
        public bool Enabled {
            get { return Grid != null && Grid.Enabled; }
        }

        /// <summary>
        /// Unions the bounds of every group in Graphic. The first group is taken as is, even if its
        /// bounds are empty, and later groups with empty bounds are skipped. With no groups at all,
        /// bounds keeps its previous value.
        /// </summary>
        public void ComputeBounds()
        {
            for (int i = 0; i < Graphic.Groups.Count; i++)
            {
                if (i == 0)
                {
                    bounds = Graphic.Groups[i].Bounds;
                }
                else
                {
                    // Empty bounds after the first group are skipped, so they do not take part in
                    // the union.
                    if (!Graphic.Groups[i].Bounds.IsEmpty)
                    {
                        bounds = Common.Helpers.BoundingBox.Bounds(bounds, Graphic.Groups[i].Bounds);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value cached by ComputeBounds; it is not recomputed here, so it is stale if
        /// groups change afterwards.
        /// </summary>
        public RectangleF Bounds
        {
            get
            {
                return bounds;
            }
        }

        /// <summary>
        /// Union of the bounds of non-base groups only, recomputed on every read; it is Empty when
        /// every group is base. If the first non-base group has empty bounds, the next non-empty
        /// one replaces it rather than being merged with it.
        /// </summary>
        public RectangleF BoundsStaticAndAbove
        {
            get
            {
                RectangleF result = RectangleF.Empty;

                for (int i = 0; i < Graphic.Groups.Count; i++)
                {
                    // Base groups are excluded; the result is the footprint DrawsOver tests
                    // against neighbouring cells and SerializeBasicTile sends to multiplayer.
                    if (!Graphic.Groups[i].IsBase)
                    {
                        if (result.IsEmpty)
                        {
                            result = Graphic.Groups[i].Bounds;
                        }
                        else
                        {
                            if (!Graphic.Groups[i].Bounds.IsEmpty)
                            {
                                result = Common.Helpers.BoundingBox.Bounds(result,
                                                                              Graphic.Groups[i].Bounds);
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The same X and Y as a Point, set once in the constructor.
        /// </summary>
        public Point Location { get; private set; }

        /// <summary>
        /// Fixed region far larger than a tile, passed as the render region to every ToGraphics
        /// call in this class.
        /// </summary>
        private RectangleF INF_RECT = new RectangleF(-9999, -9999, 99999, 99999);

        /// <summary>
        /// DrawsOver results keyed by the other tile. Entries are never removed, so an answer is
        /// fixed after the first query even if this tile's groups change.
        /// </summary>
        Dictionary<Tile, bool> DrawOverCache = new Dictionary<Tile, bool>();

        /// <summary>
        /// Stores the grid position and builds an empty graphic whose origin is ((X-1)*CellWidth,
        /// (Y-1)*CellHeight). For X = 3, Y = 1 that is (2*CellWidth, 0), the top-left corner of the
        /// 3×3 block that Draw invalidates.
        /// </summary>
        public Tile(int x, int y, Simulation.Sim simulation)
        {
            X = x; Y = y;

            Location = new Point(X, Y);

            this.simulation = simulation;

            Graphic = new VectorGraphic((X - 1) * TileGrid.CellWidth, (Y - 1) * TileGrid.CellHeight);

            // Tiles start out counted as in view.
            WithinView = true;
        }

        /// <summary>
        /// True when any tile item is a TileTrainNumber. The answer is cached on first read. If
        /// this is read while tileItems is still null, it stays false for the rest of the tile's
        /// life, so items must be added before any draw.
        /// </summary>
        internal bool IsTrainDescriptor
        {
            get
            {
                if (!hasComputedTrainDescriptor)
                {
                    hasComputedTrainDescriptor = true;
                    if (tileItems != null)
                    {
                        isTrainDescriptor = tileItems.Exists(ti => ti is TileTrainNumber);
                    }
                }

                return isTrainDescriptor;
            }
        }

        /// <summary>
        /// Same once-only caching as IsTrainDescriptor, for TileTrainSmallNumber items.
        /// </summary>
        internal bool IsSmallTrainDescriptor
        {
            get
            {
                if (!hasComputedSmallTrainDescriptor)
                {
                    hasComputedSmallTrainDescriptor = true;
                    if (tileItems != null)
                    {
                        isSmallTrainDescriptor = tileItems.Exists(ti => ti is TileTrainSmallNumber);
                    }
                }

                return isSmallTrainDescriptor;
            }
        }

        /// <summary>
        /// Same once-only caching, for TileSmallBlockNumber items.
        /// </summary>
        internal bool IsSmallBlockDescriptor
        {
            get
            {
                if (!hasComputedSmallBlockDescriptor)
                {
                    hasComputedSmallBlockDescriptor = true;
                    if (tileItems != null)
                    {
                        isSmallBlockDescriptor = tileItems.Exists(ti => ti is TileSmallBlockNumber);
                    }
                }

                return isSmallBlockDescriptor;
            }
        }

        /// <summary>
        /// True when the tile one column to the left (X-1) exists and carries a train number. Draw
        /// uses it to repaint that neighbour's descriptor after this tile's graphic, so the
        /// neighbour's text stays on top.
        /// </summary>
        internal bool IsRightTrainDescriptor
        {
            get
            {
                bool result = false;

                // Column 0 has no left neighbour, so the result is false there; Grid must be set
                // for the lookup.
                if (X > 0)
                {
                    if (Grid.Tiles[X - 1, Y] != null)
                    {
                        if (Grid.Tiles[X - 1, Y].IsTrainDescriptor)
                        {
                            result = true;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// True when any tile item is a TileBlockNumber; computed once, with the same rule about
        /// items existing before the first read.
        /// </summary>
        internal bool IsBlockDescriptor
        {
            get
            {
                if (!hasComputedBlockDescriptor)
                {
                    hasComputedBlockDescriptor = true;
                    if (tileItems != null)
                    {
                        isBlockDescriptor = tileItems.Exists(ti => ti is TileBlockNumber);
                    }
                }

                return isBlockDescriptor;
            }
        }

        /// <summary>
        /// Left-neighbour check for block numbers, mirroring IsRightTrainDescriptor.
        /// </summary>
        internal bool IsRightBlockDescriptor
        {
            get
            {
                bool result = false;

                if (X > 0)
                {
                    if (Grid.Tiles[X - 1, Y] != null)
                    {
                        if (Grid.Tiles[X - 1, Y].IsBlockDescriptor)
                        {
                            result = true;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Joins the names of the bound signals, switches, tracks and crossing with single spaces,
        /// in that fixed order. It is empty when nothing is bound and feeds DEBUGInfo.
        /// </summary>
        public string TileInfo
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                if (SignalA != null)
                {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.Append(SignalA.Description);
                }

                if (SignalB != null)
                {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.Append(SignalB.Description);
                }

                if (SwitchA != null)
                {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.Append(SwitchA.FriendlyName);
                }
                if (SwitchB != null)
                {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.Append(SwitchB.FriendlyName);
                }

                if (TrackA != null)
                {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.Append(TrackA.FriendlyName);
                }

                if (TrackB != null)
                {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.Append(TrackB.FriendlyName);
                }

                if (RRCrossing != null)
                {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.Append(RRCrossing.Description);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// First TileTrainNumber item, or null. It is searched on every read, unlike the cached Is*
        /// flags, and the descriptor methods dereference its Group without checking.
        /// </summary>
        internal TileTrainNumber TrainNumber
        {
            get { return TileItems.Find(ti => ti is TileTrainNumber) as TileTrainNumber; }
        }

        /// <summary>
        /// The same per-read search for the small train number, the block number and the small
        /// block number; each returns null when there is no such item.
        /// </summary>
        internal TileTrainSmallNumber SmallTrainNumber
        {
            get { return TileItems.Find(ti => ti is TileTrainSmallNumber) as TileTrainSmallNumber; }
        }

        internal TileBlockNumber BlockNumber
        {
            get { return TileItems.Find(ti => ti is TileBlockNumber) as TileBlockNumber; }
        }

        internal TileSmallBlockNumber SmallBlockNumber
        {
            get { return TileItems.Find(ti => ti is TileSmallBlockNumber) as TileSmallBlockNumber; }
        }

        /// <summary>
        /// Paints this tile and returns the 3×3-cell pixel rectangle centred on it for the caller
        /// to invalidate. In Standard mode, or when ignoreRenderMode forces it, it decides the
        /// clip, picks which group layers to render, renders, then overlays descriptor text. In
        /// Lite mode it only draws Lines.
        /// </summary>
        internal Rectangle Draw(Graphics g, float scale, bool ignoreRenderMode)
        {
            // Pixel size of one cell at this scale.
            float tw = scale * TileGrid.CellWidth;
            float th = scale * TileGrid.CellHeight;

            // Example: with CellWidth 100, scale 0.5 and X = 4, tw is 50, so the rectangle starts
            // at x = 150 and is 150 wide, covering columns 3 to 5.
            RectangleF invalReg = new RectangleF((X - 1) * tw, (Y - 1) * th, tw * 3, th * 3);

            // Any render mode other than Standard or Lite draws nothing here but still returns the
            // region.
            if (Grid.CurrentRenderMode == RenderMode.Standard || ignoreRenderMode)
            {
                // Pixel-exact sampling for any images rendered at this scale.
                g.InterpolationMode = InterpolationMode.NearestNeighbor;

                // updateClip records that at least one button needs erasing; invalidClip
                // accumulates the pixel area to repaint.
                var updateClip = false;
                var invalidClip = RectangleF.Empty;

                // A forced paint, or a grid-wide erase, repaints the whole 3×3 region. Otherwise
                // only buttons flagged for erasure contribute.
                if (ignoreRenderMode || Grid.ForceTileErase)
                {
                    invalidClip = invalReg;
                }
                else
                {
                    // Each button flagged ErasureRequired adds its EraseArea to invalidClip and
                    // has the flag cleared, so the erase happens once. EraseArea is kept in
                    // graphic units and scaled to pixels here.
                    foreach (var item in TileItems)
                    {
                        if (item is TileButton)
                        {
                            var tb = item as TileButton;
                            if (tb.ErasureRequired)
                            {
                                updateClip = true;
                                var area = Common.VectorUI.Math.Scale(Graphic, tb.EraseArea, scale);
                                // The first area seeds the union; later ones are merged with
                                // BoundingBox.Bounds.
                                if (invalidClip == RectangleF.Empty)
                                {
                                    invalidClip = area;
                                }
                                else
                                {
                                    invalidClip = Common.Helpers.BoundingBox.Bounds(invalidClip, area);
                                }
                                tb.ErasureRequired = false;
                            }
                            else
                            {
                                // A button without the flag sets the clip to the 3×3 region. If
                                // any button did need erasure, the erase path below replaces this
                                // clip with invalidClip.
                                g.Clip = new Region(invalReg);
                            }
                        }
                    }
                }

                // Layer selection: ignoreRenderMode renders everything. Otherwise a pending
                // static-only request wins over a base-only request, each being cleared as it is
                // used. With neither pending, all layers are drawn.
                if (ignoreRenderMode)
                {
                    Graphic.StaticOnly = false;
                    Graphic.BaseOnly = false;
                }
                else if (StaticDrawRequired)
                {
                    StaticDrawRequired = false;
                    Graphic.StaticOnly = true;
                }
                else if (BaseDrawRequired)
                {
                    BaseDrawRequired = false;
                    Graphic.BaseOnly = true;
                }
                else
                {
                    Graphic.StaticOnly = false;
                    Graphic.BaseOnly = false;
                }

                // Stored for the group callbacks fired during the renders below.
                AuxiliaryScale = scale;

                // Erase path: clip to the dirty area, paint the base groups to overwrite the old
                // pixels, paint again with all layers, then let the four edge neighbours repaint
                // whatever of theirs reaches into the area. StaticOnly keeps the value chosen
                // above during both passes.
                if (updateClip || ignoreRenderMode || Grid.ForceTileErase)
                {
                    // The clip bounds both passes and the neighbour repaints to the dirty area.
                    g.Clip = new Region(invalidClip);
                    // The base pass overwrites stale pixels first, for example a collar cleared by
                    // MouseDown.
                    Graphic.BaseOnly = true;
                    Common.VectorUI.Render.ToGraphics(Graphic, g, scale, INF_RECT);
                    Graphic.BaseOnly = false;
                    Common.VectorUI.Render.ToGraphics(Graphic, g, scale, INF_RECT);
                    // Only the four edge neighbours are repainted; diagonal tiles are not.
                    DrawAdjacent(0, -1, g, scale, INF_RECT);
                    DrawAdjacent(0, +1, g, scale, INF_RECT);
                    DrawAdjacent(-1, 0, g, scale, INF_RECT);
                    DrawAdjacent(+1, 0, g, scale, INF_RECT);
                }
                else
                {
                    // With no erasure pending, the graphic is simply drawn over the existing
                    // pixels, under whatever clip the button loop set.
                    Common.VectorUI.Render.ToGraphics(Graphic, g, scale, INF_RECT);
                }

                // Descriptor text is drawn after the graphic, so it sits on top. The left
                // neighbour's large descriptors are drawn again too, so they also end up above
                // this tile's graphic.
                if (IsTrainDescriptor)
                {
                    DrawDescriptor(g, scale);
                }
                if (IsRightTrainDescriptor)
                {
                    Grid.Tiles[X - 1, Y].DrawDescriptor(g, scale);
                }

                // Small descriptors are drawn for this tile only; there is no left-neighbour
                // variant for them.
                if (IsSmallTrainDescriptor)
                {
                    DrawSmallDescriptor(g, scale);
                }

                if (IsBlockDescriptor)
                {
                    DrawBlockDescriptor(g, scale);
                }
                if (IsRightBlockDescriptor)
                {
                    Grid.Tiles[X - 1, Y].DrawBlockDescriptor(g, scale);
                }

                if (IsSmallBlockDescriptor)
                {
                    DrawSmallBlockDescriptor(g, scale);
                }
            }
            else if (Grid.CurrentRenderMode == RenderMode.Lite)
            {
                // Lite mode ignores the vector graphic and draws only the line list.
                NetworkRender(g, INF_RECT);
            }

            // Returned whether or not anything was drawn; Rectangle.Ceiling rounds each coordinate
            // up to an integer.
            return Rectangle.Ceiling(invalReg);
        }

        /// <summary>
        /// Repaints the neighbouring tile at (dx, dy) inside the current clip after this tile
        /// erased part of it. A neighbour is skipped if it lies outside the grid, is missing or is
        /// base-only. It is also skipped if its drawing stays inside its own cell. These flags come
        /// from ComputeDrawProperties, so before that has run every neighbour is skipped.
        /// </summary>
        private void DrawAdjacent(int dx, int dy, Graphics g, float scale, RectangleF region)
        {
            int tx = X + dx;
            int ty = Y + dy;

            if (WithinBounds(tx, ty))
            {
                Tile tile = Grid.Tiles[tx, ty];

                if (tile != null)
                {
                    if (tile.IsBaseOnly)
                    {
                        return;
                    }
                    else
                    {
                        if (!tile.HasBleedingStatics && !tile.HasBleedingNonBase)
                        {
                            return;
                        }
                        else
                        {
                            // The neighbour's own label and highlight callbacks read its
                            // AuxiliaryScale, so it is set to this draw's scale before rendering.
                            tile.AuxiliaryScale = scale;

                            Common.VectorUI.Render.ToGraphics(tile.Graphic, g, scale, region);

                            // Only the large descriptors of the neighbour, and of its own left
                            // neighbour, are repainted here; small ones are not.
                            if (tile.IsTrainDescriptor)
                            {
                                tile.DrawDescriptor(g, scale);
                            }

                            if (tile.IsRightTrainDescriptor)
                            {
                                // tx - 1 is valid here because IsRightTrainDescriptor already
                                // required tx > 0.
                                Grid.Tiles[tx - 1, ty].DrawDescriptor(g, scale);
                            }

                            if (tile.IsBlockDescriptor)
                            {
                                tile.DrawBlockDescriptor(g, scale);
                            }
                            if (tile.IsRightBlockDescriptor)
                            {
                                Grid.Tiles[tx - 1, ty].DrawBlockDescriptor(g, scale);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bounds are inclusive at 0 and exclusive at the grid's tile counts. With 20 columns, x =
        /// 19 passes and x = 20 fails.
        /// </summary>
        private bool WithinBounds(int x, int y)
        {
            bool result = false;

            if (x >= 0 && y >= 0 && x < Grid.TileCountHorz && y < Grid.TileCountVert)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Draws the six-character train ID held by TrackA's automatic block into the BlockNumber
        /// area and reports it to multiplayer. Nothing is drawn without TrackA. While a train is
        /// being offered to or by the neighbouring block, the text is skipped on the blink phase
        /// and the blink flag is sent with the ID.
        /// </summary>
        internal void DrawBlockDescriptor(Graphics g, float scale)
        {
            // allowed gates all drawing. blink marks the ID as flashing for multiplayer, even on
            // the phases when it is drawn.
            var allowed = true;
            var blink = false;

            if (TrackA == null)
            {
                allowed = false;
            }
            else
            {
                if (Grid != null)
                {
                    if (TrackA.AutomaticBlock != null)
                    {
                        if (!string.IsNullOrEmpty(TrackA.AutomaticBlock.TrainBeingOfferedToNeighbour) ||
                            !string.IsNullOrEmpty(TrackA.AutomaticBlock.TrainBeingOfferedByNeighbour))
                        {
                            // On the blink phase the text is suppressed; alternating repaints make
                            // it flash.
                            if (Grid.Blink)
                            {
                                allowed = false;
                            }

                            blink = true;
                        }
                    }
                }
            }

            if (allowed)
            {
                // The BlockNumber group bounds are in graphic units and are scaled to pixels, so
                // the font follows zoom: a 20-pixel-high area gives a 12-point font.
                var bounds = Common.VectorUI.Math.Scale(Graphic, BlockNumber.Group.Bounds, scale);
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                using (var font = new Font(FontFamily.GenericSansSerif, bounds.Height * 0.6f, FontStyle.Bold))
                {
                    using (var brush = new SolidBrush(Color.FromArgb(255, 255, 172)))
                    {
                        // Text choice: a train to send, otherwise a train to receive, otherwise
                        // the train offered in either direction. The first two are blanked if the
                        // grid reports that ID as already visible, and are then subject to the
                        // duplicate check below.
                        var desc = string.Empty;
                        bool empty = false;

                        if (!string.IsNullOrEmpty(TrackA.AutomaticBlock.TrainToSendToNeighbour))
                        {
                            desc = TrackA.AutomaticBlock.TrainToSendToNeighbour;

                            // DescriptorVisible asks the grid whether that ID is already
                            // displayed; if it is, this block shows nothing.
                            if (Grid.DescriptorVisible(desc))
                            {
                                desc = string.Empty;
                            }

                            empty = true;
                        }
                        else
                        if (!string.IsNullOrEmpty(TrackA.AutomaticBlock.TrainToReceiveFromNeighbour))
                        {
                            desc = TrackA.AutomaticBlock.TrainToReceiveFromNeighbour;
                            if (Grid.DescriptorVisible(desc))
                            {
                                desc = string.Empty;
                            }

                            empty = true;
                        }
                        else
                        {
                            // Neither a send nor a receive train: show the train offered to the
                            // neighbour, or failing that the one offered by it.
                            desc = TrackA.AutomaticBlock.TrainBeingOfferedToNeighbour;
                            if (string.IsNullOrEmpty(desc))
                            {
                                desc = TrackA.AutomaticBlock.TrainBeingOfferedByNeighbour;
                            }
                        }

                        // Blanks the text when a descriptor track sharing this automatic block
                        // already shows the same formatted outgoing or incoming ID, so the same ID
                        // is not shown twice.
                        if (empty)
                        {
                            foreach (var track in simulation.tracks)
                            {
                                if (track.HasDescriptorTile)
                                {
                                    if (track.AutomaticBlock == TrackA.AutomaticBlock)
                                    {
                                        // Both IDs go through Format_UI_ID so they compare in the
                                        // same form as UI_Train_ID.
                                        string ot = Interlocking.Steering.Format_UI_ID(TrackA.AutomaticBlock.TrainToSendToNeighbour);
                                        string it = Interlocking.Steering.Format_UI_ID(TrackA.AutomaticBlock.TrainToReceiveFromNeighbour);

                                        // An empty outgoing ID never matches, so tracks without a
                                        // train cannot blank the text.
                                        if (!string.IsNullOrEmpty(ot) && track.UI_Train_ID == ot)
                                        {
                                            desc = string.Empty;
                                            break;
                                        }

                                        // For the incoming ID the guard is on the track's own ID
                                        // instead: a track showing no train never matches.
                                        if (!string.IsNullOrEmpty(track.UI_Train_ID) && track.UI_Train_ID == it)
                                        {
                                            desc = string.Empty;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Null offered IDs become empty, so the padding below always yields
                        // exactly six characters.
                        if (desc == null)
                        {
                            desc = string.Empty;
                        }

                        // Spaces are stripped before formatting. PadLeft and Substring then fix
                        // the width: a formatted "1A23" becomes "  1A23", and "1234567" is cut to
                        // "123456".
                        desc = desc.Replace(" ", "");
                        desc = Interlocking.Steering.Format_UI_ID(desc);

                        var block = desc.PadLeft(6, ' ').Substring(0, 6);

                        // Multiplayer receives the same six characters and blink state that this
                        // panel shows.
                        simulation.Multiplayer.UpdateVectorBlockIDs(X, Y, block, blink);

                        // The panel setting picks seven-segment digits ("LCD") or plain bold text.
                        // Both place character i at Left + i × Width/6, so a 60-pixel area puts
                        // the characters 10 pixels apart.
                        if (simulation.rmPanel.GetString("PanelDescriptorType") == "LCD")
                        {
                            float x = 0f;
                            float y = 0f;

                            float w = (float)bounds.Width / 6;

                            for (int i = 0; i < 6; i++)
                            {
                                string s = block[i].ToString();

                                PointF pt = new PointF(bounds.Left + x + i * w, bounds.Top + y);
                                simulation.SevenSegmentDisplay.Render(g, s, pt, scale);
                            }
                        }
                        else
                        {
                            float x = 0f;
                            float y = 0f;

                            float textPointX = (float)bounds.Width / 6;

                            for (int i = 0; i < 6; i++)
                            {
                                string s = block[i].ToString();

                                PointF pt = new PointF(bounds.Left + x + i * textPointX, bounds.Top + y);
                                g.DrawString(s, font, brush, pt);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws TrackA's UI train ID, padded or cut to six characters, into the small train number
        /// area and sends it to multiplayer. It reads TrackA directly, so TrackA must be bound on
        /// any tile that carries a small train number.
        /// </summary>
        private void DrawSmallDescriptor(Graphics g, float scale)
        {
            var bounds = Common.VectorUI.Math.Scale(Graphic, SmallTrainNumber.Group.Bounds, scale);
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            using (var brush = new SolidBrush(Color.FromArgb(255, 255, 172)))
            {
                // A short ID is right-aligned: "45" becomes "    45". A longer ID keeps its first
                // six characters.
                var train = TrackA.UI_Train_ID.PadLeft(6, ' ').Substring(0, 6);

                // Sent with blink false; small train descriptors never flash.
                simulation.Multiplayer.UpdateVectorTrainIDs(X, Y, train, false);

                // Seven-segment or text mode follows the same panel setting as the other
                // descriptors.
                if (simulation.rmPanel.GetString("PanelDescriptorType") == "LCD")
                {
                    float x = 0f;
                    float y = 0f;

                    float w = (float)bounds.Width / 6;

                    for (int i = 0; i < 6; i++)
                    {
                        string s = train[i].ToString();

                        PointF pt = new PointF(bounds.Left + x + i * w, bounds.Top + y);
                        // Uses the smaller seven-segment renderer at 95% of the draw scale.
                        simulation.SevenSegmentDisplaySmall.Render(g, s, pt, scale * 0.95f);
                    }
                }
                else
                {
                    float x = 0;
                    float y = 0;

                    float textPointX = (float)bounds.Width / 6;

                    // The font is created only in text mode; the seven-segment renderer needs
                    // none.
                    using (var font = new Font(FontFamily.GenericSansSerif, bounds.Height * 0.6f, FontStyle.Bold))
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            string s = train[i].ToString();

                            PointF pt = new PointF(bounds.Left + x + i * textPointX, bounds.Top + y);
                            g.DrawString(s, font, brush, pt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same text selection, duplicate suppression and blinking as DrawBlockDescriptor. The
        /// result goes into the small block number area, using the small seven-segment renderer at
        /// 95% scale.
        /// </summary>
        internal void DrawSmallBlockDescriptor(Graphics g, float scale)
        {
            var allowed = true;
            var blink = false;

            if (TrackA == null)
            {
                allowed = false;
            }
            else
            {
                if (Grid != null)
                {
                    if (TrackA.AutomaticBlock != null)
                    {
                        if (!string.IsNullOrEmpty(TrackA.AutomaticBlock.TrainBeingOfferedToNeighbour) ||
                            !string.IsNullOrEmpty(TrackA.AutomaticBlock.TrainBeingOfferedByNeighbour))
                        {
                            if (Grid.Blink)
                            {
                                allowed = false;
                            }

                            blink = true;
                        }
                    }
                }
            }

            if (allowed)
            {
                var bounds = Common.VectorUI.Math.Scale(Graphic, SmallBlockNumber.Group.Bounds, scale);
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                using (var font = new Font(FontFamily.GenericSansSerif, bounds.Height * 0.6f, FontStyle.Bold))
                {
                    using (var brush = new SolidBrush(Color.FromArgb(255, 255, 172)))
                    {
                        var desc = string.Empty;
                        bool empty = false;

                        if (!string.IsNullOrEmpty(TrackA.AutomaticBlock.TrainToSendToNeighbour))
                        {
                            desc = TrackA.AutomaticBlock.TrainToSendToNeighbour;

                            if (Grid.DescriptorVisible(desc))
                            {
                                desc = string.Empty;
                            }

                            empty = true;
                        }
                        else
                        if (!string.IsNullOrEmpty(TrackA.AutomaticBlock.TrainToReceiveFromNeighbour))
                        {
                            desc = TrackA.AutomaticBlock.TrainToReceiveFromNeighbour;
                            if (Grid.DescriptorVisible(desc))
                            {
                                desc = string.Empty;
                            }

                            empty = true;
                        }
                        else
                        {
                            desc = TrackA.AutomaticBlock.TrainBeingOfferedToNeighbour;
                            if (string.IsNullOrEmpty(desc))
                            {
                                desc = TrackA.AutomaticBlock.TrainBeingOfferedByNeighbour;
                            }
                        }

                        if (empty)
                        {
                            foreach (var track in simulation.tracks)
                            {
                                if (track.HasDescriptorTile)
                                {
                                    if (track.AutomaticBlock == TrackA.AutomaticBlock)
                                    {
                                        string ot = Interlocking.Steering.Format_UI_ID(TrackA.AutomaticBlock.TrainToSendToNeighbour);
                                        string it = Interlocking.Steering.Format_UI_ID(TrackA.AutomaticBlock.TrainToReceiveFromNeighbour);

                                        if (!string.IsNullOrEmpty(ot) && track.UI_Train_ID == ot)
                                        {
                                            desc = string.Empty;
                                            break;
                                        }

                                        if (!string.IsNullOrEmpty(track.UI_Train_ID) && track.UI_Train_ID == it)
                                        {
                                            desc = string.Empty;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (desc == null)
                        {
                            desc = string.Empty;
                        }

                        desc = desc.Replace(" ", "");
                        desc = Interlocking.Steering.Format_UI_ID(desc);

                        var block = desc.PadLeft(6, ' ').Substring(0, 6);

                        // The blink state is reported with the ID, as in DrawBlockDescriptor.
                        simulation.Multiplayer.UpdateVectorBlockIDs(X, Y, block, blink);

                        if (simulation.rmPanel.GetString("PanelDescriptorType") == "LCD")
                        {
                            float x = 0f;
                            float y = 0f;

                            float w = (float)bounds.Width / 6;

                            for (int i = 0; i < 6; i++)
                            {
                                string s = block[i].ToString();

                                PointF pt = new PointF(bounds.Left + x + i * w, bounds.Top + y);
                                simulation.SevenSegmentDisplaySmall.Render(g, s, pt, scale * 0.95f);
                            }
                        }
                        else
                        {
                            float x = 0f;
                            float y = 0f;

                            float textPointX = (float)bounds.Width / 6;

                            for (int i = 0; i < 6; i++)
                            {
                                string s = block[i].ToString();

                                PointF pt = new PointF(bounds.Left + x + i * textPointX, bounds.Top + y);
                                g.DrawString(s, font, brush, pt);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws TrackA's UI train ID into the TrainNumber area. blink is never set here, so
        /// multiplayer always receives a steady train ID from this method.
        /// </summary>
        internal void DrawDescriptor(Graphics g, float scale)
        {

            var allowed = true;
            var blink = false;

            if (TrackA == null)
            {
                allowed = false;
            }

            if (allowed)
            {
                var bounds = Common.VectorUI.Math.Scale(Graphic, TrainNumber.Group.Bounds, scale);
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                using (var font = new Font(FontFamily.GenericSansSerif, bounds.Height * 0.6f, FontStyle.Bold))
                {
                    using (var brush = new SolidBrush(Color.FromArgb(255, 255, 172)))
                    {
                        // Padded from the left to six characters, so short IDs end up
                        // right-aligned across the six character positions.
                        var train = TrackA.UI_Train_ID.PadLeft(6, ' ').Substring(0, 6);
                        
                        simulation.Multiplayer.UpdateVectorTrainIDs(X, Y, train, blink);

                        if (simulation.rmPanel.GetString("PanelDescriptorType") == "LCD")
                        {
                            float x = 0f;
                            float y = 0f;

                            float w = (float) bounds.Width/6;

                            for (int i = 0; i < 6; i++)
                            {
                                string s = train[i].ToString();

                                PointF pt = new PointF(bounds.Left + x + i*w, bounds.Top + y);
                                simulation.SevenSegmentDisplay.Render(g, s, pt, scale);
                            }
                        }
                        else
                        {
                            float x = 0;
                            float y = 0;

                            float textPointX = (float) bounds.Width/6;

                            for (int i = 0; i < 6; i++)
                            {
                                string s = train[i].ToString();

                                PointF pt = new PointF(bounds.Left + x + i*textPointX, bounds.Top + y);
                                g.DrawString(s, font, brush, pt);
                            }
                        }
                    }
                }
            }
        }

        private void NetworkRender(Graphics g, RectangleF invRect)
        {
            g.FillRectangle(Brushes.Transparent,
                X * TileGrid.CellWidth * Grid.Scale,
                Y * TileGrid.CellHeight * Grid.Scale,
                TileGrid.CellWidth * Grid.Scale,
                TileGrid.CellHeight * Grid.Scale);

            using (var pen = new System.Drawing.Pen(Brushes.Black))
            {
                // One sixth of a cell in each direction: the grid unit for TileLine coordinates.
                var unitX = TileGrid.CellWidth / 6;
                var unitY = TileGrid.CellHeight / 6;

                // Line width grows with zoom: 2 at scale 1, 3 at scale 1.5.
                pen.Width = 2.0f  * Grid.Scale;

                foreach (var line in Lines)
                {
                    // A point (3, 6) maps to half a cell across and one full cell down, each
                    // multiplied by Grid.Scale.
                    g.DrawLine(pen, line.Start.X * unitX * Grid.Scale, line.Start.Y * unitY * Grid.Scale, line.End.X * unitX * Grid.Scale, line.End.Y * unitY * Grid.Scale);
                }
            }
        }

        /// <summary>
        /// Re-applies the track state to whichever slot the track occupies; a track bound to
        /// neither slot is ignored.
        /// </summary>
        private void track_onGenericRedrawRequested(Track track)
        {
            if (track == TrackA)
            {
                ConfigureTrack(track, "TRACKA");
            }
            else if (track == TrackB)
            {
                ConfigureTrack(track, "TRACKB");
            }
        }

        /// <summary>
        /// Only descriptor tiles react to train ID changes, and only while attached to an enabled
        /// grid. The new text is produced by the next Draw.
        /// </summary>
        void track_onTrainDescriptorChange(Track track)
        {
            if (IsTrainDescriptor || IsSmallTrainDescriptor)
            {
                if (Enabled)
                {
                    Grid.Update(this);
                }
            }
        }

        /// <summary>
        /// Changing TrackA moves every subscription from the old track to the new one, including
        /// its automatic block's direction and offer events. The new track is configured before
        /// subscribing, so the graphic matches it at once. Assigning the same track again does
        /// nothing.
        /// </summary>
        public Track TrackA {
            get
            {
                return trackA;
            }
            set
            {
                if (trackA != value)
                {
                    if (trackA != null)
                    {
                        trackA.OnOccupy -= track_OnOccupy;
                        trackA.OnDeoccupy -= track_OnDeoccupy;
                        trackA.onCascadeChange -= track_onCascadeChange;
                        trackA.onTrainDescriptorChange -= track_onTrainDescriptorChange;
                        trackA.onRouteStatusChange -= track_onRouteStatusChange;

                        if (trackA.AutomaticBlock != null)
                        {
                            trackA.AutomaticBlock.onDirectionFlagChanged -= AutomaticBlock_onDirectionFlagChanged;
                            trackA.AutomaticBlock.onOfferedTrain -= AutomaticBlock_onOfferedTrain;
                        }

                        trackA.onGenericRedrawRequested -= track_onGenericRedrawRequested;
                    }
                    
                    trackA = value;

                    if (trackA != null)
                    {
                        ConfigureTrack(trackA, "TRACKA");

                        trackA.OnOccupy += track_OnOccupy;
                        trackA.OnDeoccupy += track_OnDeoccupy;
                        trackA.onCascadeChange += track_onCascadeChange;
                        trackA.onTrainDescriptorChange += track_onTrainDescriptorChange;
                        trackA.onRouteStatusChange += track_onRouteStatusChange;

                        if (trackA.AutomaticBlock != null)
                        {
                            trackA.AutomaticBlock.onDirectionFlagChanged += AutomaticBlock_onDirectionFlagChanged;
                            trackA.AutomaticBlock.onOfferedTrain += AutomaticBlock_onOfferedTrain;
                        }

                        trackA.onGenericRedrawRequested += track_onGenericRedrawRequested;
                    }
                }
            }
        }

        /// <summary>
        /// An offered train changes the block descriptor text and its flashing, so the tile is
        /// queued for repaint whenever a grid is attached.
        /// </summary>
        private void AutomaticBlock_onOfferedTrain(Infrastructure.AutomaticBlock sender)
        {
            if (Grid != null)
            {
                Grid.Update(this);
            }
        }

        /// <summary>
        /// Subscribes to the group's mode changes and immediately configures the crossing graphic.
        /// </summary>
        public RRCrossingGroup RRCGroup
        {
            get
            {
                return rrCGroup;
            }
            set
            {
                rrCGroup = value;
                rrCGroup.modeChange += rrCGroup_modeChange;
                // ConfigureRRCrossing reads RRCrossing, so RRCrossing must be assigned before
                // RRCGroup.
                ConfigureRRCrossing();
            }
        }

        /// <summary>
        /// Stored only. Crossing state is drawn through ConfigureRRCrossing when RRCGroup is
        /// assigned or changes mode.
        /// </summary>
        public RRCrossing RRCrossing {
            get
            {
                return rrCrossing;
            }
            set
            {
                rrCrossing = value;
            }
        }

        void rrCGroup_modeChange(RRCrossingGroup crossingGroup)
        {
            ConfigureRRCrossing();
        }

        /// <summary>
        /// Same subscription swap as TrackA, without the train descriptor and automatic block
        /// events, so block direction and descriptors follow TrackA alone.
        /// </summary>
        public Track TrackB {
            get
            {
                return trackB;
            }
            set
            {
                if (trackB != value)
                {
                    if (trackB != null)
                    {
                        trackB.OnOccupy -= track_OnOccupy;
                        trackB.OnDeoccupy -= track_OnDeoccupy;
                        trackB.onCascadeChange -= track_onCascadeChange;
                        trackB.onRouteStatusChange -= track_onRouteStatusChange;
                        trackB.onGenericRedrawRequested -= track_onGenericRedrawRequested;
                    }

                    trackB = value;

                    if (trackB != null)
                    {
                        ConfigureTrack(trackB, "TRACKB");
                        trackB.OnOccupy += track_OnOccupy;
                        trackB.OnDeoccupy += track_OnDeoccupy;
                        trackB.onCascadeChange += track_onCascadeChange;
                        trackB.onRouteStatusChange += track_onRouteStatusChange;
                        trackB.onGenericRedrawRequested += track_onGenericRedrawRequested;
                    }
                }
            }
        }

        /// <summary>
        /// End buttons are stored only; HasSimObjects and GetSimObjects report them.
        /// </summary>
        public EndButton EndButtonA {
            get { return endButtonA; }
            set
            {
                if (endButtonA != value)
                {
                    endButtonA = value;
                }
            }
        }

        public EndButton EndButtonB {
            get { return endButtonB; }
            set
            {
                if (endButtonB != value)
                {
                    endButtonB = value;
                }
            }
        }

        /// <summary>
        /// Swaps subscriptions on the switch and on its LinkedTrack, when it has one, so throwing,
        /// locking, occupancy and route changes all repaint group SWITCHA.
        /// </summary>
        public Switch SwitchA {
            get
            {
                return switchA;
            }
            set
            {
                if (switchA != value)
                {
                    if (switchA != null)
                    {
                        switchA.stateChangeRealLife -= switch_stateChangeRealLife;
                        if (switchA.LinkedTrack != null)
                        {
                            switchA.LinkedTrack.OnOccupy -= switch_LinkedTrackOccupy;
                            switchA.LinkedTrack.OnDeoccupy -= switch_LinkedTrackDeoccupy;
                            switchA.LinkedTrack.onCascadeChange -= LinkedTrack_onCascadeChange;
                        }
                        switchA.commandedStateChange -= switch_CommandedChange;
                        switchA.lockchange -= switch_lockchange;
                        switchA.onShowPositionChanged -= switch_onShowPositionChanged;
                        switchA.onLinkedTrackStatusChanged -= switch_onLinkedTrackStatusChanged;
                        switchA.onSwitchRouteStatusChanged -= switch_onSwitchRouteStatusChanged;
                    }

                    switchA = value;

                    if (switchA != null)
                    {
                        // Configured before subscribing, so the first paint reflects the switch's
                        // current state.
                        ConfigureSwitch(switchA, "SWITCHA");
                        switchA.stateChangeRealLife += switch_stateChangeRealLife;
                        if (switchA.LinkedTrack != null)
                        {
                            switchA.LinkedTrack.OnOccupy += switch_LinkedTrackOccupy;
                            switchA.LinkedTrack.OnDeoccupy += switch_LinkedTrackDeoccupy;
                            switchA.LinkedTrack.onCascadeChange += LinkedTrack_onCascadeChange;
                        }
                        switchA.commandedStateChange += switch_CommandedChange;
                        switchA.lockchange += switch_lockchange;
                        switchA.onShowPositionChanged += switch_onShowPositionChanged;
                        switchA.onLinkedTrackStatusChanged += switch_onLinkedTrackStatusChanged;
                        switchA.onSwitchRouteStatusChanged += switch_onSwitchRouteStatusChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Same subscription swap as SwitchA, drawing into group SWITCHB.
        /// </summary>
        public Switch SwitchB {
            get
            {
                return switchB;
            }
            set
            {
                if (switchB != value)
                {
                    if (switchB != null)
                    {
                        switchB.stateChangeRealLife -= switch_stateChangeRealLife;
                        if (switchB.LinkedTrack != null)
                        {
                            switchB.LinkedTrack.OnOccupy -= switch_LinkedTrackOccupy;
                            switchB.LinkedTrack.OnDeoccupy -= switch_LinkedTrackDeoccupy;
                            switchB.LinkedTrack.onCascadeChange -= LinkedTrack_onCascadeChange;
                        }
                        switchB.commandedStateChange -= switch_CommandedChange;
                        switchB.lockchange -= switch_lockchange;
                        switchB.onShowPositionChanged -= switch_onShowPositionChanged;
                        switchB.onLinkedTrackStatusChanged -= switch_onLinkedTrackStatusChanged;
                        switchB.onSwitchRouteStatusChanged -= switch_onSwitchRouteStatusChanged;
                    }

                    switchB = value;

                    if (switchB != null)
                    {
                        ConfigureSwitch(switchB, "SWITCHB");
                        switchB.stateChangeRealLife += switch_stateChangeRealLife;
                        if (switchB.LinkedTrack != null)
                        {
                            switchB.LinkedTrack.OnOccupy += switch_LinkedTrackOccupy;
                            switchB.LinkedTrack.OnDeoccupy += switch_LinkedTrackDeoccupy;
                            switchB.LinkedTrack.onCascadeChange += LinkedTrack_onCascadeChange;
                        }

                        switchB.commandedStateChange += switch_CommandedChange;
                        switchB.lockchange += switch_lockchange;
                        switchB.onShowPositionChanged += switch_onShowPositionChanged;
                        switchB.onLinkedTrackStatusChanged += switch_onLinkedTrackStatusChanged;
                        switchB.onSwitchRouteStatusChanged += switch_onSwitchRouteStatusChanged;
                    }
                }
            }
        }

        /// <summary>
        /// The distant arms are configured before subscribing. Because ConfigureSignal leaves root
        /// null, they are looked up as the top-level groups DISTANTSTOP and DISTANTCLEAR.
        /// </summary>
        public DistantSignal DistantSignalA
        {
            get
            {
                return distantSignalA;
            }
            set
            {
                if (distantSignalA != value)
                {
                    if (distantSignalA != null)
                    {
                        distantSignalA.onSignalChanged -= distantSignal_onSignalChanged;
                    }

                    distantSignalA = value;

                    if (distantSignalA != null)
                    {
                        ConfigureDistantSignal(distantSignalA, "DISTANTSIGNALA");
                        distantSignalA.onSignalChanged += distantSignal_onSignalChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the signal as the A signal, configures the SIGNALA group, then subscribes to
        /// aspect changes and panel update requests.
        /// </summary>
        public Signal SignalA
        {
            get
            {
                return signalA;
            }
            set
            {
                if (signalA != value)
                {
                    if (signalA != null)
                    {
                        signalA.OnProceed -= signal_OnProceed;
                        signalA.OnStop -= signal_OnStop;
                        signalA.OnTurnDownProceed -= signal_OnTurnDownProceed;
                        signalA.onTilePanelUpdateRequired -= signal_onTilePanelUpdateRequired;
                    }

                    signalA = value;

                    if (signalA != null)
                    {
                        // Flags the signal as occupying the A slot of its tile.
                        signalA.IsSignalA = true;

                        ConfigureSignal(signalA, "SIGNALA");
                        signalA.OnProceed += signal_OnProceed;
                        signalA.OnStop += signal_OnStop;
                        signalA.OnTurnDownProceed += signal_OnTurnDownProceed;
                        signalA.onTilePanelUpdateRequired += signal_onTilePanelUpdateRequired;
                    }
                }
            }
        }

        /// <summary>
        /// Same swap as SignalA, into the SIGNALB group; IsSignalA is left untouched.
        /// </summary>
        public Signal SignalB
        {
            get
            {
                return signalB;
            }
            set
            {
                if (signalB != value)
                {
                    if (signalB != null)
                    {
                        signalB.OnProceed -= signal_OnProceed;
                        signalB.OnStop -= signal_OnStop;
                        signalB.OnTurnDownProceed -= signal_OnTurnDownProceed;
                        signalB.onTilePanelUpdateRequired -= signal_onTilePanelUpdateRequired;
                    }

                    signalB = value;

                    if (signalB != null)
                    {
                        ConfigureSignal(signalB, "SIGNALB");
                        signalB.OnProceed += signal_OnProceed;
                        signalB.OnStop += signal_OnStop;
                        signalB.OnTurnDownProceed += signal_OnTurnDownProceed;
                        signalB.onTilePanelUpdateRequired += signal_onTilePanelUpdateRequired;
                    }
                }
            }
        }

        /// <summary>
        /// Re-applies the current state of each bound switch. Calling this while Grid.Blink
        /// alternates makes the flashing lamps toggle.
        /// </summary>
        public void RefreshSwitches()
        {
            if (SwitchA != null)
            {
                ConfigureSwitch(SwitchA, "SWITCHA");
            }

            if (SwitchB != null)
            {
                ConfigureSwitch(SwitchB, "SWITCHB");
            }
        }

        /// <summary>
        /// Re-applies each bound signal's state in the same way.
        /// </summary>
        public void RefreshSignals()
        {
            if (SignalA != null)
            {
                ConfigureSignal(SignalA, "SIGNALA");
            }

            if (SignalB != null)
            {
                ConfigureSignal(SignalB, "SIGNALB");
            }
        }

        /// <summary>
        /// Re-applies each bound track's state; for a tile that extends a switch, ConfigureTrack
        /// changes nothing.
        /// </summary>
        public void RefreshTracks()
        {
            if (TrackA != null)
            {
                ConfigureTrack(TrackA, "TRACKA");
            }

            if (TrackB != null)
            {
                ConfigureTrack(TrackB, "TRACKB");
            }
        }

        /// <summary>
        /// Switches, tracks, then signals; the distant signal and crossing are not refreshed here.
        /// </summary>
        public void RefreshAll()
        {
            RefreshSwitches();
            RefreshTracks();
            RefreshSignals();
        }

        /// <summary>
        /// Any signal other than SignalA is drawn into the SIGNALB group.
        /// </summary>
        void signal_onTilePanelUpdateRequired(Signal signal)
        {
            if (signal == SignalA)
            {
                ConfigureSignal(signal, "SIGNALA");
            }
            else
            {
                ConfigureSignal(signal, "SIGNALB");
            }
        }

        /// <summary>
        /// Turn-down, stop and proceed events all rerun the full ConfigureSignal rather than
        /// changing one aspect.
        /// </summary>
        void signal_OnTurnDownProceed(object sender, EventArgs e)
        {
            Signal signal = sender as Signal;

            if (signal == SignalA)
            {
                ConfigureSignal(signal, "SIGNALA");
            }
            else
            {
                ConfigureSignal(signal, "SIGNALB");
            }
        }

        void signal_OnStop(object sender, EventArgs e)
        {
            Signal signal = sender as Signal;

            if (signal == SignalA)
            {
                ConfigureSignal(signal, "SIGNALA");
            }
            else
            {
                ConfigureSignal(signal, "SIGNALB");
            }
        }

        void signal_OnProceed(object sender, EventArgs e)
        {
            Signal signal = sender as Signal;

            if (signal == SignalA)
            {
                ConfigureSignal(signal, "SIGNALA");
            }
            else
            {
                ConfigureSignal(signal, "SIGNALB");
            }
        }

        /// <summary>
        /// Created on first read, so ExtensionA.BelongsTo can always be read without a null check
        /// on the extension.
        /// </summary>
        public TileExtension ExtensionA
        {
            get
            {
                return extensionA ?? (extensionA = new TileExtension(this));
            }
        }

        public TileExtension ExtensionB
        {
            get
            {
                return extensionB ?? (extensionB = new TileExtension(this));
            }
        }

        /// <summary>
        /// Removes the handlers ConnectExtension added to the extension's owning switch and its
        /// linked track. Which handler set is removed depends on whether the argument is ExtensionA
        /// or ExtensionB; any other extension is ignored. BelongsTo and its LinkedTrack must be
        /// non-null.
        /// </summary>
        internal void DisconnectExtension(TileExtension extension)
        {
            if (extension == ExtensionA)
            {
                extension.BelongsTo.stateChangeRealLife -= ExtendsFromA_stateChangeRealLife;
                extension.BelongsTo.LinkedTrack.OnOccupy -= ExtensionAOccupy;
                extension.BelongsTo.LinkedTrack.OnDeoccupy -= ExtensionADeoccupy;
                extension.BelongsTo.commandedStateChange -= ExtensionACommandedChange;
                extension.BelongsTo.LinkedTrack.onCascadeChange -= ExtensionACascadeChange;
                extension.BelongsTo.lockchange -= ExtensionALockChange;
                extension.BelongsTo.onLinkedTrackStatusChanged -= BelongsToA_onLinkedTrackStatusChanged;
                extension.BelongsTo.onSwitchRouteStatusChanged -= BelongsToA_onSwitchRouteStatusChanged;
            }
            else if (extension == ExtensionB)
            {
                extension.BelongsTo.stateChangeRealLife -= ExtendsFromB_stateChangeRealLife;
                extension.BelongsTo.LinkedTrack.OnOccupy -= ExtensionBOccupy;
                extension.BelongsTo.LinkedTrack.OnDeoccupy -= ExtensionBDeoccupy;
                extension.BelongsTo.commandedStateChange -= ExtensionBCommandedChange;
                extension.BelongsTo.LinkedTrack.onCascadeChange -= ExtensionACascadeChange;
                extension.BelongsTo.lockchange -= ExtensionBLockChange;
                extension.BelongsTo.onLinkedTrackStatusChanged -= BelongsToB_onLinkedTrackStatusChanged;
                extension.BelongsTo.onSwitchRouteStatusChanged -= BelongsToB_onSwitchRouteStatusChanged;
            }
        }

        /// <summary>
        /// Subscribes to the owning switch and its linked track, so that changes of state, lock,
        /// occupancy or route on that switch repaint this extension tile. Call it after BelongsTo
        /// is set.
        /// </summary>
        internal void ConnectExtension(TileExtension extension)
        {
            if (extension == ExtensionA)
            {
                extension.BelongsTo.stateChangeRealLife += ExtendsFromA_stateChangeRealLife;
                extension.BelongsTo.LinkedTrack.OnOccupy += ExtensionAOccupy;
                extension.BelongsTo.LinkedTrack.OnDeoccupy += ExtensionADeoccupy;
                extension.BelongsTo.commandedStateChange += ExtensionACommandedChange;
                extension.BelongsTo.LinkedTrack.onCascadeChange += ExtensionACascadeChange;
                extension.BelongsTo.lockchange += ExtensionALockChange;
                extension.BelongsTo.onLinkedTrackStatusChanged += BelongsToA_onLinkedTrackStatusChanged;
                extension.BelongsTo.onSwitchRouteStatusChanged += BelongsToA_onSwitchRouteStatusChanged;
            }
            else if (extension == ExtensionB)
            {
                extension.BelongsTo.stateChangeRealLife += ExtendsFromB_stateChangeRealLife;
                extension.BelongsTo.LinkedTrack.OnOccupy += ExtensionBOccupy;
                extension.BelongsTo.LinkedTrack.OnDeoccupy += ExtensionBDeoccupy;
                extension.BelongsTo.commandedStateChange += ExtensionBCommandedChange;
                extension.BelongsTo.LinkedTrack.onCascadeChange += ExtensionACascadeChange;
                extension.BelongsTo.lockchange += ExtensionBLockChange;
                extension.BelongsTo.onLinkedTrackStatusChanged += BelongsToB_onLinkedTrackStatusChanged;
                extension.BelongsTo.onSwitchRouteStatusChanged += BelongsToB_onSwitchRouteStatusChanged;
            }
        }

        /// <summary>
        /// Attaches the plain label painter to the group's after-draw event; ConnectTrackLabel
        /// attaches the track label painter instead.
        /// </summary>
        internal void ConnectLabel(Group grp)
        {
            grp.OnAfterDrawGroup += OnAfterDrawLabel;
            // EventConnected records which painter was attached: "L" for labels, "T" for track
            // labels.
            grp.EventConnected = "L";
        }

        internal void ConnectTrackLabel(Group grp)
        {
            grp.OnAfterDrawGroup += OnAfterDrawTrackLabel;
            grp.EventConnected = "T";
        }

        /// <summary>
        /// Draws a string Tag in black inside the group's bounds, scaled with the current draw's
        /// AuxiliaryScale. A group whose Tag is not a string gets nothing extra.
        /// </summary>
        void OnAfterDrawTrackLabel(Group sender, Graphics g)
        {
            if (sender.Tag is string)
            {
                string s = sender.Tag as string;

                RectangleF bounds = Common.VectorUI.Math.Scale(Graphic, sender.Bounds, AuxiliaryScale);

                float fontSize = 0;
                PointF ptop = new PointF();

                // FitText yields a font size and origin that fit the string into the bounds; the
                // text is then drawn at 60% of that size.
                g.FitText(s, bounds, FontFamily.GenericSansSerif, out fontSize, out ptop);

                using (var font = new Font(FontFamily.GenericSansSerif, fontSize * 0.6f))
                {
                    g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    g.DrawString(s, font, Brushes.Black, ptop);
                }
            }
        }

        /// <summary>
        /// Same rendering as the track label painter, for groups connected with ConnectLabel.
        /// </summary>
        void OnAfterDrawLabel(Group sender, Graphics g)
        {
            if (sender.Tag is string)
            {
                string s = sender.Tag as string;

                RectangleF bounds = Common.VectorUI.Math.Scale(Graphic, sender.Bounds, AuxiliaryScale);

                float fontSize = 0;
                PointF ptop = new PointF();

                g.FitText(s, bounds, FontFamily.GenericSansSerif, out fontSize, out ptop);

                using (var font = new Font(FontFamily.GenericSansSerif, fontSize * 0.6f))
                {
                    g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    g.DrawString(s, font, Brushes.Black, ptop);
                }
            }
        }

        /// <summary>
        /// Tests whether this tile's non-base drawing overlaps a fixed inner rectangle of the other
        /// tile's cell, and caches the answer per tile.
        /// </summary>
        internal bool DrawsOver(Tile tile)
        {
            if (!DrawOverCache.ContainsKey(tile))
            {
                // Fixed offsets and a fixed size inside the other tile's cell, in graphic units.
                var bounds = new RectangleF(tile.X * TileGrid.CellWidth + 4.8443336f, tile.Y * TileGrid.CellHeight + 3.05f, 87.198f, 54.899998f);
                var src = this.BoundsStaticAndAbove;

                // Footprints that start left of x = -1 are recorded as not drawing over.
                if (src.X >= -1.0f)
                {
                    bool did = this.BoundsStaticAndAbove.IntersectsWith(bounds);
                    DrawOverCache[tile] = did;
                }
                else
                {
                    DrawOverCache[tile] = false;
                }
            }

            return DrawOverCache[tile];
        }

        /// <summary>
        /// True when any track, signal, distant signal or switch is bound. Crossings and end
        /// buttons do not count here, unlike in HasSimObjects.
        /// </summary>
        public bool IsInteresting
        {
            get
            {
                bool result = false;

                if (TrackA != null || TrackB != null)
                {
                    result = true;
                }

                if (SignalA != null || SignalB != null)
                {
                    result = true;
                }

                if (DistantSignalA != null)
                {
                    result = true;
                }

                if (SwitchA != null || SwitchB != null)
                {
                    result = true;
                }

                return result;
            }
        }

        /// <summary>
        /// Gives, for example, "4,7" followed by three spaces and then TileInfo.
        /// </summary>
        public string DEBUGInfo
        {
            get
            {
                return string.Format("{0},{1}   {2}", X, Y, TileInfo);
            }
        }

        /// <summary>
        /// Stored only; nothing in this class reads either operation number.
        /// </summary>
        public string ComputedOperationNumber {
            get
            {
                return computedOperationNumber;
                
            }
            set
            {
                computedOperationNumber = value;
            }
        }

        public string OperationNumber {
            get
            {
                return operationNumber;
            }
            set
            {
                operationNumber = value;
            }
        }

        string computedOperationNumber;
        string operationNumber;

        /// <summary>
        /// Set by ComputeDrawProperties and only ever set to true, so a later call cannot clear
        /// them.
        /// </summary>
        public bool IsBaseOnly { get; private set; }
        public bool HasBleedingStatics { get; private set; }
        public bool HasBleedingNonBase { get; private set; }

        /// <summary>
        /// Classifies the tile for neighbour repaints. IsBaseOnly is set when no group is non-base.
        /// HasBleedingStatics is set when a STATIC group extends past the cell. HasBleedingNonBase
        /// is set when any STATIC or other non-base group does. Base groups not named STATIC are
        /// never checked.
        /// </summary>
        internal void ComputeDrawProperties()
        {
            bool hasNonBase = false;

            // The tile's own cell, at X*CellWidth, Y*CellHeight.
            var tileBounds = new RectangleF(X * TileGrid.CellWidth, Y * TileGrid.CellHeight, TileGrid.CellWidth, TileGrid.CellHeight);

            // Overhang smaller than 1% of the cell height is ignored. For a cell 60 high the
            // tolerance is 0.6, so a top 0.5 above the cell counts as inside and 0.7 above counts
            // as bleeding.
            var tolerance = (float) tileBounds.Height*0.01f;

            foreach (var group in this.Graphic.Groups)
            {
                if (!group.IsBase)
                {
                    hasNonBase = true;
                }

                // Check for bleeding

                if (group.ID.StartsWith("STATIC"))
                {
                    // Edges are tested top, bottom, left, right; the first overhang found sets
                    // both flags and ends the checks for this group.
                    if (group.BoundsF.Top + tolerance < tileBounds.Top)
                    {
                        HasBleedingStatics = true;
                        HasBleedingNonBase = true;
                    }
                    else
                    {
                        if (group.BoundsF.Bottom - tolerance > tileBounds.Bottom)
                        {
                            HasBleedingStatics = true;
                            HasBleedingNonBase = true;
                        }
                        else
                        {
                            if (group.BoundsF.Left + tolerance < tileBounds.Left)
                            {
                                HasBleedingStatics = true;
                                HasBleedingNonBase = true;
                            }
                            else
                            {
                                if (group.BoundsF.Right - tolerance > tileBounds.Right)
                                {
                                    HasBleedingStatics = true;
                                    HasBleedingNonBase = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Non-STATIC groups count only if they are non-base, and they raise only
                    // HasBleedingNonBase.
                    if (!group.IsBase)
                    {
                        if (group.BoundsF.Top + tolerance < tileBounds.Top)
                        {
                            HasBleedingNonBase = true;
                        }
                        else
                        {
                            if (group.BoundsF.Bottom - tolerance > tileBounds.Bottom)
                            {
                                HasBleedingNonBase = true;
                            }
                            else
                            {
                                if (group.BoundsF.Left + tolerance < tileBounds.Left)
                                {
                                    HasBleedingNonBase = true;
                                }
                                else
                                {
                                    if (group.BoundsF.Right - tolerance > tileBounds.Right)
                                    {
                                        HasBleedingNonBase = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // IsBaseOnly is only ever set here and is never reset.
            if (!hasNonBase)
            {
                this.IsBaseOnly = true;
            }
        }

        /// <summary>
        /// True if any of the ten object slots is set; the distant signal is not among them.
        /// </summary>
        internal bool HasSimObjects
        {
            get
            {
                bool result = false;

                if (TrackA != null)
                {
                    result = true;
                }
                if (TrackB != null)
                {
                    result = true;
                }
                if (SignalA != null)
                {
                    result = true;
                }
                if (SignalB != null)
                {
                    result = true;
                }
                if (SwitchA != null)
                {
                    result = true;
                }
                if (SwitchB != null)
                {
                    result = true;
                }
                if (RRCGroup != null)
                {
                    result = true;
                }
                if (RRCrossing != null)
                {
                    result = true;
                }
                if (EndButtonA != null)
                {
                    result = true;
                }
                if (EndButtonB != null)
                {
                    result = true;
                }
                
                return result;
            }
        }

        /// <summary>
        /// Returns the non-null objects among the same ten slots as HasSimObjects, in a fixed
        /// order: tracks, signals, switches, crossing group, crossing, end buttons. The list is
        /// empty when nothing is bound.
        /// </summary>
        internal IEnumerable<object> GetSimObjects()
        {
            List<object> result = new List<object>();

            if (TrackA != null)
            {
                result.Add(TrackA);
            }
            if (TrackB != null)
            {
                result.Add(TrackB);
            }
            if (SignalA != null)
            {
                result.Add(SignalA);
            }
            if (SignalB != null)
            {
                result.Add(SignalB);
            }
            if (SwitchA != null)
            {
                result.Add(SwitchA);
            }
            if (SwitchB != null)
            {
                result.Add(SwitchB);
            }
            if (RRCGroup != null)
            {
                result.Add(RRCGroup);
            }
            if (RRCrossing != null)
            {
                result.Add(RRCrossing);
            }

            if (EndButtonA != null)
            {
                result.Add(EndButtonA);
            }

            if (EndButtonB != null)
            {
                result.Add(EndButtonB);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the signal's lamps from its flags. Every aspect group is reset first, then the
        /// auto-mode lamps, the main aspect and the overlap, manual and route locks are set.
        /// SetSignal only toggles visibility, so the last call for a group wins. groupName is not
        /// read; the slot comes from comparing signal with SignalA and SignalB.
        /// </summary>
        internal void ConfigureSignal(Signal signal, string groupName)
        {
            // The SIGNALA or SIGNALB root scopes the lookups below to that signal's subgroups. A
            // signal matching neither slot leaves root null, so top-level groups are used.
            if (signal == SignalA)
            {
                SetRoot("SIGNALA");
            }
            else if (signal == SignalB)
            {
                SetRoot("SIGNALB");
            }

            // Baseline: stop lamp lit, every other aspect dark.
            SetSignal("PROCEED", "DEFAULT");
            SetSignal("STOP", "ON");

            SetSignal("SHUNT", "DEFAULT");
            SetSignal("DISABLED", "DEFAULT");
            SetSignal("SUBSIDIARY", "DEFAULT");

            SetSignal("DISTANTSTOP", "DEFAULT");
            SetSignal("DISTANTCLEAR", "DEFAULT");

            // Auto mode. When activated and attempted, AUTOMODEON flashes with Grid.Blink but is
            // held lit once the signal shows proceed. When activated without an attempt, it is
            // steadily lit. When not activated, AUTOMODEOFF is lit.
            if (signal.AutoModeActivated)
            {
                if (signal.AutoModeAttempted)
                {
                    if (Grid.Blink)
                    {
                        SetSignal("AUTOMODEON", "ON");
                    }
                    else
                    {
                        SetSignal("AUTOMODEON", "DEFAULT");
                    }
                    SetSignal("AUTOMODEOFF", "DEFAULT");
                    // A proceeding signal keeps AUTOMODEON lit regardless of the blink phase.
                    if (signal.IsProceed)
                    {
                        SetSignal("AUTOMODEON", "ON");
                    }
                }
                else
                {
                    SetSignal("AUTOMODEON", "ON");
                    SetSignal("AUTOMODEOFF", "DEFAULT");
                }
            }
            else
            {
                SetSignal("AUTOMODEON", "DEFAULT");
                SetSignal("AUTOMODEOFF", "ON");
            }

            // A subsidiary overrides the main aspect: stop and subsidiary lit, distant arms dark.
            // The overlap lock set here is decided again further down.
            if (signal.SubsidiaryActivated)
            {
                SetSignal("PROCEED", "DEFAULT");
                SetSignal("STOP", "ON");
                SetSignal("SHUNT", "DEFAULT");
                SetSignal("DISABLED", "DEFAULT");
                SetSignal("SUBSIDIARY", "ON");
                SetSignal("OVERLAPLOCK", "DEFAULT");

                SetSignal("DISTANTSTOP", "DEFAULT");
                SetSignal("DISTANTCLEAR", "DEFAULT");
            }
            else if (signal.IsCoverSignal)
            {
                // Cover signals show only proceed or stop; every other lamp keeps its baseline.
                if (signal.IsProceed)
                {
                    SetSignal("PROCEED", "ON");
                    SetSignal("STOP", "DEFAULT");
                }
                else
                {
                    SetSignal("PROCEED", "DEFAULT");
                    SetSignal("STOP", "ON");
                }
            }
            else
            {
                // With a route lock, the lamps change only if the route is a train route showing
                // proceed; otherwise the baseline stop aspect stays.
                if (signal.HasARouteLock)
                {
                    if (signal.isTrainRouteAndProceed)
                    {
                        // Train-type signals show proceed, plus a distant aspect. The distant
                        // aspect is clear if the next main signal is within range and really
                        // clear, stop if it is not clear or there is none, and dark if it is out
                        // of range.
                        switch (signal.Classification)
                        {
                            case SignalClassification.Train:
                            case SignalClassification.Automatic:
                            case SignalClassification.TrainShunt:
                                SetSignal("STOP", "DEFAULT");
                                SetSignal("SHUNT", "DEFAULT");
                                SetSignal("SUBSIDIARY", "DEFAULT");
                                // A disabled signal on a proceeding route lights DISABLED instead
                                // of PROCEED.
                                if (signal.IsDisabled)
                                {
                                    SetSignal("PROCEED", "DEFAULT");
                                    SetSignal("DISABLED", "ON");
                                }
                                else
                                {
                                    SetSignal("PROCEED", "ON");
                                    SetSignal("DISABLED", "DEFAULT");
                                }

                                if (signal.hasNextMainSignal)
                                {
                                    if (signal.DistanceToNextMainSignalWithinLimits)
                                    {
                                        if (signal.NextMainShowsRealClearAspect)
                                        {
                                            SetSignal("DISTANTSTOP", "DEFAULT");
                                            SetSignal("DISTANTCLEAR", "ON");
                                        }
                                        else
                                        {
                                            SetSignal("DISTANTSTOP", "ON");
                                            SetSignal("DISTANTCLEAR", "DEFAULT");
                                        }
                                    }
                                    else
                                    {
                                        SetSignal("DISTANTSTOP", "DEFAULT");
                                        SetSignal("DISTANTCLEAR", "DEFAULT");
                                    }
                                }
                                else
                                {
                                    SetSignal("DISTANTSTOP", "ON");
                                    SetSignal("DISTANTCLEAR", "DEFAULT");
                                }
                                break;

                            // Shunt and permissive signals on a proceeding route light only their
                            // shunt lamp.
                            case SignalClassification.Shunt:
                                SetSignal("PROCEED", "DEFAULT");
                                SetSignal("STOP", "DEFAULT");
                                SetSignal("SHUNT", "ON");
                                SetSignal("DISABLED", "DEFAULT");
                                SetSignal("SUBSIDIARY", "DEFAULT");

                                SetSignal("DISTANTSTOP", "DEFAULT");
                                SetSignal("DISTANTCLEAR", "DEFAULT");
                                break;
                            case SignalClassification.Permissive:
                                SetSignal("PROCEED", "DEFAULT");
                                SetSignal("STOP", "DEFAULT");
                                SetSignal("SHUNT", "ON");
                                SetSignal("DISABLED", "DEFAULT");
                                SetSignal("SUBSIDIARY", "DEFAULT");

                                SetSignal("DISTANTSTOP", "DEFAULT");
                                SetSignal("DISTANTCLEAR", "DEFAULT");
                                break;

                            // Repeaters only force stop on and shunt off; their proceed lamp keeps
                            // its baseline.
                            case SignalClassification.Repeater:
                                SetSignal("STOP", "ON");
                                SetSignal("SHUNT", "DEFAULT");
                                break;
                        }
                    }
                }
                else
                {
                    // No route lock: a permissive signal really showing clear lights proceed, with
                    // the same distant logic as above. Otherwise a shunt or train aspect is chosen
                    // per classification.
                    if (signal.IsPermissiveAndShowsRealClearAspect)
                    {
                        SetSignal("PROCEED", "ON");
                        SetSignal("STOP", "DEFAULT");
                        SetSignal("SUBSIDIARY", "DEFAULT");

                        if (signal.hasNextMainSignal)
                        {
                            if (signal.DistanceToNextMainSignalWithinLimits)
                            {
                                if (signal.NextMainShowsRealClearAspect)
                                {
                                    SetSignal("DISTANTSTOP", "DEFAULT");
                                    SetSignal("DISTANTCLEAR", "ON");
                                }
                                else
                                {
                                    SetSignal("DISTANTSTOP", "ON");
                                    SetSignal("DISTANTCLEAR", "DEFAULT");
                                }
                            }
                            else
                            {
                                SetSignal("DISTANTSTOP", "DEFAULT");
                                SetSignal("DISTANTCLEAR", "DEFAULT");
                            }
                        }
                        else
                        {
                            SetSignal("DISTANTSTOP", "ON");
                            SetSignal("DISTANTCLEAR", "DEFAULT");
                        }
                    }
                    else
                    {
                        // Train-type signals showing a shunt aspect keep stop lit beside the shunt
                        // lamp; shunt and permissive signals light shunt alone.
                        if (signal.ShowsShuntAspect)
                        {
                            switch (signal.Classification)
                            {
                                case SignalClassification.Train:
                                case SignalClassification.Automatic:
                                case SignalClassification.TrainShunt:
                                    SetSignal("PROCEED", "DEFAULT");
                                    SetSignal("STOP", "ON");
                                    SetSignal("SHUNT", "ON");
                                    SetSignal("DISABLED", "DEFAULT");
                                    SetSignal("SUBSIDIARY", "DEFAULT");

                                    SetSignal("DISTANTSTOP", "DEFAULT");
                                    SetSignal("DISTANTCLEAR", "DEFAULT");
                                    break;
                                case SignalClassification.Permissive:
                                case SignalClassification.Shunt:
                                    SetSignal("PROCEED", "DEFAULT");
                                    SetSignal("STOP", "DEFAULT");
                                    SetSignal("SHUNT", "ON");
                                    SetSignal("DISABLED", "DEFAULT");
                                    SetSignal("SUBSIDIARY", "DEFAULT");

                                    SetSignal("DISTANTSTOP", "DEFAULT");
                                    SetSignal("DISTANTCLEAR", "DEFAULT");
                                    break;

                                case SignalClassification.Repeater:
                                    SetSignal("STOP", "ON");
                                    SetSignal("SHUNT", "DEFAULT");
                                    break;
                            }
                        }
                        else if (signal.ShowsTrainAspect)
                        {
                            // A train aspect without a route lock darkens every lamp of a
                            // train-type signal, stop included.
                            switch (signal.Classification)
                            {
                                case SignalClassification.Train:
                                case SignalClassification.Automatic:
                                case SignalClassification.TrainShunt:
                                    SetSignal("PROCEED", "DEFAULT");
                                    SetSignal("STOP", "DEFAULT");
                                    SetSignal("SHUNT", "DEFAULT");
                                    SetSignal("DISABLED", "DEFAULT");
                                    SetSignal("SUBSIDIARY", "DEFAULT");

                                    SetSignal("DISTANTSTOP", "DEFAULT");
                                    SetSignal("DISTANTCLEAR", "DEFAULT");
                                    break;
                                case SignalClassification.Permissive:
                                case SignalClassification.Shunt:
                                    SetSignal("PROCEED", "DEFAULT");
                                    SetSignal("STOP", "DEFAULT");
                                    SetSignal("SHUNT", "ON");
                                    SetSignal("DISABLED", "DEFAULT");
                                    SetSignal("SUBSIDIARY", "DEFAULT");

                                    SetSignal("DISTANTSTOP", "DEFAULT");
                                    SetSignal("DISTANTCLEAR", "DEFAULT");
                                    break;
                                // A repeater showing a train aspect lights its shunt lamp and
                                // clears stop.
                                case SignalClassification.Repeater:
                                    SetSignal("STOP", "DEFAULT");
                                    SetSignal("SHUNT", "ON");
                                    break;
                            }
                        }
                    }
                }
            }

            // The overlap lock is lit while the overlap is held and flashes while its release
            // timer runs; otherwise it is dark.
            if (signal.MPOverlapOk)
            {
                if (signal.OverlapReleaseTimerRunning)
                {
                    if (Grid.Blink)
                    {
                        SetSignal("OVERLAPLOCK", "ON");
                    }
                    else
                    {
                        SetSignal("OVERLAPLOCK", "DEFAULT");
                    }
                }
                else
                {
                    SetSignal("OVERLAPLOCK", "ON");
                }
            }
            else
            {
                SetSignal("OVERLAPLOCK", "DEFAULT");
            }

            // The manual lock lamp follows ManualLocked directly.
            if (signal.ManualLocked)
            {
                SetSignal("MANUALLOCK", "ON");
            }
            else
            {
                SetSignal("MANUALLOCK", "DEFAULT");
            }

            // The route lock lamp inside the signal's own group follows RouteLockShouldBeOn.
            if (signal.RouteLockShouldBeOn)
            {
                SetSignal("ROUTELOCK", "ON");
            }
            else
            {
                SetSignal("ROUTELOCK", "DEFAULT");
            }

            // Back to top-level lookup: the cover-signal route lock below targets a ROUTELOCK
            // group outside the SIGNALA/SIGNALB subtree. Root also stays null for later SetSignal
            // callers.
            SetRoot("");

            if (signal.IsCoverSignal)
            {
                if (signal.CoverSignalLockShouldBeOn)
                {
                    SetSignal("ROUTELOCK", "ON");
                }
                else
                {
                    SetSignal("ROUTELOCK", "DEFAULT");
                }
            }

            // A repaint is requested only when the tile is attached to an enabled grid.
            if (Enabled)
            {
                Grid.Update(this);
            }
        }

        /// <summary>
        /// A null or empty ID clears root. Otherwise root becomes whatever Graphic returns as its
        /// top-level group for that ID.
        /// </summary>
        private void SetRoot(string ID)
        {

            if (string.IsNullOrEmpty(ID))
            {
                root = null;
                return;
            }

            root = Graphic.GetRootGroup(ID);
        }

        /// <summary>
        /// Shows the parts of a named group whose ID starts with ID and hides the rest; a missing
        /// group is ignored. For example, SetSignal("STOP", "ON") shows elements "ON" and "ON_1"
        /// and hides "DEFAULT".
        /// </summary>
        private void SetSignal(string group, string ID)
        {
            Group groupToUse = null;
            // Without root, the top-level group of that name is used. With root, only its direct
            // subgroups are searched, by prefix, and the first match wins.
            if (root == null)
            {
                groupToUse = Graphic.GetRootGroup(group);
            }
            else
            {
                groupToUse = root.SubGroups.Find(g => g.ID.StartsWith(group));
            }

            if (groupToUse != null)
            {
                // A group with elements toggles its elements; a group with none toggles its
                // subgroups instead.
                if (groupToUse.Elements.Count > 0)
                {
                    foreach (var e in groupToUse.Elements)
                    {
                        if (e.ID.StartsWith(ID))
                        {
                            e.Visible = true;
                        }
                        else
                        {
                            e.Visible = false;
                        }
                    }
                }
                else
                {
                    foreach (var e in groupToUse.SubGroups)
                    {
                        if (e.ID.StartsWith(ID))
                        {
                            e.Visible = true;
                        }
                        else
                        {
                            e.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the crossing indicator groups from RRCrossing and RRCGroup, then queues a repaint.
        /// Both must be set.
        /// </summary>
        internal void ConfigureRRCrossing()
        {
            if (RRCrossing.DontCloseAutomatically)
            {
                SetGroupVisible("LOCKAUTOMATIC", "ON");
            }
            else
            {
                SetGroupVisible("LOCKAUTOMATIC", "DEFAULT");
            }

            // AUXILIARYCLOSED is reset to DEFAULT on every call.
            SetGroupVisible("AUXILIARYCLOSED", "DEFAULT");

            // For a keep-closed crossing, ALWAYSON flashes while the crossing is still closing and
            // is steady in any other state.
            if (RRCrossing.Group.KeepClosed)
            {
                if (RRCrossing.Group.Status == RRCrossingGroup.RRCrossingMode.Closing)
                {
                    if (Grid.Blink)
                    {
                        SetGroupVisible("ALWAYSON", "ON");
                    }
                    else
                    {
                        SetGroupVisible("ALWAYSON", "DEFAULT");
                    }
                }
                else
                {
                    SetGroupVisible("ALWAYSON", "ON");
                }
            }
            else
            {
                SetGroupVisible("ALWAYSON", "DEFAULT");
            }

            // Any one of the four closure reasons lights SHOULDBECLOSED; a single train in
            // TrainsThatRequestedClosure is enough.
            if (RRCrossing.ShouldBeClosed ||
                RRCrossing.CloseRequested ||
                RRCrossing.TrainsThatRequestedClosure.Count > 0 ||
                RRCrossing.CloseAndLockRequestByRoute)
            {
                SetGroupVisible("SHOULDBECLOSED", "ON");
            }
            else
            {
                SetGroupVisible("SHOULDBECLOSED", "DEFAULT");
            }

            // CLOSED follows the crossing's route lock only.
            if (RRCrossing.RouteLocked)
            {
                SetGroupVisible("CLOSED", "ON");
            }
            else
            {
                SetGroupVisible("CLOSED", "DEFAULT");
            }
            
            // BROKEN follows the group's Defective flag.
            if (RRCGroup.Defective)
            {
                SetGroupVisible("BROKEN", "ON");
            }
            else
            {
                SetGroupVisible("BROKEN", "DEFAULT");
            }

            // Unlike the other Configure methods, this ignores Grid.Enabled and only needs a grid
            // to be attached.
            if (Grid != null)
            {
                Grid.Update(this);
            }
        }

        /// <summary>
        /// Applies to every top-level group whose ID starts with groupName, so "CLOSED" also
        /// matches a group named "CLOSED2". Only direct elements are toggled, not subgroups.
        /// </summary>
        private void SetGroupVisible(string groupName, string visibleElement)
        {
            foreach (var grp in Graphic.Groups)
            {
                if (grp.ID.StartsWith(groupName))
                {
                    foreach (var elem in grp.Elements)
                    {
                        if (elem.ID.StartsWith(visibleElement))
                        {
                            elem.Visible = true;
                        }
                        else
                        {
                            elem.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the track group's state by priority: occupied, then route, then free-availability,
        /// otherwise default. It also updates the optional block-direction and manual-lock groups.
        /// Reading ExtensionA here creates the extension if needed.
        /// </summary>
        private void ConfigureTrack(Track track, string groupName)
        {
            // Tiles extending a switch are drawn by ConfigureExtension instead, so their direction
            // and lock groups are skipped as well.
            if (ExtensionA.BelongsTo == null)
            {
                Group group = Graphic.GetRootGroup(groupName);

                if (group != null)
                {


                    // Occupancy outranks everything, so an occupied track inside a set route shows
                    // OCCUPIED, not ROUTE.
                    if (track.Occupied)
                    {
                        SetSingleVisible(group, "OCCUPIED");
                    }
                    else
                    {
                        if (track.RouteShouldBeShown)
                        {
                            SetSingleVisible(group, "ROUTE");
                        }
                        else
                        {
                            if (track.ShowFreeAvailability)
                            {
                                SetSingleVisible(group, "SHOWFREE");
                            }
                            else
                            {
                                SetSingleVisible(group, "DEFAULT");
                            }
                        }
                    }
                }

                // The direction groups are optional, and each is set only if present. Left, right
                // and neutral use ON/OFF; the lock group uses ON/DEFAULT.
                if (track != null)
                {
                    var left = Graphic.GetRootGroup("DIRECTIONLEFT");
                    var right = Graphic.GetRootGroup("DIRECTIONRIGHT");
                    var neutral = Graphic.GetRootGroup("DIRECTIONNEUTRAL");
                    var dlock = Graphic.GetRootGroup("DIRECTIONLOCK");

                    if (left != null)
                    {
                        if (track.AutoBlockDirectionLeft)
                        {
                            SetSingleVisible(left, "ON");
                        }
                        else
                        {
                            SetSingleVisible(left, "OFF");
                        }
                    }
                    if (right != null)
                    {
                        if (track.AutoBlockDirectionRight)
                        {
                            SetSingleVisible(right, "ON");
                        }
                        else
                        {
                            SetSingleVisible(right, "OFF");
                        }
                    }
                    if (neutral != null)
                    {
                        if (track.AutoBlockDirectionNeutral)
                        {
                            SetSingleVisible(neutral, "ON");
                        }
                        else
                        {
                            SetSingleVisible(neutral, "OFF");
                        }
                    }

                    if (dlock != null)
                    {
                        if (track.AutoBlockDirectionLocked)
                        {
                            SetSingleVisible(dlock, "ON");
                        }
                        else
                        {
                            SetSingleVisible(dlock, "DEFAULT");
                        }
                    }
                }

                // The manual lock group uses the element prefixes ROUTEBLOCKON and
                // ROUTEBLOCKDEFAULT.
                var manualLock = Graphic.GetRootGroup("MANUALTRACKLOCK");
                if (manualLock != null)
                {
                    if (track.ManualLock)
                    {
                        SetSingleVisible(manualLock, "ROUTEBLOCKON");
                    }
                    else
                    {
                        SetSingleVisible(manualLock, "ROUTEBLOCKDEFAULT");
                    }
                }

                // A repaint is requested only when attached to an enabled grid.
                if (Enabled)
                {
                    Grid.Update(this);
                }
            }
        }

        /// <summary>
        /// Colours the TRACKA group of an extension tile from the switch that ExtensionA belongs
        /// to. The state comes from that switch, whichever track is passed in.
        /// </summary>
        private void ConfigureExtension(Track track)
        {
            // ExtensionA.BelongsTo must be set; every branch below reads this switch.
            Switch sw = ExtensionA.BelongsTo;

            Group group = Graphic.GetRootGroup("TRACKA");

            if (group != null)
            {
                // A base extension follows the switch's linked track regardless of switch
                // position. A normal or reverse extension is lit only while the switch is
                // commanded to that side; otherwise it shows DEFAULT.
                if (ExtensionA.Extends == SwitchParts.Base)
                {
                    if (sw.LinkedTrackOccupied)
                    {
                        SetSingleVisible(group, "OCCUPIED");
                    }
                    else
                    {
                        if (sw.BaseShouldBeLit)
                        {
                            SetSingleVisible(group, "ROUTE");
                        }
                        else
                        {
                            SetSingleVisible(group, "DEFAULT");
                        }
                    }
                }
                else if (ExtensionA.Extends == SwitchParts.Reverse)
                {
                    if (sw.CommandedState == Switch.State.Reverse)
                    {
                        if (sw.LinkedTrackOccupied)
                        {
                            SetSingleVisible(group, "OCCUPIED");
                        }
                        else
                        {
                            if (sw.BaseShouldBeLit)
                            {
                                SetSingleVisible(group, "ROUTE");
                            }
                            else
                            {
                                SetSingleVisible(group, "DEFAULT");
                            }
                        }
                    }
                    else
                    {
                        SetSingleVisible(group, "DEFAULT");
                    }
                }
                else if (ExtensionA.Extends == SwitchParts.Normal)
                {
                    if (sw.CommandedState == Switch.State.Normal)
                    {
                        if (sw.LinkedTrackOccupied)
                        {
                            SetSingleVisible(group, "OCCUPIED");
                        }
                        else
                        {
                            if (sw.BaseShouldBeLit)
                            {
                                SetSingleVisible(group, "ROUTE");
                            }
                            else
                            {
                                SetSingleVisible(group, "DEFAULT");
                            }
                        }
                    }
                    else
                    {
                        SetSingleVisible(group, "DEFAULT");
                    }
                }
                else
                {
                    // Any other SwitchParts value trips a debug assertion and leaves the group
                    // unchanged.
                    Debug.Assert(false);
                }

                if (Enabled)
                {
                    Grid.Update(this);
                }
            }
        }

        /// <summary>
        /// Sets each subgroup of the switch group according to its ID prefix: BASE, REVERSE,
        /// NORMAL, ROUTELOCK or MANUALLOCK. Other subgroups are left alone. A missing switch group
        /// means no change and no repaint.
        /// </summary>
        internal void ConfigureSwitch(Switch sw, string groupName)
        {
            Group group = Graphic.GetRootGroup(groupName);

            if (group != null)
            {
                // Subgroup IDs are matched by prefix, so several subgroups can share a role.
                foreach (var subGroup in group.SubGroups)
                {
                    // The base leg is occupied before route, and route before default.
                    if (subGroup.ID.StartsWith("BASE"))
                    {
                        if (sw.LinkedTrackOccupied)
                        {
                            SetSingleVisible(subGroup, "OCCUPIED");
                        }
                        else
                        {
                            if (sw.BaseShouldBeLit)
                            {
                                SetSingleVisible(subGroup, "ROUTE");
                            }
                            else
                            {
                                SetSingleVisible(subGroup, "DEFAULT");
                            }
                        }
                    }
                    else if (subGroup.ID.StartsWith("REVERSE"))
                    {
                        // The reverse leg takes part when the switch is reverse, moving to reverse
                        // or out of correspondence; in every other state it is dark. Out of
                        // correspondence therefore involves both legs.
                        if (sw.SwitchStateRealLife == Switch.State.Reverse ||
                            sw.SwitchStateRealLife == Switch.State.GoingToReverse ||
                            sw.SwitchStateRealLife == Switch.State.OutOfCorrespondence)
                        {
                            // Occupied cases. Out of correspondence alternates ROUTE with OCCUPIED
                            // when commanded reverse, and with DEFAULT when commanded normal.
                            // Moving to reverse alternates DEFAULT and OCCUPIED. Reverse at rest
                            // is steadily occupied.
                            if (sw.LinkedTrackOccupied)
                            {
                                if (sw.SwitchStateRealLife == Switch.State.OutOfCorrespondence &&
                                    sw.CommandedState == Switch.State.Reverse)
                                {
                                    if (Grid.Blink)
                                    {
                                        SetSingleVisible(subGroup, "ROUTE");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "OCCUPIED");
                                    }
                                }
                                else if (sw.SwitchStateRealLife == Switch.State.OutOfCorrespondence &&
                                    sw.CommandedState == Switch.State.Normal)
                                {
                                    if (Grid.Blink)
                                    {
                                        SetSingleVisible(subGroup, "ROUTE");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "DEFAULT");
                                    }
                                }
                                else if (sw.SwitchStateRealLife == Switch.State.GoingToReverse)
                                {
                                    if (Grid.Blink)
                                    {
                                        SetSingleVisible(subGroup, "DEFAULT");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "OCCUPIED");
                                    }
                                }
                                else
                                {
                                    SetSingleVisible(subGroup, "OCCUPIED");
                                }
                            }
                            else
                            {
                                // Free cases: out of correspondence or moving to reverse flashes
                                // ROUTE against DEFAULT.
                                if (sw.SwitchStateRealLife == Switch.State.OutOfCorrespondence)
                                {
                                    if (Grid.Blink)
                                    {
                                        SetSingleVisible(subGroup, "ROUTE");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "DEFAULT");
                                    }
                                }
                                else if (sw.SwitchStateRealLife == Switch.State.GoingToReverse)
                                {
                                    if (Grid.Blink)
                                    {
                                        SetSingleVisible(subGroup, "ROUTE");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "DEFAULT");
                                    }
                                }
                                else
                                {
                                    // At rest, the leg is lit only when NormalReverseShouldBeLit
                                    // says it belongs to a route.
                                    if (sw.NormalReverseShouldBeLit)
                                    {
                                        SetSingleVisible(subGroup, "ROUTE");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "DEFAULT");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The leg is not set: always DEFAULT, whether or not the track is
                            // occupied.
                            SetSingleVisible(subGroup, "DEFAULT");
                        }
                    }
                    else if (subGroup.ID.StartsWith("NORMAL"))
                    {
                        // The normal leg mirrors the reverse leg, with the roles of normal and
                        // reverse swapped.
                        if (sw.SwitchStateRealLife == Switch.State.Normal ||
                            sw.SwitchStateRealLife == Switch.State.GoingToNormal
                            || sw.SwitchStateRealLife == Switch.State.OutOfCorrespondence
                            )
                        {
                            if (sw.LinkedTrackOccupied)
                            {

                                if (sw.SwitchStateRealLife == Switch.State.OutOfCorrespondence &&
                                    sw.CommandedState == Switch.State.Normal)
                                {
                                    if (Grid.Blink)
                                    {
                                        SetSingleVisible(subGroup, "ROUTE");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "OCCUPIED");
                                    }
                                }
                                else if (sw.SwitchStateRealLife == Switch.State.OutOfCorrespondence &&
                                         sw.CommandedState == Switch.State.Reverse)
                                {
                                    if (Grid.Blink)
                                    {
                                        SetSingleVisible(subGroup, "ROUTE");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "DEFAULT");
                                    }
                                }
                                else if (sw.SwitchStateRealLife == Switch.State.GoingToNormal)
                                {
                                    if (Grid.Blink)
                                    {
                                        SetSingleVisible(subGroup, "DEFAULT");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "OCCUPIED");
                                    }
                                }
                                else
                                {
                                    SetSingleVisible(subGroup, "OCCUPIED");
                                }
                            }
                            else
                            {
                                if (sw.SwitchStateRealLife == Switch.State.OutOfCorrespondence)
                                {
                                    if (Grid.Blink)
                                    {
                                        SetSingleVisible(subGroup, "ROUTE");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "DEFAULT");
                                    }
                                }
                                else if (sw.SwitchStateRealLife == Switch.State.GoingToNormal)
                                {
                                    if (Grid.Blink)
                                    {
                                        SetSingleVisible(subGroup, "ROUTE");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "DEFAULT");
                                    }
                                }
                                else
                                {
                                    if (sw.NormalReverseShouldBeLit)
                                    {
                                        SetSingleVisible(subGroup, "ROUTE");
                                    }
                                    else
                                    {
                                        SetSingleVisible(subGroup, "DEFAULT");
                                    }
                                }
                            }
                        }
                        else
                        {
                            SetSingleVisible(subGroup, "DEFAULT");
                        }
                    }
                    else if (subGroup.ID.StartsWith("ROUTELOCK"))
                    {
                        // The locked lamp flashes while the switch is ordered to be set manually
                        // and otherwise stays lit; this branch also works with no grid attached.
                        if (sw.LockedLightShouldBeLit)
                        {
                            if (sw.OrderToSetManually)
                            {
                                if (Grid != null && Grid.Blink)
                                {
                                    SetSingleVisible(subGroup, "ON");
                                }
                                else
                                {
                                    SetSingleVisible(subGroup, "DEFAULT");
                                }
                            }
                            else
                            {
                                SetSingleVisible(subGroup, "ON");
                            }
                        }
                        else
                        {
                            SetSingleVisible(subGroup, "DEFAULT");
                        }
                    }
                    else if (subGroup.ID.StartsWith("MANUALLOCK"))
                    {
                        // The manual lock lamp follows ManualLocked directly.
                        if (sw.ManualLocked)
                        {
                            SetSingleVisible(subGroup, "ON");
                        }
                        else
                        {
                            SetSingleVisible(subGroup, "DEFAULT");
                        }
                    }
                }

                // A repaint is requested only when attached to an enabled grid.
                if (Enabled)
                {
                    Grid.Update(this);
                }
            }
        }

        /// <summary>
        /// Makes visible each element whose ID starts with visibleCode and hides the others, so
        /// several elements can be lit at once: "ROUTE" shows both "ROUTE" and "ROUTE_A". Subgroups
        /// are not touched.
        /// </summary>
        private static void SetSingleVisible(Group g, string visibleCode)
        {
            foreach (var elem in g.Elements)
            {
                if (elem.ID.StartsWith(visibleCode))
                {
                    elem.Visible = true;
                }
                else
                {
                    elem.Visible = false;
                }
            }
        }

        /// <summary>
        /// Paints a highlight disc behind a button group before the group is drawn, clipped to this
        /// tile's cell. The priority is active, then confirmed, then route suggestions on the blink
        /// phase. The disc's area is stored as EraseArea.
        /// </summary>
        internal void OnBeforeDrawGroup(Group sender, Graphics g)
        {
            if (GroupIndex.ContainsKey(sender))
            {
                // Items that are not buttons map to null here, so only buttons get highlights.
                var tileItem = GroupIndex[sender] as TileButton;

                // The cell at the current draw scale, at X*width, Y*height in pixels.
                var tileWidth = AuxiliaryScale * TileGrid.CellWidth;
                var tileHeight = AuxiliaryScale * TileGrid.CellHeight;
                RectangleF tileBounds = new RectangleF(X * tileWidth, Y* tileHeight, tileWidth, tileHeight);

                // The caller's clip is saved and restored, so the group itself and later groups
                // draw under the original clip.
                var oldClip = g.Clip;
                g.Clip = new Region(tileBounds);

                if (tileItem != null)
                {
                    if (tileItem.Active)
                    {
                        tileItem.EraseArea = HighlightButton(sender, g, Color.FromArgb(255, 1, 255));
                    }
                    else if (tileItem.Confirmed)
                    {
                        tileItem.EraseArea = HighlightButton(sender, g, Color.FromArgb(1, 255, 1));
                    }
                    else if (Grid.Blink)
                    {
                        // Route suggestions appear only on the blink phase, so they flash;
                        // route-possible (gold) wins over route-valid.
                        if (tileItem.SuggestingRoutePossible)
                        {
                            tileItem.EraseArea = HighlightButton(sender, g, Color.Gold);
                        }
                        else if (tileItem.SuggestingRouteValid)
                        {
                            tileItem.EraseArea = HighlightButton(sender, g, Color.FromArgb(253, 121, 255));
                        }
                    }
                }

                g.Clip = oldClip;
            }
        }

        /// <summary>
        /// Fills an ellipse around the scaled group bounds and returns the area it covers in
        /// graphic units, for later erasure.
        /// </summary>
        private RectangleF HighlightButton(Group sender, Graphics g, Color color)
        {
            RectangleF bounds = Common.VectorUI.Math.Scale(Graphic, sender.BoundsF, AuxiliaryScale);

            // Grows the bounds by 40% of their width on every side, so a 10-pixel-wide button gets
            // an 18-pixel-wide disc.
            var insetX = bounds.Width*0.40f;

            bounds.Inflate(insetX, insetX);

            using (var brush = new SolidBrush(color))
            {
                g.FillEllipse(brush, bounds);
            }

            // Converted back to graphic units and grown another 5% each way, so the returned erase
            // area is slightly larger than the painted disc.
            var invSender = Common.VectorUI.Math.InverseScale(Graphic, bounds, AuxiliaryScale);

            invSender.Inflate(invSender.Width*0.05f, invSender.Height*0.05f);

            return invSender;
        }

        /// <summary>
        /// Paints a danger collar over a button that has one: a dark outer ring, then a lighter
        /// inner disc. EraseArea is set from the outer ring, so removing the collar can clear it.
        /// </summary>
        internal void OnAfterDrawGroup(Group sender, Graphics g)
        {
            if (GroupIndex.ContainsKey(sender))
            {
                var tileItem = GroupIndex[sender] as TileButton;

                if (tileItem != null)
                {
                    if (tileItem.Collar != CollarKind.None)
                    {
                        var senderBounds = sender.Bounds;
                        var inflated = senderBounds;

                        // The outer ring is 6 graphic units out on every side, so a 10×10 button
                        // gets a 22×22 ring; EraseArea is then grown another 0.5 each way.
                        inflated.Inflate(6, 6);
                        
                        tileItem.EraseArea = inflated;

                        tileItem.EraseArea.Inflate(0.5f, 0.5f);

                        inflated = Common.VectorUI.Math.Scale(Graphic, inflated, AuxiliaryScale);

                        var smaller = senderBounds;
                        smaller.Inflate(3, 3);

                        // The inner disc is scaled with Grid.Scale, the outer ring with the draw's
                        // AuxiliaryScale; both are in pixels afterwards.
                        smaller = Common.VectorUI.Math.Scale(Graphic, smaller, Grid.Scale);

                        // The ring uses the collar colour darkened; the inner disc uses the plain
                        // collar colour.
                        using (var brushDark = new SolidBrush(GroupButton.CollarColor(tileItem.Collar).Darken(0.75)))
                        {
                            g.FillEllipse(brushDark, inflated);
                        }

                        using (var brushLight = new SolidBrush(GroupButton.CollarColor(tileItem.Collar)))
                        {
                            g.FillEllipse(brushLight, smaller);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Occupancy, route and cascade changes all redraw whichever slot the track occupies; a
        /// track in neither slot is ignored.
        /// </summary>
        void track_OnDeoccupy(object sender, EventArgs e)
        {
            Track track = sender as Track;

            if (track == TrackA)
            {
                ConfigureTrack(track, "TRACKA");
            }
            else if (track == TrackB)
            {
                ConfigureTrack(track, "TRACKB");
            }
        }

        void track_onRouteStatusChange(Track track)
        {
            if (track == TrackA)
            {
                ConfigureTrack(track, "TRACKA");
            }
            else if (track == TrackB)
            {
                ConfigureTrack(track, "TRACKB");
            }
        }
        
        void track_OnOccupy(object sender, EventArgs e)
        {
            Track track = sender as Track;

            if (track == TrackA)
            {
                ConfigureTrack(track, "TRACKA");
            }
            else if (track == TrackB)
            {
                ConfigureTrack(track, "TRACKB");
            }
        }

        /// <summary>
        /// Direction changes arrive only from TrackA's automatic block, so only TrackA is redrawn.
        /// </summary>
        void AutomaticBlock_onDirectionFlagChanged(Infrastructure.AutomaticBlock sender)
        {
            ConfigureTrack(TrackA, "TRACKA");
        }

        void track_onCascadeChange(Track track, CascadeEventArgs args)
        {
            if (track == TrackA)
            {
                ConfigureTrack(track, "TRACKA");
            }
            else if (track == TrackB)
            {
                ConfigureTrack(track, "TRACKB");
            }
        }

        /// <summary>
        /// Every switch event handler below redraws SWITCHA or SWITCHB by comparing the sender with
        /// the two slots; other switches are ignored.
        /// </summary>
        void switch_onShowPositionChanged(Switch sw)
        {
            if (sw == SwitchA)
            {
                ConfigureSwitch(sw, "SWITCHA");
            }
            else if (sw == SwitchB)
            {
                ConfigureSwitch(sw, "SWITCHB");
            }
        }

        void switch_onSwitchRouteStatusChanged(Switch sw)
        {
            if (sw == SwitchA)
            {
                ConfigureSwitch(sw, "SWITCHA");
            }
            else if (sw == SwitchB)
            {
                ConfigureSwitch(sw, "SWITCHB");
            }
        }

        void switch_onLinkedTrackStatusChanged(Switch sw)
        {
            if (sw == SwitchA)
            {
                ConfigureSwitch(sw, "SWITCHA");
            }
            else if (sw == SwitchB)
            {
                ConfigureSwitch(sw, "SWITCHB");
            }
        }

        void switch_lockchange(object sender, EventArgs e)
        {
            Switch sw = sender as Switch;

            if (sw == SwitchA)
            {
                ConfigureSwitch(sw, "SWITCHA");
            }
            else if (sw == SwitchB)
            {
                ConfigureSwitch(sw, "SWITCHB");
            }
        }

        /// <summary>
        /// A linked track may serve several switches, so each switch named in linksToSwitches is
        /// looked up by name and redrawn if it is bound here.
        /// </summary>
        void LinkedTrack_onCascadeChange(Track track, CascadeEventArgs args)
        {
            foreach (string sw_name in track.linksToSwitches)
            {
                Switch sw = simulation.SwitchByName(sw_name);

                if (sw == SwitchA)
                {
                    ConfigureSwitch(sw, "SWITCHA");
                }
                else if (sw == SwitchB)
                {
                    ConfigureSwitch(sw, "SWITCHB");
                }
            }
        }

        void switch_stateChangeRealLife(object sender, SwitchStateChangeArgs e)
        {
            Switch sw = sender as Switch;

            if (sw == SwitchA)
            {
                ConfigureSwitch(sw, "SWITCHA");
            }
            else if (sw == SwitchB)
            {
                ConfigureSwitch(sw, "SWITCHB");
            }
        }

        void switch_LinkedTrackDeoccupy(object sender, EventArgs e)
        {
            Switch sw = sender as Switch;

            if (sw == SwitchA)
            {
                ConfigureSwitch(sw, "SWITCHA");
            }
            else if (sw == SwitchB)
            {
                ConfigureSwitch(sw, "SWITCHB");
            }
        }

        void switch_CommandedChange(object sender, SwitchStateChangeArgs e)
        {
            Switch sw = sender as Switch;

            if (sw == SwitchA)
            {
                ConfigureSwitch(sw, "SWITCHA");
            }
            else if (sw == SwitchB)
            {
                ConfigureSwitch(sw, "SWITCHB");
            }
        }

        void switch_LinkedTrackOccupy(object sender, EventArgs e)
        {
            Switch sw = sender as Switch;

            if (sw == SwitchA)
            {
                ConfigureSwitch(sw, "SWITCHA");
            }
            else if (sw == SwitchB)
            {
                ConfigureSwitch(sw, "SWITCHB");
            }
        }

        /// <summary>
        /// Clears the track, switch, signal and distant signal slots through their setters, so
        /// their handlers are detached.
        /// </summary>
        public void Unload()
        {
            SwitchA = null;
            SwitchB = null;

            TrackA = null;
            TrackB = null;

            SignalA = null;
            SignalB = null;

            DistantSignalA = null;

            // Clearing BelongsTo makes later ConfigureTrack calls draw this tile as plain track
            // again.
            ExtensionA.BelongsTo = null;
        }

        /// <summary>
        /// Pushes the track's multiplayer state when multiplayer is enabled; otherwise does
        /// nothing.
        /// </summary>
        void UpdateMPExtension(Track trackA)
        {
            if (simulation.Multiplayer.Enabled)
            {
                simulation.Multiplayer.UpdateSimObj(trackA.GetMPState());
            }
        }

        /// <summary>
        /// Handlers for the switch that ExtensionA belongs to. Each repaints the extension, and all
        /// but the cascade handler also push TrackA's state to multiplayer.
        /// </summary>
        void ExtendsFromA_stateChangeRealLife(object sender, SwitchStateChangeArgs e)
        {
            ConfigureExtension(trackA);
            UpdateMPExtension(trackA);
        }

        void ExtensionALockChange(object sender, EventArgs e)
        {
            ConfigureExtension(trackA);
            UpdateMPExtension(trackA);
        }

        void ExtensionACascadeChange(Track track, CascadeEventArgs args)
        {
            ConfigureExtension(trackA);
        }

        void ExtensionACommandedChange(object sender, SwitchStateChangeArgs e)
        {
            ConfigureExtension(trackA);
            UpdateMPExtension(trackA);
        }

        void ExtensionADeoccupy(object sender, EventArgs e)
        {
            ConfigureExtension(trackA);
            UpdateMPExtension(trackA);
        }

        void ExtensionAOccupy(object sender, EventArgs e)
        {
            ConfigureExtension(trackA);
            UpdateMPExtension(trackA);
        }

        void BelongsToA_onLinkedTrackStatusChanged(Switch sw)
        {
            ConfigureExtension(trackA);
            UpdateMPExtension(trackA);
        }

        void BelongsToA_onSwitchRouteStatusChanged(Switch sw)
        {
            ConfigureExtension(trackA);
            UpdateMPExtension(trackA);
        }

        /// <summary>
        /// The B-side handlers only repaint; they send no multiplayer update.
        /// </summary>
        void ExtendsFromB_stateChangeRealLife(object sender, SwitchStateChangeArgs e)
        {
            ConfigureExtension(trackB);
        }

        void ExtensionBLockChange(object sender, EventArgs e)
        {
            ConfigureExtension(trackB);
        }

        void ExtensionBCascadeChange(Track track, CascadeEventArgs args)
        {
            ConfigureExtension(trackB);
        }

        void ExtensionBCommandedChange(object sender, SwitchStateChangeArgs e)
        {
            ConfigureExtension(trackB);
        }

        void ExtensionBDeoccupy(object sender, EventArgs e)
        {
            ConfigureExtension(trackB);
        }

        void ExtensionBOccupy(object sender, EventArgs e)
        {
            ConfigureExtension(trackB);
        }

        void BelongsToB_onLinkedTrackStatusChanged(Switch sw)
        {
            ConfigureExtension(trackB);
        }

        void BelongsToB_onSwitchRouteStatusChanged(Switch sw)
        {
            ConfigureExtension(trackB);
        }

        /// <summary>
        /// Reconfigures the distant arms and requests a repaint; Grid must be set.
        /// </summary>
        void distantSignal_onSignalChanged(DistantSignal sender)
        {
            ConfigureDistantSignal(distantSignalA, "DISTANTSIGNALA");
            Grid.Update(this);
        }

        /// <summary>
        /// Lights clear when the next main signal is closer than 1500 and shows proceed with no
        /// subsidiary aspect. It lights stop when that signal is close but not clear, or when there
        /// is none. Neither arm is lit at a distance of 1500 or more. For example, 800 with the
        /// next signal at proceed gives clear; 1500 gives both dark.
        /// </summary>
        private void ConfigureDistantSignal(DistantSignal distantSignal, string groupName)
        {
            if (distantSignal.NextMainSignal != null)
            {
                if (distantSignal.DistanceToNextSignal < 1500)
                {
                    if (distantSignal.NextMainSignal.IsProceed && !distantSignal.NextMainSignal.AnySubsidiaryShown)
                    {
                        SetSignal("DISTANTSTOP", "DEFAULT");
                        SetSignal("DISTANTCLEAR", "ON");
                    }
                    else
                    {
                        SetSignal("DISTANTSTOP", "ON");
                        SetSignal("DISTANTCLEAR", "DEFAULT");
                    }
                }
                else
                {
                    SetSignal("DISTANTSTOP", "DEFAULT");
                    SetSignal("DISTANTCLEAR", "DEFAULT");
                }
            }
            else
            {
                SetSignal("DISTANTSTOP", "ON");
                SetSignal("DISTANTCLEAR", "DEFAULT");
            }

            if (Enabled)
            {
                Grid.Update(this);
            }
        }

        /// <summary>
        /// Packs the tile's position, descriptor flags and areas, draw classification, bounds and
        /// bound-object names, plus the serialized graphic, into an MPTile for multiplayer.
        /// </summary>
        internal MPTile SerializeBasicTile()
        {
            var result = new MPTile();

            result.X = X;
            result.Y = Y;

            // First assignment of the descriptor flags; they are overwritten below to include
            // small descriptors.
            result.IsTrainDescriptor = IsTrainDescriptor;
            result.IsRightTrainDescriptor = IsRightTrainDescriptor;
            result.IsBlockDescriptor = IsBlockDescriptor;
            result.IsRightBlockDescriptor = IsRightBlockDescriptor;

            // Bounds are in graphic units, unscaled, and are empty when the tile has no such item.
            result.TrainNumBounds = GetTrainNumberBounds();
            result.BlockNumBounds = GetBlockNumberBounds();

            // The final flags count small descriptors too. A small descriptor's bounds replace the
            // large one's, so a tile with both reports the small area.
            result.IsTrainDescriptor = IsTrainDescriptor || IsSmallTrainDescriptor;
            result.IsBlockDescriptor = IsBlockDescriptor || IsSmallBlockDescriptor;

            if (IsSmallTrainDescriptor)
            {
                result.TrainNumBounds = GetSmallTrainNumberBounds();
            }
            if (IsSmallBlockDescriptor)
            {
                result.BlockNumBounds = GetSmallBlockNumberBounds();
            }

            // The neighbour-repaint classification from ComputeDrawProperties, so the receiving
            // side can make the same choices.
            result.IsBaseOnly = IsBaseOnly;
            result.HasBleedingStatics = HasBleedingStatics;
            result.HasBleedingNonBase = HasBleedingNonBase;

            result.BoundsStaticAndAbove = this.BoundsStaticAndAbove;
            result.Bounds = this.Bounds;

            // Extension data is sent only for tiles that extend a switch.
            if (this.ExtensionA.BelongsTo != null)
            {
                result.SwParts = this.ExtensionA.Extends;
                result.ExtensionSwitch = this.ExtensionA.BelongsTo.Description;
            }

            // Objects are identified by their Description or Name strings; the crossing by its ID.
            if (this.TrackA != null)
            {
                result.trackAName = this.TrackA.Description;
            }
            if (this.TrackB != null)
            {
                result.trackBName = this.TrackB.Description;
            }

            if (this.SwitchA != null)
            {
                result.switchAName = this.SwitchA.Description;
            }
            if (this.SwitchB != null)
            {
                result.switchBName = this.SwitchB.Description;
            }

            if (this.SignalA != null)
            {
                result.signalAName = this.SignalA.Description;
            }
            if (this.SignalB != null)
            {
                result.signalBName = this.SignalB.Description;
            }

            if (this.DistantSignalA != null)
            {
                result.distantAName = this.DistantSignalA.Name;
            }

            if (this.RRCrossing != null)
            {
                result.rrCrossingName = this.RRCrossing.ID;
            }

            // BinaryFormatter writes the whole VectorGraphic object graph; the resulting bytes are
            // what the MPTile carries.
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();

                bf.Serialize(ms, this.Graphic);

                result.Graphic = ms.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Returns an empty rectangle when there is no such item; the three bound getters below
        /// follow the same pattern.
        /// </summary>
        private RectangleF GetSmallTrainNumberBounds()
        {
            var result = RectangleF.Empty;

            if (SmallTrainNumber != null)
            {
                result = SmallTrainNumber.Group.Bounds;
            }

            return result;
        }

        private RectangleF GetSmallBlockNumberBounds()
        {
            var result = RectangleF.Empty;

            if (SmallBlockNumber != null)
            {
                result = SmallBlockNumber.Group.Bounds;
            }

            return result;
        }

        private RectangleF GetTrainNumberBounds()
        {
            var result = RectangleF.Empty;

            if (TrainNumber != null)
            {
                result = TrainNumber.Group.Bounds;
            }

            return result;
        }

        private RectangleF GetBlockNumberBounds()
        {
            var result = RectangleF.Empty;

            if (BlockNumber != null)
            {
                result = BlockNumber.Group.Bounds;
            }

            return result;
        }

        /// <summary>
        /// Created on first read, so items can be added without a null check.
        /// </summary>
        public List<TileItem> TileItems {
            get
            {
                return tileItems ?? (tileItems = new List<TileItem>());
            }
        }

        #region Indexing

        /// <summary>
        /// Created on first read; the group draw hooks look up buttons here.
        /// </summary>
        public Dictionary<Group, TileItem> GroupIndex {
            get
            {
                return groupIndex ?? (groupIndex = new Dictionary<Group, TileItem>());
            }
        }

        #endregion

        #region Mouse Handling

        /// <summary>
        /// Handles a left click on the given group code. Items whose Code is a prefix of that code,
        /// and that are buttons, are checked in list order.
        /// </summary>
        internal void MouseDown(string code, MouseButtons mouseButtons)
        {

            
            if (mouseButtons == MouseButtons.Left)
            {
                foreach (TileItem item in TileItems)
                {
                    // Matching is by prefix: an item coded "B1" matches a click on "B1" or on
                    // "B12".
                    if (code.StartsWith(item.Code) && item is TileButton)
                    {
                        var button = item as TileButton;

                        // Collar placement and removal modes are checked in turn. Each clears its
                        // own mode flag once applied, so one click places or removes one collar,
                        // and multiplayer is told the button's hash code and new collar.
                        if (simulation.PlacingDangerHook)
                        {
                            if (button.Collar == CollarKind.None)
                            {
                                button.Collar = CollarKind.Hook;
                                Grid.Update(this);
                                simulation.PlacingDangerHook = false;
                                simulation.Multiplayer.UpdateCollar(button.HashCode, button.Collar);
                            }
                        }
                        else if (simulation.PlacingDangerLabel)
                        {
                            if (button.Collar == CollarKind.None)
                            {
                                button.Collar = CollarKind.Label;
                                Grid.Update(this);
                                simulation.PlacingDangerLabel = false;
                                simulation.Multiplayer.UpdateCollar(button.HashCode, button.Collar);
                            }
                        }
                        else if (simulation.RemovingDangerHook)
                        {
                            if (button.Collar == CollarKind.Hook)
                            {
                                button.Collar = CollarKind.None;
                                // ErasureRequired makes the next Draw clear the collar's EraseArea
                                // before repainting.
                                button.ErasureRequired = true;
                                Grid.Update(this);
                                simulation.RemovingDangerHook = false;
                                simulation.Multiplayer.UpdateCollar(button.HashCode, button.Collar);
                            }
                        }
                        else if (simulation.RemovingDangerLabel)
                        {
                            if (button.Collar == CollarKind.Label)
                            {
                                button.Collar = CollarKind.None;
                                button.ErasureRequired = true;
                                Grid.Update(this);
                                simulation.RemovingDangerLabel = false;
                                simulation.Multiplayer.UpdateCollar(button.HashCode, button.Collar);
                            }
                        }
                        else if (Grid.ActiveButtonCount < 2 && button.Collar == CollarKind.None)
                        {
                            button.Active = true;
                            button.Confirmed = true;
                            // Extends the grid's reset time by the controller's active delay
                            // before the button actions run.
                            Grid.IncrementResetTime(simulation.groupButtonController.ActiveDelay);
                            Grid.Update(this);

                            // Actions run after the button is marked active and confirmed. The
                            // loop then stops, so one click activates at most one button.
                            simulation.groupButtonController.ExecuteActions();
                            break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
