using System;
using System.Diagnostics;
using RenviRen.Infrastructure;
using static RenviRen.Serialization.SimLoadSave;
using RenviRen.Simulation;
using RenviRen.UI.Buttons;
using RenviRen.Vehicles;

namespace RenviRen.Interlocking
{
	/// <summary>
	/// Train resolves by GUID through the start signal's simulation on every read, so the debugger
	/// display depends on StartSignal being set and the train still being listed.
	/// </summary>
	[DebuggerDisplay("Signal:{StartSignal} Train:{Train.ID} Status:{Status}")]
	public class AI_RouteAction
	{

		#region AI_RouteAction enumerations

		/// <summary>
		/// Values are explicit so a saved Status keeps its meaning if members are reordered or
		/// inserted; new members should take fresh numbers rather than reuse existing ones.
		/// </summary>
		public enum ActionStatus
		{
			Default = 21000,
			Initiated = 21001,
			WaitingTargetTrackToClear = 21002,
			Waiting = 21003,
			WaitingForPermission = 21004,
			RouteCalling = 21005,
			RouteSetting = 21006,
			RouteStanding = 21007,
			SignalCleared = 21008,
			HoldingBack = 21009,
			Obstructed = 21010,
			CannotComplyDirection = 21011,
			CannotComply = 21012,
			LowerPriority = 21013,
			Completed = 21014,
			TooEarly = 21015,
			Overridden = 21016,
			Stopped = 21017
		}

		#endregion

		#region AI_RouteAction properties

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>
		/// The status.
		/// </value>
		public ActionStatus Status { get; set; }

		/// <summary>
		/// Gets or sets the priority.
		/// </summary>
		/// <value>
		/// The priority.
		/// </value>
		public int Priority { get; set; }

		/// <summary>
		/// Gets or sets the start signal.
		/// </summary>
		/// <value>
		/// The start signal.
		/// </value>
		public Signal StartSignal { get; set; }

		/// <summary>
		/// Gets or sets the end signal.
		/// </summary>
		/// <value>
		/// The end signal.
		/// </value>
		public EndButton EndSignal { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is alt route.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is alt route; otherwise, <c>false</c>.
		/// </value>
		public bool IsAltRoute { get; set; }

		/// <summary>
		/// Gets or sets the train GUID.
		/// </summary>
		/// <value>
		/// The train GUID.
		/// </value>
		public string TrainGUID { get; set; }

		/// <summary>
		/// Gets the creation time.
		/// </summary>
		/// <value>
		/// The creation time.
		/// </value>
		public DateTime CreationTime { get; private set; }

		/// <summary>
		/// Gets or sets the next action time.
		/// </summary>
		/// <value>
		/// The next action time.
		/// </value>
		public DateTime NextActionTime { get; set; }

		/// <summary>
		/// Gets the target track.
		/// </summary>
		/// <value>
		/// The target track.
		/// </value>
		public Track TargetTrack { get; internal set; }

		/// <summary>
		/// Gets or sets the attempts.
		/// </summary>
		/// <value>
		/// The attempts.
		/// </value>
		public int Attempts { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is finished.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is finished; otherwise, <c>false</c>.
		/// </value>
		public bool NoFurtherActionNeeded { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [has permission].
		/// </summary>
		/// <value>
		///   <c>true</c> if [has permission]; otherwise, <c>false</c>.
		/// </value>
		public bool HasPermission { get; set; }

		/// <summary>
		/// Gets or sets the time to call courtesy.
		/// </summary>
		/// <value>
		/// The time to call courtesy.
		/// </value>
		public DateTime TimeToCallCourtesy { get; set; }

		/// <summary>
		/// Gets or sets the time to call for permission.
		/// </summary>
		/// <value>
		/// The time to call for permission.
		/// </value>
		public DateTime TimeToCallForPermission { get; set; }

		/// <summary>
		/// Gets or sets the time call started.
		/// </summary>
		/// <value>
		/// The time call started.
		/// </value>
		public DateTime TimeCallStarted { get; set; }

		/// <summary>
		/// Checks if the action requires permission and has it
		/// </summary>
		/// <value>
		///   <c>true</c> if [must wait on permission]; otherwise, <c>false</c>.
		/// </value>
		public bool MustWaitOnPermission
		{
			// Only Permission handling can block here; every other handle type never waits,
			// whatever HasPermission holds.
			get
			{
				bool mustWait = false;

				if (HandleType == Signal.AutoHandler.HandleType.Permission)
				{
					if (!HasPermission)
						mustWait = true;
				}

				return mustWait;
			}
		}

		/// <summary>
		/// Gets the train.
		/// </summary>
		/// <value>
		/// The train.
		/// </value>
		public Consist Train
		{
			// Looked up on each access rather than stored, so it follows the current consist list
			// and only the GUID needs saving.
			get { return this.StartSignal.simulation.consistList.WithID(this.TrainGUID); }
		}

		/// <summary>
		/// Gets or sets the dispatcher.
		/// </summary>
		/// <value>
		/// The dispatcher.
		/// </value>
		public AIDispatcher Dispatcher { get; set; }
		/// <summary>
		/// Gets or sets the type of the handling.
		/// </summary>
		/// <value>
		/// The type of the handling.
		/// </value>
		public Signal.AutoHandler.HandleType HandleType { get; private set; }
		/// <summary>
		/// Unique ID generated upon construction
		/// </summary>
		/// <value>The unique ID.</value>
		internal string UniqueID { get; private set; }
		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="AI_RouteAction"/> class.
		/// </summary>
		/// <param name="dispatcher">The dispatcher.</param>
		/// <param name="StartSignal">The start signal.</param>
		/// <param name="EndSignal">The end signal.</param>
		/// <param name="TargetTrack">The target track.</param>
		/// <param name="TrainGuid">The train GUID.</param>
		/// <param name="Priority">The priority.</param>
		/// <param name="handleType">Type of the handle.</param>
		public AI_RouteAction(AIDispatcher dispatcher, Signal StartSignal, EndButton EndSignal, Track TargetTrack, string TrainGuid, int Priority, Signal.AutoHandler.HandleType handleType)
		{

			this.Dispatcher = dispatcher;
			// Creation time comes from the simulation clock, not the wall clock, so timings stay
			// consistent when the simulation runs faster or is paused.
			this.CreationTime = StartSignal.simulation.timer.Now;
			// The first action is due immediately on creation.
			this.NextActionTime = this.CreationTime;
			this.TargetTrack = TargetTrack;
			this.Priority = Priority;
			this.StartSignal = StartSignal;
			this.EndSignal = EndSignal;
			this.TrainGUID = TrainGuid;
			this.HandleType = handleType;
			// MaxValue marks a call time as not yet scheduled; any comparison against the
			// simulation clock stays false until a real time is assigned.
			this.TimeToCallCourtesy = DateTime.MaxValue;
			this.TimeToCallForPermission = DateTime.MaxValue;
			this.TimeCallStarted = DateTime.MaxValue;
			// A fresh GUID per instance; the restore constructor keeps the saved one, so identity
			// survives a save and reload.
			this.UniqueID = Guid.NewGuid().ToString();
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="AI_RouteAction" /> class.
		/// Used for restoring a saved state
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="simulation">The simulation.</param>
		public AI_RouteAction(AI_RouteActionData data, Sim simulation)
		{
			Attempts = data.Attempts;
			CreationTime = data.CreationTime;
			// Resolves the dispatcher by ID among the simulation's neighbours, so neighbours must
			// already be restored before actions are rebuilt.
			Dispatcher = simulation.Neighbours.Find(d => d.ID == data.DispatcherID);
			// Start, end and target are found again by name, so the saved names must match the
			// loaded layout; Save writes FriendlyName for the end button and Description for the
			// signal and track.
			EndSignal = simulation.EndButtonByName(data.EndSignalName);
			HasPermission = data.HasPermission;
			IsAltRoute = data.IsAltRoute;
			NextActionTime = data.NextActionTime;
			NoFurtherActionNeeded = data.NoFurtherActionNeeded;
			Priority = data.Priority;
			StartSignal = simulation.SignalByName(data.StartSignalName);
			Status = data.Status;
			TargetTrack = simulation.TrackByDescription(data.TargetTrackName);
			TimeCallStarted = data.TimeCallStarted;
			TimeToCallCourtesy = data.TimeToCallCourtesy;
			TimeToCallForPermission = data.TimeToCallForPermission;
			TrainGUID = data.TrainGUID;
			HandleType = data.HandleType;
			UniqueID = data.UniqueID;
		}

		#endregion

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Formats Train, which triggers a lookup by GUID through StartSignal.
			return string.Format("{0} {1} {2}", this.StartSignal, this.Train, this.Status);
		}

		/// <summary>
		/// Stores references as IDs and names only, so Dispatcher, EndSignal, StartSignal and
		/// TargetTrack must all be non-null when saving.
		/// </summary>
		internal AI_RouteActionData Save()
		{
			return new AI_RouteActionData
			{
				Attempts = Attempts,
				CreationTime = CreationTime,
				DispatcherID = Dispatcher.ID,
				EndSignalName = EndSignal.FriendlyName,
				HasPermission = HasPermission,
				IsAltRoute = IsAltRoute,
				NextActionTime = NextActionTime,
				NoFurtherActionNeeded = NoFurtherActionNeeded,
				Priority = Priority,
				StartSignalName = StartSignal.Description,
				Status = Status,
				TargetTrackName = TargetTrack.Description,
				TimeCallStarted = TimeCallStarted,
				TimeToCallCourtesy = TimeToCallCourtesy,
				TimeToCallForPermission = TimeToCallForPermission,
				TrainGUID = TrainGUID,
				HandleType = HandleType,
				UniqueID = UniqueID
			};
		}
	}
}
