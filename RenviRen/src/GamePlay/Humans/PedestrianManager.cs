/*
 * Spawns pedestrians at random intervals and drives them each simulation step. The first Update
 * schedules a spawn check 5 to 14 minutes ahead. Each due check reschedules, rolls for a new
 * pedestrian and keeps it only if a crossing can take its call. Pedestrians flagged ReadyToDie are
 * dropped before the remaining ones are updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RenviRen.Simulation;
using RenviRen.Infrastructure.Crossings;

namespace RenviRen.GamePlay.Humans
{
    public class PedestrianManager
    {
        private List<Pedestrian> Pedestrians = new List<Pedestrian>();
        /// <summary>
        /// DateTime.MaxValue until the first Update sets a real time.
        /// </summary>
        private DateTime NextUpdate = DateTime.MaxValue;
        private double Volume;

        private List<RRCrossingGroup> Crossings;

        public PedestrianManager(List<RRCrossingGroup> Crossings)
        {
            this.Crossings = Crossings;
        }
        public void Update(Sim simulation)
        {
            var Now = simulation.timer.Now;
            var Rand = simulation.RandomProvider;
            if (NextUpdate == DateTime.MaxValue)
            { NextUpdate = Now.AddMinutes(Rand.Next(5, 15)); }
            // Once NextUpdate has passed, a spawn check runs and the next check is scheduled
            // 5 to 14 minutes later.
            if (Now > NextUpdate)
            {
                NextUpdate = Now.AddMinutes(Rand.Next(5, 15));
                double needsPedestrian = Rand.NextDouble();
                bool create = false;
                // Hours 9 through 19 use a 50% chance and other hours 10%; for example, 08:30 has
                // Hours 8 and uses 10%.
                if (Now.TimeOfDay.Hours > 8 && Now.TimeOfDay.Hours < 20)
                {
                    if (needsPedestrian < 0.5)
                    { create = true; }
                }
                else
                {
                    if (needsPedestrian < 0.1)
                    { create = true; }
                }
                if (create)
                {
                    Pedestrian p = PersonFactory.CreatePedestrian(simulation);

                    // A pedestrian created when no usable crossing exists is dropped.
                    RRCrossingGroup c = GetClosedCrossing(Rand);
                    if (c != null)
                    {
                        p.Crossing = c;
                        Pedestrians.Add(p);
                    }

                }

            }

            // A pedestrian that sets ReadyToDie during this pass is removed on the next call.
            Pedestrians.RemoveAll((p) => { return p.ReadyToDie; });
            Pedestrians.ForEach((p) => { p.Update(simulation); });
        }

        /// <summary>
        /// used to pick the crossing to call when a pedestrian is spawned
        /// </summary>
        /// <param name="rand"></param>
        /// <returns></returns>
        private RRCrossingGroup GetClosedCrossing(Random rand)
        {
            // Picks uniformly among Closed or Closing groups with CallToOpen set, and returns null
            // when none qualify.
            RRCrossingGroup returnvalue = null;

            List<RRCrossingGroup> available = new List<RRCrossingGroup>();
            foreach (var crossing in Crossings)
            {
                if (crossing.Status == RRCrossingGroup.RRCrossingMode.Closed ||
                    crossing.Status == RRCrossingGroup.RRCrossingMode.Closing)
                { // pedestrians wont' call to open a crossing that has a train upon it
                    if (crossing.CallToOpen)
                        available.Add(crossing);
                }
            }
            if (available.Count > 0)
            {
                returnvalue = available[rand.Next(available.Count)];
            }
            return returnvalue ;
        }
    }
}
