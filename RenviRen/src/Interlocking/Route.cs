/*
 * Models an interlocking route as an ordered list of RouteItem entries (tracks, switches with
 * their required state, and intermediate shunt signals) between a start signal and an end button
 * or end signal. A route is built in one of three ways: from a list of coded strings, from a saved
 * RouteCompleteData record, or by copying another route. Save writes it back out. Priority,
 * MaxSpeed, the hash and the Items array are all derived from the item list, and some of them are
 * cached on first use, so later changes may not be reflected. Highlighting drives the panel: it
 * commands each switch to its stored state, marks tracks occupied, and redraws the start and end
 * buttons between LockPanel and UnlockPanel calls on the owning Sim.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using RenviRen.UI.Buttons;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using static RenviRen.Serialization.SimLoadSave;
using System.Security.Cryptography;
using System.Windows.Forms;
using Common.Wrappers;

namespace RenviRen.Interlocking
{
    /// <summary>
    /// Enumerating a route walks the live item list through RoutesEnumerator, so it sees the same
    /// items that the Add and Remove methods change.
    /// </summary>
    public class Route : IEnumerable
    {
        #region Delegates

        /// <summary>
        /// Each event passes this route to its handlers. The internal OnRouteCalled, OnRouteSet and
        /// OnRouteRevoked methods raise them and do nothing when no handler is attached.
        /// </summary>
        public event RouteCalled onRouteCalled;
        public event RouteSet onRouteSet;
        public event RouteRevoked onRouteRevoked;
        internal void OnRouteCalled()
        {
            if (onRouteCalled != null) onRouteCalled(this);
        }
        internal void OnRouteSet()
        {
            if (onRouteSet != null) onRouteSet(this);
        }
        internal void OnRouteRevoked()
        {
            if (onRouteRevoked != null) onRouteRevoked(this);
        }
        #endregion

        #region Property Overrides
        public bool ManualVCVL { get; set; }
        public bool NeedsToBeep
        {
            get { return needsToBeep; }
            set { needsToBeep = value; }
        }
        public bool DirectionFlipped { get; set; }
        public int OverlapDistance { get; set; }
        public Route OverlapRoute { get; set; }
        public bool NoOverlapsExist { get; set; }
        public int Priority { get; set; }
        public bool IsGoingToCatlessTrack { get; set; }
        /// <summary>
        /// Priority is the sum of GetPriority over every switch item, for the given direction and
        /// the state the route requires. Tracks and signals add nothing, so a route without
        /// switches gets 0. Any exception is swallowed, and Priority then keeps its earlier value.
        /// </summary>
        public void CalculatePriority(Direction dir)
        {
            try
            {
                int calc = 0;
                foreach (RouteItem item in this.items)
                {
                    if (item.AsObject is Switch)
                    {
                        // For example, two switches returning 2 and 3 give a Priority of 5.
                        calc = calc + item.AsSwitch.GetPriority(dir, item.RequiredState);
                    }
                }
                this.Priority = calc;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// True as soon as any single track item reports Occupied, not only when every track does.
        /// A route with no track items gives false.
        /// </summary>
        public bool IsFullRouteOccupied
        {
            get
            {
                bool retval = false;
                foreach (RouteItem item in items)
                {
                    if (item.AsObject is Track && item.AsTrack.Occupied)
                    {
                        retval = true;
                        break;
                    }
                }
                return retval;
            }
        }
        /// <summary>
        /// Sets IsGoingToCatlessTrack when the start signal's start track has catenary and at least
        /// one track item in the route lacks it. If the start track and every track item have
        /// catenary, the flag keeps its previous value. It is cleared only when the start signal
        /// has no start track or when an exception occurs, for example a null StartSignal.
        /// </summary>
        public void CalculateTransitions()
        {
            try
            {
                if (StartSignal.StartTrack != null)
                {
                    if (StartSignal.StartTrack.HasCatenary)
                    {
                        //StartSingnals Track has Catenary
                        foreach (RouteItem item in items)
                        {
                            if (item.AsObject is Track && !item.AsTrack.HasCatenary)
                            {
                                IsGoingToCatlessTrack = true;
                                break;
                            }
                        }
                    }
                }
                else
                    IsGoingToCatlessTrack = false;
            }
            catch (Exception)
            {
                IsGoingToCatlessTrack = false;
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Assigning a route also sets that route's chainedRoute flag, marking it as the target of
        /// a chain. Assigning null leaves the flag on any earlier target unchanged.
        /// </summary>
        public Route ChainedTo
        {
            get { return chainedTo; }
            set
            {
                chainedTo = value;
                if (chainedTo != null)
                    ChainedTo.chainedRoute = true;
            }
        }
        public bool ChainedRoute
        {
            get { return chainedRoute; }
        }
        public string ChainedName
        {
            get { return chainedName; }
            set { chainedName = value; }
        }
        public bool Auto
        {
            get { return auto; }
            set { auto = value; }
        }
        /// <summary>
        /// True only when a start signal and its start track both exist and that track is dark
        /// territory.
        /// </summary>
        public bool IsFromDarkTerritory
        {
            get
            {
                if ((this.StartSignal != null) && (this.StartSignal.StartTrack != null) && (this.StartSignal.StartTrack.IsDarkTerritory))
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// The Active setter checks this and ignores writes on routes that end at a via button.
        /// </summary>
        public bool EndsAtVia
        {
            get
            {
                bool retval = false;
                if (this.EndButtonForRoute != null)
                {
                    if (this.EndButtonForRoute.IsViaButton)
                        retval = true;
                }
                return retval;
            }
        }
        public bool EndsAtVirtual
        {
            get
            {
                bool retval = false;
                if (EndButtonForRoute != null)
                {
                    if (EndButtonForRoute.IsVirtual)
                        retval = true;
                }
                return retval;
            }
        }
        /// <summary>
        /// The start signal's direction picks which side of each track is checked: Left uses the
        /// left stop-through button, and anything else uses the right. Returns true at the first
        /// track whose stop-through button on that side exists and is lit; unlit ones are passed
        /// over. Throws if StartSignal is null while items are present.
        /// </summary>
        public bool HasStopButtonPressed
        {
            get
            {
                bool retval = false;
                for (int i = 0; i < Items.Length; i++)
                {
                    if (Items[i].AsObject is Track)
                    {
                        Track tr = Items[i].AsTrack;
                        if (StartSignal.SignalDirection == Direction.Left)
                        {
                            if (tr.HasStopThruLeft && tr.StopButtonLeft.Lit)
                            {
                                retval = true;
                                break;
                            }
                        }
                        else
                        {
                            if (tr.HasStopThruRight && tr.StopButtonRight.Lit)
                            {
                                retval = true;
                                break;
                            }
                        }
                    }
                }
                return retval;
            }
        }
        /// <summary>
        /// Unlike HasStopButtonPressed, this stops at the first track that has a stop-through
        /// button on the start signal's side, lit or not, and returns that button's ExpiryTime. 0
        /// means no such track was found.
        /// </summary>
        public int StopButtonExpiryTime
        {
            get
            {
                int retval = 0;
                for (int i = 0; i < Items.Length; i++)
                {
                    if (Items[i].AsObject is Track)
                    {
                        Track tr = Items[i].AsTrack;
                        if (StartSignal.SignalDirection == Direction.Left)
                        {
                            if (tr.HasStopThruLeft)
                            {
                                retval = tr.StopButtonLeft.ExpiryTime;
                                break;
                            }
                        }
                        else
                        {
                            if (tr.HasStopThruRight)
                            {
                                retval = tr.StopButtonRight.ExpiryTime;
                                break;
                            }
                        }
                    }
                }
                return retval;
            }
        }
        public bool Fleetable
        {
            get { return fleetable; }
            set { fleetable = value; }
        }
        public RouteType TypeOfRoute { get; set; }
        #endregion
        #region variables
        /// <summary>
        /// -1 marks the speed as not yet computed. MaxSpeed fills it on first read and keeps it,
        /// and the RouteCompleteData constructor copies a stored value in.
        /// </summary>
        private int maxSpeed = -1;
        /// <summary>
        /// Prefix of the optional last entry in the coded string list, followed by a RouteType
        /// name. For example, "HEADERShunt" sets TypeOfRoute to Shunt.
        /// </summary>
        internal static string HeaderTag = "HEADER";

        private bool needsToBeep;
        private Signal startSignal;
        private EndButton endButtonForRoute;
        private Signal endSignal;
        private List<RouteItem> items;
        private Sim simulation;
        private bool hilight;
        private Route chainedTo;
        private bool chainedRoute;
        private string chainedName;
        private bool auto;
        private bool fleetable;
        private DateTime revokeTarget;
        /// <summary>
        /// Array copy of items, made on the first read of Items and not rebuilt afterwards.
        /// </summary>
        private RouteItem[] backingItems;
        private Section automaticBlockSection;
        private bool active;

        /// <summary>
        /// Cache read by Hash. ComputeHash fills it when the field is empty; a value set through
        /// Hash or loaded elsewhere is kept as is.
        /// </summary>
        public string hash = "";

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Creates an empty route. The start signal, end button and simulation stay null until set.
        /// </summary>
        public Route()
        {
            items = new List<RouteItem>();
        }
        /// <summary>
        /// The finalizer drops the references the route holds and ignores any exception while doing
        /// so.
        /// </summary>
        ~Route() {
            try {
                this.items.Clear();
                this.items = null;
                this.chainedName = null;
                this.chainedTo = null;
                this.endButtonForRoute = null;
                hash = null;
                this.simulation = null;
                this.startSignal = null;
            } catch {
            }
        }
        /// <summary>
        /// Copies references to the end button, start signal and simulation, and makes a new list
        /// holding the same RouteItem objects. Changing an item's state therefore affects both
        /// routes, but adding or removing items does not. Other fields keep their defaults, such as
        /// TypeOfRoute Train, no end signal and an uncomputed MaxSpeed.
        /// </summary>
        public Route(Route route)
        {
            EndButtonForRoute = route.endButtonForRoute;
            startSignal = route.startSignal;
            simulation = route.simulation;
            items = new List<RouteItem>(route.items);
            revokeTarget = DateTime.MinValue;
        }
        /// <summary>
        /// Rebuilds a route from a saved record, resolving each stored name through the simulation
        /// lookups; empty or null names leave the matching reference null. The simulation field is
        /// not stored here, so Simulation stays null until assigned, and HiLit skips its work
        /// meanwhile. ManualVCVL and the overlap fields are not read here; Load covers the overlap
        /// ones.
        /// </summary>
        public Route(RouteCompleteData data, Sim simulation)
        {
            this.active = data.active;
            this.auto = data.auto;
            if (!string.IsNullOrEmpty(data.automaticBlockSection))
            {
                this.automaticBlockSection = simulation.SectionWithID(data.automaticBlockSection);
            }
            if (!string.IsNullOrEmpty(data.endButtonForRoute))
            {
                this.endButtonForRoute = simulation.EndButtonByName(data.endButtonForRoute);
            }
            if (!string.IsNullOrEmpty(data.startSignal))
            {
                this.startSignal = simulation.SignalByName(data.startSignal);
            }
            if (!string.IsNullOrEmpty(data.endSignal))
            {
                this.endSignal = simulation.SignalByName(data.endSignal);
            }
            this.fleetable = data.fleetable;
            this.IsGoingToCatlessTrack = data.IsGoingToCatlessTrack;
            // maxSpeed is copied from the record rather than recalculated, so MaxSpeed returns the
            // saved value unless it was negative.
            this.items = LoadItems(data.items, simulation);
            this.maxSpeed = data.maxSpeed;
            this.needsToBeep = data.needsToBeep;
            this.Priority = data.Priority;
            this.revokeTarget = data.revokeTarget;
            this.TypeOfRoute = data.TypeOfRoute;
        }

        /// <summary>
        /// Converts saved entries back into RouteItem objects in order: tracks by description,
        /// switches by name with their saved state, and signals by name. An entry of any other type
        /// adds a null to the list. A name the simulation cannot resolve reaches the RouteItem
        /// constructor as whatever the lookup returned.
        /// </summary>
        internal static List<RouteItem> LoadItems(List<RouteItemData> list, Sim simulation)
        {
            List<RouteItem> items = new List<RouteItem>();
            foreach (RouteItemData RID in list)
            {
                RouteItem RI = null;
                switch (RID.type)
                {
                    case RouteItemDataType.Track:
                        RI = new RouteItem(simulation.TrackByDescription(RID.element));
                        break;
                    case RouteItemDataType.Switch:
                        RI = new RouteItem(simulation.SwitchByName(RID.element), RID.state);
                        break;
                    case RouteItemDataType.Signal:
                        RI = new RouteItem(simulation.SignalByName(RID.element));
                        break;
                }
                items.Add(RI);
            }
            return items;
        }
        /// <summary>
        /// Parses a coded list in which the first character of each entry selects its kind, so
        /// items keep the order the list gives. A trailing header entry is handled first and
        /// removed from the caller's list, so that TypeOfRoute is known before SafeAddTrack decides
        /// whether to add lengths to OverlapDistance. All errors are swallowed, so a bad entry, for
        /// example an unknown RouteType name, leaves a partly built route.
        /// </summary>
        public Route(List<string> strItems, Sim simulation)
        {
            try
            {
                this.simulation = simulation;
                items = new List<RouteItem>();
                OverlapDistance = 0;
                if (strItems.Count > 0 && strItems[strItems.Count - 1].StartsWith(HeaderTag))
                {
                    string strRouteType = strItems[strItems.Count - 1].Substring(HeaderTag.Length);
                    TypeOfRoute = (RouteType)Enum.Parse(typeof(RouteType), strRouteType);
                    // Removing the header also shrinks Count, so the end-signal test below
                    // compares against the index of the last real entry.
                    strItems.RemoveAt(strItems.Count - 1);
                }
                for (int i = 0; i < strItems.Count; i++)
                {
                    string strItem = strItems[i];
                    // An empty string entry throws here and stops parsing through the outer catch.
                    string strIdentifier = strItem.Substring(0, 1);

                    switch (strIdentifier)
                    {

                        case "X": //ITEMS THAT NEED NO PROCESSING
                            break;

                        case "R": //SWITCH - REVERSE
                            // Switch names start after the first two characters, while track,
                            // signal and end button names start after one. Unknown switch names
                            // are skipped. Each switch also pulls in its linked track, which
                            // RouteDataErroneous later expects to be present.
                            Switch tmprSwitch = simulation.SwitchByName(strItem.Substring(2));
                            if (tmprSwitch == null)
                            {
                                continue;
                            }
                            SafeAddSwitch(tmprSwitch, Switch.State.Reverse);
                            Track tmptrLinkedTack = tmprSwitch.LinkedTrack;
                            SafeAddTrack(tmprSwitch.LinkedTrack);
                            break;

                        case "N": //SWITCH - NORMAL
                            Switch tmpnSwitch = simulation.SwitchByName(strItem.Substring(2));
                            if (tmpnSwitch == null)
                            {
                                continue;
                            }
                            SafeAddSwitch(tmpnSwitch, Switch.State.Normal);
                            Track tmpntrLinkedTack = tmpnSwitch.LinkedTrack;
                            SafeAddTrack(tmpnSwitch.LinkedTrack);
                            break;

                        case "T": //TRACK
                            Track tmpTrack = simulation.TrackByDescription(strItem.Substring(1));
                            if (tmpTrack == null)
                            {
                                continue;
                            }
                            SafeAddTrack(tmpTrack);
                            break;

                        case "S": //SIGNAL
                            Signal tmpSignal = simulation.SignalByName(strItem.Substring(1));
                            // A signal entry becomes the start signal only at index 0 and the end
                            // signal only at the last index. Between them it is kept only if it is
                            // a shunt signal, and other signals are ignored. An unknown name at an
                            // intermediate position throws on isShuntSignal and ends parsing.
                            if (i == 0) //SIGNAL - START SIGNAL : ONLY AT START
                            {
                                StartSignal = tmpSignal;
                            }
                            else if (i == strItems.Count - 1) //SIGNAL - END SIGNAL : ONLY AT END
                            {
                                EndSignalForRoute = tmpSignal;
                            }
                            else if (tmpSignal.isShuntSignal) //SIGNAL - INTERMEDIATE SHUNT SIGNAL
                            {
                                SafeAddShunt(tmpSignal);
                            }
                            break;

                        case "E": //ENDBUTTON
                            string endButtonN = strItem.Substring(1);
                            // When the full name is not found and contains an underscore, the part
                            // before the first underscore is tried. For example, "E12_B" looks up
                            // "12_B" and then "12". The end button is assigned even if both
                            // lookups fail, leaving it null.
                            EndButton endButton = simulation.EndButtonByName(endButtonN);
                            if (endButton == null)
                            {
                                string[] splitButtonNames = endButtonN.Split('_');
                                if (splitButtonNames.Length > 1)
                                {
                                    endButton = simulation.EndButtonByName(splitButtonNames[0]);
                                }
                            }
                            EndButtonForRoute = endButton;
                            break;
                    }
                }
                // Calculate the routes priority
                CalculatePriority(StartSignal.SignalDirection);
            }
            catch { }
        }

        /// <summary>
        /// Produces a RouteCompleteData record that stores signals and the section by description
        /// and the end button by friendly name, plus the items and the overlap route saved
        /// recursively. Reading Hash here computes and caches the hash if it is not set yet, which
        /// needs a non-null StartSignal.
        /// </summary>
        public RouteCompleteData Save()
        {
            RouteCompleteData data = new RouteCompleteData();
            data.active = this.active;
            data.auto = this.auto;
            if (this.automaticBlockSection != null)
            {
                data.automaticBlockSection = this.automaticBlockSection.Description;
            }
            if (this.endButtonForRoute != null)
            {
                data.endButtonForRoute = this.endButtonForRoute.FriendlyName;
            }
            if (this.startSignal != null)
            {
                data.startSignal = this.startSignal.Description;
            }
            if (this.endSignal != null)
            {
                data.endSignal = this.endSignal.Description;
            }
            data.fleetable = this.fleetable;
            data.hash = Hash;
            data.IsGoingToCatlessTrack = this.IsGoingToCatlessTrack;
            data.items = this.SaveItems();
            data.ManualVCVL = this.ManualVCVL;
            data.maxSpeed = this.maxSpeed;
            data.needsToBeep = this.needsToBeep;
            data.NoOverlapsExist = this.NoOverlapsExist;
            data.OverlapDistance = this.OverlapDistance;
            if (this.OverlapRoute != null)
            {
                data.OverlapRoute = this.OverlapRoute.Save();
            }
            data.Priority = this.Priority;
            data.revokeTarget = this.revokeTarget;
            data.TypeOfRoute = this.TypeOfRoute;
            return data;
        }

        /// <summary>
        /// Each entry's stored form comes from RouteItem.Save, and list order is kept so LoadItems
        /// restores the same sequence.
        /// </summary>
        private List<RouteItemData> SaveItems()
        {
            List<RouteItemData> data = new List<RouteItemData>();
            foreach (RouteItem RI in this.items)
            {
                data.Add(RI.Save());
            }
            return data;
        }

        /// <summary>
        /// Applies only flags, speed, priority, timing and overlap data to an existing route;
        /// items, signals, end button and automatic block section are left as they are. A stored
        /// overlap route is rebuilt as a new Route through the RouteCompleteData constructor.
        /// </summary>
        internal void Load(RouteCompleteData data, Sim simulation)
        {
            this.active = data.active;
            this.auto = data.auto;
            this.fleetable = data.fleetable;
            this.IsGoingToCatlessTrack = data.IsGoingToCatlessTrack;
            this.maxSpeed = data.maxSpeed;
            this.needsToBeep = data.needsToBeep;
            this.NoOverlapsExist = data.NoOverlapsExist;
            this.OverlapDistance = data.OverlapDistance;
            if (data.OverlapRoute != null)
            {
                this.OverlapRoute = new Route(data.OverlapRoute, simulation);
            }
            this.Priority = data.Priority;
            this.revokeTarget = data.revokeTarget;
            this.TypeOfRoute = data.TypeOfRoute;
        }
        #endregion
        #region Public Members
        /// <summary>
        /// Same rule as IsFullRouteOccupied: any one occupied track makes the route occupied.
        /// </summary>
        public bool Occupied
        {
            get
            {
                bool retval = false;
                foreach (RouteItem item in items)
                {
                    if (item.AsObject is Track && item.AsTrack.Occupied)
                    {
                        retval = true;
                        break;
                    }
                }
                return retval;
            }
        }

        public DateTime RevokeTarget
        {
            get { return revokeTarget; }
            set { revokeTarget = value; }
        }
        public Sim Simulation
        {
            get { return simulation; }
            set { simulation = value; }
        }
        public Signal StartSignal
        {
            get { return startSignal; }
            set { startSignal = value; }
        }
        /// <summary>
        /// The array is built from the list on first read and reused afterwards. Tracks or switches
        /// added or removed later do not show up here, while ItemsArray and enumeration do see
        /// them. ComputeHash, LastSwitch and the stop button properties read this array.
        /// </summary>
        public RouteItem[] Items
        {
            get
            {
                return backingItems ?? (backingItems = items.ToArray());
            }
        }

        public EndButton EndButtonForRoute
        {
            get { return endButtonForRoute; }
            set { endButtonForRoute = value; }
        }

        public Signal EndSignalForRoute
        {
            get { return endSignal; }
            set { endSignal = value; }
        }
        /// <summary>
        /// The first read computes the value and stores it in maxSpeed, so later item changes do
        /// not alter it. A route with no tracks or switches reports int.MaxValue.
        /// </summary>
        [Description("Lowest speed, in km/h of any item (switches and tracks) in the attachedRoute.")]
        [Category("Properties")]
        public int MaxSpeed
        {
            get
            {
                if (maxSpeed < 0)
                    maxSpeed = CalculatedMaxSpeed();
                return maxSpeed;
            }
        }
        public int NumberOfTracks
        {
            get
            {
                int number = 0;
                foreach (RouteItem item in items)
                {
                    if (item.AsObject is Track)
                        number++;
                }
                return number;
            }
        }
        /// <summary>
        /// Returns the first track item whose track lists at least one switch, or null.
        /// </summary>
        public Track FirstTrackWithSwitch
        {
            get
            {
                Track retVal = null;
                foreach (RouteItem item in items)
                {
                    if (item.AsObject is Track && item.AsTrack.switches.Count > 0)
                    {
                        retVal = item.AsTrack;
                        break;
                    }
                }
                return retVal;
            }
        }
        /// <summary>
        /// Walks the whole list and keeps the last track seen, giving the route's final track in
        /// item order, or null when there are none.
        /// </summary>
        public Track LastTrack
        {
            get
            {
                Track retVal = null;
                foreach (RouteItem item in items)
                {
                    if (item.AsObject is Track)
                    {
                        retVal = item.AsTrack;
                    }
                }
                return retVal;
            }
        }
        /// <summary>
        /// Takes the minimum of the track speeds and, for each switch, the speed for the state the
        /// route requires; switch items with any other required state are ignored. It starts from
        /// int.MaxValue, so that value comes back when nothing is found.
        /// </summary>
        private int CalculatedMaxSpeed()
        {
            int trackMaxSpeed = int.MaxValue;
            foreach (RouteItem item in items)
            {
                if (item.AsObject is Track)
                {
                    // Here MaxSpeed is both compared and stored. The result is the lowest
                    // value across items, for example tracks 80 and 60 plus a reverse switch at 40
                    // give 40.
                    if (item.AsTrack.MaxSpeed < trackMaxSpeed)
                        trackMaxSpeed = item.AsTrack.MaxSpeed;
                }
                else if (item.AsObject is Switch)
                {
                    switch (item.RequiredState)
                    {
                        case Switch.State.Normal:
                            if (item.AsSwitch.SpeedNormal < trackMaxSpeed)
                                trackMaxSpeed = item.AsSwitch.SpeedNormal;
                            break;
                        case Switch.State.Reverse:
                            if (item.AsSwitch.SpeedReverse < trackMaxSpeed)
                                trackMaxSpeed = item.AsSwitch.SpeedReverse;
                            break;
                    }
                }
            }
            return trackMaxSpeed;
        }
        /// <summary>
        /// Shows the start signal and a destination. The destination is the last track's name when
        /// an end button exists, else the end signal's description, else the last track's name
        /// again. For example, start "S1" and end signal "S9" give "S1 -&gt; S9".
        /// </summary>
        public string DisplayValue
        {
            get
            {
                string value = "";
                if (EndButtonForRoute != null)
                    value = LastTrack.FriendlyName;
                else if (EndSignalForRoute != null)
                    value = EndSignalForRoute.Description;
                else
                    value = LastTrack.FriendlyName;
                return string.Format("{0} -> {1}", StartSignal.Description, value);
            }
        }
        /// <summary>
        /// Builds a key from the start signal, the end button number ("--" when there is none) and
        /// the item count. For example, start "S1", end button 5 and 7 items give "S[S1]E[5]
        /// Items[7]". Two routes with the same ends and the same item count get the same name.
        /// </summary>
        public string UniqueName
        {
            get
            {
                if (endButtonForRoute != null)
                    return "S["
                        + startSignal.Description
                        + "]E["
                        + endButtonForRoute.Number.ToString()
                        + "] Items["
                        + items.Count.ToString()
                        + "]";
                else
                    return "S["
                        + startSignal.Description
                        + "]E[--] Items["
                        + items.Count.ToString()
                        + "]";
            }
        }
        /// <summary>
        /// Prefers the end signal over the end button for the destination, the reverse of
        /// EndObject. Either end falls back to empty text when its object is missing.
        /// </summary>
        public override string ToString()
        {
            string sStart = String.Empty;
            string sEnd = String.Empty;

            if (startSignal != null)
                sStart = startSignal.Description;
            if(endSignal != null)
                sEnd = endSignal.Description;
            else if(endButtonForRoute!=null)
                sEnd = endButtonForRoute.FriendlyName;

            return String.Format("{0} to {1} :{2} tracks:{3} prio:{4}",sStart,sEnd,TypeOfRoute.ToString(),NumberOfTracks,Priority);
        }
        public Section AutomaticBlockSection
        {
            get { return automaticBlockSection; }
            set { automaticBlockSection = value; }
        }
        /// <summary>
        /// Returns the first track item after the given one, or null when none follows. An item not
        /// in the route gives index -1, so the search starts at the first item and returns the
        /// route's first track.
        /// </summary>
        public RouteItem NextTrack(RouteItem routeItem)
        {
            RouteItem retVal = null;
            int itemNexti = items.IndexOf(routeItem);
            for (int i = itemNexti + 1; i < items.Count; i++)
            {
                if (items[i].AsObject is Track)
                {
                    retVal = items[i];
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Lists the start signal, then each item in order with its type. For switches it also
        /// lists the flank protection entries whose ThisPosition matches the required state. The
        /// final three appends add no line breaks, so fleet state and priority run together, for
        /// example "FleetablePriority: 3".
        /// </summary>
        public string HoverText
        {
            get
            {
                StringBuilder hover = new StringBuilder();
                hover.AppendLine("Start Signal Name: " + startSignal.Description);
                foreach (RouteItem ri in items)
                {
                    if (ri.AsObject is Switch)
                    {
                        hover.AppendLine("   Switch: " + ri.AsSwitch.Description);
                        hover.AppendLine("      Position: " + ri.RequiredState.ToString());
                        // Print flank data
                        if (ri.AsSwitch.SwitchFlanks.Count > 0)
                        {
                            
                            foreach (RenviRen.Infrastructure.FlankProtection fp in ri.AsSwitch.SwitchFlanks)
                            {
                                if (fp.ThisPosition == ri.RequiredState)
                                {
                                    hover.AppendLine("   FlankSwitch: " + fp.FlankSwitch.Description);
                                    hover.AppendLine("      Position: " + fp.RequiredPosition.ToString());
                                    if (fp.MustBeLockedForRoute)
                                    {
                                        hover.AppendLine("      LockedForRoute: YES");
                                    }
                                    else
                                    {
                                        hover.AppendLine("      LockedForRoute: no");
                                    }
                                }
                            }
                        }
                    }
                    if (ri.AsObject is Track)
                    {
                        hover.AppendLine("   Track: " + ri.AsTrack.Description);
                        if (ri.Protection != null)
                        {
                            hover.AppendLine("      Flank: " + ri.Protection.ToString());
                        }
                    }
                    if (ri.AsObject is Signal)
                    {
                        hover.AppendLine("   Signal: " + ri.AsSignal.Description);
                    }
                }
                if (endButtonForRoute != null)
                    hover.AppendLine("End Button Name: " + endButtonForRoute.FriendlyName);
                if (endSignal != null)
                    hover.AppendLine("End Signal Name: " + endSignal.Description);
                
                hover.Append("");
                hover.Append(Fleetable ? "Fleetable" : "NOT Fleetable");
                hover.Append("Priority: " + Priority);
                return hover.ToString();
            }
        }
        /// <summary>
        /// Returns the live list, not a copy. Changes made through it bypass the duplicate checks
        /// and are not seen by the Items array once it exists.
        /// </summary>
        public List<RouteItem> ItemsArray
        {
            get { return items; }
        }
        /// <summary>
        /// Setting this flags every item's HiLit and redraws the route at once. Through the HiLit
        /// helpers, that also moves switches and changes track occupancy.
        /// </summary>
        public bool Highlight
        {
            get { return hilight; }
            set
            {
                hilight = value;
                foreach (RouteItem ri in items)
                {
                    ri.HiLit = hilight;
                }
                DrawRouteComponents();
            }
        }
        #endregion
        #region Utility
        /// <summary>
        /// Redraws the route between LockPanel and UnlockPanel, then invalidates and updates the
        /// canvas so the change shows immediately. Tracks with flank protection show it only while
        /// the item is lit.
        /// </summary>
        private void DrawRouteComponents()
        {
            if (Simulation != null)
                Simulation.LockPanel();
            foreach (RouteItem item in items)
            {
                if (item.AsObject is Switch)
                {
                    HiLit(item.AsSwitch);
                }
                if (item.AsObject is Track)
                {
                    HiLit(item.AsTrack);
                    if (item.Protection != null)
                    {
                        if (item.HiLit)
                            item.Protection.Show();
                        else
                            item.Protection.Hide();
                    }
                }
            }
            object[] startParams;
            Bitmap bmp;
            // Permissive and VCVL start signals are not redrawn. While highlighted, a coloured
            // rectangle the size of the start button bitmap is drawn at the signal's location.
            // Otherwise the button is redrawn from the start button tree for the signal's type and
            // aspect.
            if ((StartSignal != null) && !(StartSignal.IsPermissive || StartSignal.IsVCVL))
            {
                startParams = new object[] { "Signal", new Int((int)StartSignal.Type), StartSignal.SignalAspect.ToString() };
                if (Highlight)
                {
                    bmp = simulation.rmSystem.GetObject(this.Simulation.startButtonTree.GetString(startParams)) as Bitmap;
                    this.Simulation.DrawRect((Bitmap)simulation.panel.canvas.Image, new System.Drawing.Rectangle(StartSignal.Location, bmp.Size), 0x4555FF55);
                    // The bitmap from the resource system is used only for its size and is
                    // disposed right after drawing.
                    bmp.Dispose();
                }
                else
                {
                    if (simulation != null)
                        this.Simulation.DrawWithErase(startParams, StartSignal.Location, simulation.startButtonTree);
                }
            }
            object[] endParams;
            Bitmap bmp2;
            // Same pattern for the end button, with a finally block so the bitmap is disposed even
            // if drawing throws.
            if (this.endButtonForRoute != null)
            {
                endParams = this.Simulation.GetEndButtonParams(this.endButtonForRoute);
                if (Highlight)
                {
                    bmp2 = simulation.rmSystem.GetObject(this.Simulation.endButtonTree.GetString(endParams)) as Bitmap;
                    try
                    {

                        this.Simulation.DrawRect((Bitmap)simulation.panel.canvas.Image, new System.Drawing.Rectangle(EndButtonForRoute.Location, bmp2.Size), 0x88FF8888);
                    }
                    finally
                    {
                        if (bmp2 != null) bmp2.Dispose();
                    }
                }
                else
                {
                    this.Simulation.DrawWithErase(endParams, EndButtonForRoute.Location, this.Simulation.endButtonTree);
                }
            }
            if (this.Simulation != null)
            {
                this.Simulation.UnlockPanel();
                this.Simulation.panel.canvas.Invalidate();
                this.Simulation.panel.canvas.Update();
            }
        }
        /// <summary>
        /// The switch is unlocked and muted before its commanded state is set to the route's
        /// required state. It is then relocked only while the route is highlighted, and unmuted
        /// again. Does nothing when the route has no simulation.
        /// </summary>
        private void HiLit(Switch sw)
        {
            if (simulation != null)
            {
                sw.Locked = false;
                sw.SuppressSound = true;
                sw.CommandedState = StoredState(sw);
                sw.Locked = Highlight;
                sw.SuppressSound = false;
            }
        }
        /// <summary>
        /// Highlight is shown by occupying the track and removed by deoccupying it; the track is
        /// then redrawn from its panel state. Because AddTrack calls this, adding a track to a
        /// route that is not highlighted deoccupies the track.
        /// </summary>
        private void HiLit(Track tk)
        {
            if (simulation != null)
            {
                if (hilight)
                {
                    tk.Occupy();
                }
                else
                {
                    tk.Deoccupy();
                }
                object[] args = new object[] { "Track", tk.PanelState.ToString() };
                simulation.DrawWithErase(args, tk.Location, simulation.trackTree);
            }
        }
        /// <summary>
        /// Returns the required state of the first item holding this switch object; a switch not in
        /// the route yields Normal.
        /// </summary>
        private Switch.State StoredState(Switch sw)
        {
            Switch.State retVal = Switch.State.Normal;
            foreach (RouteItem ri in items)
            {
                if (ri.AsObject is Switch)
                {
                    if (ri.AsSwitch == sw)
                    {
                        retVal = ri.RequiredState;
                        break;
                    }
                }
            }
            return retVal;
        }
        #endregion
        #region Adding/Removing items

        /// <summary>
        /// Unlike SafeAddTrack, this also sets the track's occupancy from the current highlight
        /// state and redraws it, and it never adds to OverlapDistance. A track whose description
        /// matches one already present is not added.
        /// </summary>
        public void AddTrack(Track track)
        {
            if (!ContainsTrack(track))
            {
                items.Add(new RouteItem(track));
                HiLit(track);
            }
        }

        /// <summary>
        /// Removes every item holding this exact track object. The index advances only when nothing
        /// was removed, so adjacent matches are all caught. Matching here is by reference, while
        /// ContainsTrack matches by description.
        /// </summary>
        public void RemoveTrack(Track track)
        {
            int i = 0;
            while (i < items.Count)
            {
                if (items[i].AsObject is Track)
                {
                    Track thisTrack = items[i].AsTrack;
                    if (thisTrack == track)
                    {
                        items.Remove(items[i]);
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Same removal scheme as RemoveTrack, applied to switch items.
        /// </summary>
        public void RemoveSwitch(Switch switch_)
        {
            int i = 0;
            while (i < items.Count)
            {
                if (items[i].AsObject is Switch)
                {
                    Switch thisSwitch = items[i].AsSwitch;
                    if (thisSwitch == switch_)
                    {
                        items.Remove(items[i]);
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Like AddTrack, but stores a flank protection with the item, which DrawRouteComponents
        /// shows or hides with the highlight.
        /// </summary>
        public void AddTrack(Track track, Flank protection)
        {
            if (!ContainsTrack(track))
            {
                items.Add(new RouteItem(track, protection));
                HiLit(track);
            }
        }

        /// <summary>
        /// A new switch is added and redrawn. A switch already present keeps its place and only has
        /// its required state replaced; for example, adding a Normal switch again as Reverse turns
        /// it to Reverse.
        /// </summary>
        public void AddSwitch(Switch switch_, Switch.State state)
        {
            if (!ContainsSwitch(switch_))
            {
                items.Add(new RouteItem(switch_, state));
                HiLit(switch_);
            }
            else
            {
                foreach (RouteItem ri in items)
                {
                    if (ri.AsSwitch == switch_)
                    {
                        ri.RequiredState = state;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Adds a shunt signal once, finding duplicates by reference.
        /// </summary>
        private void SafeAddShunt(Signal s)
        {
            if (!ContainsShunt(s))
            {
                items.Add(new RouteItem(s));
            }
        }
        /// <summary>
        /// Adds the track without drawing it. On Overlap routes each new track's Length is added to
        /// OverlapDistance, so tracks of 120 and 80 give 200, and a duplicate adds nothing.
        /// </summary>
        public void SafeAddTrack(Track track)
        {
            if (!ContainsTrack(track))
            {
                items.Add(new RouteItem(track));
                if (this.TypeOfRoute == RouteType.Overlap)
                    OverlapDistance = OverlapDistance + track.Length;
            }
        }

        /// <summary>
        /// Same add-or-update rule as AddSwitch, but without redrawing the switch.
        /// </summary>
        public void SafeAddSwitch(Switch switch_, Switch.State state)
        {
            if (!ContainsSwitch(switch_))
            {
                items.Add(new RouteItem(switch_, state));
            }
            else
            {
                foreach (RouteItem ri in items)
                {
                    if (ri.AsSwitch == switch_)
                    {
                        ri.RequiredState = state;
                        break;
                    }
                }
            }
        }
        #endregion
        #region containment
        /// <summary>
        /// Matches any item by reference to the object it wraps.
        /// </summary>
        private bool Contains(object obj)
        {
            bool retval = false;
            foreach (RouteItem ri in items)
            {
                if (ri.AsObject == obj)
                {
                    retval = true;
                    break;
                }
            }
            return retval;
        }
        /// <summary>
        /// Matches switches by Description, so a different object with the same description counts
        /// as present.
        /// </summary>
        public bool ContainsSwitch(Switch sw)
        {
            bool retVal = false;
            foreach (RouteItem ri in items)
            {
                if ((ri.AsObject is Switch) && (ri.AsSwitch.Description == sw.Description))
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// True only when the switch is present with a required state the caller allows. For
        /// example, normal=true and reverse=false match a Normal item but not a Reverse one.
        /// </summary>
        public bool ContainsSwitch(Switch sw, bool normal, bool reverse)
        {
            bool retVal = false;
            foreach (RouteItem ri in items)
            {
                if ((ri.AsObject is Switch) && (ri.AsSwitch.Description == sw.Description))
                {
                    if (normal && ri.RequiredState == Switch.State.Normal)
                    {
                        retVal = true;
                        break;
                    }
                    else if (reverse && ri.RequiredState == Switch.State.Reverse)
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes are ignored while the route ends at a via button, so such a route keeps its
        /// current active state.
        /// </summary>
        public bool Active
        {
            get { return active; }
            set
            {
                if (!EndsAtVia)
                    this.active = value;
            }
        }
        #endregion

        #region route hash
        /// <summary>
        /// Creates a hash based on startSignal ,endbutton and all items for this route
        /// </summary>
        public string Hash
        {
            // Once stored, the value is returned unchanged, so later changes to items or ends do
            // not alter it until the field is cleared.
            get
            {
                if (hash == "")
                {
                    ComputeHash();
                    return hash;
                }
                else
                {
                    return hash;
                }
            }
            set
            {
                hash = value;
            }
        }
        /// <summary>
        /// Concatenates the start signal description, the end button's friendly name if any, each
        /// item's String from the cached Items array, and the route type name. The result is
        /// encoded as ASCII and hashed with MD5, and the 16 digest bytes are written as uppercase
        /// hex pairs, giving a 32-character string. A null StartSignal throws here.
        /// </summary>
        internal void ComputeHash()
        {
            StringBuilder key = new StringBuilder();
            key.Append(this.StartSignal.Description);
            if (this.EndButtonForRoute != null)
            {
                key.Append(this.EndButtonForRoute.FriendlyName);
            }
            foreach (var item in this.Items)
            {
                key.Append(item.String);
            }
            key.Append(this.TypeOfRoute.ToString());

            byte[] bytesToBeEncrypted = System.Text.Encoding.ASCII.GetBytes(key.ToString());
            MD5CryptoServiceProvider cryptoServiceProvider = new MD5CryptoServiceProvider();
            byte[] computedHash = cryptoServiceProvider.ComputeHash(bytesToBeEncrypted);
            StringBuilder builder = new StringBuilder(computedHash.Length);
            for (int i = 0; i < computedHash.Length; i++)
            {
                builder.Append(computedHash[i].ToString("X2"));
            }
            this.hash = builder.ToString();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Returns the first track item whose description matches, or null.
        /// </summary>
        public RouteItem Find(Track tk)
        {
            RouteItem retVal = null;
            foreach (RouteItem ri in items)
            {
                if ((ri.AsObject is Track) && (ri.AsTrack.Description == tk.Description))
                {
                    retVal = ri;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns the first switch item whose description matches, or null.
        /// </summary>
        public RouteItem Find(Switch sw)
        {
            RouteItem retVal = null;
            foreach (RouteItem ri in items)
            {
                if ((ri.AsObject is Switch) && (ri.AsSwitch.Description == sw.Description))
                {
                    retVal = ri;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Unlike the track and switch checks, shunt signals are compared by reference.
        /// </summary>
        internal bool ContainsShunt(Signal s)
        {
            bool retVal = false;
            foreach (RouteItem ri in items)
            {
                if ((ri.AsObject is Signal) && (ri.AsSignal == s))
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
        internal bool ContainsTrack(Track tk)
        {
            bool retVal = false;
            foreach (RouteItem ri in items)
            {
                if ((ri.AsObject is Track) && (ri.AsTrack.Description == tk.Description))
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns a new list of the track items in route order; changing it does not change the
        /// route.
        /// </summary>
        public List<Track> Tracks
        {
            get
            {
                List<Track> retVal = new List<Track>();
                foreach (RouteItem ri in items)
                {
                    if (ri.AsObject is Track)
                    {
                        retVal.Add(ri.AsTrack);
                    }
                }
                return retVal;
            }
        }
        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return new RoutesEnumerator(items);
        }
        /// <summary>
        /// For Overlap routes, SafeAddTrack accumulates track lengths into OverlapDistance while
        /// the route is parsed.
        /// </summary>
        public enum RouteType { Train, Shunt, Overlap };

        /// <summary>
        /// Scans from the end for the first switch item and returns true only if that switch is sw.
        /// Any other switch in that position, or no switch at all, gives false.
        /// </summary>
        internal bool LastSwitch(Switch sw)
        {
            bool retVal = false;
            for (int i = Items.Length - 1; i >= 0; i--) // from back of route
            {
                if (Items[i].AsObject is Switch)
                {
                    if (Items[i].AsSwitch != sw)
                    {
                        break;
                    }
                    else
                    {
                        retVal = true;
                    }
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Sets sw to each switch it checks and returns true at the first switch whose linked track
        /// is not in the route, leaving sw on that switch for the caller. A switch without a linked
        /// track shows a message box, and the scan continues. When it returns false, sw holds the
        /// last switch in the route, or is unchanged if there are none.
        /// </summary>
        internal bool RouteDataErroneous(ref Switch sw)
        {
            bool retVal = false;
            foreach (RouteItem item in items)
            {
                if (item.AsObject is Switch)
                {
                    sw = item.AsSwitch;
                    if (sw.LinkedTrack != null)
                    {
                        if (!ContainsTrack(sw.LinkedTrack))
                        {
                            retVal = true;
                            break;
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format("Switch {0} has no linked track!", sw.Description));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// The end button takes precedence over the end signal; returns null when the route has
        /// neither.
        /// </summary>
        internal object EndObject
        {
            get
            {
                object retVal = null;
                if (endButtonForRoute != null)
                {
                    retVal = endButtonForRoute;
                }
                else if (endSignal != null)
                {
                    retVal = endSignal;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Routes count as equivalent only when both exist and their hashes match; either being
        /// null gives false. Reading Hash computes it for a route that has none yet.
        /// </summary>
        internal static bool OverlapRoutesEquivalent(Route routeA, Route routeB)
        {
            var retval = true;
            if (routeA != null && routeB != null)
            {
                if (routeA.Hash != routeB.Hash)
                {
                    retval = false;
                }
            }
            else
            {
                retval = false;
            }
            return retval;
        }
        #endregion
    }
}
