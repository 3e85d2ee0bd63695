/*
 * Places the driver's radio calls to the dispatcher for a consist and acts on the answers. Each
 * call method that starts a conversation sets DriverCommunication to true, builds a
 * CommConversation whose macros dictionary fills placeholders such as THISBOX, TRAIN or TRACK, and
 * subscribes a result handler. Every result handler here sets DriverCommunication back to false
 * and moves one "time to call" field: a short retry when the answer is Indeterminate, or
 * DateTime.MaxValue or a long delay once the call has been dealt with. ConnectConversation
 * attaches these same handlers by conversation type to conversations built elsewhere. Small
 * helpers give a G-lock delay from train length, the nearest stop signal ahead and the display
 * train ID.
 */
using System;
using System.Collections.Generic;
using RenviRen.Comm;
using RenviRen.Infrastructure;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.MovementOrders;
using RenviRen.UI.Buttons;

namespace RenviRen.Vehicles
{
    public partial class Consist
	{
		#region Crossing, Switch, Steering, Departing

        /// <summary>
        /// Reports that the supervisor at a crashed level crossing has finished, so the crash state
        /// can be cleared once the dispatcher acknowledges.
        /// </summary>
        private void CallInForSupervisorCompletion()
        {
            // The flag stays set until superVisorCompleteResult runs, so the consist counts as
            // busy on the radio for the whole conversation.
            this.DriverCommunication = true;
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.RRCrossingIncidentSupervisorOnSiteComplete, this.ID, "", simulation);
            
            // The crossing location is read before the macros are filled, so LOCATION names the
            // crossing where the consist crashed.
            string location = this.GetCrashedCrossingLocation();
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("THISBOX", simulation.ThisBox);
            conversation.macros.Add("TRAIN", ID);
            conversation.macros.Add("LOCATION", location);
            // The handler is subscribed before Call so that no result can be raised with nobody
            // listening.
            conversation.OnResult += superVisorCompleteResult;
            // The crossing, G-lock and external emergency calls use conversation.Call with both
            // the Track and Dispatcher transceivers. The stack and virtual signal calls go through
            // simulation.commSystem.Connect with only the Track transceiver.
            conversation.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Ack clears both the crossing crash and the emergency brake, which ends the incident for
        /// this consist. Indeterminate retries after 1 to 2 minutes. Deny or Wait leave
        /// TimeToCallAboutSupervisorCompletion unchanged.
        /// </summary>
        private void superVisorCompleteResult(CommConversation.CommResult result)
        {
            this.DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                this.IsCrashedAtCrossing = false;
                this.EmergencyBrakeTriggered = false;
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                // An unanswered call is tried again quickly, so the crash cannot stay open just
                // because the call was missed.
                this.TimeToCallAboutSupervisorCompletion = simulation.FutureMinutes(1, 2);
            }
        }

        /// <summary>
        /// Asks the dispatcher to let the train pull ahead through a G-lock. The call names the
        /// lock and its length.
        /// </summary>
        private void CallInForGLockPullAhead()
        {

            DriverCommunication = true;

            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.TrainCallsInForGLockPullAhead,
                this.ID, "", simulation);

            conversation.ID = this.ID;
            // "???" stands in when there is no current G-lock, so the SWLOCK macro always has a
            // value.
            string glockName = this.CurrentGLock == null ? "???" : this.CurrentGLock.Description;

            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("THISBOX", simulation.ThisBox);
            conversation.macros.Add("TRAIN", ID);
            conversation.macros.Add("SWLOCK", glockName);
            // The length is formatted with an "m" suffix, for example a CurrentGLockLength of 120
            // gives "120m".
            conversation.macros.Add("LENGTH", CurrentGLockLength.ToString() + "m");
            conversation.OnResult += GLockPullUpResult;

            conversation.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }


        /// <summary>
        /// Sets when the driver next calls about being unable to set up the G-lock. Ack waits 3 to
        /// 5 minutes and Indeterminate waits 0.2 to 0.4 minutes, which is 12 to 24 seconds. Deny
        /// changes nothing.
        /// </summary>
        private void GLockPullUpResult(CommConversation.CommResult result)
        {
            this.DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                this.TimetoCallAboutUnableToSetupGLock = simulation.FutureMinutes(3, 5);
            }
            else if (result == CommConversation.CommResult.Wait)
            {
                // Wait pushes the next call out to between 10 minutes and
                // DEPARTUREDELAY_NON_PASSENGERS.
                this.TimetoCallAboutUnableToSetupGLock = simulation.FutureMinutes(10, DEPARTUREDELAY_NON_PASSENGERS);
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                // The short Indeterminate delay makes a missed call come back almost at once.
                this.TimetoCallAboutUnableToSetupGLock = simulation.FutureMinutes(0.2, 0.4);
            }
        }

        /// <summary>
        /// Requests a switch lock (G-lock) from the dispatcher. The result goes to GLockResult,
        /// which uses the same delays as the pull-ahead call but sets TimetoCallRequestGLock
        /// instead.
        /// </summary>
        private void CallDispatcherForSwitchLock(SwitchLockOrder order)
        {
            this.DriverCommunication = true;

            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.TrainCallsInForGLock, 
                this.ID, "", simulation);
            
            conversation.ID = this.ID;
            // As in the pull-ahead call, a null CurrentGLock is sent as "???" rather than failing.
            string glockName = this.CurrentGLock == null ? "???" : this.CurrentGLock.Description;

            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("THISBOX", simulation.ThisBox);
            conversation.macros.Add("TRAIN", ID);
            conversation.macros.Add("SWLOCK", glockName);
            conversation.OnResult += GLockResult;

            conversation.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Ack waits 3 to 5 minutes and Wait waits from 10 minutes up to
        /// DEPARTUREDELAY_NON_PASSENGERS. Indeterminate retries after 12 to 24 seconds. Deny leaves
        /// TimetoCallRequestGLock as it was.
        /// </summary>
        private void GLockResult(CommConversation.CommResult result)
        {
            this.DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                this.TimetoCallRequestGLock = simulation.FutureMinutes(3, 5);
            }
            else if (result == CommConversation.CommResult.Wait)
            {
                this.TimetoCallRequestGLock = simulation.FutureMinutes(10, DEPARTUREDELAY_NON_PASSENGERS);
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimetoCallRequestGLock = simulation.FutureMinutes(0.2, 0.4);
            }
        }

        #endregion

        //External Emergency
        #region External Emergency

        private void DriverCallsforExitingStack()
        {
            // The driver asks to leave a network stack. On.Last.FriendlyName goes both into the
            // constructor and into the STACK macro.
            this.DriverCommunication = true;
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.NetworkStackDriverCallsToExit, this.ID, On.Last.FriendlyName, simulation);

            conversation.ID = this.ID;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("TRAIN", ID);
            conversation.macros.Add("STACK", On.Last.FriendlyName);
            conversation.macros.Add("THISBOX", simulation.ThisBox);

            // OnResultSenderTag is used rather than OnResult because ExitStack_Result needs the
            // conversation itself to read the track the dispatcher selected.
            conversation.OnResultSenderTag += ExitStack_Result;

            // Connect is used, as in the virtual signal calls, instead of conversation.Call.
            simulation.commSystem.Connect(On.Last.Description, CommSystem.Transceivers.Track, conversation);
        }
        /// <summary>
        /// Shared by the enter-stack and exit-stack calls. Ack steers the consist to the selected
        /// track. Indeterminate retries after 4 to 12 seconds and Deny after 8 to 12 minutes. Any
        /// other result leaves TimeToCallComplainVirtualRouteProblem unchanged. DriverCommunication
        /// is cleared last, after every branch.
        /// </summary>
        private void ExitStack_Result(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimeToCallComplainVirtualRouteProblem = simulation.FutureSeconds(4, 12);
            }
            else if (result == CommConversation.CommResult.Ack)
            {
                Track selectedTrack = conversation.SelectedTrack;
                RenviRen.Direction sigdir = Veh2Sig(this.CurrentDirection);
                // The end button name is built from "T" followed by the selected Track's string
                // form. The first end button on that track facing the signal direction becomes the
                // movement target.
                EndButton exitButton = this.simulation.EndButtonByName(this.simulation.routeList.network.GetFindFirstEndButton("T" + selectedTrack, sigdir));
                this.MovOp.Target = exitButton;

                // MaxValue stops further complaint calls, because the consist now has a target.
                this.TimeToCallComplainVirtualRouteProblem = DateTime.MaxValue;
            }
            else if (result == CommConversation.CommResult.Deny)
            {
                // After a refusal the driver waits several minutes before calling again, instead
                // of retrying at once.
                this.TimeToCallComplainVirtualRouteProblem = simulation.FutureMinutes(8, 12);
            }
            this.DriverCommunication = false;
        }

        private void DriverCallsforEnteringStack()
        {
            // Builds the same macros as the exit call and uses the NetworkStackDriverCallsToEnter
            // type.
            this.DriverCommunication = true;
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.NetworkStackDriverCallsToEnter, this.ID, On.Last.FriendlyName, simulation);

            conversation.ID = this.ID;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("TRAIN", ID);
            conversation.macros.Add("STACK", On.Last.FriendlyName);
            conversation.macros.Add("THISBOX", simulation.ThisBox);


            // An acknowledged enter request is handled by ExitStack_Result too, so it also sets
            // MovOp.Target to the end button on the selected track.
            conversation.OnResultSenderTag += ExitStack_Result;

            simulation.commSystem.Connect(On.Last.Description, CommSystem.Transceivers.Track, conversation);
        }       

        /// <summary>
        /// Reports the simulation's current external emergency. The station, platform and train
        /// come from CurrentEmergency rather than from this consist, so TRAIN may name a different
        /// train.
        /// </summary>
        private void CallDispatcherForExternalEmergency()
        {
            this.DriverCommunication = true;
            // The counter is raised before the conversation is built, so the first call sees
            // TimesCalled equal to 1.
            simulation.CurrentEmergency.TimesCalled += 1;
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.ExternalEmergencyTrain, 
                this.ID, "", simulation);
           
           
            // The emergency type is copied onto the conversation along with the macros.
            conversation.EmergencyType = simulation.CurrentEmergency.EmergencyType;
            conversation.ID = this.ID;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("THISBOX", simulation.ThisBox);
            conversation.macros.Add("STATION", this.simulation.CurrentEmergency.Station);
            conversation.macros.Add("PLATFORM", this.simulation.CurrentEmergency.Platform);
            conversation.macros.Add("TRAIN", this.simulation.CurrentEmergency.TrainID);

            conversation.OnResult += this.externalEmergencyResult;
            // TimesCalled was raised above, so the first test holds only on the first call for the
            // current emergency. Only that call is marked as an incoming alarm call.
            if (simulation.CurrentEmergency.TimesCalled <= 1 && simulation.RandomProvider.Next(100) < 100)
            {
                conversation.IsIncomingAlarmCall = true;
            }

            conversation.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);

        }

        /// <summary>
        /// Ack schedules the next report between 10 minutes and DEPARTUREDELAY_NON_PASSENGERS and
        /// records that the dispatcher knows. Indeterminate retries after 0.1 to 0.2 minutes, which
        /// is 6 to 12 seconds. Other results leave the timer as it was.
        /// </summary>
        private void externalEmergencyResult(CommConversation.CommResult result)
        {
            this.DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                this.TimeToCallInitialExternalEmergency = simulation.FutureMinutes(10, DEPARTUREDELAY_NON_PASSENGERS);
                // This flag lives on the shared CurrentEmergency, not on the consist, so every
                // consist sees it.
                this.simulation.CurrentEmergency.DispatcherNotifiedOfEmergency = true;
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimeToCallInitialExternalEmergency = simulation.FutureMinutes(0.1, 0.2);
            }
        }

        /// <summary>
        /// Tells the dispatcher that the current external emergency is over. It uses the same
        /// macros and emergency type as the initial report.
        /// </summary>
        private void CallForExternalEmergencyComplete()
        {
            this.DriverCommunication = true;
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.ExternalEmergencyComplete,
                this.ID, "", simulation);

            conversation.EmergencyType = simulation.CurrentEmergency.EmergencyType;
            conversation.ID = this.ID;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("THISBOX", simulation.ThisBox);
            conversation.macros.Add("STATION", this.simulation.CurrentEmergency.Station);
            conversation.macros.Add("PLATFORM", this.simulation.CurrentEmergency.Platform);
            conversation.macros.Add("TRAIN", this.simulation.CurrentEmergency.TrainID);

            conversation.OnResult += this.externalEmergencyCompleteResult;

            conversation.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);

        }


        /// <summary>
        /// Indeterminate retries after 12 to 24 seconds. Ack ends the emergency, and other results
        /// leave the timer unchanged.
        /// </summary>
        private void externalEmergencyCompleteResult(CommConversation.CommResult result)
        {
            this.DriverCommunication = false;
            if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimeToCallCompleteExternalEmergency = simulation.FutureMinutes(0.2, 0.4);
            }
            else if (result == CommConversation.CommResult.Ack)
            {
                // MaxValue stops further completion calls before the shared emergency is reset.
                this.TimeToCallCompleteExternalEmergency = DateTime.MaxValue;
                this.simulation.CurrentEmergency.Reset();
                // The consist's timeout restarts 30 to 60 seconds ahead. Its call about being
                // stopped is then recomputed, so normal stopped-train calls follow the emergency.
                this.ResetTimeOut(this.simulation.FutureMinutes(0.5, 1.0));
                this.ComputeTimeToCallAboutBeingStopped();
            }
        }

        #endregion

        //Virtual Signal
        #region Virtual Signal

        private void DriverCallsWaitingAtVirtualSignal()
        {
            this.DriverCommunication = true;
            // The driver reports waiting at a virtual signal. TRACK names the location from
            // On.Last.FriendlyName.
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.TrainWaitingAtVirtualSignal, this.ID, On.Last.FriendlyName, simulation);

            conversation.ID = this.ID;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("TRAIN", ID);
            conversation.macros.Add("TRACK", On.Last.FriendlyName);
            conversation.macros.Add("THISBOX", simulation.ThisBox);

            conversation.OnResult += this.StoppedAtVirtualSignalResult;

            // StoppedAtVirtualSignalResult, which is subscribed above, schedules the next call and
            // clears DriverCommunication.
            simulation.commSystem.Connect(On.Last.Description, CommSystem.Transceivers.Track, conversation);
        }

        /// <summary>
        /// An unanswered call is retried in 10 seconds up to the departure delay, as in the other
        /// virtual signal handlers. Any real answer makes the driver wait 8 to 12 minutes.
        /// </summary>
        private void StoppedAtVirtualSignalResult(CommConversation.CommResult result)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimeToCallAboutBeingStoppedAtVirtualSignal = simulation.FutureSeconds(10, DEPARTUREDELAY_NON_PASSENGERS);
            }
            else
            {
                this.TimeToCallAboutBeingStoppedAtVirtualSignal = simulation.FutureMinutes(8.0, 12.0);
            }
            this.DriverCommunication = false;
        }

        /// <summary>
        /// The driver complains that the virtual signal's target is occupied. TARGET reads
        /// TargetInfo.CurrentTarget, so a current target must be set before this is called.
        /// </summary>
        private void DriverCallsToComplainTargetOccupied()
        {
            this.DriverCommunication = true;
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.VSignal_TargetOccupied, this.ID, On.Last.FriendlyName, simulation);

            conversation.ID = this.ID;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("TRAIN", ID);
            conversation.macros.Add("TRACK", On.Last.FriendlyName);
            // CurrentTarget.FriendlyName is read here without a null check, and the same is done
            // in the obstructed, confused, couple-partner and turnaround calls.
            conversation.macros.Add("TARGET", this.TargetInfo.CurrentTarget.FriendlyName);
            conversation.macros.Add("THISBOX", simulation.ThisBox);

            conversation.OnResult += this.TargetOccupiedResult;

            simulation.commSystem.Connect(On.Last.Description, CommSystem.Transceivers.Track, conversation);
        }

        /// <summary>
        /// Ack clears the virtual route problem and stops further complaints. Indeterminate retries
        /// after 5 to 10 seconds. Deny or Wait leave both the timer and the problem as they were.
        /// </summary>
        private void TargetOccupiedResult(CommConversation.CommResult result)
        {
            this.DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                this.TimeToCallComplainVirtualRouteProblem = DateTime.MaxValue;
                this.VirtualRouteProblem = TargetOrderInfo.TargetOrderProblem.None;
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimeToCallComplainVirtualRouteProblem = simulation.FutureSeconds(5, 10);
            }
        }

        /// <summary>
        /// Same layout as the occupied complaint, with the VSignal_TargetObstructed type and its
        /// own handler.
        /// </summary>
        private void DriverCallsToComplainTargetObstructed()
        {
            this.DriverCommunication = true;
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.VSignal_TargetObstructed, this.ID, On.Last.FriendlyName, simulation);

            conversation.ID = this.ID;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("TRAIN", ID);
            conversation.macros.Add("TRACK", On.Last.FriendlyName);
            conversation.macros.Add("TARGET", this.TargetInfo.CurrentTarget.FriendlyName);
            conversation.macros.Add("THISBOX", simulation.ThisBox);

            conversation.OnResult += this.TargetObstructedResult;

            simulation.commSystem.Connect(On.Last.Description, CommSystem.Transceivers.Track, conversation);
        }

        /// <summary>
        /// Uses the same scheme as TargetOccupiedResult: Ack clears the problem, and Indeterminate
        /// retries in 5 to 10 seconds.
        /// </summary>
        private void TargetObstructedResult(CommConversation.CommResult result)
        {
            this.DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                this.TimeToCallComplainVirtualRouteProblem = DateTime.MaxValue;
                this.VirtualRouteProblem = TargetOrderInfo.TargetOrderProblem.None;
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimeToCallComplainVirtualRouteProblem = simulation.FutureSeconds(5, 10);
            }
        }

        /// <summary>
        /// The driver says they do not understand the virtual signal's order for the current
        /// target.
        /// </summary>
        private void DriverCallsToComplainVirtualSignalConfused()
        {
            this.DriverCommunication = true;
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.VSignal_DriverConfused, this.ID, On.Last.FriendlyName, simulation);

            conversation.ID = this.ID;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("TRAIN", ID);
            conversation.macros.Add("TRACK", On.Last.FriendlyName);
            conversation.macros.Add("TARGET", this.TargetInfo.CurrentTarget.FriendlyName);
            conversation.macros.Add("THISBOX", simulation.ThisBox);

            conversation.OnResult += this.DriverConfusedResult;

            simulation.commSystem.Connect(On.Last.Description, CommSystem.Transceivers.Track, conversation);
        }

        /// <summary>
        /// Ack settles the confusion by clearing VirtualRouteProblem. An unanswered call retries in
        /// 5 to 10 seconds.
        /// </summary>
        private void DriverConfusedResult(CommConversation.CommResult result)
        {
            this.DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                this.TimeToCallComplainVirtualRouteProblem = DateTime.MaxValue;
                this.VirtualRouteProblem = TargetOrderInfo.TargetOrderProblem.None;
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimeToCallComplainVirtualRouteProblem = simulation.FutureSeconds(5, 10);
            }
        }

        private void DriverCallsToComplainCouplePartnerNotArrived()
        {
            // The call is made only when a couple partner is named, because PARTNER has no value
            // otherwise.
            if (!string.IsNullOrEmpty(this.TargetInfo.NextOrderCouplePartner))
            {
                this.DriverCommunication = true;
                CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.VSignal_CouplePartnerNotArrived, this.ID, On.Last.FriendlyName, simulation);

                conversation.ID = this.ID;
                conversation.macros = new Dictionary<string, string>();
                conversation.macros.Add("TRAIN", ID);
                conversation.macros.Add("PARTNER", this.TargetInfo.NextOrderCouplePartner);
                conversation.macros.Add("TRACK", On.Last.FriendlyName);
                conversation.macros.Add("TARGET", this.TargetInfo.CurrentTarget.FriendlyName);
                conversation.macros.Add("THISBOX", simulation.ThisBox);

                conversation.OnResult += this.CouplePartnerNotArrivedResult;

                simulation.commSystem.Connect(On.Last.Description, CommSystem.Transceivers.Track, conversation);
            }
            else
            {
                // With no partner, no conversation starts and DriverCommunication is not touched.
                // Complaints stop because the timer is set to MaxValue.
                this.TimeToCallComplainVirtualRouteProblem = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Ack clears the problem and stops complaints. Indeterminate retries after 5 to 10
        /// seconds. Other answers keep the problem and the timer.
        /// </summary>
        private void CouplePartnerNotArrivedResult(CommConversation.CommResult result)
        {
            this.DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                this.TimeToCallComplainVirtualRouteProblem = DateTime.MaxValue;
                this.VirtualRouteProblem = TargetOrderInfo.TargetOrderProblem.None;
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimeToCallComplainVirtualRouteProblem = simulation.FutureSeconds(5, 10);
            }
        }

        /// <summary>
        /// The driver asks for access to the current target to turn around.
        /// </summary>
        private void DriverCallsToRequestTurnAroundAccess()
        {
            this.DriverCommunication = true;
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.VSignal_RequestTurnaroundAccess, this.ID, On.Last.FriendlyName, simulation);

            conversation.ID = this.ID;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("TRAIN", ID);
            conversation.macros.Add("TRACK", On.Last.FriendlyName);
            conversation.macros.Add("TARGET", this.TargetInfo.CurrentTarget.FriendlyName);
            conversation.macros.Add("THISBOX", simulation.ThisBox);

            conversation.OnResult += this.RequestTurnAroundAccessResult;

            simulation.commSystem.Connect(On.Last.Description, CommSystem.Transceivers.Track, conversation);
        }

        /// <summary>
        /// Each answer sets a different outcome. Ack authorises the current target and clears the
        /// problem. Deny clears the problem but still schedules a call 4 to 8 minutes later.
        /// Indeterminate retries after 5 to 10 seconds.
        /// </summary>
        private void RequestTurnAroundAccessResult(CommConversation.CommResult result)
        {
            this.DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                // Authorising the target comes before the problem is cleared, so the consist holds
                // a usable target once the complaint ends.
                this.TargetInfo.AuthoriseCurrentTarget();
                this.TimeToCallComplainVirtualRouteProblem = DateTime.MaxValue;
                this.VirtualRouteProblem = TargetOrderInfo.TargetOrderProblem.None;
            }
            else if (result == CommConversation.CommResult.Deny)
            {
                // After a refusal the problem is reset to None while a later call is still booked.
                this.TimeToCallComplainVirtualRouteProblem = simulation.FutureMinutes(4, 8);
                this.VirtualRouteProblem = TargetOrderInfo.TargetOrderProblem.None;
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimeToCallComplainVirtualRouteProblem = simulation.FutureSeconds(5, 10);
            }
        }

        #endregion

        
		/// <summary>
		/// Attaches the matching result handler to a conversation created outside these call
		/// methods, chosen by conversation.Type. Types listed under "ignored conversations",
		/// NeighbourCallsForSpawnAuthorizationCrossingFirst and any type missing from the switch
		/// get no handler. Each call here adds a subscription, so connecting the same conversation
		/// twice runs its handler twice.
		/// </summary>
		internal void ConnectConversation(CommConversation conversation, string resultType)
		{
			switch (conversation.Type)
			{
                // OnResult handlers receive only the result. OnResultSenderTag handlers also
                // receive the conversation and a tag, which is why the departure, neighbour, spur
                // and stack cases use that event.
                case CommConversation.ConversationType.TrainWaitingAtSignal:
                    conversation.OnResult += c_OnResult;
					break;
                case CommConversation.ConversationType.TrainWaitingAtVirtualSignal:
                    conversation.OnResult += this.StoppedAtVirtualSignalResult;
                    break;
                #region Emergency Calls
                case CommConversation.ConversationType.TrainEmergencyCallOfDriver:
					conversation.OnResult += c_OnResultDidRunIntoPossession;
					break;
				case CommConversation.ConversationType.TrainEmergencyCallOfDriverAfterEarthingIndicent:
					conversation.OnResult += c_OnResultDidRunIntoEarthedCatenary;
					break;
				case CommConversation.ConversationType.TrainEmergencyCallOfDriverAfterLeavingCatenary:
					conversation.OnResult += c_OnResultDidLeaveCatenary;
					break;
				case CommConversation.ConversationType.TrainCallsInAsThereIsPowerAgain:
					conversation.OnResult += c_OnResultTrainCallsInForPower;
					break;
				case CommConversation.ConversationType.TrainSendInWrongDirection:
					conversation.OnResult += c_OnResultCalledInForWrongDirection;
					break;
				case CommConversation.ConversationType.TrainStoppedAtSignalWrongDirection:
					conversation.OnResult += result_CallInForWrongDirectionAtSignal;
					break;
                    #endregion
                #region Departure
			    // Readiness for departure is reported through the sender-tag event.
			    case CommConversation.ConversationType.TrainAnnouncesReadyForDeparture:
					conversation.OnResultSenderTag += readyForDeparture;
					break;
				#endregion
                #region Defect
			    case CommConversation.ConversationType.TrainCallOfDriverBrakeDefect:
					conversation.OnResult += c_OnResultCallsInFordefect;
					break;
				case CommConversation.ConversationType.TrainCallOfDriverBrakeDefectRepaired:
					conversation.OnResult += c_OnResultCallsInForContinue;
					break;
				#endregion
                #region Train Calls Dispatcher
			    case CommConversation.ConversationType.NeighbourComplainsTrainArrivingWrongLine:
					conversation.OnResultSenderTag += c_OnResultSenderTag;
					break;
				case CommConversation.ConversationType.TrainCallsDispatcherForOrder:
					conversation.OnResult += callOrderResult;
					break;
				case CommConversation.ConversationType.TrainRequestsExitSpur:
					conversation.OnResultSenderTag += this.c_OnResultTrainRequestsExitSpur;
					break;
					#endregion
                #region Free Shunting
                case CommConversation.ConversationType.FreeShuntRequestBegin:
					conversation.OnResult += this.beginFreeShuntResult;
					break;
				case CommConversation.ConversationType.TrainCallsInForShunting:
					conversation.OnResult += this.callDispatcherReadyForShuntingResult;
					break;

				// This case is matched but attaches nothing, so the result of this conversation is
				// not handled by the consist.
				case CommConversation.ConversationType.NeighbourCallsForSpawnAuthorizationCrossingFirst:
					break;
				case CommConversation.ConversationType.TrainCallsInForGLockPullAhead:
					conversation.OnResult += this.GLockPullUpResult;
					break;
                case CommConversation.ConversationType.TrainCallsInForGLock:
			        conversation.OnResult += this.GLockResult;
			        break;
                    #endregion
                #region External Emergency
                case CommConversation.ConversationType.ExternalEmergencyTrain:
                    conversation.OnResult += this.externalEmergencyResult;
                    break;
                case CommConversation.ConversationType.ExternalEmergencyComplete:
                    conversation.OnResult += this.externalEmergencyCompleteResult;
                    break;
                #endregion
                #region Exit And Enter Stack
                // Both the enter-stack and exit-stack types are sent to ExitStack_Result, as when
                // placed from this class.
                case CommConversation.ConversationType.NetworkStackDriverCallsToExit:
                case CommConversation.ConversationType.NetworkStackDriverCallsToEnter:
                    conversation.OnResultSenderTag += this.ExitStack_Result;
                    break;

                case CommConversation.ConversationType.VSignal_RequestTurnaroundAccess:
                    conversation.OnResult += this.RequestTurnAroundAccessResult;
                    break;
                case CommConversation.ConversationType.VSignal_CouplePartnerNotArrived:
                    conversation.OnResult += this.CouplePartnerNotArrivedResult;
                    break;
                case CommConversation.ConversationType.VSignal_DriverConfused:
                    conversation.OnResult += this.DriverConfusedResult;
                    break;
                case CommConversation.ConversationType.VSignal_TargetObstructed:
                    conversation.OnResult += this.TargetObstructedResult;
                    break;
                case CommConversation.ConversationType.VSignal_TargetOccupied:
                    conversation.OnResult += this.TargetOccupiedResult;
                    break;
                    #endregion
                #region ignored conversations
                // These types are accepted without a handler, so their results never change the
                // consist.
                case CommConversation.ConversationType.WorkerRequestsSwitchThrown:
				case CommConversation.ConversationType.EngineeringManagerRequestsTrackPossession:
				case CommConversation.ConversationType.EngineeringManagerEndsTrackPossession:
				case CommConversation.ConversationType.EngineeringManagerEndsCatenaryEarthing:
				case CommConversation.ConversationType.EngineeringManagerRequestsCatenaryEarthing:
				case CommConversation.ConversationType.EngineeringManagerComplains:
				case CommConversation.ConversationType.DispatcherCallsNeighbour:
				case CommConversation.ConversationType.TrainCallsInDoesNotFitAtPlatform:
				case CommConversation.ConversationType.ExternalEmergencyDispatcher:
					break;
				#endregion   
			}
		}

		#region helper functions
        /// <summary>
        /// Gives 300 seconds of G-lock delay for every 25 units of consist length, returned in
        /// milliseconds. For example, a Length of 100 gives 100 / 25 = 4, 4 × 300 = 1200 seconds,
        /// which is 1,200,000 ms.
        /// </summary>
        internal static int GLockDelayInMilliSeconds(Consist consist)
        {
            // Casting to double before dividing keeps the fraction. A Length of 30 gives 1.2 ×
            // 300,000 = 360,000 ms, not the 300,000 ms that whole-number division would give. The
            // result stays within int only for lengths up to about 178,956.
            return (int)Math.Round((double)consist.Length / 25.0 * 300.0 * 1000.0, 0);
        }
        /// <summary>
        /// Scans forward from OnNetwork.Last through the network ahead. It returns the first
        /// non-virtual stop signal facing the consist's direction, or null if a switch comes first
        /// or no such signal exists.
        /// </summary>
        internal Signal ImmediateNextSignal
        {
            get
            {
                Signal result = null; ;
                NetworkQueue formedNetworkAhead = new NetworkQueue();
                // The current element is queued first, so a signal at the consist's own position
                // is checked before anything ahead.
                formedNetworkAhead.Enqueue(this.OnNetwork.Last);
                formedNetworkAhead.Enqueue(this.ComputeNetworkAhead(this.OnNetwork.Last));

                RouteNetwork network = simulation.routeList.network;

                    for (int i = 0; i < formedNetworkAhead.Count; i++)
                    {
                        string locn = formedNetworkAhead[i];
                        // Stopping at a switch limits the search to track with no branch between
                        // the consist and the signal.
                        if (network.IsSwitch(locn))
                        {
                            break;
                        }
                        else if (network.IsSignal(locn))
                        {
                            Signal siga = network.Get(locn).SimObject as Signal;
                            // A signal is taken only if it is not virtual, faces the travel
                            // direction as converted by Veh2Sig and shows stop. Any other signal
                            // is passed over and the scan continues.
                            if (!siga.IsVirtual && siga.SignalDirection == Veh2Sig(this.CurrentDirection) && siga.IsStop)
                            {
                                result = siga;
                                break;
                            }
                        }
                    }
                // Null here means no qualifying signal was found before a switch or the end of the
                // network ahead.
                return result;
            }
        }

        /// <summary>
        /// Builds the train ID shown in the UI by joining SteeringID and ID through
        /// Steering.CombineFormat. The initial empty string is always overwritten.
        /// </summary>
        internal string GetUI_TrainID()
        {
            string result = string.Empty;
            result = Interlocking.Steering.CombineFormat(this.SteeringID, this.ID);
            return result;
        }
        #endregion
    }
}
