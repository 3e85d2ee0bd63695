/*
 * For one track, builds the stretches occupied by every other consist that lists the track among
 * those it is on. Each gets a CollisionItem whose point holds the end position as X and the start
 * position as Y. Both positions are measured along the track and depend on the consist's direction
 * and on whether the track is its first or last one.
 */
using System.Collections;
using RenviRen.Infrastructure;
using System.Collections.Generic;
using System.Drawing;


namespace RenviRen.Vehicles
{
    public class Collision
    {
        private List<CollisionItem> trainBoundaries;
        public List<CollisionItem> Boundaries
        {
            get { return trainBoundaries; }
        }

        public Collision(Track track, Hashtable consists, Consist self)
        {
            trainBoundaries = new List<CollisionItem>();
            CollisionItem ci; PointF p; Consist c; 
            foreach (DictionaryEntry KVP in consists)  // iterate over trains
            {
                c = (Consist)KVP.Value;
                if(c != self)
                {
                    // -2 marks a consist that is not on the track, and -1 marks an on-track value
                    // not yet set; the filter below drops any item still carrying either.
                    float start = -2f, end = -2f;

                    if (c.On.Contains(track))  // is the input track occupied by this consist?
                    {
                        start = -1f;
                        end = -1f;

                        if (c.On.Last == track) // is this track the last one occupied by the consist?
                        {
                            if (c.CurrentDirection == Direction.Right)
                            {
                                // Example: track length 100, On.Length 200, Distance 30 and Length
                                // 120 give 200 - 30 - 120 = 50, so start = 100 - 50 = 50; if the
                                // track is also first, end = 30 and the point is (30, 50).
                                start = (float)(track.Length - (c.On.Length - c.Distance - c.Length));
                            }
                            else
                            {
                                end = (float)(c.On.Length - c.Distance - c.Length);
                            }
                            
                        }
                        else
                        {
                            if (c.CurrentDirection == Direction.Right)
                            {
                                start = track.Length;
                            }
                            else
                            {
                                end = 0;
                            }
                             
                        }

                        if (c.On.First == track)
                        {
                            if (c.CurrentDirection == Direction.Right)
                            {
                                end = (float)c.Distance;
                            }
                            else
                            {
                                start = (float)(track.Length - c.Distance);
                            }
                        }
                        else
                        {
                            // On a track that is neither first nor last, the two branches together
                            // cover the whole track, from 0 to track.Length, in either direction.
                            if (c.CurrentDirection == Direction.Right)
                            {
                                end = 0;
                            }
                            else
                            {
                                start = track.Length;
                            }

                        }

                        
                    }

                    ci = new CollisionItem();
                    p = new PointF(end, start);
                    ci.p = p;
                    ci.consist = c;
                    ci.track = track;

                    // The branches above set both values for any consist on the track, so this
                    // mainly drops consists that are off it, along with any whose computed value
                    // happens to equal -1 or -2.
                    if (end != -1f && start != -1f && end != -2f && start != -2f)
                    {
                        trainBoundaries.Add(ci);
                    }
                }    
            }
        }

    }
}
