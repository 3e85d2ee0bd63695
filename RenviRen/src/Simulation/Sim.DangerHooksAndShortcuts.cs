/*
 * Holds the Sim's interactive input state: dragging panel magnets, four danger modes (placing or
 * removing hooks and labels) with their cursors, and keyboard shortcut flags whose setters act on
 * the simulation as keys change. Key handlers set the F-key, numpad and letter properties, and
 * each setter records the key state and, where ShortCutsEnabled allows, runs its action: switching
 * a danger mode, changing timer speed, silencing buzzers or jumping to a panel preset. The danger
 * mode setters put matching cursors on whichever of panel, groupButtonForm, tilePanel and
 * numberEntryForm exist and raise activated or disabled callbacks. A magnet drag runs
 * BeginMoveMagnet, then EndMoveMagnet or DiscardMoveMagnet, with CurrentMovingMagnet as the shared
 * drag state. Several lazily built helpers and cursors are also exposed here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Common.Helpers;
using Common.Network;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Bridges;
using RenviRen.Infrastructure.Crossings;
using RenviRen.MovementOrders;
using RenviRen.UI.Buttons;
using RenviRen.UI.TrackVisualisation;
using RenviRen.UI.TileDrawing.TileItems;
using RenviRen.GamePlay.FreeShunting;

namespace RenviRen.Simulation
{
    public partial class Sim
    {
        /// <summary>
        /// True while MagnifierLockCount is positive, so with a count of 2 one release still leaves
        /// updates blocked.
        /// </summary>
        public bool PreventMagnifierUpdate
        {
            get { return MagnifierLockCount > 0; }
        }

        /// <summary>
        /// Holds the magnet being dragged; null means no drag is under way, which is exactly what
        /// IsMovingMagnet tests.
        /// </summary>
        [NonSerialized]
        protected PanelMagnet currentMovingMagnet;
        public PanelMagnet CurrentMovingMagnet
        {
            get { return currentMovingMagnet; }
            set { currentMovingMagnet = value; }
        }
        /// <summary>
        /// Starts a drag. The four danger mode setters run first because each one resets the
        /// tilePanel cursor to the default, so setting the magnet cursor last keeps it from being
        /// overwritten. The cursor is the magnet's bitmap at scale 1.0 with the given hotspot.
        /// </summary>
        internal void BeginMoveMagnet(PanelMagnet magnet, Point hotspot)
        {
            CurrentMovingMagnet = magnet;
            PlacingDangerHook = false;
            PlacingDangerLabel = false;
            RemovingDangerHook = false;
            RemovingDangerLabel = false;
            tilePanel.Cursor = Common.Helpers.CustomCursors.CreateCursor(CurrentMovingMagnet.CreateBitmap(1.0f), hotspot.X, hotspot.Y);
        }
        /// <summary>
        /// Drops the magnet at p and keeps it only if it lies no more than half its own size past
        /// any edge of TileDisplayGrid; e.g. a magnet 20 wide is kept with Bounds.Left at -9 but
        /// not at -11. Returns whether it was kept.
        /// </summary>
        internal bool EndMoveMagnet(PanelMagnet magnet, PointF p)
        {
            bool stillOnScreen = true;
            tilePanel.Cursor = Cursors.Default;
            magnet.Location = p; 
            // Each of the four edge tests can only clear stillOnScreen, so a single edge out of
            // range is enough to discard.
            if (magnet.Bounds.Left < -magnet.Bounds.Width / 2)
            {
                stillOnScreen = false;
            }
            if (magnet.Bounds.Top < -magnet.Bounds.Height / 2)
            {
                stillOnScreen = false;
            }
            if (magnet.Bounds.Bottom > (TileDisplayGrid.Height + magnet.Bounds.Height / 2))
            {
                stillOnScreen = false;
            }

            if (magnet.Bounds.Right > (TileDisplayGrid.Width + magnet.Bounds.Width / 2))
            {
                stillOnScreen = false;
            }
            // An off-screen drop removes the dragged magnet from the current set and ends the
            // drag.
            if (!stillOnScreen)
            {
                DiscardMoveMagnet(magnet);
            }

            // Ends the drag when the magnet was kept; after a discard CurrentMovingMagnet is
            // already null.
            if (IsMovingMagnet)
            {
                CurrentMovingMagnet = null;
            }
            // Sends the packaged magnet set through Multiplayer after every drop, whether the
            // magnet was kept or discarded.
            Multiplayer.UpdateMagnets(PanelMagnets.PackageMagnets());
            return stillOnScreen;
        }
        /// <summary>
        /// Cancels the drag in progress: restores the default cursor, removes CurrentMovingMagnet
        /// from PanelMagnets.CurrentMagnets if it is there, and clears the drag state. Does nothing
        /// when no drag is active.
        /// </summary>
        internal void DiscardMoveMagnet(PanelMagnet magnet)
        {
            if (IsMovingMagnet)
            {
                tilePanel.Cursor = Cursors.Default;
                if (PanelMagnets.CurrentMagnets.Contains(CurrentMovingMagnet))
                {
                    PanelMagnets.CurrentMagnets.Remove(CurrentMovingMagnet);
                }
                CurrentMovingMagnet = null;
            }
        }
        public bool IsMovingMagnet {
            get
            {
                return CurrentMovingMagnet != null;
            }
        }

        #region Danger Hook Operations
        [NonSerialized]
        protected bool placingDangerHook = false;
        /// <summary>
        /// Setting this changes the cursor on each of the four controls that exists. panel gets the
        /// cached DangerHookCursor, and the other three get a new cursor built from the
        /// glass_collar resource on every true assignment; false restores the default. The
        /// activated or disabled callback runs from the tilePanel and numberEntryForm branches,
        /// once for each of those that is non-null, and not at all if both are null.
        /// </summary>
        public bool PlacingDangerHook
        {
            get { return placingDangerHook; }
            set
            {
                placingDangerHook = value;
                if (panel != null)
                {
                    if (placingDangerHook) { panel.Cursor = this.DangerHookCursor; }
                    else { panel.Cursor = Cursors.Default; }
                }
                if (groupButtonForm != null)
                {
                    if (placingDangerHook) { groupButtonForm.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.glass_collar, 0, 0); }
                    else { groupButtonForm.Cursor = Cursors.Default; }
                }
                if (tilePanel != null)
                {
                    if (placingDangerHook)
                    {
                        tilePanel.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.glass_collar, 0, 0);
                        if (placingDangerHookActivated != null) placingDangerHookActivated.Invoke();
                    }
                    else
                    {
                        tilePanel.Cursor = Cursors.Default;
                        if (placingDangerHookDisabled != null) placingDangerHookDisabled.Invoke();
                    }
                }
                if (numberEntryForm != null)
                {
                    if (placingDangerHook)
                    {
                        numberEntryForm.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.glass_collar, 0, 0);
                        if (placingDangerHookActivated != null) placingDangerHookActivated.Invoke();
                    }
                    else
                    {
                        numberEntryForm.Cursor = Cursors.Default;
                        if (placingDangerHookDisabled != null) placingDangerHookDisabled.Invoke();
                    }
                }
            }
        }
        [NonSerialized]
        protected bool removingDangerHook = false;
        /// <summary>
        /// Removal counterpart of PlacingDangerHook. It uses DangerHookCancelCursor on panel, the
        /// glass_collar_remove resource on the other controls, and the removing callbacks, which
        /// also run once for each non-null tilePanel or numberEntryForm.
        /// </summary>
        public bool RemovingDangerHook
        {
            get { return removingDangerHook; }
            set
            {
                removingDangerHook = value;

                if (panel != null)
                {
                    if (removingDangerHook) { panel.Cursor = this.DangerHookCancelCursor; }
                    else { panel.Cursor = Cursors.Default; }
                }
                if (groupButtonForm != null)
                {
                    if (removingDangerHook) { groupButtonForm.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.glass_collar_remove, 0, 0); }
                    else { groupButtonForm.Cursor = Cursors.Default; }
                }
                if (tilePanel != null)
                {
                    if (removingDangerHook)
                    {
                        tilePanel.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.glass_collar_remove, 0, 0);
                        if (removingDangerHookActivated != null) removingDangerHookActivated.Invoke();
                    }
                    else
                    {
                        tilePanel.Cursor = Cursors.Default;
                        if (removingDangerHookDisabled != null) removingDangerHookDisabled.Invoke();
                    }
                }
                if (numberEntryForm != null)
                {
                    if (removingDangerHook)
                    {
                        numberEntryForm.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.glass_collar_remove, 0, 0);
                        if (removingDangerHookActivated != null) removingDangerHookActivated.Invoke();
                    }
                    else
                    {
                        numberEntryForm.Cursor = Cursors.Default;
                        if (removingDangerHookDisabled != null) removingDangerHookDisabled.Invoke();
                    }
                }
            }
        }
        [NonSerialized]
        private Cursor catenaryDangerDE;
        /// <summary>
        /// Built from its resource on first access and then reused, so every later read returns the
        /// same Cursor.
        /// </summary>
        public Cursor CatenaryDangerDE {
            get
            {
                if (catenaryDangerDE == null)
                {
                    catenaryDangerDE = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.catenary_de_danger, 0, 0);
                }
                return catenaryDangerDE;
            }
        }
        [NonSerialized]
        private Cursor catenaryDangerRemoveDE;
        /// <summary>
        /// Same build-once pattern as CatenaryDangerDE, using the removal resource.
        /// </summary>
        public Cursor CatenaryDangerRemoveDE
        {
            get
            {
                if (catenaryDangerRemoveDE == null)
                {
                    catenaryDangerRemoveDE = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.catenary_de_danger_remove, 0, 0);
                }
                return catenaryDangerRemoveDE;
            }
        }
        #endregion

        #region Danger Label Operations

        [NonSerialized]
        protected bool placingDangerLabel = false;
        /// <summary>
        /// Unlike the hook setters, this sets the cursor on whichever controls exist and then
        /// raises placingDangerLabelActivated or placingDangerLabelDisabled once per assignment, if
        /// it has subscribers, whatever controls are present. panel uses the cached
        /// DangerLabelCursor, while the others get a new red_collar cursor on every true
        /// assignment.
        /// </summary>
        public bool PlacingDangerLabel
        {
            get
            {
                return placingDangerLabel;
            }
            set
            {
                placingDangerLabel = value;
                if (placingDangerLabel)
                {
                    if (panel != null) { panel.Cursor = DangerLabelCursor; }
                    if (groupButtonForm != null) { groupButtonForm.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.red_collar, 0, 0); }
                    if (tilePanel != null)
                    {
                        tilePanel.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.red_collar, 0, 0);
                    }
                    if (numberEntryForm != null)
                    {
                        numberEntryForm.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.red_collar, 0, 0);
                    }
                    if (placingDangerLabelActivated != null) placingDangerLabelActivated.Invoke();
                }
                else
                {
                    if (panel != null) { panel.Cursor = Cursors.Default; }
                    if (groupButtonForm != null) { groupButtonForm.Cursor = Cursors.Default; }
                    if (tilePanel != null) { tilePanel.Cursor = Cursors.Default; }
                    if (numberEntryForm != null) { numberEntryForm.Cursor = Cursors.Default; }
                    if (placingDangerLabelDisabled != null) placingDangerLabelDisabled.Invoke();
                }
            }
        }
        [NonSerialized]
        protected bool removingDangerLabel = false;
        /// <summary>
        /// Removal counterpart of PlacingDangerLabel: DangerLabelCancelCursor on panel,
        /// red_collar_remove on the other controls, and one removingDangerLabel callback per
        /// assignment.
        /// </summary>
        public bool RemovingDangerLabel
        {
            get
            {
                return removingDangerLabel;
            }
            set
            {
                removingDangerLabel = value;
                if (removingDangerLabel)
                {
                    if (panel != null) { panel.Cursor = DangerLabelCancelCursor; }
                    if (groupButtonForm != null) { groupButtonForm.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.red_collar_remove, 0, 0); }
                    if (tilePanel != null)
                    {
                        tilePanel.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.red_collar_remove, 0, 0);
                    }
                    if (numberEntryForm != null)
                    {
                        numberEntryForm.Cursor = Common.Helpers.CustomCursors.CreateCursor(Properties.Resources.red_collar_remove, 0, 0);
                    }
                    if (removingDangerLabelActivated != null) removingDangerLabelActivated.Invoke();
                }
                else
                {
                    if (panel != null) { panel.Cursor = Cursors.Default; }
                    if (groupButtonForm != null) { groupButtonForm.Cursor = Cursors.Default; }
                    if (numberEntryForm != null) { numberEntryForm.Cursor = Cursors.Default; }
                    if (tilePanel != null) { tilePanel.Cursor = Cursors.Default; }
                    if (removingDangerLabelDisabled != null) removingDangerLabelDisabled.Invoke();
                }
            }
        }
        [NonSerialized]
        private Cursor dangerLabelCursor;
        /// <summary>
        /// Loaded from rmSystem by resource name on first use and cached; the cast requires that
        /// entry to be a Bitmap.
        /// </summary>
        public Cursor DangerLabelCursor
        {
            get
            {
                if (dangerLabelCursor == null)
                {
                    dangerLabelCursor = Common.Helpers.CustomCursors.CreateCursor((Bitmap)rmSystem.GetObject("danger_generic"), 0, 0);
                }
                return dangerLabelCursor;
            }
        }
        [NonSerialized]
        private Cursor dangerLabelCancelCursor;
        public Cursor DangerLabelCancelCursor
        {
            get
            {
                if (dangerLabelCancelCursor == null)
                {
                    dangerLabelCancelCursor = Common.Helpers.CustomCursors.CreateCursor((Bitmap)rmSystem.GetObject("danger_clear_generic"), 0, 0);
                }
                return dangerLabelCancelCursor;
            }
        }
        #endregion



        #region Danger Hook Cursors
        [NonSerialized]
        private Cursor dangerHookCursor;
        /// <summary>
        /// panel's cursor while PlacingDangerHook is on, built once from rmSystem and cached.
        /// </summary>
        public Cursor DangerHookCursor 
        {
            get
            {
                if (dangerHookCursor == null)
                {
                    dangerHookCursor = Common.Helpers.CustomCursors.CreateCursor((Bitmap)rmSystem.GetObject("danger_endbutton"), 0, 0); 
                }
                return dangerHookCursor;
            }
        }
        [NonSerialized]
        private Cursor dangerHookCancelCursor;
        /// <summary>
        /// panel's cursor while RemovingDangerHook is on, built once and cached like
        /// DangerHookCursor.
        /// </summary>
        public Cursor DangerHookCancelCursor
        {
            get
            {
                if (dangerHookCancelCursor == null)
                {
                    dangerHookCancelCursor = Common.Helpers.CustomCursors.CreateCursor((Bitmap)rmSystem.GetObject("danger_endbutton_clear"), 0, 0);
                }
                return dangerHookCancelCursor;
            }
        }
        #endregion

        /// <summary>
        /// Creates the manager on first access, so callers always get a non-null instance.
        /// </summary>
        public NetworkEndPointManager NetworkEndPoints
        {
            get
            {
                if (networkEndPoints == null)
                {
                    networkEndPoints = new NetworkEndPointManager();
                }
                return networkEndPoints;
            }
        }

        [NonSerialized]
        private Random randomProvider;
        /// <summary>
        /// A single Random is created on first use and shared by every caller.
        /// </summary>
        public Random RandomProvider
        {
            get
            {
                if (randomProvider == null)
                {
                    randomProvider = new Random();
                }
                return randomProvider;
            }
        }

        public Bitmap PanelBackground
        {
            get { return panelBackground; }
        }

        /// <summary>
        /// Movement order lists keyed by string; the internal setter lets the simulation replace
        /// the whole dictionary at once.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, MovementOrderList> softOrders = new Dictionary<string, MovementOrderList>();
        public Dictionary<string, MovementOrderList> SoftOrders
        {
            get { return softOrders; }
            internal set { softOrders = value; }
        }

        [NonSerialized]
        private Permissions moPermissions = null;

        /// <summary>
        /// Created on first read, so callers never see null.
        /// </summary>
        public Permissions MovementOrderPermissions
        {
            get
            {
                if (moPermissions == null)
                {
                    moPermissions = new Permissions();
                }
                return moPermissions;
            }
        }

        [NonSerialized]
        private List<FreeShuntingRegion> freeShuntRegions = new List<FreeShuntingRegion>();
        public List<FreeShuntingRegion> FreeShuntRegions
        {
            get { return freeShuntRegions; }
            set { freeShuntRegions = value; }
        }

        internal bool HasZNP801
        {
            get { return znp801Controller != null; }
        }
        /// <summary>
        /// True only if a ZNP801 controller exists, automaticBlock is non-null and TileDisplayGrid
        /// has a block descriptor for it; any failing condition makes the result false. The else-if
        /// keeps a null block from reaching HasBlockDescriptor.
        /// </summary>
        internal bool ZNP801Supported(AutomaticBlock automaticBlock)
        {
            bool supported = true;
            if (!HasZNP801)
            {
                supported = false;
            }
            if (automaticBlock == null)
            {
                supported = false;
            }
            else if (!TileDisplayGrid.HasBlockDescriptor(automaticBlock))
            {
                supported = false;
            }
            return supported;
        }
        

        
        [NonSerialized]
        private string thisBox = string.Empty;
        public string ThisBox 
        {
            get { return thisBox; }
            set
            {
                thisBox = value;
            }
        }

        [NonSerialized]
        string radioOperator = string.Empty;
        public string RadioOperator
        {
            get { return radioOperator; }
            set { radioOperator = value; }
        }

        [NonSerialized]
        string emergencyServices = string.Empty;
        public string EmergencyServices
        {
            get { return emergencyServices; }
            set { emergencyServices = value; }
        }

        public int RevokationCount
        {
            get { return revokationCount; }
            set { revokationCount = value; }
        }
        public Infrastructure.Track SpawnTrackForCallingOut
        {
            get { return spawnTrackForCallingOut; }
            set { spawnTrackForCallingOut = value; }
        }

        [NonSerialized]
        private bool buzzingIsActive;
        public bool BuzzingIsActive
        {
            get { return buzzingIsActive; }
            set { buzzingIsActive = value; }
        }

        /// <summary>
        /// Adds obj to the named group and creates the group on first use; a null or empty name is
        /// ignored. A repeated add is passed to LogicalGroup.Add unchanged.
        /// </summary>
        internal void AddToLogicalGroup(string group, Object obj)
        {
            if (!String.IsNullOrEmpty(group))
            {
                if (!logicalGroups.ContainsKey(group))
                {
                    logicalGroups.Add(group, new LogicalGroup(group));
                }
                logicalGroups[group].Add(obj);
            }
        }

        /// <summary>
        /// Unlike most fields in this part of the class, it carries no NonSerialized attribute.
        /// </summary>
        private Dictionary<string, object> settings = new Dictionary<string, object>();
        public Dictionary<string, object> Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        [NonSerialized]
        protected PlatformMonitorManager platformMonitorManager;
        public PlatformMonitorManager PlatformMonitorManager
        {
            get { return platformMonitorManager; }
        }

        [NonSerialized]
        protected List<Infrastructure.Bridges.BridgeGroup> bridges = new List<Infrastructure.Bridges.BridgeGroup>();

        public List<Infrastructure.Bridges.BridgeGroup> Bridges
        {
            get { return bridges; }
        }
        public List<Signal> activeSignals { get; set; }

        [NonSerialized]
        BridgeSchedule bridgeSchedule;
        public BridgeSchedule BridgeSchedule { get; private set; }

        #region Function keys 1-12

       
        /// <summary>
        /// Modifier key states recorded by the key handlers; their setters take no further action.
        /// </summary>
        private bool alt;
        private bool ctrl;
        private bool shift;

        public bool ALT
        {
            get { return alt; }
            set
            {
                alt = value;
            }
        }

        public bool CTRL
        {
            get 
            {
                return ctrl; 
            }
            set 
            { 
                ctrl = value;
            }
        }

        public bool SHIFT
        {
            get { return shift; }
            set
            {
                shift = value;
            }
        }

        bool f1;
        /// <summary>
        /// F1 is not gated by ShortCutsEnabled: the value is always stored, and a true value calls
        /// UserRequestsHelp.
        /// </summary>
        public bool F1
        {
            get { return f1; }
            set
            {
                f1 = value;
                if (f1)
                {
                    UserRequestsHelp();
                }
            }
        }

        void UserRequestsHelp()
        {
            if (iv != null)
            {
                iv();
            }
        }

        bool f2;
        /// <summary>
        /// When ShortCutsEnabled is false the assignment is dropped completely, so f2 keeps its old
        /// value; while shortcuts are enabled, a true value toggles blooms. F3 to F11 follow the
        /// same gate.
        /// </summary>
        public bool F2
        {
            get { return f2; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f2 = value;
                    if (f2)
                    {
                        ToggleBlooms();
                    }
                }
            }
        }

        bool f3;
        public bool F3
        {
            get { return f3; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f3 = value;
                    if (f3)
                    {
                        ToggleRouteAid();
                    }
                }
            }
        }

        /// <summary>
        /// F4 only records its state, and only while shortcuts are enabled.
        /// </summary>
        bool f4;
        public bool F4
        {
            get { return f4; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f4 = value;
                }
            }
        }

        /// <summary>
        /// F5 to F8 each call ClearPlacingStatus first so that only one danger mode is active, then
        /// turn on their own mode: F5 places labels, F6 removes labels, F7 places hooks and F8
        /// removes hooks.
        /// </summary>
        bool f5;
        public bool F5
        {
            get { return f5; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f5 = value;
                    if (f5)
                    {
                        ClearPlacingStatus();
                        PlacingDangerLabel = true;
                    }
                }
            }
        }

        bool f6;
        public bool F6
        {
            get { return f6; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f6 = value;
                    if (f6)
                    {
                        ClearPlacingStatus();
                        RemovingDangerLabel = true;
                    }
                }
            }
        }

        bool f7;
        public bool F7
        {
            get { return f7; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f7 = value;
                    if (f7)
                    {
                        ClearPlacingStatus();
                        PlacingDangerHook = true;
                    }
                }
            }
        }

        bool f8;
        public bool F8
        {
            get { return f8; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f8 = value;
                    if (f8)
                    {
                        ClearPlacingStatus();
                        RemovingDangerHook = true;
                    }
                }
            }
        }

        /// <summary>
        /// F9, F10 and F11 likewise only store their state, and only when shortcuts are enabled.
        /// </summary>
        bool f9;
        public bool F9
        {
            get { return f9; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f9 = value;
                }
            }
        }

        bool f10;
        public bool F10
        {
            get { return f10; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f10 = value;
                }
            }
        }

        bool f11;
        public bool F11
        {
            get { return f11; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f11 = value;
                }
            }
        }

        bool f12;
        /// <summary>
        /// With shortcuts enabled, a set TemporarilyDisableTimeTableViewerShortcut swallows one
        /// press and is cleared, so the next press raises onFunctionKeyPressed(12). With shortcuts
        /// disabled the flag is neither checked nor cleared, and every press raises the event.
        /// </summary>
        public bool F12
        {
            get { return f12; }
            set
            {
                if (ShortCutsEnabled)
                {
                    f12 = value;
                    if (f12)
                    {
                        if (TemporarilyDisableTimeTableViewerShortcut)
                        {
                            TemporarilyDisableTimeTableViewerShortcut = false;
                            return;
                        }
                        else if (onFunctionKeyPressed != null)
                        {
                             onFunctionKeyPressed(12);
                        }
                    }
                }
                else
                {
                    f12 = value;
                    if (f12)
                    {
                        if (onFunctionKeyPressed != null)
                        {
                            onFunctionKeyPressed(12);
                        }
                    }
                }

            }
        }
        #endregion

        bool escape;
        /// <summary>
        /// Escape works even when shortcuts are disabled: it leaves any danger mode and cancels a
        /// magnet drag in progress.
        /// </summary>
        public bool Escape
        {
            get { return escape; }
            set
            {
                escape = value;
                if (escape)
                {
                    ClearPlacingStatus();
                    if (IsMovingMagnet)
                    {
                        DiscardMoveMagnet(CurrentMovingMagnet);
                    }
                }
            }
        }

        bool space;
        /// <summary>
        /// With shortcuts enabled, one press silences several alarm kinds, each only if its
        /// SoundOptions flag is set.
        /// </summary>
        public bool Space
        {
            get { return space; }
            set
            {
                space = value;
                if (space && ShortCutsEnabled)
                {
                    // Tracks whether an announce button was pressed, because CPZ silencing is
                    // skipped in that case.
                    bool buzzerCanceled = false;
                    if (SoundOptions(SoundOptionFlags.AnnouncementBuzzer))
                    {
                        if (KillSound_AnAnnouncerButton()) { buzzerCanceled = true; }
                    }
                    if (SoundOptions(SoundOptionFlags.Telerail))
                    {
                        if (commSystem.TelerailIsRinging)
                        {
                        }
                    }
                    if (SoundOptions(SoundOptionFlags.CPZ))
                    {
                        // The SILENCE control is pressed and then released in that order, and
                        // AutoSilencedCPZ is set afterwards.
                        if ((commSystem.CPZIsRinging)&&(!buzzerCanceled))
                        {
                            hglLocationForm.model.Press("SILENCE", false, "");
                            hglLocationForm.model.Release("SILENCE", false);
                            commSystem.AutoSilencedCPZ = true;
                        }
                    }
                    if (SoundOptions(SoundOptionFlags.RRXDefect))
                    {
                        KillRRCrossingBuzzers();
                    }
                    // Each track gets its own FutureMinutes(4.5, 5.5) result as the time up to
                    // which its buzzing stays disabled.
                    if (SoundOptions(SoundOptionFlags.VCVLBuzzer))
                    {
                        foreach (Track t in tracks)
                        {
                            t.BuzzingDisabledUntil = FutureMinutes(4.5, 5.5);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stops the CPZRing sound only if it is playing, so a silent sound is left alone.
        /// </summary>
        internal void SilenceCPZ()
        {
            if (soundManager.IsPlaying("CPZRing"))
            {
                soundManager.KillNonRepeating("CPZRing");
            }
        }
        int revokationCount = 0;
        Track spawnTrackForCallingOut = null;
        /// <summary>
        /// Depresses the switch on every crossing box whose buzzer is audible.
        /// OnRRXCrossingSilenced is raised once if at least one box was affected, not once per box.
        /// </summary>
        private void KillRRCrossingBuzzers()
        {
            bool playAlarm = false;
            foreach (RRCrossingBox box in crossingBoxes)
            {
                if (box.BuzzerAudible)
                {
                    box.SwitchDepressed = true;
                    playAlarm = true;
                }
            }
            if (playAlarm)
            {
                if (OnRRXCrossingSilenced != null)
                {
                    OnRRXCrossingSilenced();
                }
            }
        }
        /// <summary>
        /// Kills sounds whose keys come from formatting template with 0 to count-1; e.g. template
        /// "X{0}" with count 3 checks X0, X1 and X2. A zero or negative count checks nothing.
        /// </summary>
        private void KillCPZ(int count, string template)
        {
            for (int i = 0; i < count; i++)
            {
                string key = String.Format(template, i);
                if (soundManager.IsPlaying(key))
                {
                    soundManager.KillNonRepeating(key);
                }
            }
        }
        public bool SwitchAlarmAcknowledged { get; set; }

        /// <summary>
        /// SwitchChain lazily creates one SwitchThrowChain bound to this Sim and reuses it
        /// afterwards.
        /// </summary>
        [NonSerialized]
        private SwitchThrowChain switchThrowChain;
        public SwitchThrowChain SwitchChain
        {
            get
            {
                if (switchThrowChain == null)
                {
                    switchThrowChain = new SwitchThrowChain(this);
                }
                return switchThrowChain;
            }
        }

        /// <summary>
        /// DateTime.MaxValue is the value while no switches are running; SwitchesRunningCounter
        /// resets it to that when the count reaches 0.
        /// </summary>
        private DateTime timeSwitchesStartedRunning = DateTime.MaxValue;
        public DateTime TimeSwitchesStartedRunning
        {
            get { return timeSwitchesStartedRunning; }
            set { timeSwitchesStartedRunning = value; }
        }

        /// <summary>
        /// Negative values are clamped to 0, and setting the current value again does nothing.
        /// Going from 0 to 1 stamps timer.Now and clears SwitchAlarmAcknowledged, and reaching 0
        /// resets the start time to MaxValue. For example, 0→1→2→1 keeps the first stamp, while a
        /// jump straight from 0 to 2 stamps nothing.
        /// </summary>
        public int SwitchesRunningCounter
        {
            get
            {
                return switchesRunningCounter;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (value != switchesRunningCounter)
                {
                    if (value == 0)
                    {
                        TimeSwitchesStartedRunning = DateTime.MaxValue;
                    }
                    else if (value == 1 && switchesRunningCounter == 0)
                    {
                        TimeSwitchesStartedRunning = timer.Now;
                        SwitchAlarmAcknowledged = false;
                    }
                    switchesRunningCounter = value;
                }
            }
        }

        /// <summary>
        /// Looks for a pending DelayedDelegate whose call site method is named ThrowRouteSwitch,
        /// matching by name only. Entries with a null delegate, call site or method are skipped,
        /// and the scan stops at the first match.
        /// </summary>
        public bool SwitchThrowingInProgress
        {
            get
            {
                bool inProgress = false;
                foreach (DelayedDelegate d in delayedDelegates)
                {
                    if (d == null || d.CallSite == null || d.CallSite.Method == null)
                    {
                        continue;
                    }
                    if (d.CallSite.Method.Name != "ThrowRouteSwitch") { continue; }
                    inProgress = true;
                    break;
                }
                return inProgress;
            }

        }
        /// <summary>
        /// True only while the timer runs below normal speed. A paused timer or a multiplier of 1
        /// or more is not slow mode; e.g. 0.5 while running is slow, but 0.5 while paused is not.
        /// </summary>
        public bool IsInSlowMode
        {
            get
            {
                bool slowMode = true;
                if (timer.Paused)
                {
                    slowMode = false;
                }
                else if (timer.SpeedMultiplier >= 1)
                {
                    slowMode = false;
                }
                return slowMode;
            }  
        }
        #region Numpad Shortcuts
        bool plus;
        /// <summary>
        /// While the timer runs, each press adds 0.25 below 1 and adds 1 from 1 upward, as long as
        /// the multiplier is under the cap of 4, or 64 with FreeSpeed; e.g. 0.75→1→2→3→4, then no
        /// change. While paused, a press restarts the timer at 1.
        /// </summary>
        public bool Plus
        {
            get{ return plus; }
            set {
                plus = value;
                int maxSpeedMultiplier = 4;
                if (FreeSpeed)
                {
                    maxSpeedMultiplier = 64;
                }
                if (plus && ShortCutsEnabled)
                {
                    if (!timer.Paused)
                    {
                        if (timer.SpeedMultiplier < maxSpeedMultiplier)
                        {
                            if (timer.SpeedMultiplier < 1)
                            {
                                timer.SpeedMultiplier += 0.25;
                            }
                            else
                            {
                                timer.SpeedMultiplier += 1;
                            }
                        }
                    }
                    else
                    {
                        timer.SpeedMultiplier = 1;
                        timer.Start();
                    }
                }
            }
        }
        bool minus;
        /// <summary>
        /// Acts only while the timer runs: above 1 it subtracts 1, from 1 down to just above 0.25
        /// it subtracts 0.25, and at 0.25 or below it pauses; e.g. 2→1→0.75→0.5→0.25→paused. The
        /// key state is stored even when paused or when shortcuts are off.
        /// </summary>
        public bool Minus
        {
            get{ return minus; }
            set {
                minus = value;
                if (!timer.Paused)
                {
                    if (minus && ShortCutsEnabled)
                    {
                        if (timer.SpeedMultiplier > 1)
                        {
                            timer.SpeedMultiplier -= 1;
                        }
                        else if (timer.SpeedMultiplier <= 1 && timer.SpeedMultiplier > 0.25)
                        {
                            timer.SpeedMultiplier -= 0.25;
                        }
                        else if (timer.SpeedMultiplier <= 0.25)
                        {
                            timer.Pause();
                        }
                    }
                }
            }
        }
        bool p;
        /// <summary>
        /// P toggles pause; resuming always resets the multiplier to 1, so the previous speed is
        /// not restored.
        /// </summary>
        public bool P
        {
            get{ return p; }
            set {
                p = value;
                if (p && ShortCutsEnabled)
                {
                    if (timer.Paused)
                    {
                        timer.SpeedMultiplier = 1;
                        timer.Start();
                    }
                    else
                    {
                        timer.Pause();
                    }
                }
            }
        }
        #region Menu Shortcuts
        bool f;
        /// <summary>
        /// Only ever sets CycleLocationRequested to true; releasing F leaves it unchanged.
        /// </summary>
        public bool F
        {
            get { return f; }
            set
            {
                f = value;
                if (f && ShortCutsEnabled)
                {
                    CycleLocationRequested = true;
                }
            }
        }
        #endregion
        #region Panel Shortcuts
        bool key_1;
        /// <summary>
        /// Digit keys 1 to 9 and 0 each scroll the panel to the matching position and then apply
        /// the zoom preset with the same number, but only when shortcuts are enabled.
        /// </summary>
        public bool Key_1
        {
            get { return key_1; }
            set
            {
                key_1 = value;
                if (key_1 && ShortCutsEnabled)
                {
                    ScrollPanelToPosition(1);
                    SelectPanelPreset(1);
                }
            }
        }
        bool key_2;
        public bool Key_2
        {
            get { return key_2; }
            set
            {
                key_2 = value;
                if (key_2 && ShortCutsEnabled)
                {
                    ScrollPanelToPosition(2);
                    SelectPanelPreset(2);
                }
            }
        }
        bool key_3;
        public bool Key_3
        {
            get { return key_3; }
            set
            {
                key_3 = value;
                if (key_3 && ShortCutsEnabled)
                {
                    ScrollPanelToPosition(3);
                    SelectPanelPreset(3);
                }
            }
        }
        bool key_4;
        public bool Key_4
        {
            get { return key_4; }
            set
            {
                key_4 = value;
                if (key_4 && ShortCutsEnabled)
                {
                    ScrollPanelToPosition(4);
                    SelectPanelPreset(4);
                }
            }
        }
        bool key_5;
        public bool Key_5
        {
            get { return key_5; }
            set
            {
                key_5 = value;
                if (key_5 && ShortCutsEnabled)
                {
                    ScrollPanelToPosition(5);
                    SelectPanelPreset(5);
                }
            }
        }
        bool key_6;
        public bool Key_6
        {
            get { return key_6; }
            set
            {
                key_6 = value;
                if (key_6 && ShortCutsEnabled)
                {
                    ScrollPanelToPosition(6);
                    SelectPanelPreset(6);
                }
            }
        }
        bool key_7;
        public bool Key_7
        {
            get { return key_7; }
            set
            {
                key_7 = value;
                if (key_7 && ShortCutsEnabled)
                {
                    ScrollPanelToPosition(7);
                    SelectPanelPreset(7);
                }
            }
        }
        bool key_8;
        public bool Key_8
        {
            get { return key_8; }
            set
            {
                key_8 = value;
                if (key_8 && ShortCutsEnabled)
                {
                    ScrollPanelToPosition(8);
                    SelectPanelPreset(8);
                }
            }
        }
        bool key_9;
        public bool Key_9
        {
            get { return key_9; }
            set
            {
                key_9 = value;
                if (key_9 && ShortCutsEnabled)
                {
                    ScrollPanelToPosition(9);
                    SelectPanelPreset(9);
                }
            }
        }
        bool key_0;
        public bool Key_0
        {
            get { return key_0; }
            set
            {
                key_0 = value;
                if (key_0 && ShortCutsEnabled)
                {
                    ScrollPanelToPosition(0);
                    SelectPanelPreset(0);
                }
            }
        }
        /// <summary>
        /// Applies the preset with this number to tilePanel; nothing happens if there is no
        /// ZoomPresetManager or no preset under that key.
        /// </summary>
        public void SelectPanelPreset(int presetValue)
        {
            if (ZoomPresetManager != null)
            {
                if (ZoomPresetManager.Presets.ContainsKey(presetValue))
                {
                    tilePanel.SetPreset(ZoomPresetManager.Presets[presetValue]);
                }
            }
        }
        #endregion

        /// <summary>
        /// The numpad digits, Multiply, Divide, Decimal and A only record their key state; no
        /// action is tied to them here.
        /// </summary>
        bool num_1;
        public bool Num_1
        {
            get { return num_1; }
            set { num_1 = value; }
        }
        bool num_2;
        public bool Num_2
        {
            get { return num_2; }
            set { num_2 = value; }
        }
        bool num_3;
        public bool Num_3
        {
            get { return num_3; }
            set { num_3 = value; }
        }
        bool num_4;
        public bool Num_4
        {
            get { return num_4; }
            set { num_4 = value; }
        }
        bool num_5;
        public bool Num_5
        {
            get { return num_5; }
            set { num_5 = value; }
        }
        bool num_6;
        public bool Num_6
        {
            get { return num_6; }
            set { num_6 = value; }
        }
        bool num_7;
        public bool Num_7
        {
            get { return num_7; }
            set { num_7 = value; }
        }
        bool num_8;
        public bool Num_8
        {
            get { return num_8; }
            set { num_8 = value; }
        }
        bool num_9;
        public bool Num_9
        {
            get { return num_9; }
            set { num_9 = value; }
        }
        bool num_0;
        public bool Num_0
        {
            get { return num_0; }
            set { num_0 = value; }
        }
        bool multiply;
        public bool Multiply
        {
            get { return multiply; }
            set { multiply = value; }
        }
        bool divide;
        public bool Divide
        {
            get { return divide; }
            set { divide = value; }
        }
        bool @decimal;
        public bool Decimal
        {
            get { return @decimal; }
            set { @decimal = value; }
        }
        bool a;
        public bool A
        {
            get { return a; }
            set { a = value; }
        }

        /// <summary>
        /// TriggerKeyDown and TriggerKeyUp pass raw key events on through these events and do
        /// nothing when there are no subscribers.
        /// </summary>
        public delegate void OnKeyTriggerDown(KeyEventArgs e);
        public delegate void OnKeyTriggerUp(KeyEventArgs e);

        public event OnKeyTriggerDown onKeyTriggerDown;
        public event OnKeyTriggerUp onKeyTriggerUp;

        public void TriggerKeyDown(KeyEventArgs e)
        {
            if (onKeyTriggerDown != null)
            {
                onKeyTriggerDown(e);
            }
        }
        public void TriggerKeyUp(KeyEventArgs e)
        {
            if (onKeyTriggerUp != null)
            {
                onKeyTriggerUp(e);
            }
        }
        #endregion

        /// <summary>
        /// Presses the first announce button found in the Announce state and stops there; no button
        /// is pressed while a danger label is being placed or removed. Returns whether one was
        /// pressed, which Space uses to skip CPZ silencing.
        /// </summary>
        bool KillSound_AnAnnouncerButton()
        {
            bool announceButtonPressed = false;
            foreach (AnnounceButton ab in announcebuttons)
            {
                if (ab.State == AnnounceButton.AnnounceButtonState.Announce)
                {
                    if (!PlacingDangerLabel)
                    {
                        if (!RemovingDangerLabel)
                        {
                            announceButtonPressed = true;
                            ab.Press();
                            break;
                        }
                    }
                }
            }
            return announceButtonPressed;
        }

        /// <summary>
        /// Raises Plus's speed cap from 4 to 64.
        /// </summary>
        public bool FreeSpeed { get; set; }

        [NonSerialized]
        List<string> stationLocations;
        /// <summary>
        /// Created empty on first access, so callers can add to it without a null check.
        /// </summary>
        public List<string> StationLocations
        {
            get
            {
                if (stationLocations == null)
                {
                    stationLocations = new List<string>();
                }
                return stationLocations;
            }
        }

        public event GreasingAdded greasingAdded;
        public event LoadUpdate loadUpdate;
        public event EngineeringWorkAdded workAdded;
        public event FailureScheduled failureScheduled;
        public event ConsistSpeedChange onConsistSpeedChange;
        public event SimulationFunctionKeyPressed onFunctionKeyPressed;
        public event Action OnRRXCrossingSilenced;
    }
}
