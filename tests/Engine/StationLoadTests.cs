using System;
using Common.Helpers;
using RenviRen.Simulation;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace Signals.Tests
{
    public class StationLoadTests
    {
        [Fact]
        public void NewLoadsTheShippedHengeloStation()
        {
            Sim sim = new Sim(null, hengelo_data.Hengelo.ResourceManager, hengelo_data.NX_Hengelo.ResourceManager,
                new DateTime(1974, 11, 15, 8, 5, 24), new LocalizationAgent("", "en"));
            // The program's settings, copied by SettingsOverride as Main.InitNew does (both classes are internal).
            Assembly program = typeof(Signals_Basic.Main).Assembly;
            object settings = program.GetType("Signals_Basic.Properties.Settings").GetProperty("Default").GetValue(null);
            sim.Settings = (Dictionary<string, object>)Activator.CreateInstance(program.GetType("Signals_Basic.SettingsAlt.SettingsOverride"), settings);
            sim.DPIScale = 1f;

            sim.Load(false);

            Assert.NotNull(sim.TrackByDescription("HGL_1"));
        }
    }
}
