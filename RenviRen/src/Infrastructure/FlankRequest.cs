/*
 * Records a route's request for a switch state on a track, and turns it into save data by keeping
 * the route hash and track description instead of object references.
 */
using RenviRen.Interlocking;
using RenviRen.Serialization;

namespace RenviRen.Infrastructure
{
	public class FlankRequest
	{
		public Route Route;

		public Switch.State State;

		public Track Track;

		public FlankRequest(Route newRoute, Switch.State newState, Track newTrack)
		{
			this.Route = newRoute;
			this.State = newState;
			this.Track = newTrack;
		}

		/// <summary>
		/// Route and Track are dereferenced here, so both must be non-null before saving.
		/// </summary>
		internal SimLoadSave.FlankRequestData Save()
		{
			var saveData = new SimLoadSave.FlankRequestData();
			saveData.route = Route.Hash;
			saveData.state = State;
			saveData.track = Track.Description;
			return saveData;
		}
	}
}
