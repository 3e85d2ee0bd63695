using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Common.TileTypes;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Interlocking;
using RenviRen.Serialization;
using RenviRen.UI.Buttons;
using RenviRen.UI.TileDrawing.NumberEntry;
using RenviRen.UI.TileDrawing.TileItems;
using Group = Common.VectorUI.Group;

namespace RenviRen.UI.TileDrawing.GroupButtons
{
    /// <summary>
    /// The group button panel of the tile panel. An operation is a group button pressed together
    /// with the element buttons on the tile panel it acts on: WGT throws a switch, WSpT/WESpT lock
    /// and unlock it, HaGT, LsSpT/LsESpT and SBET/SBAT act on a signal, FRT revokes a train route
    /// and FHT releases a shunt route, BUE..T operate a crossing, KWT selects the half of a double
    /// slip. Two element buttons without a group button set a route (a shunt route when the start
    /// is a shunt signal button). A pressed group button stays active for ActiveDelay seconds.
    /// </summary>
    public class GroupButtonController
    {
        private Common.VectorUI.VectorGraphic Graphic;
        internal RenviRen.Simulation.Sim simulation;
        private float scale = 1.0f;
        private DateTime timeToReset = DateTime.MaxValue;
        private GroupButtonControllerState state;

        private Dictionary<string, GroupItem> controllerItems = new Dictionary<string, GroupItem>();
        internal Dictionary<string, GroupItem> ControllerItems { get { return controllerItems; } }

        internal List<string> tempMultiPlayerGroupButtons = new List<string>();
        internal bool tempMultiplayerMode
        {
            get { return simulation.tempMultiPlayerMode; }
            set { simulation.tempMultiPlayerMode = value; }
        }

        public event ViewChanged onViewChanged = delegate() { };

        public Bitmap View { get; private set; }
        public float Scale { get { return scale; } }

        private GroupButtonControllerState State
        {
            get { return state ?? (state = new GroupButtonControllerState(this)); }
        }

        public GroupButtonController(XmlDocument visual, XmlDocument logical, RenviRen.Simulation.Sim simulation)
        {
            this.simulation = simulation;
            Graphic = new Common.VectorUI.VectorGraphic(visual, 1.0f);
            LoadData(logical);
            SizeImage();
            Update();
            simulation.timer.OnTick += new Common.Helpers.SimTimerTick(timer_OnTick);
        }

        /// <summary>
        /// Items are read as the number entry panel's: Item@id@type@code@descriptionDE/NL/EN, type
        /// "button" or "counter", keyed by code.
        /// </summary>
        private void LoadData(XmlDocument data)
        {
            foreach (XmlElement item in data.GetElementsByTagName("Item"))
            {
                string code = item.GetAttribute("code");
                Dictionary<string, string> description = new Dictionary<string, string>();
                description.Add("en", item.GetAttribute("descriptionEN"));
                description.Add("nl", item.GetAttribute("descriptionNL"));
                description.Add("de", item.GetAttribute("descriptionDE"));
                if (controllerItems.ContainsKey(code))
                    continue;
                if (item.GetAttribute("type") == "button")
                    controllerItems.Add(code, new GroupButton(code, item.GetAttribute("id"), description));
                else if (item.GetAttribute("type") == "counter")
                    controllerItems.Add(code, new GroupCounter(code, item.GetAttribute("id"), description));
            }
        }

        /// <summary>
        /// Seconds a pressed button stays active: the BUTTONCLICKTIME setting, else 5.
        /// </summary>
        public float ActiveDelay
        {
            get { return NumberEntryController.ActiveDelayOf(simulation); }
        }

        private void SizeImage()
        {
            if (View != null) View.Dispose();
            View = new Bitmap(Math.Max(1, (int)(Graphic.Bounds.Right * scale)), Math.Max(1, (int)(Graphic.Bounds.Bottom * scale)));
        }

        internal void SetScale(float scale)
        {
            this.scale = scale;
            SizeImage();
            Update();
        }

        private GroupButton ButtonByAbbr(string abbr)
        {
            GroupItem item;
            return controllerItems.TryGetValue(abbr, out item) ? item as GroupButton : null;
        }

        /// <summary>
        /// Shows each button's ON subgroup while it is active, draws the view and its collars.
        /// </summary>
        internal void Update()
        {
            simulation.Multiplayer.UpdateGroupButtons(GetState());
            if (View == null) return;
            foreach (Group group in Graphic.Groups)
            {
                foreach (Group sub in group.SubGroups)
                {
                    GroupButton button = ButtonByAbbr(sub.ID);
                    if (button == null) continue;
                    foreach (Group look in sub.SubGroups)
                    {
                        if (look.ID.StartsWith("ON")) look.Visible = button.Active;
                    }
                }
            }
            using (Graphics g = Graphics.FromImage(View))
            {
                g.Clear(Color.Transparent);
                Common.VectorUI.Render.ToGraphics(Graphic, g, scale, Graphic.Bounds);
                foreach (Group group in Graphic.Groups)
                {
                    foreach (Group sub in group.SubGroups)
                    {
                        GroupButton button = ButtonByAbbr(sub.ID);
                        if (button == null || button.Collar == CollarKind.None) continue;
                        RectangleF r = sub.Bounds;
                        r.Inflate(4, 4);
                        using (Pen pen = new Pen(GroupButton.CollarColor(button.Collar), 3 * scale))
                        {
                            g.DrawEllipse(pen, r.X * scale, r.Y * scale, r.Width * scale, r.Height * scale);
                        }
                    }
                }
            }
            onViewChanged();
        }

        /// <summary>
        /// The button under p (view coordinates), or null. Buttons take clicks 6 units around
        /// their drawn bounds.
        /// </summary>
        private GroupButton TestHit(Point p)
        {
            PointF q = new PointF(p.X / scale, p.Y / scale);
            foreach (Group group in Graphic.Groups)
            {
                foreach (Group sub in group.SubGroups)
                {
                    GroupButton button = ButtonByAbbr(sub.ID);
                    if (button == null) continue;
                    RectangleF bounds = sub.Bounds;
                    bounds.Inflate(6, 6);
                    if (bounds.Contains(q)) return button;
                }
            }
            return null;
        }

        /// <summary>
        /// A click places or removes a collar while the simulation asks for one; otherwise it
        /// presses the button (unless a collar blocks it) and tries the operation.
        /// </summary>
        public void MouseDown(Point p, MouseButtons buttons)
        {
            GroupButton button = TestHit(p);
            if (button == null || buttons != MouseButtons.Left) return;

            if (simulation.PlacingDangerHook && button.Collar == CollarKind.None)
            {
                button.Collar = CollarKind.Hook;
                simulation.PlacingDangerHook = false;
            }
            else if (simulation.PlacingDangerLabel && button.Collar == CollarKind.None)
            {
                button.Collar = CollarKind.Label;
                simulation.PlacingDangerLabel = false;
            }
            else if (simulation.RemovingDangerHook && button.Collar == CollarKind.Hook)
            {
                button.Collar = CollarKind.None;
                simulation.RemovingDangerHook = false;
            }
            else if (simulation.RemovingDangerLabel && button.Collar == CollarKind.Label)
            {
                button.Collar = CollarKind.None;
                simulation.RemovingDangerLabel = false;
            }
            else if (button.Collar == CollarKind.None)
            {
                button.Active = true;
                timeToReset = DateTime.Now.AddSeconds(ActiveDelay);
                Update();
                ExecuteActions();
                return;
            }
            Update();
        }

        private void timer_OnTick(object sender, EventArgs e)
        {
            if (timeToReset < DateTime.Now)
            {
                timeToReset = DateTime.MaxValue;
                ResetButtons();
            }
        }

        /// <summary>
        /// Releases every group button; a replayed remote command leaves the local ones pressed.
        /// </summary>
        public void ResetButtons()
        {
            if (!tempMultiplayerMode)
            {
                foreach (GroupItem item in controllerItems.Values)
                {
                    GroupButton button = item as GroupButton;
                    if (button != null)
                    {
                        button.Active = false;
                        button.TimeDelayed = false;
                    }
                }
            }
            Update();
        }

        /// <summary>
        /// The codes of the pressed group buttons, for a joining multiplayer client.
        /// </summary>
        public List<string> GetState()
        {
            List<string> result = new List<string>();
            foreach (KeyValuePair<string, GroupItem> item in controllerItems)
            {
                GroupButton button = item.Value as GroupButton;
                if (button != null && button.Active) result.Add(item.Key);
            }
            return result;
        }

        /// <summary>
        /// Carries out a remote player's operation: the tile buttons (by hash) and group buttons
        /// they pressed, without touching the local buttons.
        /// </summary>
        public void ExecuteMultiplayer(List<string> tileButtons, List<string> groupButtons)
        {
            List<TileButton> pressed = new List<TileButton>();
            TileGrid grid = simulation.TileDisplayGrid;
            for (int x = 0; x < grid.TileCountHorz; x++)
            {
                for (int y = 0; y < grid.TileCountVert; y++)
                {
                    if (grid.Tiles[x, y] == null) continue;
                    foreach (TileItem item in grid.Tiles[x, y].TileItems)
                    {
                        TileButton button = item as TileButton;
                        if (button != null && tileButtons.Contains(button.HashCode)) pressed.Add(button);
                    }
                }
            }
            tempMultiplayerMode = true;
            tempMultiPlayerGroupButtons = new List<string>(groupButtons);
            try
            {
                Execute(pressed);
            }
            finally
            {
                tempMultiPlayerGroupButtons.Clear();
                tempMultiplayerMode = false;
            }
        }

        /// <summary>
        /// Tries the operation of the pressed group button with the pressed tile buttons.
        /// </summary>
        public void ExecuteActions()
        {
            Execute(simulation.TileDisplayGrid.GetActiveButtons());
        }

        private void Execute(List<TileButton> tileButtons)
        {
            bool done = false;
            if (State.KWTLEFT || State.KWTRIGHT)
            {
                RenviRen.Simulation.Sim.SwitchSelection wanted = State.KWTLEFT ? RenviRen.Simulation.Sim.SwitchSelection.SwitchAB : RenviRen.Simulation.Sim.SwitchSelection.SwitchCD;
                if (simulation.CurrentSwitchSelection != wanted)
                    simulation.ToggleCurrentSwitchSelection();
                done = true;
            }
            else if (tileButtons.Count == 1)
            {
                done = ExecuteOn(tileButtons[0].SimObject);
            }
            else if (tileButtons.Count == 2)
            {
                Signal endSignal = tileButtons[1].SimObject as Signal;
                EndButton endButton = tileButtons[1].SimObject as EndButton;
                Signal start = RouteStart(tileButtons[0].SimObject, endSignal, endButton);
                if (start != null && (endSignal != null || endButton != null))
                {
                    if (State.FRT)
                        done = endSignal != null ? AttemptRevokeTrainRoute(start, endSignal) : AttemptRevokeTrainRoute(start, endButton);
                    else if (State.FHT)
                        done = endSignal != null ? AttemptReleaseShuntRoute(start, endSignal) : AttemptReleaseShuntRoute(start, endButton);
                    else if (State.None)
                    {
                        Route.RouteType type = tileButtons[0].Type == TileButtonType.ShuntSignalButton ? Route.RouteType.Shunt : Route.RouteType.Train;
                        RouteList.CallRouteGermany(start, endSignal, endButton, type, false, simulation.AllowedToCatenaryLessTrack, false, false, false);
                        done = true;
                    }
                }
            }
            if (done)
                ResetButtons();
        }

        /// <summary>
        /// The start signal of a route to endSignal or endButton: the signal of the button, or of
        /// a button for two signals the one that has a route there.
        /// </summary>
        private Signal RouteStart(object element, Signal endSignal, EndButton endButton)
        {
            DoubleSignal pair = element as DoubleSignal;
            if (pair == null)
                return element as Signal;
            List<Route> routes = endSignal != null ? simulation.routeList.FindRoutes(pair.A, endSignal) : simulation.routeList.FindRoutes(pair.A, endButton);
            return routes.Count > 0 ? pair.A : pair.B;
        }

        /// <summary>
        /// The single-element operations. Returns whether one was carried out. A button for a
        /// double slip acts on the half the switch selection (KWT) chooses; a button for two
        /// signals acts on both.
        /// </summary>
        private bool ExecuteOn(object element)
        {
            DoubleSwitch slip = element as DoubleSwitch;
            if (slip != null)
                element = simulation.CurrentSwitchSelection == RenviRen.Simulation.Sim.SwitchSelection.SwitchAB ? slip.A : slip.B;
            DoubleSignal pair = element as DoubleSignal;
            if (pair != null)
            {
                bool a = pair.A != null && ExecuteOn(pair.A);
                bool b = pair.B != null && ExecuteOn(pair.B);
                return a || b;
            }
            Switch sw = element as Switch;
            if (sw != null)
            {
                if (State.WGT) return Switch.AttemptThrowSwitch(sw);
                if (State.WSpt) { sw.ManualLocked = true; return true; }
                if (State.WESpt) { sw.ManualLocked = false; return true; }
                return false;
            }
            Signal signal = element as Signal;
            if (signal != null)
            {
                if (State.FRT) return RevokeRoutes(simulation.routeList.FindRoutes(signal), Route.RouteType.Train);
                if (State.FHT) return RevokeRoutes(simulation.routeList.FindRoutes(signal), Route.RouteType.Shunt);
                return NumberEntryController.DoSignalAction(signal, State.LsSpt, State.LsESpt, State.HaGT, State.SBAT, State.SBET);
            }
            RRCrossing crossing = element as RRCrossing;
            if (crossing != null)
            {
                if (State.BUEET && !crossing.CloseRequested) { crossing.CloseRequested = true; return true; }
                if (State.BUEDET) { crossing.Group.KeepClosed = true; return true; }
                if (State.BUEDELT) { crossing.Group.KeepClosed = false; return true; }
                if (State.BUEFT && crossing.IsDown && !crossing.RouteLocked) { crossing.RouteLocked = true; return true; }
            }
            return false;
        }

        /// <summary>
        /// Revokes the routes of the given type among routes whose tracks are locked for them (the
        /// German interlocking locks tracks and does not set Route.Active). Returns whether one was.
        /// </summary>
        private static bool RevokeRoutes(List<Route> routes, Route.RouteType type)
        {
            bool revoked = false;
            foreach (Route route in routes)
            {
                if (route.TypeOfRoute != type) continue;
                if (type == Route.RouteType.Shunt ? RouteList.RevokeKnownShuntRoute(route) : RouteList.RevokeKnownTrainRoute(route))
                    revoked = true;
            }
            return revoked;
        }

        public bool AttemptRevokeTrainRoute(Signal start, Signal end)
        {
            return RevokeRoutes(simulation.routeList.FindRoutes(start, end), Route.RouteType.Train);
        }

        public bool AttemptRevokeTrainRoute(Signal start, EndButton end)
        {
            return RevokeRoutes(simulation.routeList.FindRoutes(start, end), Route.RouteType.Train);
        }

        public bool AttemptReleaseShuntRoute(Signal start, Signal end)
        {
            return RevokeRoutes(simulation.routeList.FindRoutes(start, end), Route.RouteType.Shunt);
        }

        public bool AttemptReleaseShuntRoute(Signal start, EndButton end)
        {
            return RevokeRoutes(simulation.routeList.FindRoutes(start, end), Route.RouteType.Shunt);
        }

        /// <summary>
        /// Saves the collars of the group buttons (keyed by code) and the counter values.
        /// </summary>
        internal void Serialize(SimLoadSave saveObj)
        {
            SimLoadSave.GroupButtonControllerData data = new SimLoadSave.GroupButtonControllerData();
            data.buttonData = new List<SimLoadSave.TileButtonData>();
            data.counterData = new List<SimLoadSave.GroupCounterData>();
            foreach (KeyValuePair<string, GroupItem> item in controllerItems)
            {
                GroupButton button = item.Value as GroupButton;
                GroupCounter counter = item.Value as GroupCounter;
                if (button != null && button.Collar != CollarKind.None)
                {
                    SimLoadSave.TileButtonData buttonData = new SimLoadSave.TileButtonData();
                    buttonData.Hash = item.Key;
                    buttonData.Collar = button.Collar;
                    data.buttonData.Add(buttonData);
                }
                else if (counter != null)
                {
                    SimLoadSave.GroupCounterData counterData = new SimLoadSave.GroupCounterData();
                    counterData.Name = item.Key;
                    counterData.Value = counter.Value;
                    data.counterData.Add(counterData);
                }
            }
            saveObj.coreSimData.groupButtonControllerData = data;
        }

        public void Unload()
        {
            if (simulation != null)
                simulation.timer.OnTick -= new Common.Helpers.SimTimerTick(timer_OnTick);
            if (View != null) View.Dispose();
            View = null;
            Graphic = null;
            simulation = null;
        }
    }
}
