/*
 * Models an off-map stack of generated tracks that sit between an access track and a spawn track,
 * and manages how trains waiting there are offered to the player and let in. OfferTrain either
 * starts a radio conversation through CallUserToOfferTrain or queues the consist in ToOffer. On
 * each clock change, CheckIfTrainCanBeOffered retries the queue. A result of Allow or
 * AllowAlternative leads to CompleteOffering, which sets ExpectingTrain and may arm
 * TimeToSetDirFlag. Cooperate arms TimeToSetRoute, and timer_OnTick acts on the three route and
 * direction deadlines. Unload must be called to detach the clock and track handlers the
 * constructor attaches, and Save/Load match stored state to a stack by Name.
 */
using System;
using System.Collections.Generic;
using RenviRen.Vehicles;
using RenviRen.Comm;
using Common.Helpers;
using RenviRen.UI.Buttons;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Serialization;

namespace RenviRen.Infrastructure
{
    public class SpawnStack : List<Track>
    {
        /// <summary>
        /// Seconds the cooperation button stays in Proceed in expert mode. It is also the lower
        /// bound of the 30–60 second random delays used by OfferTrain and Cooperate.
        /// </summary>
        private const int TIME_TO_ALLOW_ROUTE = 30;
        /// <summary>
        /// DateTime.MaxValue means a deadline is not armed, because the "deadline &lt; Now" checks
        /// in timer_OnTick and CheckIfTrainCanBeOffered can never pass for it.
        /// </summary>
        private DateTime timeToTryOffer = DateTime.MaxValue;
        private DateTime timeToSetRoute = DateTime.MaxValue;
        private DateTime timeToSetDirFlag = DateTime.MaxValue;
        /// <summary>
        /// Unlike the other deadlines, this one rests at MinValue. MinValue is earlier than any
        /// clock time, so the TimeToAllowRoute block in timer_OnTick runs on every tick while it
        /// holds.
        /// </summary>
        private DateTime timeToAllowRoute = DateTime.MinValue;

        public event StackTrackReleased onStackTrackReleased;
        public event StackTrackReserved onStackTrackReserved;

        /// <summary>
        /// One queued consist waiting at this stack. Offering separates entries already put to the
        /// player from those still waiting, which GetWaitingTrains relies on.
        /// </summary>
        public struct Offer
        {
            public bool Offering;
            public Consist consist;
            public Offer(Consist consist)
            {
                this.consist = consist;
                this.Offering = false;
            }

            internal void OfferTrain()
            {
                if (!Offering)
                {
                    Offering = true;
                }
            }

            /// <summary>
            /// Falls back to "???" when the offer was built without a consist, for example as a
            /// default struct value.
            /// </summary>
            public override string ToString()
            {
                if (consist == null) return "???";
                return consist.ToString();
            }
        }

        public enum ManagerType { Dispatcher, Supervisor, Unmanned }

        /// <summary>
        /// Raises the event with this stack as sender; the null check skips the call when nobody
        /// has subscribed.
        /// </summary>
        internal void OnStackTrackReleased(Track track)
        {
            if (onStackTrackReleased != null)
            {
                onStackTrackReleased(this, track);
            }
        }

        internal void OnStackTrackReserved(Track track)
        {
            if (onStackTrackReserved != null)
            {
                onStackTrackReserved(this, track);
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string FriendlyName
        {
            get
            {
                return friendlyName;
            }
            set
            {
                friendlyName = value;
            }
        }

        public bool RouteSettingAllowed
        {
            get
            {
                return routeSettingAllowed;
            }
            set
            {
                routeSettingAllowed = value;
            }
        }

        public Track Access
        {
            get
            {
                return access;
            }
            set
            {
                access = value;
            }
        }

        public Track Spawn
        {
            get
            {
                return spawn;
            }
            set
            {
                spawn = value;
            }
        }

        public int CatenaryCount
        {
            get
            {
                return catenaryCount;
            }
            set
            {
                catenaryCount = value;
            }
        }

        /// <summary>
        /// Read-only after construction; the constructor also uses it as the length of every
        /// generated stack track.
        /// </summary>
        public int Length
        {
            get
            {
                return this.length;
            }
        }

        public Simulation.Sim Simulation
        {
            get
            {
                return simulation;
            }
            set
            {
                simulation = value;
            }
        }

        public List<Offer> ToOffer
        {
            get
            {
                return toOffer;
            }
        }

        private DateTime TimeToTryOffer
        {
            get
            {
                return timeToTryOffer;
            }
            set
            {
                timeToTryOffer = value;
            }
        }

        public DateTime TimeToSetRoute
        {
            get
            {
                return timeToSetRoute;
            }
            set
            {
                timeToSetRoute = value;
            }
        }

        public DateTime TimeToSetDirFlag
        {
            get
            {
                return timeToSetDirFlag;
            }
            set
            {
                timeToSetDirFlag = value;
            }
        }

        public DateTime TimeToAllowRoute
        {
            get
            {
                return timeToAllowRoute;
            }
            set
            {
                timeToAllowRoute = value;
            }
        }

        public bool WaitForSignal
        {
            get
            {
                return waitForSignal;
            }
            set
            {
                waitForSignal = value;
            }
        }

        /// <summary>
        /// Keeps route setting as the inverse of the restriction. The constructor writes the field
        /// directly instead, so this coupling does not run at construction and routeSettingAllowed
        /// starts out false.
        /// </summary>
        public bool RestrictIncoming
        {
            get
            {
                return restrictIncoming;
            }
            set
            {
                restrictIncoming = value;
                if (value)
                {
                    RouteSettingAllowed = false;
                }
                else
                {
                    RouteSettingAllowed = true;
                }
            }
        }

        public AnnounceButton AnnButton
        {
            get
            {
                return annButton;
            }
            set
            {
                annButton = value;
            }
        }

        public CoopButton Button
        {
            get
            {
                return button;
            }
            set
            {
                button = value;
            }
        }

        public bool HasCoop
        {
            get
            {
                return Button != null;
            }
        }

        public List<StackHelper> Helpers
        {
            get
            {
                return helpers;
            }
            set
            {
                helpers = value;
            }
        }

        public GLock SwitchLock
        {
            get;
            set;
        }

        public bool HasSwitchLock
        {
            get
            {
                return SwitchLock != null;
            }
        }

        /// <summary>
        /// Resolved once from the access track, for the vehicle direction that matches the spawn
        /// direction, and then cached. Both Access and Spawn must be set on first use; Unload
        /// clears the cache.
        /// </summary>
        public Signal AccessSignal
        {
            get
            {
                if (accessSignal == null)
                {
                    accessSignal = Access.Signal(Consist.Sig2Veh(Spawn.SpawnDirection));
                }
                return accessSignal;
            }
        }

        internal ManagerType PersonnelType
        {
            get
            {
                return manager;
            }
        }

        /// <summary>
        /// Localized title used to open manned conversations. Unmanned stacks fall through to an
        /// empty string.
        /// </summary>
        public string ManagerTitle
        {
            get
            {
                switch (manager)
                {
                    case ManagerType.Dispatcher:
                        return simulation.Loc.Get(0, "Dispatcher");
                    case ManagerType.Supervisor:
                        return simulation.Loc.Get(90012, "Supervisor");
                }

                return "";
            }
        }

        public int MaxLength { get; set; }

        private List<Offer> toOffer;

        private bool waitForSignal;

        private bool restrictIncoming;

        private AnnounceButton annButton;

        private CoopButton button;

        private List<StackHelper> helpers;
        private string name;

        private string friendlyName;

        private Signal accessSignal;

        private bool routeSettingAllowed;

        private Track access;

        private Track spawn;

        private int catenaryCount;

        private int length;

        private Simulation.Sim simulation;
        private ManagerType manager;
        private bool expectingTrain;

        /// <summary>
        /// Builds `count` new tracks and registers each one with the simulation. It links them
        /// between Access and Spawn, subscribes to the clock and to access occupancy, and registers
        /// the spawn's friendly name as a station in three languages. access.simulation must
        /// already be set, because it supplies Simulation before anything else runs.
        /// </summary>
        public SpawnStack(string name, string friendlyName, Track access, Track spawn, int length, int maxSpeed, int count, int catenaryCount, Catenary.CatenaryGroup catenaryGroup, bool restrictIncoming, bool waitForSignal, CoopButton button, AnnounceButton annButton, ManagerType manager, int maxLength)
        {
            this.Simulation = access.simulation;
            this.toOffer = new List<Offer>();
            this.Simulation.timer.onTimeChange += new TimeChange(timer_onTimeChange);
            this.catenaryCount = catenaryCount;
            this.name = name;
            this.friendlyName = friendlyName;
            this.access = access;
            this.spawn = spawn;
            this.length = length;
            this.restrictIncoming = restrictIncoming;
            this.waitForSignal = waitForSignal;
            this.AnnButton = annButton;
            this.Button = button;
            this.manager = manager;
            this.MaxLength = maxLength;
            // Links the stack into the layout from both ends. With SpawnDirection Left, the spawn
            // track sees the stack on its left and the access track sees it on its right;
            // otherwise the sides swap.
            if (Spawn.SpawnDirection == Direction.Left)
            {
                Spawn.SpawnStackLeft = this;
                Access.SpawnStackRight = this;
            }
            else
            {
                Spawn.SpawnStackRight = this;
                Access.SpawnStackLeft = this;
            }
            List<Track> tracks = new List<Track>();
            for (int i = 0; i < count; i++)
            {

                // Each track is named name_i (for example "North_0", "North_1" for name "North")
                // and copies the access track's type and heading flags. The (-1, -1) point gives
                // it no drawn position.
                Track track = new Track(new System.Drawing.Point(-1, -1), access.TrackType, length, maxSpeed, null, null, name + "_" + i, null, null, Direction.Neutral, access.HeadedTowardsLeft, access.HeadedTowardsRight);
                track.simulation = this.Simulation;
                track.MemberOfStack = this;
                track.VisibilityGroup = this.Access.VisibilityGroup;
                track.simulation.tracks.Add(track);
                track.simulation.trackHashed.Add(track.Description, track);
                
                // The stack tracks sit between the two ends in the same orientation as the links
                // set above, so a train can run from Spawn through a stack track to Access.
                if (Spawn.SpawnDirection == Direction.Left)
                {
                    track.Left = this.Access;
                    track.Right = this.Spawn;
                }
                else
                {
                    track.Left = this.Spawn;
                    track.Right = this.Access;
                }
                track.FriendlyName = Spawn.FriendlyName;
                // Only the first catenaryCount tracks join the catenary group.
                // GetAvailableCatenaryTrack depends on this by scanning only indices below
                // CatenaryCount.
                if (i < catenaryCount)
                {
                    catenaryGroup.AddTrack(track.Description);
                }
                // A delay of int.MaxValue milliseconds holds the access signal. The hold ends only
                // when timer_OnTick restores the default delay after a train is accepted, and
                // Access_OnDeoccupy puts it back once the access track clears.
                if (this.RestrictIncoming)
                {
                    this.AccessSignal.DelaySignalToProceed = true;
                    this.AccessSignal.MilliSecondsToDelay = int.MaxValue;
                }
                tracks.Add(track);
                this.Add(track);
            }
            // Occupancy of the access track marks a train's arrival and departure. Unload removes
            // these handlers again.
            this.Access.OnOccupy += new OnTrackOccupy(Access_OnOccupy);
            this.Access.OnDeoccupy += new OnTrackOccupy(Access_OnDeoccupy);
            this.Simulation.StationTracks.Add(Spawn.FriendlyName, tracks);
            this.Simulation.AddStationName(Spawn.FriendlyName, "en", Spawn.FriendlyName);
            this.Simulation.AddStationName(Spawn.FriendlyName, "nl", Spawn.FriendlyName);
            this.Simulation.AddStationName(Spawn.FriendlyName, "de", Spawn.FriendlyName);
            this.Simulation.timer.OnTick += new SimTimerTick(timer_OnTick);
            // Under restricted incoming, the access track starts out directed from the spawn side.
            if (RestrictIncoming)
            {
                Access.direction = Spawn.SpawnDirection;
            }
            
        }

        /// <summary>
        /// Detaches the four handlers added in the constructor; -= with a new delegate for the same
        /// target and method removes the earlier subscription. The stack then drops its references
        /// and should not be used further.
        /// </summary>
        public void Unload()
        {
            simulation.timer.onTimeChange -= new TimeChange(timer_onTimeChange);
            simulation.timer.OnTick -= new SimTimerTick(timer_OnTick);
            Access.OnOccupy -= new OnTrackOccupy(Access_OnOccupy);
            Access.OnDeoccupy -= new OnTrackOccupy(Access_OnDeoccupy);
            if (helpers != null)
            {
                try
                {
                    helpers.Clear();
                    helpers = null;
                }
                catch
                {
                }
            }
            access = null;
            spawn = null;
            toOffer.Clear();
            name = null;
            friendlyName = null;
            button = null;
            annButton = null;
            accessSignal = null;
            access = null;
            simulation = null;
        }

        /// <summary>
        /// When a train reaches the access track, a button left in Proceed returns to Off and
        /// ExpectingTrain clears. This lets CanOfferTrain pass again once the access track is free.
        /// </summary>
        void Access_OnOccupy(object sender, EventArgs e)
        {
            if (Button != null)
            {
                if (Button.ButtonState == CoopButton.State.Proceed)
                {
                    Button.ButtonState = CoopButton.State.Off;
                }
            }
            if (ExpectingTrain)
            {
                ExpectingTrain = false;
            }
        }

        /// <summary>
        /// When the access track clears under restricted incoming, the signal goes back to the
        /// indefinite hold set in the constructor, ready for the next accepted train.
        /// </summary>
        void Access_OnDeoccupy(object sender, EventArgs e)
        {
             if (RestrictIncoming && AccessSignal.DelaySignalToProceed)
             {
                 AccessSignal.MilliSecondsToDelay = int.MaxValue; 
             }
        }

        /// <summary>
        /// Checks three deadlines in a fixed order: direction flag, route opening, then route
        /// closing. Each block disarms its own deadline after it acts, so each armed deadline fires
        /// once.
        /// </summary>
        void timer_OnTick(object sender, EventArgs e)
        {
            // Armed by CompleteOffering 10–15 seconds after acceptance. It turns the access track
            // to the spawn direction, makes the announcement, and resets an Enabled button to Off.
            // Under restricted incoming, it releases the signal: with a default delay of d ms, the
            // signal may proceed at Now + d.
            if (TimeToSetDirFlag < Simulation.timer.Now)
            {
                Access.direction = Spawn.SpawnDirection;
                AnnButton.ManualAnnounce();
                if (Button != null)
                {
                    if (Button.ButtonState == CoopButton.State.Enabled)
                    {
                        Button.ButtonState = CoopButton.State.Off;
                    }
                }
                TimeToSetDirFlag = DateTime.MaxValue;
                if (RestrictIncoming && AccessSignal.DelaySignalToProceed)
                {
                    AccessSignal.MilliSecondsToDelay = accessSignal.DefaultMilliSecondsToDelay;
                    AccessSignal.TimeToProceed = simulation.timer.Now.AddMilliseconds(AccessSignal.MilliSecondsToDelay);
                }
            }
            // Armed by Cooperate. An Enabled button moves to Proceed, and the access direction is
            // freed so the player may route into the stack. In expert mode the window closes
            // TIME_TO_ALLOW_ROUTE seconds later; otherwise MaxValue keeps the closing block from
            // running.
            if (TimeToSetRoute < Simulation.timer.Now)
            {
                if (Button != null)
                {
                    if (Button.ButtonState == CoopButton.State.Enabled)
                    {
                        Button.ButtonState = CoopButton.State.Proceed;
                        Access.direction = Direction.Neutral;
                        RouteSettingAllowed = true;

                        //ADDED TO ENSURE THIS DOES NOT HAPPEN IN NONEXPERT MODE
                        if ((bool)simulation.Settings["ROUTETOSTACKEXPERT"])
                        {
                            TimeToAllowRoute = simulation.timer.Now.AddSeconds(TIME_TO_ALLOW_ROUTE);
                        }
                        else
                        {
                            TimeToAllowRoute = DateTime.MaxValue;
                        }
                        
                    }
                }
                TimeToSetRoute = DateTime.MaxValue;
            }
            // Closes the route window: a Proceed button goes Off, the direction returns to the
            // spawn side, and route setting is blocked. Resetting to MinValue makes this check
            // pass again on every later tick.
            if (TimeToAllowRoute < Simulation.timer.Now)
            {
                if (Button != null)
                {
                    if (Button.ButtonState == CoopButton.State.Proceed)
                    {
                        Button.ButtonState = CoopButton.State.Off;
                        Access.direction = Spawn.SpawnDirection;
                        RouteSettingAllowed = false;
                    }
                }
                TimeToAllowRoute = DateTime.MinValue;
            }
        }

        void timer_onTimeChange(object sender, TimeChangeEventArgs e)
        {
            CheckIfTrainCanBeOffered();
        }

        /// <summary>
        /// Runs on clock changes. Only after TimeToTryOffer has passed and with a non-empty queue,
        /// it picks a random queued consist and offers it if it is not already being offered.
        /// </summary>
        private void CheckIfTrainCanBeOffered()
        {
            if (TimeToTryOffer < Simulation.timer.Now && ToOffer.Count > 0)
            {
                if (CanOfferTrain)
                {
                    int selectedTrain = simulation.RandomProvider.Next(0, ToOffer.Count);
                    if (selectedTrain >= 0 && selectedTrain < ToOffer.Count)
                    {
                        if (!ToOffer[selectedTrain].Offering)
                        {
                            ToOffer[selectedTrain].OfferTrain();
                            OfferTrain(ToOffer[selectedTrain].consist);
                        }
                    }
                }
                // Reschedules the next attempt 180–300 seconds ahead whether or not an offer was
                // made, so a blocked stack is polled at that slow rate.
                TimeToTryOffer = Simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(180, 300));
            }
        }

        /// <summary>
        /// Has four outcomes. If offering is possible, the player is called, or a switch-lock entry
        /// is accepted at once. Otherwise the consist is queued, or, if it is already queued, the
        /// retry is pushed 30–60 seconds ahead.
        /// </summary>
        public void OfferTrain(Consist consist)
        {
            if (!WaitingToBeOffered(consist))
            {
                if (CanOfferTrain)
                {
                    // A consist entering through a switch lock skips the conversation. It is
                    // treated as accepted right away: the access track is reserved for it and the
                    // offer is completed.
                    if (consist.IsDoingSwitchLockEntry == false)
                    {
                        CallUserToOfferTrain(consist);
                    }
                    else
                    {
                        consist.WaitingOnStack = false;
                        Access.Reserved = consist;
                        CompleteOffering(consist);
                    }
                }
                else
                {
                    // A new consist is queued. The retry time is set only if none is armed, so an
                    // earlier retry is not moved later.
                    TryAddTrain(consist);
                    if (TimeToTryOffer == DateTime.MaxValue)
                    {
                        TimeToTryOffer = Simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(TIME_TO_ALLOW_ROUTE, 60));
                    }
                }
            }
            else
            {
                if (CanOfferTrain)
                {
                    if (consist.IsDoingSwitchLockEntry == false)
                    {
                        CallUserToOfferTrain(consist);
                    }
                    else
                    {
                        consist.WaitingOnStack = false;
                        Access.Reserved = consist;
                        CompleteOffering(consist);
                    }
                }
                else
                {
                    // The consist is already queued, so only the retry is re-armed. Unlike the
                    // branch above, this overwrites any earlier retry time.
                    TimeToTryOffer = Simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(TIME_TO_ALLOW_ROUTE, 60));
                }
            }
        }

        /// <summary>
        /// Matches by reference, so a queued entry is found only for the same Consist instance.
        /// </summary>
        private bool WaitingToBeOffered(Consist consist)
        {
            for (int i = 0; i < ToOffer.Count; i++)
            {
                if (ToOffer[i].consist == consist)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ExpectingTrain
        {
            get
            {
                return this.expectingTrain;
            }
            set
            {
                this.expectingTrain = value;
            }
        }

        /// <summary>
        /// All four blocks must pass: the access track is free, route setting is closed, no
        /// accepted train is still expected, and no call from the neighbouring area is in progress.
        /// A null Access or Spawn skips its check instead of failing.
        /// </summary>
        public bool CanOfferTrain
        {
            get
            {
                bool result = true;
                if (Access != null)
                {
                    if (Access.Occupied)
                    {
                        result = false;
                    }
                }
                if (RouteSettingAllowed)
                {
                    result = false;
                }
                if (ExpectingTrain)
                {
                    result = false;
                }
                if (Spawn != null)
                {
                    // The neighbour name is title-cased the same way in CallUserToOfferTrain, so
                    // the IsCalling check matches the origin used when calling.
                    string origin = StringHelper.TitleCase(simulation.NeighbourName(Spawn.Description));
                    if (simulation.commSystem.IsCalling(origin))
                    {
                        result = false;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Checks only access occupancy, a looser test than CanOfferTrain.
        /// </summary>
        public bool CanAcceptTrain
        {
            get
            {
                bool result = true;
                if (Access != null)
                {
                    if (Access.Occupied)
                    {
                        result = false;
                    }
                }

                return result;
            }
        }

        public List<Track> Contents
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// True as soon as one track has catenary and is neither reserved nor occupied. An empty
        /// stack gives false.
        /// </summary>
        public bool HasCatenaryTrackAvailable
        {
            get
            {
                bool atLeastOne = false;
                for (int i = 0; i < Count; i++)
                {
                    Track track = this[i];
                    if (track.HasCatenary && !track.IsReserved && !track.Occupied)
                    {
                        atLeastOne = true;
                        break;
                    }
                }
                return atLeastOne;
            }
        }

        public bool HasCatenary
        {
            get
            {
                bool atLeastOne = false;
                for (int i = 0; i < Count; i++)
                {
                    Track track = this[i];
                    if (track.HasCatenary)
                    {
                        atLeastOne = true;
                        break;
                    }
                }
                return atLeastOne;
            }
        }

        public bool HasTrackAvailable
        {
            get
            {
                bool atLeastOne = false;
                for (int i = 0; i < Count; i++)
                {
                    Track track = this[i];
                    if (!track.IsReserved && !track.Occupied)
                    {
                        atLeastOne = true;
                        break;
                    }
                }
                return atLeastOne;
            }
        }

        /// <summary>
        /// Returns an index into this list, or -1 when no suitable track is free. Callers must
        /// check for -1 before indexing.
        /// </summary>
        public int GetTrack(bool NeedsCatenary)
        {
            int selectedTrack;
            if (NeedsCatenary)
            {
                selectedTrack = GetAvailableCatenaryTrack();
            }
            else
            {
                selectedTrack = GetAvailableTrack();
            }
            return selectedTrack;
        }

        /// <summary>
        /// Scans upward from index 0 within the catenary tracks only. With 4 tracks and
        /// catenaryCount 2, catenary requests take index 0, then 1, then get -1.
        /// </summary>
        private int GetAvailableCatenaryTrack()
        {
            int selectedTrack = -1;
            for (int i = 0; i < CatenaryCount; i++)
            {
                if (!this[i].Occupied && !this[i].IsReserved)
                {
                    selectedTrack = i;
                    break;
                }
            }
            return selectedTrack;
        }

        /// <summary>
        /// Scans downward from the last index. Non-catenary trains therefore fill high,
        /// catenary-free tracks first: with 4 tracks and catenaryCount 2, the order is 3, 2, 1, 0.
        /// </summary>
        private int GetAvailableTrack()
        {
            int selectedTrack = -1;
            for (int i = Count - 1; i >= 0; i--)
            {
                if (!this[i].Occupied && !this[i].IsReserved)
                {
                    selectedTrack = i;
                    break;
                }
            }
            return selectedTrack;
        }

        /// <summary>
        /// Matches on Guid rather than reference, and returns null when no stack track is reserved
        /// for the consist.
        /// </summary>
        internal Track AllocatedTrack(Consist consist)
        {
            Track track = Find((Track t) => { return t.Reserved != null && t.Reserved.Guid == consist.Guid; });
            return track;
        }

        /// <summary>
        /// For manned stacks, calls the neighbour's manager and offers the other waiting trains as
        /// alternatives. For unmanned stacks, the call is placed from the track the consist is on.
        /// The consist travels as the conversation Tag so the result handlers can find it.
        /// </summary>
        private void CallUserToOfferTrain(Consist consist)
        {
            if (PersonnelType != ManagerType.Unmanned)
            {
                string origin = simulation.NeighbourName(Spawn.Description);
                origin = StringHelper.TitleCase(origin);
                
                string serviceTerm = this.ManagerTitle + " " + origin;

                CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.StackArrival, serviceTerm, serviceTerm, Simulation);
                conversation.macros = new Dictionary<string, string>();
                conversation.macros.Add("THISBOX", simulation.ThisBox);
                conversation.macros.Add("STACKDISPATCHER", serviceTerm);
                conversation.macros.Add("TRAIN", consist.ID);
                conversation.macros.Add("TRACK", Access.FriendlyName);
                // Alternatives are what make the AllowAlternative result possible in
                // c_OnResultSenderTag.
                conversation.AltTrains.AddRange(OtherTrains(consist));

                conversation.Tag = consist;

                conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(c_OnResultSenderTag);
                conversation.Call(origin, CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
            }
            else
            {
                string origin = simulation.NeighbourName(Spawn.Description);
                origin = StringHelper.TitleCase(origin);

                string serviceTerm = consist.ID;

                CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.StackArrivalUnmanned, serviceTerm, serviceTerm, Simulation);
                conversation.macros = new Dictionary<string, string>();
                conversation.macros.Add("THISBOX", simulation.ThisBox);
                conversation.macros.Add("TRAIN", consist.ID);
                conversation.macros.Add("STACK", origin);
                conversation.Tag = consist;

                conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(unmannedTrainCall);
                // The call starts from the consist's last track description on the Track
                // transceiver, so the train itself appears as the caller.
                conversation.Call(consist.On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
            }
        }

        /// <summary>
        /// Handles results of unmanned calls. Indeterminate re-queues the consist with a short
        /// retry, Deny re-queues it with a longer one, and Allow reserves the access track and
        /// completes the offer.
        /// </summary>
        void unmannedTrainCall(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                TryAddTrain((Consist)conversation.Tag);
                TimeToTryOffer = Simulation.FutureMinutes(0.5, 1.0);
            }
            if (result == CommConversation.CommResult.Allow)
            {
                ((Consist)conversation.Tag).WaitingOnStack = false;
                Access.Reserved = conversation.SelectedTrain;
                CompleteOffering((Consist)conversation.Tag);
            }
            if (result == CommConversation.CommResult.Deny)
            {
                TryAddTrain((Consist)conversation.Tag);
                TimeToTryOffer = Simulation.FutureMinutes(5, 8);
            }
        }

        /// <summary>
        /// Collects other consists stopped on this stack's tracks, flagged as waiting, and facing
        /// the spawn direction. These are the trains the player may take instead.
        /// </summary>
        private List<Consist> OtherTrains(Consist consist)
        {
            List<Consist> others = new List<Consist>();
            Consist[] consists = this.simulation.consistList.ToArray();
            foreach (Consist test in consists)
            {
                if (test != consist)
                {
                    if (test.WaitingOnStack == true && test.Speed == 0)
                    {
                        if (this.Contains(test.On.Last))
                        {
                            if (DirectionCorrect(test.CurrentDirection, Spawn.SpawnDirection))
                            {
                                others.Add(test);
                            }
                        }
                    }
                }
            }
            return others;
        }

        /// <summary>
        /// Compares values of two different Direction enums. Only Left/Left or Right/Right match;
        /// Neutral never does.
        /// </summary>
        private static bool DirectionCorrect(RenviRen.Vehicles.Direction direction, Direction direction_2)
        {
            return (direction == RenviRen.Vehicles.Direction.Left && direction_2 == Direction.Left) ||
                (direction == RenviRen.Vehicles.Direction.Right && direction_2 == Direction.Right);
        }

        /// <summary>
        /// Handles results of manned calls. It works like unmannedTrainCall and adds
        /// AllowAlternative, so the checks run in sequence and any branches whose result matches
        /// all run.
        /// </summary>
        void c_OnResultSenderTag(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            {
                if (result == CommConversation.CommResult.Indeterminate)
                {
                    TryAddTrain((Consist)conversation.Tag);
                    TimeToTryOffer = Simulation.FutureMinutes(0.5, 1.0);
                }
                if (result == CommConversation.CommResult.Allow)
                {
                    ((Consist)conversation.Tag).WaitingOnStack = false;
                    Access.Reserved = conversation.SelectedTrain;
                    CompleteOffering((Consist)conversation.Tag);

                }
                if (result == CommConversation.CommResult.Deny)
                {
                    TryAddTrain((Consist)conversation.Tag);
                    TimeToTryOffer = Simulation.FutureMinutes(5, 8);
                }
                // The player took a different train, so the offered consist goes back into the
                // queue, and the chosen one reserves the access track and completes instead.
                if (result == CommConversation.CommResult.AllowAlternative)
                {
                    TryAddTrain((Consist)conversation.Tag);
                    conversation.SelectedTrain.WaitingOnStack = false;
                    Access.Reserved = conversation.SelectedTrain;
                    CompleteOffering(conversation.SelectedTrain);
                }
            }
        }

        /// <summary>
        /// Guards against duplicate queue entries for the same consist instance.
        /// </summary>
        private void TryAddTrain(Consist consist)
        {
            if (!WaitingToBeOffered(consist))
            {
                ToOffer.Add(new SpawnStack.Offer(consist));
            }
        }

        /// <summary>
        /// ExpectingTrain makes CanOfferTrain fail until the train reaches the access track or is
        /// cancelled. Only the first queue entry for the consist is removed.
        /// </summary>
        public void CompleteOffering(Consist consist)
        {
            ExpectingTrain = true;

            for (int i = 0; i < ToOffer.Count; i++)
            {
                if (ToOffer[i].consist == consist)
                {
                    ToOffer.RemoveAt(i);
                    break;
                }
            }

            if (RestrictIncoming)
            {
                // Arms the direction-flag step 10000–15000 ms ahead, which also releases the held
                // access signal in timer_OnTick.
                TimeToSetDirFlag = simulation.timer.Now.AddMilliseconds(simulation.RandomProvider.Next(10000, 15000));
            }
            // With nothing left to offer, the retry timer is disarmed.
            if (ToOffer.Count == 0)
            {
                TimeToTryOffer = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Returns the first unoccupied stack track's reserving consist whose last track is neither
        /// Spawn nor Access, or null if there is none.
        /// </summary>
        internal Consist GetAcceptedTrain()
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Reserved != null && !this[i].Occupied)
                {
                    if (this[i].Reserved.On.Last != Spawn && this[i].Reserved.On.Last != Access)
                    {
                        return this[i].Reserved;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Clears only the first stack track reserved by the consist, and clears ExpectingTrain
        /// only when such a track is found. The access-track reservation is cleared separately.
        /// </summary>
        internal void CancelTrain(Consist toCancel)
        {
            if (toCancel != null)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Reserved == toCancel)
                    {
                        this[i].Reserved = null;
                        ExpectingTrain = false;
                        break;
                    }
                }
                if (Access.Reserved == toCancel)
                {
                    Access.Reserved = null;
                }
            }
        }

        /// <summary>
        /// Skips entries already being offered and keeps queue order.
        /// </summary>
        internal List<Consist> GetWaitingTrains()
        {
            List<Consist> consists = new List<Consist>();
            for (int i = 0; i < ToOffer.Count; i++)
            {
                if (!ToOffer[i].Offering)
                {
                    consists.Add(ToOffer[i].consist);
                }
            }
            return consists;
        }

        /// <summary>
        /// Has an effect only while a train is expected. It arms the route-opening step 30–60
        /// seconds ahead.
        /// </summary>
        internal void Cooperate()
        {
            if (ExpectingTrain)
            {
                TimeToSetRoute = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(TIME_TO_ALLOW_ROUTE, 60));
            }
        }

        /// <summary>
        /// Stores timers, flags and the queue under this stack's Name, which Load uses to find the
        /// entry again.
        /// </summary>
        internal void Save(SimLoadSave saveObj)
        {
            SimLoadSave.StackData data = new SimLoadSave.StackData();
            data.expectingTrain = expectingTrain;
            data.helpers = helpers;
            data.timeToAllowRoute = timeToAllowRoute;
            data.timeToSetDirFlag = timeToSetDirFlag;
            data.timeToSetRoute = timeToSetRoute;
            data.timeToTryOffer = timeToTryOffer;
            data.name = name;
            data.routeSettingAllowed = routeSettingAllowed;
            // -1 marks that no cooperation button exists; Load casts it back only when a button is
            // present.
            if (button != null)
            {
                data.coopButtonState = (int)button.ButtonState;
            }
            else
            {
                data.coopButtonState = -1;
            }
            data.offered = new List<SimLoadSave.OfferedTrains>();
            foreach (Offer o in toOffer)
            {
                // Terminated consists are left out, so they are not restored into the queue.
                if (o.consist.Terminated == false )
                {
                    SimLoadSave.OfferedTrains offerData = new SimLoadSave.OfferedTrains();
                    offerData.consist = o.consist.Guid.ToString();
                    offerData.offered = o.Offering;
                    data.offered.Add(offerData);
                }
            }
            saveObj.stackData.Add(data);
        }

        /// <summary>
        /// Finds saved data by Name. Queued consists are looked up by their saved Guid string, and
        /// those no longer present are skipped. Entries are appended to the current queue.
        /// </summary>
        internal void Load(SimLoadSave saveObj)
        {
            SimLoadSave.StackData data = saveObj.stackData.Find((SimLoadSave.StackData sData) => { return  (sData.name == name);});

            expectingTrain = data.expectingTrain;
            helpers = data.helpers;
            timeToAllowRoute = data.timeToAllowRoute;
            timeToSetDirFlag = data.timeToSetDirFlag;
            timeToSetRoute = data.timeToSetRoute;
            timeToTryOffer = data.timeToTryOffer;
            routeSettingAllowed = data.routeSettingAllowed;
            if (button != null)
            {
                Button.ButtonState = (CoopButton.State)data.coopButtonState;
            }


            foreach (SimLoadSave.OfferedTrains offerData in data.offered)
            {
                Consist consistToOffer;
                consistToOffer = simulation.consistList.WithID(offerData.consist);
                if (consistToOffer != null)
                {
                    SpawnStack.Offer o = new Offer(consistToOffer);
                    o.Offering = offerData.offered;
                    toOffer.Add(o);
                }
            }
        }

        /// <summary>
        /// Attaches the result handler that matches the conversation type. Conversations not
        /// started by CallUserToOfferTrain can then still deliver Allow, Deny and the other results
        /// to this stack.
        /// </summary>
        internal void ConnectConversation(CommConversation conversation, string resultType)
        {
            if (conversation.Type == CommConversation.ConversationType.StackArrival)
            {
                conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(c_OnResultSenderTag);
            }
            if (conversation.Type == CommConversation.ConversationType.StackArrivalUnmanned)
            {
                conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(unmannedTrainCall);
            }
        }
    }
}
