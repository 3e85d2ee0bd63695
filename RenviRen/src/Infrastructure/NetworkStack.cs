/*
 * Models a stack of storage tracks at the edge of the signalled network, together with the access
 * tracks that lead into it. Driven by the simulation timer, it sets routes for trains leaving the
 * stack and for trains entering it that were accepted earlier. When the stack is manned, it also
 * places calls to offer waiting trains to the neighbouring box and to complain about trains that
 * arrive unannounced. Other code picks a stack and an access track for an incoming train through
 * ExpectsTrain, MeetsCatenaryReqs and FindBestTrack, then records the choice with
 * RegisterArrivingTrain. State is kept in AcceptedTrains, the per-track authorised end buttons and
 * two call timers, and Save and Load carry all of it through a save file.
 */
using System;
using System.Collections.Generic;

using Common.Helpers;
using RenviRen.UI.Buttons;
using RenviRen.Comm;
using RenviRen.Vehicles;
using RenviRen.Interlocking.RouteSearching;
using Common.UI;
using RenviRen.Interlocking;
using RenviRen.Serialization;
using RenviRen.TimeTable;
using System.Diagnostics;

namespace RenviRen.Infrastructure
{
    public class NetworkStack
    {
        /// <summary>
        /// Safety margin subtracted from a track's Length both when MaxLength is computed and when
        /// FindBestTrack checks whether a train fits.
        /// </summary>
        private const int TRACK_BUFFER = 10;

        private ManagerType manager;

        /// <summary>
        /// Maps a train ID to the track it has been authorised to enter. Update drops the entry
        /// once the train's last occupied track equals it, and a track held here is excluded as a
        /// candidate in FindBestTrack.
        /// </summary>
        public Dictionary<string, Track> AcceptedTrains { get; private set; }

        public List<string> AccessTrackNames
        {
            get
            {
                List<string> list = new List<string>();
                foreach (AccessTrack item in this.Access)
                {
                    list.Add(item.Track.Description);
                }
                return list;
            }
        }

        /// <summary>
        /// Returns the access tracks ordered by descending sending or accepting priority. The sort
        /// runs on a copy, so the order of Access is not changed. Any other action leaves the
        /// insertion order as it is. List.Sort is not stable, so tracks with equal priority may
        /// come back in any order.
        /// </summary>
        public List<Track> AccessTracksByPriority(StackAction action)
        {
            List<AccessTrack> accessTracks = new List<AccessTrack>(this.Access);
            switch (action)
            {
                case StackAction.Accept:
                    accessTracks.Sort(SortAccessByAccept);
                    break;

                case StackAction.Send:
                    accessTracks.Sort(SortAccessBySend);
                    break;
            }
            List<Track> list2 = new List<Track>();
            using (List<AccessTrack>.Enumerator enumerator = accessTracks.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    AccessTrack current = enumerator.Current;
                    list2.Add(current.Track);
                }
            }
            return list2;
        }

        /// <summary>
        /// The arguments are reversed so that the higher PrioAccepting comes first.
        /// </summary>
        private int SortAccessByAccept(AccessTrack a, AccessTrack b)
        {
            return b.PrioAccepting.CompareTo(a.PrioAccepting);
        }

        private int SortAccessBySend(AccessTrack a, AccessTrack b)
        {
            return b.PrioSending.CompareTo(a.PrioSending);
        }

        /// <summary>
        /// Flattens the access tracks of every stack, keeping stack order and each stack's own
        /// insertion order.
        /// </summary>
        internal static List<AccessTrack> GetAccessTracks(List<NetworkStack> stacks)
        {
            List<AccessTrack> result = new List<AccessTrack>();
            foreach (NetworkStack stack in stacks)
            {
                result.AddRange( stack.Access );                               
            }
            return result;
        }

        /// <summary>
        /// True only when a spawn point is found behind the stack track and that spawn point is
        /// occupied. FindBestTrack uses this to skip such tracks.
        /// </summary>
        private bool CorrespondingSpawnTrackOccupied(StackTrack st)
        {
            bool itis = false;

            Track spawn = CorrespondingSpawnTrack(st.Track);
            if (spawn != null && spawn.Occupied)
            {
                itis = true;
            }

            return itis;
        }

        /// <summary>
        /// Walks the route network away from the stack, opposite to its Direction, starting at the
        /// key "T" plus the track description. It takes at most 5 steps and stops early at a key
        /// that does not exist. The first spawn-point track met is returned, otherwise null.
        /// </summary>
        public Track CorrespondingSpawnTrack(Track track)
        {
            Track result = null;
            string currentKey = "T" + track.Description;
            RouteNetwork network = this.simulation.routeList.network;
            for (int i = 0; i < 5; i++)
            {
                currentKey = network.Next(currentKey, Consist.Opposite(Consist.Veh2Sig(this.Direction)));
                if (!network.Exists(currentKey))
                {
                    break;
                }

                if ( network.IsTrack(currentKey) )
                {
                    Track obj = network.Get(currentKey).SimObject as Track;
                    if (obj.TrackType == Track.Type.SpawnPoint)
                    {
                        result = obj;
                        break;
                    }
                }
            }
            return result;
        }

        private bool IsTrackAuthorised(Track track)
        {
            bool itis = false;
            if (this.AcceptedTrains.ContainsValue(track))
            {
                itis = true;
            }
            return itis;
        }
        
        /// <summary>
        /// Checks both the access tracks and the stack tracks. It does not stop at the first hit,
        /// but the result is true if any entry matches.
        /// </summary>
        public bool Contains(Track track)
        {
            bool result = false;
            using (List<AccessTrack>.Enumerator enumerator = this.Access.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    AccessTrack current = enumerator.Current;
                    if (current.Track == track)
                    {
                        result = true;
                    }
                }
            }
            using (List<StackTrack>.Enumerator enumerator2 = this.Tracks.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    StackTrack current2 = enumerator2.Current;
                    if (current2.Track == track)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the stack track whose spawn point, found through CorrespondingSpawnTrack, is the
        /// given track. The loop does not break, so if several match, the last one wins. The
        /// StackTrack is returned through its implicit conversion to Track.
        /// </summary>
        public Track TrackConnectedToSpawnTrack(Track track)
        {
            Track result = null;
            foreach (StackTrack item in Tracks)
            {
                Track spawnTrack = CorrespondingSpawnTrack(item.Track);
                if (spawnTrack != null && spawnTrack == track)
                {
                    result = item;                    
                }
            }
            return result;
        }

        internal bool ContainsStackTrack(Track t)
        {
            bool result = false;
            using (List<StackTrack>.Enumerator enumerator = this.Tracks.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    StackTrack current = enumerator.Current;
                    if (current.Track == t)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Records or updates the track a train may enter. A null track removes an existing entry,
        /// but for a train not yet listed the null is stored as the value. Those null values are
        /// saved as an empty string.
        /// </summary>
        internal void RegisterArrivingTrain(Consist SelectedTrain, Track SelectedTrack)
        {
            if (AcceptedTrains.ContainsKey(SelectedTrain.ID))
            {
                if (SelectedTrack == null)
                {
                    AcceptedTrains.Remove(SelectedTrain.ID);
                }
                else
                {
                    AcceptedTrains[SelectedTrain.ID] = SelectedTrack;
                }
            }
            else
            {
                AcceptedTrains.Add(SelectedTrain.ID, SelectedTrack);
            }
        }

        /// <summary>
        /// Set while a call to the neighbour is open, and cleared by the result handlers. While it
        /// is set, Update starts no new call and sets no exit routes.
        /// </summary>
        public bool CallInProgress { get; set; }

        /// <summary>
        /// DateTime.MaxValue means no call is scheduled. A real time is compared against the
        /// simulation clock in Update.
        /// </summary>
        private DateTime timeToCallOfferTrain = DateTime.MaxValue;

        private DateTime TimeToCallOfferTrain
        {
            get { return timeToCallOfferTrain; }
            set { timeToCallOfferTrain = value; }
        }

        private DateTime timeToCallComplainTrainUnannounced = DateTime.MaxValue;

        private DateTime TimeToCallComplainTrainUnannounced
        {
            get { return timeToCallComplainTrainUnannounced; }
            set { timeToCallComplainTrainUnannounced = value; }
        }

        /// <summary>
        /// Runs on every timer tick. Entering routes are handled first, then trains that have
        /// reached their accepted track are removed from AcceptedTrains. Manned stacks then set
        /// exit routes and run the offer and complaint call timers. Unmanned stacks only set exit
        /// routes.
        /// </summary>
        private void Update()
        {
            SetEnteringRoutes();

            // Iterates over a copy of the consist list.
            foreach (Consist train in simulation.consistList.ToArray())
            {
                if ( AcceptedTrains.ContainsKey(train.ID) && 
                    train.On.Last == AcceptedTrains[train.ID])
                {
                    AcceptedTrains.Remove(train.ID);
                }
            }


            if (PersonnelType != ManagerType.Unmanned && ! CallInProgress)
            {
                if (TrainWaitingToExit)
                {
                    SetExitingRoutes();
                }
                else
                {
                    // No train is waiting, so any pending offer call is cancelled.
                    TimeToCallOfferTrain = DateTime.MaxValue;
                }

                if (TrainWaitingToExit && TimeToCallOfferTrain == DateTime.MaxValue)
                {
                    // The first waiting train arms the offer call 20 to 40 simulated seconds
                    // ahead. Later ticks do not reschedule it while it is pending.
                    TimeToCallOfferTrain = simulation.FutureSeconds(20, 40);
                }
            
                
                // The timer is reset before the call. A train is picked at random from the trains
                // that are waiting at that moment, which may be none.
                if (TimeToCallOfferTrain < simulation.timer.Now)
                {
                    CallInProgress = true;
                    TimeToCallOfferTrain = DateTime.MaxValue;
                    List<Consist> waitingTrains = FindWaitingTrains();
                    if (waitingTrains.Count > 0)
                    {
                        Consist train = waitingTrains[ simulation.RandomProvider.Next(waitingTrains.Count)];
                        CallToOffer(train);
                    }
                }

                // When the complaint is due, the call is placed only if the train is still in the
                // simulation. Otherwise the unannounced train is forgotten without a call.
                if (TimeToCallComplainTrainUnannounced < simulation.timer.Now)
                {
                    TimeToCallComplainTrainUnannounced = DateTime.MaxValue;

                    Consist unknownTrain = simulation.consistList.WithTrainID(this.CurrentUnannouncedTrain);
                    if (unknownTrain != null)
                    {
                        CallInProgress = true;
                        CallToComplain(unknownTrain);
                    }
                    else
                    {
                        this.CurrentUnannouncedTrain = String.Empty;
                    }
                }
            }
            else if (PersonnelType == ManagerType.Unmanned && TrainWaitingToExit )
            {
                SetExitingRoutes();
            }
        }

        /// <summary>
        /// For each stack track whose exit signal is not at proceed, has no route attached and
        /// holds an authorised end button, it sets a route from that signal to the button if a
        /// waiting train stands on the track.
        /// </summary>
        private void SetExitingRoutes()
        {
            List<Consist> waitingTrains = this.FindWaitingTrains();

            foreach (StackTrack trk in Tracks)
            {
                if (trk.Signal != null && 
                    ! trk.Signal.IsProceed && 
                    trk.Signal.AttachedRoute == null && 
                    trk.AuthorisedEndButton != null)
                {
                    if (trk.MatchesWaitingTrain(waitingTrains))
                    {
                        // The signal is activated before the route search. It goes back to Normal
                        // when FindRoute returns no route, so a failed search does not leave it
                        // activated.
                        trk.Signal.SignalAspect = Signal.VisualAspect.Activated;

                        Interlocking.Interlocking.RouteCheck rt;
                        Route route = simulation.routeList.FindRoute(trk.Signal, trk.AuthorisedEndButton, out rt);

                        if (route != null)
                        {
                            Interlocking.Interlocking.SetRoute(simulation, route);
                        }
                        else
                        {
                            trk.Signal.SignalAspect = Signal.VisualAspect.Normal;
                        }
                    }
                }
            }
            
        }

        



        /// <summary>
        /// Handles one entering train per tick, chosen at random. An accepted train gets a route
        /// from the next signal ahead of it to the end button of its accepted track. A train that
        /// was not accepted is marked as unannounced, which arms a complaint call. When no train
        /// waits, that marking is cleared.
        /// </summary>
        private void SetEnteringRoutes()
        {
            // Search for authorised entering trains ...
            List<Consist> waitingEnteringTrains = FindWaitingEnteringTrains();
            if (waitingEnteringTrains.Count > 0)
            {
                Consist train = waitingEnteringTrains[simulation.RandomProvider.Next(waitingEnteringTrains.Count)];
                
                if ( AcceptedTrains.ContainsKey(train.ID) )
                {
                    // Once the unannounced train has been accepted, its pending complaint is
                    // cancelled.
                    if ( train.ID == this.CurrentUnannouncedTrain )
                    {
                        this.CurrentUnannouncedTrain = String.Empty;
                        this.TimeToCallComplainTrainUnannounced = DateTime.MaxValue;
                    }

                    StackTrack stackTrack = GetStackTrack( AcceptedTrains[train.ID] );

                    // The position is looked up as an access track first, then as a stack track.
                    // If it is neither, currentPosTrack stays null.
                    StackTrack currentPos = GetStackTrack(train.On.Last);
                    AccessTrack currentPosAccess = GetAccessTrack(train.On.Last);

                    Signal target = null;
                    Track currentPosTrack = null;
                    if (currentPosAccess != null)
                    {
                        currentPosTrack = currentPosAccess.Track;
                    }
                    else if (currentPos != null)
                    {
                        currentPosTrack = currentPos.Track;
                    }

                    
                    Vehicles.Direction dirCode = train.CurrentDirection;
                    double dist = 0;
                    // The next signal is searched from the train's current track in its own
                    // direction of travel. The route is only set when that signal is virtual, not
                    // at proceed, has no route attached, and an end button exists for the accepted
                    // track.
                    target = RouteList.FindNextSignal(currentPosTrack, dirCode, out dist);
                

                    // try to check if there's an end button
                    EndButton endButton = null;
                    if (stackTrack != null)
                    {
                        endButton = simulation.EndButtonByName(
                            simulation.network.GetFindFirstEndButton("T" + stackTrack.Track, Consist.Veh2Sig(train.CurrentDirection)));
                    }

                    if (target != null && 
                        target.IsVirtual && 
                        ! target.IsProceed && 
                        target.AttachedRoute == null &&
                        endButton != null)
                    {
                        target.SignalAspect = Signal.VisualAspect.Activated;

                        Interlocking.Interlocking.RouteCheck rt;
                        Route route = simulation.routeList.FindRoute(target, endButton, out rt);

                        if (route != null)
                        {
                            Interlocking.Interlocking.SetRoute(simulation, route);
                        }
                        else
                        {
                            target.SignalAspect = Signal.VisualAspect.Normal;
                        }
                    }
                }
                else 
                {
                    // Only one unannounced train is tracked at a time. The complaint is armed 2 to
                    // 4 simulated minutes later and only for manned stacks.
                    if (PersonnelType != ManagerType.Unmanned && String.IsNullOrEmpty(this.CurrentUnannouncedTrain))
                    {
                        this.CurrentUnannouncedTrain = train.ID;
                        this.TimeToCallComplainTrainUnannounced = simulation.FutureMinutes( 2, 4 );
                    }
                    
                }
            }
            else
            {
                CurrentUnannouncedTrain = String.Empty;
                TimeToCallComplainTrainUnannounced = DateTime.MaxValue;
            }
        }


        public string CurrentUnannouncedTrain { get; set; }


        /// <summary>
        /// True when some listed train is accepted for this track and an end button is found from
        /// the track in that train's direction. The first matching train decides the result.
        /// </summary>
        private bool MatchesEnteringTrain(List<Consist> consists, Track track, out EndButton endButton)
        {
            bool itDoes = false;
            endButton = null;
            foreach (Consist consist in consists)
            {
                if ( AcceptedTrains.ContainsKey(consist.ID) && AcceptedTrains[consist.ID] == track )
                {
                    string key = simulation.network.GetFindFirstEndButton("T" + track.Description, Consist.Veh2Sig( consist.CurrentDirection ));

                    endButton = simulation.EndButtonByName(key);
                    break;
                }
            }

            if (endButton != null)
            {
                itDoes = true;
            }
            return itDoes;
        }
        
        

        /// <summary>
        /// Opens an offer conversation with the neighbouring transceiver. The macros hold the texts
        /// the conversation fills in, and the result comes back through CallToOffer_Result.
        /// </summary>
        private void CallToOffer(Consist train)
        {
            string LocalStackDispatcher = this.ManagerTitle+ " " + this.FriendlyName;
            CommConversation conv = new CommConversation(this,
                CommConversation.ConversationType.NetworkStackOfferTrain,
                LocalStackDispatcher,
                this.FriendlyName,
                simulation);

            conv.SelectedTrain = train;
            conv.macros = new Dictionary<string, string>();
            

            conv.macros.Add("TRAIN", train.ID );
            conv.macros.Add("STACKDISPATCHER", LocalStackDispatcher);
            conv.macros.Add("STACK", this.FriendlyName );
            conv.macros.Add("TRACK", train.On.Last.FriendlyName );
            conv.macros.Add("THISBOX", simulation.ThisBox);

            conv.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(CallToOffer_Result);
            simulation.commSystem.Connect(this.ID, CommSystem.Transceivers.Neighbour, conv);
        }

        /// <summary>
        /// Indeterminate retries the offer after 4 to 8 seconds. Allow targets the train at the end
        /// button reached from the agreed track in the stack's Direction. Any other result does
        /// nothing. Every result clears CallInProgress.
        /// </summary>
        private void CallToOffer_Result(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {                
                TimeToCallOfferTrain = simulation.FutureSeconds(4, 8);                    
            }
            else if (result == CommConversation.CommResult.Allow) // YES
            {
                string run = simulation.routeList.network.GetFindFirstEndButton("T" + conversation.SelectedTrack, Consist.Veh2Sig(Direction));
                EndButton run_dest = simulation.EndButtonByName(run);
                conversation.SelectedTrain.MovOp.Target = run_dest;
 
            }
            else                                      // NO
            {
                // Permission denied
                // nothing to do
            }
            CallInProgress = false;
        }

        /// <summary>
        /// Builds the same kind of conversation as CallToOffer, but for an unannounced train. Its
        /// Tag is this stack's ID, and the result goes to ComplainResult.
        /// </summary>
        private void CallToComplain(Consist train)
        {
            string LocalStackDispatcher = this.ManagerTitle + " " + this.FriendlyName;
            CommConversation conv = new CommConversation(this,
                CommConversation.ConversationType.NetworkStackComplainUnannounced,
                LocalStackDispatcher,
                this.FriendlyName,
                simulation);

            conv.SelectedTrain = train;
            conv.macros = new Dictionary<string, string>();


            conv.macros.Add("TRAIN", train.ID);
            conv.macros.Add("STACKDISPATCHER", LocalStackDispatcher);
            conv.macros.Add("STACK", this.FriendlyName);
            conv.macros.Add("TRACK", train.On.Last.FriendlyName);
            conv.macros.Add("THISBOX", simulation.ThisBox);

            conv.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(ComplainResult);
            conv.Tag = this.ID;
            simulation.commSystem.Connect(this.ID, CommSystem.Transceivers.Neighbour, conv);
 
        }

        /// <summary>
        /// Indeterminate retries after 5 to 10 seconds. Allow forgets the unannounced train. Deny
        /// keeps it and calls again 12 to 15 minutes later. Any other result only clears
        /// CallInProgress.
        /// </summary>
        private void ComplainResult(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            this.CallInProgress = false;
            if ( result == CommConversation.CommResult.Indeterminate )
            {
                this.TimeToCallComplainTrainUnannounced = this.simulation.FutureSeconds(5, 10);                
            }
            else if ( result == CommConversation.CommResult.Allow ) // YES
            {
                TimeToCallComplainTrainUnannounced = DateTime.MaxValue;
                CurrentUnannouncedTrain = String.Empty;
            }
            else if ( result == CommConversation.CommResult.Deny ) // NO
            {
                // Client didn't have information
                TimeToCallComplainTrainUnannounced = simulation.FutureMinutes(12, 15);
            }
        }

        /// <summary>
        /// Reattaches the matching result handler to a conversation of either stack type, so its
        /// result reaches this stack even though the conversation was not created by CallToOffer or
        /// CallToComplain here. Other conversation types are ignored.
        /// </summary>
        internal void ReconnectCall(CommConversation conversation, string resultType)
        {
            switch (conversation.Type)
            {
                case CommConversation.ConversationType.NetworkStackOfferTrain:
                    conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(CallToOffer_Result);
                    break;
                case CommConversation.ConversationType.NetworkStackComplainUnannounced:
                    conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(ComplainResult);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the end button the train on this stack track is cleared to leave towards.
        /// SetExitingRoutes uses it, and it is cleared again when the track becomes free. Tracks
        /// that are not stack tracks are ignored.
        /// </summary>
        internal void RegisterEndButtonExit(Track track, EndButton endButton)
        {
            StackTrack accTrk = GetStackTrack(track);
            if (accTrk != null)
            {
                accTrk.AuthorisedEndButton = endButton;
            }
        }

        /// <summary>
        /// Runs the full FindWaitingTrains scan each time it is read, and Update reads it up to
        /// three times per tick.
        /// </summary>
        private bool TrainWaitingToExit
        {
            get
            {
                bool yesno = false;
                if (FindWaitingTrains().Count > 0)
                {
                    yesno = true;
                }
                return yesno;
            }
        }

        /// <summary>
        /// A train counts as waiting to enter when it is stopped at a virtual signal with a driver,
        /// its TimeOut has passed, its current order target is not a target order, it stands on one
        /// of this stack's stack or access tracks, and its direction differs from the stack's
        /// Direction.
        /// </summary>
        private List<Consist> FindWaitingEnteringTrains()
        {
            List<Consist> list = new List<Consist>();
            foreach (Consist train in simulation.consistList.ToArray())
            {
                if (train.IAmStoppedAtAVirtualSignal && 
                    train.HasDriver && 
                    train.TimeOut < simulation.timer.Now &&
                    ! train.TargetInfo.IsCurrentOrderTargetOrder &&
                    (Tracks.Exists( delegate( StackTrack st) { return st.Track == train.On.Last; } ) ||
                     Access.Exists(delegate( AccessTrack ac) { return ac.Track == train.On.Last; })))
                {
                    if ( train.CurrentDirection != this.Direction)
                    {
                        list.Add(train);
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// A train counts as waiting to leave when it is stopped at a virtual signal on a stack
        /// track with a driver and its TimeOut has passed. If it still has target tracks left, its
        /// current target must also be one of this stack's access tracks.
        /// </summary>
        private List<Consist> FindWaitingTrains()
        {
            List<Consist> list = new List<Consist>();
            foreach (Consist train in simulation.consistList.ToArray())
            {
                bool approvedDest = true;

                AccessTrack accessTrack = GetAccessTrack(train.TargetInfo.CurrentTarget);

                if (train.TargetInfo.TargetTrackRemainingCount > 0 && accessTrack == null)
                {
                    approvedDest = false;
                }

                if (train.IAmStoppedAtAVirtualSignal && train.HasDriver && train.TimeOut < simulation.timer.Now)
                {
                    if (approvedDest)
                    {
                        if ( Tracks.Exists(delegate( StackTrack st ) { return  st.Track == train.On.Last ; }))
                        {
                            list.Add(train);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Looks up today's timetable entry for the train, using the simulation day of week. length
        /// is the Length of its vehicle list, and stays 0 when no entry exists.
        /// </summary>
        internal bool ExpectsTrain(string trainID, out TimeTableItem expectedTrain, out int length)
        {
            expectedTrain = simulation.schedule.FindItem(trainID, Common.Helpers.DateHelper.GetDayOfWeek(simulation.timer.Now));
            length = 0;
            if (expectedTrain != null)
            {
                length = simulation.schedule.GetVehicles(expectedTrain, RenviRen.Vehicles.Direction.Left).Length;
            }
            return (expectedTrain != null);
        }

        /// <summary>
        /// A non-electric train always passes. An electric train passes when at least one stack
        /// track has catenary. The check is for the stack as a whole, not for a single track.
        /// </summary>
        internal bool MeetsCatenaryReqs(TimeTableItem expected, out bool requiresCatenary)
        {
            bool itMeets = false;
            RollingStockList vehicles = simulation.schedule.GetVehicles(expected, RenviRen.Vehicles.Direction.Left);
            if (vehicles.IsElectricTrain)
            {
                requiresCatenary = true;
                if (CatenaryCount > 0)
                {
                    itMeets = true;
                }
            }
            else
            {
                requiresCatenary = false;
                itMeets = true;
            }

            return itMeets;
        }

        /// <summary>
        /// Filters the access tracks by catenary and existing authorisation. Stack tracks are also
        /// filtered by fit (Length minus 10 must be at least length), catenary, occupation,
        /// authorisation and an occupied spawn point. With an order target, that target wins if it
        /// passes the filter, and an access-track match takes precedence. Without one, stack tracks
        /// next to each access track are ranked and the highest score wins.
        /// </summary>
        internal Track FindBestTrack(string trainID, int length, bool requiresCatenary, Track orderTarget, out Track accessTrack)
        {
            Track bestTrack = null;
            accessTrack = null;


            List<Track> available = new List<Track>();
            List<Track> availableAccessTracks = new List<Track>();

            foreach (AccessTrack accessTrk in this.Access)
            {
                bool meetsConstraints = true;
                
                if ( requiresCatenary && ! accessTrk.Track.HasCatenary )
                {
                    meetsConstraints = false;
                }

                
                if (IsTrackAuthorised(accessTrk.Track))
                {
                    meetsConstraints = false;
                }
                

                if (meetsConstraints)
                {
                    availableAccessTracks.Add(accessTrk.Track);
                }
            }


            foreach (StackTrack stackTrk in this.Tracks)
            {
                bool meetsCrit = true;

                if (stackTrk.Track.Length - TRACK_BUFFER < length)
                {
                    meetsCrit = false;
                }
                
                if (requiresCatenary && !stackTrk.Track.HasCatenary)
                {
                    meetsCrit = false;
                }

                if (stackTrk.Track.Occupied)
                {
                    meetsCrit = false;
                }

                if (IsTrackAuthorised(stackTrk.Track))
                {
                    meetsCrit = false;
                }

                if ( CorrespondingSpawnTrackOccupied(stackTrk) )
                {
                    meetsCrit = false;
                }

                if (meetsCrit)
                {
                    available.Add(stackTrk.Track);
                }
            }

            if (orderTarget != null)
            {
                foreach (Track item in available)
                {
                    if (item == orderTarget)
                    {
                        bestTrack = item;
                        break;
                    }
                }

                foreach (Track item in availableAccessTracks)
                {
                    if (item == orderTarget)
                    {
                        bestTrack = item;
                        accessTrack = item;
                        break;
                    }
                }

                // The order target was a stack track, so the access track leading to it is looked
                // up by routes.
                if (accessTrack == null)
                {
                    accessTrack = FindAccessTrackFor(bestTrack);
                }
            }
            else
            {
                List<TrackRank> ranked = new List<TrackRank>();
                
                foreach (AccessTrack access in Access)
                {
                    // Only stack tracks directly reachable from the access track's signal are
                    // paired with it. Each pair still needs a route with no occupied track before
                    // it is ranked.
                    foreach (StackTrack track in GetConnectedStackTracks(access, 1))
                    {
                        if (available.Contains(track.Track))
                        {
                            ranked.Add(new TrackRank( access, track, TrafficType.Receiving, length)); 
                        }
                    }
                }

                foreach (TrackRank r in ranked.ToArray())
                {
                    if (!PathPossible( r))
                    {
                        ranked.Remove( r );
                    }
                }


                ranked.Sort( new Comparison<TrackRank>( TrackRank.Sort ));
                if (ranked.Count > 0)
                {
                    bestTrack = ranked[0].Track;
                    accessTrack = ranked[0].Access;
                }
            }
            
            return bestTrack;
        }

        /// <summary>
        /// Searches for the first route from Access.Signal to Track, chooses the free routes (if possible) and verifies none of the intermediate tracks are occupied.
        /// </summary>
        private bool PathPossible(TrackRank item)
        {
            List<Route> matchingRoutes = new List<Route>( this.simulation.routeList.FindMatchingRoutes(item.Access.Signal) );

            matchingRoutes.RemoveAll(r => ! r.ContainsTrack(item.Track.Track));

            foreach (Route route in matchingRoutes.ToArray())
            {
                bool acceptableRoute = true;
                foreach (RouteItem routeItem in route.Items)
                {
                    if (routeItem.AsTrack != null)
                    {
                        if (routeItem.AsTrack.Occupied)
                        {
                            acceptableRoute = false;
                            break;
                        }
                    }
                }

                if (! acceptableRoute)
                {
                    matchingRoutes.Remove(route);
                }
            }

            bool result = false;

            if (matchingRoutes.Count > 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Collects the routes starting at the nearest signals on either side of the stack track.
        /// Routes ending on an access track are ranked by accepting priority, and the top one is
        /// returned through the implicit Track conversion, or null if none.
        /// </summary>
        private Track FindAccessTrackFor(Track stackTrack)
        {
            Track result = null;
            double distance = 0;
            Signal fwd = RouteList.FindNextSignal(stackTrack, Vehicles.Direction.Left, out distance);
            Signal bak = RouteList.FindNextSignal(stackTrack, Vehicles.Direction.Right, out distance);
            
            List<Route> routesFwd = new List<Route>();
            if (fwd != null)
            {
                routesFwd.AddRange(simulation.routeList.FindRoutes(fwd));
            }
            if (bak != null)
            {
                routesFwd.AddRange(simulation.routeList.FindRoutes(bak));
            }

            List<AccessTrack> candidates = new List<AccessTrack>();
            foreach (Route route in routesFwd)
            {
                AccessTrack accessTrack = GetAccessTrack(route.LastTrack);
                if (accessTrack != null)
                {
                    candidates.Add(accessTrack);
                }
            }

            candidates.Sort(BestAccessTrackForAccepting);
            if (candidates.Count > 0)
            {
                result = candidates[0];
            }



            return result;
        }

        private int BestAccessTrackForAccepting(AccessTrack A, AccessTrack B)
        {
            return B.PrioAccepting.CompareTo(A.PrioAccepting);
        }

        /// <summary>
        /// Lists the stack tracks that routes from the access track's virtual signal reach first,
        /// looking opposite to the stack's Direction.
        /// </summary>
        private IEnumerable<StackTrack> GetConnectedStackTracks(AccessTrack access, int hops)
        {
            List<Track> connectedTracks = new List<Track>();

            connectedTracks.AddRange( GetNextTracks( access.Track, Consist.Opposite(Direction)));

            List<StackTrack> stackTracks = new List<StackTrack>();

            foreach (Track track in connectedTracks)
            {
                stackTracks.Add(GetStackTrack(track));
            }

            return stackTracks;
        }

        /// <summary>
        /// For each route from the track's virtual signal, only the first route item that is a
        /// stack track is considered, and both branches break there. Each such track is added once,
        /// even when several routes reach it. A signal that is not virtual gives an empty list.
        /// </summary>
        private IEnumerable<Track> GetNextTracks(Track current, Vehicles.Direction direction)
        {
            List<Track> result = new List<Track>();

            Signal currentSig = current.Signal(direction);
            if (currentSig != null && currentSig.IsVirtual)
            {
                IList<Route> routes = this.simulation.routeList.FindMatchingRoutes(currentSig);
                foreach (Route route in routes)
                {
                    foreach (RouteItem ri in route.Items)
                    {
                        if (ri.AsTrack != null && GetStackTrack(ri.AsTrack) != null)
                        {
                            if (result.Contains(ri.AsTrack))
                            {
                                break;
                            }

                            // Add track to the result
                            result.Add(ri.AsTrack);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Captures the accepted trains, the authorised end buttons and the call state. Load
        /// restores them for the stack with the same ID.
        /// </summary>
        internal SimLoadSave.NetworkStackData Save()
        {
            SimLoadSave.NetworkStackData data = new SimLoadSave.NetworkStackData();

            data.ID = this.ID;
            data.AcceptedTrains = SaveAcceptedTrains();
            data.Tracks = SaveTracks();
            data.CallInProgress = this.CallInProgress;

            data.CurrentUnannouncedTrain = this.CurrentUnannouncedTrain;
            data.TimeToCallComplainTrainUnannounced = this.TimeToCallComplainTrainUnannounced;
            data.TimeToCallOfferTrain = this.TimeToCallOfferTrain;            

            return data;
        }

        /// <summary>
        /// Keys are track descriptions. The value is the number of the authorised end button, or -1
        /// when there is none.
        /// </summary>
        private SerializableDictionary<string, int> SaveTracks()
        {
            SerializableDictionary<string, int> dict = new SerializableDictionary<string, int>();
            foreach (StackTrack item in Tracks)
            {
                int epNum = -1;
                if (item.AuthorisedEndButton != null)
                {
                    epNum = item.AuthorisedEndButton.Number;
                }

                dict.Add(item.Track.Description, epNum);
            }

            return dict;
        }

        private SerializableDictionary<string, string> SaveAcceptedTrains()
        {
            SerializableDictionary<string, string> dict = new SerializableDictionary<string, string>();
            foreach (KeyValuePair<string, Track> item in AcceptedTrains)
            {
                dict.Add(item.Key, (item.Value != null) ? item.Value.Description : "");
            }
            return dict;
        }

        /// <summary>
        /// Finds the saved entry by ID, restores the call state, then the end buttons and the
        /// accepted trains. LoadAccepted uses Dictionary.Add, so a train ID already in
        /// AcceptedTrains makes it throw.
        /// </summary>
        internal void Load(SimLoadSave saveObj)
        {
            SimLoadSave.NetworkStackData data = saveObj.networkStackData.Find(
                delegate(SimLoadSave.NetworkStackData data2) { return data2.ID == this.ID; });

            this.CallInProgress = data.CallInProgress;
            this.CurrentUnannouncedTrain = data.CurrentUnannouncedTrain;
            this.TimeToCallComplainTrainUnannounced = data.TimeToCallComplainTrainUnannounced;
            this.TimeToCallOfferTrain = data.TimeToCallOfferTrain;            

            LoadTracks(data.Tracks);
            LoadAccepted(data.AcceptedTrains);
        }

        private void LoadAccepted(SerializableDictionary<string, string> data)
        {
            if ( data != null)
            foreach (KeyValuePair<string, string> item in data)
            {
                this.AcceptedTrains.Add(item.Key, simulation.TrackByDescription(item.Value));
            }
        }

        /// <summary>
        /// Each saved track description must resolve to one of this stack's tracks for
        /// GetStackTrack to return an object. A -1 number is passed to EndButtonByNumber as it is.
        /// </summary>
        private void LoadTracks(SerializableDictionary<string, int> data)
        {
            if ( data != null)
            foreach (KeyValuePair<string, int> item in data)
            {
                string trackName = item.Key;
                int endButtonNumber = item.Value;
                GetStackTrack(simulation.TrackByDescription(trackName)).AuthorisedEndButton =
                    simulation.EndButtonByNumber(endButtonNumber);
            }
        }
        public Simulation.Sim simulation { get; set; }
        public string ID { get; private set; }
        public bool DriverManaged { get; private set; }

        internal ManagerType PersonnelType
        {
            get { return this.manager; }
        }

        public StackTrack GetStackTrack(Track tk)
        {
             return this.Tracks.Find(delegate(StackTrack st) { return st.Track == tk; });
        }


        public AccessTrack GetAccessTrack(Track tk)
        {
            return this.Access.Find(delegate( AccessTrack st ) { return st.Track == tk; });
        }

        /// <summary>
        /// Localised title for a dispatcher or supervisor. An unmanned stack gets an empty string,
        /// which still ends up in the call texts with a leading space.
        /// </summary>
        public string ManagerTitle
        {
            get
            {
                if ( this.manager == ManagerType.Dispatcher)
                {
                    return simulation.Loc.Get(0, "Dispatcher");
                }
                else if (this.manager == ManagerType.Supervisor)
                {
                    return simulation.Loc.Get(90012, "Supervisor");
                }
                else
                {
                    return "";
                }
            }
        }

        internal Dictionary<string, string> FriendlyNames { get; private set; }

        /// <summary>
        /// Falls back to a fixed placeholder when no name exists for the current language.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                string name = "??? NETWORKSTACK ???";
                if (FriendlyNames.ContainsKey(simulation.Loc.Language))
                {
                    name = FriendlyNames[simulation.Loc.Language];
                }

                return name;
            }
        }

        public List<StackTrack> Tracks { get; private set; }

        public List<AccessTrack> Access { get; private set; }

        public int MaxLength { get; private set; }

        internal Vehicles.Direction Direction { get; set; }

        /// <summary>
        /// Counts stack tracks with catenary, using the implicit StackTrack to Track conversion.
        /// </summary>
        internal int CatenaryCount
        {
            get 
            {
                int count = 0;
                foreach (StackTrack item in this.Tracks)
                {
                    Track trk = (Track)item;
                    if (trk.HasCatenary)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// The signal-side direction is converted to a vehicle direction, which all searches in
        /// this class use. The constructor subscribes to the timer, and Disconnect removes the
        /// subscription.
        /// </summary>
        public NetworkStack( Simulation.Sim simulation, string ID, Direction Direction, Dictionary<string, string> FriendlyNames, ManagerType Manager, bool driverManaged )
        {
            if (FriendlyNames == null)
            {
                throw new Exception("NetworkStack cannot have null FriendlyNames Dictionary!");
            }

            this.Direction = Consist.Sig2Veh(Direction);
            this.DriverManaged = driverManaged;
            this.ID = ID;
            this.FriendlyNames = FriendlyNames;
            this.simulation = simulation;
            this.manager = Manager;
            this.AcceptedTrains = new Dictionary<string, Track>();
            this.Tracks = new List<StackTrack>();
            this.Access = new List<AccessTrack>();
            this.Connect();
        }

        private void Connect()
        {
            this.simulation.timer.OnTick += new SimTimerTick( timer_OnTick );
        }


        /// <summary>
        /// Delegate equality by target and method lets a new delegate instance remove the one added
        /// in Connect.
        /// </summary>
        internal void Disconnect()
        {
            this.simulation.timer.OnTick -= new SimTimerTick( timer_OnTick );
        }

        private void timer_OnTick( object sender, EventArgs e)
        {
 	        this.Update();
        }

        /// <summary>
        /// A stack track needs a nearest signal, looked for first in the stack's Direction and then
        /// in the opposite one. Without a signal the track is silently left out. MaxLength is
        /// refreshed after every addition.
        /// </summary>
        public void AddTrack(Track track)
        {
            double fwdDistance = 0;
            Signal fwd = RouteList.FindNextSignal( track, this.Direction, out fwdDistance);
            if (fwd == null)
            {
                fwd = RouteList.FindNextSignal( track, Consist.Opposite( this.Direction), out fwdDistance);
            }

            if (fwd != null)
            {
                Tracks.Add(new StackTrack(track, fwd));
                CalculateMaxLength();
            }
        }

        /// <summary>
        /// Uses the longest stack track minus TRACK_BUFFER. For tracks of 120 and 250 this gives
        /// 240. With no tracks it gives -10.
        /// </summary>
        private void CalculateMaxLength()
        {
            int largest = 0;
            foreach (StackTrack item in Tracks)
            {
                Track trk = (Track)item;
                if ( trk.Length > largest )
                {
                    largest = trk.Length;
                }
            }

            MaxLength = largest - TRACK_BUFFER;
        }

        /// <summary>
        /// The entry signal is searched opposite to the stack's Direction. The access track is
        /// added even when no signal is found.
        /// </summary>
        public void AddAccess(Track track, int prioSending, int prioAccepting)
        {
            double fwdDistance = 0;
            Signal fwd = RouteList.FindNextSignal(track, Consist.Opposite( this.Direction), out fwdDistance);
            this.Access.Add(new AccessTrack(track, fwd, prioSending, prioAccepting));
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", ID, FriendlyName);
        }

        public enum ManagerType
        {
            Dispatcher,
            Supervisor,
            Unmanned
        }

        public enum StackAction
        {
            Accept,
            Send
        }

        private enum TrafficType
        {
            Sending,
            Receiving
        }

        

        /// <summary>
        /// An access track carries separate priorities for sending and for accepting. The entry
        /// signal that PathPossible starts from is stored with it.
        /// </summary>
        [DebuggerDisplay("{Track}  Send: {PrioSending} Accept: {PrioAccepting}")]
        public class AccessTrack
        {
            public Track Track { get; set; }

            public int PrioAccepting { get; set; }
            public int PrioSending { get; set; }
            public Signal Signal { get; private set; }

            public static implicit operator Track(AccessTrack ac)
            {
                return ac.Track;
            }


            public AccessTrack(Track track, Signal signal, int prioSending, int prioAccepting)
            {
                this.Track = track;
                this.Signal = signal;
                PrioAccepting = prioAccepting;
                PrioSending = prioSending;
            }

            public override string ToString()
            {
                return Track.Description;
            }

        }

        /// <summary>
        /// Scores an access and stack track pair as the priority for its traffic type plus a value
        /// derived from how much of the track the train would fill.
        /// </summary>
        [DebuggerDisplay("{Access} {Track} {TrafficType} {TrackUsePercent} Score: {Score}")]
        private class TrackRank
        {
            /// <summary>
            /// Reversed arguments put the highest score first.
            /// </summary>
            public static int Sort(TrackRank A, TrackRank B)
            {
                return B.Score.CompareTo(A.Score);
            }

            public TrafficType TrafficType { get; private set; }
            public AccessTrack Access { get; private set; }
            public StackTrack Track { get; private set; }
            public float Score { get; private set; }
            private float TrainLength { get; set; }

            public TrackRank(AccessTrack a, StackTrack t, TrafficType trafficType, float trainLength)
            {
                this.Access = a;
                this.Track = t;
                this.TrafficType = trafficType;
                this.TrainLength = trainLength;
                this.Score = ComputeScore();
            }

            /// <summary>
            /// Maps TrackUsePercent through the points (0,0) and (100,1), and the result is added
            /// to the priority.
            /// </summary>
            private Linearity trackUsage = new Linearity( new System.Drawing.PointF( 0, 0), new System.Drawing.PointF( 100, 1));

            public float TrackUsePercent { get; private set; }

            private float ComputeScore()
            {
                float result = 0;

                if (TrafficType == TrafficType.Receiving)
                {
                    result += Access.PrioAccepting;
                }
                else if (TrafficType == TrafficType.Sending)
                {
                    result += Access.PrioSending;
                }



                // Share of the track the train would occupy. For a track of 200 and a train of 150
                // this is 100 - (50*100/200) = 75. A train longer than the track would give more
                // than 100, and such a value is replaced with Single.MinValue.
                TrackUsePercent = 100 - (((this.Track.Track.Length - TrainLength) * 100) / Track.Track.Length);

                if (TrackUsePercent > 100)
                {
                    TrackUsePercent = Single.MinValue;
                }



                result += (float)trackUsage.Value(TrackUsePercent);



                return result;
            }
            
        }

        /// <summary>
        /// Wraps a stack track with its nearest signal and the end button its train is cleared to
        /// exit towards.
        /// </summary>
        [DebuggerDisplay("{Track}")]
        public class StackTrack
        {
            public Track Track { get; private set; }
            public Signal Signal { get; private set; }

            public EndButton AuthorisedEndButton { get; set; }

            public static implicit operator Track(StackTrack item)
            {
                return item.Track;
            }

            public StackTrack(Track track, Signal signal)
            {
                this.Track = track;
                this.Signal = signal;

                


                // Subscribing here ties the end button to the track's occupation. Clearing it when
                // the track is vacated means one authorisation serves one departure.
                this.Track.OnDeoccupy += new OnTrackOccupy(Track_OnDeoccupy);
            }

            private void Track_OnDeoccupy(object sender, EventArgs e)
            {
                AuthorisedEndButton = null;
            }

            /// <summary>
            /// True if any given train has this track as its last occupied track.
            /// </summary>
            internal bool MatchesWaitingTrain(List<Consist> trains)
            {
                bool itDoes = false;

                foreach (Consist train in trains)
                {
                    if ( train.On.Last == this.Track)
                    {
                        itDoes = true;
                    }
                }

                return itDoes;
            }

            public override string ToString()
            {
                return Track.Description;
            }
        }
    }
}
