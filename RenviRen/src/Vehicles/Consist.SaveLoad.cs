/*
 * Converts a consist's runtime state into a SimLoadSave.ConsistData record and rebuilds that state
 * from such a record. Save copies plain values directly and turns enums into ints. It turns
 * references to tracks, signals, routes, platforms and crossing groups into string keys
 * (descriptions, names, guids, hashes), writing "" when a reference is null. Load reverses each
 * step, resolving every key through the consist's simulation, so that simulation's tracks,
 * signals, route list, platforms and crossing groups must exist before Load runs. Static helpers
 * convert the collections: track queues become ordered description lists, platform stops become
 * PlatformItemData records, and the platform cache becomes a dictionary keyed by platform guid.
 * Several of the loaders append to collections that already exist rather than replacing them.
 */
using System;
using System.Collections.Generic;
using RenviRen.Drivers;
using RenviRen.MovementOrders;
using RenviRen.Prespawning;
using RenviRen.Serialization;
using RenviRen.UI.Buttons;
using RenviRen.Simulation;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Infrastructure.Crossings;
using Object = System.Object;

namespace RenviRen.Vehicles
{
    public partial class Consist

    {
        /// <summary>
        /// Fills the caller's record in place through ref, so every unconditional assignment
        /// overwrites what the record held. The three conditional ones (callingOnFromSignal and the
        /// two routing paths) keep the record's earlier value when the live reference is null. Each
        /// reference is reduced to the same key property (Description, guid, hash or Name) that the
        /// matching line in Load looks up by, so changing one side means changing the other.
        /// </summary>
        internal void Save(ref SimLoadSave.ConsistData data)
        {
            data.SteeringID = SteeringID;
            data.acceleration = _acceleration;
            // SaveConsistQueue assigns its own new list through ref, writing descriptions in
            // dequeue order; for a queue holding tracks T1 then T2 the record gets
            // [T1.Description, T2.Description].
            data.ahead = new List<string>(); SaveConsistQueue(ahead, ref data.ahead);
            data.behind = new List<string>(); SaveConsistQueue(behind, ref data.behind);
            data.on = new List<string>(); SaveConsistQueue(on, ref data.on);
            // SaveNetworkQueue appends with AddRange instead of creating a list, so the empty list
            // made here is what it writes into; without it the call would work on whatever
            // data.onNetwork already held.
            data.onNetwork = new List<string>(); SaveNetworkQueue(onNetwork, ref data.onNetwork);
            data.callingAboutSignalWrongExit = callingAboutSignalWrongExit;
            data.commCycle = commCycle;
            data.coupledPlatformStop = coupledPlatformStop;
            // The couple target is stored by its guid, with "" meaning no target.
            data.coupleTarget = coupleTarget != null? coupleTarget.guid : "";
            data.CurrentDistancePerceived = CurrentDistancePerceived;
            // Orders are saved as the plain list from AsList; Load wraps that list in a new
            // MovementOrderList.
            data.currentOrders = currentOrders.AsList;
            // Track and signal references are saved by their Description and resolved in Load
            // through TrackByDescription or SignalByName with the same string.
            data.CurrentSectionPerceived = CurrentSectionPerceived != null ? CurrentSectionPerceived.Description : "";
            data.CurrentSignalPerceived = CurrentSignalPerceived != null ? CurrentSignalPerceived.Description : "";
            data.currentSignalSpeed = currentSignalSpeed;
            data.CurrentTargetSpeedPerceived = CurrentTargetSpeedPerceived;
            data.DefectiveEmergencyBrake = DefectiveEmergencyBrake;
            data.departureApprovedAfterMO = departureApprovedAfterMO;
            data.departureProcedureDelay = departureProcedureDelay;
            data.didRunAwayFromCatenary = didRunAwayFromCatenary;
            data.didRunIntoEarthedCatenary = didRunInToEarthedCatenary;
            data.didRunIntoPossession = didRunInToPossession;
            // Enums are stored as their integer values and cast back in Load, so renumbering
            // Direction, Mode or Driver.Type members would change what existing records mean.
            data.direction = (int)direction;
            data.distance = distance;
            data.DoingCallOrder = DoingCallOrder;
            data.driverCommunication = driverCommunication;
            data.spawnTime = SpawnTime;
            data.emergencyBrakeTriggered = emergencyBrakeTriggered;
            data.exitFullName = exitFullName;
            data.expectedTime = expectedTime;
            data.fac = fac;
            data.failureTime = failureTime;
            data.FullPowerLoss = FullPowerLoss;
            data.guid = guid;
            data.headedTowards = headedTowards;
            data.hasDriver = hasDriver;
            data.id = id;
            data.interval = interval;
            data.isAtPlatformStop = isAtPlatformStop;
            data.isEngineeringTrain = isEngineeringTrain;
            data.lastUpdate = lastUpdate;
            data.length = length;
            // SaveMarkers builds a fresh list from this.markers and assigns it through ref.
            SaveMarkers(ref data.markers);
            data.mayProceedOutOfPossession = mayProceedOutOfPossession;
            data.maxTechAllowed = maxTechAllowed;
            data.mode = (int)mode;
            data.needsToExecuteDepartureProcedure = needsToExecuteDepartureProcedure;
            data.observedBlockOccupation = observedBlockOccupation;
            data.observedBlockSectionIncVisibility = observedBlockSectionIncVisibility;
            data.observedConsist = observedConsist;
            data.observedMarker = observedMarker;
            data.observedSignal = observedSignal;
            data.observedSignalDistanceIncVisibility = observedSignalDistanceIncVisibility;
            data.observedSignalIncVisibility = observedSignalIncVisibility;
            data.ordersLocked = ordersLocked;
            data.PartialPowerLoss = PartialPowerLoss;
            data.permitted = permitted;
            data.physics = physics;
            // Each platform stop list is copied to an array and converted; entries without a
            // platform are dropped, so the saved list can be shorter than the live one.
            SavePlatformStops(ref data.platformStops, PlatformStops.ToArray());
            SavePlatformStops(ref data.platformStopsActual, PlatformStopsActual.ToArray());
            SavePlatformStops(ref data.platformStopsHistory, PlatformStopsHistory.ToArray()); 
            // The platform cache is saved keyed by platform Guid, each queue as a list of track
            // descriptions.
            SavePlatformCache(ref data.platformCache, platformCache);
            data.currentDelay = CurrentDelay;
            // Stop tracks are saved as description and time pairs, in list order.
            SaveStopTracks(ref data.stopTracks, StopTracks.ToArray());
            data.preparedOrders = preparedOrders.AsList;
            data.readyToDie = readyToDie;
            // The route is stored by its hash and looked up again in Load through
            // routeList.WithHash.
            data.route = route != null? route.hash : "";
            data.runningOnSight = runningOnSight;
            data.signalAhead = signalAhead != null ? signalAhead.Description : "";
            data.spawnOnce = spawnOnce;
            data.spawnTrack = spawnTrack != null ? spawnTrack.Description : "";
            data.specialPullForwardTurnAround = specialPullForwardTurnAround;
            data.specialPullForwardTurnAroundSignal = specialPullForwardTurnAroundSignal != null? specialPullForwardTurnAroundSignal.Description : "";
            data.specialReverseTurnAround = specialReverseTurnAround;
            data.speed = speed;
            data.StackTrainHasReachedOfferPoint = StackTrainHasReachedOfferPoint;
            data.stackWaitForSignal = stackWaitForSignal != null? stackWaitForSignal.Description : "";
            data.stationDepartTime = stationDepartTime;
            data.timeAtWhichTrainStopped = timeAtWhichTrainStopped;
            data.timeOut = timeOut;
            data.TimeTargetTrainCallsInForPower = TimeTargetTrainCallsInForPower;
            data.timeToBlowTrainWhistle = timeToBlowTrainWhistle;
            data.timeToCallAboutCrossingCrash = timeToCallAboutCrossingCrash;
            data.timeToCallAboutBeingStopped = timeToCallAboutBeingStopped;
            data.TimeToCallAboutBeingStoppedAtVirtualSignal = TimeToCallAboutBeingStoppedAtVirtualSignal;
            data.timeToCallAboutBeingStoppedforWrongSignalDirection = timeToCallAboutBeingStoppedforWrongSignalDirection;
            data.timeToCallReadyForDeparture = timeToCallReadyForDeparture;
            data.timeToTransferPreparedOrders = timeToTransferPreparedOrders;
            data.train_Type = train_type;
            data.trainContinuesinWrongDirection = trainContinuesInWrongDirection;
            data.trainInstructions = trainInstructions;
            data.trainIsSendInWrongDirection = trainIsSendInWrongDirection;
            data.vehicles = vehicles;
            data.waitingOnStack = waitingOnStack;
            data.waitingToCallAboutBeingStopped = waitingToCallAboutBeingStopped;
            data.WarnOnceSetRouteBeforeReady = WarnOnceSetRouteBeforeReady;
            data.wasInOverSpeedSituation = wasInOverspeedSituation;
            data.wasStanding = wasStanding;
            data.wrongLineTargetTrack = wrongLineTargetTrack != null? wrongLineTargetTrack.Description : "";
            data.previousNextSignalTargetSpeed = previousNextSignalTargetSpeed;
            data.overNextSignalTargetSpeed = overNextSignalTargetSpeed;
            data.nextSignalTargetSpeed = nextSignalTargetSpeed;
            data.myLastSignalWasAYellowSignal = myLastSignalWasAYellowSignal;
            data.hasPassedSignal = hasPassedSignal;
            data.backValueOfNextSignalTargetSpeed = backValueOfnextSignalTargetSpeed;
            data.driverType = (int)driverType;
            data.startNX = startNX;
            data.endNX = endNX;
            data.ForcedMoveToSuitablePlace = ForcedMoveToSuitablePlace;
            data.ForcedMoveDirectionOriginal = (int)ForcedMoveDirectionOriginal;
            data.ForcedMoveDirection = (int)ForcedMoveDirection;
            data.timeToExecuteSpurOrder = timeToExecuteSpurOrder;
            data.timeToRequestSpurExit = timeToRequestSpurExit;
            data.timeToTrySpurExit = timeToTryExitSpur;
            data.timeToTryTakeFreeShunt = timeToTryTakeFreeShunt;
            data.timeToCallRequestFreeShunt = timeToCallRequestFreeShunt;
            data.timeFreeShuntingWasAllowed = timeFreeShuntingWasAllowed;
            data.currentFreeShuntOrder = currentFreeShuntOrder;
            data.consistModeSetting = consistModeSetting;
            data.iSeeATrainAheadBeforeFirstSignal = iSeeATrainAheadBeforeFirstSignal;
            data.minutesDelayed = minutesDelayed;
            data.spurState = spurState;
            data.isStoppingAtStopLight = isStoppingAtStopLight;
            data.hasStoppedAtStopLight = hasStoppedAtStopLight;
            data.lastUILocation = lastUILocation;
            data.extendedUIName = extendedUIName;
            // Crossing groups are saved by Name, in list order; Load matches on the same Name.
            data.woCrossings = new List<string>();
            foreach (RRCrossingGroup cross in this.WOCrossings)
            {
                data.woCrossings.Add(cross.Name);
            }
            data.woCrossingsPrepared = new List<string>();
            foreach (RRCrossingGroup cross2 in this.WOCrossingsPrepared)
            {
                data.woCrossingsPrepared.Add(cross2.Name);
            }
            data.currentDelayLocation = currentDelayLocation;
            data.timeToCallForShunting = timeToCallForShunting;
            data.timetoCallAboutUnableToSetupGLock = timetoCallAboutUnableToSetupGLock;
            data.timetoCallRequestGLock = timetoCallRequestGLock;
            data.timeToTakeGLock = timeToTakeGLock;
            data.timeToCallAboutNocatenaryPower = timeToCallAboutNocatenaryPower;
            data.timeToCallAboutBeingRepaired = timeToCallAboutBeingRepaired;
            data.timeToCallAboutSupervisorArrival = timeToCallAboutSupervisorArrival;
            data.timeToCallAboutSupervisorCompletion = timeToCallAboutSupervisorCompletion;
            data.distanceToNextSignal = distanceToNextSignal;
            data.currentAlarmState = currentAlarmState;
            data.independentAlarmStop = independentAlarmStop;
            data.timeFullPowerReturns = timeFullPowerReturns;
            data.OriginalSpawnTrack = OriginalSpawnTrack != null? OriginalSpawnTrack.Description : "";
            data.isCrashedatCrossing = IsCrashedAtCrossing;
            data.mostRecentRRCrossingCrashName = MostRecentRRCrossingCrashName;
            data.unit = Unit;
            data.RecentGLock = RecentGLock;
            data.ExecutingGLockExitNewID = ExecutingGLockExitNewID;
            data.ExecutingGLockExit = ExecutingGLockExit;
            data.currentGLockLength = currentGLockLength;
            data.ExecutingGLockEntryGLockID = ExecutingGLockEntryGLockID;
            data.ExecutingGLockEntry = ExecutingGLockEntry;            
            data.timeToCallInitialExternalEmergency = timeToCallInitialExternalEmergency;
            data.timeToCallCompleteExternalEmergency = timeToCallCompleteExternalEmergency;
            data.timetoTriggerExternalEmergency = timeToTriggerExternalEmergency;
            data.CalledAboutShortPlatform = CalledAboutShortPlatform;
            data.waitingReason = WaitingReason;
            data.isTrainMovement = isTrainMovement;
            data.turnAroundWhenStopped = turnAroundWhenStopped;
            data.isBackingUp = isBackingUp;
            data.IsRequestedToStopASAP = IsRequestedToStopASAP;
            data.forceDriverToMoveToSignal = forceDriverToMoveToSignal;
            // Only written when a calling-on signal is set; Load treats a null or empty value as
            // no signal and then leaves its own field as it was.
            if (this.CallingOnFromSignal != null)
            {
                data.callingOnFromSignal = this.CallingOnFromSignal.Description;
            }            

            data.derailed = Derailed;

            // MovOp produces its own serialized form, which Load hands back unchanged to
            // MovOp.Load.
            data.antsNestData = MovOp.Serialize();

            // Routing paths serialize themselves only when present; Load takes a null pathItems in
            // the saved path as meaning none was saved.
            if (this.CurrentRoutingPath != null)
            {
                data.CurrentRoutingPath = this.CurrentRoutingPath.Serialize();
            }
            if (this.RoutingPath != null)
            {
                data.RoutingPath = this.RoutingPath.Serialize();
            }
            data.woSignals = WOSignals;
        }
        /// <summary>
        /// Always assigns a new dictionary, so a null cache yields an empty dictionary rather than
        /// null. Each platform becomes its Guid key and its queue becomes a description list built
        /// by SaveConsistQueue; LoadPlatformCache reverses both steps.
        /// </summary>
        private static void SavePlatformCache(ref SerializableDictionary<string, List<string>> dictionary, Dictionary<Platform, RenviRen.Vehicles.ConsistQueue> platformCache)
        {
            dictionary = new SerializableDictionary<string, List<string>>();
            if (platformCache != null)
            {
                foreach (KeyValuePair<Platform, ConsistQueue> kvp in platformCache)
                {
                    var list = new List<string>();
                    SaveConsistQueue(kvp.Value, ref list);
                    dictionary.Add(kvp.Key.Guid, list);
                }
            }
        }
        /// <summary>
        /// Replaces the target list and copies each PlatformItem field by field into a
        /// PlatformItemData. Items that are null, or whose Platform is null, are skipped, because
        /// the platform is stored by its Guid. For example [stopA, null, stopC] saves two records.
        /// TrainType is narrowed to a byte. LoadPlatformStops later hands each record to the
        /// PlatformItem constructor.
        /// </summary>
        internal static void SavePlatformStops(ref List<SimLoadSave.PlatformItemData> list, PlatformItem[] platformStops)
        {
            list = new List<SimLoadSave.PlatformItemData>();
            foreach (PlatformItem item in platformStops)
            {
                var d = new SimLoadSave.PlatformItemData();
                if (item != null && item.Platform != null)
                {

                    d.arrive = item.Arrive;
                    d.depart = item.Depart;
                    d.platform = item.Platform.Guid;
                    d.stopType = item.StopType;
                    d.visited = item.Visited;
                    d.uiinfo = item.UIInfo;
                    d.delay = item.Delay;
                    d.cardID = item.CardID;
                    d.trainType = (byte)item.TrainType;
                    list.Add(d);
                }
            }
        }
        /// <summary>
        /// Each StopThru.Package becomes its track's Description plus its time. The track is read
        /// without a null check, so every package must carry a track. LoadStopTracks rebuilds the
        /// packages in the same order.
        /// </summary>
        private static void SaveStopTracks(ref List<SimLoadSave.StopTrackData> list, StopThru.Package[] stops)
        {
            list = new List<SimLoadSave.StopTrackData>();
            foreach (StopThru.Package stopTrack in stops)
            {
                SimLoadSave.StopTrackData d = new SimLoadSave.StopTrackData();
                d.track = stopTrack.track.Description;
                d.time = stopTrack.time;
                list.Add(d);
            }
        }
        /// <summary>
        /// Converts each movement marker. Order and platform are stored by Guid, with "" when
        /// absent. The reason enum is stored as an int. The track is stored by Description and read
        /// without a check, so each marker must have a track.
        /// </summary>
        private void SaveMarkers(ref List<SimLoadSave.MovementMarkerData> list)
        {
            list = new List<SimLoadSave.MovementMarkerData>();
            foreach (MovementMarker marker in this.markers)
            {
                SimLoadSave.MovementMarkerData d = new SimLoadSave.MovementMarkerData();
                d.distance = marker.distance;
                d.order = marker.order != null ? marker.order.Guid : "";
                d.platform = marker.platform != null ? marker.platform.Guid : "";
                d.reason = (int)marker.reason;
                d.track = marker.track.Description;
                list.Add(d);
            }
        }

        /// <summary>
        /// Copies the given queue into a temporary ConsistQueue and drains that copy, so Dequeue is
        /// never called on the queue passed in. The list is created here and assigned through ref,
        /// replacing whatever the caller passed. The output keeps front-to-back order, which
        /// LoadConsistQueue restores by enqueuing in the same order.
        /// </summary>
        internal static void SaveConsistQueue(RenviRen.Vehicles.ConsistQueue queue, ref List<string> list)
        {
            list = new List<string>();
            var q = new RenviRen.Vehicles.ConsistQueue();
            q.Enqueue(queue);
            while (q.Count > 0)
            {
                list.Add(q.Dequeue().Description);
            }
        }
        /// <summary>
        /// Appends the queue's items, as ToArray returns them, to the list it is given. That list
        /// must already exist: Save creates it just before the call.
        /// </summary>
        private void SaveNetworkQueue(NetworkQueue queue, ref List<string> list)
        {
            list.AddRange(queue.ToArray());
        }
        /// <summary>
        /// Counterpart of Save, reading each field back and resolving string keys through
        /// this.simulation, which must already be assigned. Most lines overwrite a field. Track
        /// queues, platform stop lists and stop tracks are added to when they already exist, so
        /// Load expects a consist whose collections are empty or null. The one ordering need inside
        /// the method is that stopTracks exists before LoadStopTracks.
        /// </summary>
        internal void Load(RenviRen.Serialization.SimLoadSave.ConsistData data)
        {
            // the basics
            this.SteeringID = data.SteeringID;
            this._acceleration = data.acceleration;
            // LoadConsistQueue creates a queue only when the field is null; otherwise it enqueues
            // behind the existing contents.
            this.LoadConsistQueue(ref this.ahead, data.ahead);
            this.LoadConsistQueue(ref this.behind, data.behind);
            this.LoadConsistQueue(ref this.on, data.on);
            // Restored only when the record holds a list; otherwise the live queue is left as it
            // is. LoadNetworkQueue calls Flush on onNetwork, so that field must be non-null here.
            if (data.onNetwork != null)
            {
                this.LoadNetworkQueue(ref this.onNetwork, data.onNetwork);
            }            
            this.callingAboutSignalWrongExit = data.callingAboutSignalWrongExit;
            this.commCycle = data.commCycle;
            this.coupledPlatformStop = data.coupledPlatformStop;
            this.CurrentDistancePerceived = data.CurrentDistancePerceived;
            // Orders are rebuilt from the plain list that Save took from AsList.
            this.currentOrders = new MovementOrderList(data.currentOrders);
            this.CurrentSectionPerceived = this.simulation.TrackByDescription(data.CurrentSectionPerceived);
            this.CurrentSignalPerceived = this.simulation.SignalByName(data.CurrentSignalPerceived);
            this.currentSignalSpeed = data.currentSignalSpeed;
            this.CurrentTargetSpeedPerceived = data.CurrentTargetSpeedPerceived;
            this.DefectiveEmergencyBrake = data.DefectiveEmergencyBrake;
            this.departureApprovedAfterMO = data.departureApprovedAfterMO;
            this.departureProcedureDelay = data.departureProcedureDelay;
            this.didRunAwayFromCatenary = data.didRunAwayFromCatenary;
            this.didRunInToEarthedCatenary = data.didRunIntoEarthedCatenary;
            this.didRunInToPossession = data.didRunIntoPossession;
            // A C# enum cast does not validate, so an int outside Direction's defined values
            // becomes an undefined Direction rather than an error.
            this.direction = (Direction)data.direction;
            this.distance = data.distance;
            this.DoingCallOrder = data.DoingCallOrder;
            this.driverCommunication = data.driverCommunication;
            this.SpawnTime = data.spawnTime;
            this.emergencyBrakeTriggered = data.emergencyBrakeTriggered;
            this.exitFullName = data.exitFullName;
            this.expectedTime = data.expectedTime;            
            this.failureTime = data.failureTime;
            this.FullPowerLoss = data.FullPowerLoss;                        
            this.hasDriver = data.hasDriver;
            this.id = data.id;
            this.interval = data.interval;
            this.isAtPlatformStop = data.isAtPlatformStop;
            this.isEngineeringTrain = data.isEngineeringTrain;
            this.lastUpdate = data.lastUpdate;
            this.length = data.length;
            this.startNX = data.startNX;
            this.endNX = data.endNX;
            this.ForcedMoveToSuitablePlace = data.ForcedMoveToSuitablePlace;
            this.ForcedMoveDirectionOriginal = (Direction)data.ForcedMoveDirectionOriginal;
            this.ForcedMoveDirection = (Direction)data.ForcedMoveDirection;
            this.LoadMarkers(data.markers); 
            this.mayProceedOutOfPossession = data.mayProceedOutOfPossession;
            this.mode = (Mode)data.mode;
            this.needsToExecuteDepartureProcedure = data.needsToExecuteDepartureProcedure;
            this.observedBlockOccupation = data.observedBlockOccupation;
            this.observedBlockSectionIncVisibility = data.observedBlockSectionIncVisibility;
            this.observedConsist = data.observedConsist;
            this.observedMarker = data.observedMarker;
            this.observedSignal = data.observedSignal;
            this.observedSignalDistanceIncVisibility = data.observedSignalDistanceIncVisibility;
            this.observedSignalIncVisibility = data.observedSignalIncVisibility;
            this.ordersLocked = data.ordersLocked;
            this.PartialPowerLoss = data.PartialPowerLoss;
            this.permitted = data.permitted;
            this.physics = data.physics;
            // Each stop list is loaded separately; LoadPlatformStops keeps an existing list and
            // appends to it, or creates one when it is null.
            LoadPlatformStops(data.platformStops, ref this.platformStops, this.simulation);
            LoadPlatformStops(data.platformStopsActual, ref this.platformStopsActual, this.simulation);
            LoadPlatformStops(data.platformStopsHistory, ref this.platformStopsHistory, this.simulation);            
            this.CurrentDelay = data.currentDelay;
            // The cache is rebuilt from scratch; entries whose platform Guid matches no platform
            // are dropped.
            LoadPlatformCache(data.platformCache, ref this.platformCache, this.simulation);
            // LoadStopTracks adds to the list it receives without creating one, so a null list
            // must be replaced first or the first Add would throw.
            if (this.stopTracks == null) 
            { 
                this.stopTracks = new List<StopThru.Package>(); 
            }
            LoadStopTracks(data.stopTracks, ref this.stopTracks, this.simulation);
            this.preparedOrders = new MovementOrderList(data.preparedOrders);
            this.readyToDie = data.readyToDie;
            // The route is found again by the hash Save stored.
            this.route = this.simulation.routeList.WithHash(data.route, true);
            this.runningOnSight = data.runningOnSight;
            this.signalAhead = this.simulation.SignalByName(data.signalAhead);
            this.spawnOnce = data.spawnOnce;
            this.spawnTrack = this.simulation.TrackByDescription(data.spawnTrack);
            this.specialPullForwardTurnAround = data.specialPullForwardTurnAround;
            this.specialPullForwardTurnAroundSignal = this.simulation.SignalByName(data.specialPullForwardTurnAroundSignal);
            this.specialReverseTurnAround = data.specialReverseTurnAround;
            this.speed = data.speed;
            this.StackTrainHasReachedOfferPoint = data.StackTrainHasReachedOfferPoint;
            this.stackWaitForSignal = this.simulation.SignalByName(data.stackWaitForSignal);
            this.stationDepartTime = data.stationDepartTime;
            this.timeAtWhichTrainStopped = data.timeAtWhichTrainStopped;
            this.timeOut = data.timeOut;
            this.TimeTargetTrainCallsInForPower = data.TimeTargetTrainCallsInForPower;
            this.timeToCallAboutCrossingCrash = data.timeToCallAboutCrossingCrash;
            this.timeToBlowTrainWhistle = data.timeToBlowTrainWhistle;
            this.timeToCallAboutBeingStopped = data.timeToCallAboutBeingStopped;
            this.timeToCallAboutBeingStoppedforWrongSignalDirection = data.timeToCallAboutBeingStoppedforWrongSignalDirection;
            this.timeToCallReadyForDeparture = data.timeToCallReadyForDeparture;
            this.timeToTransferPreparedOrders = data.timeToTransferPreparedOrders;
            this.train_type = data.train_Type;
            this.trainContinuesInWrongDirection = data.trainContinuesinWrongDirection;
            this.trainInstructions = data.trainInstructions;
            this.trainIsSendInWrongDirection = data.trainIsSendInWrongDirection;
            this.vehicles = data.vehicles;
            this.waitingOnStack = data.waitingOnStack;
            this.waitingToCallAboutBeingStopped = data.waitingToCallAboutBeingStopped;
            this.WarnOnceSetRouteBeforeReady = data.WarnOnceSetRouteBeforeReady;
            this.wasInOverspeedSituation = data.wasInOverSpeedSituation;
            this.wasStanding = data.wasStanding;
            this.wrongLineTargetTrack = this.simulation.TrackByDescription(data.wrongLineTargetTrack);
            this.previousNextSignalTargetSpeed = data.previousNextSignalTargetSpeed;
            this.overNextSignalTargetSpeed = data.overNextSignalTargetSpeed;
            this.nextSignalTargetSpeed = data.nextSignalTargetSpeed;
            this.myLastSignalWasAYellowSignal = data.myLastSignalWasAYellowSignal;
            this.hasPassedSignal = data.hasPassedSignal;
            this.backValueOfnextSignalTargetSpeed = data.backValueOfNextSignalTargetSpeed;
            // The saved int is cast back to Driver.Type, mirroring Save.
            this.driverType = (Driver.Type)data.driverType;
            this.timeToExecuteSpurOrder = data.timeToExecuteSpurOrder;
            this.timeToRequestSpurExit = data.timeToRequestSpurExit;
            this.timeToTryExitSpur = data.timeToTrySpurExit;
            this.timeToTryTakeFreeShunt = data.timeToTryTakeFreeShunt;
            this.timeToCallRequestFreeShunt = data.timeToCallRequestFreeShunt;
            this.timeFreeShuntingWasAllowed = data.timeFreeShuntingWasAllowed;
            this.currentFreeShuntOrder = data.currentFreeShuntOrder;
            this.consistModeSetting = data.consistModeSetting;
            this.iSeeATrainAheadBeforeFirstSignal = data.iSeeATrainAheadBeforeFirstSignal;
            this.minutesDelayed = data.minutesDelayed;
            this.spurState = data.spurState;
            this.isStoppingAtStopLight = data.isStoppingAtStopLight;
            this.hasStoppedAtStopLight = data.hasStoppedAtStopLight;
            this.lastUILocation = data.lastUILocation;
            this.extendedUIName = data.extendedUIName;
            
            //reconnect rail road crossing groups.
            this.woCrossings = new List<RRCrossingGroup>();
            
            // Each saved name is matched with Find against crossingGroups, and the result is added
            // without a check. The restored list therefore has one entry per saved name, in saved
            // order, even when a name matches nothing. data.woCrossings must be non-null; Save
            // always writes one.
            foreach (string xing in data.woCrossings)
            {
                this.woCrossings.Add(this.simulation.crossingGroups.Find(delegate (RRCrossingGroup rrcrossing) { return rrcrossing.Name == xing; }));
            }
            // Same reconnection for the prepared crossing groups, with its own name variable for
            // the delegate.
            this.woCrossingsPrepared = new List<RRCrossingGroup>();
            foreach (string xing2 in data.woCrossingsPrepared)
            {
                this.woCrossingsPrepared.Add(this.simulation.crossingGroups.Find(delegate (RRCrossingGroup rrcrossing) { return rrcrossing.Name == xing2; }));
            }
            currentDelayLocation = data.currentDelayLocation;
            timeToCallForShunting = data.timeToCallForShunting;
            timetoCallAboutUnableToSetupGLock = data.timetoCallAboutUnableToSetupGLock;
            timetoCallRequestGLock = data.timetoCallRequestGLock;
            timeToTakeGLock = data.timeToTakeGLock;
            timeToCallAboutNocatenaryPower = data.timeToCallAboutNocatenaryPower;
            timeToCallAboutBeingRepaired = data.timeToCallAboutBeingRepaired;
            timeToCallAboutSupervisorArrival = data.timeToCallAboutSupervisorArrival;
            timeToCallAboutSupervisorCompletion = data.timeToCallAboutSupervisorCompletion;
            distanceToNextSignal = data.distanceToNextSignal;
            currentAlarmState = data.currentAlarmState;
            independentAlarmStop = data.independentAlarmStop;
            timeFullPowerReturns = data.timeFullPowerReturns;
            // The original spawn track is resolved by the Description that Save wrote.
            OriginalSpawnTrack = this.simulation.TrackByDescription( data.OriginalSpawnTrack);
            IsCrashedAtCrossing = data.isCrashedatCrossing;
            MostRecentRRCrossingCrashName = data.mostRecentRRCrossingCrashName;
            RecentGLock = data.RecentGLock;
            ExecutingGLockExitNewID = data.ExecutingGLockExitNewID;
            ExecutingGLockExit = data.ExecutingGLockExit;
            currentGLockLength = data.currentGLockLength;
            ExecutingGLockEntryGLockID = data.ExecutingGLockEntryGLockID;
            ExecutingGLockEntry = data.ExecutingGLockEntry;
            this.unit = data.unit;
            timeToCallInitialExternalEmergency = data.timeToCallInitialExternalEmergency;
            timeToCallCompleteExternalEmergency = data.timeToCallCompleteExternalEmergency;
            timeToTriggerExternalEmergency = data.timetoTriggerExternalEmergency;
            CalledAboutShortPlatform = data.CalledAboutShortPlatform;
            WaitingReason = data.waitingReason;
            TurnAroundWhenStopped = data.turnAroundWhenStopped;
            IsTrainMovement = data.isTrainMovement;
            IsBackingUp = data.isBackingUp;
            IsRequestedToStopASAP = data.IsRequestedToStopASAP;
            forceDriverToMoveToSignal = data.forceDriverToMoveToSignal;
            // Replaces CallingOnFromSignal only when a name was saved; otherwise the consist keeps
            // its current value.
            if (!String.IsNullOrEmpty(data.callingOnFromSignal))
            {
                this.CallingOnFromSignal =  this.simulation.SignalByName( data.callingOnFromSignal);
            }
            
            this.Derailed = data.derailed;

            // MovOp restores itself from the data its own Serialize produced during Save.
            this.MovOp.Load(data.antsNestData);
            
            // A null pathItems means Save had no path to write, and currentRoutingPath is left
            // unchanged. Otherwise the Path is rebuilt against the simulation.
            // data.CurrentRoutingPath itself is read without a check.
            if (data.CurrentRoutingPath.pathItems != null)
            {
                currentRoutingPath = new Path(data.CurrentRoutingPath, this.simulation);
            }

            // Same rule for the routing path: it is rebuilt only when the saved one has items.
            if (data.RoutingPath.pathItems != null)
            {
                this.routingPath = new Path(data.RoutingPath, this.simulation);
            }
            this.woSignals = data.woSignals;
        }

        /// <summary>
        /// Flushes first, so the queue ends up holding exactly the saved items; with a live queue
        /// [x] and saved [a, b], the result is [a, b] rather than [x, a, b].
        /// </summary>
        private void LoadNetworkQueue(ref NetworkQueue onNetwork, List<string> list)
        {
            onNetwork.Flush();
            onNetwork.Enqueue(list);
        }
        /// <summary>
        /// Always assigns a new dictionary, so earlier cache contents are discarded. For each saved
        /// entry the track queue is built first, then the platform is found by Guid in
        /// simulation.platforms. The entry is added only when a platform is found: with saved keys
        /// g1 and g2 where only g1 matches, the cache ends with one entry. savedPlatformCache must
        /// be non-null.
        /// </summary>
        private void LoadPlatformCache(Dictionary<string, List<string>> savedPlatformCache, ref Dictionary<Platform, ConsistQueue> platformCache, Sim simulation)
        {
            platformCache = new Dictionary<Platform, ConsistQueue>();
            foreach (KeyValuePair<string, List<string>> kvp in savedPlatformCache)
            {
                string platformGUID = kvp.Key;
                ConsistQueue kv2 = new ConsistQueue();
                LoadConsistQueue(ref kv2, kvp.Value);
                Platform platform = simulation.platforms.Find(delegate (Platform p) { return p.Guid == platformGUID; });
                if (platform != null)
                {
                    platformCache.Add(platform, kv2);
                }
            }
        }
        /// <summary>
        /// Creates the queue only when it is null; otherwise it appends. Each description is
        /// resolved with TrackByDescription and enqueued without a check, so the saved order is
        /// kept and loading into a non-empty queue leaves the old tracks in front.
        /// </summary>
        private void LoadConsistQueue(ref RenviRen.Vehicles.ConsistQueue queue, List<string> list)
        {
            if (queue == null)
            {
                queue = new ConsistQueue();
            }
           foreach ( string desc2 in list)
            {
                queue.Enqueue(this.simulation.TrackByDescription(desc2));
            }
        }
        /// <summary>
        /// The ?? keeps an existing list and appends to it, so stops already present stay ahead of
        /// the loaded ones. Unlike SavePlatformStops, no record is skipped here: every entry is
        /// passed to the PlatformItem constructor together with the simulation.
        /// </summary>
        internal static void LoadPlatformStops(List<SimLoadSave.PlatformItemData> list, ref PlatformItemList platformStops, Sim simulation)
        {
            platformStops = platformStops ?? new PlatformItemList();
            foreach (var data in list)
            {
                platformStops.Add(new PlatformItem(data, simulation));
            }
        }
        /// <summary>
        /// Needs a non-null list, which Load ensures, and appends one package per record in saved
        /// order, resolving each track by its Description.
        /// </summary>
        private static void LoadStopTracks(List<SimLoadSave.StopTrackData> list, ref List<StopThru.Package> stopTracks, Sim simulation)
        {
            foreach (var data in list)
            {
                stopTracks.Add(new StopThru.Package(simulation.TrackByDescription(data.track), data.time));
            }
        }
    }
    
}
