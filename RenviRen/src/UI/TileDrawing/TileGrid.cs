/*
 * Keeps the two-dimensional array of panel tiles for a simulation and stands between the
 * simulation and the drawing layer: most redraws are requested by raising OnTileUpdate for a tile
 * rather than painted here. A WinForms timer flips the shared Blink phase and reconfigures tiles
 * whose switches, signals, blocks, crossings or suggesting buttons blink. The simulation timer's
 * tick clears active and confirmed route buttons once their wall-clock deadlines pass. Mouse
 * points are mapped to tiles by dividing by Scale and the cell size, then matched against hit
 * groups chosen by the expert or easy setting. It also builds multiplayer snapshots, a compressed
 * tile list for plugins, and XML fragments of collars and locked items for scenarios.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

using RenviRen.Infrastructure;

using Common.Helpers;
using RenviRen.Simulation;
using RenviRen.Infrastructure.Crossings;
using System.Windows.Forms;
using RenviRen.UI.TileDrawing.TileItems;
using Common.TileTypes;
using Common.VectorUI.Elements;
using Common.Multiplayer.MPTypes;
using System.Drawing.Drawing2D;
using Group = Common.VectorUI.Group;

namespace RenviRen.UI.TileDrawing
{
  /// <summary>
  /// Tiles are stored at their own X and Y, and empty cells stay null, so every scan below checks
  /// for null before touching a tile.
  /// </summary>
  public class TileGrid
  {
    #region CONSTANTS
    public const float ZOOM_MAX = 1.6f;
    public const float ZOOM_MIN = .1f;
    public const float ZOOM_STEP = 1.075f;
    public const float INITIALSCALE = .5f;
    private const string HITEASY = "HITEASY";
    private const string HITEXPERT = "HITEXPERT";
    /// <summary>
    /// Size of one cell in unscaled panel units; screen coordinates are divided by Scale and then
    /// by these to get a cell index.
    /// </summary>
    internal const float CellWidth = 96.886665f;
    internal const float CellHeight = 61.0f;
    /// <summary>
    /// One sixth of a cell: about 16.148 units across and about 10.167 units down.
    /// </summary>
    internal const float DotIntervalX = CellWidth / 6.0f;
    internal const float DotIntervalY = CellHeight / 6.0f;
    #endregion
   
    /// <summary>
    /// Current blink phase, flipped by blinkTimer_Tick; on the false phase suggesting buttons are
    /// flagged for erasure, so they alternate between shown and hidden.
    /// </summary>
    internal bool Blink;

    /// <summary>
    /// Ticks every 200 ms (set in the constructor), but the phase only flips once TimeToBlink has
    /// passed.
    /// </summary>
    private Timer blinkTimer;
    /// <summary>
    /// Base half-period of the blink in milliseconds, divided by the simulation speed multiplier:
    /// at speed 1 the phase flips every 400 ms, at speed 2 every 200 ms; above speed 2 the 200 ms
    /// timer tick becomes the limit.
    /// </summary>
    double BLINK_INTERVAL = 400;

    #region PROPERTIES
    public int TileCountHorz { get; private set; }
    public int TileCountVert { get; private set; }
    /// <summary>
    /// Size of the whole grid in unscaled units; for example 10 columns give a Width of about
    /// 968.87.
    /// </summary>
    public float Height { get { return TileCountVert * CellHeight; } }
    public float Width { get { return TileCountHorz * CellWidth; } }
    /// <summary>
    /// Wall-clock deadline for clearing active and suggesting buttons; DateTime.MaxValue means none
    /// is pending.
    /// </summary>
    public DateTime TimeToReset { get; private set; }
    /// <summary>
    /// Wall-clock deadline for clearing confirmed buttons, set by SetConfirmTime. Until it is set
    /// it holds DateTime.MinValue, so confirmed buttons are cleared on the next simulation tick.
    /// </summary>
    public DateTime TimeToResetConfirmed { get; private set; }
    public Tile[,] Tiles { get; private set; }
    public float Scale { get { return scale; }
      set 
      {
        // The event fires even when the new value equals the old one; in the constructor no
        // handler can be attached yet, so the initial value raises nothing.
        scale = value; 
        if (OnScaleChanged != null)
        {
          OnScaleChanged.Invoke(this, scale);
        }
      }
    }
    /// <summary>
    /// The supplied button list used by the counts, multiplayer, sync and collar packaging; the
    /// reset paths and GetActiveButtons walk each tile's TileItems instead.
    /// </summary>
    internal List<TileButton> Buttons { get { return buttons; } set { buttons = value; } }
    internal Dictionary<object, TileButton> SimObjButtonIndex { get { return simObjButtonIndex; } set { simObjButtonIndex = value; } }
    public Sim simulation { get; private set; }
    /// <summary>
    /// Gates NotifyRedrawNeeded; false after construction and briefly false during
    /// UpdateBlinkItems.
    /// </summary>
    public bool Enabled { get; set; }
    public RenderMode CurrentRenderMode { get; set; }
    /// <summary>
    /// Wall-clock time after which the next blink flip may happen.
    /// </summary>
    internal DateTime TimeToBlink { get; private set; }
    /// <summary>
    /// Each count walks the whole Buttons list on every read.
    /// </summary>
    public int ActiveButtonCount {
      get 
      {
        int count = 0;
        foreach (TileButton tb in this.Buttons)
        {
          if (tb.Active)
          {
            count++;
          }
        }
        return count;
      }
    }
    public int ConfirmedButtonCount
    {
      get
      {
        int count = 0;
        foreach (TileButton tb in this.Buttons)
        {
          if (tb.Confirmed)
          {
            count++;
          }
        }
        return count;
      }
    }
    public int SuggestingButtonCount
    {
      get
      {
        int count = 0;
        foreach (TileButton tb in this.Buttons)
        {
          // A button counts once even if both suggestion flags are set.
          if (tb.SuggestingRoutePossible || tb.SuggestingRouteValid)
          {
            count++;
          }
        }
        return count;
      }
    }
    #endregion
    #region FIELDS

    private List<TileButton> buttons;      
    private Dictionary<object, TileButton> simObjButtonIndex; 

    internal float scale;
    bool panningRequiresCTRL;
    bool isHitExpert;
    internal bool ForceTileErase;
    public byte[] CompressedMultiplayerData;
    
    #endregion

    #region MULTIPLAYER DATA

    public List<MPTile> MultiplayerData = new List<MPTile>();

    public List<MPTileButton> MultiplayerButtons = new List<MPTileButton>();

    public List<MPTrack> MultiplayerTracks = new List<MPTrack>();

    public List<MPSwitch> MultiplayerSwitches = new List<MPSwitch>();

    public List<MPDistantSignal> MultiplayerDistantSignals = new List<MPDistantSignal>();

    public List<MPSignal> MultiplayerSignals = new List<MPSignal>();

    public List<MPRRCrossing> MultiplayerRRCrossings = new List<MPRRCrossing>();

    #endregion

    public TileGrid(List<Tile> tiles, int width, int height, Sim simulation)
    {
      this.simulation = simulation;
      TileCountHorz = width;
      TileCountVert = height;
      // Cells with no tile in the list stay null; a tile whose X or Y lies outside width or height
      // makes the array store throw, and two tiles with the same coordinates leave the later one
      // in place.
      Tiles = new Tile[width, height];
      Enabled = false;
      Scale = INITIALSCALE;
      foreach (Tile tile in tiles)
      {
        // Back-reference so the tile can reach its grid.
        tile.Grid = this;
        Tiles[tile.X, tile.Y] = tile;          
      }
      blinkTimer = new Timer();
      blinkTimer.Interval = 200;
      blinkTimer.Tick += new EventHandler(blinkTimer_Tick);
      blinkTimer.Start();
      // Button reset deadlines are checked on simulation ticks, not on the blink timer.
      simulation.timer.OnTick += new SimTimerTick(timer_OnTick);
      simulation.onTilePanelDrawRequested += new TilePanelDrawRequested(simulation_onTilePanelDrawRequested);
      // No button reset is pending until IncrementResetTime sets one.
      TimeToReset = DateTime.MaxValue;
      CurrentRenderMode = RenderMode.Standard;
    }

    /// <summary>
    /// Releases tiles and detaches from the simulation; the simulation's events hold this
    /// instance's handlers until they are removed here.
    /// </summary>
    public void Unload()
    {
      for (int x = 0; x < TileCountHorz; x++)
      {
        for (int y = 0; y < TileCountVert; y++)
        {
          if (Tiles[x, y] != null)
          {
            Tiles[x, y].Unload();
          }
        }
      }
      if (simulation != null)
      {
        // A new delegate for the same method and target compares equal to the one added in the
        // constructor, so this removes that handler.
        simulation.timer.OnTick -= new SimTimerTick(timer_OnTick);
        simulation.onTilePanelDrawRequested -= new TilePanelDrawRequested(simulation_onTilePanelDrawRequested);
      }
      // Any exception while stopping or disposing the timer is ignored, so the simulation
      // reference is still cleared.
      try
      {
        blinkTimer.Stop();
        blinkTimer.Dispose();
      }
      catch { }
      simulation = null;
    }

    /// <summary>
    /// Raised by the simulation; makes every placed tile refresh its switch display.
    /// </summary>
    void simulation_onTilePanelDrawRequested()
    {
      for (int x = 0; x < TileCountHorz; x++)
      {
        for (int y = 0; y < TileCountVert; y++)
        {
          if (Tiles[x, y] != null)
          {
            Tiles[x, y].RefreshSwitches();
          }
        }
      }
    }

    void blinkTimer_Tick(object sender, EventArgs e)
    {
      // No flips while the simulation is paused, so the phase freezes where it was.
      if (this.TimeToBlink < DateTime.Now && !simulation.timer.Paused)
      {
        // Example: BLINK_INTERVAL 400 at SpeedMultiplier 4 schedules the next flip 100 ms ahead.
        this.TimeToBlink = DateTime.Now.AddMilliseconds(this.BLINK_INTERVAL / this.simulation.timer.SpeedMultiplier);
        Blink = !Blink;
        this.UpdateBlinkItems();
      }
    }

    /// <summary>
    /// Runs on each simulation tick; both deadlines are compared with DateTime.Now, so they are
    /// wall-clock, not simulation time.
    /// </summary>
    void timer_OnTick(object sender, EventArgs e)
    {
      if (TimeToReset < DateTime.Now)
      {
        //set to max time so we dont hit this next tick unnecessarily
        TimeToReset = DateTime.MaxValue;
        //reset  all the buttons
        if (ActiveButtonCount > 0)
        {
          // Clears confirmed buttons as well as active ones.
          ResetAndDrawButtons();
        }
      }

      // Second clause: with no confirm deadline pending and no active buttons, confirmed flags are
      // cleared on every tick; when nothing is confirmed the scan finds no tiles and nothing is
      // redrawn.
      if ((ConfirmedButtonCount > 0 && TimeToResetConfirmed < DateTime.Now) || (TimeToResetConfirmed == DateTime.MaxValue && ActiveButtonCount == 0))
      {
        //set to max time so we dont hit this next tick unnecessarily
        TimeToResetConfirmed = DateTime.MaxValue;
        // Tiles collected by the reset are redrawn only after all flags are cleared.
        List<Tile> forbreak = new List<Tile>();
        this.ResetConfirmedButtons(forbreak);
        foreach (Tile tile in forbreak)
        {
          this.Update(tile);
        }        
      }
    }

    internal void ResetAndDrawButtons()
    { 
      // The same list goes to both resets, so a tile holding both an active and a confirmed button
      // is updated twice.
      List<Tile> forbreak = new List<Tile>();
      ResetButtons(forbreak);      
      //and confirmed ones
      ResetConfirmedButtons(forbreak);

      foreach (Tile tile in forbreak)
      {
        this.Update(tile);
      }
    }

    #region BLINK ITEM HANDLING

    /// <summary>
    /// Runs on each blink flip and only in standard render mode. It reconfigures tiles whose
    /// switches, signals or crossings blink, collects tiles with blinking blocks and suggesting
    /// buttons, and redraws all collected tiles after the scan.
    /// </summary>
    private void UpdateBlinkItems()
    {
      if (this.AnyBlinking && this.CurrentRenderMode == RenderMode.Standard)
      {
        List<Tile> tilesToBreak = new List<Tile>();
        // While false, any NotifyRedrawNeeded call made during the scan is dropped; it is set to
        // true at the end whatever its earlier value.
        this.Enabled = false;
        //go through all the elements of the grid, and find blinking ones
        for (int x = 0; x < TileCountHorz; x++)
        {
          for (int y = 0; y < TileCountVert; y++)
          {
            if (Tiles[x, y] != null)
            {              
              //switches
              Switch swa = Tiles[x, y].SwitchA;
              Switch swb = Tiles[x, y].SwitchB;
              bool switchBreak = false;
              // The string names which of the tile's two switch slots is reconfigured.
              if (swa != null && this.IsBlinking(swa))
              {
                Tiles[x, y].ConfigureSwitch(swa,"SWITCHA");
                switchBreak = true;
              }
              if (swb != null && this.IsBlinking(swb))
              {
                Tiles[x, y].ConfigureSwitch(swb, "SWITCHB");
                switchBreak = true;
              }
              //signals
              Signal s1 = Tiles[x, y].SignalA;
              Signal s2 = Tiles[x, y].SignalB;
              if (s1 != null && this.IsBlinking(s1))
              {
                Tiles[x, y].ConfigureSignal(s1, "SIGNALA");
                switchBreak = true;
              }
              if (s2 != null && this.IsBlinking(s2))
              {
                Tiles[x, y].ConfigureSignal(s2, "SIGNALB");
                switchBreak = true;
              }
              //automatic block
              Track tr = Tiles[x, y].TrackA;
              // Only TrackA is checked, and the tile is redrawn without being reconfigured.
              if (tr != null && tr.AutomaticBlock != null && this.IsBlinking(tr))
              {
                tilesToBreak.Add(Tiles[x, y]);
              }
              //crossing
              RRCrossing rrx = Tiles[x, y].RRCrossing;
              // A tile can be added here and again below, which redraws it twice.
              if (rrx != null && this.IsBlinking(rrx))
              {
                tilesToBreak.Add(Tiles[x, y]);
                Tiles[x, y].ConfigureRRCrossing();
              }
              if (switchBreak)
              {
                tilesToBreak.Add(Tiles[x, y]);
              }
            }
          }
        }
        //suggesting buttons
        if (this.SuggestingButtonCount > 0)
        {
          foreach (TileButton tb in this.Buttons)
          {
            if (tb.SuggestingRouteValid || tb.SuggestingRoutePossible)
            {
              //if blinking says no, make sure they sure don't blink
              if (!Blink)
              {
                // On the off phase the button is flagged for erasure, so alternating flips show
                // and hide it.
                tb.ErasureRequired = true;
              }
              // MemberOf is the tile holding the button.
              tilesToBreak.Add(tb.MemberOf);
            }
          }
        }
        this.Enabled = true;
        foreach (Tile tile in tilesToBreak)
        {
          this.Update(tile);
        }
      }
    }

    /// <summary>
    /// True if any switch, signal, automatic block, track or crossing in the simulation blinks, or
    /// any button is suggesting a route; each break only ends its own loop, so later loops still
    /// run.
    /// </summary>
    bool AnyBlinking
    {
      get
      {
        bool any = false;
        foreach (Switch sw in this.simulation.switches)
        {
          if (this.IsBlinking(sw))
          {
            any = true;
            break;
          }
        }
        foreach (Signal s in this.simulation.signals)
        {
          if (this.IsBlinking(s))
          {
            any = true;
            break;
          }
        }
        foreach (AutomaticBlock ab in this.simulation.AutomaticBlocks)
        {
          if (this.IsBlinking(ab))
          {
            any = true;
            break;
          }
        }
        foreach (Track tr in this.simulation.tracks)
        {
          if (this.IsBlinking(tr))
          {
            any = true;
            break;
          }
        }
        foreach (RRCrossing rrx in this.simulation.crossings)
        {
          if (this.IsBlinking(rrx))
          {
            any = true;
            break;
          }
        }
        if (this.SuggestingButtonCount > 0)
        {
          any = true;
        }
        return any;
      }
    }

    /// <summary>
    /// A track blinks only through its automatic block: while a train is offered in either
    /// direction or, failing that, while a train is waiting to be sent to the neighbour.
    /// </summary>
    private bool IsBlinking(Track track)
    {
      bool blinking = false;
      //only for automatic blocks
      if (track.AutomaticBlock != null)
      {
        //offering-elements blink always
        if (!string.IsNullOrEmpty(track.AutomaticBlock.TrainBeingOfferedByNeighbour) || !string.IsNullOrEmpty(track.AutomaticBlock.TrainBeingOfferedToNeighbour))
        {
          blinking = true;
        }
        //obstruction blinks when there is really a train to send somewhere
        else if (!string.IsNullOrEmpty(track.AutomaticBlock.TrainToSendToNeighbour))
        {          
          blinking = true;
        }
      }
      return blinking;
    }

    private bool IsBlinking(RRCrossing rrx)
    {
      bool blinking = false;
      // Blinks only while the crossing group is closing and set to stay closed.
      if (rrx.Group.Status == RRCrossingGroup.RRCrossingMode.Closing && rrx.Group.KeepClosed)
      {
        blinking = true;
      }
      return blinking;
    }

    /// <summary>
    /// Returns if a switch is blinking.
    /// </summary>
    /// <param name="sw"></param>
    /// <returns></returns>
    private bool IsBlinking(Switch sw)
    {
      // Besides a mismatch between real and commanded position, a pending order to set the switch
      // manually also makes it blink.
      bool blinking = false;
      //it should be set but its not
      if (sw.SwitchStateRealLife != sw.CommandedState || sw.OrderToSetManually)
      {
        blinking = true;
      }
      return blinking;
    }
    private bool IsBlinking(Signal s)
    {
      // Any one of three conditions suffices. The overlap release time is compared with the
      // simulation clock, not DateTime.Now, and MaxValue means no release timer is running.
      bool blinking = false;
      //Signal is Overlap-EarlyRelease and the timer started
      if (s.OverlapAutomaticReleaseTime != DateTime.MaxValue && s.OverlapAutomaticReleaseTime > simulation.timer.Now)
      {
        blinking = true;
      }
      if (s.SubsidiaryToWrongLineActivated)
      {
        blinking = true;
      }
      if (s.AutoModeAttempted)
      {
        blinking = true;
      }
      return blinking;
    }
    private bool IsBlinking(AutomaticBlock ab)
    {
      // Unlike the track check, a train waiting to be sent to the neighbour does not make the
      // block itself blink.
      bool blinking = false;
      //If the block has a train trying to request the line, or a train is being offered by the neighbour
      if (!string.IsNullOrEmpty(ab.TrainBeingOfferedToNeighbour) || !string.IsNullOrEmpty(ab.TrainBeingOfferedByNeighbour))
      {
        blinking = true;
      }
      return blinking;
    }
    #endregion

    #region BUTTON HANDLING
    /// <summary>
    /// Clears active-status of all buttons, identifies tiles which need updating and adds them to the given list
    /// </summary>
    /// <param name="tiles"></param>
    internal void ResetButtons(List<Tile> tiles)
    {
      #region RESET TRACKS
      // Clears the free-availability highlight on every track before the button flags.
      foreach (Track track in simulation.tracks)
      {
        if (track.ShowFreeAvailability)
        {
          track.ShowFreeAvailability = false;
        }
      }
      #endregion
      for (int x = 0; x < TileCountHorz; x++)
      {
        for (int y = 0; y < TileCountVert; y++)
        {
          if (Tiles[x, y] != null)
          {
            // Marks the tile for redraw at most once, however many of its buttons were cleared.
            bool contains = false;
            foreach (TileItem ti in Tiles[x, y].TileItems)
            {
              TileButton tb = ti as TileButton;
              if (tb != null)
              {
                if (tb.Active || tb.SuggestingRoutePossible || tb.SuggestingRouteValid)
                {
                  tb.Active = false;
                  tb.SuggestingRouteValid = false;
                  tb.SuggestingRoutePossible = false;
                  // Flags the cleared button for erasure on the tile's next redraw.
                  tb.ErasureRequired = true;
                  contains = true;
                }
              }
            }
            if (contains)
            {
              tiles.Add(Tiles[x, y]);
            }
          }
        }
      }
    }

    /// <summary>
    /// Sets the wall-clock deadline checked by timer_OnTick; passing DateTime.MaxValue leaves
    /// confirmed buttons to the no-active-buttons clause there.
    /// </summary>
    public void SetConfirmTime(DateTime time)
    {
      this.TimeToResetConfirmed = time;
    }

    /// <summary>
    /// Clears Confirmed-status for all buttons, identifies tiles which need updating and adds them to the given list
    /// </summary>
    /// <param name="tiles"></param>
    internal void ResetConfirmedButtons(List<Tile> tiles)
    {
      for (int x = 0; x < TileCountHorz; x++)
      {
        for (int y = 0; y < TileCountVert; y++)
        {
          if (Tiles[x, y] != null)
          {
            bool contains = false;
            foreach (TileItem ti in Tiles[x, y].TileItems)
            {
              TileButton tb = ti as TileButton;
              if (tb != null)
              {
                if (tb.Confirmed)
                {
                  tb.Confirmed = false;
                  tb.ErasureRequired = true;
                  contains = true;
                }
              }
            }
            if (contains)
            {
              tiles.Add(Tiles[x, y]);
            }
          }
        }
      }
    }
    #endregion
    
    #region GRID REGION INDICATION MARKING
    /// <summary>
    /// Requests a redraw of the given tile
    /// </summary>
    /// <param name="tile"></param>
    internal void Update (Tile tile)
    {
      // With no subscriber the request is lost; redrawing is entirely up to OnTileUpdate handlers.
      if (OnTileUpdate != null)
      {
        OnTileUpdate.Invoke(tile);
      }
    }

    internal void UpdateAll()
    {
      // GetLength gives the same bounds as TileCountHorz and TileCountVert, since the array was
      // created with them.
      for (int x = 0; x < Tiles.GetLength(0); x++)
      {
        for (int y = 0; y < Tiles.GetLength(1); y++)
        {
          if (Tiles[x, y] != null)
          {
            this.Update(Tiles[x, y]);
          }
        }
      }
    }

    /// <summary>
    /// Requests a redraw of every placed tile, like UpdateAll.
    /// </summary>
    internal void UpdateArea(RectangleF viewRect)
    {
      for (int x = 0; x < Tiles.GetLength(0); x++)
      {
        for (int y = 0; y < Tiles.GetLength(1); y++)
        {
          if (Tiles[x, y] != null)
          {
            this.Update(Tiles[x, y]);
          }
        }
      }

    }

    #endregion


    internal Tile TileAtPoint(Point p)
    {
      Tile result = null;
      // Undo the zoom, then divide by the cell size; at Scale 0.5 a click at X 300 is 600 units
      // in, and 600 / 96.89 truncates to column 6.
      int x = (int)(p.X / this.scale / CellWidth);
      int y = (int)(p.Y / this.scale / CellHeight);
      // Coordinates beyond the grid yield null instead of throwing.
      result = this.SafeGetTileAtCoords(x, y);
      return result;
    }

    private Tile SafeGetTileAtCoords(int x, int y)
    {
      Tile result = null;
      if (x >= 0 && x < this.TileCountHorz && y >= 0 && y < this.TileCountVert)
      {
        result = this.Tiles[x, y];
      }
      return result;
    }

    internal bool TestHit(Point p, out string clicked, out Tile tile, bool forceExpert)
    { 
      clicked = string.Empty;
      tile = this.TileAtPoint(p);
      if (tile != null)
      {
        // Passes the unscaled point, which is matched against element bounds in the tile graphic.
        this.TestHit(tile, p.X / this.Scale, p.Y / this.Scale, out clicked, forceExpert);
      }
      // A hit is any non-empty element ID.
      return clicked != string.Empty;
    }

    internal bool TestHit(Point p, out PanelMagnet magnet)
    {
      magnet = null;
      foreach (PanelMagnet mag in simulation.PanelMagnets.CurrentMagnets)
      {
        // Magnet bounds are taken at the current scale, so the raw screen point is used here,
        // unlike tile hits.
        RectangleF r = mag.BoundsAtScale(scale);
        if (r.Contains(p.X, p.Y))
        {
          magnet = mag;
          break;
        }
      }
      return magnet != null;
    }

    public bool PanningRequiresCTRL
    {
      get { return panningRequiresCTRL; }
      set { panningRequiresCTRL = value; }
    }

    public bool IsHitExpert
    {
      get { return isHitExpert; }
      set { isHitExpert = value; }
    }

    /// <summary>
    /// Sets clicked to the ID of the first element, in group then element order, whose bounds
    /// contain the point; it stays empty if none does.
    /// </summary>
    private void TestHit(Tile tile, float x, float y, out string clicked, bool forceExpert)
    {
      clicked = string.Empty;
      foreach (Group group in tile.Graphic.Groups)
      {
        if (IsCorrectHitGroup(group, forceExpert))
        {
          foreach (Element e in group.Elements)
          {
            if (e.bounds.Contains(x,y))
            {
              clicked = e.ID;
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Expert mode, from IsHitExpert or forced by the caller, accepts only groups whose ID starts
    /// with HITEXPERT, easy mode only those starting with HITEASY, so groups with other IDs are
    /// never hit.
    /// </summary>
    private bool IsCorrectHitGroup(Group group, bool forceExpert)
    {
      bool result = false;
      bool usedHitExpert = this.IsHitExpert;
      if(forceExpert)
      {
        usedHitExpert = true;
      }
      if (usedHitExpert && group.ID.StartsWith(HITEXPERT))
      {
        result = true;
      }
      else if (!usedHitExpert && group.ID.StartsWith(HITEASY))
      {
        result = true;
      }
      return result;
    }

    public void IncrementResetTime(float seconds)
    {
      // Replaces any earlier deadline instead of adding to it; 5 sets a reset for the first
      // simulation tick at least 5 seconds from now.
      TimeToReset = DateTime.Now.AddSeconds(seconds);
    }

    internal void MouseDown(string clicked, Tile tile, MouseButtons mouseButtons)
    {
      tile.MouseDown(clicked, mouseButtons);
    }

    /// <summary>
    /// Scans tile items, not the Buttons list, column by column (all rows of column 0 first).
    /// </summary>
    internal List<TileButton> GetActiveButtons()
    {
      List<TileButton> tileButtons = new List<TileButton>();
      for (int x = 0; x < TileCountHorz; x++)
      {
        for (int y = 0; y < TileCountVert; y++)
        {
          if (Tiles[x, y] != null)
          {
            foreach (TileItem ti in Tiles[x, y].TileItems)
            {
              if (ti is TileButton && (ti as TileButton).Active)
              {
                tileButtons.Add(ti as TileButton);
              }
            }
          }
        }
      }
      return tileButtons;
    }

    /// <summary>
    /// Redraws every placed tile whose Bounds intersect the area; does nothing while Enabled is
    /// false.
    /// </summary>
    internal void NotifyRedrawNeeded(RectangleF area)
    {
      if (Enabled)
      {
        for (int x = 0; x < TileCountHorz; x++)
        {
          for (int y = 0; y < TileCountVert; y++)
          {
            if (Tiles[x, y] != null)
            {
              if (Tiles[x, y].Bounds.IntersectsWith(area))
              {
                Update(Tiles[x, y]);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Sets the static-layer redraw flag on every placed tile.
    /// </summary>
    internal void SetStaticRedrawRequired(bool value)
    {
      for (int x = 0; x < TileCountHorz; x++)
      {
        for (int y = 0; y < TileCountVert; y++)
        {
          if (Tiles[x, y] != null)
          {
            Tiles[x, y].StaticDrawRequired = value;
          }
        }
      }
    }

    /// <summary>
    /// Sets the base-layer redraw flag on every placed tile.
    /// </summary>
    internal void SetBaseRedrawRequired(bool value)
    {
      for (int x = 0; x < TileCountHorz; x++)
      {
        for (int y = 0; y < TileCountVert; y++)
        {
          if (Tiles[x, y] != null)
          {
            Tiles[x, y].BaseDrawRequired = value;
          }
        }
      }
    }

    /// <summary>
    /// A tile may be both kinds of descriptor and then draws both; scale and Scale hold the same
    /// value.
    /// </summary>
    internal void DrawTrainIDs(Graphics g, Tile tile)
    {
      if (tile.IsTrainDescriptor)
      {
        tile.DrawDescriptor(g, scale);
      }
      if (tile.IsBlockDescriptor)
      {
        tile.DrawBlockDescriptor(g, Scale);
      }
    }

    /// <summary>
    /// Packs each placed tile's basic form, column by column, into a BinaryFormatter stream of
    /// List&lt;MPTile&gt; and compresses it with GZipper; a reader must decompress and then
    /// deserialize the same list type.
    /// </summary>
    internal byte[] CompressedMPDataForPlugin()
    {
      byte[] result = null;
      List<MPTile> data = new List<MPTile>();
      for (int x = 0; x < TileCountHorz; x++)
      {
        for (int y = 0; y < TileCountVert; y++)
        {
          if (Tiles[x, y] != null)
          {
            data.Add(Tiles[x, y].SerializeBasicTile());
          }
        }
      }
      using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
      {
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        bf.Serialize(ms, data);
        result = Common.Helpers.GZipper.Compress(ms.ToArray());
      }
      return result;
    }

    /// <summary>
    /// Rebuilds the multiplayer snapshots only when multiplayer is enabled; otherwise the lists
    /// keep their previous contents.
    /// </summary>
    public void ComputeMultiplayerData()
    {
      if (this.simulation.Multiplayer.Enabled)
      {
        this.MultiplayerData.Clear();
        this.MultiplayerButtons.Clear();

        // Each button is described by its tile coordinates, code, hash code, type and collar.
        foreach (TileButton tb in Buttons)
        {
          MPTileButton mpt = new MPTileButton(tb.MemberOf.X, tb.MemberOf.Y, tb.Code, tb.HashCode, tb.Type, tb.Collar);
          this.MultiplayerButtons.Add(mpt);
        }

        this.MultiplayerTracks.Clear();
        this.MultiplayerSwitches.Clear();
        this.MultiplayerDistantSignals.Clear();
        this.MultiplayerSignals.Clear();
        this.MultiplayerRRCrossings.Clear();
        foreach (Track tr in this.simulation.tracks)
        {
          this.MultiplayerTracks.Add(tr.GetMPState());
        }
        foreach (Switch sw in this.simulation.switches)
        {
          this.MultiplayerSwitches.Add(sw.GetMPState());
        }
        foreach (Signal signal in this.simulation.signals)
        {
          this.MultiplayerSignals.Add(signal.GetMPState());
        }
        foreach (DistantSignal signal in this.simulation.distantSignals)
        {
          this.MultiplayerDistantSignals.Add(signal.GetMPState());
        }
        foreach (RRCrossing crossing in this.simulation.crossings)
        {
          this.MultiplayerRRCrossings.Add(crossing.GetMPState());
        }
      }
    }
    

    /// <summary>
    /// Scans column by column for the first tile whose TrackA belongs to the block and whose
    /// operation number is numeric; non-numeric numbers are skipped and the search goes on. Returns
    /// an empty string when none qualifies.
    /// </summary>
    internal string GetOperationNumber(AutomaticBlock block)
    {
      string result = "";
      bool breakit = false;
      for (int x = 0; x < Tiles.GetLength(0); x++)
      {
        for (int y = 0; y < Tiles.GetLength(1); y++)
        {
          if (Tiles[x, y] != null && Tiles[x, y].TrackA != null)
          {
            if (!string.IsNullOrEmpty(Tiles[x, y].OperationNumber) && block.Tracks.Contains(Tiles[x, y].TrackA))
            {
              string opnum = Tiles[x, y].OperationNumber;
              //Only numeric trains are used
              if (StringHelper.IsNumeric(opnum))
              {
                result = opnum;
                // The flag carries the inner break out of the outer loop.
                breakit = true;
                break;
              }
            }
          }
        }
        if (breakit)
        {
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// True if a train-number item on the panel is bound to a track whose UI train ID equals the
    /// given train.
    /// </summary>
    internal bool DescriptorVisible(string train)
    {
      bool result = false;
      // The cache is built on first use and reused afterwards.
      if (trainNumbersCached == null)
      {
        CacheTrainNumbers();
      }
      foreach (TileTrainNumber ttn in trainNumbersCached)
      {
        Track track = ttn.SimObject as Track;
        if (track != null && track.UI_Train_ID == train)
        {
          result = true;
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Filled by CacheTrainNumbers; null until DescriptorVisible first runs.
    /// </summary>
    List<TileTrainNumber> trainNumbersCached;

    private void CacheTrainNumbers()
    {
      this.trainNumbersCached = new List<TileTrainNumber>();
      for (int x = 0; x < TileCountHorz; x++)
      {
        for (int y = 0; y < TileCountVert; y++)
        {
          if (Tiles[x, y] != null)
          {
            foreach (TileItem ti in Tiles[x, y].TileItems)
            {
              if (ti is TileTrainNumber)
              {
                trainNumbersCached.Add(ti as TileTrainNumber);
                // Takes at most one train-number item per tile.
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Applies a collar to the button with this hash code; only the first match is changed, and
    /// nothing happens if it already has that collar. Switching to Off flags the button for erasure
    /// before its tile is redrawn.
    /// </summary>
    public void SyncButton(string hashCode, CollarKind collarKind)
    {
      foreach(TileButton tb in Buttons)
      {
        if(tb.HashCode == hashCode && tb.Collar!=collarKind)
        {
          tb.Collar = collarKind;
          if(collarKind == CollarKind.Off)
          {
            tb.ErasureRequired = true;
          }
          this.Update(tb.MemberOf);
          break;
        }
      }
    }

    /// <summary>
    /// Redraws every tile flagged IsBlockDescriptor.
    /// </summary>
    internal void UpdateBlockDescriptors(AutomaticBlock ab)
    {
      for (int x = 0; x < this.TileCountHorz; x++)
      {
        for (int y = 0; y < this.TileCountVert; y++)
        {
          if (Tiles[x, y] != null && Tiles[x, y].IsBlockDescriptor)
          {
            this.Update(Tiles[x, y]);
          }
        }
      }
    }

    /// <summary>
    /// Returns a tile whose RRCrossing equals the given crossing, or null if there is none.
    /// </summary>
    internal Tile FindTileForCrossing(RRCrossing crossing)
    {
      Tile result = null;
      for (int x = 0; x < this.TileCountHorz; x++)
      {
        for (int y = 0; y < this.TileCountVert; y++)
        {
          if (Tiles[x, y] != null && Tiles[x,y].RRCrossing == crossing)
          {
            result = Tiles[x, y];
            break;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// True when some large or small block-descriptor tile has a TrackA belonging to the block; a
    /// null block gives false.
    /// </summary>
    internal bool HasBlockDescriptor(AutomaticBlock automaticBlock)
    {
      bool result = false;
      if (automaticBlock != null)
      {
        for (int x = 0; x < this.TileCountHorz; x++)
        {
          for (int y = 0; y < this.TileCountVert; y++)
          {
            if (this.Tiles[x, y] != null)
            {
              if (this.Tiles[x, y].IsBlockDescriptor || this.Tiles[x, y].IsSmallBlockDescriptor)
              {
                if (automaticBlock.Tracks.Contains(Tiles[x, y].TrackA))
                {
                  result = true;
                  break;
                }
              }
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Writes a Buttons element holding one Collar element per button whose collar is not Off, with
    /// attributes X, Y, button and type; a button on tile 3,5 gives X 3 and Y 5, and type is the
    /// enum name.
    /// </summary>
    public string PackageCollarsForScenario()
    {
      string result = string.Empty;
      using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
      {
        System.Xml.XmlWriterSettings writerSettings = new System.Xml.XmlWriterSettings();
        // Fragment conformance lets the writer emit elements without an XML declaration; the
        // encoding omits a byte-order mark, so the decoded string does not start with one.
        writerSettings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
        writerSettings.Indent = true;
        writerSettings.Encoding = new UTF8Encoding(false);
        System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(memStream, writerSettings);

        writer.WriteStartElement("Buttons");

        foreach (TileButton tileButton in Buttons)
        {
          if (tileButton.Collar != CollarKind.Off)
          {
            writer.WriteStartElement("Collar");
            writer.WriteAttributeString("X", tileButton.MemberOf.X.ToString());
            writer.WriteAttributeString("Y", tileButton.MemberOf.Y.ToString());
            writer.WriteAttributeString("button", tileButton.Code);
            writer.WriteAttributeString("type", tileButton.Collar.ToString());
            writer.WriteEndElement();
          }
        }

        writer.WriteEndElement();
        // Flush pushes buffered output into the stream before its bytes are read; without it the
        // result could be empty or cut short.
        writer.Flush();
        result = System.Text.Encoding.UTF8.GetString(memStream.ToArray());
      }
      return result;
    }

    /// <summary>
    /// Same fragment style; per tile, in column order, writes locked SwitchA, SwitchB, SignalA,
    /// SignalB, TrackA and TrackB, each as an element whose name attribute is the item's
    /// Description.
    /// </summary>
    public string PackageLockedItemsForScenario()
    {
      string result = string.Empty;
      using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
      {
        System.Xml.XmlWriterSettings writerSettings = new System.Xml.XmlWriterSettings();
        writerSettings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
        writerSettings.Indent = true;
        writerSettings.Encoding = new UTF8Encoding(false);
        System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(memStream, writerSettings);
        writer.WriteStartElement("LockedItems");

        for (int x = 0; x < TileCountHorz; x++)
        {
          for (int y = 0; y < TileCountVert; y++)
          {
            if (Tiles[x, y] != null)
            {
              if (Tiles[x, y].SwitchA != null && Tiles[x, y].SwitchA.ManualLocked)
              {
                PackageLockedSwitchForScenario(writer, Tiles[x, y].SwitchA);
              }
              if (Tiles[x, y].SwitchB != null && Tiles[x, y].SwitchB.ManualLocked)
              {
                PackageLockedSwitchForScenario(writer, Tiles[x, y].SwitchB);
              }
              if (Tiles[x, y].SignalA != null && Tiles[x, y].SignalA.ManualLocked)
              {
                PackageLockedSignalForScenario(writer, Tiles[x, y].SignalA);
              }
              if (Tiles[x, y].SignalB != null && Tiles[x, y].SignalB.ManualLocked)
              {
                PackageLockedSignalForScenario(writer, Tiles[x, y].SignalB);
              }
              // Tracks use ManualLock where switches and signals use ManualLocked.
              if (Tiles[x, y].TrackA != null && Tiles[x, y].TrackA.ManualLock)
              {
                PackageLockedTrackForScenario(writer, Tiles[x, y].TrackA);
              }
              if (Tiles[x, y].TrackB != null && Tiles[x, y].TrackB.ManualLock)
              {
                PackageLockedTrackForScenario(writer, Tiles[x, y].TrackB);
              }
            }
          }
        }

        writer.WriteEndElement();
        writer.Flush();

        result = System.Text.Encoding.UTF8.GetString(memStream.ToArray());
      }
      return result;
    }

    private void PackageLockedTrackForScenario(System.Xml.XmlWriter writer, Track track)
    {
      writer.WriteStartElement("LockedTrack");
      writer.WriteAttributeString("name", track.Description);
      writer.WriteEndElement();
    }

    private void PackageLockedSignalForScenario(System.Xml.XmlWriter writer, Signal signal)
    {
      writer.WriteStartElement("LockedSignal");
      writer.WriteAttributeString("name", signal.Description);
      writer.WriteEndElement();
    }

    private void PackageLockedSwitchForScenario(System.Xml.XmlWriter writer, Switch sw)
    {
      writer.WriteStartElement("LockedSwitch");
      writer.WriteAttributeString("name", sw.Description);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Raised by Update for each tile that needs redrawing.
    /// </summary>
    public event TileGridUpdate OnTileUpdate;
    /// <summary>
    /// Raised by the Scale setter with the new scale.
    /// </summary>
    public event TileGridScaleChanged OnScaleChanged;

  }


}
