using System;
using System.Collections.Generic;
using Common.Helpers;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using Xunit;

namespace Signals.Tests
{
    public class StationLoadTests
    {
        [Fact]
        public void NewLoadsHengeloAndTheFirstTimetableTrainEntersAndRuns()
        {
            // As Main.InitNew builds and loads it: the shipped station, its settings and 08:05:24.
            Sim sim = TestStation.LoadHengelo();

            // The clock runs in half-second steps until train 7914 (08:10 from Almelo) is on the line.
            Consist train = null;
            DateTime end = sim.timer.Now.AddMinutes(10);
            while (train == null && sim.timer.Now < end)
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
                foreach (Consist c in sim.consistList.Consists.Values)
                {
                    if (c.ID == "7914") train = c;
                }
            }

            Assert.NotNull(train);
            Assert.Equal("SP_ALMELO_1", train.On.Last.Description);

            // A minute later it has run towards the entry signal 102.
            double distanceAhead = train.DistanceInFront;
            for (int step = 0; step < 120; step++)
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
            }
            Assert.True(train.DistanceInFront < distanceAhead);
        }
    }
}
