/*
 * Models one free-shunting area of the layout: its tracks, required switch positions, signals and
 * scripted shunt sequences, all built from an XML region definition. The constructor parses the
 * child elements in document order, then Connect subscribes to the simulation timer, member switch
 * commands and linked-track cascade changes. Each of those events calls CheckState, which
 * recomputes Locked from switch locks, cascade references and a revoke timer. The logical state
 * goes from Default to Given (Give) and to Taken (Take), and back to Given when a sequence
 * completes. Completed trains are queued and finished later on timer ticks, and Save and Load copy
 * the region's state through a FreeShuntingRegionData record matched by Name.
 */
using System;
using System.Collections.Generic;
using RenviRen.Serialization;
using Common.Helpers;
using RenviRen.Vehicles;
using RenviRen.Simulation;
using RenviRen.Infrastructure;
using RenviRen.Prespawning;
using RenviRen.Simulation.Scenarios;
using RenviRen.UI.Buttons;
using System.Text;
using RenviRen.TimeTable;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using System.Xml;
using System.Drawing;
using static RenviRen.Serialization.SimLoadSave;

namespace RenviRen.GamePlay.FreeShunting
{
	public class FreeShuntingRegion
	{
		/// <summary>
		/// A switch and the position it must hold while the region is handed out; ParseSwitches
		/// sets locked to true for every entry.
		/// </summary>
		public struct RequiredSwitchState
		{
			public Switch sw;
			public Switch.State state;
			public bool locked;
		}

		#region Events and Delegates

		/// <summary>
		/// Holds the listeners for onStateChange; add and remove are synchronized, and StateChange
		/// invokes them.
		/// </summary>
		private OnFreeShuntRegionStateChange stateChangeHandler;
		public event OnFreeShuntRegionStateChange onStateChange
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { stateChangeHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { stateChangeHandler -= value; }
		}

		/// <summary>
		/// Passes the previous lock flag and the previous logical state; each caller passes the
		/// current value for whichever of the two did not change.
		/// </summary>
		protected void StateChange(bool wasLocked, LogicalState previous)
		{
			if (stateChangeHandler != null)
				stateChangeHandler(this, wasLocked, previous);
		}

		private OnFreeShuntRegionUnlock unlockHandler;
		public event OnFreeShuntRegionUnlock onUnlock
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { unlockHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { unlockHandler -= value; }
		}

		/// <summary>
		/// Raised from the Locked setter only, after StateChange, when Locked goes from true to
		/// false.
		/// </summary>
		private void Unlock()
		{
			if (unlockHandler != null)
				unlockHandler(this);
		}

		/// <summary>
		/// Any commanded position change on a member switch can change AnySwitchesLockedOpposite,
		/// so the lock is recomputed.
		/// </summary>
		private void sw_commandedStateChange(object sender, SwitchStateChangeArgs e)
		{
			CheckState();
		}

		/// <summary>
		/// The change type picks which of the track's four cascade references to test; a null
		/// reference there can start the revoke timer, then the lock is recomputed.
		/// </summary>
		private void Track_onCascadeChange(Track track, CascadeEventArgs args)
		{
			switch (args.Type)
			{
			case CascadeEventArgs.CascadeChangeType.FromLeft:
				CheckTimer(track, track.CascadeReferenceFromLeft);
				break;
			case CascadeEventArgs.CascadeChangeType.ToLeft:
				CheckTimer(track, track.CascadeReferenceToLeft);
				break;
			case CascadeEventArgs.CascadeChangeType.FromRight:
				CheckTimer(track, track.CascadeReferenceFromRight);
				break;
			case CascadeEventArgs.CascadeChangeType.ToRight:
				CheckTimer(track, track.CascadeReferenceToRight);
				break;
			}
			CheckState();
		}
		public Sequence CurrentSequence { get; set; }

		#endregion

		/// <summary>
		/// MaxValue means nothing is scheduled; this file only stores it, exposes it and saves and
		/// restores it.
		/// </summary>
		private DateTime timeToFinishFreeShunting = DateTime.MaxValue;

		/// <summary>
		/// Does two jobs per tick. The first clears a revoke timer that has expired, resetting it
		/// to MinValue, which means no timer is running, and rechecks the lock. The second examines
		/// only the head of CompletedTrains. When it is due, its time is set to MaxValue so it does
		/// not fire again. For a StableCarsOrder the entry stays in the queue until
		/// CurrentTrain_onFreeShuntingComplete removes it; any other entry is dropped at once.
		/// </summary>
		private void timer_OnTick(object sender, EventArgs e)
		{
			if (simulation.timer.Now >= TimeToUnlock && simulation.timer.Now != System.DateTime.MinValue)
			{
				TimeToUnlock = System.DateTime.MinValue;
				CheckState();
			}
			if(CompletedTrains.Count >0 && CompletedTrains[0].TimeToFinishFreeShunting < simulation.timer.Now)
			{
				CompletedTrains[0].TimeToFinishFreeShunting = System.DateTime.MaxValue;

				if (CompletedTrains[0].Train.CurrentFreeShuntOrder is StableCarsOrder)
				{
					CompletedTrains[0].Train.onFreeShuntingComplete += this.CurrentTrain_onFreeShuntingComplete;
					CompletedTrains[0].Train.CallFreeShuntComplete(CompletedTrains[0].Seq.Track, CompletedTrains[0].Seq.GetName(simulation.Loc.Language));
				}
				else
					CompletedTrains.RemoveAt(0);
			}

		}

		/// <summary>
		/// Starts the revoke delay only if the reference just cleared, no member switch's linked
		/// track still holds any cascade reference, and no timer is running. Example: RevokeDelay
		/// 30 at 10:00:00 gives TimeToUnlock 10:00:30, and IsTimeLocked keeps the region locked
		/// until then.
		/// </summary>
		private void CheckTimer(Track track, Track cascadeReference)
		{
			if (cascadeReference == null)
				if (!AnySwitchesLinkedTracksCascadeReferences)
					if (TimeToUnlock == System.DateTime.MinValue)
						TimeToUnlock = simulation.timer.Now.AddSeconds(this.RevokeDelay);
		}
		public DateTime TimeToFinishFreeShunting
		{
			get { return timeToFinishFreeShunting; }
			set { timeToFinishFreeShunting = value; }
		}

		/// <summary>
		/// Acts only when a stored train has a free shunt order. It resets the sequence, then sets
		/// this region and each dependency back to Given. For a SpotCarsOrder it spawns the new
		/// train on the order's end track and clears the old train's orders. The train is queued
		/// for finishing at a time from simulation.FutureMinutes(0.5, 1.5), and the train and
		/// sequence are cleared so another can be stored.
		/// </summary>
		private void seq_sequenceComplete(Sequence sequence)
		{
			if (CurrentTrain != null && CurrentTrain.CurrentFreeShuntOrder != null)
			{
				sequence.Reset();
				Return();
				this.ReturnDependencies();

				if (CurrentTrain.CurrentFreeShuntOrder is SpotCarsOrder)
				{
					SpotCarsOrder order = CurrentTrain.CurrentFreeShuntOrder as SpotCarsOrder;
					SpawnTrain(order.NewID, order.Direction, this.simulation.TrackByDescription(order.EndTrack), CurrentSequence);
					CurrentTrain.CurrentOrders.Clear();
					CurrentTrain.UpdateOrders();
				}
				CompletedTrains.Add(new CompletedShuntInfo(CurrentTrain, sequence, simulation.FutureMinutes(0.5, 1.5)));
				CurrentSequence = null;
				this.CurrentTrain = null;
			}
		}

		/// <summary>
		/// Detaches itself first so it runs once per subscription, then removes every queued entry
		/// for that consist.
		/// </summary>
		private void CurrentTrain_onFreeShuntingComplete(Consist consist)
		{
			consist.onFreeShuntingComplete -= this.CurrentTrain_onFreeShuntingComplete;
			CompletedTrains.RemoveAll(c => c.Train == consist);

		}

		#region Parsing Functions
		/// <summary>
		/// Gives the matching panel button a back-reference to this region; if several buttons
		/// match, the last one wins, and if none match, FreeShuntKey stays null.
		/// </summary>
		private void LinkRegionToPanel(string controlName)
		{
			foreach (FreeShunt button in this.simulation.freeShuntSwitches)
			{
				if (button.ID == controlName)
				{
					this.FreeShuntKey = button;
					this.FreeShuntKey.Region = this;
				}
			}
		}
		/// <summary>
		/// Ids that SignalByName does not resolve are skipped without error.
		/// </summary>
		private void ParseSignals(XmlNode node)
		{

			foreach (XmlNode child in node.ChildNodes)
			{
				string id = child.Attributes["id"].Value;
				Signal signal = simulation.SignalByName(id);
				if (signal != null)
					MemberSignals.Add(signal);
			}
		}

		/// <summary>
		/// The position is upper-cased and parsed before the switch null check, so a bad position
		/// throws even when the switch id is unknown.
		/// </summary>
		private void ParseSwitches(XmlNode node)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				string id = child.Attributes["id"].Value;
				string position = child.Attributes["position"].Value.ToUpper();

				RequiredSwitchState state = new RequiredSwitchState();
				state.sw = simulation.SwitchByName(id);
				state.state = this.ParseSwitchPosition(position);
				state.locked = true;

				if (state.sw != null)
					MemberSwitches.Add(state);
			}
		}

		/// <summary>
		/// Case-insensitive; anything other than true or false throws.
		/// </summary>
		private bool ParseBoolean(string value)
		{
			bool result = false;

			if (string.Compare(value, "TRUE", true) == 0)
				result = true;
			else if (string.Compare(value, "FALSE", true) == 0)
				result = false;
			else
				throw new Exception("Value '" + value + "' is not a valid boolean!");

			return result;
		}

		/// <summary>
		/// Ids that TrackByDescription does not resolve are skipped without error.
		/// </summary>
		private void ParseTracks(XmlNode node)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				string id = child.Attributes["id"].Value;
				Track track = simulation.TrackByDescription(id);
				if (track != null)
					MemberTracks.Add(track);
			}
		}

		/// <summary>
		/// Collects the switches that Give releases from the free-shunting lock and
		/// RelockDependentSwitches locks again; unknown ids are skipped.
		/// </summary>
		private void ParseUnlock(XmlNode node)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				string id = child.Attributes["id"].Value;
				Switch sw = simulation.SwitchByName(id);
				if (sw != null)
					SwitchesToUnlock.Add(sw);
			}
		}

		/// <summary>
		/// Adds to the simulation-wide InternalLocks list, not to this region. A Scripting step
		/// finds a lock only if it was added before that step is parsed, so order in the XML
		/// matters.
		/// </summary>
		private void ParseInternalLock(XmlNode node)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				string id = child.Attributes["id"].Value;
				string position = child.Attributes["coords"].Value;

				Point point = new Point();
				if (!StringHelper.TryParsePoint(position, ref point))
					throw new Exception("Invalid coordinates in free shunting scripts: '" + position + "'");

				this.simulation.InternalLocks.Add(new InternalLock(id, point));
			}
		}

		/// <summary>
		/// Links both ways: the named region becomes a dependency of this one, and this region
		/// becomes an anti-dependency of it. Contains checks stop duplicates. The lookup result is
		/// dereferenced, so the named region must already be known to the simulation.
		/// </summary>
		private void ParseRegions(XmlNode node)
		{
			foreach (XmlElement child in node.ChildNodes)
			{
				if (child.HasAttribute("id"))
				{
					FreeShuntingRegion region = this.simulation.GetFreeShuntingRegionByName(child.Attributes["id"].Value);

					if (DependencyRegions.Contains(region) == false)
						DependencyRegions.Add(region);
					if(region.AntiDependencyRegions.Contains(this) ==false)
						region.AntiDependencyRegions.Add(this);
				}
			}
		}
		#endregion
		#region Scripts
		/// <summary>
		/// Each element child is one sequence with a number, a track, names in three languages and
		/// a type parsed case-insensitively. Each element step has a time, an optional random value
		/// (default 0) and a type of Track, Switch or InternalLock. Other step types and
		/// non-element nodes are ignored.
		/// </summary>
		private void ParseScripts(XmlNode node)
		{
			foreach (XmlNode sequenceNode in node.ChildNodes)
			{
				XmlElement sequenceElement = sequenceNode as XmlElement;
				if (sequenceElement != null)
				{
					int number = Convert.ToInt32(sequenceNode.Attributes["number"].Value);
					string track = sequenceNode.Attributes["track"].Value;
					Dictionary<string, string> names = new Dictionary<string, string>();
					names.Add("en", sequenceNode.Attributes["en"].Value);
					names.Add("nl", sequenceNode.Attributes["nl"].Value);
					names.Add("de", sequenceNode.Attributes["de"].Value);

					SequenceType type = (SequenceType)Enum.Parse(typeof(SequenceType), sequenceNode.Attributes["type"].Value, true);

					Sequence seq = new Sequence(simulation.timer, number, track, names, type);
					// Every parsed sequence reports completion to seq_sequenceComplete.
					seq.sequenceComplete += new SequenceComplete(seq_sequenceComplete);
					foreach (XmlNode stepNode in sequenceNode.ChildNodes)
					{
						XmlElement stepElement = stepNode as XmlElement;
						if (stepElement != null)
						{
							int time = 0;
							int random = 0;

							time = Convert.ToInt32(stepElement.Attributes["time"].Value);
							if (stepElement.HasAttribute("random"))
								random = Convert.ToInt32(stepElement.Attributes["random"].Value);

							string type2 = stepElement.Attributes["type"].Value;
							// Unlike the InternalLock branch, a Track or Switch step whose id is
							// not found is still added, with a null target.
							if (type2 == "Track")
							{
								// Track Event
								string id = stepElement.Attributes["id"].Value;
								Track trackOcc = this.simulation.TrackByDescription(id);
								bool occupied = this.ParseBoolean(stepElement.Attributes["event"].Value);
								seq.Add(new TrackOccurrence(trackOcc, occupied, time, random, this.simulation.RandomProvider));
							}
							else if (type2 == "Switch")
							{
								// Switch Event
								string id = stepElement.Attributes["id"].Value;
								Switch swOcc = this.simulation.SwitchByName(id);
								Switch.State position = this.ParseSwitchPosition(stepElement.Attributes["event"].Value.ToUpper());

								seq.Add(new SwitchOccurrence(swOcc, position, time, random, this.simulation.RandomProvider));
							}
							else if (type2 == "InternalLock")
							{
								string id = stepElement.Attributes["id"].Value;
								bool locked = this.ParseBoolean(stepElement.Attributes["event"].Value);

								// An event value of TRUE maps to On and FALSE to Off.
								InternalLock.State position = (locked ? InternalLock.State.On : InternalLock.State.Off);

								InternalLock iLockOcc = this.simulation.InternalLocks.Find(iL => iL.ID == id);

								if (iLockOcc != null)
									seq.Add(new InternalLockOccurrence(iLockOcc, position, time, random, this.simulation.RandomProvider));
							}
						}
					}
					// The sequence is added even if all of its steps were skipped.
					this.AddSequence(seq);
				}
			}
		}
		#endregion

		/// <summary>
		/// Expects upper case, which every caller ensures; the OutOfCorrespondence initial value is
		/// never returned.
		/// </summary>
		private Switch.State ParseSwitchPosition(string position)
		{
			Switch.State result = Switch.State.OutOfCorrespondence;
			if (position == "N")
				result = Switch.State.Normal;
			else if (position == "R")
				result = Switch.State.Reverse;
			else
				throw new Exception("Bogus switch position value '" + position + "' found while parsing free shunt sequences!");

			return result;
		}

		public void AddSequence(Sequence seq)
		{
			Sequences.Add(seq);
		}

		/// <summary>
		/// Any required state other than Normal prints as R.
		/// </summary>
		public string GenerateDebugData()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("Region:         " + Name);
			builder.AppendLine("Free Shunt Key: " + FreeShuntKey.ID);
			builder.AppendLine();
			builder.AppendLine("Tracks:");
			foreach (Track track in MemberTracks)
				builder.AppendLine("                " + track.Description);

			builder.AppendLine();
			builder.AppendLine("Switches:");
			foreach (RequiredSwitchState state in MemberSwitches)
				builder.AppendLine("                " + state.sw.Description + "  " + (state.state == Switch.State.Normal ? "N" : "R") + "  " + (state.locked ? "LOCKED" : string.Empty));

			builder.AppendLine();
			builder.AppendLine("Signals:");
			foreach (Signal signal in MemberSignals)
				builder.AppendLine("                " + signal.Description);

			return builder.ToString();
		}

		/// <summary>
		/// Returns null when no sequence has that number.
		/// </summary>
		public Sequence GetSequence(int sequenceNumber)
		{
			return Sequences.Find(s => s.Number == sequenceNumber);
		}

		public string Name { get; set; }
		public int RevokeDelay { get; set; }
		public RenviRen.UI.Buttons.FreeShunt FreeShuntKey { get; set; }

		/// <summary>
		/// MinValue means no revoke timer is running; IsTimeLocked and CheckTimer rely on this.
		/// </summary>
		private DateTime timeToUnlock = DateTime.MinValue;
		private List<Track> memberTracks = new List<Track>();
		private List<RequiredSwitchState> memberSwitches = new List<RequiredSwitchState>();
		private List<Signal> memberSignals = new List<Signal>();
		/// <summary>
		/// These three lists are created on first access by their properties.
		/// </summary>
		private List<FreeShuntingRegion> dependencyRegions;
		private List<FreeShuntingRegion> antiDependencyRegions;
		private List<Switch> switchesToUnlock;

		public List<Track> MemberTracks
		{
			get { return memberTracks; }
			set { memberTracks = value; }
		}
		public List<FreeShuntingRegion> DependencyRegions { get { return dependencyRegions ?? (dependencyRegions = new List<FreeShuntingRegion>()); } }
		public List<FreeShuntingRegion> AntiDependencyRegions { get { return antiDependencyRegions ?? (antiDependencyRegions = new List<FreeShuntingRegion>()); } }
		public List<Switch> SwitchesToUnlock { get { return switchesToUnlock ?? (switchesToUnlock = new List<Switch>()); } }
		public List<RequiredSwitchState> MemberSwitches
		{
			get { return memberSwitches; }
			set { memberSwitches = value; }
		}
		public List<Signal> MemberSignals
		{
			get { return memberSignals; }
			set { memberSignals = value; }
		}

		private List<Sequence> sequences;

		public List<Sequence> Sequences
		{
			get { return sequences; }
			private set { sequences = value; }
		}

		private Simulation.Sim simulation;

		/// <summary>
		/// Requires the name, timeToExpire (seconds, later passed to AddSeconds) and panelControl
		/// attributes, and throws if any is missing. Connect runs after parsing because it walks
		/// the parsed switches and signals.
		/// </summary>
		public FreeShuntingRegion(Sim simulation, XmlNode regionDefinition)
		{
			this.simulation = simulation;
			this.Sequences = new List<Sequence>();

			XmlElement temp = regionDefinition as XmlElement;
			if (temp.HasAttribute("name"))
				this.Name = regionDefinition.Attributes["name"].Value;
			else
				throw new Exception("Free Shunting Region load error: attribute 'name' not found!");

			if (temp.HasAttribute("timeToExpire"))
				this.RevokeDelay = Convert.ToInt32(regionDefinition.Attributes["timeToExpire"].Value);
			else
				throw new Exception("Free Shunting Region load error: attribute 'timeToExpire' not found!");

			string panelControl = "";
			if (temp.HasAttribute("panelControl"))
				panelControl = regionDefinition.Attributes["panelControl"].Value;
			else
				throw new Exception("Free Shunting Region load error: attribute 'panelControl' not found!");

			XmlNodeList list = regionDefinition.ChildNodes;
			foreach (XmlNode node in list)
			{
				if (node.Name == "Scripting")
					this.ParseScripts(node);

				if (node.Name == "Signals")
					ParseSignals(node);

				if (node.Name == "Switches")
					ParseSwitches(node);

				if (node.Name == "Tracks")
					ParseTracks(node);

				if (node.Name == "Region")
					ParseRegions(node);

				if (node.Name == "SwitchesToUnlock")
					ParseUnlock(node);

				if (node.Name == "InternalLocks")
					ParseInternalLock(node);
			}

			Connect();
			LinkRegionToPanel(panelControl);
		}

		private void Connect()
		{
			// Because Connect subscribes without a guard, calling it a second time would deliver
			// each tick twice.
			simulation.timer.OnTick += new SimTimerTick(timer_OnTick);
			foreach (Signal sig in this.MemberSignals)
				sig.ShuntRegion = this;

			// Commanded changes of the switch and cascade changes of its linked track both lead to
			// CheckState.
			foreach (RequiredSwitchState s in MemberSwitches)
			{
				s.sw.commandedStateChange += new SwitchStateChange(this.sw_commandedStateChange);
				if (s.sw.LinkedTrack != null)
					s.sw.LinkedTrack.onCascadeChange += new OnCascadeChange(Track_onCascadeChange);
			}
		}

		/// <summary>
		/// Removing a newly built delegate works because delegates compare equal on target and
		/// method.
		/// </summary>
		public void Disconnect()
		{
			simulation.timer.OnTick -= new SimTimerTick(timer_OnTick);
			foreach (RequiredSwitchState s in MemberSwitches)
			{
				s.sw.commandedStateChange -= new SwitchStateChange(this.sw_commandedStateChange);
				if (s.sw.LinkedTrack != null)
					s.sw.LinkedTrack.onCascadeChange -= new OnCascadeChange(Track_onCascadeChange);
			}
		}

		#region Private properties
		/// <summary>
		/// Set by StoreTrain or Load and cleared in seq_sequenceComplete.
		/// </summary>
		public Consist CurrentTrain { get; private set; }

		/// <summary>
		/// Kept in the order trains completed; timer_OnTick processes only the first entry.
		/// </summary>
		List<CompletedShuntInfo> completedTrains;
		private List<CompletedShuntInfo> CompletedTrains
		{
			get { return completedTrains ?? (completedTrains = new List<CompletedShuntInfo>()); }
		}
		#endregion

		internal void StoreTrain(Consist consist)
		{
			this.CurrentTrain = consist;
		}

		/// <summary>
		/// Looks up the timetable item for the ID on today's weekday and does nothing if none
		/// exists. The consist is placed on the given track at distance 0. The destination ends up
		/// as End_NX, because that later assignment overwrites the earlier one.
		/// </summary>
		private void SpawnTrain(string ID, RenviRen.Vehicles.Direction direction, RenviRen.Infrastructure.Track track, Sequence sequence)
		{
			ScenarioExistingConsist scenario = new ScenarioExistingConsist();
			DateHelper.Day today = DateHelper.GetDayOfWeek(simulation.timer.Now);
			RenviRen.TimeTable.TimeTableItem i = simulation.schedule.FindItem(ID, today);
			if (i != null)
			{
				scenario.orders = new MovementOrderList(i.Orders);
				scenario.rawUnvisitedPlatformData = i.RawPlatformDataString;
				scenario.StartNX = i.Start_NX;
				scenario.EndNX = i.End_NX;
				scenario.destination = i.Destination;
				scenario.behindTracks = new System.Collections.Generic.List<string>();
				scenario.commDestination = i.HeadedTowards;
				scenario.consistTemplate = i.ConsistTemplate;
				scenario.DB_ID = i.DB_ID;
				scenario.destination = i.End_NX;
				scenario.direction = direction;
				scenario.distance = 0;
				scenario.EndNX = i.End_NX;
				scenario.ID = i.Train_ID;
				scenario.isEngineeringTrain = i.IsEngineeringTrain;
				scenario.isFACTrain = false;
				scenario.physics = i.TrainModel;
				scenario.StartNX = i.Start_NX;
				scenario.tracks = new System.Collections.Generic.List<string>();
				scenario.tracks.Add(track.Description);
				scenario.TrainInstructions = i.TrainInstructions;
				scenario.type = i.Train_Type;
				scenario.Unstaffed = false;
				scenario.path = new Path(i.Path);

				Consist c = null;
				// If placement succeeds and a sequence is given, completion is reported on the
				// last track the consist occupies, together with the sequence's localized name.
				if (simulation.schedule.PlaceExistingTrain(scenario, ref c))
					if (sequence != null)
						c.CallFreeShuntComplete(c.On.Last.Description, sequence.GetName(simulation.Loc.Language));
			}
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Expects a record with this region's Name. Fields are set through their backing fields,
		/// so no state or unlock events fire and the lock is not recomputed. A restored train is
		/// rebuilt and its order events reconnected, and a sequence number of -1 means none.
		/// </summary>
		public void Load(List<FreeShuntingRegionData> list)
		{
			FreeShuntingRegionData data = list.Find(d => d.Name == this.Name);

			locked = data.locked;				// readonly
			state = data.state;
			timeToUnlock = data.timeToUnlock;
			timeToFinishFreeShunting = data.timeToFinishFreeShunting;

			if (data.hasTrain)
			{
				this.CurrentTrain = new Consist(this.simulation, data.currentTrain);
				this.simulation.consistList.ConnectOrderEvent(CurrentTrain);
			}

			if (data.sequence >= 0)
				CurrentSequence = Sequences.Find(s => s.Number == data.sequence);

			foreach (SequenceData seqData in data.sequences)
			{
				Sequence seq = Sequences.Find(s => s.Number == seqData.number);
				if (seq != null)
					seq.Load(seqData);
			}
		}

		/// <summary>
		/// Mirrors Load: hasTrain keeps its default when there is no train, and -1 marks no current
		/// sequence.
		/// </summary>
		internal void Save(List<FreeShuntingRegionData> list)
		{
			FreeShuntingRegionData data = new FreeShuntingRegionData();

			data.Name = Name;
			data.locked = locked;
			data.state = state;
			data.timeToUnlock = timeToUnlock;
			data.timeToFinishFreeShunting = timeToFinishFreeShunting;
			if (CurrentTrain != null)
			{
				data.hasTrain = true;
				CurrentTrain.Save(ref data.currentTrain);
			}
			if (CurrentSequence != null)
				data.sequence = CurrentSequence.Number;
			else
				data.sequence = -1;

			data.sequences = new List<SequenceData>();
			foreach (Sequence seq in Sequences)
				data.sequences.Add(seq.Save());

			list.Add(data);
		}

		#region Region States

		/// <summary>
		/// IsActive treats both Given and Taken as active; Default is the only inactive state.
		/// </summary>
		public enum LogicalState
		{
			Default = 0,
			Given = 1,
			Taken = 2
		}

		#region Backing Fields

		private bool locked;
		private LogicalState state;

		#endregion

		#region Public Properties

		public bool Locked
		{
			get
			{
				return locked;
			}
			// Fires only on a real change, passing the old lock flag and the unchanged State, then
			// raises onUnlock if the region is now unlocked.
			set
			{
				if (locked != value)
				{
					bool wasLocked = locked;
					locked = value;
					StateChange(wasLocked, this.State);
					if (!locked)
						Unlock();
				}
			}
		}

		public LogicalState State
		{
			get
			{
				return state;
			}

			// Private, so state changes only through Give, Take, Return, Reset or Load; an event
			// fires only when the value differs.
			private set
			{
				if (state != value)
				{
					LogicalState previous = this.State;
					state = value;
					StateChange(this.Locked, previous);
				}
				else
					state = value;
			}
		}

		private DateTime TimeToUnlock
		{
			get
			{
				return timeToUnlock;
			}
			set
			{
				timeToUnlock = value;
			}
		}

		/// <summary>
		/// The MinValue check stops an idle timer from counting as locking.
		/// </summary>
		private bool IsTimeLocked
		{
			get
			{
				return (simulation.timer.Now < TimeToUnlock && TimeToUnlock != DateTime.MinValue);
			}
		}

		public bool IsActive
		{
			get
			{
				bool retval = false;
				if (State == LogicalState.Given || State == LogicalState.Taken)
					retval = true;

				return retval;
			}
		}

		private void CheckState()
		{
			CheckWhetherRegionShouldBeLocked();
		}

		/// <summary>
		/// Locked is the OR of three conditions. Example: all switches agree and no cascade
		/// references are present, but TimeToUnlock is 20 seconds ahead, so the region still locks.
		/// Setting Locked only raises events on an actual change.
		/// </summary>
		private void CheckWhetherRegionShouldBeLocked()
		{
			bool locked = false;
			if (AnySwitchesLockedOpposite)
				locked = true;
			if (AnySwitchesLinkedTracksCascadeReferences)
				locked = true;
			if (IsTimeLocked)
				locked = true;

			Locked = locked;
		}

		/// <summary>
		/// True when a member switch is commanded away from its required position and is also
		/// Locked, so it cannot be put back.
		/// </summary>
		private bool AnySwitchesLockedOpposite
		{
			get
			{
				bool retval = false;
				foreach (RequiredSwitchState state in MemberSwitches)
					if (state.sw.CommandedState != state.state)
						if (state.sw.Locked)
						{
							retval = true;
							break;
						}

				return retval;
			}
		}

		/// <summary>
		/// Stops at the first member switch whose linked track has any of its four cascade
		/// references set.
		/// </summary>
		private bool AnySwitchesLinkedTracksCascadeReferences
		{
			get
			{
				bool returnValue = false;
				foreach (RequiredSwitchState state in MemberSwitches)
					if (HasCCRef(state.sw.LinkedTrack, ref returnValue))
						break;

				return returnValue;
			}
		}

		/// <summary>
		/// The ref flag is only ever set to true, so once it is set every later call returns true;
		/// a null track leaves it as it was.
		/// </summary>
		private bool HasCCRef(Track t, ref bool returnValue)
		{
			if (t != null)
			{
				if (t.CascadeReferenceFromLeft != null ||
					t.CascadeReferenceFromRight != null ||
					t.CascadeReferenceToLeft != null ||
					t.CascadeReferenceToRight != null)
				{
					returnValue = true;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Refreshes Locked first, then requires the region to be inactive and unlocked, and every
		/// dependency to be active; with no dependencies that last test passes.
		/// </summary>
		public bool CanGive
		{
			get
			{
				bool retval = true;
				CheckState();

				if (IsActive)
					retval = false;

				if (Locked)
					retval = false;

				if (!IsDependentRegionsActive)
					retval = false;
				return retval;
			}
		}

		public bool IsTaken
		{
			get
			{
				return State == LogicalState.Taken;
			}
		}

		public bool IsGiven
		{
			get
			{
				return State == LogicalState.Given;
			}
		}

		/// <summary>
		/// Requires Given and not Locked. With dependencies, it is false when every dependency is
		/// takeable. Example: of two dependencies, one takeable and one not,
		/// IsDependentRegionsTakeable is false, so this region stays takeable.
		/// </summary>
		public bool IsTakeable
		{
			get
			{
				bool retval = true;
				if (!IsGiven)
					retval = false;
				if (Locked)
					retval = false;
				if (DependencyRegions.Count > 0)
					if (IsDependentRegionsTakeable)
						retval = false;

				return retval;
			}
		}

		/// <summary>
		/// True for an empty list; one non-takeable dependency makes it false.
		/// </summary>
		public bool IsDependentRegionsTakeable
		{
			get
			{
				bool retval = true;
				foreach (FreeShuntingRegion region in DependencyRegions)
					if (!region.IsTakeable)
						retval = false;

				return retval;
			}
		}

		/// <summary>
		/// Returns the first takeable dependency in list order, or null with false.
		/// </summary>
		public bool HasTakeableDependentRegion(out FreeShuntingRegion region)
		{
			region = null;
			foreach (FreeShuntingRegion r in DependencyRegions)
				if (r.IsTakeable)
				{
					region = r;
					break;
				}

			return (region != null);
		}

		/// <summary>
		/// True for an empty list.
		/// </summary>
		public bool AllDependentRegionsGiven
		{
			get
			{
				bool retval = true;
				foreach (FreeShuntingRegion region in DependencyRegions)
					if (!region.IsGiven)
					{
						retval = false;
						break;
					}

				return retval;
			}
		}

		/// <summary>
		/// Sets every dependency to Given, whatever state it was in.
		/// </summary>
		private void ReturnDependencies()
		{
			foreach (FreeShuntingRegion reg in DependencyRegions)
				reg.Return();
		}

		internal void Reset()
		{
			State = LogicalState.Default;
		}

		/// <summary>
		/// Sets Given from any state, Default included, and leaves the switches untouched.
		/// </summary>
		public void Return()
		{
			State = LogicalState.Given;
		}

		/// <summary>
		/// Does not check CanGive itself. Required switches are positioned and locked first, then
		/// the extra switches are released, and only then does the state change raise the event.
		/// </summary>
		public void Give()
		{
			LockRequiredSwitches();
			UnlockDependentSwitches();
			State = LogicalState.Given;
		}

		public bool IsDependentRegionsActive
		{
			get
			{
				bool retval = true;
				foreach (FreeShuntingRegion region in DependencyRegions)
					if (region.IsActive == false)
					{
						retval = false;
						break;
					}

				return retval;
			}
		}

		public bool IsAnyAntiDependentRegionsActive
		{
			get
			{
				bool retval = false;
				foreach (FreeShuntingRegion region in AntiDependencyRegions)
					if (region.IsActive)
					{
						retval = true;
						break;
					}

				return retval;
			}
		}


		private bool IsLinkedTrack(Track track)
		{
			bool retval = false;
			foreach (RequiredSwitchState state in MemberSwitches)
			{
				if (state.sw.LinkedTrack == track)
				{
					retval = true;
					break;
				}
			}
			return retval;
		}
		/// <summary>
		/// Each switch goes through two passes. First, if it is neither routed nor occupied and its
		/// real position differs, it starts moving (GoingToNormal or GoingToReverse); a coupled
		/// switch is treated the same way. Second, an unlocked switch is commanded to the required
		/// position, with sound suppressed if it was already commanded there, and the coupled
		/// switch is always commanded silently. LockedForFreeShunting is set even when the switch
		/// is Locked and keeps its current command. Commanding a member switch also triggers
		/// sw_commandedStateChange.
		/// </summary>
		private void LockRequiredSwitches()
		{
			foreach (RequiredSwitchState state in MemberSwitches)
			{
				Switch s = state.sw;
				var commandedState = state.state;
				if (commandedState == Switch.State.Normal)
				{
					if (s.Route == 0 && s.Occupancy == 0)
						if (s.SwitchStateRealLife != Switch.State.Normal)
							s.SwitchStateRealLife = Switch.State.GoingToNormal;

					if (s.CoupledWith != null)
						if (s.CoupledWith.Route == 0 && s.CoupledWith.Occupancy == 0)
							if (s.CoupledWith.SwitchStateRealLife != Switch.State.Normal)
								s.CoupledWith.SwitchStateRealLife = Switch.State.GoingToNormal;
				}

				if (commandedState == Switch.State.Reverse)
				{
					if (s.Route == 0 && s.Occupancy == 0)
						if (s.SwitchStateRealLife != Switch.State.Reverse)
							s.SwitchStateRealLife = Switch.State.GoingToReverse;

					if (s.CoupledWith != null)
						if (s.CoupledWith.Route == 0 && s.CoupledWith.Occupancy == 0)
							if (s.CoupledWith.SwitchStateRealLife != Switch.State.Reverse)
								s.CoupledWith.SwitchStateRealLife = Switch.State.GoingToReverse;
				}

				if (commandedState == Switch.State.Normal)
				{
					if (s.Locked == false)
					{
						s.SuppressSound = s.CommandedState == Switch.State.Normal;
						s.CommandedState = Switch.State.Normal;
						s.SuppressSound = false;

						if (s.CoupledWith != null)
							if (s.CoupledWith.Locked == false)
							{
								s.CoupledWith.SuppressSound = true;
								s.CoupledWith.CommandedState = Switch.State.Normal;
								s.CoupledWith.SuppressSound = false;
							}
					}
					s.LockedForFreeShunting = true;
				}
				if (commandedState == Switch.State.Reverse)
				{
					if (s.Locked == false)
					{
						s.SuppressSound = Switch.State.Reverse == s.CommandedState;
						s.CommandedState = Switch.State.Reverse;
						s.SuppressSound = false;
						if (s.CoupledWith != null)
							if (s.CoupledWith.Locked == false)
							{
								s.CoupledWith.SuppressSound = true;
								s.CoupledWith.CommandedState = Switch.State.Reverse;
								s.CoupledWith.SuppressSound = false;
							}
					}
					s.LockedForFreeShunting = true;
				}
			}
		}

		/// <summary>
		/// Clears only the member switches; SwitchesToUnlock is handled by RelockDependentSwitches.
		/// </summary>
		internal void UnlockRequiredSwitches()
		{
			foreach (RequiredSwitchState state in MemberSwitches)
				state.sw.LockedForFreeShunting = false;
		}

		private void UnlockDependentSwitches()
		{
			foreach (Switch sw in SwitchesToUnlock)
				sw.LockedForFreeShunting = false;
		}

		internal void RelockDependentSwitches()
		{
			foreach (Switch sw in SwitchesToUnlock)
				sw.LockedForFreeShunting = true;
		}

		/// <summary>
		/// Does nothing when the region is not takeable; callers cannot tell from the return value.
		/// </summary>
		public void Take()
		{
			if (IsTakeable)
				State = LogicalState.Taken;
		}
		#endregion

		#endregion

		/// <summary>
		/// A finished train waiting in CompletedTrains; once processed, its time is set to MaxValue
		/// so it is not handled again.
		/// </summary>
		private class CompletedShuntInfo
		{
			public Consist Train { get; set; }
			public Sequence Seq { get; set; }
			public DateTime TimeToFinishFreeShunting { get; set; }

			public CompletedShuntInfo(Consist train, Sequence seq, DateTime timeToComplete)
			{
				Train = train;
				Seq = seq;
				TimeToFinishFreeShunting = timeToComplete;
			}
		}

		#region Support classes
		/// <summary>
		/// Pairs a region and sequence number with a display name. The name-only constructor leaves
		/// the number at -1 and the region null, and an unknown number gives an empty name.
		/// </summary>
		public class SequenceInfo
		{
			public int sequenceNumber;
			public FreeShuntingRegion region;

			private string name;

			public SequenceInfo(string name)
			{
				sequenceNumber = -1;
				this.name = name;
			}

			public SequenceInfo(FreeShuntingRegion region, int sequenceNumber, string language)
			{
				this.region = region;
				this.sequenceNumber = sequenceNumber;

				Sequence s = this.region.GetSequence(sequenceNumber);
				if (s != null)
					name = s.GetName(language);
				else
					name = "";
			}

			public override string ToString()
			{
				return name ?? string.Empty;
			}
		}
		#endregion
	}

}
