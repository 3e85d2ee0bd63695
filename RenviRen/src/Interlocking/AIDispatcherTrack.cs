using System.Diagnostics;
using RenviRen.Infrastructure;
using static RenviRen.Serialization.SimLoadSave;
using RenviRen.Simulation;

namespace RenviRen.Interlocking
{
	/// <summary>
	/// Allows enhancements to tracks known by a dispatcher
	/// </summary>
	[DebuggerDisplay( "{Track}" )]
	public class AIDispatcherTrack
	{
		/// <summary>
		/// Converts to track.
		/// </summary>
		/// <param name="aidTrack">The aid track.</param>
		/// <returns>The track represented.</returns>
		public static implicit operator Track( AIDispatcherTrack aidTrack )
		{
			// A null AIDispatcherTrack throws on conversion instead of yielding a null Track.
			return aidTrack.Track;
		}

		/// <summary>
		/// The represented track
		/// </summary>
		public Track Track { get; set; }
		/// <summary>
		/// The direction to be taken into this track for our owning dispatcher
		/// </summary>
		public Direction Direction { get; set; }
		/// <summary>
		/// Indicates if this is the wrongline
		/// </summary>
		public bool IsWrongLine { get; set; }
		/// <summary>
		/// For trallow this indicates the track shouldn't be used for route requests.
		/// </summary>
		public bool DoNotSendTrains { get; set; }
		/// <summary>
		/// Some tracks may share a busy string. This indicates 
		/// which track we should check for availability. This won't
		/// have an effect on the actual track being used.
		/// </summary>
		public Track AlternativeTrack { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AIDispatcherTrack"/> class.
		/// </summary>
		/// <param name="track">The track.</param>
		public AIDispatcherTrack( Track track )
		{
			this.Track = track;
			// Left is checked first, so a track with sections on both sides takes Left; a track
			// with neither gets Neutral.
			if ( track.sectionLeft != null )
			{
				this.Direction = Direction.Left;
			}
			else if ( track.sectionRight != null )
			{
				this.Direction = Direction.Right;
			}
			else
			{
				this.Direction = Direction.Neutral;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AIDispatcherTrack"/> class.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="simulation">The simulation.</param>
		public AIDispatcherTrack( AIDispatcherTrackData data, Sim simulation )
		{
			// Save writes an empty string when there is no alternative, so an empty name restores
			// as null rather than a lookup by empty description.
			if ( !string.IsNullOrEmpty( data.AlternativeTrackName ) )
			{
				this.AlternativeTrack = simulation.TrackByDescription( data.AlternativeTrackName );
			}
			this.Direction = data.Direction;
			this.DoNotSendTrains = data.DoNotSendTrains;
			this.IsWrongLine = data.IsWrongLine;
			// Direction is taken from the saved data and is not derived again from the track's
			// sections as in the other constructor.
			this.Track = simulation.TrackByDescription( data.TrackName ); 
		}

		public AIDispatcherTrackData Save()
		{
			// The default value is used because AIDispatcherTrackData is filled in field by field;
			// every field is assigned below.
			AIDispatcherTrackData result = default( AIDispatcherTrackData );
			if ( AlternativeTrack == null )
			{
				result.AlternativeTrackName = string.Empty;
			}
			else
			{
				result.AlternativeTrackName = this.AlternativeTrack.Description;
			}
			result.Direction = this.Direction;
			result.DoNotSendTrains = this.DoNotSendTrains;
			result.IsWrongLine = this.IsWrongLine;
			// Track must be set, and its Description must be usable to find it again through
			// TrackByDescription on load.
			result.TrackName = this.Track.Description;
			return result;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString()
		{
			return Track.Description;
		}
	}
}
