/*
 * Lets a consist place its turnaround marker and train descriptor, and run the radio and phone
 * calls a driver makes to the dispatcher, each with its result handler. Most calls follow one
 * pattern: set DriverCommunication to true, build a CommConversation with a type, a caller label
 * and text macros, hook a result handler, then place the call from the head track or from a
 * signal. The handlers read the CommResult. Ack, Proceed or AllowAlternative change train state
 * such as brakes, pantographs, orders or wrong-direction flags. Indeterminate either places the
 * same call again at once or schedules a retry time, which keeps DriverCommunication true until
 * the call resolves. The signal-search helpers at the end give those calls the signal name or
 * Signal to dial.
 */
using System;
using System.Collections.Generic;
using RenviRen.MovementOrders;
using RenviRen.Comm;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using Common.Helpers;

namespace RenviRen.Vehicles
{
    public partial class Consist
    {
        /// <summary>
        /// Finds the first track in the full traversal whose signal, facing against the current
        /// direction, is SpecialPullForwardTurnAroundSignal. From that track it measures Length +
        /// 10.0 ahead and puts a single turnaround marker at that point. It also writes the
        /// marker's track and station into the first current order.
        /// </summary>
        void ComputeSpecialTurnAroundMarker()
        {
            var f = FullTraversal();
            double theOtherPointOfOrigin = 0.0;
            double runningTotal = 0.0;
            for (int i = 0; i < f.Count; i++)
            {
                // The signal is looked up for the opposite direction, so only a signal facing back
                // towards the train counts as the turnaround point.
                var s = f[i].Signal(Opposite(CurrentDirection));
                if (s != null && s == SpecialPullForwardTurnAroundSignal)
                {
                    Track candidateTrack = null;
                    int meter = -1;
                    // Walks forward from the signal's track, not from the train, so the distance
                    // is measured from the start of track i.
                    for (int u = i; u < f.Count; u++)
                    {
                        // Sums the lengths of every track from i up to and including the track
                        // where the inner loop breaks. The excess below is computed from this sum.
                        theOtherPointOfOrigin += f[u].Length;
                        // The target distance is the train length plus 10.0. The first track that
                        // lifts the sum to that distance or past it becomes the candidate.
                        if(runningTotal <= Length + 10.0)
                        {
                            runningTotal += f[u].Length;
                            if(runningTotal >= Length + 10.0)
                            {
                                runningTotal -= f[u].Length - (On.Length - distance  - Length);
                                candidateTrack = f[u];
                                break;
                            }
                        }
                    }
                    // A target beyond the traversal, or one landing on a non-Normal track, ends
                    // the whole search, so no marker is placed at all.
                    if (candidateTrack == null || candidateTrack.TrackType != Track.Type.Normal)
                        break;
            
                    // Worked example: Length 100 with tracks of 40, 50 and 30 after the signal.
                    // The sums are 40, then 90, then 120, which reaches 110 on the third track.
                    // The excess is 120 - 110 = 10, so the marker sits 30 - 10 = 20 into that
                    // track. The (int) cast below drops any fraction.
                    double excess = theOtherPointOfOrigin - (Length + 10.0);
                    double meter2   = candidateTrack.Length - excess;
                    meter = (int)meter2;
                    
                    // Requires the first current order to be a TurnaroundOrder. Any other order
                    // type makes this cast throw.
                    RenviRen.MovementOrders.TurnaroundOrder move = (RenviRen.MovementOrders.TurnaroundOrder)CurrentOrders.First.Value;
                    // Existing markers are cleared first, so the consist carries only the newly
                    // computed marker.
                    ClearTurnAroundMarkers();
                    AddTurnAroundMarker(candidateTrack, meter, move);
                    // The order is pointed at the marker's track and station, so it targets the
                    // same place as the marker.
                    move.Track = candidateTrack.Description;
                    move.Station = simulation.StationOfTrack(candidateTrack);
                    break;
                }
            }
        }

        /// <summary>
        /// Chooses one track to show the train's UI ID. It first tries the start track of the next
        /// matching signal ahead of the train on the prerouted network. If that yields nothing, it
        /// takes the front-most Normal track under the train that carries no ID. If neither search
        /// finds a track, nothing is written.
        /// </summary>
        internal static void TryPlaceDescriptor(Consist train)
        {
            // Use Prerouted route network to find track ahead of train.
            Track selectedTrack = null;
            var rn = train.simulation.network;
            if (rn != null)
            {
                Track alreadyPlacedDescriptor = null;
                // Scans from the last occupied track towards the first. The first track whose "T"
                // key exists in the network becomes the start of the signal search.
                for (int i = train.On.Count - 1; i >= 0; i--)
                {
                    string key = "T" + train.On[i].Description;
                    if (rn.Exists(key))
                    {
                        alreadyPlacedDescriptor = train.On[i];
                        break;
                    }
                }
                if (alreadyPlacedDescriptor != null)
                {
                    string key = "T" + alreadyPlacedDescriptor.Description;

                    RenviRen.Direction direction = Veh2Sig(train.CurrentDirection);
                    // Accepts a signal only if its start track is outside the train, or is the
                    // train's last track. This skips signals that lie under the train itself.
                    CustomFindSignal myTest = (item) =>
                    {
                        bool result = false;
                        if (item.SimObject is Signal s)
                        {
                            if (!train.On.Contains(s.StartTrack) || s.StartTrack == train.On.Last)
                            {
                                result = true;
                            }
                        }
                        return result;
                    };
                    // The search runs in the signal-side direction, which Veh2Sig converts from
                    // the consist's direction. Both a null result and a signal without a start
                    // track fall through to the fallback below.
                    Signal signalForPlacement = rn.FindNextSignal(key, direction, myTest);
                    if (signalForPlacement != null)
                    {
                        if (signalForPlacement.StartTrack != null)
                        {
                            selectedTrack = signalForPlacement.StartTrack;
                        }
                    }
                }
            }
            // Fallback: the last-to-first scan picks the front-most Normal track whose UI_Train_ID
            // is null or empty. Tracks that already show an ID are skipped.
            if (selectedTrack == null)
            {
                for (int i = train.On.Count - 1; i >= 0; i--)
                {
                    if (train.On[i].TrackType == Track.Type.Normal)
                    {
                        if (string.IsNullOrEmpty(train.On[i].UI_Train_ID))
                        {
                            selectedTrack = train.On[i];
                            break;
                        }
                    }
                }
            }

            if (selectedTrack != null)
            {
                // On the network path, the chosen track's UI_Train_ID is overwritten even if it
                // already held one. Only the fallback checks for an empty ID.
                selectedTrack.UI_Train_ID = train.GetUI_TrainID();
            }
        }

        /// <summary>
        /// This overload takes the Direction type that resolves in this namespace, which differs
        /// from RenviRen.Direction in the overload below. Any value other than Left maps to Left.
        /// </summary>
        internal static Direction Opposite(Direction dir)
        {
            if (dir == Direction.Left)
                return Direction.Right;
            return Direction.Left;
        }

        /// <summary>
        /// Swaps Left and Right. Neutral, and any other value, gives Neutral.
        /// </summary>
        internal static RenviRen.Direction Opposite(RenviRen.Direction dir)
        {
            if (dir == RenviRen.Direction.Left)
                return RenviRen.Direction.Right;
            if (dir == RenviRen.Direction.Right)
                return RenviRen.Direction.Left;
            return RenviRen.Direction.Neutral;
        }

        /// <summary>
        /// True only for a Left/Right or Right/Left pair. Equal directions, or any pair with
        /// Neutral, give false.
        /// </summary>
        internal static bool IsOpposing(RenviRen.Direction A, RenviRen.Direction B)
        {
            bool result = false;
            if (A == RenviRen.Direction.Left && B == RenviRen.Direction.Right)
                result = true;
            else if (A == RenviRen.Direction.Right && B == RenviRen.Direction.Left)
                result = true;
            return result;
        }

        /// <summary>
        /// Detaches the consist from the simulation. It empties the three platform-stop lists,
        /// unhooks events, disconnects from the schedule and drops the profile. simulation is set
        /// to null last because the earlier steps still go through it. After this, members that
        /// read simulation, such as Loc, will throw.
        /// </summary>
        internal void Unload()
        {
            if (PlatformStops != null)
            {
                // Each PlatformItem loses its Platform and UIInfo before its list is cleared, so
                // items still held elsewhere no longer point at those objects.
                foreach (PlatformItem p in PlatformStops)
                {
                    p.Platform = null;
                    p.UIInfo = null;
                }
                PlatformStops.Clear();
            }

            if (PlatformStopsActual != null)
            {
                foreach (PlatformItem p in PlatformStopsActual)
                {
                    p.Platform = null;
                    p.UIInfo = null;
                }
                PlatformStopsActual.Clear();
            }

            if (PlatformStopsHistory != null)
            {
                foreach (PlatformItem p in PlatformStopsHistory)
                {
                    p.Platform = null;
                    p.UIInfo = null;
                }
                PlatformStopsHistory.Clear();
            }
            // Building this delegate needs simulation. The empty catch lets Unload continue if
            // that step throws, for example on a second call when simulation is already null.
            try
            {
                na -= new ConsistStopStartChange(simulation.consist_onStopOrStart);
            }
            catch
            { }
            // Guarded by null checks, unlike the handler removal above, so a repeated Unload skips
            // these steps.
            if (simulation != null && simulation.schedule != null)
                simulation.schedule.DisconnectTrain(this);
            MaxTechAllowed = 0.0;
            profile = null;
            if(simulation != null && simulation.timer != null)
            {
                simulation.timer.OnTick -= new Common.Helpers.SimTimerTick(timer_OnTick);
            }
            simulation = null;
        }

        /// <summary>
        /// Forwards subscriptions straight to the private delegate ne, so raising the event means
        /// invoking ne.
        /// </summary>
        public event FreeShuntingComplete onFreeShuntingComplete {
            add
            {
                this.ne += value;
            }
            remove
            {
                this.ne -= value;
            }
        }

        /// <summary>
        /// Plain pass-through to the simulation's localization agent. It throws a
        /// NullReferenceException once Unload has set simulation to null.
        /// </summary>
        public Common.Helpers.LocalizationAgent Loc
        {
            get
            {
                return simulation.Loc;
            }
        }

        /// <summary>
        /// Computed lazily on the first read. It takes the ShuntRadioType of the first vehicle, by
        /// index, that has a non-empty one. The flag is set even when no vehicle has a value, so
        /// the result is cached from then on and later changes to the vehicles are not seen.
        /// </summary>
        public string ShuntRadioType
        {
            get
            {
                if (!computedShuntRadioType)
                {
                    computedShuntRadioType = true;
                    for (int i = 0; i < this.Vehicles.CarCount; i++)
                    {
                        if (!string.IsNullOrEmpty(this.Vehicles[i].ShuntRadioType))
                        {
                            shuntRadioType = this.Vehicles[i].ShuntRadioType;
                            break;
                        }
                    }
                }
                return shuntRadioType;
            }
        }

        /// <summary>
        /// Driver reports to the dispatcher that power is back. The call is placed from the head
        /// track's transceiver, and the result arrives in c_OnResultTrainCallsInForPower.
        /// </summary>
        void CallInForPowerAfterReturn()
        {
            DriverCommunication = true;
            CommConversation cm = new CommConversation(this, CommConversation.ConversationType.TrainCallsInAsThereIsPowerAgain, ID, Loc.Get(0, "Dispatcher") + " " + simulation.ThisBox, simulation);
            cm.ID = ID;
            cm.macros = new Dictionary<string, string>();
            cm.macros.Add("TRAIN", ID);
            cm.macros.Add("THISBOX", simulation.ThisBox);
            cm.macros.Add("TRACK", on.Last.FriendlyName);
            cm.OnResult += new CommConversation.CommConversationResult(c_OnResultTrainCallsInForPower);
            cm.Call(On.Last.Description, RenviRen.Comm.CommSystem.Transceivers.Track, RenviRen.Comm.CommSystem.Transceivers.Dispatcher);
        }

        void c_OnResultTrainCallsInForPower(CommConversation.CommResult result)
        {
            // Ack clears the earthed-catenary and emergency-brake flags and raises the
            // pantographs, so the train can draw power again.
            if (result == CommConversation.CommResult.Ack)
            {
                DidRunInToEarthedCatenary = false;
                EmergencyBrakeTriggered = false;
                vehicles.RaisePantoGraphs();
                DriverCommunication = false;
                return;
            }
            // Deny keeps the earthed flag set and schedules TimeTargetTrainPower 600 to 800
            // seconds ahead.
            if (result == CommConversation.CommResult.Deny)
            {
                TimeTargetTrainPower = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(600, 800));
                DriverCommunication = false;
                return;
            }
            // Indeterminate redials at once. Any result not handled here leaves
            // DriverCommunication true.
            if (result == CommConversation.CommResult.Indeterminate)
            {
                CallInForPowerAfterReturn();
            }
        }

        /// <summary>
        /// Driver stopped at signalAhead, which faces the wrong way, calls through that signal's
        /// transceiver. The retry time is set to DateTime.MaxValue first, so no second call is
        /// triggered while this one is open.
        /// </summary>
        void CallInForWrongDirectionAtSignal()
        {
            DriverCommunication = true;
            TimeToCallAboutBeingStoppedforWrongSignalDirection = DateTime.MaxValue;
            CommConversation cm = new CommConversation(this, CommConversation.ConversationType.TrainStoppedAtSignalWrongDirection, ID, Loc.Get(70, "Signal") + " " + signalAhead.Description, simulation);
            cm.ID = ID;
            cm.macros = new Dictionary<string, string>();
            cm.macros.Add("TRAIN", ID);
            cm.macros.Add("SIGNAL", signalAhead.Description);
            cm.macros.Add("THISBOX", simulation.ThisBox);
            cm.macros.Add("DIRECTION", HeadedTowards);
            cm.macros.Add("WRONGDIR", signalAhead.HeadedTowardsFriendly());
            cm.OnResult += new CommConversation.CommConversationResult(result_CallInForWrongDirectionAtSignal);
            simulation.commSystem.Connect(signalAhead.Description, RenviRen.Comm.CommSystem.Transceivers.Signal, cm);
        }

        /// <summary>
        /// DriverCommunication and CallingAboutSignalWrongExit are reset for every result. Only the
        /// retry time depends on the result.
        /// </summary>
        void result_CallInForWrongDirectionAtSignal(CommConversation.CommResult result)
        {
            DriverCommunication = false;
            if (result == CommConversation.CommResult.Proceed)
            {
                TrainContinuesInWrongDirection = true;
            }
            if (result == CommConversation.CommResult.Wait)
            {
                // Wait schedules the next call 240 to 360 seconds ahead. Indeterminate schedules
                // it 10 to 30 seconds ahead. Any other result except Proceed leaves it at
                // MaxValue, so no further call is scheduled.
                TimeToCallAboutBeingStoppedforWrongSignalDirection = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(240, 360));
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                TimeToCallAboutBeingStoppedforWrongSignalDirection = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(10, 30));
            }

            CallingAboutSignalWrongExit = false;
        }

        /// <summary>
        /// Driver sent the wrong way reports from the head track. WRONGDIR comes from the last
        /// track, using the consist's current direction.
        /// </summary>
        void CallInForWrongDirection()
        {
            DriverCommunication = true;
            CommConversation cm = new CommConversation(this, CommConversation.ConversationType.TrainSendInWrongDirection, ID, Loc.Get(0, "Dispatcher") + " " + simulation.ThisBox, simulation);

            cm.ID = ID;

            cm.macros = new Dictionary<string, string>();
            cm.macros.Add("TRAIN", ID);
            cm.macros.Add("THISBOX", simulation.ThisBox);
            cm.macros.Add("TRACK", on.Last.FriendlyName);
            cm.macros.Add("DIRECTION", HeadedTowards);
            cm.macros.Add("WRONGDIR", On.Last.HeadedTowardsFriendly(CurrentDirection));

            cm.OnResult += new CommConversation.CommConversationResult(c_OnResultCalledInForWrongDirection);
            cm.Call(On.Last.Description, RenviRen.Comm.CommSystem.Transceivers.Track, RenviRen.Comm.CommSystem.Transceivers.Dispatcher);
        }

        private void c_OnResultCalledInForWrongDirection(CommConversation.CommResult result)
        {
            // Ack lifts the emergency brake and swaps TrainIsSendInWrongDirection for
            // TrainContinuesInWrongDirection, which lets the train keep going.
            if (result == CommConversation.CommResult.Ack)
            {
                EmergencyBrakeTriggered = false;
                DriverCommunication = false;
                TrainIsSendInWrongDirection = false;
                TrainContinuesInWrongDirection = true;
                return;
            }
            // Only Indeterminate redials. Other results leave DriverCommunication true.
            if (result == CommConversation.CommResult.Indeterminate)
            {
                CallInForWrongDirection();
            }
        }

        /// <summary>
        /// Calls the dispatcher only when a stop signal or block section ahead can be named. With
        /// no name, no call is placed and DriverCommunication is reset.
        /// </summary>
        void CallInForStoppedLongTime()
        {
            string sig = "";
            sig = FindSignalWeAreStoppedAt(CurrentDirection);

            if (!string.IsNullOrEmpty(sig))
            {
                DriverCommunication = true;
                CommConversation cm = new CommConversation(this, CommConversation.ConversationType.TrainWaitingAtSignal, ID, Loc.Get(70, " Signal") + " " + sig, simulation);

                cm.ID = ID;
                cm.CalledTrain = this;
                cm.macros = new Dictionary<string, string>();
                cm.macros.Add("TRAIN", ID);
                cm.macros.Add("SIGNAL", sig);
                cm.macros.Add("THISBOX", simulation.ThisBox);
                TimeSpan span = simulation.timer.Now - TimeAtWhichTrainStopped;
                // The waiting time is rounded to whole minutes, so a stop of 7 minutes 40 seconds
                // reports "8". Math.Round uses its default midpoint rule here.
                cm.macros.Add("WAITINGTIME", Convert.ToString((int)Math.Round(span.TotalMinutes)));

                cm.OnResult += new CommConversation.CommConversationResult(c_OnResult);
                simulation.commSystem.Connect(sig, RenviRen.Comm.CommSystem.Transceivers.Signal, cm);
            }
            else
                DriverCommunication = false;
        }

        /// <summary>
        /// DriverCommunication is reset whatever the result, since every branch below only
        /// reschedules or clears timers.
        /// </summary>
        private void c_OnResult(CommConversation.CommResult result)
        {
            DriverCommunication = false;
            if (result == CommConversation.CommResult.Indeterminate) //Re - Trigger
            {
                // Indeterminate picks a new call time 2 to 5 minutes ahead and clears the waiting
                // flag, so the call can be placed again.
                TimeToCallAboutBeingStopped = RandomFutureMinutes(2, 5);
                WaitingToCallAboutBeingStopped = false;
            }
            if (result == CommConversation.CommResult.Ack) //Move Out
            {
                TimeAtWhichTrainStopped = DateTime.MaxValue;
                TimeToCallAboutBeingStopped = DateTime.MaxValue;
            }
            if (result == CommConversation.CommResult.Proceed)   //ROP
            {
                // Proceed makes the prepared orders current. PreparedOrders is cleared only after
                // the new list has been built from it, and UpdateOrders then acts on that new
                // list.
                CurrentOrders = new MovementOrderList(this.PreparedOrders);
                PreparedOrders.Clear();
                UpdateOrders();
                TimeAtWhichTrainStopped = DateTime.MaxValue;
                TimeToCallAboutBeingStopped = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Emergency call after the train left catenary. Results arrive in
        /// c_OnResultDidLeaveCatenary.
        /// </summary>
        void CallInForLeaveCatenary()
        {
            DriverCommunication = true;
            CommConversation cm = new CommConversation(this,
                CommConversation.ConversationType.TrainEmergencyCallOfDriverAfterLeavingCatenary, ID, Loc.Get(0, "Dispatcher") + " " + simulation.ThisBox, simulation);

            cm.ID = ID;
            cm.macros = new Dictionary<string, string>();
            cm.macros.Add("TRAIN", ID);
            cm.macros.Add("THISBOX", simulation.ThisBox);
            cm.macros.Add("TRACK", on.Last.FriendlyName);

            cm.OnResult += new CommConversation.CommConversationResult(c_OnResultDidLeaveCatenary);
            cm.Call(On.Last.Description, RenviRen.Comm.CommSystem.Transceivers.Track, RenviRen.Comm.CommSystem.Transceivers.Dispatcher);
        }

        private void c_OnResultDidLeaveCatenary(CommConversation.CommResult result)
        {
            if (result == CommConversation.CommResult.Ack)
            {
                EmergencyBrakeTriggered = false;
                vehicles.LowerPantoGraphs();
                DriverCommunication = false;
                return;
            }

            // AllowAlternative ends the game as a severe failure.
            if (result == CommConversation.CommResult.AllowAlternative)
            {
                simulation.EndSevere(simulation.Loc.Get(19, "Oh No!"), simulation.Loc.Get(17, "OK"), simulation.Loc.Get(15, "You endangered the lives of several workers! You're FIRED!"));
                return;
            }
            // Every result other than Ack and AllowAlternative redials, not only Indeterminate.
            CallInForLeaveCatenary();
        }

        /// <summary>
        /// Emergency call after running into earthed catenary. It follows the same pattern as the
        /// leave-catenary call.
        /// </summary>
        void CallInForRunIntoEarthedCatenary()
        {
            DriverCommunication = true;

            CommConversation cm = new CommConversation(this, CommConversation.ConversationType.TrainEmergencyCallOfDriverAfterEarthingIndicent, ID, Loc.Get(0, "Dispatcher") + " " + simulation.ThisBox, simulation);

            cm.ID = ID;
            cm.macros = new Dictionary<string, string>();
            cm.macros.Add("TRAIN", ID);
            cm.macros.Add("THISBOX", simulation.ThisBox);
            cm.macros.Add("TRACK", on.Last.FriendlyName);

            cm.OnResult += new CommConversation.CommConversationResult(c_OnResultDidRunIntoEarthedCatenary);
            cm.Call(On.Last.Description, RenviRen.Comm.CommSystem.Transceivers.Track, RenviRen.Comm.CommSystem.Transceivers.Dispatcher);

        }

        private void c_OnResultDidRunIntoEarthedCatenary(CommConversation.CommResult result)
        {
            // Ack only lowers the pantographs. DriverCommunication, EmergencyBrakeTriggered and
            // DidRunInToEarthedCatenary stay as they are. In this file,
            // c_OnResultTrainCallsInForPower is the handler that clears the latter two.
            if (result == CommConversation.CommResult.Ack)
            {
                vehicles.LowerPantoGraphs();
                return;
            }

            if (result == CommConversation.CommResult.AllowAlternative)
            {
                simulation.EndSevere(simulation.Loc.Get(19, "Oh No!"), simulation.Loc.Get(17, "OK"), simulation.Loc.Get(15, "You endangered the lives of several workers! You're FIRED!"));
                return;
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                CallInForRunIntoEarthedCatenary();
            }
        }

        /// <summary>
        /// Emergency call after the train ran into a possession. Results arrive in
        /// c_OnResultDidRunIntoPossession.
        /// </summary>
        void CallInForRunIntoPossession()
        {
            DriverCommunication = true;
            CommConversation cm = new CommConversation(
                this, CommConversation.ConversationType.TrainEmergencyCallOfDriver, ID, 
                Loc.Get(0, "Dispatcher") + " " + simulation.ThisBox, simulation);

            cm.ID = ID;
            cm.macros = new Dictionary<string, string>();
            cm.macros.Add("TRAIN", ID);
            cm.macros.Add("THISBOX", simulation.ThisBox);
            cm.macros.Add("TRACK", on.Last.FriendlyName);

            cm.OnResult += new CommConversation.CommConversationResult(c_OnResultDidRunIntoPossession);
            cm.Call(On.Last.Description, RenviRen.Comm.CommSystem.Transceivers.Track, RenviRen.Comm.CommSystem.Transceivers.Dispatcher);
        }

        private void c_OnResultDidRunIntoPossession(CommConversation.CommResult result)
        {
            // Ack releases the brake, clears the possession flag and sets
            // MayProceedOutOfPossession, so the train may leave the possession.
            if (result == CommConversation.CommResult.Ack)
            {
                EmergencyBrakeTriggered = false;
                DriverCommunication = false;
                DidRunInToPossession = false;
                MayProceedOutOfPossession = true;
                return;
            }

            if (result == CommConversation.CommResult.AllowAlternative)
            {
                DriverCommunication = true;
                simulation.EndSevere(simulation.Loc.Get(19, "Oh No!"), simulation.Loc.Get(17, "OK"), simulation.Loc.Get(15, "You endangered the lives of several workers! You're FIRED!"));
                return;
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                CallInForRunIntoPossession();
            }
        }

        /// <summary>
        /// Reports a brake defect. SIGNAL holds a phone name only when the head track is Interior;
        /// on any other track it is an empty string.
        /// </summary>
        void CallInForBrakeDefect()
        {
            DriverCommunication = true;
            CommConversation cm = new CommConversation(this, CommConversation.ConversationType.TrainCallOfDriverBrakeDefect, ID, Loc.Get(0, "Dispatcher") + " " + simulation.ThisBox, simulation);
            cm.SelectedTrain = this;
            cm.ID = ID;
            cm.macros = new Dictionary<string, string>();
            cm.macros.Add("TRAIN", ID);

            cm.macros.Add("THISBOX", simulation.ThisBox);
            cm.macros.Add("TRACK", on.Last.FriendlyName);
            string test = "";
            if (On.Last.TrackType == RenviRen.Infrastructure.Track.Type.Interior)
            {
                test = simulation.TranslateTrackToPhone(On.Last);
            }
            cm.macros.Add("SIGNAL", test);


            cm.OnResult += new CommConversation.CommConversationResult(c_OnResultCallsInFordefect);
            cm.Call(On.Last.Description, RenviRen.Comm.CommSystem.Transceivers.Track, RenviRen.Comm.CommSystem.Transceivers.Dispatcher);
        }

        void c_OnResultCallsInFordefect(CommConversation.CommResult result)
        {
            // Ack keeps the emergency brake on and raises the pantographs on electric trains. It
            // schedules the repaired call between MINSTATIONDWELLINGTIMEAT100 and 300 seconds
            // ahead.
            if (result == CommConversation.CommResult.Ack)
            {
                EmergencyBrakeTriggered = true;
                if (vehicles.IsElectricTrain)
                {
                    vehicles.RaisePantoGraphs();
                }
                TimeToCallAboutBeingRepaired = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(MINSTATIONDWELLINGTIMEAT100, 300));
                DriverCommunication = false;
            }
            // AllowAlternative also keeps the brake on but lowers the pantographs, and the repair
            // takes 600 to 1020 seconds. Neither branch returns, which is harmless because the
            // result can match only one branch.
            if (result == CommConversation.CommResult.AllowAlternative)
            {
                EmergencyBrakeTriggered = true;
                if (vehicles.IsElectricTrain)
                {
                    vehicles.LowerPantoGraphs();
                }
                TimeToCallAboutBeingRepaired = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(600, 1020));
                DriverCommunication = false;
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                CallInForBrakeDefect();
            }
        }

        /// <summary>
        /// Reports the brake defect as repaired. The SIGNAL macro rule is the same as in
        /// CallInForBrakeDefect.
        /// </summary>
        void CallInForDefectRepaired()
        {
            DriverCommunication = true;
            CommConversation cm = new CommConversation(this, CommConversation.ConversationType.TrainCallOfDriverBrakeDefectRepaired, ID, Loc.Get(0, "Dispatcher") + " " + simulation.ThisBox, simulation);
            cm.ID = ID;
            cm.SelectedTrain = this;
            cm.macros = new Dictionary<string, string>();
            cm.macros.Add("TRAIN", ID);

            cm.macros.Add("THISBOX", simulation.ThisBox);
            cm.macros.Add("TRACK", on.Last.FriendlyName);
            string test = "";
            if (On.Last.TrackType == RenviRen.Infrastructure.Track.Type.Interior)
            {
                test = simulation.TranslateTrackToPhone(On.Last);
            }
            cm.macros.Add("SIGNAL", test);

            cm.OnResult += new CommConversation.CommConversationResult(c_OnResultCallsInForContinue);
            cm.Call(On.Last.Description, RenviRen.Comm.CommSystem.Transceivers.Track, RenviRen.Comm.CommSystem.Transceivers.Dispatcher);
        }

        void c_OnResultCallsInForContinue(CommConversation.CommResult result)
        {
            // Ack clears both the emergency brake and DefectiveEmergencyBrake, so the train can
            // move again.
            if (result == CommConversation.CommResult.Ack)
            {
                EmergencyBrakeTriggered = false;
                DefectiveEmergencyBrake = false;
                if (vehicles.IsElectricTrain)
                {
                    vehicles.RaisePantoGraphs();
                }
                DriverCommunication = false;
                return;
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                CallInForDefectRepaired();
            }
        }

        /// <summary>
        /// The neighbouring box's dispatcher calls this box about this train arriving on the wrong
        /// line. The caller label and the dialled party are the neighbour's title-cased name, not
        /// the train ID.
        /// </summary>
        public void NeighbourCallsAboutUnexpectedWronglineTrain()
        {
            DriverCommunication = true;
            string neighbour = simulation.NeighbourName(On.Last.Description);

            CommConversation cm =
                new CommConversation(
                    this, CommConversation.ConversationType.NeighbourComplainsTrainArrivingWrongLine,
                    simulation.Loc.Get(0, "Dispatcher") + " " + neighbour.TitleCase(), 
                    simulation.Loc.Get(0, "Dispatcher") + " " + neighbour.TitleCase(), simulation);

            cm.macros = new Dictionary<string, string>();
            cm.macros.Add("THISBOX", simulation.ThisBox);
            cm.macros.Add("NEIGHBOUR", neighbour);
            cm.macros.Add("TRAIN", ID);

            // Tag carries the consist, and the handler is hooked on OnResultSenderTag, so it
            // receives the conversation and the tag as well.
            cm.Tag = this;

            cm.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(c_OnResultSenderTag);
            cm.Call(neighbour.TitleCase(), RenviRen.Comm.CommSystem.Transceivers.Dispatcher, RenviRen.Comm.CommSystem.Transceivers.Dispatcher);
        }

        private void c_OnResultSenderTag(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            // Ack ends the game with a warning.
            if (result == CommConversation.CommResult.Ack)
            {
                DriverCommunication = false;
                simulation.EndWarning(simulation.Loc.Get(19, "Oh No!"), simulation.Loc.Get(17, "OK"),
                    simulation.Loc.Get(21));
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                NeighbourCallsAboutUnexpectedWronglineTrain();
            }
        }

        
        /// <summary>
        /// Driver asks the dispatcher for orders through the first signal ahead. Results arrive in
        /// callOrderResult.
        /// </summary>
        void CallInForOrder()
        {
            DriverCommunication = true;
            Signal s = FirstSignalAhead();
            // FirstSignalAhead can return null. Then no call is made and a later attempt is
            // scheduled, as after an Indeterminate result.
            if (s == null)
            {
                DriverCommunication = false;
                DoingCallOrder = false;
                SetTimeOut(simulation.RandomProvider.Next(5000, 15000));
                return;
            }
            CommConversation cm = new CommConversation(this, CommConversation.ConversationType.TrainCallsDispatcherForOrder, ID, Loc.Get(70, "Signal") + " " + s.Description, simulation);
            cm.ID = ID;
            cm.macros = new Dictionary<string, string>();
            cm.macros.Add("THISBOX", simulation.ThisBox);
            cm.macros.Add("TRAIN", ID);
            cm.OnResult += new CommConversation.CommConversationResult(callOrderResult);
            cm.Call(s.Description, RenviRen.Comm.CommSystem.Transceivers.Signal, RenviRen.Comm.CommSystem.Transceivers.Dispatcher);
        }

        void callOrderResult(CommConversation.CommResult result)
        {
            // Ack submits orders and then runs UpdateOrders. Each branch here clears
            // DoingCallOrder, so a new order call can start.
            if (result == CommConversation.CommResult.Ack) //Issue New Orders
            {
                SubmitOrders();
                UpdateOrders();
                DriverCommunication = false;
                DoingCallOrder = false;
            }
            if (result == CommConversation.CommResult.Proceed) // ROP
            {
                // Proceed drops the first current order, the one held at the signal, before
                // UpdateOrders runs.
                CurrentOrders.RemoveFirst();
                UpdateOrders();
                DoingCallOrder = false;
                DriverCommunication = false;
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                DriverCommunication = false;
                DoingCallOrder = false;
                // Indeterminate schedules a retry through SetTimeOut with 5000 to 15000, the same
                // value used when no signal is found.
                SetTimeOut(simulation.RandomProvider.Next(5000, 15000));
            }
        }

        /// <summary>
        /// Driver announces readiness to depart through the first signal ahead.
        /// </summary>
        private void CallDispatcherReadyForDeparture()
        {
            DriverCommunication = true;

            Signal s = FirstSignalAhead();
            if (s != null && this.On.Last != null)
            {
                CommConversation cm = new CommConversation(this, CommConversation.ConversationType.TrainAnnouncesReadyForDeparture, ID, Loc.Get(70, "Signal") + " " + s.Description, simulation);
                cm.ID = ID;
                cm.macros = new Dictionary<string, string>();
                cm.macros.Add("THISBOX", simulation.ThisBox);
                cm.macros.Add("TRAIN", ID);
                cm.macros.Add("TRACK", On.Last.FriendlyName);

                cm.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(readyForDeparture);
                cm.Call(s.Description, RenviRen.Comm.CommSystem.Transceivers.Signal, RenviRen.Comm.CommSystem.Transceivers.Dispatcher);
            }
            else
            {
                DriverCommunication = false;
                DepartureApprovedAfterMO = true;
                TimeToCallReadyForDeparture = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Names what the train is held at. It walks the train's head network element and then the
        /// network ahead of it. A block-section track returns its short description, and a signal
        /// facing the given direction returns its description. It returns an empty string if
        /// neither is found.
        /// </summary>
        string FindSignalWeAreStoppedAt(Direction direction)
        {
            string sig = string.Empty;

            if (OnNetwork.Count > 0)
            {
                var q = ComputeNetworkAhead(OnNetwork.Last);
                NetworkQueue q2 = new NetworkQueue();
                q2.Enqueue(OnNetwork.Last);
                q2.Enqueue(q);
                var rn = simulation.network;
                for (int i = 0; i < q2.Count; i++)
                {
                    bool pop = false;
                    if (rn.IsTrack(q2[i]))
                    {
                        var t = rn.Get(q2[i]).SimObject as Track;
                        if (t.IsBlockSection)
                        {
                            sig = t.BlockSection.ShortDescription;
                            break;
                        }
                        else
                        {
                            // For a track that is not a block section, it checks this entry and
                            // the next two. A block section two entries ahead therefore wins over
                            // a signal lying between them.
                            for (int ii = i; ii < System.Math.Min(q2.Count, i + 3); ii++)
                            // SOmetimes if the Block has junctions and points, I only see the first point..
                            {
                                if(rn.IsTrack(q2[ii]))
                                {
                                    var tt = rn.Get(q2[ii]).SimObject as Track;
                                    if (tt.IsBlockSection)
                                    {
                                        sig = tt.BlockSection.ShortDescription;
                                        pop = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if(pop)
                    {
                        break;
                    }
                    // Reached only when no block section was found for this entry. Only signals
                    // whose direction matches the converted direction count.
                    if (rn.IsSignal(q2[i]))
                    {
                        var s = rn.Get(q2[i]).SimObject as Signal;
                        if (s.SignalDirection == Veh2Sig(direction))
                        {
                            sig = s.Description;
                            break;
                        }
                    }
                }
            }
            return sig;
        }

        /// <summary>
        /// Returns the first signal facing the given direction on the train's head network element
        /// or the network ahead of it, or null if there is none.
        /// </summary>
        Signal FirstSignalAheadV2(Direction direction)
        {
            Signal result = null;
            if (OnNetwork.Count > 0)
            {
                var q = ComputeNetworkAhead(OnNetwork.Last);
                NetworkQueue q2 = new NetworkQueue();
                q2.Enqueue(OnNetwork.Last);
                q2.Enqueue(q);
                var rn = simulation.network;
                for (int i = 0; i < q2.Count; i++)
                {
                    if (rn.IsSignal(q2[i]))
                    {
                        var s = rn.Get(q2[i]).SimObject as Signal;
                        if (s.SignalDirection == Veh2Sig(direction))
                        {
                            result = s;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Searches the full traversal for the first track with a signal in the current direction.
        /// The search starts at index On.Count - 1, so the first On.Count - 1 entries are skipped.
        /// </summary>
        Signal FirstSignalAhead()
        {
            Signal result = null;
            var q = FullTraversal();
            for (int i = On.Count-1; i < q.Count; i++)
            {
                if (q[i].Signal(CurrentDirection) != null)
                {
                    result = q[i].Signal(CurrentDirection);
                    break;
                }
            }
            // If the traversal holds no such signal, it follows Next from the traversal's last
            // track. The step counter caps that walk at 100000 steps so a looping track graph
            // cannot hang it.
            if(result == null)
            {
                var t = q.Last;
                int annoyingHelper = 0;
                while (t != null && t.Signal(CurrentDirection) == null)
                {
                    t = t.Next(CurrentDirection);
                    annoyingHelper++;
                    if (annoyingHelper > 100000)
                        break;
                }
                if (t != null && t.Signal(CurrentDirection) != null)
                {
                    result = t.Signal(CurrentDirection);
                }
            }
            return result;
        }

        /// <summary>
        /// Ack approves departure and stops further announcements. Indeterminate retries 5 to 10
        /// seconds later. Other results leave DriverCommunication true.
        /// </summary>
        void readyForDeparture(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Ack)
            {
                DriverCommunication = false;
                DepartureApprovedAfterMO = true;
                TimeToCallReadyForDeparture = DateTime.MaxValue;
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                DriverCommunication = false;
                TimeToCallReadyForDeparture = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(5, 10));
            }
        }
    }
}
