/*
 * Converts a radio or phone conversation to and from a ConversationData record for saving and
 * loading. Save copies the plain fields as they are and turns object references into keys: trains
 * become Guid strings, tracks their Description, timetable items their DB_ID, and stacks and
 * crossing groups their Name. The constructor that takes ConversationData reverses this by looking
 * each key up in the given Sim. The result callback is reduced to a result-kind name plus a caller
 * type and ID by GetCaller and TypifyCaller, and the constructor does not read these three fields
 * back. The nested enums are declared here too; the conversation type is saved as its integer
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenviRen.Vehicles;
using RenviRen.Infrastructure;
using Common.Helpers;
using RenviRen.Simulation;
using RenviRen.GamePlay.WrittenOrders;
using static RenviRen.Serialization.SimLoadSave;
using RenviRen.Infrastructure.Bridges;
using RenviRen.GamePlay;
using RenviRen.Infrastructure.Crossings;

namespace RenviRen.Comm
{
    public partial class CommConversation
    {
        #region "public interface"
        /// <summary>
        /// Builds a new ConversationData from the current fields. The one side effect on the live
        /// conversation is that a null woCrossings list is replaced by an empty one.
        /// </summary>
        public ConversationData Save()
        {
            ConversationData data = new ConversationData();
            data.CommSender = CommSender;
            // These stay empty strings when no callback is set, or when the callback's target is
            // not one of the types TypifyCaller recognises.
            string callerType = "";
            string callerResult = "";
            string callerID = "";
            // Only one callback kind is expected to be set, but if several are, the last checked
            // one wins: the order OnResultSenderTag, OnResult, OnResultTag, OnResultUnique decides
            // which result type and caller end up in the saved data.
            if (OnResultSenderTag != null)
            {
                callerResult = "OnResultSenderTag";
                GetCaller(OnResultSenderTag.Target, ref callerType, ref callerID);
            }

            if (OnResult!=null)
            {
                callerResult = "OnResult";
                GetCaller(OnResult.Target, ref callerType, ref callerID);
            }

            if (OnResultTag != null)
            {
                callerResult = "OnResultTag";
                GetCaller(OnResultTag.Target, ref callerType, ref callerID);
            }

            if (OnResultUnique != null)
            {
                callerResult = "OnResultUnique";
                GetCaller(OnResultUnique.Target, ref callerType, ref callerID);
            }

            data.callerID = callerID;
            data.callerType = callerType;
            data.resultType = callerResult;

            // The tagType string written next to each tag tells the loading constructor how to
            // rebuild the object, so the literals here must match the ones it compares against. A
            // tag of any type not listed here leaves data.tag and data.tagType as a fresh
            // ConversationData has them.
            if (tag is string)
            {
                data.tag = (string)tag;
                data.tagType = "string";
            }
            else if (tag is Track)
            {
                data.tag = ((Track)tag).Description;
                data.tagType = "Track";
            }
            else if (tag is Consist)
            {
                data.tag = ((Consist)tag).Guid;
                data.tagType = "Consist";
            }
            else if (tag is RenviRen.TimeTable.TimeTableItem)
            {
                // The raw DB_ID is stored, and the constructor casts it back with (int).
                data.tag = ((RenviRen.TimeTable.TimeTableItem)tag).DB_ID;
                data.tagType = "TimeTableItem";
            }
            else if (tag is object[])
            {
                // Joins the DB_IDs of the array's items with underscores and skips null entries.
                // For example, items with DB_ID 12, null and 40 give "12_40". Every non-null
                // element must be a TimeTableItem, because of the cast below.
                string tagData = "";
                bool first = true;
                foreach (object o in ((object[])tag))
                {
                    if (o == null) continue;
                    tagData += ((first) ? "" : "_") + ((RenviRen.TimeTable.TimeTableItem)o).DB_ID.ToString();
                    first = false;
                }
                data.tag = tagData;
                data.tagType = "TimeTableItem[]";
            }
            else if (tag is RedCapItem)
            {
                data.tagType = "RedCapItem";
                // Unlike the other tag kinds, the RedCapItem object itself is stored rather than a
                // key. The constructor casts it straight back.
                data.tag = tag;
            }

            data.guid = this.guid;
            data.thisName = this.thisName;
            // Saved as an integer, so this value depends on each member's position in
            // ConversationType.
            data.type = (int)this.type;
            data.channel = this.channel;
            data.state = this.state;
            // A null AltTrains list is saved as an empty array rather than null, so the
            // constructor can iterate over it without a check.
            List<string> altTrains = new List<string>();
            if (AltTrains != null)
            {
                foreach (Consist train in AltTrains)
                {
                    altTrains.Add(train.Guid);
                }
            }
            data.altTrains = altTrains.ToArray();
            data.answered = this.answered;
            // A missing train or track is saved as an empty string. The constructor passes that
            // empty string to the same lookup it uses for real keys.
            data.calledTrain = (this.calledTrain != null) ? this.calledTrain.Guid : "";
            data.callingOutq = this.callingOutq;
            data.decisionResult = this.decisionResult;
            data.handled = this.handled;
            data.hasPickupConditions = this.hasPickupConditions;
            data.id = this.id;
            data.macros = new SerializableDictionary<string, string>(macros);
            data.option = this.option;
            data.selectedTrack = (this.selectedTrack != null) ? this.selectedTrack.Description : "";
            data.selectedTrain = (this.selectedTrain != null) ? this.selectedTrain.Guid : "";
            data.target = this.target;
            data.offerableTrainHeadedTowards = this.offerableTrainHeadedTowards;
            data.offerableTrainDirection = (int)this.offerableTrainDirection;
            data.isAlarmCall = this.isAlarmCall;
            data.isCommonCall = this.isCommonCall;
            data.isLocationCall = this.IsLocationCall;
            data.usingPortoPhone = this.usingPortoPhone;
            data.usingLocal = this.usingLocal;
            data.usingWalkie = this.usingWalkie;
            data.ringing = this.ringing;
            // frequency is only written when it has a value; otherwise data.frequency keeps its
            // default.
            if (frequency != null) data.frequency = frequency.Value;
            data.woCrossings = new List<RRCGroupWOData>();
            if (woCrossings == null)
            {
                woCrossings = new List<RRCrossingWrittenOrder.RRCGroupWO>();
            }
            foreach (RRCrossingWrittenOrder.RRCGroupWO wo in woCrossings)
            {
                data.woCrossings.Add(wo.Save());
            }
            // The stack is saved by Name only. The constructor finds it again by searching
            // simulation.spawnStacks for that name.
            if (stack != null) data.stack = stack.Name;
            data.cachedCallOutName = this.cachedCallOutName;
            data.cachedCallOutFrom = this.cachedCallOutFrom;
            data.cachedCallOutTo = this.cachedCallOutTo;
            data.isIncomingAlarmCall = this.isIncomingAlarmCall;
            data.EmergencyType = this.EmergencyType;
            // obj is only saved when it is a Consist. On load it is only restored from
            // CallingTrain, so an obj of any other type is not carried across a save.
            if (obj is Consist) data.CallingTrain = (obj as Consist).Guid;

            return data;
        }

        /// <summary>
        /// Fills callerType and callerID from a callback's target object. When the target is an
        /// object array, it looks for this.obj among the elements and describes this.obj if it is
        /// found. If no element equals this.obj, both values are left as they were.
        /// </summary>
        private void GetCaller(object target, ref string callerType, ref string callerID)
        {
            if (target is object[])
            {
                object[] a = (object[])target;
                foreach (object o in a)
                {
                    if (o.Equals(this.obj))
                    {
                        TypifyCaller(this.obj, ref callerType, ref callerID);
                        return;
                    }
                }
            }
            else
            {
                TypifyCaller(target, ref callerType, ref callerID);
            }
        }

        /// <summary>
        /// Maps the caller object to a type name and an ID string. Because the values are passed by
        /// ref, a type that sets no ID keeps the ID from an earlier call. For example, if OnResult
        /// targets a Consist and OnResultTag targets the Sim, the result is callerType "Sim" with
        /// the consist's Guid still in callerID. An unrecognised type leaves both values unchanged.
        /// </summary>
        private void TypifyCaller(object o, ref string callerType, ref string callerID)
        {
            if (o is GreasingTour)
            {
                callerType = "GreasingTour";
                callerID = (o as GreasingTour).Name;
            }
            else if (o is Consist)
            {
                callerType = "Consist";
                callerID = (o as Consist).Guid;
            }
            else if (o is EngineeringWorkItem)
            {
                callerType = "EngineeringWorkItem";
                callerID = (o as EngineeringWorkItem).ID.ToString();
            }
            else if (o is SpawnStack)
            {
                callerType = "SpawnStack";
                callerID = (o as SpawnStack).Name;
            }
            else if (o is Sim)
            {
                // Sim and Schedule get a type name but no ID, so callerID keeps its earlier value.
                callerType = "Sim";
            }
            else if (o is RenviRen.TimeTable.Schedule)
            {
                callerType = "Schedule";
            }
            else if (o is RedCap)
            {
                callerType = "RedCap";
                callerID = (o as RedCap).Location;
            }
            else if (o is BridgeGroup)
            {
                callerType = "BridgeGroup";
                callerID = (o as BridgeGroup).Name;
            }
            else if (o is NetworkStack)
            {
                callerType = "NetworkStack";
                callerID = (o as NetworkStack).ID;
            }
        }

        /// <summary>
        /// Save stores this enum as (int) and the constructor casts it back. Inserting, removing or
        /// reordering members would therefore change how previously saved conversations load. Every
        /// member, including the deprecated one, must keep its position.
        /// </summary>
        public enum ConversationType
        {
            TrainWaitingAtSignal,
            TrainWaitingAtVirtualSignal,
            NeighbourRequestsAltTrack,
            NeighbourNotifiesDelay,
            NeighbourNotifiesDelayNoPrev,
            NeighbourNotifiesArrivingDelayed,
            StackNotifiesInPreparation,
            NeighbourNotifiesArrivingExtra,
            NeighbourNotifiesArrivingFAC,
            NeighbourRequestsDirectionChange,
            NeighbourNotifiesSingleLineArrival,
            TrainEmergencyCallOfDriver,
            TrainEmergencyCallOfDriverAfterEarthingIndicent,
            TrainEmergencyCallOfDriverAfterLeavingCatenary,
            TrainCallsInAsThereIsPowerAgain,
            TrainSendInWrongDirection,
            TrainStoppedAtSignalWrongDirection,
            TrainAnnouncesReadyForDeparture,
            WorkerRequestsSwitchThrown,
            EngineeringManagerRequestsTrackPossession,
            EngineeringManagerEndsTrackPossession,
            EngineeringManagerEndsCatenaryEarthing,
            EngineeringManagerRequestsCatenaryEarthing,
            EngineeringManagerComplains,
            DispatcherCallsNeighbour,
            TrainCallOfDriverBrakeDefect,
            TrainCallOfDriverBrakeDefectRepaired,
            NeighbourComplainsTrainArrivingWrongLine,
            NeighbourComplainsUnannouncedTrain,
            StackArrival,
            StackArrivalUnmanned,
            DispatcherCallsStack,
            DispatcherCallsSignal_DEPRECATED,
            TrainCallsDispatcherForOrder,
            StackNotifiesDelay,
            StackNotifiesDelayNoPrev,
            NeighbourNotifiesArrivingWrongLine,
            NeighbourNotifiesArrivingTrain,
            DispatcherCallsTrain,
            NeighbourCallsForSpawnAuthorization,
            TrainComplainsAboutNoCatenaryPower,
            DispatcherBroadcastAlarm,
            DispatcherBroadcastCommon,
            RRCrossingIncidentInitialCall,
            RRCrossingIncidentSupervisorOnSite,
            RRCrossingIncidentSupervisorOnSiteComplete,
            TrainRequestsExitSpur,
            FreeShuntRequestBegin,
            FreeShuntComplain,
            FreeShuntComplete,
            RedCapOrdersGiven,
            RedCapOrdersChanged,
            TrainCallsInForShunting,
            TrainCallsInDoesNotFitAtPlatform,
            NeighbourCallsForSpawnAuthorizationCrossingFirst,
            TrainCallsInForGLockPullAhead,
            TrainCallsInForGLock,
            ExternalEmergencyTrain,
            ExternalEmergencyDispatcher,
            ExternalEmergencyComplete,
            BridgeRequestOpen,
            BridgeComplain,
            BridgeComplete,
            NetworkStackDriverCallsToExit,
            NetworkStackDriverCallsToEnter,
            NetworkStackOfferTrain,
            NetworkStackComplainUnannounced,
            DispatcherCallsNetworkStack,
            AIDispatcherNotifiesArrivingTrain,
            AIDispatcherRequestsPermission,
            DispatcherCallsAIDispatcher,
            OperatorOutgoing,
            VSignal_TargetObstructed,
            VSignal_TargetOccupied,
            VSignal_CouplePartnerNotArrived,
            VSignal_RequestTurnaroundAccess,
            VSignal_DriverConfused,
            PedestrianCrossing,
            PedestrianCrossingComplete
        }
        
        public enum CommResult
        {
            Allow,
            AllowAlternative,
            Deny,
            Ack,
            Indeterminate,
            Proceed,
            Wait,
            Cancel,
            Offer,
            NoOffer,
            Abort,
            HelperSent,
            HelperRefused,
            WOCrossing,
            Resume,
            SpurProceedExit,
            Complete
        }

        public enum CommSenderReceiver
        {
            Unknown,
            Engineer,
            Conductor,
        }

        public enum ExternalEmergency
        {
            None,
            PregnantWoman,
            CardiacProblem,
            FightingDrunkards,
            Crew,
            Equipment,
            Mechanical
        }

        #endregion

        /// <summary>
        /// Rebuilds a conversation from saved data, resolving keys through the simulation
        /// parameter. References that cannot be resolved end up as whatever the lookup returns,
        /// rather than stopping the load.
        /// </summary>
        public CommConversation(ConversationData data, Sim simulation)
        {
            guid = data.guid;
            CommSender = data.CommSender;
            thisName = data.thisName;
            // This goes through the Type member, whereas Save reads the type field.
            Type = (ConversationType)data.type;
            channel = data.channel;
            this.simulation = simulation;
            AttachFunction();
            state = data.state;
            // Every loaded conversation subscribes its own Timer_OnTick to the communication
            // system's timer.
            commSystem.Timer.OnTick += new SimTimerTick(Timer_OnTick);
            AltTrains = new List<Consist>();
            // Saved trains that are no longer in the consist list are dropped, so AltTrains can be
            // shorter than the saved array.
            foreach (string altTrainId in data.altTrains)
            {
                Consist consist = simulation.consistList.WithID(altTrainId);
                if (consist != null) AltTrains.Add(consist);
            }
            answered = data.answered;
            calledTrain = simulation.consistList.WithID(data.calledTrain);
            callingOutq = data.callingOutq;
            decisionResult = data.decisionResult;
            handled = data.handled;
            hasPickupConditions = data.hasPickupConditions;
            id = data.id;
            macros = data.macros;
            option = data.option;
            offerableTrainHeadedTowards = data.offerableTrainHeadedTowards;
            offerableTrainDirection = (Direction)data.offerableTrainDirection;
            selectedTrack = simulation.TrackByDescription(data.selectedTrack);
            selectedTrain = simulation.consistList.WithID(data.selectedTrain);
            // These comparisons use the same tagType literals that Save writes. An unknown or
            // unset tagType leaves tag unassigned.
            if (data.tagType == "string")
            {
                tag = (string)data.tag;
            }
            else if (data.tagType == "Track")
            {
                tag = simulation.TrackByDescription((string)data.tag);
            }
            else if (data.tagType == "Consist")
            {
                tag = simulation.consistList.WithID((string)data.tag);
            }
            else if (data.tagType == "TimeTableItem")
            {
                tag = simulation.schedule.FindItem((int)data.tag);
            }
            else if (data.tagType == "TimeTableItem[]")
            {
                // This reverses the underscore join in Save, so "12_40" becomes two FindItem
                // lookups for 12 and 40. Null entries that Save skipped do not come back, so the
                // array holds only the items that were non-null at save time.
                string[] ids = ((string)data.tag).Split(new char[] { '_' });
                object[] o = new object[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    o[i] = simulation.schedule.FindItem(Convert.ToInt32(ids[i]));
                }
                tag = o;
            }
            else if (data.tagType == "RedCapItem")
            {
                tag = (RedCapItem)data.tag;
            }
            target = data.target;            
            isAlarmCall = data.isAlarmCall;
            isCommonCall = data.isCommonCall;
            IsLocationCall = data.isLocationCall;
            usingPortoPhone = data.usingPortoPhone;
            usingLocal = data.usingLocal;
            usingWalkie = data.usingWalkie;
            ringing = data.ringing;
            // The frequency region is looked up from the saved value, including the default value
            // written when the conversation had no frequency.
            frequency = commSystem.GetFrequencyRegion(data.frequency);
            woCrossings = new List<RRCrossingWrittenOrder.RRCGroupWO>();
            foreach (RRCGroupWOData woData in data.woCrossings)
            {
                // Crossing groups are matched by Name. List.Find returns null when no group has
                // that name, and that null is passed on to the RRCGroupWO constructor.
                RRCrossingGroup crossingGroup = simulation.crossingGroups.Find(delegate(RRCrossingGroup group) { return group.Name == woData.group; });
                woCrossings.Add(new RRCrossingWrittenOrder.RRCGroupWO(crossingGroup, woData.displayName));
            }

            // Find returns null when no spawn stack has the saved name, which includes the case
            // where Save wrote no stack name.
            this.stack = simulation.spawnStacks.Find(delegate(SpawnStack stk) { return stk.Name == data.stack; });
            this.cachedCallOutName = data.cachedCallOutName;
            this.cachedCallOutFrom = data.cachedCallOutFrom;
            this.cachedCallOutTo = data.cachedCallOutTo;
            this.isIncomingAlarmCall = data.isIncomingAlarmCall;
            this.EmergencyType = data.EmergencyType;
            // obj is only assigned when a calling train Guid was saved; otherwise it keeps its
            // default.
            if (string.IsNullOrEmpty(data.CallingTrain) == false) this.obj = simulation.consistList.WithID(data.CallingTrain);
        }
    }
}
