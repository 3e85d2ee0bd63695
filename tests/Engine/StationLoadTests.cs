using System;
using System.Collections.Generic;
using Common.Helpers;
using RenviRen;
using RenviRen.Infrastructure;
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
            Assert.Equal("SPAWN_ALMELO_0", train.On.Last.Description);

            // Three minutes later it has run onto AML_1 towards the entry signal 102, its number with it.
            for (int step = 0; step < 360; step++)
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
            }
            Assert.Equal("AML_1", train.On.Last.Description);
            Assert.Equal("7914", sim.TrackByDescription("AML_1").UI_Train_ID);
            Assert.Equal("", sim.TrackByDescription("SPAWN_ALMELO_0").UI_Train_ID);
        }

        [Fact]
        public void TheCrossoverRouteFrom102ToPlatform2Sets()
        {
            Sim sim = TestStation.LoadHengelo();
            Signal signal = sim.SignalByName("102");

            // TRAIN, signal 102, then the end button of platform 2: switches 1 and 2 reverse.
            RouteModeGroup group = sim.RouteModeGroups["HGL"];
            group.CurrentMode = RouteModeGroup.Mode.Train;
            group.SetSignal(signal);
            group.SetEndButton(sim.EndButtonByName("HGL2"));
            TestStation.Run(sim, 15);
            Assert.Equal(Signal.VisualAspect.Proceed, signal.SignalAspect);
            // The route's tracks are locked eastbound, which the panel draws as ROUTE_RIGHT.
            Assert.Equal(RenviRen.Direction.Right, sim.TrackByDescription("HGL_2").CascadeDirection);
        }

        [Fact]
        public void AShuntRouteFrom104Sets()
        {
            Sim sim = TestStation.LoadHengelo();
            Signal signal = sim.SignalByName("104");

            // SHUNT, signal 104, then end button ES1.
            RouteModeGroup group = sim.RouteModeGroups["HGL"];
            group.CurrentMode = RouteModeGroup.Mode.Shunt;
            group.SetSignal(signal);
            group.SetEndButton(sim.EndButtonByName("ES1"));
            TestStation.Run(sim, 15);
            Assert.Equal(Signal.VisualAspect.TurnedDownProceed, signal.SignalAspect);
        }
    }
}
