using System;
using System.Collections.Generic;
using Common.Helpers;
using RenviRen.MovementOrders;
using RenviRen.Simulation;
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
    }
}
