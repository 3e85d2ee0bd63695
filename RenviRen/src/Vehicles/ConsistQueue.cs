using System;
using System.Collections.Generic;
using RenviRen.Infrastructure;

namespace RenviRen.Vehicles
{
	/// <summary>
	/// Ordered list of tracks along a consist's route, front first; a track appears at most once
	/// when added through Enqueue(Track) or Enqueue(ConsistQueue).
	/// </summary>
	public class ConsistQueue
	{
		#region Private Members
		private List<RenviRen.Infrastructure.Track> tracks;
		#endregion
		#region Remote Members
		#region Constructors
		public ConsistQueue()
		{
			tracks = new List<RenviRen.Infrastructure.Track>();
		}
		#endregion

		public int Count
		{
			get { return tracks.Count; }
		}

		#region Overridden operators
		/// <summary>
		/// Hands out the backing list itself, so changes made through the result change this queue.
		/// </summary>
		public static explicit operator List<RenviRen.Infrastructure.Track>(ConsistQueue queue)
		{
			return queue.tracks;
		}
		#endregion

		public int IndexOf( RenviRen.Infrastructure.Track track )
		{
			return tracks.IndexOf( track );
		}

		#region Public Methods
		public string[] Descriptions
		{
			get
			{
				string[] s = new string[ Count ];
				for( int i = 0; i < Count; i++ )
				{
					s[ i ] = tracks[ i ].Description;
				}
				return s;
			}
		}

		public Track this[ int index ]
		{
			// A negative index gives null rather than throwing; an index past the end still
			// throws.
			get { return index >= 0 ? tracks[ index ] : null; }
			set { tracks[ index ] = value; }
		}

		public void Reverse()
		{
			tracks.Reverse();
		}
		public double Length
		{
			get
			{
				// The total is summed in an int, so the result is always a whole number even
				// though the property is a double.
				int size = 0;
				for( int i = 0; i < tracks.Count; i++ )
				{
					size += tracks[ i ].Length;
				}
				return size;
			}
		}
		public Track Peek()
		{
			Track track = null;
			if( tracks.Count > 0 )
			{
				track = tracks[ 0 ];
			}
			return track;
		}

		public Track Peek( int index )
		{
			Track track = null;
			if( index >= 0 && tracks.Count > index )
			{
				track = tracks[ index ];
			}
			return track;
		}

		/// <summary>
		/// Result holds A's tracks then B's, with any track of B already in A dropped; neither
		/// input is changed.
		/// </summary>
		public static ConsistQueue Merge( ConsistQueue A, ConsistQueue B )
		{
			ConsistQueue log = new ConsistQueue();
			log.Enqueue( A );
			log.Enqueue( B );
			return log;
		}
		public Track First
		{
			// Throws on an empty queue, unlike Peek and Last, which return null.
			get { return tracks[ 0 ]; }
		}

		public Track Last
		{
			get { return tracks.Count > 0 ? tracks[ tracks.Count - 1 ] : null; }
		}

		public Track Dequeue()
		{
			Track track = null;
			if (tracks.Count > 0)
			{
				track = tracks[0];
				tracks.RemoveAt(0);
			}
			return track;
		}

		/// <summary>
		/// Used when reorienting the trains orientation.
		/// </summary>
		internal Track DequeueLastIn()
		{
			Track track = null;
			if( tracks.Count > 0 )
			{
				track = tracks[ tracks.Count - 1 ];
				tracks.RemoveAt( tracks.Count - 1 );
			}
			return track;
		}
		public bool Contains( Track track )
		{
			return tracks.Contains( track );
		}

		public void Enqueue( Track track )
		{
			// Duplicates are ignored, so enqueuing a track already present keeps it at its
			// original position.
			if( !tracks.Contains( track ) )
			{
				tracks.Add(track );
			}
		}

		public void Enqueue( ConsistQueue queue )
		{
			foreach( Track tr in queue.tracks )
			{
				if( !Contains( tr ) )
				{
					Enqueue( tr );
				}
			}
		}

		/// <summary>
		/// Returns a reversed copy; the queue passed in keeps its order.
		/// </summary>
		public static ConsistQueue Reverse( ConsistQueue queue )
		{
			ConsistQueue newQueue = new ConsistQueue();
			newQueue.Enqueue( queue );
			newQueue.tracks.Reverse();
			return newQueue;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach( Track tr in tracks )
			{
				sb.Append( tr.ToString() );
				sb.Append( "  " );
			}
			return sb.ToString();
		}

		internal void Flush()
		{
			tracks.Clear();
		}

		/// <summary>
		/// Track speed is in km/h and divided by 3.6 to get m/s; e.g. 500 m at 72 km/h is 500 / 20
		/// = 25 s. The result is truncated, not rounded.
		/// </summary>
		public int DurationTotalInfraInSecs()
		{
			double duration = 0;
			foreach( Track tr in tracks )
			{
				duration += tr.Length / ( tr.MaxSpeed / 3.6 );
			}
			return (int)duration;
		}

		/// <param name="distanceInFront">Distance from rear of the vehicle front to the END of the last infra track in the COUNTDOWN route for this train. Counting starts from REAR of the vehicle front.</param>
		public int DurationInfraInSecs( int distanceInFront )
		{
			double duration = 0;
			bool first = true;
			foreach( Track tr in tracks )
			{
				if( first )
				{
					// Only the first track is shortened by distanceInFront; e.g. a 300 m track
					// with 100 m in front at 36 km/h adds 200 / 10 = 20 s.
					duration += ( tr.Length - distanceInFront ) / ( tr.MaxSpeed / 3.6 ); // sum of length of tracks in seconds
					first = false;
				}
				else
				{
					duration += tr.Length / ( tr.MaxSpeed / 3.6 ); // sum of length of tracks in seconds
				}
			}
			return (int)duration;
		}

		/// <summary>
		/// Estimate travel time remaining along consist route, ie up to the point where the next platform stop is, using defread distance. Presently there is no facility to know if consist is to terminate at specific location midway along consist route, thus time travel time will also include time past the actual terminus.
		/// </summary>
		/// <param name="distanceInFront">Distance from the head-end of the vehicle in front (general use case) of the consist to the STARTING point. This could be REARMOST part of first occupied BlockSection or a closer point along the route.</param>
		/// <param name="lastTrack">First subtrack on the NEXT platform stop, though at this moment the object is still on the lastTrack. For now, no allowance is made for the true terminus, which is likely to be a subtrack of "lastTrack" on previous stop platform, if the terminus is actually somewhere along the route short of the next station platform.</param>
		/// <param name="distanceOnLastTrack">Front of vehicle to next platform, measured from the rear of the vehicle to the END of the "lastTrack" (Should differentiate distanceOnLaxtTrack from each vehicle that has platform stops).</param>
		public int DurationInfraInSecs(int distanceInFront, Track lastTrack, int distanceOnLastTrack)
		{
			double duration = 0;
			bool first = true;
			bool last = false;
			int length;
			foreach( Track tr in tracks )
			{
				length = tr.Length;
				// Stops summing after lastTrack; if lastTrack is not in the queue, every track is
				// counted in full.
				if( tr == lastTrack ) // count only distance up to the stop
				{
					length = tr.Length - distanceOnLastTrack;
					last = true;
				}
				// When lastTrack is also the first track, both distanceOnLastTrack and
				// distanceInFront are taken off its length.
				if( first ) // distance ahead from the front of this vehicle (but rear of first track in queue)
				{
					duration += ( length - distanceInFront ) / ( tr.MaxSpeed / 3.6 ); // sum of length of tracks in seconds
					first = false;
				}
				else
				{
					duration += length / ( tr.MaxSpeed / 3.6 ); // sum of length of tracks in seconds
				}
				if( last ) break;
			}
			return (int)duration;
		}

		/// <summary>
		/// Estimate travel time for whole consist route.
		/// </summary>
		/// <param name="MaxSpeedOfTrain">Limiting speed for a particular stock type</param>
		/// <returns>Seconds ETA</returns>
		public int DurationTrainInSecs( double MaxSpeedOfTrain )
		{
			double duration = 0; // sum of all infra in seconds
			foreach( Track tr in tracks )
			{
				// Each track is run at the lower of its own limit and the train's limit; e.g. a
				// 120 km/h train on a 160 km/h track runs at 120.
				double trackspeed = Math.Min( MaxSpeedOfTrain, tr.MaxSpeed );
				duration += tr.Length / ( trackspeed / 3.6 ); // sum of length of tracks in seconds
			}
			return (int)duration;
		}
		#endregion
		#endregion

		#region Internal Members

		internal double DistanceTo( Track startTrack, Track endTrack, double startDistance,
			double endDistance )
		{
			double distance = 0;
			int startIndex = tracks.IndexOf( startTrack );
			int endIndex = tracks.IndexOf( endTrack );
			if( startIndex >= 0 && endIndex >= startIndex )
			{
				for( int i = startIndex; i <= endIndex; i++ )
				{
					distance += tracks[ i ].Length;
				}
				// Subtracts the distance already covered on the start track and the distance left
				// over on the end track; e.g. tracks of 200 m and 300 m with 50 m and 100 m give
				// 500 - 150 = 350.
				distance -= ( startDistance + endDistance );
			}
			else
			{
				throw new Exception( "Track '" + startTrack
											+ "' or track '" + endTrack
											+ "' are not in the queue, or are in the wrong order!" );
			}
			return distance;
		}

		internal Track TrackOfDistance( double distance, double length )
		{
			// Finds the track holding the point that lies length beyond distance from the queue
			// start; if the target is past the end, the last track is returned, and null only when
			// the queue is empty.
			double target = distance + length;
			double current = 0;
			int index = 0;
			Track result = null;
			for( ; index < Count; index++ )
			{
				result = tracks[ index ];
				if( ( tracks[ index ].Length + current ) >= target )
				{
					break;
				}
				current += tracks[ index ].Length;
			}
			return result;
		}
		internal Track TrackOfDistance( double distance, double length, ref double distanceOnTarget )
		{
			double target = distance + length;
			double current = 0;
			int index = 0;
			Track result = null;
			while( index < Count )
			{
				result = tracks[ index ];
				if( ( tracks[ index ].Length + current ) < target )
				{
					current += tracks[ index ].Length;
					index++;
				}
				else
				{
					// Set only when the target falls within a track; when it lies past the end,
					// distanceOnTarget keeps its incoming value.
					distanceOnTarget = target - current;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Splits at common, which goes into both results; left and right must be the two ends of
		/// the queue, in either order, otherwise it throws.
		/// </summary>
		internal static void Split(ConsistQueue consistQueue, Track left, Track common, Track right, out ConsistQueue leftQueue, out ConsistQueue rightQueue)
		{
			int index = consistQueue.IndexOf(common);
			if (index < 0)
			{
				throw new Exception("Track " + common + " does not exist in consist queue being split!");
			}

			leftQueue = new ConsistQueue();
			rightQueue = new ConsistQueue();

			if (consistQueue.First == left && consistQueue.Last == right)
			{
				// Split at index in to two queues.
				// Left is large part and right is small.

				for (int pos = consistQueue.IndexOf(common); pos <= consistQueue.IndexOf(right); pos++)
				{
					rightQueue.Enqueue(consistQueue[pos]);
				}

				for (int pos = consistQueue.IndexOf(left); pos <= consistQueue.IndexOf(common); pos++)
				{
					leftQueue.Enqueue(consistQueue[pos]);
				}

			}
			else if (consistQueue.First == right && consistQueue.Last == left)
			{
				// Split at index in to two queues.
				// Right is large part and left is small.

				for (int pos = consistQueue.IndexOf(common); pos <= consistQueue.IndexOf(left); pos++)
				{
					leftQueue.Enqueue(consistQueue[pos]);
				}

				for (int pos = consistQueue.IndexOf(right); pos <= consistQueue.IndexOf(common); pos++)
				{
					rightQueue.Enqueue(consistQueue[pos]);
				}
			}
			else
			{
				throw new Exception("Could not orient consist queue split.");
			}
		}
		internal static ConsistQueue SubLength(ConsistQueue queue, int startIndex, int endIndex)
		{
			ConsistQueue reqQueue = new ConsistQueue();
			// GetRange takes a start and a count, so endIndex is used as the number of tracks to
			// copy.
			reqQueue.tracks.AddRange(queue.tracks.GetRange(startIndex, endIndex));
			return reqQueue;
		}
		internal static ConsistQueue SubLength(ConsistQueue queue, Track first, Track last)
		{
			ConsistQueue reqQueue = new ConsistQueue();
			
			if( first != last)
			{
				// Picks the walking direction from whichever argument is an end of the queue; when
				// last comes before first in the queue, the result runs backwards.
				if (queue.Last == first)
					for (int pos = queue.IndexOf(first); pos >= queue.IndexOf(last); pos--)
						reqQueue.Enqueue(queue[pos]);

				else if (queue.First == last)
					for (int pos = queue.IndexOf(first); pos >= queue.IndexOf(last); pos--)
						reqQueue.Enqueue(queue[pos]);

				else if (queue.Last == last)
					for (int pos = queue.IndexOf(first); pos <= queue.IndexOf(last); pos++)
						reqQueue.Enqueue(queue[pos]);

				else if (queue.First == first)
					for (int pos = queue.IndexOf(first); pos <= queue.IndexOf(last); pos++)
						reqQueue.Enqueue(queue[pos]);
				
				else
					throw new Exception("Neither tracks are endpoints of the given queue!");
			}
			else reqQueue.Enqueue(first);		// One track only

			return reqQueue;
		}

		internal static Signal FindSignal( ConsistQueue queue, Direction direction )
		{
			Signal signal = null;
			// Searches from the far end of the route back toward the front and returns the
			// furthest signal facing the given direction.
			for( int j = queue.Count - 1; j >= 0; j-- )
			{
				Track tr = queue[ j ];
				Signal s = tr.Signal( direction );
				if( s != null )
				{
					signal = s;
					break;
				}
			}
			return signal;
		}

		internal void Enqueue( IEnumerable<Track> items )
		{
			// Unlike the other Enqueue overloads, this adds duplicates as well.
			tracks.AddRange( items );
		}

		internal IEnumerable<Track> ToArray()
		{
			return tracks.ToArray();
		}

		/// <summary>
		/// Consumes both queue and list. The result holds runs of consecutive queue tracks that
		/// match the list in order; entries of list not found in queue are skipped, and a mismatch
		/// ends the current run.
		/// </summary>
		internal static List<ConsistQueue> GetAdjacentTracks( ConsistQueue queue, List<Track> list)
		{
			List<ConsistQueue> result = new List<ConsistQueue>();

			ConsistQueue temp = new ConsistQueue();
			if( list.Count > 0 )
			{
				while( queue.Count > 0 )
				{
					if (list.Count == 0)
						break;
					if( !queue.Contains( list[ 0 ] ) )
					{
						list.RemoveAt(0);
					}
					else if( list[ 0 ] == queue.Peek() )
					{
						temp.Enqueue(queue.Dequeue());
						list.RemoveAt(0);
					}
					else
					{
						if( temp.Count > 0 )
						{
							result.Add( temp );
							temp = new ConsistQueue();
						}
						queue.Dequeue();
					}
				}
				if( temp.Count > 0 )
				{
					result.Add( temp );
				}
			}
			return result;
		}
		#endregion
	}
}
