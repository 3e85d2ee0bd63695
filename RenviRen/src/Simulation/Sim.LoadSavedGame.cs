/*
 * Restores a running simulation from a deserialized SimLoadSave object, pushing saved state onto
 * objects that already exist in the Sim (tracks, switches, sections, signals, bridges, catenary,
 * crossings, buttons, consoles) and rebuilding runtime collections such as track irregularities,
 * active routes, active signals and delayed delegates. Load walks the save in a fixed order and
 * advances the progress bar between stages with UpdateLoadValue, changing the wait text at a few
 * milestones. The order matters: bridges load before trains, delayed delegates before the
 * schedule, and tracks get a second pass only after consists, schedule and the comm system exist.
 * ConnectConversation reattaches result handlers to a restored comm conversation according to its
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using RenviRen.Infrastructure;
using RenviRen.UI;

using RenviRen.Interlocking;
using RenviRen.GamePlay;
using RenviRen.GamePlay.AnnounceSystems;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.Comm;
using RenviRen.Infrastructure.Catenary;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Infrastructure.Bridges;
using RenviRen.UI.Buttons;
using RenviRen.Serialization;
using RenviRen.GamePlay.FreeShunting;
using Common.Helpers;
using System.Reflection.Emit;






namespace RenviRen.Simulation
{
	public partial class Sim
	{
		/// <summary>
		/// Saved entries are matched to live objects by description, name, number or ID; where a
		/// lookup is guarded, as for tracks, crossings, dimmers and automatic blocks, an entry with
		/// no live match is simply ignored.
		/// </summary>
		public void Load(SimLoadSave saveObj)
		{
			// Kept raised for the whole load and lowered only at the end, just before
			// NotifyMagnifier is called with the canvas bounds.
			MagnifierLockCount++;

			ReportWaitText(Loc.Get(7109u, "Unpackaging Saved Universe..."));

			timer.StartTime = saveObj.StartTime;//get start time from saved game and initialize timer with it
			timer.SpeedMultiplier = saveObj.TimerSpeed;

			// Post-increment means each stage reports the position it started at and then advances
			// loadPosition for the next stage.
			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			// Each danger flag is copied only when it is true, so a false value in the save leaves
			// the current setting untouched instead of clearing it.
			if (saveObj.placingDangerHook)
			{
				PlacingDangerHook = saveObj.placingDangerHook;
			}
			if (saveObj.placingDangerLabel)
			{
				PlacingDangerLabel = saveObj.placingDangerLabel;
			}
			if (saveObj.removingDangerHook)
			{
				RemovingDangerHook = saveObj.removingDangerHook;
			}
			if (saveObj.removingDangerLabel)
			{
				RemovingDangerLabel = saveObj.removingDangerLabel;
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			//for each visibilitygroup, check list of visibility groups to see if it contains it. if so, set state to that state
			foreach (VisibilityGroup vg in visibilityGroups)
			{
				// Lookup runs from the live groups into the saved list, matching the saved name
				// against the group's ID, so saved groups with no live counterpart are never
				// visited.
				var vgList = saveObj.visibilityGroupData;
				SimLoadSave.VisibilityGroupData data = vgList.Find(d => d.name == vg.ID);
				vg.State = (VisibilityGroup.GroupState)data.state;
				vg.Visibility = data.visibility;
			}


			UpdateLoadValue(loadPosition++ / numProgBarUpdates);


			// First track pass; a description that TrackByDescription cannot resolve is skipped.
			// The same list is walked again later for Load2ndPass.
			for (int a = 0; a < saveObj.trackData.Count; a++)
			{
				SimLoadSave.TrackData trackData = saveObj.trackData[a];
				Track t = TrackByDescription(trackData.Description);

				if (t != null)
				{
					t.Load(trackData);
				}
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);


			for (int i = 0; i < saveObj.switchKeyData.Count; i++)
			{
				SimLoadSave.SwitchKeyData data = saveObj.switchKeyData[i];
				// Switch keys, switches and sections below are all resolved by exact Description
				// match.
				SwitchKey k = switchKeys.Find((SwitchKey key) => key.Description == data.description);
				k.Load(data);
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			for (int i = 0; i < saveObj.switchData.Count; i++)
			{
				SimLoadSave.SwitchData data = saveObj.switchData[i];
				Switch swSim = switches.Find((Switch swtch) => swtch.Description == data.description);

				swSim.Load(data);
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			for (int i = 0; i < saveObj.sectionData.Count; i++)
			{
				SimLoadSave.SectionData data = saveObj.sectionData[i];
				Section blockSection = sections.Find((Section blocksection) => blocksection.Description == data.description);

				blockSection.Load(data);
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			for (int i = 0; i < saveObj.signalData.Count; i++)
			{
				SimLoadSave.SignalData data = saveObj.signalData[i];

				Signal s = SignalByName(data.description);

				s.Load(data);
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			for (int i = 0; i < saveObj.endbuttonData.Count; i++)
			{
				SimLoadSave.EndButtonData data = saveObj.endbuttonData[i];
				// End buttons are matched by Number rather than by description.
				EndButton endButton = endbuttons.Find((EndButton e) =>
				{
					return e.Number == data.number;
				});

				endButton.Load(data);
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			//Load bridge schedule before trains, as trains will want to load the current flipped status.
			// This means that save games will FORCE the pre-saved bridge schedule.  That's as designed.  Deal with it.
			if (BridgeSchedule != null) BridgeSchedule.Load(saveObj);
			// No break here: every group whose Name equals the saved name loads the data, so
			// duplicate group names all receive it.
			for (int i = 0; i < saveObj.bridgeGroupData.Count; i++)
			{
				SimLoadSave.BridgeGroupData data = saveObj.bridgeGroupData[i];

				foreach (BridgeGroup group in Bridges)
				{
					if (data.name == group.Name)
						group.Load(data);
				}
			}

			// Individual bridges are searched across all groups; the first bridge with a matching
			// name loads the data and breakOutOfAll leaves both loops at once.
			for (int i = 0; i < saveObj.bridgeData.Count; i++)
			{
				SimLoadSave.BridgeData data = saveObj.bridgeData[i];

				bool breakOutOfAll = false;
				foreach (BridgeGroup group in Bridges)
				{
					foreach (Bridge bridge in group.Bridges)
					{
						if (bridge.Name == data.name)
						{
							bridge.Load(data);
							breakOutOfAll = true;
							break;
						}
					}
					if (breakOutOfAll) break;
				}
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			ReportWaitText(Loc.Get(7110u, "Recreating Trains..."));

			// Trains are recreated only after track, switch, section, signal, end button and
			// bridge state is in place.
			consistList.Load(saveObj);

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			salary.Load(saveObj);

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			// Irregularities are built fresh and appended; TrackByDescription can return null, as
			// the track loops show, and such a null is stored in ti.track as is.
			foreach (SimLoadSave.TrackIrregularityData tiData in saveObj.trackIrregularityData)
			{
				TrackIrregularity ti = new TrackIrregularity();
				ti.endTime = tiData.endTime;
				ti.inProgress = tiData.inProgress;
				ti.startTime = tiData.startTime;
				ti.track = TrackByDescription(tiData.track);
				trackIrregularities.Add(ti);
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			greasing.Load(saveObj);

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			//for each button, check list of data to see if it contains button.targettime. if so set targettime to that
			foreach (SimLoadSave.AnnounceButtonData data in saveObj.announceButtonData)
			{
				// Buttons are found through their Track's description; State is set before
				// LoadStateInternal so the internal state is applied on top of the restored outer
				// state.
				var list = announcebuttons;
				AnnounceButton ann = list.Find(button => button.Track.Description == data.track);
				ann.targetTime = data.targetTime;
				ann.announcements = data.Announcements;
				ann.State = (AnnounceButton.AnnounceButtonState)data.state;
				ann.LoadStateInternal(data.stateInternal);
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			works.Load(saveObj);

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			routeList.Load(saveObj);

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			// Catenary is restored bottom-up: groups, then super groups, then the overall system.
			foreach (CatenaryGroup cg in catenaryGroups) cg.Load(saveObj);
			foreach (CatenarySuperGroup csg in catenarySuperGroups) csg.Load(saveObj);
			catenarySystem.Load(saveObj);

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);


			foreach (SpawnStack stack in spawnStacks)
				stack.Load(saveObj);
			foreach (NetworkStack stack in NetworkStacks)
				stack.Load(saveObj);

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			// Routes are looked up by hash through routeList, which is why routeList.Load runs
			// earlier in this method.
			foreach (string s in saveObj.coreSimData.activeRoutes)
			{
				activeRoutes.Add(routeList.WithHash(s, false));
			}
			foreach (string s in saveObj.coreSimData.activeSignals)
			{
				activeSignals.Add(signalByName[s]);
			}

			CurrentExpertLevel = saveObj.coreSimData.CurrentExpertLevel;
			blinkTarget = saveObj.coreSimData.blinkTarget;
			flop = saveObj.coreSimData.flop;
			NextFailureTime = saveObj.coreSimData.nextFailureTime;
			once = saveObj.coreSimData.once;
			crossingBuzzerPlaying = saveObj.coreSimData.crossingBuzzerPlaying;
			spawnTrackForCallingOut = TrackByDescription(saveObj.coreSimData.spawnTrackForCallingOut);
			TrainErrorNumber.SetCurrent(saveObj.coreSimData.currentErrorNumber);
			timeSwitchesStartedRunning = saveObj.coreSimData.timeSwitchesStartedRunning;

			revokationCount = saveObj.coreSimData.revokationCount;
			buzzingIsActive = saveObj.coreSimData.buzzingIsActive;
			LastCalledTrainID = saveObj.coreSimData.LastCalledTrainID;

			weatherUpdate = saveObj.coreSimData.weatherUpdate;
			CurrentTemperature = saveObj.coreSimData.CurrentTemperature;
			nextTemperatureUpdate = saveObj.coreSimData.nextTemperatureUpdate;

			// Invoked only when ie is set, after the core timing, error number and weather fields
			// are restored.
			ie?.Invoke();


			foreach (SimLoadSave.SignalDimmerData sdd in saveObj.coreSimData.signaldimmers)
			{
				SignalDimmer sd = SignalDimmers.Find((SignalDimmer d) => d.Name == sdd.name);
				if (sd != null)
				{
					// Sounds is turned off around the State change and back on afterwards, so
					// after this block Sounds is true whatever it was before.
					sd.Sounds = false;
					sd.State = (SignalDimmer.Position)sdd.position;
					sd.Sounds = true;
				}
			}
			switchLockTrains = saveObj.coreSimData.SwitchLockTrains;
			TimeToSpawnSwitchLockTrains = saveObj.coreSimData.TimeToSpawnSwitchLockTrains;
			AutoRouteTimeTarget = saveObj.coreSimData.AutoRouteTimeTarget;

			// The whole heater block is skipped when the save carries no switch heater list.
			if (saveObj.coreSimData.switchheaters != null)
				foreach (SimLoadSave.SwitchHeaterData d in saveObj.coreSimData.switchheaters)
				{
					SwitchHeater sh = SwitchHeaters.Find((SwitchHeater heater) => heater.Name == d.name);
					sh.State = d.position;
				}

			// Static loader that is handed this Sim so it can resolve the chain against the live
			// objects.
			SwitchChain.Load(saveObj, this);

			switchesRunningCounter = saveObj.coreSimData.switchesRunningCounter;

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			// Each saved delegate becomes a new DelayedDelegate bound to this Sim and is appended
			// to delayedDelegates.
			foreach (SimLoadSave.DelegateObj db in saveObj.delegateObjs)
			{
				DelayedDelegate d = new DelayedDelegate();
				d.Load(db, this);
				delayedDelegates.Add(d);
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			schedule.Load(saveObj);//depends on delayeddelegates loading first. yep.

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			ReportWaitText(Loc.Get(7111u, "Reconnecting Communication System..."));
			commSystem.Load(saveObj);



			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			// Second track pass runs only after consists, delayed delegates, schedule and comm
			// system exist, so Load2ndPass can rely on them.
			for (int i = 0; i < saveObj.trackData.Count; i++)
			{
				SimLoadSave.TrackData trackData = saveObj.trackData[i];
				Track t = TrackByDescription(trackData.Description);

				if (t != null)
				{
					t.Load2ndPass(trackData);
				}
			}

			UpdateLoadValue(loadPosition++ / numProgBarUpdates);

			// Crossing groups are matched by saved ID against the group Name; unmatched entries
			// are ignored, and crossing boxes below are handled the same way by name.
			foreach (SimLoadSave.CrossingGroupData grpData in saveObj.crossingGroupData)
			{
				var grpXingGroups = crossingGroups;
				var found = grpXingGroups.Find((xingGroup) => grpData.ID == xingGroup.Name);
				if (found != null)
				{
					found.Load(grpData);
				}
			}

			foreach (SimLoadSave.RRCrossingBoxData data in saveObj.crossingBoxData)
			{
				var xingBoxes = crossingBoxes;
				var found = xingBoxes.Find((bx) => bx.Name == data.name);
				if(found != null)
				{
					found.Load(data);
				}
			}

			// Clears the wait text once the heavy stages are done.
			ReportWaitText("");

			foreach (PlatformStopButton psb in PlatformStopButtons) psb.Load(saveObj);
			foreach (FreeShuntingRegion fsr in FreeShuntRegions) fsr.Load(saveObj.freeShuntingData);
			foreach (FreeShunt fs in freeShuntSwitches) fs.Load(saveObj.freeShuntSwitchData);
			// Power cycle managers are optional, so the loop runs only when the collection exists.
			if(powerCycleManagers != null) foreach (PowerCycleManager pem in powerCycleManagers) pem.Load(saveObj.powerCycleManagerData);

			// The three VCVL loops walk the live controls and look up saved data by id; whatever
			// Find returns, including no match, is handed to Load.
			foreach (VCVLSwitchKey sk in vcvlSwitchKeys)
			{
				var skList = saveObj.vcvlSwitchKeyData;
				var data = skList.Find(d => d.id == sk.ID);
				sk.Load(data);
			}

			foreach (VCVLSignalSelector ss in vcvlSignalSelectors)
			{
				var ssList = saveObj.vcvlSignalSelectorData;
				var data = ssList.Find(d => d.id == ss.ID);
				ss.Load(data);
			}

			foreach(VCVLSmallSignalSelector ss in vcvlSmallSignalSelectors)
			{
				var ssList = saveObj.vcvlSmallSignalSelectorData;
				var data = ssList.Find(d => d.id == ss.ID);
				ss.Load(data);
			}

			// Emergency state is copied field by field from the flattened Emergency_ values in
			// coreSimData.
			CurrentEmergency.Platform = saveObj.coreSimData.Emergency_Platform;
			CurrentEmergency.Station = saveObj.coreSimData.Emergency_Station;
			CurrentEmergency.TrainGuid = saveObj.coreSimData.Emergency_TrainGuid;
			CurrentEmergency.TrainID = saveObj.coreSimData.Emergency_TrainID;
			CurrentEmergency.EmergencyType = saveObj.coreSimData.Emergency_Type;
			CurrentEmergency.TimesCalled = saveObj.coreSimData.Emergency_TimesCalled;
			CurrentEmergency.LockedUntil = saveObj.coreSimData.Emergency_LockedUntil;
			CurrentEmergency.EMSCalled = saveObj.coreSimData.Emergency_EMSCalled;
			CurrentEmergency.DispatcherNotifiedOfEmergency = saveObj.coreSimData.Emergency_DispatcherNotifiedOfEmergency;

			foreach (KeyValuePair<String, RenviRen.GamePlay.WrittenOrders.RedCap> kvp in RedCaps)
			{
				var redCapList = saveObj.redCapData;
				var data = redCapList.Find(d => d.ID == kvp.Key);
				kvp.Value.Load(data);
			}

			foreach (StopThru st in stopButtons)
			{
				var stopThruList = saveObj.stopthruData;
				// Stop and thru buttons share one saved list, so the match uses both ID and Type
				// to keep the two kinds apart.
				var data = stopThruList.Find(d => d.ID == st.ID && d.Type == st.Type);
				st.Load(data);
			}

			foreach (StopThru st in thruButtons)
			{
				var stopThruList = saveObj.stopthruData;
				var data = stopThruList.Find(d => d.ID == st.ID && d.Type == st.Type);
				st.Load(data);
			}

			foreach (KeyValuePair<string, PlatformAnnounceSystem> kvp in AnnouncementConsoles)
			{
				var parentObjs = saveObj.pasData;
				var data = parentObjs.Find(d => d.id == kvp.Value.ID);
				// Any exception from a console's Load is caught and discarded, so the remaining
				// consoles and the rest of Load still run.
				try
				{
					kvp.Value.Load(data);

				}
				catch
				{
				}
			}

			if (SharedLights != null)
				foreach (SharedLight sl in SharedLights)
				{
					var list = saveObj.sharedLightData;
					var data = list.Find(d => sl.Name == d.id);
					sl.Load(data);
				}

			// Passed by ref, so the model's Load can modify or replace saveObj.hglCommModelData in
			// place.
			hglCommForm.model.Load(ref saveObj.hglCommModelData);

			// Each neighbouring AI dispatcher receives the whole save and this Sim to restore its
			// own state.
			foreach (AIDispatcher neighbour in Neighbours) neighbour.Load(saveObj, this);

			foreach (SimLoadSave.AutomaticBlockData data in saveObj.automaticBlockData)
			{
				var list = AutomaticBlocks;
				AutomaticBlock block = list.Find((AutomaticBlock b) => b.Description == data.description);
				if (block != null) block.Load(data);
			}

			// The restored flag is cleared before RRCrossingBoxSoundCheck runs, so the check
			// starts from a not-playing state and decides for itself whether the buzzer should
			// sound.
			if (crossingBuzzerPlaying)
			{
				crossingBuzzerPlaying = false;
				RRCrossingBoxSoundCheck();
			}

			if (panel != null) panel.canvas.Invalidate();

			// With a tile panel present, only signals currently showing proceed push their state
			// to it.
			if (tilePanel != null)
				foreach (Signal signal in signals)
				{
					if (signal.IsProceed)
						signal.UpdateTilePanel();
				}
			MagnifierLockCount--;
			if (panel != null) NotifyMagnifier(panel.canvas.Bounds);
			// Drops TempLoadData once everything has been restored.
			TempLoadData = null;
		}

		/// <summary>
		/// Subscribes the handler that fits the conversation type; other types get no handler, and
		/// each call adds a new subscription, so calling twice for one conversation attaches the
		/// handler twice.
		/// </summary>
		internal void ConnectConversation(CommConversation conversation, String resultType, String callerID)
		{
			if (conversation.Type == CommConversation.ConversationType.NeighbourNotifiesArrivingWrongLine)
				conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(wrongLineConsistArrives);
			if (conversation.Type == CommConversation.ConversationType.ExternalEmergencyDispatcher)
				conversation.OnResult += new CommConversation.CommConversationResult(beginExternalEmergencyCallResult);
		}
	}
}
