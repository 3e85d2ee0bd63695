using System;
using System.Collections.Generic;
using RenviRen;
using RenviRen.Comm;
using RenviRen.Simulation;
using System.Drawing;
using RenviRen.Drivers;
using Common.Helpers;
using RenviRen.Vehicles;

namespace RenviRen.Comm
{
    /// <summary>
    /// A representation of a conversation between two parties. Either a caller, signaller or driver.
    /// </summary>
    public partial class CommConversation
    {
        public static CommSystem commSystem;       
        /// <summary>
        /// This train may have non-nominal alternate routes
        /// </summary>
        public List<Consist> AltTrains = new List<Consist>();
        /// <summary>
        /// A multiplayer ID. This is the assocated MP object ID.
        /// </summary>
        public string MultiPlayerID
        {
            get;
            set;
        }
        /// <summary>
        /// Incoming conversations, like train receiving and incoming call, or the SPAD call.
        /// </summary>
        bool isIncomingAlarmCall=false;
        /// <summary>
        /// Incoming conversations, like train receiving and incoming call, or the SPAD call.
        /// </summary>
        public bool IsIncomingAlarmCall 
        {
            get { return isIncomingAlarmCall; }
            set { isIncomingAlarmCall = value; }
        }
        /// <summary>
        /// This conversation is a blocking modal conversation and no other call can be received.
        /// </summary>
        bool isAlarmCall=false;
        /// <summary>
        /// This conversation is a blocking modal conversation and no other call can be received.
        /// </summary>
        public bool IsAlarmCall
        {
            get { return isAlarmCall; }
            set { isAlarmCall = value; }
        }
        /// <summary>
        /// This conversation is a non blocking modal conversation and other priority calls can be received.
        /// </summary>
        bool isCommonCall=false;
        /// <summary>
        /// This conversation is a non blocking modal conversation and other priority calls can be received.
        /// </summary>
        public bool IsCommonCall
        {
            get { return isCommonCall; }
            set { isCommonCall = value; }
        }
        /// <summary>
        /// This conversation needs to use porto phones
        /// </summary>
        bool usingPortoPhone;
        /// <summary>
        /// This conversation needs to use porto phones
        /// </summary>
        public bool UsingPortoPhone
        {
            get { return usingPortoPhone; }
            set { usingPortoPhone = value; }
        }
        
        /// <summary>
        /// This conversation needs to use the local phone
        /// </summary>
        bool usingLocal;
        /// <summary>
        /// This conversation needs to use the local phone
        /// </summary>
        public bool UsingLocal
        {
            get { return usingLocal; }
            set { usingLocal = value; }
        }
        
        bool usingWalkie;
        /// <summary>
        /// This conversation needs to use walkie talkies
        /// </summary>
        public bool UsingWalkie
        {
            get { return usingWalkie; }
            set { usingWalkie = value; }
        }
        /// <summary>
        /// This is used for incoming alarm calls when the driver should slow down at a certain crossing groups.
        /// </summary>
        List<GamePlay.WrittenOrders.RRCrossingWrittenOrder.RRCGroupWO> woCrossings=null;
        public List<GamePlay.WrittenOrders.RRCrossingWrittenOrder.RRCGroupWO> WOCrossings
        {
            get 
            {
                if(woCrossings==null)
                {
                    woCrossings=new List<GamePlay.WrittenOrders.RRCrossingWrittenOrder.RRCGroupWO>();
                }
                return woCrossings; 
            }
        }
               
        private bool ringing = true;
        /// <summary>
        /// True when the phone is ringing and someone is calling
        /// </summary>
        public bool Ringing
        {
            get { return ringing; }
            set { ringing = value; }
        }
        /// <summary>
        /// The frequency to speak on
        /// </summary>
        CommFrequency frequency;
        /// <summary>
        /// The frequency to speak on
        /// </summary>
        public CommFrequency Frequency
        {
            get { return frequency; }
            set { frequency = value; }
        }
        /// <summary>
        /// The sender of this call.
        /// </summary>
        CommSenderReceiver commSender;
        /// <summary>
        /// The sender of this call.
        /// </summary>
        public CommSenderReceiver CommSender
        {
            get { return commSender; }
            set { commSender = value; }
        }
        /// <summary>
        /// True when he call was answered successfully, and completed with a non-indeterminant result.
        /// </summary>
        bool answered = false;
        /// <summary>
        /// True when he call was answered successfully, and completed with a non-indeterminant result.
        /// </summary>
        [System.ComponentModel.Category("State")]
        [System.ComponentModel.Description("True when he call was answered successfully, and completed with a non-indeterminant result.")]
        public bool Answered
        {
            get { return answered; }
            set { answered = value; }
        }
        bool handled = false;
        /// <summary>
        /// True when an outgoing call has been picked up by the recipient.
        /// </summary>
        [System.ComponentModel.Category("State")]
        [System.ComponentModel.Description("True when an outgoing call has been picked up by the recipient.")]
        public bool Handled
        {
            get { return handled; }
            set { handled = value; }
        }
        /// <summary>
        /// Triggers the pickup condition logic if set on a call.
        /// </summary>
        bool hasPickupConditions = false;
        /// <summary>
        /// True when an outgoing call has conditions which determine if the call will be answered.
        /// </summary>
        [System.ComponentModel.Category("Behaviour")]
        [System.ComponentModel.Description("True when an outgoing call has conditions which determine if the call will be answered.")]
        public bool HasPickupConditions
        {
            get {return hasPickupConditions;}
            set {hasPickupConditions = value;}
        }
       
        /// <summary>
        /// Some calls can have options (these are mostly InfraMaintainer calls)
        /// </summary>
        bool option=false;
        /// <summary>
        /// Used to select one of two options, depending on the type of conversation. 
        /// </summary>
        [System.ComponentModel.Category("Behaviour")]
        [System.ComponentModel.Description("Used to select one of two options, depending on the type of conversation. ")]
        public bool Option
        {
            get { return option; }
            set { option = value; }
        }        
      
        /// <summary>
        /// The destination selected by dispatcher, to pass on when calling AidDispatcher. Otherwise use when another neighbour called a different operator to pass on the selected destination, to who  called.
        /// </summary>
        string selectedOperatorDestination;
        /// <summary>
        /// The destination selected by dispatcher, to pass on when calling AidDispatcher. Otherwise use when another neighbour called a different operator to pass on the selected destination, to who  called.
        /// </summary>
        public string SelectedOperatorDestination
        {
            get { return selectedOperatorDestination; }
            set { selectedOperatorDestination = value; }
        }

        /// <summary>
        /// The train selected by the user, if the user was involved choosing.
        /// </summary>
         Consist selectedTrain;
        /// <summary>
        /// Used when the user must select a train from a list of trains.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("Used when the user must select a train from a list of trains.")]
        public Consist SelectedTrain
        {
            get { return selectedTrain; }
            set { selectedTrain = value; }
        }
        /// <summary>
        /// The track selected by the user, if the user was involved choosing.
        /// </summary>
         Infrastructure.Track selectedTrack;
        /// <summary>
        /// Used when the user must select a track from a list of tracks.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("Used when the user must select a track from a list of tracks.")]
        public Infrastructure.Track SelectedTrack
        {
            get { return selectedTrack; }
            set { selectedTrack = value; }
        }
                     
        
        /// <summary>
        /// The track which should be used by a train to reach SelectedTrack.
        /// </summary>
        private Infrastructure.Track selectedAccessTrack;
        /// <summary>
        /// Defines an access track.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("Defines an access track.")]
        public Infrastructure.Track SelectedAccessTrack
        {
            get { return selectedAccessTrack; }
            set { selectedAccessTrack = value; }
        }       
              
        /// <summary>
        /// The stackHelper selected by the user, if the user was involved choosing. Used when the stack helper needs more instructions.
        /// </summary>
        StackHelper selectedHelper;
        /// <summary>
        /// Used when the user must select a stack helper from a list of helpers.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("Used when the user must select a stack helper from a list of helpers.")]
        public StackHelper SelectedHelper
        {
            get { return selectedHelper; }
            set { selectedHelper = value; }
        }
        /// <summary>
        /// The TImetable item selected by the user, if the user was involved choosing. This is used by stacks to pickup trains at specific timetable items.
        /// </summary>
        TimeTable.TimeTableItem selectedTimeTableItem = null;
        /// <summary>
        /// Used when the user must select a timetable item from a list of timetable items.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("Used when the user must select a timetable item from a list of timetable items.")]
        public TimeTable.TimeTableItem SelectedTimeTableItem
        {
            get { return selectedTimeTableItem; }
            set { selectedTimeTableItem = value; }
        }
        /// <summary>
        /// The destination selected by dispatcher, to pass on when calling AidDispatcher. Otherwise use when another neighbour called a different operator to pass on the selected destination, to who called.
        /// </summary>
        string selectedDestination;
        /// <summary>
        /// Used when the user must select a destination from a list of destinations.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("Used when the user must select a destination from a list of destinations.")]
        public string SelectedDestination
        {
            get { return selectedDestination; }
            set { selectedDestination = value; }
        }
        
        /// <summary>
        /// Direction for which trains can be found to offer to a stack if needed.
        /// </summary>
        Direction offerableTrainDirection;
        /// <summary>
        /// This is the direction trains must be going if they are offerable to a stack.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("This is the direction trains must be going if they are offerable to a stack.")]
        public Direction OfferableTrainDirection
        {
            get { return offerableTrainDirection; }
            set { offerableTrainDirection = value; }
        }
        /// <summary>
        /// The destination for which trains can be found if needed (eg heads previous)
        /// </summary>
        string offerableTrainHeadedTowards;
        /// <summary>
        /// This is the headed towards string of a trains if they are offerable to a stack.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("This is the headed towards string of a trains if they are offerable to a stack.")]
        public string OfferableTrainHeadedTowards
        {
            get { return offerableTrainHeadedTowards; }
            set { offerableTrainHeadedTowards = value; }
        }
        /// <summary>
        /// The stack that spawned this communication in the first place.
        /// </summary>
        Infrastructure.SpawnStack stack;
        /// <summary>
        /// This is the spawnstack called when a call to a stack is made.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("This is the spawnstack called when a call to a stack is made.")]
        public Infrastructure.SpawnStack Stack
        {
            get { return stack; }
            set { stack = value; }
        }
        /// <summary>
        /// A general purpose ID field. Some calls (like signal calls) use it to link back to the result.
        /// </summary>
        string id;
        /// <summary>
        /// A unique ID that is sometimes used by conversations for linking up to a result.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("A unique ID that is sometimes used by conversations for linking up to a result.")]
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        string guid;
        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }
        /// <summary>
        /// A general purpose object.
        /// </summary>
        object tag;
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }     
        
        /// <summary>
        /// A delegate for when the conversation has successfully completed.
        /// </summary>
        public delegate void CommConversationResult(CommResult result);
        /// <summary>
        /// A delegate for when the conversation has successfully completed.
        /// </summary>
        public event CommConversationResult OnResult;

        /// <summary>
        /// A delegate for when the conversation has successfully completed with a unique id member set.
        /// </summary>
        public delegate void CommConversationResultWithUniqueID(CommResult result, string uniqueID);
        /// <summary>
        /// A delegate for when the conversation has successfully completed with a unique id member set.
        /// </summary>
        public event CommConversationResultWithUniqueID OnResultUnique;

        /// <summary>
        /// A delegate for when the conversation has successfully completed with a tag.
        /// </summary>
        public delegate void CommConversationResultWithTag(CommResult result, object Tag);
        /// <summary>
        /// A delegate for when the conversation has successfully completed with a tag.
        /// </summary>
        public event CommConversationResultWithTag OnResultTag;

        /// <summary>
        /// A delegate for when the conversation has successfully completed with a tag and a sender.
        /// </summary>
        public delegate void CommConversationResultWithSenderAndTag(CommConversation conversation, CommResult result, object Tag);
        /// <summary>
        /// A delegate for when the conversation has successfully completed with a tag and a sender.
        /// </summary>
        public event CommConversationResultWithSenderAndTag OnResultSenderTag;
        
        public void SetMacro(string A, string B)
        {
            if (macros == null)
                macros = new Dictionary<string, string>();
            if (macros.ContainsKey(A))
                macros[A] = B;
            else
                macros.Add(A, B);
        }

        /// <summary>
        /// The state of the conversation.
        /// </summary>
        int state = 0;
        /// <summary>
        /// The state of the conversation.
        /// </summary>
        public int State
        {
            get { return state; }
            set
            {
                // The TF row is added only on the step from 0 to 1, which Pickup makes; later
                // changes, including -1 from Terminate, never add another row.
                int old = state;
                state = value;

                // Add it to the TF, this is the first time its added.
                if (old == 0 && state == 1)
                    simulation.transForm.AddConversationBit("","","",Color.White,-1);

                // Every state change re-runs the per-type handler chosen in AttachFunction, so
                // setting State from inside that handler re-enters it. For a type with no case in
                // AttachFunction, update is null and this line throws.
                update.Invoke();

                // Button state is pushed to other players on every change, even when the value is
                // unchanged.
                simulation.Multiplayer.SendConvoButtons();
            }
        }
        /// <summary>
        /// The name of the channel being spoken on.
        /// </summary>
        string channel;
        /// <summary>
        /// The name of the channel being spoken on.
        /// </summary>
        public string Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        /// <summary>
        /// True if this conversation is Calling Out to somebody.
        /// </summary>
        bool callingOutq;

        /// <summary>
        /// True if this conversation is Calling Out to somebody.
        /// </summary>
        public bool CallingOut
        {
            get { return callingOutq; }
            set { callingOutq = value; }
        }
        /// <summary>
        /// A delegate used to change the initial state of a call.
        /// </summary>
        UpdateState update;
               
        /// <summary>
        /// A collection of key value pairs which are str-rep's of numbers to substitute out.
        /// </summary>
        public Dictionary<string, string> macros = null;
        /// <summary>
        /// The 'from; end of this call.
        /// </summary>
        public string thisName;
        Simulation.Sim simulation;
        
        string cachedCallOutName;
        CommSystem.Transceivers cachedCallOutFrom;
        CommSystem.Transceivers cachedCallOutTo;

        /// <summary>
        /// If a call requests a location decision, the decisionResult will contain the result.
        /// </summary>
        private int decisionResult = -1;
            
        /// <summary>
        /// Returns false until a randomly jittered time has passed, then true once and clears the
        /// target so the next call starts a new wait. Example: 2000 and 500 give a target between
        /// 1500 and 2499 ms after the first call, since Random.Next excludes its upper bound.
        /// </summary>
        private bool Delay(int approximateLength, int deviation)
        {
            bool returnValue = false;
            // DateTime.MinValue means no wait is running; Timer_OnTick relies on this same marker
            // to decide whether to re-run the handler.
            if (target == DateTime.MinValue)
            {
                // A new Random per wait is seeded from the system clock, so waits started in the
                // same instant can draw the same offset.
                Random rand = new Random();
                target = commSystem.Timer.Now;
                target = target.AddMilliseconds(approximateLength + rand.Next(-deviation, deviation));
            }
            // Compared against the simulation timer rather than the wall clock, so waits follow
            // the simulation clock.
            if (target <= commSystem.Timer.Now)
            {
                returnValue = true;
                target = DateTime.MinValue;
            }
            return returnValue;
        }

        /// <summary>
        /// One target per conversation, so only one Delay wait can run at a time; two Delay calls
        /// in the same handler share it.
        /// </summary>
        private DateTime target = DateTime.MinValue;
       
        /// <summary>
        /// The type of conversation
        /// </summary>
        ConversationType type;
        
        /// <summary>
        /// The type of conversation
        /// </summary>
        public ConversationType Type
        {
            get { return type; }
            set { type = value; }
        }
               
        object obj;
        /// <summary>
        /// Only a Consist passed as the constructor instance counts as a calling train; any other
        /// instance type gives null.
        /// </summary>
        public Consist CallingTrain
        {
            get
            {
                if (obj != null && obj is Consist)
                {
                    return obj as Consist;
                }
                return null;
            }
        }
        
        public RenviRen.GamePlay.WrittenOrders.RedCap CalledRedCap
        {
            get { return calledRedCap; }
            set { calledRedCap = value; }
        }        

        Consist calledTrain = null;
        Interlocking.AIDispatcher calledAIDispatcher = null;
        GamePlay.WrittenOrders.RedCap calledRedCap = null;
        
        /// <summary>
        /// Order matters: AttachFunction must set update before State is assigned, because the
        /// State setter invokes update. The instance may be any object or null; it is kept for
        /// CallingTrain.
        /// </summary>
        public CommConversation(object instance, ConversationType type, string sender, string Channel, Simulation.Sim simulation)
        {
            obj = instance;
            guid = System.Guid.NewGuid().ToString();
            this.thisName = sender;
            this.Type = type;
            this.Channel = Channel;
            this.simulation = simulation;


            AttachFunction();
            // Setting 0 here still runs the handler and sends buttons, but adds no TF row because
            // the old value is also 0.
            this.State = 0;

            // The conversation stays subscribed to the timer until SendResult removes it; a
            // conversation that never sends a result stays subscribed.
            commSystem.Timer.OnTick += new SimTimerTick(Timer_OnTick);

            
            // Work out the initial designation of a call. This is used to refuse calls based on certain 
            // conditions.
            if (CallingTrain != null)
            {
                // Shunting drivers, propelled vehicles and shunt moves are reached by walkie
                // talkie.
                if (CallingTrain.DriverType == Drivers.Driver.Type.Shunt ||
                    CallingTrain.Vehicles.IsPropelled || CallingTrain.IsShuntMovement)
                {
                    UsingWalkie = true;
                }
            }
        }

        /// <summary>
        /// Handlers are polled on each tick only while a Delay wait is running, so a handler
        /// waiting on Delay is driven forward here without any State change.
        /// </summary>
        void Timer_OnTick(object sender, System.EventArgs e)
        {
            if (target != DateTime.MinValue)
            {
                update.Invoke();
                simulation.Multiplayer.SendConvoButtons();
            }
        }
        

        public bool Success = false;

        /// <summary>
        /// Returns an empty string for every conversation.
        /// </summary>
        public override string ToString()
        {
            return "";            
        }

        /// <summary>
        /// Attaches the appropriate function.
        /// </summary>    
        void AttachFunction()
        {            
            // Besides picking the handler, some cases set the sender or the channel flags. A type
            // with no case leaves update null.
            switch (Type)
            {
                
                case ConversationType.TrainWaitingAtSignal:
                    update = new UpdateState(F_TrainWaitingAtSignal);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.TrainWaitingAtVirtualSignal:
                    update = new UpdateState(F_TrainWaitingAtVirtualSignal);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.NeighbourRequestsAltTrack:
                    update = new UpdateState(F_NeighbourRequestsAltTrack);
                    break;
                case ConversationType.NeighbourNotifiesDelay:
                    update = new UpdateState(F_NeighbourNotifiesDelay);
                    break;
                case ConversationType.NeighbourNotifiesArrivingDelayed:
                    update = new UpdateState(F_NeighbourNotifiesArrivingDelayedTrain);
                    break;
                case ConversationType.NeighbourRequestsDirectionChange:
                    update = new UpdateState(F_NeighbourRequestsDirChange);
                    break;
                case ConversationType.TrainEmergencyCallOfDriver:
                    update = new UpdateState(F_TrainEmergencyCallOfDriver);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.TrainEmergencyCallOfDriverAfterEarthingIndicent:
                    update = new UpdateState(F_TrainEmergencyCallOfDriverAfterEarthingIndicent);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;

                case ConversationType.TrainEmergencyCallOfDriverAfterLeavingCatenary:
                    update = new UpdateState(F_TrainEmergencyCallOfDriverAfterLeavingCatenary);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.WorkerRequestsSwitchThrown:
                    UsingLocal = true;
                    update = new UpdateState(F_WorkerRequestsSwitchThrown);
                    break;
                case ConversationType.EngineeringManagerRequestsTrackPossession:
                    UsingLocal = true;
                    update = new UpdateState(F_EngineeringManagerRequestsTrackPossession);
                    break;
                case ConversationType.EngineeringManagerEndsTrackPossession:
                    UsingLocal = true;
                    update = new UpdateState(F_EngineeringManagerEndsTrackPossession);
                    break;
                case ConversationType.EngineeringManagerRequestsCatenaryEarthing:
                    UsingLocal = true;
                    update = new UpdateState(F_EngineeringManagerRequestsCatenaryEarthing);
                    break;
                case ConversationType.EngineeringManagerEndsCatenaryEarthing:
                    UsingLocal = true;
                    update = new UpdateState(F_EngineeringManagerEndsCatenaryEarthing);
                    break;
                case ConversationType.EngineeringManagerComplains:
                    UsingLocal = true;
                    update = new UpdateState(F_EngineeringManagerComplains);
                    break;
                case ConversationType.DispatcherCallsNeighbour:
                    update = new UpdateState(F_DispatcherCallsNeighbour);
                    break;
                case ConversationType.TrainCallsInAsThereIsPowerAgain:
                    update = new UpdateState(F_TrainCallsInAsThereIsPowerAgain);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;

                case ConversationType.TrainSendInWrongDirection:
                    update = new UpdateState(F_TrainSendInWrongDirection);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.TrainStoppedAtSignalWrongDirection:
                    update = new UpdateState(F_TrainStoppedAtSignalWrongDirection);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.NeighbourNotifiesSingleLineArrival:
                    update = new UpdateState(F_NeighbourNotifiesSingleLineArrival);
                    break;
                case ConversationType.TrainCallOfDriverBrakeDefect:
                    update = new UpdateState(F_TrainCallOfDriverBrakeDefect);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;

                case ConversationType.TrainCallOfDriverBrakeDefectRepaired:
                    update = new UpdateState(F_TrainCallOfDriverBrakeDefectRepaired);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.TrainAnnouncesReadyForDeparture:
                    this.CommSender = CommSenderReceiver.Engineer;
                    update = new UpdateState(F_TrainAnnouncesReadyForDeparture);
                    break;
                case ConversationType.NeighbourNotifiesArrivingExtra:
                    update = new UpdateState(F_NeighbourNotifiesArrivingExtraTrain);
                    break;
                case ConversationType.NeighbourNotifiesArrivingFAC:
                    update = new UpdateState(F_NeighbourNotifiesArrivingFACTrain);
                    break;
                case ConversationType.NeighbourComplainsTrainArrivingWrongLine:
                    update = new UpdateState(F_NeighbourComplainsTrainArrivingWrongLine);
                    break;
                case ConversationType.NeighbourComplainsUnannouncedTrain:
                    update = new UpdateState(F_NeighbourComplainsUnannouncedTrain);
                    break;

                case ConversationType.NeighbourNotifiesDelayNoPrev:
                    update = new UpdateState(F_NeighbourNotifiesDelayNoPrev);
                    break;

                case ConversationType.StackArrival:
                    update = new UpdateState(F_StackArrival);
                    break;

                case ConversationType.StackArrivalUnmanned:
                    UsingWalkie = true;
                    update = new UpdateState(F_StackArrivalUnmanned);
                    break;

                case ConversationType.DispatcherCallsStack:
                    update = new UpdateState(F_DispatcherCallsStack);
                    break;

              
                case ConversationType.DispatcherCallsSignal_DEPRECATED:
                    update = new UpdateState(F_DispatcherCallsSignal);
                    break;

                case ConversationType.TrainCallsDispatcherForOrder:
                    update = new UpdateState(F_TrainCallsDispatcherForOrder);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.StackNotifiesDelay:
                    update = new UpdateState(F_StackNotifiesDelay);
                    break;
                case ConversationType.StackNotifiesDelayNoPrev:
                    update = new UpdateState(F_StackNotifiesDelayNoPrev);
                    break;

                
                case ConversationType.StackNotifiesInPreparation:
                    update = new UpdateState(F_StackNotifiesInPreparation);
                    break;
                case ConversationType.NeighbourNotifiesArrivingWrongLine:
                    update = new UpdateState(F_NeighbourNotifiesArrivingWrongLine);
                    break;

                case ConversationType.NeighbourNotifiesArrivingTrain:
                    update = new UpdateState(F_NeighbourNotifiesArrivingTrain);
                    break;
                case ConversationType.DispatcherCallsTrain:
                    update = new UpdateState(F_DispatcherCallsTrain);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.NeighbourCallsForSpawnAuthorization:
                    update = new UpdateState(F_NeighbourCallsForSpawnAuthorization);
                    break;
                case ConversationType.TrainComplainsAboutNoCatenaryPower:
                    update = new UpdateState(F_TrainComplainsAboutNoCatenaryPower);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.DispatcherBroadcastAlarm:
                    update = new UpdateState(F_DispatcherBroadcastAlarm);
                    IsAlarmCall = true;
                    break;

                case ConversationType.DispatcherBroadcastCommon:
                    update = new UpdateState(F_DispatcherBroadcastCommon);
                    IsCommonCall = true;
                    break;

                case ConversationType.RRCrossingIncidentSupervisorOnSite:
                    this.UsingPortoPhone = true;
                    update = new UpdateState(F_RRCrossingIncidentSupervisorOnSite);
                    break;

                case ConversationType.RRCrossingIncidentSupervisorOnSiteComplete:
                    this.UsingPortoPhone = true;
                    update = new UpdateState(F_RRCrossingIncidentSupervisorOnSiteComplete);
                    break;

                case ConversationType.RRCrossingIncidentInitialCall:
                    this.IsIncomingAlarmCall = true;
                    update = new UpdateState(F_RRCrossingIncidentInitialCall);
                    break;

                case ConversationType.TrainRequestsExitSpur:
                    update = new UpdateState(F_TrainRequestsExitSpur);
                    break;

                case ConversationType.FreeShuntRequestBegin:
                    update = new UpdateState(F_FreeShuntRequestBegin);
                    break;

                case ConversationType.FreeShuntComplain:
                    update = new UpdateState(F_FreeShuntComplain);
                    break;

                case ConversationType.FreeShuntComplete:
                    update = new UpdateState(F_FreeShuntComplete);
                    break;

                case ConversationType.RedCapOrdersGiven:
                    UsingWalkie = true;
                    update = new UpdateState(F_RedCapOrdersGiven);
                    break;

                case ConversationType.RedCapOrdersChanged:
                    UsingWalkie = true;
                    update = new UpdateState(F_RedCapOrdersChanged);
                    break;

                case ConversationType.TrainCallsInForShunting:
                    update = new UpdateState(F_TrainCallsInForShunting);
                    break;

                case ConversationType.TrainCallsInDoesNotFitAtPlatform:
                    update = new UpdateState(F_TrainCallsInForDoesNotFitAtPlatform);
                    this.CommSender = CommSenderReceiver.Engineer;
                    break;
                case ConversationType.NeighbourCallsForSpawnAuthorizationCrossingFirst:
                    update = new UpdateState(F_NeighbourCallsForSpawnAuthorizationCrossingFirst);
                    break;
                case ConversationType.TrainCallsInForGLockPullAhead:
                    this.CommSender = CommSenderReceiver.Engineer;
                    update = new UpdateState(F_TrainCallsInForGLockPullAhead);
                    break;

                case ConversationType.TrainCallsInForGLock:
                    update = new UpdateState(F_TrainCallsInForGLock);
                    break;

                case ConversationType.ExternalEmergencyTrain:
                    this.CommSender = CommSenderReceiver.Engineer;
                    update = new UpdateState(F_ExternalEmergencyTrain);
                    break;

                case ConversationType.ExternalEmergencyDispatcher:
                    update = new UpdateState(F_ExternalEmergencyDispatcher);
                    break;

                case ConversationType.ExternalEmergencyComplete:
                    this.CommSender = CommSenderReceiver.Engineer;
                    update = new UpdateState(F_ExternalEmergencyComplete);
                    break;

                case ConversationType.BridgeRequestOpen:
                    update = new UpdateState(F_BridgeRequestOpen);
                    break;

                case ConversationType.BridgeComplain:
                    update = new UpdateState(F_BridgeComplain);
                    break;

                case ConversationType.BridgeComplete:
                    update = new UpdateState(F_BridgeComplete);
                    break;
                case ConversationType.NetworkStackDriverCallsToExit:
                    this.CommSender = CommSenderReceiver.Engineer;
                    update = new UpdateState(F_NetworkStackDriverCallsToExit);
                    break;
                case ConversationType.NetworkStackOfferTrain:
                    update = new UpdateState(F_NetworkStackOfferTrain);
                    break;
                case ConversationType.NetworkStackComplainUnannounced:
                    update = new UpdateState(F_NetworkStackComplainUnannounced);
                    break;

                case ConversationType.DispatcherCallsNetworkStack:
                    update = new UpdateState(F_DispatcherCallsNetworkStack);
                    break;

                case ConversationType.AIDispatcherNotifiesArrivingTrain:
                    update = new UpdateState(F_AIDispatcherNotifiesArrivingTrain);
                    break;

                case ConversationType.AIDispatcherRequestsPermission:
                    update = new UpdateState(F_AIDispatcherRequestsPermission);
                    break;

                case ConversationType.DispatcherCallsAIDispatcher:
                    update = new UpdateState(F_DispatcherCallsAIDispatcher);
                    break;

                case ConversationType.OperatorOutgoing:
                    update = new UpdateState(F_OperatorOutgoing);
                    break;

                case ConversationType.VSignal_TargetObstructed:
                    this.CommSender = CommSenderReceiver.Engineer;
                    update = new UpdateState(F_VSignal_TargetObstructed);
                    break;

                case ConversationType.VSignal_TargetOccupied:
                    this.CommSender = CommSenderReceiver.Engineer;
                    update = new UpdateState(F_VSignal_TargetOccupied);
                    break;
                case ConversationType.VSignal_CouplePartnerNotArrived:
                    this.CommSender = CommSenderReceiver.Engineer;
                    update = new UpdateState(F_VSignal_CouplePartnerNotArrived);
                    break;
                case ConversationType.VSignal_DriverConfused:
                    this.CommSender = CommSenderReceiver.Engineer;
                    update = new UpdateState(F_VSignal_DriverConfused);
                    break;
                case ConversationType.VSignal_RequestTurnaroundAccess:
                    this.CommSender = CommSenderReceiver.Engineer;
                    update = new UpdateState(F_VSignal_RequestTurnaroundAccess);
                    break;
                case ConversationType.PedestrianCrossing:
                    this.CommSender = CommSenderReceiver.Unknown;
                    update = new UpdateState(F_PedestrianCrossing);
                    break;
                case ConversationType.PedestrianCrossingComplete:
                    this.CommSender = CommSenderReceiver.Unknown;
                    update = new UpdateState(F_PedestrianCrossingComplete);
                    break;
            }
        }

        /// <summary>
        /// Makes a call
        /// </summary>   
        public void Call(string fromName, CommSystem.Transceivers from, CommSystem.Transceivers to)
        {
            // Only calls to the dispatcher are connected; any other target does nothing.
            if (to == CommSystem.Transceivers.Dispatcher)
                commSystem.Connect(fromName, from, this);
        }

        /// <summary>
        /// Calls another transceiver.
        /// </summary>        
        public void CallOut(string toName, CommSystem.Transceivers from, CommSystem.Transceivers to, bool usingTelerail)
        {
            // Dispatcher, signal and track targets are passed on the same way; any other target
            // does nothing.
            if (to == CommSystem.Transceivers.Dispatcher)
                commSystem.ConnectOut(toName, from, this,usingTelerail);

            if (to == CommSystem.Transceivers.Signal)
                commSystem.ConnectOut(toName, from, this,usingTelerail);

            if (to == CommSystem.Transceivers.Track)
                commSystem.ConnectOut(toName, from, this,usingTelerail);
        }

        /// <summary>
        /// Stores the call-out arguments so a later CacheCallOut() can replay them. The parameter
        /// order here is name, to, from.
        /// </summary>
        internal void CacheCallOut(string cachedCallOutName, CommSystem.Transceivers cachedCallOutTo, CommSystem.Transceivers cachedCallOutFrom)
        {
            this.cachedCallOutName = cachedCallOutName;
            this.cachedCallOutTo = cachedCallOutTo;
            this.cachedCallOutFrom = cachedCallOutFrom;
        }
        bool isLocationCall = false;
        public bool IsLocationCall
        {
            get { return isLocationCall; }
            set { isLocationCall = value; }
        }
        /// <summary>
        /// Replays the stored call as a location call, never over telerail. CallOut takes from
        /// before to, so the stored to is passed as from and the stored from as to.
        /// </summary>
        internal void CacheCallOut()
        {
            this.IsLocationCall = true;
            this.CallOut(cachedCallOutName, cachedCallOutTo, cachedCallOutFrom,false);
        }

        /// <summary>
        /// State is set before Answered, so the handler run by the State setter still sees Answered
        /// as it was.
        /// </summary>
        internal void Pickup()
        {
            State = 1;
            this.Answered = true;
            
            // The setting is cast straight to bool, so it must be present and boolean.
            if ((bool)simulation.Settings["CONVERSATIONAUTOHIDEEXPERT"])
            {
                if (!simulation.transForm.Visible)
                {
                    simulation.transForm.Show();
                    simulation.transForm.BringToFront();
                }
            }
        }
        
        internal void Terminate()
        {
            State = -1;
        }

        /// <summary>
        /// Called when the conversation has completed.
        /// </summary>   
        protected virtual void SendResult(CommResult result)
        {
            // Success is set for every result, Indeterminate included.
            Success = true;
            
            
            if (OnResult != null)
                OnResult(result);

            // The unique-ID event fires only when ID has been set.
            if (ID != null && OnResultUnique != null)
                OnResultUnique(result, this.ID);

            if (OnResultTag != null)
                OnResultTag(result, this.Tag);

            if (OnResultSenderTag != null)
                OnResultSenderTag(this, result, this.Tag);

            // Indeterminate counts as an interruption; every other result counts as completion.
            if (result != CommResult.Indeterminate)
            {
                commSystem.OnCommunicationComplete(this);
            }
            else
            {
                commSystem.OnCommunicationInterrupted(this);
            }

            // Removing a new delegate works because delegates built from the same method and
            // instance compare equal. Sending a second result fires the events again, and this
            // removal then has no effect.
            commSystem.Timer.OnTick -= new SimTimerTick(Timer_OnTick);
        }
        /// <summary>
        /// Sometimes a transceiver will refuse a call based on factors in the game. This function determines whether they will pickup the call.
        /// </summary>
        internal bool ReceiverWillPickup(bool usingTelerail)
        {
            // Without pickup conditions every call is taken.
            bool returnValue = true;

            // Certain calls will refused based on the designation. This is both for usability and realism.
            if (this.HasPickupConditions)
            {
                // With conditions, refusal is the default and only the cases below can accept.
                returnValue = false;

                switch (Type)
                {
                    case ConversationType.DispatcherCallsNeighbour:
                        returnValue = true;
                        break;
                    // Neighbour and stack calls are always taken.
                    case ConversationType.DispatcherCallsStack:
                        returnValue = true;
                        break;
                    case ConversationType.DispatcherCallsSignal_DEPRECATED:
                        if (this.DriverWillPickupTelerail())
                            returnValue = true;
                        break;
                    // The called train must support the chosen channel and the driver must be
                    // reachable on it; otherwise the call is refused.
                    case ConversationType.DispatcherCallsTrain:

                        // Drivers must use tele rail or walkie instead of intercom
                        if (usingTelerail)
                        {
                             if (RenviRen.Comm.CommSystem.TrainUsesTeleRail(this.CalledTrain))
                             {
                                 if (this.DriverWillPickupTelerail())
                                     returnValue = true;
                             }
                        }
                        else
                        {
                            if (RenviRen.Comm.CommSystem.TrainUsesWalkieTalkie(this.CalledTrain))
                            {
                                if (this.DriverWillPickupWalkieTalkie())
                                    returnValue = true;
                            }
                        }
                        break;
                    // Types not listed here are always taken, even with conditions set.
                    default:
                        returnValue = true;
                        break;
                }
            }

            return returnValue;
        }
        /// <summary>
        /// True when the driver will pick up in an emergency
        /// </summary>
        private bool DriverWillPickupWalkieTalkie()
        {
            // The driver is refused when there is no train, no driver, the train is terminated, or
            // it is a train movement that is not propelled.
            bool returnValue = true;

            // Check if the call is null?!
            if (CalledTrain == null) returnValue = false;
            else
            {
                // Ensure the driver exists
                if (CalledTrain.HasDriver == false) returnValue = false;

                if (CalledTrain.Terminated == true) returnValue = false;

                // Check for moves/propelling
                if ((CalledTrain.IsTrainMovement && CalledTrain.Vehicles.IsPropelled == false)) returnValue = false;
            }

            return returnValue;
        }
        /// <summary>
        /// True when the driver will pick up in an emergency
        /// </summary>
        private bool DriverWillPickupTelerail()
        {
            // The shared static check uses this call's frequency as well as the train.
            return RenviRen.Comm.CommConversation.DriverWillPickUpTelerail(this.CalledTrain, this.Frequency);
        }
    }

}
