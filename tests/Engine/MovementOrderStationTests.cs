using System;
using System.Collections.Generic;
using Common.Helpers;
using RenviRen.MovementOrders;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using Xunit;

namespace Signals.Tests
{
    public class MovementOrderStationTests
    {
        [Fact]
        public void ShippedStationOffersHengeloAndItsPlatformTracksForMovementOrders()
        {
            Sim sim = TestStation.LoadHengelo();

            // The station list of the movement order sentence, as MovementOrdersForm builds it.
            Assert.Contains("Hengelo", sim.GetStationNames("nl"));
            Assert.True(sim.MovementOrderPermissions.Allowed("Hengelo", MovementOrder.Kind.Turnaround));
            Assert.True(sim.MovementOrderPermissions.Allowed("Hengelo", sim.TrackByDescription("HGL_1"), MovementOrder.Kind.Uncouple));
        }

        [Fact]
        public void ACoupleOrderComparesTheCouplersOfTheEndsThatMeet()
        {
            Sim sim = TestStation.LoadHengelo();

            // 7914 is let through the station; 49302 (08:28) and 80633 (08:33) follow it from
            // Almelo eastwards, 80633 behind 49302.
            RenviRen.RouteModeGroup group = sim.RouteModeGroups["HGL"];
            group.SetSignal(sim.SignalByName("102"));
            group.SetEndButton(sim.EndButtonByName("104"));
            group.SetSignal(sim.SignalByName("104"));
            group.SetEndButton(sim.EndButtonByName("ES1"));
            TestStation.Run(sim, 15);
            Consist ahead = null;
            Consist behind = null;
            while ((ahead == null || behind == null) && sim.timer.Now < new DateTime(1974, 11, 15, 8, 40, 0))
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
                foreach (Consist c in sim.consistList.Consists.Values)
                {
                    if (c.ID == "49302") ahead = c;
                    if (c.ID == "80633") behind = c;
                }
            }
            Assert.NotNull(ahead);
            Assert.NotNull(behind);

            // UIC hooks where 80633's front meets 49302's rear; other couplers on the far ends.
            foreach (Consist c in new[] { ahead, behind })
            {
                for (int i = 0; i < c.Vehicles.CarCount; i++) c.Vehicles[i].Coupler = RollingStock.CouplerType.UIC;
            }
            behind.Vehicles.Last.Coupler = RollingStock.CouplerType.AutomaticDB;
            ahead.Vehicles.First.Coupler = RollingStock.CouplerType.AutomaticLow;

            // As the couple order of 80633, running right, checks them: itself first, then its target.
            Assert.Equal(Direction.Right, behind.CurrentDirection);
            Assert.True(sim.consistList.CouplersMatch(behind, ahead));
        }

        [Fact]
        public void UncoupledHalvesKeepTheTrainTypeWhileTheyStandAtTheRedSignal()
        {
            Sim sim = TestStation.LoadHengelo();

            // 1739 (IC, five cars) comes in from Enschede on 101 to platform 2 and stops before 103 at red.
            RenviRen.RouteModeGroup group = sim.RouteModeGroups["HGL"];
            group.SetSignal(sim.SignalByName("101"));
            group.SetEndButton(sim.EndButtonByName("103"));
            Consist train = null;
            while ((train == null || train.Speed > 0 || train.On.Last.Description != "HGL_2") && sim.timer.Now < new DateTime(1974, 11, 15, 8, 40, 0))
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
                train = null;
                foreach (Consist c in sim.consistList.Consists.Values) if (c.ID == "1739") train = c;
            }
            Assert.NotNull(train);
            // The clock, started again as the trains first moved, stops: only the test moves it, so the uncouple runs once.
            sim.timer.Pause();

            // Two cars go off as 91739 (not in the timetable), three stay as 1739, both still facing 103.
            train.CurrentOrders.AddLast(new UncoupleOrder(0, train.ID, -1, "HGL_2", "Hengelo", "1739", "91739", 2,
                train.CurrentDirection, train.CurrentDirection, 0, 0, false, false, -1));
            // Past the two minutes after which the coworker reminds of a train waiting at 103.
            Assert.Null(Record.Exception(() => TestStation.Run(sim, 150)));
            List<string> types = new List<string>();
            foreach (Consist c in sim.consistList.Consists.Values) if (c.ID == "1739" || c.ID == "91739") types.Add(c.Train_Type);
            Assert.Equal(new[] { "IC", "IC" }, types);
        }
    }
}
