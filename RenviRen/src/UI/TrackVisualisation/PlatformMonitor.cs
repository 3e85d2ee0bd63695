/*
 * Watches each platform's tracks and reports when the trains on them, or the tracks' cascade
 * direction, change. Each Update snapshots the consists on the platform's tracks and each track's
 * direction, compares them with the snapshots stored by the previous call, then keeps the new
 * ones. It raises OnPlatformChanged with Traffic, Network or both flags. ForceRedraw raises the
 * event with every flag without touching the snapshots. PlatformMonitorManager builds one monitor
 * per given platform and updates them in turn.
 */
namespace RenviRen.UI.TrackVisualisation
{
	using System;
	using System.Collections.Generic;
	
	using RenviRen.Simulation;
	using RenviRen.Infrastructure;
	using RenviRen.Infrastructure.Platforms;
	using RenviRen.Vehicles;
	
	public class PlatformMonitor
	{
		private Sim simulation;

		public Platform Platform { get; private set; }

		public event PlatformMonitorChanged OnPlatformChanged = delegate( PlatformMonitor a, PlatformMonitorChangedEventArgs b ) {};
		
		/// <summary>
		/// Last snapshot of each consist seen on the platform; entries are dropped when the consist
		/// no longer appears.
		/// </summary>
		private Dictionary<Consist, ConsistState> consistStates = new Dictionary<Consist, PlatformMonitor.ConsistState>();
		/// <summary>
		/// Last seen cascade direction of each of the platform's tracks.
		/// </summary>
		private Dictionary<Track, TrackState> trackState = new Dictionary<Track, PlatformMonitor.TrackState>();

		public PlatformMonitor( Sim simulation, Platform platform )
		{
			this.simulation = simulation;
			this.Platform = platform;
			this.ComputeStaticItems();
		}
		
		private void ComputeStaticItems()
		{
		}

		public void Update()
		{
			// Update consists and networks.
			bool trafficDiffers = false;
			bool networkDiffers = false;
			// Loop through available consists and add new ones to consistStates
			List<Consist> consists = simulation.consistList.GetTrainsOnTracks( this.Platform.ConstituentTracks );
			foreach ( Consist unit in consists )
			{
				if ( !consistStates.ContainsKey( unit ) )
				{
					trafficDiffers = true;
					consistStates.Add( unit, new ConsistState( unit ) );
				}
			}
			// Keys are copied first because the loop removes and replaces entries, which would
			// break enumeration of the live key collection.
			Consist[] keys = new Consist[consistStates.Count];
			consistStates.Keys.CopyTo( keys, 0 );
			foreach ( Consist unit in keys )
			{
				if ( !consists.Contains( unit ) )
				{
					trafficDiffers = true;
					consistStates.Remove( unit );
				}
				else
				{
					// Speed, direction, ID and distance are compared exactly, so any movement of a
					// train counts as a traffic change.
					ConsistState state = new ConsistState( unit );
					if ( !state.Equals( consistStates[ unit ] ) )
					{
						trafficDiffers = true;
						consistStates[ unit ] = state;
					}
				}
			}
			
			// Tracks seen for the first time count as a network change, so the first Update on a
			// platform with tracks always reports Network.
			foreach ( Track track in this.Platform.ConstituentTracks )
			{
				if ( !this.trackState.ContainsKey( track ) )
				{
					this.trackState.Add( track, new TrackState( track ) );
					networkDiffers = true;
				}
				else if ( !this.trackState[track].Equals( new TrackState( track ) ) )
				{
					this.trackState[track] = new TrackState( track );
					networkDiffers = true;
				}
			}
			
			// For example, a new train on unchanged tracks gives Traffic only; no change at all
			// raises no event.
			PlatformMonitorChangeKind changekind = PlatformMonitorChangeKind.None;
			if ( trafficDiffers ) changekind |= PlatformMonitorChangeKind.Traffic;
			if ( networkDiffers ) changekind |= PlatformMonitorChangeKind.Network;
			if ( changekind != PlatformMonitorChangeKind.None )
				this.OnPlatformChanged( this, new PlatformMonitorChangedEventArgs( changekind, consists ) );
		}
		
		struct ConsistState {
			public double Distance;
			public string ID;
			public RenviRen.Vehicles.Direction Direction;
			public double Speed;
			public ConsistState( Consist c )
			{
				this.Distance = c.Distance;
				this.ID = c.ID;
				this.Direction = c.CurrentDirection;
				this.Speed = c.Speed;
			}
			
			/// <summary>
			/// Overload taking a ConsistState, not an override of Object.Equals.
			/// </summary>
			public bool Equals( ConsistState state )
			{
				bool retVal = true;
				if ( state.Speed != this.Speed ) retVal = false;
				if ( state.Direction != this.Direction ) retVal = false;
				if ( state.ID != this.ID ) retVal = false;
				if ( state.Distance != this.Distance ) retVal = false;
				return retVal;
			}
		}
		struct TrackState {
			public RenviRen.Direction Direction;
			public TrackState( Track track )
			{
				this.Direction = track.CascadeDirection;
			}

			public bool Equals( TrackState state )
			{
				bool retVal = true;
				if ( state.Direction != this.Direction ) retVal = false;
				return retVal;
			}
		}

		internal void ForceRedraw()
		{
			List<Consist> consists = simulation.consistList.GetTrainsOnTracks( this.Platform.ConstituentTracks );
			this.OnPlatformChanged( this, new PlatformMonitorChangedEventArgs( PlatformMonitorChangeKind.Static | PlatformMonitorChangeKind.Traffic | PlatformMonitorChangeKind.Network, consists ) );
		}
	}
	public class PlatformMonitorChangedEventArgs : EventArgs {
		public PlatformMonitorChangeKind Changed { get; private set; }
		/// <summary>
		/// The consists found on the platform's tracks when the event was raised.
		/// </summary>
		public List<Consist> Consists { get; private set; }

		public PlatformMonitorChangedEventArgs( PlatformMonitorChangeKind changed, List<Consist> consists )
		{
			this.Changed = changed;
			this.Consists = consists;
		}
	}
	public class PlatformMonitorManager {
		public List<PlatformMonitor> Monitors { get { return this.monitors; } }
		private List<PlatformMonitor> monitors = new List<PlatformMonitor>();
		public PlatformMonitorManager( Sim simulation, List<Platform> platforms )
		{
			foreach ( Platform platform in platforms )
			{
				this.monitors.Add( new PlatformMonitor( simulation, platform ) );
			}
		}

		internal void Update()
		{
			foreach ( PlatformMonitor monitor in this.Monitors )
			{
				monitor.Update();
			}
		}
	}
}
