/*
 * Copies the running simulation's state into a SimLoadSave object so that a game can be stored and
 * restored later. Save first releases any held isDown, then copies the settings dictionary, the
 * timer and a PNG of the panel overlay. After that it hands saveObj to each infrastructure,
 * gameplay and UI object in turn. Some objects append their own records to saveObj, while others
 * return a data object that Save adds to the matching list. Objects are stored by plain
 * identifiers such as Description, ID, Name or a route hash rather than by reference.
 * SavePanelImage and LoadPanelImage convert a panel image to PNG bytes and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenviRen.GamePlay;
using System.Windows.Forms;
using RenviRen.GamePlay.AnnounceSystems;
using Common.Helpers;
using System.Drawing;
using System.Drawing.Imaging;
using RenviRen;
using Common;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Comm;
using RenviRen.Interlocking;
using RenviRen.UI.Buttons;
using RenviRen.UI;
using RenviRen.Infrastructure.Bridges;
using RenviRen.Infrastructure.Catenary;
using RenviRen.Vehicles;
using RenviRen.TimeTable;
using RenviRen.Serialization;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.UI.TileDrawing;
using RenviRen.UI.HengeloComm;
using RenviRen.UI.TileDrawing.TileItems;
using RenviRen.UI.TileDrawing.GroupButtons;

namespace RenviRen.Simulation {
    public partial class Sim {
        #region General functions
        public void Save(SimLoadSave saveObj) {
            // Any held isDown is released and cleared before anything is copied, so the state
            // captured below is taken after that release.
            if (isDown != null) {
                isDown.Release();
                isDown = null;
            }

            #region Settings Data
            // Every settings value is unboxed with a direct cast, so each key must hold exactly
            // the type used here: bool, int, Point or string. For the value-type entries, a
            // missing or differently typed value makes the cast throw and aborts the whole save.
            saveObj.settingsData.CatenaryExpert = (bool)settings["CATENARYEXPERT"];
            saveObj.settingsData.Delays = (int)settings["DELAYS"];
            saveObj.settingsData.DelaysUsed = (bool)settings["DELAYSUSED"];
            saveObj.settingsData.Difficulty = (int)settings["DIFFICULTY"];
            saveObj.settingsData.EngineeringWorks = (int)settings["ENGINEERINGWORKS"];
            saveObj.settingsData.ExtraTrains = (int)settings["EXTRATRAINS"];
            saveObj.settingsData.Irregularities = (int)settings["IRREGULARITIES"];
            saveObj.settingsData.LongDelayRange = (Point)settings["LONGDELAYRANGE"];
            saveObj.settingsData.LongDelays = (int)settings["LONGDELAYS"];
            saveObj.settingsData.StationDwelling = (int)settings["STATIONDWELLING"];
            saveObj.settingsData.MediumDelayRange = (Point)settings["MEDIUMDELAYRANGE"];
            saveObj.settingsData.MediumDelays = (int)settings["MEDIUMDELAYS"];
            saveObj.settingsData.PoorWeather = (int)settings["POORWEATHER"];
            saveObj.settingsData.PreferredTimeTable = (string)settings["PREFERREDTIMETABLE"];
            saveObj.settingsData.SmallDelayRange = (Point)settings["SMALLDELAYRANGE"];
            saveObj.settingsData.SmallDelays = (int)settings["SMALLDELAYS"];
            saveObj.settingsData.SuperRouteExpert = (bool)settings["SUPERROUTEEXPERT"];
            saveObj.settingsData.SwitchGreasing = (int)settings["SWITCHGREASING"];
            saveObj.settingsData.TimeTablePath = (string)settings["TIMETABLEPATH"];
            saveObj.settingsData.UseDefaultTimeTable = (bool)settings["USEDEFAULTTIMETABLE"];
            saveObj.settingsData.TrainWaitingExpert = (bool)settings["TRAINWAITINGEXPERT"];
            saveObj.settingsData.TimetableInfoExpert = (bool)settings["TIMETABLEINFOEXPERT"];
            saveObj.settingsData.MovementOrdersExpert = (bool)settings["MOVEMENTORDERSEXPERT"];
            saveObj.settingsData.TrainMustBeStoppedToGetOrdersExpert = (bool)settings["TRAINMUSTBESTOPPEDTOGETORDERSEXPERT"];
            saveObj.settingsData.DeletePrepOrdersExpert = (bool)settings["DELETEPREPORDERSEXPERT"];
            saveObj.settingsData.CoopExpert = (bool)settings["COOPEXPERT"];
            saveObj.settingsData.RouteToStackExpert = (bool)settings["ROUTETOSTACKEXPERT"];
            saveObj.settingsData.CommunicationCompleteExpert = (bool)settings["COMMUNICATIONCOMPLETEEXPERT"];
            saveObj.settingsData.StaffConfirmExpert = (bool)settings["STAFFCONFIRMEXPERT"];
            saveObj.settingsData.StabledTrainsExpert = (bool)settings["STABLEDTRAINSEXPERT"];
            saveObj.settingsData.TurnaroundIgnoreExpert = (bool)settings["TURNAROUNDIGNOREEXPERT"];
            saveObj.settingsData.OfferMovingExpert = (bool)settings["OFFERMOVINGEXPERT"];
            saveObj.settingsData.ConversationAutoHideExpert = (bool)settings["CONVERSATIONAUTOHIDEEXPERT"];
            saveObj.settingsData.WrongLineOfferExpert = (bool)settings["WRONGLINEOFFEREXPERT"];
            saveObj.settingsData.TrainLocationExpert = (bool)settings["TRAINLOCATIONEXPERT"];
            saveObj.settingsData.RouteSetAudibleExpert = (bool)settings["ROUTESETAUDIBLEEXPERT"];
            saveObj.settingsData.RouteSetAudibleSemiExpert = (bool)settings["ROUTESETAUDIBLESEMIEXPERT"];
            saveObj.settingsData.NeighbourNotifyDelayExpert = (bool)settings["NEIGHBOURNOTIFYDELAYEXPERT"];
            saveObj.settingsData.RingOnceExpert = (bool)settings["RINGONCEEXPERT"];
            saveObj.settingsData.LocationStopExpert = (bool)settings["LOCATIONSTOPEXPERT"];
            saveObj.settingsData.PauseWhenInactiveExpert = (bool)settings["PAUSEWHENINACTIVEEXPERT"];
            saveObj.settingsData.CrossingWindowExpert = (bool)settings["CROSSINGWINDOWEXPERT"];
            saveObj.settingsData.TNVExpert = (bool)settings["TNVEXPERT"];
            saveObj.settingsData.DelayFullRowHighlight = (bool)settings["DELAYFULLROWHIGHLIGHT"];
            saveObj.settingsData.RingCancelExpert = (bool)settings["RINGCANCELEXPERT"];
            saveObj.settingsData.DispatcherScreenExpert = (bool)settings["DISPATCHERSCREENEXPERT"];
            saveObj.settingsData.DispatcherScreenSwapExpert = (bool)settings["DISPATCHERSCREENSWAPEXPERT"];
            saveObj.settingsData.DelayAnnounceThreshold = (int)settings["DELAYANNOUNCETHRESHOLD"];
            #endregion
            // When a panel exists, only the result of Compositing.Operations.Difference between
            // the stored panelBackground and the panel's current image is kept, encoded as PNG.
            // The cast requires panel.Image to be a Bitmap. With no panel, saveObj.panelImage is
            // left unchanged.
            if (panel != null) {
                saveObj.panelImage = this.SavePanelImage(Compositing.Operations.Difference(this.panelBackground, (Bitmap)panel.Image));
            }
            // The metadata reference is assigned as is, so saveObj and the simulation share the
            // same instance.
            saveObj.timeTableMetaData = timeTableMetaData;
            
            // The timer's paused flag, speed multiplier and current time are all stored, so a load
            // can resume at the same moment and speed.
            saveObj.TimerPaused = timer.Paused;
            saveObj.TimerSpeed = timer.SpeedMultiplier;
            saveObj.TimerTime = timer.Now;
            saveObj.placingDangerHook = this.placingDangerHook;
            saveObj.placingDangerLabel = this.placingDangerLabel;
            saveObj.removingDangerHook = this.removingDangerHook;
            saveObj.removingDangerLabel = this.removingDangerLabel;

            // Each visibility group is keyed by its ID, and its State enum is stored as an int.
            // Restoring it therefore relies on the same IDs and enum values.
            foreach (VisibilityGroup vg in visibilityGroups) {
                SimLoadSave.VisibilityGroupData vgd = new SimLoadSave.VisibilityGroupData();
                vgd.name = vg.ID;
                vgd.visibility = vg.Visibility;
                vgd.state = (int)vg.State;
                saveObj.visibilityGroupData.Add(vgd);
            }

            // Tracks, switch keys, switches, sections and signals each add their own records to
            // saveObj through Save(saveObj). Only switchKeys is null-checked, so tracks, switches,
            // sections and signals must be non-null collections.
            foreach (Track t in tracks) {
                t.Save(saveObj);
            }
            if (switchKeys != null) {
                foreach (SwitchKey s in switchKeys) {
                    s.Save(saveObj);
                }
            }
            foreach (Switch s in switches) {
                s.Save(saveObj);
            }
            foreach (Section s in sections) {
                s.Save(saveObj);
            }
            foreach (Signal s in signals) {
                s.Save(saveObj);
            }

            // BridgeSchedule is optional and only saved when present.
            if (BridgeSchedule != null) {
                BridgeSchedule.Save(saveObj);
            }

            // Bridge groups are saved in one pass. Their bridges are then flattened into a single
            // bridgeData list, all bridges of the first group followed by those of the next.
            foreach (BridgeGroup g in Bridges) {
                saveObj.bridgeGroupData.Add(g.Save());
            }
            foreach(BridgeGroup g in Bridges) {
                foreach(Bridge b in g.Bridges) {
                    saveObj.bridgeData.Add(b.Save());
                }
            }
            foreach (EndButton endbutton in endbuttons) {
                endbutton.Save(saveObj);
            }

            // The timetable file name is stored next to the schedule's own data.
            saveObj.timeTableFileName = this.timeTableFileName;
            schedule.Save(saveObj);

            consistList.Save(saveObj);
            salary.Save(saveObj);

            // Each irregularity stores its track as the track's Description string rather than a
            // reference, so ti.track must be non-null. Its times and in-progress flag are copied
            // unchanged.
            foreach (TrackIrregularity ti in trackIrregularities) {
                SimLoadSave.TrackIrregularityData tid = new SimLoadSave.TrackIrregularityData();
                tid.endTime = ti.endTime;
                tid.inProgress = ti.inProgress;
                tid.startTime = ti.startTime;
                tid.track = ti.track.Description;
                saveObj.trackIrregularityData.Add(tid);
            }

            greasing.Save(saveObj);

            // An announce button stores its public State as an int and also the value from
            // GetInternalState, so both levels of its state are kept. Its track is stored by
            // Description, and its announcements and target time are stored as they are.
            foreach (AnnounceButton ab in announcebuttons) {
                SimLoadSave.AnnounceButtonData data = new SimLoadSave.AnnounceButtonData();
                data.Announcements = ab.announcements;
                data.state = (int)ab.State;
                data.stateInternal = ab.GetInternalState();
                data.track = ab.Track.Description;
                data.targetTime = ab.targetTime;
                saveObj.announceButtonData.Add(data);
            }

            works.Save(saveObj);
            routeList.Save(saveObj);
            foreach (CatenaryGroup cg in catenaryGroups) {
                cg.Save(saveObj);
            }
            foreach (CatenarySuperGroup csg in catenarySuperGroups) {
                csg.Save(saveObj);
            }
            // Catenary connectors are only saved when catenarySystem reports Valid. They are read
            // by index from 0 to Count-1, so a system with Count 3 writes connectors 0, 1 and 2.
            if (catenarySystem.Valid) {
                for (int i = 0; i < catenarySystem.Count; i++) {
                    CatenaryConnector cc = catenarySystem[i];
                    cc.Save(saveObj);
                }
            }
            
            // Spawn stacks append their own records, whereas network stacks return a data object
            // that is added to networkStackData.
            foreach (SpawnStack spawnStack in this.spawnStacks) {
                spawnStack.Save(saveObj);
            }



            foreach (NetworkStack networkStack in NetworkStacks) {
                saveObj.networkStackData.Add(networkStack.Save());
            }

            // Active routes are identified only by their hash, and active signals only by
            // Description. A load has to look both up again in the rebuilt network.
            foreach (Route route in activeRoutes) {
                saveObj.coreSimData.activeRoutes.Add(route.hash);
            }

            foreach (Signal signal in activeSignals) {
                saveObj.coreSimData.activeSignals.Add(signal.Description);
            }
            
            saveObj.coreSimData.CurrentExpertLevel = this.CurrentExpertLevel;
            saveObj.coreSimData.blinkTarget = this.blinkTarget;
            saveObj.coreSimData.flop = this.flop;
            saveObj.coreSimData.nextFailureTime = this.NextFailureTime;
            saveObj.coreSimData.once = this.once;
            // A null calling-out spawn track is stored as an empty string, so this field is never
            // null in the save.
            saveObj.coreSimData.spawnTrackForCallingOut = spawnTrackForCallingOut == null ? "" : spawnTrackForCallingOut.Description;
            saveObj.coreSimData.weatherUpdate = this.weatherUpdate;
            saveObj.coreSimData.CurrentTemperature = this.CurrentTemperature;
            saveObj.coreSimData.nextTemperatureUpdate = this.nextTemperatureUpdate;
            saveObj.coreSimData.crossingBuzzerPlaying = this.crossingBuzzerPlaying;
            // Only the current number of TrainErrorNumber is kept, not the object itself.
            saveObj.coreSimData.currentErrorNumber = this.TrainErrorNumber.CurrentNumber;
            saveObj.coreSimData.revokationCount = this.revokationCount;
            saveObj.coreSimData.timeSwitchesStartedRunning = this.timeSwitchesStartedRunning;
            saveObj.coreSimData.buzzingIsActive = this.buzzingIsActive;
            saveObj.coreSimData.LastCalledTrainID = LastCalledTrainID;
            
            // A fresh list is assigned here, and likewise for switchheaters, notepadData,
            // panelMagnets, tileButtonData and distantSignals below. Saving twice into the same
            // object therefore replaces these lists instead of appending to them.
            saveObj.coreSimData.signaldimmers = new List<SimLoadSave.SignalDimmerData>();
            foreach (SignalDimmer sd in this.SignalDimmers) {
                SimLoadSave.SignalDimmerData data = new SimLoadSave.SignalDimmerData();
                data.name = sd.Name;
                // The dimmer's State enum is stored as an int position.
                data.position = (int)sd.State;
                saveObj.coreSimData.signaldimmers.Add(data);
            }
            saveObj.coreSimData.SwitchLockTrains = this.SwitchLockTrains;
            saveObj.coreSimData.TimeToSpawnSwitchLockTrains = this.TimeToSpawnSwitchLockTrains;
            saveObj.coreSimData.AutoRouteTimeTarget = this.AutoRouteTimeTarget;

            saveObj.coreSimData.switchheaters = new List<SimLoadSave.SwitchHeaterData>();
            foreach (SwitchHeater sh in SwitchHeaters) {
                SimLoadSave.SwitchHeaterData data = new SimLoadSave.SwitchHeaterData();
                data.name = sh.Name;
                // Unlike the dimmer, the heater's State is assigned directly without an int cast.
                data.position = sh.State;
                saveObj.coreSimData.switchheaters.Add(data);
            }
            // SwitchChain is saved through a static-style call on the type name with the same
            // saveObj.
            SwitchChain.Save(saveObj);

            saveObj.coreSimData.switchesRunningCounter = this.switchesRunningCounter;

            // notepadData starts as a new empty list on every save.
            saveObj.coreSimData.notepadData = new List<string>();
            jh.Invoke(saveObj.coreSimData.notepadData);
            
            // Delayed delegates receive both saveObj and this simulation.
            foreach (DelayedDelegate dd in delayedDelegates) {
                dd.Save(saveObj, this);
            }

            // The communication system writes its own section into saveObj.
            commSystem.Save(saveObj);

            // Crossing groups write into the crossingGroupData list passed to them, whereas
            // crossing boxes return one data object each.
            foreach (RRCrossingGroup ccg in crossingGroups) {
                ccg.Save(saveObj.crossingGroupData);
            }

            foreach (RRCrossingBox ccb in crossingBoxes) {
                saveObj.crossingBoxData.Add(ccb.Save());
            }

            foreach (PlatformStopButton psb in PlatformStopButtons) {
                psb.Save(saveObj);
            }

            // Free-shunting regions and free-shunt switches fill their own lists, freeShuntingData
            // and freeShuntSwitchData.
            foreach (FreeShuntingRegion fsr in freeShuntRegions) {
                fsr.Save(saveObj.freeShuntingData);
            }
            foreach (FreeShunt fsb in freeShuntSwitches) {
                fsb.Save(saveObj.freeShuntSwitchData);
            }
            // powerCycleManagers may be null, in which case no power-cycle data is added.
            if (powerCycleManagers != null) {
                foreach (PowerCycleManager pm in powerCycleManagers) {
                    saveObj.powerCycleManagerData.Add(pm.Save());
                }
            }

            // Each VCVL switch key, signal selector and small signal selector returns its own data
            // object, and each kind goes into its own list.
            foreach (VCVLSwitchKey vcvl in vcvlSwitchKeys) {
                saveObj.vcvlSwitchKeyData.Add(vcvl.Save());
            }

            foreach (VCVLSignalSelector vcvl in vcvlSignalSelectors) {
                saveObj.vcvlSignalSelectorData.Add(vcvl.Save());
            }

            foreach (VCVLSmallSignalSelector vcvl in vcvlSmallSignalSelectors) {
                saveObj.vcvlSmallSignalSelectorData.Add(vcvl.Save());
            }

            // The current emergency is flattened into separate Emergency_ fields of coreSimData
            // instead of being stored as one object.
            saveObj.coreSimData.Emergency_Platform = CurrentEmergency.Platform;
            saveObj.coreSimData.Emergency_Station = CurrentEmergency.Station;
            saveObj.coreSimData.Emergency_TrainGuid = CurrentEmergency.TrainGuid;
            saveObj.coreSimData.Emergency_TrainID = CurrentEmergency.TrainID;
            saveObj.coreSimData.Emergency_Type = CurrentEmergency.EmergencyType;
            saveObj.coreSimData.Emergency_TimesCalled = CurrentEmergency.TimesCalled;
            saveObj.coreSimData.Emergency_LockedUntil = CurrentEmergency.LockedUntil;
            saveObj.coreSimData.Emergency_EMSCalled = CurrentEmergency.EMSCalled;
            saveObj.coreSimData.Emergency_DispatcherNotifiedOfEmergency = CurrentEmergency.DispatcherNotifiedOfEmergency;

            // Only the RedCap values are saved. The dictionary keys are not written here.
            foreach (KeyValuePair<string, RedCap> kvp in RedCaps) {
                kvp.Value.Save(saveObj);
            }
            // Stop and thru buttons share the StopThru type but come from two separate
            // collections, and both are saved.
            foreach (StopThru stb in stopButtons) {
                stb.Save(saveObj);
            }
            foreach (StopThru stpb in thruButtons) {
                stpb.Save(saveObj);
            }

            // Only the announcement console values are saved. The dictionary keys are not written
            // here.
            foreach (KeyValuePair<String, PlatformAnnounceSystem> kvp in AnnouncementConsoles) {
                kvp.Value.Save(saveObj);
            }

            // SharedLights may be null and is skipped in that case.
            if (SharedLights != null) {
                foreach (SharedLight sl in SharedLights) {
                    sl.Save(saveObj);
                }
            }

            // The model's Save takes hglCommModelData by ref, so it can replace that field of
            // saveObj, not only fill it.
            hglCommForm.model.Save(ref saveObj.hglCommModelData);

            foreach (AIDispatcher a in this.Neighbours) {
                a.Save(saveObj);
            }
            foreach (AutomaticBlock ab in AutomaticBlocks) {
                ab.Save(saveObj);
            }

            // The list is created before the null check, so panelMagnets is an empty list rather
            // than null when there is no PanelMagnets object.
            saveObj.coreSimData.panelMagnets = new List<SimLoadSave.PanelMagnetData>();
            if (PanelMagnets != null) {
                foreach(PanelMagnet pm in PanelMagnets.CurrentMagnets) {
                    pm.Serialize(saveObj);
                }
            }

            saveObj.coreSimData.tileButtonData = new List<SimLoadSave.TileButtonData>();
            if(TileDisplayGrid != null) {
                foreach(TileButton tb in TileDisplayGrid.Buttons) {
                    // Only tile buttons whose collar is not NONE are stored. In a grid of 10
                    // buttons where 3 carry a collar, tileButtonData receives 3 entries.
                    if(tb.Collar != Common.TileTypes.CollarKind.NONE) {
                        saveObj.coreSimData.tileButtonData.Add(tb.Serialize());
                    }
                }
            }

            // The list is created before the null check, so distantSignals is empty rather than
            // null when there are no distant signals.
            saveObj.coreSimData.distantSignals = new List<SimLoadSave.DistantSignalData>();
            if (DistantSignals != null) {
                foreach (DistantSignal ds in DistantSignals) {
                    saveObj.coreSimData.distantSignals.Add(ds.Save());
                }
            }

            // The group button controller is optional and serialises itself into saveObj when
            // present.
            if (groupButtonController != null) {
                groupButtonController.Serialize(saveObj);
            }
        }

        /// <summary>
        /// Encodes the image as PNG into an in-memory stream and returns the stream's contents from
        /// ToArray. The stream is disposed afterwards, and the returned bytes do not depend on it.
        /// </summary>
        private byte[] SavePanelImage(Image image) {
            byte[] imageData = null;
            using(MemoryStream stream = new MemoryStream()) {
                image.Save(stream, ImageFormat.Png);
                imageData = stream.ToArray();
            }
            return imageData;
        }

        /// <summary>
        /// Reverses SavePanelImage by decoding the bytes with Image.FromStream and casting the
        /// result to Bitmap. Passing null data makes the MemoryStream constructor throw.
        /// </summary>
        private Bitmap LoadPanelImage(byte[] data) {
            Bitmap map = null;
            using (MemoryStream stream = new MemoryStream(data)) {
                map = (Bitmap)Image.FromStream(stream);
            }
            return map;
        }
        #endregion
    }
}
