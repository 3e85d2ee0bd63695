using System;
using System.Collections.Generic;
using System.Reflection;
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
            Sim sim = new Sim(null, hengelo_data.Hengelo.ResourceManager, hengelo_data.NX_Hengelo.ResourceManager,
                new DateTime(1974, 11, 15, 8, 5, 24), new LocalizationAgent("", "en"));
            Assembly program = typeof(Signals_Basic.Main).Assembly;
            object settings = program.GetType("Signals_Basic.Properties.Settings").GetProperty("Default").GetValue(null);
            sim.Settings = (Dictionary<string, object>)Activator.CreateInstance(program.GetType("Signals_Basic.SettingsAlt.SettingsOverride"), settings);
            sim.DPIScale = 1f;
            sim.Load(false);

            // The station list of the movement order sentence, as MovementOrdersForm builds it.
            Assert.Contains("Hengelo", sim.GetStationNames("nl"));
            Assert.True(sim.MovementOrderPermissions.Allowed("Hengelo", MovementOrder.Kind.Turnaround));
            Assert.True(sim.MovementOrderPermissions.Allowed("Hengelo", sim.TrackByDescription("HGL_1"), MovementOrder.Kind.Uncouple));
        }
    }
}
