/*
 * Runs scripted radio conversations as step machines. Each method reads the shared State number
 * and, for that step, floats a line of dialogue with FloatBit and offers reply buttons through
 * RequestButton or RequestMacroButton. The number passed with each button matches a case label in
 * the same method, so it names the step that runs once that reply is picked. Closing steps report
 * a CommResult through SendResult and call EndConversation, and state -1 reports Indeterminate
 * when the conversation ended without Success. Some steps read data set up before the call, such
 * as AltTrains, CallingTrain, SelectedTrain, CalledRedCap, macros and the Selected* members.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;

namespace RenviRen.Comm
{
    #region ESSENTIAL COMM CONVERSATION HANDLING BITS

    /// <summary>
    /// Object holding information on a conversation between two actors.
    /// A conversation can be triggered by calling a specific method in the consist.
    /// </summary>
    public partial class CommConversation
    {        
        #region PLAYER INTERACTIVE REQUEST METHODS

        /// <summary>
        /// Initiates the message tree for all conversations up to a Stack Arrival if in Manned mode.
        /// If any alternatives are available, they will be offered as well.<br />
        /// Destinations to offer should have been set out beforehand.
        /// </summary>
        private void F_StackArrival()
        {
            // State 0 queues nothing, and state 1 only offers the Introduction button. The offer
            // itself is floated at state 2, so State must reach 1 before anything appears.
            switch (State)
            {
                // Nothing follows the switch, so this return has the same effect as a break: the
                // call ends without queuing text or buttons.
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    // A gated step does its work only on a call where Delay returns true. On any
                    // other call the case reaches break with State unchanged, so the check is made
                    // again the next time the method runs in this state.
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "StackOffer", this);
                        // The allow reply is requested before the alternatives and the deny reply
                        // after them. The numbers 3, 4 and 5 then decide which confirmation step
                        // follows.
                        commSystem.RequestButton("StackAllow", 3, this);
                        // Adds one reply per alternative consist. Each carries the consist ID
                        // under the ALTERNATIVE macro and the consist itself, and all of them lead
                        // to state 4. With an empty AltTrains only the allow and deny replies are
                        // offered.
                        foreach (Consist c in AltTrains)
                        {
                            string[] strings = { "ALTERNATIVE", c.ID };
                            commSystem.RequestMacroButton("StackAllowAlt", strings, 4, this, c);
                        }
                        commSystem.RequestButton("StackDeny", 5, this);
                    }
                    break;
                case 3:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "StackAllowConfirm", this);
                        // Allow is reported before the conversation is ended, so the result is
                        // sent while this conversation is still open.
                        this.SendResult(CommResult.Allow);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 4:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "StackConfirmAllowAlt", this);
                        // Only AllowAlternative is reported here. The consist tied to the chosen
                        // button is not read anywhere in this method.
                        this.SendResult(CommResult.AllowAlternative);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 5:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "StackDenyConfirm", this);
                        this.SendResult(CommResult.Deny);
                        commSystem.EndConversation(this);
                    }
                    break;
                // State -1 is the closing path for a conversation that did not succeed. The
                // localized notice is floated only when Answered is true, but Indeterminate is
                // reported in either case. A conversation whose Success is true gets no further
                // result here.
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Initiates the message tree for all conversations up to a Stack Arrival if in Unmanned mode.<br />
        /// Destinations to offer should have been set out beforehand.
        /// </summary>

        private void F_StackArrivalUnmanned()
        {
            // Same layout as the manned stack tree but with no alternative trains. After the
            // greeting only two replies are offered: proceed (3) or deny (4).
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "UnmannedStackTrainReadyGreeting", this);
                        commSystem.RequestButton("UnmannedStackTrainReadyGreetingPROCEED", 3, this);
                        commSystem.RequestButton("UnmannedStackTrainReadyGreetingDENY", 4, this);
                    }
                    break;
                case 3:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "UnmannedStackTrainReadyGreetingPROCEEDCONFIRM", this);
                        // The proceed reply reports Allow. CommResult.Proceed is not used anywhere
                        // in this tree.
                        this.SendResult(CommResult.Allow);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 4:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "UnmannedStackTrainReadyGreetingPROCEEDCONFIRM", this);
                        // Deny is reported, and as in state 3 the conversation ends right after
                        // the confirmation line.
                        this.SendResult(CommResult.Deny);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }
        }            

        /// <summary>
        /// Initiates the message tree for Train > Dispatcher (Orders) conversations.
        /// </summary>
        private void F_TrainCallsDispatcherForOrder()
        {
            // The train's request splits into two branches. Giving orders goes through 3, whose
            // confirmation at 4 reports Ack. Having no orders goes through 5, whose confirmation
            // at 6 reports Proceed.
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "TrainRequestInstructions", this);
                        commSystem.RequestButton("DispatcherGivesOrders", 3, this);
                        commSystem.RequestButton("DispatcherHasNoOrders", 5, this);
                    }
                    break;
                case 3:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "DispatcherReceivesOrdersTrainAtSignal", this);
                        commSystem.RequestButton("ConfirmMessage", 4, this);
                    }
                    break;
                // States 4 and 6 have no Delay, so they close as soon as the confirmation button
                // leads here. In this step EndConversation runs before SendResult, the reverse of
                // state 6.
                case 4:
                    commSystem.EndConversation(this);
                    this.SendResult(CommResult.Ack);
                    break;
                case 5:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "TrainReceivedNoOrders", this);
                        commSystem.RequestButton("ConfirmMessage", 6, this);
                    }
                    break;
                // Proceed, not Ack, is what tells the caller that the train got no orders.
                case 6:
                    this.SendResult(CommResult.Proceed);
                    commSystem.EndConversation(this);
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }

        }

        /// <summary>
        /// Initiates the message tree for a Dispatcher to Broadcast an Alarm.
        /// </summary>
        private void F_DispatcherBroadcastAlarm()
        {
            // This tree has no Delay and floats no text: the dispatcher's own buttons carry the
            // wording. The cancel button requested at state 2 leads to state 4 and an Abort
            // result.
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    // Both buttons are requested in the same step. Picking the alarm message
                    // continues to 3, and picking cancel ends the call at 4.
                    commSystem.RequestButton("DispatcherAlarmMessage", 3, this);
                    commSystem.RequestCancelButton(4, this);
                    break;
                case 3:
                    // Sending the alarm needs a second button. Ack is reported only when that
                    // button leads to state 5.
                    commSystem.RequestButton("DispatcherAlarmMessageComplete", 5, this);
                    break;
                case 4:
                    this.SendResult(CommResult.Abort);
                    commSystem.EndConversation(this);
                    break;
                case 5:
                    this.SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Initiates the message tree for a Dispatcher to Broadcast the end of an Alarm.
        /// </summary>
        private void F_DispatcherBroadcastCommon()
        {
            // Which reply is offered depends on Frequency.State. Any state other than Default
            // allows the resume-normal-operation reply (3, Ack), while Default allows only the
            // abort reply (4, Abort).
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    // Example: with Frequency.State equal to Default, only the button to state 4
                    // is requested, so the call can only end with Abort.
                    if (Frequency.State != Simulation.VisibilityGroup.GroupState.Default)
                    {
                        commSystem.RequestButton("DispatcherTrainsResumeNormalOperation", 3, this);
                    }
                    else
                    {
                        commSystem.RequestButton("DispatcherAbortCommonCall", 4, this);
                    }
                    break;
                case 3:
                    this.SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;
                case 4:
                    this.SendResult(CommResult.Abort);
                    commSystem.EndConversation(this);
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Initiates the custom message editor for Supervisor On-Site(Start) >> Dispatcher Complain.
        /// </summary>
        private void F_RRCrossingIncidentSupervisorOnSite()
        {
            // One exchange follows the introduction. The supervisor's on-site report is floated,
            // and a single reply leads to state 3, which reports Ack.
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "SupervisorCrossingCrashOnSite", this);
                        commSystem.RequestButton("SupervisorCrossingCrashOnSiteResponse", 3, this);
                    }
                    break;
                // No Delay and no closing line here. Ack is sent and the conversation ends as soon
                // as the reply is chosen.
                case 3:
                    this.SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Initiates the custom message editor for Supervisor On-Site(Complete) >> Dispatcher Complete.
        /// </summary>
        private void F_RRCrossingIncidentSupervisorOnSiteComplete()
        {
            // Same one-reply layout as the on-site call, using the completion keys. State 3
            // reports Ack without floating a closing line.
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "SupervisorCrossingCrashComplete",this);
                        commSystem.RequestButton("SupervisorCrossingCrashCompleteResponse", 3, this); ;
                    }
                    break;
                case 3:
                    this.SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }

        }

        /// <summary>
        /// Initiates the custom message editor for Supervisor Crossing Crash >> Dispatcher
        /// </summary>
        private void F_RRCrossingIncidentInitialCall()
        {
            // Same one-reply layout, used for the first report of a crossing crash. Picking the
            // response at state 2 leads straight to Ack at state 3.
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "RRCrossingCrash", this);
                        commSystem.RequestButton("RRCrossingCrashResponse", 3, this);
                    }
                    break;
                case 3:
                    this.SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }

        }

        #endregion

        #region NPC INTERACTIVE REQUEST METHODS
        #region SIDING

        /// <summary>
        /// Initiates the custom tree for Mainline Train >> Siding Area (exit).
        /// </summary>
        private void F_TrainRequestsExitSpur()
        {
            // State 2 decides once between Proceed and Wait from the spur of the train's last
            // track. The deny reply is offered in both cases.
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:  // ask to proceed ************
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "TrainRequestExitSpur", this);
                        // Example: if CallingTrain.On.Last.Spur reports BlockOK true, the proceed
                        // reply to state 3 is offered. Otherwise only the wait reply to state 4 is
                        // offered, so Proceed cannot be chosen while that block is not OK.
                        if (CallingTrain.On.Last.Spur.BlockOK == true)
                        {
                            commSystem.RequestButton("TrainRequestExitSpurProceed", 3, this);
                        }
                        else
                        {
                            commSystem.RequestButton("TrainRequestExitSpurWaitProceed", 4, this);
                        }

                        // Deny is requested after the proceed-or-wait reply, whichever of the two
                        // was chosen above.
                        commSystem.RequestButton("TrainRequestExitSpurDenied", 5, this);
                    }
                    break;
                case 3:     // accept proceed 
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "TrainRequestExitSpurProceedConfirm", this);
                        this.SendResult(CommResult.Proceed);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 4:     //accept wait and proceed
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "TrainRequestExitSpurWaitProceedConfirm", this);
                        // Wait ends the conversation like the other replies. No later step exists
                        // where the train is cleared, so any follow-up must come from whatever
                        // receives the Wait result.
                        this.SendResult(CommResult.Wait);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 5:     // deny
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "TrainRequestExitSpurDeniedConfirm", this);
                        this.SendResult(CommResult.Deny);
                        commSystem.EndConversation(this);
                    }
                    break;
                // Same failure handling as the other trees: a notice only when Answered is true,
                // then Indeterminate.
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }
        }
        #endregion

        #region YARD SHUNT
        /// <summary>
        /// Starts a free shunt. After the introduction the request is floated, and the dispatcher
        /// either grants it (state 3, Proceed) or refuses it (state 5, Deny). No case 4 exists in
        /// this tree, and no button here leads to 4.
        /// </summary>
        private void F_FreeShuntRequestBegin()
        {
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:  // ask to proceed ************
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "FreeShuntRequestBegin", this);
                        // Reply numbers are 3 and 5. A State of 4 would reach only the default
                        // case and do nothing.
                        commSystem.RequestButton("FreeShuntRequestBegin_Proceed", 3, this);
                        commSystem.RequestButton("FreeShuntRequestBegin_Denied", 5, this);
                    }
                    break;
                case 3:     // accept proceed 
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "FreeShuntRequestBegin_ProceedConfirm", this);
                        this.SendResult(CommResult.Proceed);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 5:     // deny
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "FreeShuntRequestBegin_DeniedConfirm", this);
                        this.SendResult(CommResult.Deny);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Handles a complaint made during a free shunt. There is one reply button, and state 3
        /// then floats a confirmation and reports Ack.
        /// </summary>
        private void F_FreeShuntComplain()
        {
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "FreeShuntComplain", this);
                        commSystem.RequestButton("FreeShuntComplain_Reply", 3, this);
                    }
                    break;
                case 3:
                    if (this.Delay(3000, 1000))
                    {
                        // The confirmation floated here uses the key shown, and the reply itself
                        // always ends with Ack.
                        commSystem.FloatBit(this.thisName, "FreeShuntRequestBegin_ReplyConfirm", this);
                        this.SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Closes a free shunt with the same one-reply layout: the notice and reply at state 2,
        /// then the confirmation and Ack at state 3.
        /// </summary>
        private void F_FreeShuntComplete()
        {
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "FreeShuntComplete", this);
                        commSystem.RequestButton("FreeShuntComplete_Reply", 3, this);
                    }
                    break;
                case 3:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "FreeShuntComplete_ReplyConfirm", this);
                        this.SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }                   
                    break;
                default: break;
            }
        }

        #endregion

        #region REDCAP

        /// <summary>
        /// Initiates the custom tree for RedCap and Dispatcher (Completed)
        /// </summary>
        private void F_RedCapOrdersGiven()
        {
            // The branch is chosen in state 2 from the selected train. A stopped train receives
            // its orders at once, and the dispatcher confirms (3). Otherwise the red cap reports
            // that the train left first, and any of three replies (4, 5, 6) closes with Ack.
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (this.Delay(3000, 1000))
                    {
                        bool hasHandedOver = false;
                        // Example: a SelectedTrain with Speed 0 has HandOverWOCrossings called and
                        // takes the confirm branch. A null SelectedTrain, or one with Speed 5,
                        // skips the handover and takes the train-left branch. The null test comes
                        // first, so Speed is never read on a null train.
                        if (SelectedTrain != null && SelectedTrain.Speed == 0)
                        {
                            // redcap has received orders in play
                            SelectedTrain.HandOverWOCrossings();
                            hasHandedOver = true;
                        }
                        // hasHandedOver is true only when the handover call above was made, so the
                        // two branches cannot both run.
                        if (hasHandedOver)
                        { 
                            commSystem.FloatBit(this.thisName, "RedCapCallsDispatcher", this);
                            commSystem.RequestButton("RedCapCallsDispatcherConfirm", 3, this);
                        }
                        else
                        {
                            commSystem.FloatBit(this.thisName, "RedCapCallsDispatcherTrainLeftBeforeHandover", this);
                            commSystem.RequestButton("RedCapCallsDispatcherTrainLeftBeforeHandoverYES", 4, this);
                            commSystem.RequestButton("RedCapCallsDispatcherTrainLeftBeforeHandoverNO", 5, this);
                            commSystem.RequestButton("RedCapCallsDispatcherTrainLeftBeforeHandoverNOTNEEDED", 6, this);
                        }
                    }
                    break;
                case 3:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "RedCapCallsDispatcherComplete", this);
                        this.SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
                // The three train-left replies differ only in the button shown. All of them float
                // the same closing key and report Ack, so the result does not record which one was
                // chosen.
                case 4:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "RedCapCallsDispatcherTrainLeftBeforeHandoverCOMPLETE", this);
                        this.SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 5:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "RedCapCallsDispatcherTrainLeftBeforeHandoverCOMPLETE", this);
                        this.SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 6:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "RedCapCallsDispatcherTrainLeftBeforeHandoverCOMPLETE", this);
                        this.SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// A dispatcher-initiated call to a red cap with a looping menu. Orders can be issued (2,
        /// 3, 4) or cancelled (100, 101) any number of times, and each pass returns to the choice
        /// of more orders, more cancels or finishing at 50. No Introduction button is offered:
        /// state 1 itself floats the greeting once Delay allows it.
        /// </summary>
        private void F_RedCapOrdersChanged()
        {
            switch (State)
            {
                // This step uses break where the other trees use return. Both leave without
                // queuing anything.
                case 0:  break;
                case 1:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "DispatcherCallsRedCapGreeting", this);
                        // The issue reply needs at least one destination, and the cancel-orders
                        // reply also needs HasOrders. With no destinations only the
                        // end-conversation button (6) is shown.
                        if (CalledRedCap.Destinations.Count > 0)
                        {
                            commSystem.RequestButton("DispatcherCallsRedCapGreetingInitialIssue", 2, this);
                            if (CalledRedCap.HasOrders())
                            {
                                commSystem.RequestButton("DispatcherCallsRedCapGreetingInitialCancel", 100, this);
                            }
                        }
                        // The end-conversation button is requested in states 1 and 2, so the
                        // dispatcher can leave before choosing anything.
                        commSystem.RequestCancelButton(6, this);
                    }
                    break;
                case 2:
                    // This step and state 3 pass smaller arguments to Delay than the other steps
                    // do.
                    if (this.Delay(300, 100))
                    {
                        if (CalledRedCap.Destinations.Count > 0)
                        {
                            // give list of available spawn points as destinations
                            foreach (string dest in CalledRedCap.Destinations)
                            {
                                string[] strings = { "DESTINATION", dest };
                                commSystem.RequestMacroButton("DispatcherCallsRedCapIssueWrittenOrderForDestination", strings, 3, this, dest);
                            }
                        }
                        commSystem.RequestCancelButton(6, this);
                    }
                    break;
                case 3:
                    if (this.Delay(300, 100))
                    {
                        // Hands this conversation to TriggerCrossingWO together with
                        // MultiPlayerID. This method does not change State at step 3 itself.
                        simulation.TriggerCrossingWO(this, 4, 2, MultiPlayerID); 
                    }
                    break;
                case 4:
                    if (this.Delay(3000, 1000))
                    {
                        // selected destination will be passed when branch in.
                        if (!macros.ContainsKey("DESTINATION"))
                        {
                            macros.Add("DESTINATION", this.SelectedDestination);
                        }
                        else
                        {
                            macros["DESTINATION"] = this.SelectedDestination;
                        }
                        commSystem.FloatBit(this.thisName, "DispatcherCallsRedCapConfirmForDestination", this);
                        // The additional-order reply goes back to state 2, the destination list,
                        // so several orders can be issued in one call before finishing at 50.
                        commSystem.RequestButton("DispatcherCallsRedCapAdditionalOrder", 2, this);
                        commSystem.RequestButton("DispatcherCallsRedCapMoreCancel", 100, this);
                        commSystem.RequestButton("DispatcherCallsRedCapComplete", 50, this);
                    }
                    break;                
                // Reports Cancel rather than the Abort used by other trees. Orders issued or
                // cleared in earlier steps of this call are not reverted here.
                case 6: // Cancel conversation
                    this.SendResult(CommResult.Cancel);
                    commSystem.EndConversation(this);
                    break;
                // Ack at 50 closes the call after any number of issue or cancel rounds.
                case 50: // Complete conversation
                    this.SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;
                case 100:
                    if (this.Delay(3000, 1000))
                    {
                        // This list is not guarded by HasOrders the way the entry offer in state 1
                        // is. Every destination in CalledRedCap.Destinations becomes a cancel
                        // button leading to 101.
                        commSystem.FloatBit(this.thisName, "DispatcherCallsRedCapCancelWhich", this);
                        // give list of cancellable destinations
                        if (CalledRedCap.Destinations.Count > 0)
                        {
                            foreach (string dest in CalledRedCap.Destinations)
                            {
                                string[] strings = { "DESTINATION", dest };
                                commSystem.RequestMacroButton("DispatcherCallsRedCapCancelSpecify", strings, 101, this, dest);
                            }
                        }
                    }
                    break;
                case 101:
                    if (this.Delay(3000, 1000))
                    {
                        // Clear is called with the destination picked in state 100 before the
                        // macro is updated, so the confirmation names the destination just
                        // cleared.
                        CalledRedCap.Clear(this.SelectedDestination);
                        // selected destination will be passed when branch in.
                        if (!macros.ContainsKey("DESTINATION"))
                        {
                            macros.Add("DESTINATION", this.SelectedDestination);
                        }
                        else
                        {
                            macros["DESTINATION"] = this.SelectedDestination;
                        }
                        commSystem.FloatBit(this.thisName, "DispatcherCallsRedCapCancelSpecifyConfirm", this);
                        // After a cancel the dispatcher gets the same three-way choice as after an
                        // issue: more orders (2), more cancels (100) or finish (50).
                        commSystem.RequestButton("DispatcherCallsRedCapMoreOrders", 2, this);
                        commSystem.RequestButton("DispatcherCallsRedCapMoreCancel", 100, this);
                        commSystem.RequestButton("DispatcherCallsRedCapComplete", 50, this);
                    }
                    break;
                case -1:

                    // Same failure handling as the other trees: a notice only when Answered is
                    // true, then Indeterminate.
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }
                    break;
                default: break;
            }
        }
        #endregion

        #region Movable Bridges

        /// <summary>
        /// A request to open a bridge. After the request is floated there are three replies, each
        /// with its own confirmation line and result: Allow (3), Wait (4) or Deny (5).
        /// </summary>
        private void F_BridgeRequestOpen()
        {
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:  // ask to proceed ************
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "Bridge_ReqOpen_Initial", this);
                        commSystem.RequestButton("Bridge_ReqOpen_Response_Allow", 3, this);
                        commSystem.RequestButton("Bridge_ReqOpen_Response_Wait", 4, this);
                        commSystem.RequestButton("Bridge_ReqOpen_Response_Deny", 5, this);
                    }
                    break;
                case 3:     // event open bridge in situ... 
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "Bridge_ReqOpen_Response_AllowConfirm", this);
                        // Only the Allow result is reported. No bridge object is touched in this
                        // method.
                        this.SendResult(CommResult.Allow);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 4:     //accept wait and proceed
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "Bridge_ReqOpen_Response_WaitConfirm", this);
                        this.SendResult(CommResult.Wait);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 5:     // deny
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "Bridge_ReqOpen_Response_DenyConfirm", this);
                        this.SendResult(CommResult.Deny);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// A complaint about a bridge. The replies are Ack (3), Wait (4) or Abort (5), and each is
        /// confirmed by its own floated line before the result is sent.
        /// </summary>
        private void F_BridgeComplain()
        {
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "Bridge_Complain_Initial", this);
                        commSystem.RequestButton("Bridge_Complain_Ack", 3, this);
                        commSystem.RequestButton("Bridge_Complain_Wait", 4, this);
                        commSystem.RequestButton("Bridge_Complain_Abort", 5, this);
                    }
                    break;
                case 3:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "Bridge_Complain_AckConfirm", this);
                        this.SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 4:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "Bridge_Complain_WaitConfirm", this);
                        this.SendResult(CommResult.Wait);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 5:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "Bridge_Complain_AbortConfirm", this);
                        // Abort, not Deny, is the refusal result in this tree.
                        this.SendResult(CommResult.Abort);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// A bridge completion notice: one reply at state 2, then a confirmation and Ack at state
        /// 3.
        /// </summary>
        private void F_BridgeComplete()
        {
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "Bridge_Complete_Initial", this);
                        commSystem.RequestButton("Bridge_Complete_Reply", 3, this);
                    }
                    break;
                case 3:
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "Bridge_Complete_Confirm", this);
                        this.SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }
                    break;
                default: break;
            }
        }
        #endregion
        #region NetworkStackManager Requests

        /// <summary>
        /// Lists the exit tracks a train can be sent to. If the signal at the train's last track in
        /// its current direction is virtual, its virtual routes give end tracks, and each becomes a
        /// macro button to state 3. Picking one stores the track name under ACCESS and asks for a
        /// completion reply (4, Allow). Denial goes through 6 and then 7 (Deny).
        /// </summary>
        private void F_NetworkStackDriverCallsToExit()
        {
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:  // ask to proceed ************
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "NetworkStack_SpawnArrive_Initial", this);
                        // get last track of train
                        Signal sig = this.CallingTrain.On.Last.Signal(this.CallingTrain.CurrentDirection);
                        // get list of routes via virtual signal
                        List<Route> rl = new List<Route>();
                        // Routes are looked up only for a virtual signal. A null or non-virtual
                        // signal leaves rl empty, and GetEndButtonTracks is still called with that
                        // empty list.
                        if (sig != null && sig.IsVirtual == true)
                        {
                            rl = this.simulation.routeList.FindVirtualRoutes(sig);
                        }
                        // get all end tracks for access to forward/reverse
                        List<Track> tl = this.simulation.routeList.GetEndButtonTracks(rl, Consist.Veh2Sig(this.CallingTrain.CurrentDirection));

                        // Each end track becomes one button carrying its FriendlyName under ACCESS
                        // and the Track itself. The deny reply is added after all of them.
                        foreach (Track t in tl)
                        {
                            string[] strings = { "ACCESS", t.FriendlyName};
                            commSystem.RequestMacroButton("NetworkStack_SpawnArrive_Allow", strings, 3, this, t);
                        }

                        commSystem.RequestButton("NetworkStack_SpawnArrive_Deny", 6, this);
                    }
                    break;
                case 3:
                    if (this.Delay(3000, 1000))
                    {
                        // The indexer overwrites any ACCESS value left over. SelectedTrack must
                        // hold the track picked in state 2 before FriendlyName is read.
                        this.macros["ACCESS"] = this.SelectedTrack.FriendlyName;
                        commSystem.FloatBit(this.thisName, "NetworkStack_SpawnArrive_AllowConfirm", this);
                        commSystem.RequestButton("NetworkStack_SpawnArrive_AllowComplete", 4, this);
                    }
                    break;
                case 4:
                    // States 4 and 7 have no Delay. They float their closing line, report the
                    // result and end in the same call.
                    commSystem.FloatBit(this.thisName, "NetworkStack_SpawnArrive_AllowComplete", this);
                    this.SendResult(CommResult.Allow);
                    commSystem.EndConversation(this);
                    break;
                case 6:     // deny
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "NetworkStack_SpawnArrive_DenyConfirm", this);
                        commSystem.RequestButton("NetworkStack_SpawnArrive_DenyComplete", 7, this);
                    }
                    break;
                case 7:
                    commSystem.FloatBit(this.thisName, "NetworkStack_SpawnArrive_DenyComplete", this);
                    this.SendResult(CommResult.Deny);
                    commSystem.EndConversation(this);
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        this.SendResult(CommResult.Indeterminate);
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Offers a waiting train in a network stack a way out. The route lookup is the same as in
        /// the driver's call, with three changes: occupied routes are dropped, end tracks are
        /// deduplicated, and only tracks with an access track in the train's NetworkStack are
        /// offered.
        /// </summary>
        private void F_NetworkStackOfferTrain()
        {
            switch (State)
            {
                case 0:
                    return;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:  // ask to proceed ************
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "NetworkStack_Offer_Initial", this);
                        // get last track of train
                        Signal sig = this.SelectedTrain.On.Last.Signal(this.SelectedTrain.CurrentDirection);
                        // get relevant networkstack
                        NetworkStack ns = this.simulation.GetNetworkStackByTrack(SelectedTrain.On.Last);
                        // get list of routes via virtual signal
                        List<Route> rl = new List<Route>();
                        if (sig != null && sig.IsVirtual == true)
                        {
                            rl = this.simulation.routeList.FindVirtualRoutes(sig);
                            // RemoveOccupiedRoutes runs only inside the virtual-signal branch. It
                            // filters the routes just found there, and an empty rl reaches
                            // GetEndButtonTracks unchanged.
                            rl = this.simulation.routeList.RemoveOccupiedRoutes(rl);
                        }
                        // get all end tracks for access to forward/reverse
                        List<Track> tl = this.simulation.routeList.GetEndButtonTracks(rl, Consist.Veh2Sig(this.SelectedTrain.CurrentDirection));

                        // create a new list - we only want hits (with access) no dupes, and we need to delete from list it being iterated
                        List<Track> tl2 = new List<Track>();

                        // distinct all
                        foreach (Track hit in tl)
                        {
                            // The Contains-based copy keeps first occurrences in their original
                            // order. Example: a tl of [A, B, A, C] gives a tl2 of [A, B, C].
                            if (!tl2.Contains(hit))
                            {
                                tl2.Add(hit);
                            }
                        }

                        // remove those with no access
                        for (int i = 0; i < tl2.Count; )
                        {
                            // i advances only when a track is kept, because RemoveAt shifts the
                            // next track into slot i. Example: with tl2 = [A, B, C] and no access
                            // for B: A is kept (i becomes 1), B is removed so C moves to index 1,
                            // C is kept (i becomes 2), and the loop ends with [A, C].
                            Track hit = tl2[i];
                            if (ns.GetAccessTrack(hit) == null) // remove
                            {
                                tl2.RemoveAt(i);
                            }
                            else // just need to increment our respective list iterator - loop with for will increment automatically otherwise
                            {
                                i++;
                            }
                        }
                        
                        // generate request butons for remaining
                        foreach (Track hit in tl2)
                        {
                            // Buttons are built only from the filtered list. If every track was
                            // dropped, the deny reply is the only choice.
                            string[] strings = { "ACCESS", hit.FriendlyName };
                            commSystem.RequestMacroButton("NetworkStack_Offer_Allow", strings, 3, this, hit);
                        }

                        commSystem.RequestButton("NetworkStack_Offer_Deny", 6, this);
                    }
                    break;
                case 3:
                    if (this.Delay(3000, 1000))
                    {
                        // As in the driver's tree, SelectedTrack must hold the track picked in
                        // state 2, and its name overwrites ACCESS for the confirmation line.
                        this.macros["ACCESS"] = this.SelectedTrack.FriendlyName;
                        commSystem.FloatBit(this.thisName, "NetworkStack_Offer_AllowConfirm", this);
                        commSystem.RequestButton("NetworkStack_Offer_AllowComplete", 4, this);
                    }
                    break;
                case 4:
                    // Here the completion steps 4 and 7 report and close without floating a
                    // closing line, unlike the matching steps in the driver's call.
                    this.SendResult(CommResult.Allow);
                    commSystem.EndConversation(this);
                    break;
                case 6:     // deny
                    if (this.Delay(3000, 1000))
                    {
                        commSystem.FloatBit(this.thisName, "NetworkStack_Offer_DenyConfirm", this);
                        commSystem.RequestButton("NetworkStack_Offer_DenyComplete", 7, this);
                    }
                    break;
                case 7:
                    this.SendResult(CommResult.Deny);
                    commSystem.EndConversation(this);
                    break;
                case -1:
                    if (this.Success == false)
                    {
                        if (Answered == true) commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64) + " *****", this);  // The action you have requested is currently unavailable;
                        // Same failure handling as the other trees: a notice only when Answered is
                        // true, then Indeterminate.
                        this.SendResult(CommResult.Indeterminate);
                    }
                    break;
                default: break;
            }
        }
        #endregion
        #endregion
    }

    #endregion
}
