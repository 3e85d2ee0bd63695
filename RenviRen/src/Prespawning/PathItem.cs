/*
 * Records one track on a path, with a flag for a platform stop there, and saves it as a
 * PathItemData that holds the track's description rather than the track itself, plus the stop
 * flag.
 */
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using RenviRen.Serialization;
using static RenviRen.Serialization.SimLoadSave;
using RenviRen.Vehicles;

namespace RenviRen.Prespawning
{
	/// <summary>
	/// PathItem : A single track in a path.
	/// </summary>
	public class PathItem
	{
		public Path path;
		public Track track;
		public bool platformStop;

		public PathItem(Path path, Track track, bool platformStop)
		{
			this.path = path;
			this.track = track;
			this.platformStop = platformStop;
		}

		/// <summary>
		/// After Unload, ToString and Serialize throw because track is null.
		/// </summary>
		public void Unload()
		{
			path = null;
			track = null;
		}

		public override string ToString()
		{
			return track.Description;
		}

		/// <summary>
		/// Save.
		/// </summary>
		/// <returns></returns>
		public PathItemData Serialize()
		{
			PathItemData data = new PathItemData();
			data.track = this.track.Description;
			data.platformStop = this.platformStop;
			return data;
		}
	}
}
