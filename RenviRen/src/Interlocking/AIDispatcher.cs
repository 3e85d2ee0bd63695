/*
 * Runs an automated dispatcher for one area of track. It watches area tracks that carry a train
 * with routing data and queues a route action for each automated stop signal ahead of such a
 * train. On each Update it moves those actions toward setting a route through Interlocking, and an
 * action may wait for its timing, priority, a clear target or a permission call. Calls go out one
 * at a time through the simulation's comm system, and their results feed back into the actions.
 * Lists of train IDs to hold back, stop or run early steer each action's status, and the state can
 * be saved and restored by ID.
 */
using System;
using System.Collections.Generic;
using RenviRen.Simulation;
using RenviRen.Infrastructure;
using RenviRen.UI.Buttons;
using RenviRen.Vehicles;
using RenviRen.Comm;

namespace RenviRen.Interlocking
{
    /// <summary>
    /// Update must be called repeatedly by the simulation loop. All timing compares against
    /// simulation.timer.Now, so nothing advances between calls.
    /// </summary>
    public class AIDispatcher
    {
        /// <summary>
        /// Tracks in this list are skipped as route targets by all three end-button searches, and
        /// they make due actions wait. DisableTrack keeps the list free of duplicates.
        /// </summary>
        List<Track> DisabledTracks = new List<Track>();
        private List<AI_RouteAction> toDoList;
        /// <summary>
        /// Starting with an empty delegate means Invoke always has a target, even when nobody has
        /// subscribed.
        /// </summary>
        OnNeighbourDispatchUpdate dispatchUpdate = delegate { };
        public event OnNeighbourDispatchUpdate onDispatchUpdate
        {
            // Synchronized takes a lock on the instance, so concurrent adds and removes cannot
            // lose a handler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { dispatchUpdate += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { dispatchUpdate -= value; }
        }
        /// <summary>
        /// These three ID lists are also created lazily and replaced by Load. DoCleanup prunes the
        /// IDs of trains that no longer exist in the simulation.
        /// </summary>
        private List<string> trainsToBeHeldBack;
        private List<string> trainsToBeStopped;
        private List<string> trainsThatCanRunEarly;
        private Sim simulation;
        /// <summary>
        /// A unique ID for this Dispatcher
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// A name for this dispatcher
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// A list of all first tracks in a this area
        /// </summary>
        public List<Track> GatewayTracks { get; set; }
        /// <summary>
        /// A list of all tracks which are inaccesable to other users
        /// </summary>
        public List<Track> Tracks { get; set; }
        /// <summary>
        /// A list of all last tracks in this area
        /// </summary>
        public List<AIDispatcherTrack> ConnectingTracks { get; set; }
        /// <summary>
        /// A todo list of what the autonomous robot should process
        /// </summary>
        public List<AI_RouteAction> ToDoList { get { return toDoList ?? (toDoList = new List<AI_RouteAction>()); } }
        /// <summary>
        /// A lis of all the trains which must be held back
        /// </summary>
        public List<string> TrainsToBeHeldBack { get { return trainsToBeHeldBack ?? (trainsToBeHeldBack = new List<string>()); } }
        /// <summary>
        /// A list of all the trains which must be stopped
        /// </summary>
        public List<string> TrainsToBeStopped { get { return trainsToBeStopped ?? (trainsToBeStopped = new List<string>()); } }
        /// <summary>
        /// A list of all trains which are allowed to run early if on time.
        /// </summary>
        public List<string> TrainsThatCanRunEarly { get { return trainsThatCanRunEarly ?? (trainsThatCanRunEarly = new List<string>()); } }
        /// <summary>
        /// Creates a new AIDispatcher instance
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="Name"></param>
        /// <param name="simulation"></param>
        public AIDispatcher(string ID, string Name, Sim simulation)
        {
            // Starts with empty track lists; signals are only subscribed as tracks are added
            // through the Add methods.
            this.ID = ID;
            this.Name = Name;
            this.simulation = simulation;

            GatewayTracks = new List<Track>();
            Tracks = new List<Track>();
            ConnectingTracks = new List<AIDispatcherTrack>();
        }
        /// <summary>
        /// Adds the specified track as a gateway track
        /// </summary>
        /// <param name="track"></param>
        public void AddGateway(Track track)
        {
            // A gateway is also a normal area track, so its signals are subscribed through
            // AddTrack. PrepareForRouting gives HoldingBack status only to signals whose start
            // track is a gateway.
            GatewayTracks.Add(track);
            AddTrack(track);
        }
        /// <summary>
        /// Adds the specified track as a connecting track
        /// </summary>
        /// <param name="track"></param>
        public void AddConnecting(Track track)
        {
            // The wrapper carries per-track flags such as DoNotSendTrains and AlternativeTrack,
            // which CheckForAlternative and IsDoNotSendTrainsSet read.
            ConnectingTracks.Add(new AIDispatcherTrack(track));
            AddTrack(track);
        }
        /// <summary>
        /// Adds track to Tracks
        /// </summary>
        /// <param name="track"></param>
        public void AddTrack(Track track)
        {
            // Both end signals are subscribed, so aspect changes in either direction reach the
            // matching actions.
            Tracks.Add(track);
            SubscribeToSignal(track.LeftSignal);
            SubscribeToSignal(track.RightSignal);
        }

        private void SubscribeToSignal(Signal signal)
        {
            // A track without a signal on one side has null there, and that side is skipped.
            if (signal != null)
                signal.onLogAspectChange += new LogAspectChange(signal_AspectChange);
        }

        /// <summary>
        /// Aspect changes only matter for signals that already carry a route. Activated moves
        /// matching actions to RouteStanding, and Proceed moves them to SignalCleared. Every action
        /// whose StartSignal is this signal is updated, and listeners are told once at the end if
        /// anything changed.
        /// </summary>
        void signal_AspectChange(Signal signal, Signal.VisualAspect aspect)
        {
            bool doupdate = false;
            if (signal.AttachedRoute != null)
            {
                if (aspect == Signal.VisualAspect.Activated)
                {
                    foreach (AI_RouteAction action in ToDoList)
                    {
                        if (action.StartSignal == signal)
                        {
                            action.Status = AI_RouteAction.ActionStatus.RouteStanding;
                            doupdate = true;
                        }
                    }
                }
                else if (aspect == Signal.VisualAspect.Proceed)
                {
                    foreach (AI_RouteAction action in ToDoList)
                    {
                        if (action.StartSignal == signal)
                        {
                            action.Status = AI_RouteAction.ActionStatus.SignalCleared;
                            doupdate = true;
                        }
                    }
                }
            }
            if (doupdate)
                dispatchUpdate.Invoke(this);
        }
        /// <summary>
        /// Updates logic for the robot
        /// </summary>
        public void Update()
        {
            // A track whose RouteHelper has a non-empty train ID holds routing data for a train.
            // The signal facing that train's direction is the candidate for automated routing.
            foreach (Track track in Tracks)
            {
                if (track.RouteHelper.TrainID != string.Empty)
                {
                    Signal signal = track.Signal(track.RouteHelper.Direction);
                    // An action is prepared only under all of these conditions: the signal is
                    // automated, at stop and not activated; it has no route; no pending action
                    // exists for this train; and its first track is free. The IsWaitingToDo check
                    // keeps repeated Updates from queueing duplicates.
                    if (signal != null && signal.IsAutomated && signal.IsStop && !signal.IsActivated && signal.AttachedRoute == null && !IsWaitingToDo(signal, track.RouteHelper.TrainID) && signal.FirstTrack != null && !signal.FirstTrack.Occupied)
                            PrepareForRouting(signal, track.RouteHelper);
                }
            }
            // The order is: queue new actions, advance due actions, run the call schedule, cancel
            // stale calls, then prune the ID lists.
            DoActions();
            // MinValue means no call round is planned, so a new round time is taken from
            // FutureMinutes(0.8, 2.0).
            if (TimeToDoCalls == DateTime.MinValue)
                TimeToDoCalls = simulation.FutureMinutes(0.8, 2.0);
            if (TimeToDoCalls < simulation.timer.Now)
                DoCalls();
            KillOldCalls();
            DoCleanup();
        }

        /// <summary>
        /// Runs only while a call is under way, that is, while TimeToDoCalls is MaxValue. A
        /// Call-type action whose call started more than 120 seconds ago is cancelled through the
        /// comm system. On success the action needs nothing more, and its start time moves to
        /// MaxValue so the elapsed time turns negative and it is not matched again. The schedule is
        /// then reset so Update plans a new round.
        /// </summary>
        private void KillOldCalls()
        {
            if (TimeToDoCalls == DateTime.MaxValue)
            {
                foreach (AI_RouteAction action in ToDoList)
                {
                    TimeSpan ts = simulation.timer.Now - action.TimeCallStarted;
                    if (ts.TotalSeconds > 120 && action.HandleType == Signal.AutoHandler.HandleType.Call)
                    {
                        if (simulation.commSystem.CancelLocationCall(ID))
                        {
                            action.NoFurtherActionNeeded = true;
                            action.TimeCallStarted = DateTime.MaxValue;
                            TimeToDoCalls = DateTime.MinValue;
                        }
                    }
                }
            }				
        }

        #region cleanup
        /// <summary>
        /// Time for next check of all the stopped trains
        /// </summary>
        DateTime TimeToClean { get; set; }
        /// <summary>
        /// TimeToClean starts at default(DateTime), which is earlier than any timer value, so the
        /// first Update cleans at once. After that, cleaning recurs at times from
        /// FutureMinutes(5.0, 10.0).
        /// </summary>
        private void DoCleanup()
        {
            if (TimeToClean < simulation.timer.Now)
            {
                TimeToClean = simulation.FutureMinutes(5.0, 10.0);
                CleanList(TrainsThatCanRunEarly);
                CleanList(TrainsToBeStopped);
                CleanList(TrainsToBeHeldBack);
            }
        }

        /// <summary>
        /// Removes IDs that have no matching consist. The index advances only when nothing is
        /// removed, because RemoveAt shifts the next entry into the current slot.
        /// </summary>
        private void CleanList(List<string> list)
        {
            int i = 0;
            while (i < list.Count)
            {
                if (simulation.consistList.WithTrainID(list[i]) == null)
                    list.RemoveAt(i);
                else
                    i++;
            }
        }
        #endregion
        #region Routing stuff
        /// <summary>
        /// Builds at most one action for this train at this signal. It tries the train's own path
        /// first, then the signal's default target, then the other automated targets by priority.
        /// The status overrides run in order, so a later one wins: HoldingBack, then Stopped, then
        /// TooEarly.
        /// </summary>
        private void PrepareForRouting(Signal signal, Track.RoutingHelper routingHelper)
        {
            bool ok = true;
            
            // A route may be attempted up to 180 seconds before the train's ETA. For example, an
            // ETA of 300 gives an earliest time of Now plus 120 seconds, while an ETA of 150
            // leaves it at Now.
            DateTime earliestTime = simulation.timer.Now;
            if (routingHelper.ETA > 180)
                earliestTime = simulation.timer.Now.AddSeconds(routingHelper.ETA - 180);
            EndButton endbutton = null;
            Track target = null;
            AI_RouteAction action = null;
            // The handle type stays NoCall unless a finder locates an automated route entry for
            // the chosen target.
            Signal.AutoHandler.HandleType handleType = Signal.AutoHandler.HandleType.NoCall; ;

            if (ok)
            {
                if (IFoundAPathEndButton(routingHelper, signal, out endbutton, out target, ref handleType))
                    action = new AI_RouteAction(this, signal, endbutton, target, routingHelper.TrainGuid, routingHelper.Priority, handleType);
                else if (ICanSetDefaultEndButton(signal, out endbutton, out target, ref handleType))
                    action = new AI_RouteAction(this, signal, endbutton, target, routingHelper.TrainGuid, routingHelper.Priority, handleType);
                else if (ICanSetAlternativeEndButton(signal, out endbutton, out target, ref handleType))
                    action = new AI_RouteAction(this, signal, endbutton, target, routingHelper.TrainGuid, routingHelper.Priority, handleType);
            }

            // Holding back applies only when the signal starts from one of this area's gateway
            // tracks; signals inside the area do not hold the train.
            if (action != null && TrainsToBeHeldBack.Contains(routingHelper.TrainID) && GatewayTracks.Contains(signal.StartTrack))
                action.Status = AI_RouteAction.ActionStatus.HoldingBack;
            if (action != null && TrainsToBeStopped.Contains(routingHelper.TrainID))
                action.Status = AI_RouteAction.ActionStatus.Stopped;
            
            if (action != null)
            {
                // Retargeting happens before the action is queued, so later calls and saves
                // already name the alternative track.
                CheckForAlternative(action);
                action.NextActionTime = earliestTime;
                // Trains in TrainsThatCanRunEarly keep their status even when the earliest time
                // lies ahead. NextActionTime still delays their first attempt, because DoActions
                // waits for it.
                if (action.NextActionTime > simulation.timer.Now && !TrainsThatCanRunEarly.Contains(routingHelper.TrainID))
                    action.Status = AI_RouteAction.ActionStatus.TooEarly;
                AddToDo(action);
            }
        }

        /// <summary>
        /// Each connecting-track entry that matches the current target, has DoNotSendTrains set and
        /// has an alternative points the action at that alternative and looks up a new end button.
        /// The comparison uses the updated target, so a later entry for the alternative can
        /// redirect the action again.
        /// </summary>
        private void CheckForAlternative(AI_RouteAction action)
        {
            foreach (AIDispatcherTrack track in ConnectingTracks)
            {
                if (track.Track == action.TargetTrack && track.DoNotSendTrains && track.AlternativeTrack != null)
                {
                    action.TargetTrack = track.AlternativeTrack;
                    // The lookup key is the target description prefixed with "T" together with the
                    // signal direction. The default and alternative finders use the same key form.
                    string endButtonName = simulation.routeList.network.GetFindFirstEndButton("T" + action.TargetTrack.Description, action.StartSignal.SignalDirection);
                    action.EndSignal = simulation.EndButtonByName(endButtonName);
                    action.IsAltRoute = true;
                }
            }
        }

        /// <summary>
        /// Returns true if any connecting-track entry for this track has DoNotSendTrains set;
        /// DoActions then leaves the action Waiting.
        /// </summary>
        private bool IsDoNotSendTrainsSet(Track track)
        {
            bool result = false;
            foreach (AIDispatcherTrack aiTrack in ConnectingTracks)
            {
                if (aiTrack.Track == track && aiTrack.DoNotSendTrains)
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Keeps the routes from this signal whose last track lies on the train's path and is not
        /// disabled, then takes the first in the order FindMatchingRoutes returned. Without a path
        /// the result is false and the caller moves on to the default target.
        /// </summary>
        private bool IFoundAPathEndButton(Track.RoutingHelper routeHelper, Signal signal, out EndButton endbutton, out Track target, ref Signal.AutoHandler.HandleType handleType)
        {
            endbutton = null;
            target = null;
            Prespawning.Path path = routeHelper.TrainPath;
            if (path != null)
            {
                IList<Route> routelist = simulation.routeList.FindMatchingRoutes(signal);
                List<Route> routesTotry = new List<Route>();
                foreach (Route route in routelist)
                    if (path.ContainsTrack(route.LastTrack) && !DisabledTracks.Contains(route.LastTrack))
                        routesTotry.Add(route);
                
                // With no candidate routes, endbutton stays null and false is returned.
                if (routesTotry.Count > 0)
                {
                    endbutton = routesTotry[0].EndButtonForRoute;
                    target = routesTotry[0].LastTrack;
                    // The handle type comes from the signal's automated entry keyed by the target
                    // description. Without such an entry, the caller's value stays.
                    if (signal.AutomatedRoutes.ContainsKey(target.Description))
                    {
                        Signal.AutoHandler au = signal.AutomatedRoutes[target.Description];
                        handleType = au.Type;
                    }
                }
            }
            return endbutton != null;
        }
        /// <summary>
        /// Checks to see if an alternative route can be set from the given signal
        /// </summary>
        /// <param name="signal"></param>
        /// <param name="endbutton"></param>
        /// <param name="target"></param>
        /// <param name="handleType"></param>
        /// <returns></returns>
        private bool ICanSetAlternativeEndButton(Signal signal, out EndButton endbutton, out Track target, ref Signal.AutoHandler.HandleType handleType)
        {
            bool result = false;
            target = null;
            endbutton = null;
            // Tried only when the signal has more than one automated route. Handlers are visited
            // in AutomatedRoutesSortedPrio order. The first target that is enabled, free and not
            // opposed in direction, and that has a findable end button, wins.
            if (signal.AutomatedRoutes.Count > 1)
            {
                foreach (Signal.AutoHandler autoHandler in signal.AutomatedRoutesSortedPrio)
                {
                    // target keeps the last handler examined even when no button was found;
                    // callers use it only when true is returned.
                    target = autoHandler.Target;
                    if(target != null && signal.IsStop && !signal.IsActivated && !DisabledTracks.Contains(target)&& !target.Occupied && !Consist.IsOpposing(target.CascadeDirection, signal.SignalDirection))
                    {
                        string endButtonName = simulation.routeList.network.GetFindFirstEndButton("T" + target.Description, signal.SignalDirection);
                        EndButton alternateButton = simulation.EndButtonByName(endButtonName);
                        if (alternateButton != null)
                        {
                            handleType = autoHandler.Type;
                            endbutton = alternateButton;
                            break;
                        }
                    }
                }
            }
            if (endbutton != null)
                result = true;
            return result;
        }
        /// <summary>
        /// Checks to see if the defaulttarget can be used as an endbutton for the given signal
        /// </summary>
        /// <param name="signal"></param>
        /// <param name="endbutton"></param>
        /// <param name="target"></param>
        /// <param name="handleType"></param>
        /// <returns></returns>
        private bool ICanSetDefaultEndButton(Signal signal, out EndButton endbutton, out Track target, ref Signal.AutoHandler.HandleType handleType)
        {
            endbutton = null;
            // Unlike the alternative search, this does not test whether the target is occupied or
            // opposed; DoActions checks both before setting the route.
            target = signal.DefaultAutomatedTargetTrack;
            if (target != null && signal.IsStop && !signal.IsActivated && !DisabledTracks.Contains(target))
            {
                string endButtonName = simulation.routeList.network.GetFindFirstEndButton("T" + target.Description, signal.SignalDirection);
                EndButton defaultButton = simulation.EndButtonByName(endButtonName);
                if (defaultButton != null)
                {
                    endbutton = defaultButton;
                    if (signal.AutomatedRoutes.ContainsKey(target.Description))
                    {
                        Signal.AutoHandler au = signal.AutomatedRoutes[target.Description];
                        handleType = au.Type;
                    }
                }
            }
            return endbutton != null;
        }

        /// <summary>
        /// Returns the live list, so changes made by callers affect this dispatcher directly.
        /// </summary>
        internal List<Track> GetDisabledTracks()
        {
            return DisabledTracks;
        }
        /// <summary>
        /// Only connecting tracks are considered, each converted to its Track for the comparison.
        /// </summary>
        internal List<Track> GetEnabledTracks() 
        {
            List<Track> result = new List<Track>();
            foreach (AIDispatcherTrack track in ConnectingTracks)
            {
                if (!DisabledTracks.Contains((Track)track))
                    result.Add((Track)track);
            }
            return result;
        }
        /// <summary>
        /// Removes the track if it is present; a track that is not in the list is ignored.
        /// </summary>
        internal void EnableTrack(Track track)
        {
            DisabledTracks.Remove(track);
        }
        internal void DisableTrack(Track track)
        {
            if (!DisabledTracks.Contains(track))
                DisabledTracks.Add(track);
        }
        #endregion

        #region Communications

        /// <summary>
        /// Places at most one call per round, serving permission calls before courtesy calls, each
        /// in to-do list order. MaxValue is set first so no new round starts and KillOldCalls
        /// watches the call. If nothing was due, the schedule drops back to MinValue and Update
        /// plans the next round.
        /// </summary>
        void DoCalls()
        {
            TimeToDoCalls = DateTime.MaxValue;
            bool doneCalls = false;
            DateTime now = simulation.timer.Now;
            foreach (AI_RouteAction action in ToDoList)
                if (action.TimeToCallForPermission < now)
                {
                    doneCalls = true;
                    DoPermissionCall(action);
                    break;
                }
            if (!doneCalls)
                foreach (AI_RouteAction action in ToDoList)
                    if (action.TimeToCallCourtesy < now)
                    {
                        doneCalls = true;
                        DoCourtesyCall(action);
                        break;
                    }
            if (!doneCalls)
                TimeToDoCalls = DateTime.MinValue;
        }

        /// <summary>
        /// Prefixes Name with the localised word for dispatcher; it is used as both parties' title
        /// in conversations.
        /// </summary>
        internal string DispatcherTitle
        {
            get
            {
                return simulation.Loc.Get(0,"Dispatcher") + " " + Name;
            }
        }

        /// <summary>
        /// Clearing TimeToCallCourtesy stops this call from being repeated, and TimeCallStarted
        /// starts KillOldCalls' 120-second limit. The action's UniqueID goes in the tag so
        /// CourtesyResult can find the action again.
        /// </summary>
        private void DoCourtesyCall(AI_RouteAction action)
        {
            action.TimeToCallCourtesy = DateTime.MaxValue;
            action.TimeCallStarted = simulation.timer.Now;
            CommConversation convo = new CommConversation(this, CommConversation.ConversationType.AIDispatcherNotifiesArrivingTrain, DispatcherTitle, DispatcherTitle, simulation);
            convo.SetMacro("THISBOX", simulation.ThisBox);
            convo.SetMacro("NAME", DispatcherTitle);
            convo.SetMacro("TRAIN", action.Train.ID);
            convo.SetMacro("TRACK", action.TargetTrack.FriendlyName);
            convo.Tag = action.UniqueID;
            convo.OnResultSenderTag += CourtesyResult;
            simulation.commSystem.Connect(ID, CommSystem.Transceivers.Dispatcher, convo);
        }

        /// <summary>
        /// Ack ends the action's work and lets Update plan a new round. Indeterminate retries the
        /// round with a time from FutureSeconds(3, 8). Other results leave the schedule unchanged.
        /// </summary>
        void CourtesyResult(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Ack)
            {
                AI_RouteAction action = GetActionByUniqueID(tag as string);
                if (action != null)
                    action.NoFurtherActionNeeded = true;
                TimeToDoCalls = DateTime.MinValue;
            }
            else if (result == CommConversation.CommResult.Indeterminate)
                TimeToDoCalls = simulation.FutureSeconds(3, 8);
        }

        /// <summary>
        /// Returns null when no action has that ID, for example after DoActions has removed it.
        /// </summary>
        AI_RouteAction GetActionByUniqueID(string id)
        {
            return ToDoList.Find(delegate(AI_RouteAction a) { return a.UniqueID == id; });
        }

        /// <summary>
        /// Same setup as DoCourtesyCall, but with the permission conversation type and
        /// PermissionResult as the handler.
        /// </summary>
        private void DoPermissionCall(AI_RouteAction action)
        {
            action.TimeToCallForPermission = DateTime.MaxValue;
            action.TimeCallStarted = simulation.timer.Now;
            CommConversation convo = new CommConversation(this, CommConversation.ConversationType.AIDispatcherRequestsPermission, DispatcherTitle, DispatcherTitle, simulation);
            convo.SetMacro("THISBOX", simulation.ThisBox);
            convo.SetMacro("NAME", DispatcherTitle);
            convo.SetMacro("TRAIN", action.Train.ID);
            convo.SetMacro("TRACK", action.TargetTrack.FriendlyName);
            convo.Tag = action.UniqueID;
            convo.OnResultSenderTag += PermissionResult;
            simulation.commSystem.Connect(ID, CommSystem.Transceivers.Dispatcher, convo);
        }



        /// <summary>
        /// Ack grants permission and lets the route be tried soon, at a time from FutureSeconds(5,
        /// 10). Deny postpones the route attempt to a time from FutureMinutes(1.0, 3.0) and
        /// schedules another permission call from FutureMinutes(5, 8). If the action is gone, only
        /// the call schedule is reset or retried.
        /// </summary>
        void PermissionResult(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            AI_RouteAction action = GetActionByUniqueID(tag as string); 
            if (action != null)
            {
                if (result == CommConversation.CommResult.Ack)
                {
                    action.HasPermission = true;
                    action.NextActionTime = simulation.FutureSeconds(5, 10);
                    TimeToDoCalls = DateTime.MinValue;
                }
                else if (result == CommConversation.CommResult.Deny)
                {
                    action.NextActionTime = simulation.FutureMinutes(1.0,3.0);
                    action.TimeToCallForPermission = simulation.FutureMinutes(5, 8);
                    TimeToDoCalls = DateTime.MinValue;
                }
                else if (result == CommConversation.CommResult.Indeterminate)
                    TimeToDoCalls = simulation.FutureSeconds(3, 8);
            }
            else if (result == CommConversation.CommResult.Ack || result == CommConversation.CommResult.Deny)
                TimeToDoCalls = DateTime.MinValue;
            else if (result == CommConversation.CommResult.Indeterminate)
                TimeToDoCalls = simulation.FutureSeconds(3, 8);
        }
        /// <summary>
        /// This is the shared call schedule. MinValue means no round is planned, and Update then
        /// plans one. MaxValue means a call is under way and blocks rounds until a result handler
        /// or KillOldCalls resets it. Any other value is when the next round runs.
        /// </summary>
        public DateTime TimeToDoCalls { get; set; }
        #endregion
        #region Load Save
        /// <summary>
        /// The ID lists are copied, so later changes do not alter the saved data. Load matches the
        /// record back by ID.
        /// </summary>
        public void Save(Serialization.SimLoadSave saveObj)
        {
            Serialization.SimLoadSave.AIDispatcherData data = new Serialization.SimLoadSave.AIDispatcherData();
            data.ID = ID;
            data.TimeToDoCalls = TimeToDoCalls;
            data.ToDoList = Save(ToDoList);
            data.TrainsThatCanRunEarly = new List<string>(TrainsThatCanRunEarly);
            data.TrainsToBeHeldBack = new List<string>(TrainsToBeHeldBack);
            data.TrainsToBeStopped = new List<string>(TrainsToBeStopped);
            data.ConnectingTracks = Save(ConnectingTracks);
            saveObj.aiDispatcherData.Add(data);
        }

        List<Serialization.SimLoadSave.AIDispatcherTrackData> Save(List<AIDispatcherTrack> aiDispatcherTrackItems)
        {
            List<Serialization.SimLoadSave.AIDispatcherTrackData> list = new List<Serialization.SimLoadSave.AIDispatcherTrackData>();
            foreach (AIDispatcherTrack item in aiDispatcherTrackItems)
                list.Add(item.Save());
            return list;
        }


        private static List<Serialization.SimLoadSave.AI_RouteActionData> Save(List<AI_RouteAction> ToDoList)
        {
            List<Serialization.SimLoadSave.AI_RouteActionData> list = new List<Serialization.SimLoadSave.AI_RouteActionData>();
            foreach (AI_RouteAction action in ToDoList)
                list.Add(action.Save());
            return list;
        }

        public void Load(Serialization.SimLoadSave saveObj, Simulation.Sim simulation)
        {
            // Finds this dispatcher's record by ID. The loaded lists are assigned directly, and
            // ConnectingTracks replaces the entries created by AddConnecting.
            Serialization.SimLoadSave.AIDispatcherData data = saveObj.aiDispatcherData.Find(delegate(Serialization.SimLoadSave.AIDispatcherData d) { return d.ID == ID; });
            TimeToDoCalls = data.TimeToDoCalls;
            toDoList = Load(data.ToDoList, simulation);
            ConnectingTracks = Load(data.ConnectingTracks, simulation);
            trainsThatCanRunEarly = data.TrainsThatCanRunEarly;
            trainsToBeHeldBack = data.TrainsToBeHeldBack;
            trainsToBeStopped = data.TrainsToBeStopped;
        }

        /// <summary>
        /// A null list loads as an empty list.
        /// </summary>
        private List<AIDispatcherTrack> Load(List<Serialization.SimLoadSave.AIDispatcherTrackData> list, Sim simulation)
        {
            List<AIDispatcherTrack> result = new List<AIDispatcherTrack>();
            if (list != null)
                foreach (Serialization.SimLoadSave.AIDispatcherTrackData data in list )
                    result.Add(new AIDispatcherTrack(data, simulation));
            return result;
        }

        private static List<AI_RouteAction> Load(List<Serialization.SimLoadSave.AI_RouteActionData> list, Simulation.Sim simulation)
        {
            List<AI_RouteAction> result = new List<AI_RouteAction>();
            foreach (Serialization.SimLoadSave.AI_RouteActionData data in list)
                result.Add(new AI_RouteAction(data, simulation));
            return result;
        }
        /// <summary>
        /// The enum's numeric value serves as the localisation key.
        /// </summary>
        public string LocalisedActionStatus(AI_RouteAction.ActionStatus status)
        {
            return simulation.Loc.Get((uint)status);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns true when a non-completed action already exists for this signal and train. As a
        /// side effect, any action whose train is gone is marked Completed.
        /// </summary>
        private bool IsWaitingToDo(Signal signal, string trainID)
        {
            bool result = false;
            foreach (AI_RouteAction com in ToDoList)
            {
                if (com.Train == null)
                    com.Status = AI_RouteAction.ActionStatus.Completed;
                else
                {
                if (com.StartSignal == signal && com.Train.ID == trainID && com.Status != AI_RouteAction.ActionStatus.Completed)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Listeners are told of every addition.
        /// </summary>
        private void AddToDo(AI_RouteAction action)
        {
            ToDoList.Add(action);
            dispatchUpdate.Invoke(this);
        }

        /// <summary>
        /// Advances each action whose NextActionTime has come, and removes actions whose train is
        /// gone. An active action sets its route only when all of these hold: the signal is free;
        /// the target is clear, unopposed and enabled; the target is not flagged DoNotSendTrains;
        /// and the priority check passes. Otherwise the action gets a status and is retried later.
        /// An action that needs nothing more becomes Completed once its signal's route is released,
        /// and it is removed on the next due pass. Removal waits until after the loop because a
        /// List cannot change during foreach.
        /// </summary>
        private void DoActions()
        {
            bool doupdate = false;
            List<AI_RouteAction> doRemoval = new List<AI_RouteAction>();
            foreach (AI_RouteAction action in ToDoList)
            {
                if (action.NextActionTime <= simulation.timer.Now)
                {
                    if (action.Train == null)
                        doRemoval.Add(action);
                    else if (!action.NoFurtherActionNeeded)
                    {
                        Signal signal = action.StartSignal;
                        if (action.Train != null && TrainsToBeStopped.Contains(action.Train.ID))
                        {
                            action.Status = AI_RouteAction.ActionStatus.Stopped;
                            doupdate = true;
                            // NextActionTime is not moved, so a stopped action is rechecked on
                            // every Update until its train leaves the stopped list.
                            continue;
                        }
                        if (signal.IsAutomated && signal.IsStop && !signal.IsActivated && signal.AttachedRoute == null)
                        {
                            if (action.Status != AI_RouteAction.ActionStatus.Initiated && action.Status != AI_RouteAction.ActionStatus.WaitingForPermission)
                            {
                                action.Status = AI_RouteAction.ActionStatus.Initiated;
                                doupdate = true;
                            }
                            // A permission call is scheduled only when none is pending;
                            // DoPermissionCall also leaves MaxValue after placing one.
                            if (action.MustWaitOnPermission)
                            {
                                if (action.TimeToCallForPermission == DateTime.MaxValue)
                                {
                                    action.Status = AI_RouteAction.ActionStatus.WaitingForPermission;
                                    action.TimeToCallForPermission = simulation.FutureSeconds(5, 10);
                                    doupdate = true;
                                }
                            }
                            else if (!action.TargetTrack.Occupied && !Consist.IsOpposing(action.TargetTrack.CascadeDirection, action.StartSignal.SignalDirection))
                            {
                                #region If the target is disabled, recheck later
                                // No update is raised and NextActionTime is not moved, so the
                                // action is retried on the next Update.
                                if (DisabledTracks.Contains(action.TargetTrack))
                                {
                                    action.Status = AI_RouteAction.ActionStatus.Waiting;
                                    continue;
                                }
                                #endregion
                                if (IsDoNotSendTrainsSet(action.TargetTrack))
                                {
                                    action.Status = AI_RouteAction.ActionStatus.Waiting;
                                    continue;
                                }
                                else if (PriorityGoodEnough(action))
                                {
                                    action.Status = AI_RouteAction.ActionStatus.RouteCalling;
                                    doupdate = true;
                                    // The signal shows Activated while the route is looked up, and
                                    // it is reset to Normal if no route is found.
                                    signal.SignalAspect = Signal.VisualAspect.Activated;
                                    Interlocking.RouteCheck check;
                                    Route route = simulation.routeList.FindRoute(signal, action.EndSignal, out check);
                                    if (route != null)
                                    {
                                        action.Status = AI_RouteAction.ActionStatus.RouteSetting;
                                        Interlocking.SetRoute(signal.simulation, route);
                                        // Call-type routes schedule a courtesy call from
                                        // FutureSeconds(10, 20); all other types need nothing
                                        // more. Either way, the action is next looked at a time
                                        // from FutureMinutes(2, 2.1).
                                        if (action.HandleType == Signal.AutoHandler.HandleType.Call)
                                            action.TimeToCallCourtesy = simulation.FutureSeconds(10,20);
                                        else
                                            action.NoFurtherActionNeeded = true;
                                        action.NextActionTime = simulation.FutureMinutes(2, 2.1);
                                        continue;
                                    }
                                    else
                                    {
                                        // A direction obstruction is reported as
                                        // CannotComplyDirection and any other obstruction as
                                        // Obstructed. If no route exists at all, the status is
                                        // CannotComply. Every failure counts an attempt and
                                        // retries at a time from FutureMinutes(0.5, 1).
                                        if (RouteList.IsRouteObstructed(check))
                                        {
                                            action.Status = AI_RouteAction.ActionStatus.Obstructed;
                                            if (RouteList.IsRouteObstructedDirection(check))
                                                action.Status = AI_RouteAction.ActionStatus.CannotComplyDirection;
                                        }
                                        else if(!check.routesExist)
                                            action.Status = AI_RouteAction.ActionStatus.CannotComply;
                                        signal.SignalAspect = Signal.VisualAspect.Normal;
                                        action.Attempts++;
                                        action.NextActionTime = simulation.FutureMinutes(0.5, 1);
                                    }
                                }
                            }
                            else
                            {
                                // Reached when the target is occupied or its direction opposes the
                                // signal. The attempt is counted and retried later.
                                action.Status = AI_RouteAction.ActionStatus.WaitingTargetTrackToClear;
                                action.Attempts++;
                                action.NextActionTime = simulation.FutureMinutes(0.5, 1);
                                doupdate = true;
                            }
                        }
                    }
                    else
                    {
                        // Completion waits until the start signal's route is released. The delay
                        // from FutureSeconds(120, 140) keeps the Completed entry in the list until
                        // the next due pass removes it.
                        if (action.StartSignal.AttachedRoute == null)
                        {
                            if (action.Status != AI_RouteAction.ActionStatus.Completed)
                            {
                                action.Status = AI_RouteAction.ActionStatus.Completed;
                                doupdate = true;
                                action.NextActionTime = simulation.FutureSeconds(120, 140);
                            }
                            else
                                doRemoval.Add(action);
                        }
                    }
                }
            }
            while (doRemoval.Count > 0)
            {
                ToDoList.Remove(doRemoval[0]);
                doRemoval.RemoveAt(0);
                doupdate = true;
            }
            if (doupdate)
                dispatchUpdate.Invoke(this);
        }

        /// <summary>
        /// Checks the first entry of the target track's path info. Another train there gives
        /// LowerPriority; this train expected more than 3 minutes from now gives TooEarly. For
        /// example, an ETA 5 minutes ahead gives 5 &gt; 3, so the route waits. Empty path info
        /// passes.
        /// </summary>
        private bool PriorityGoodEnough(AI_RouteAction action)
        {
            bool result = true;
            Consist con = action.Train;
            if (action.TargetTrack.PathInfo.items.Count > 0)
            {
                Track.PathHelperItem helperItem = action.TargetTrack.PathInfo.items[0];
                TimeSpan varTime = helperItem.ETA - simulation.timer.Now;
                if (helperItem.Train != con)
                {
                    result = false;
                    action.Status = AI_RouteAction.ActionStatus.LowerPriority;
                }
                else if(varTime.TotalMinutes > 3)
                {
                    result = false;
                    action.Status = AI_RouteAction.ActionStatus.TooEarly;
                }
            }
            return result;
        }
        #endregion

        public void AddEarlyTrain(string trainID)
        {
            if (!TrainsThatCanRunEarly.Contains(trainID))
                TrainsThatCanRunEarly.Add(trainID);
        }

        /// <summary>
        /// Stopping a train also holds it back and withdraws any permission to run early.
        /// </summary>
        public void AddStoppedTrain(string trainID)
        {
            if (TrainsThatCanRunEarly.Contains(trainID))
                TrainsThatCanRunEarly.Remove(trainID);
            if (!TrainsToBeStopped.Contains(trainID))
                TrainsToBeStopped.Add(trainID);
            if (!TrainsToBeHeldBack.Contains(trainID))
                TrainsToBeHeldBack.Add(trainID);
        }

        /// <summary>
        /// Holding a train back withdraws its permission to run early.
        /// </summary>
        public void AddHeldBackTrain(string trainID)
        {
            if (TrainsThatCanRunEarly.Contains(trainID))
                TrainsThatCanRunEarly.Remove(trainID);
            if (!TrainsToBeHeldBack.Contains(trainID))
                TrainsToBeHeldBack.Add(trainID);
        }
        /// <summary>
        /// Releasing a held-back train also clears its stop. Nothing changes if the train was not
        /// held back.
        /// </summary>
        public void RemoveHeldBackTrain(string trainID)
        {
            if (TrainsToBeHeldBack.Contains(trainID))
            {
                RemoveStoppedTrain(trainID);
                TrainsToBeHeldBack.Remove(trainID);
            }
        }

        /// <summary>
        /// Works like RemoveHeldBackTrain, then allows the train to run early.
        /// </summary>
        public void RemoveHeldBackTrainSendEarly(string trainID)
        {
            if (TrainsToBeHeldBack.Contains(trainID))
            {
                RemoveStoppedTrain(trainID);
                TrainsToBeHeldBack.Remove(trainID);
                AddEarlyTrain(trainID);
            }
        }

        /// <summary>
        /// The train stays in the held-back list, so gateway signals still hold it.
        /// </summary>
        public void RemoveStoppedTrain(string trainID)
        {
            if (TrainsToBeStopped.Contains(trainID))
                TrainsToBeStopped.Remove(trainID);
        }

        /// <summary>
        /// Takes a snapshot of the consist list with ToArray and keeps trains under this dispatcher
        /// that are headed into the area and not yet held back.
        /// </summary>
        public List<Consist> HoldBackableTrains
        {
            get
            {
                List<Consist> result = new List<Consist>();
                foreach (Consist consist in simulation.consistList.ToArray())
                {
                    if (consist.CurrentAIDispatcher == this && !TrainsToBeHeldBack.Contains(consist.ID) && consist.IsHeadedForInsideArea)
                        result.Add(consist);
                }
                return result;
            }
        }

        /// <summary>
        /// Same filter as HoldBackableTrains, but against the stopped list.
        /// </summary>
        public List<Consist> HoldableTrains
        {
            get
            {
                List<Consist> result = new List<Consist>();
                foreach (Consist consist in simulation.consistList.ToArray())
                {
                    if (consist.CurrentAIDispatcher == this && !TrainsToBeStopped.Contains(consist.ID) && consist.IsHeadedForInsideArea)
                        result.Add(consist);
                }
                return result;
            }
        }

        /// <summary>
        /// Trains under this dispatcher that are currently held back, whatever their heading.
        /// </summary>
        public List<Consist> ContinuableTrains
        {
            get
            {
                List<Consist> result = new List<Consist>();
                foreach (Consist consist in simulation.consistList.ToArray())
                {
                    if (consist.CurrentAIDispatcher == this && TrainsToBeHeldBack.Contains(consist.ID))
                        result.Add(consist);
                }
                return result;
            }
        }

        /// <summary>
        /// Trains under this dispatcher that are currently stopped.
        /// </summary>
        public List<Consist> ResumableTrains
        {
            get
            {
                List<Consist> result = new List<Consist>();
                foreach (Consist consist in simulation.consistList.ToArray())
                {
                    if (consist.CurrentAIDispatcher == this && TrainsToBeStopped.Contains(consist.ID))
                        result.Add(consist);
                }
                return result;
            }
        }
    }
}
