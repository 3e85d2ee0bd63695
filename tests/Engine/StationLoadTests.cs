using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Common.Debug;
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

        [Fact]
        public void AStoppingTrainStopsWithItsExitSignalGreenAndLeavesAfterItsDeparture()
        {
            Sim sim = TestStation.LoadHengelo();
            Signal exit = sim.SignalByName("104");
            Track platform = sim.TrackByDescription("HGL_1");

            // 102 -> 104 and 104 -> ES1 are set before 7914 (at platform 1 from 08:13 to 08:14) comes.
            RouteModeGroup group = sim.RouteModeGroups["HGL"];
            group.SetSignal(sim.SignalByName("102"));
            group.SetEndButton(sim.EndButtonByName("104"));
            group.SetSignal(exit);
            group.SetEndButton(sim.EndButtonByName("ES1"));
            TestStation.Run(sim, 15);

            // The clock runs until 7914 has stopped on HGL_1 and left it again, at most until 08:30.
            Consist train = null;
            bool stopped = false;
            while (sim.timer.Now < new DateTime(1974, 11, 15, 8, 30, 0) && !(stopped && !train.On.Contains(platform)))
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
                foreach (Consist c in sim.consistList.Consists.Values)
                {
                    if (c.ID == "7914") train = c;
                }
                if (!stopped && train != null && train.Speed == 0 && train.On.Last == platform)
                {
                    stopped = true;
                    Assert.Equal(Signal.VisualAspect.Proceed, exit.SignalAspect);
                }
            }
            Assert.True(stopped);
            // It has left, after the booked departure it waited for.
            Assert.False(train.On.Contains(platform));
            Assert.Equal(new DateTime(1974, 11, 15, 8, 14, 0), train.StationDepartTime);
        }

        [Fact]
        public void ATrainRoutedFrom102ToPlatform2StopsThereAndDoesNotRunOnToES2WithoutARoute()
        {
            Sim sim = TestStation.LoadHengelo();
            Track platform = sim.TrackByDescription("HGL_2");
            Track line = sim.TrackByDescription("ES_2");

            // 102 -> platform 2 over the crossover is set before 7914 comes; no route on from there.
            RouteModeGroup group = sim.RouteModeGroups["HGL"];
            group.SetSignal(sim.SignalByName("102"));
            group.SetEndButton(sim.EndButtonByName("HGL2"));
            TestStation.Run(sim, 15);

            // The clock runs until 08:30: 7914 stops on HGL_2 and never gets onto ES_2.
            Consist train = null;
            bool stopped = false;
            while (sim.timer.Now < new DateTime(1974, 11, 15, 8, 30, 0))
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
                foreach (Consist c in sim.consistList.Consists.Values)
                {
                    if (c.ID == "7914") train = c;
                }
                if (train != null)
                {
                    Assert.False(train.On.Contains(line));
                    if (train.Speed == 0 && train.On.Last == platform) stopped = true;
                }
            }
            Assert.True(stopped);
            // It still stands there, before the red signal at the platform's east end.
            Assert.Equal(platform, train.On.Last);
        }

        [Fact]
        public void AnAutomaticSignalWithASwitchInItsBlockReportsTheFault()
        {
            Sim sim = TestStation.LoadHengelo();
            string log = Path.GetTempFileName();
            sim.Console = new DebugConsole(new Panel(), DockStyle.Fill, Color.Black, Color.White, Color.Yellow, Color.Red, false, log);

            // An automatic signal at 102 would find switch 1 in its block, which an automatic block can't hold.
            BlockSignal signal = new BlockSignal(0, Point.Empty, Signal.SignalType.Right, "102", 500, RenviRen.Direction.Right, null, null, 80);
            signal.simulation = sim;

            Assert.Empty(signal.FindBlockTracks());
            Assert.Contains("Switch 'W1' encountered after automatic signal (102)", File.ReadAllText(log));
            File.Delete(log);
        }

        [Fact]
        public void ATwoCarUnitIsAnEmptyPassengerTrainOnlyWithoutItsPassengers()
        {
            Sim sim = TestStation.LoadHengelo();
            RenviRen.TimeTable.TimeTableItem item = sim.schedule.reference.Find(i => i.Train_ID == "7914");

            // 7914's one two-car unit, its passengers aboard.
            RollingStockList unit = sim.schedule.GetVehicles(item, RenviRen.Vehicles.Direction.Right);

            Assert.False(unit.IsEmptyPassengerTrain());
            unit.UnLoadPassengers();
            Assert.True(unit.IsEmptyPassengerTrain());
        }
    }
}
