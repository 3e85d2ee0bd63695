using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Helpers;
using RenviRen.Simulation;
using Xunit;

namespace Signals.Tests
{
    public class DemoEndTests
    {
        [Fact]
        public void TheDemoEndsAfterItsSixtyMinutesWithTheDemoPage()
        {
            // As Main.InitNew builds and loads it: the shipped station, its settings and 08:05:24.
            Sim sim = new Sim(null, hengelo_data.Hengelo.ResourceManager, hengelo_data.NX_Hengelo.ResourceManager,
                new DateTime(1974, 11, 15, 8, 5, 24), new LocalizationAgent("", "en"));
            Assembly program = typeof(Signals_Basic.Main).Assembly;
            object settings = program.GetType("Signals_Basic.Properties.Settings").GetProperty("Default").GetValue(null);
            sim.Settings = (Dictionary<string, object>)Activator.CreateInstance(program.GetType("Signals_Basic.SettingsAlt.SettingsOverride"), settings);
            sim.DPIScale = 1f;
            sim.Load(false);

            // Minute by minute: after an hour of play it still runs, in the minute after it ends.
            DateTime start = sim.timer.Now;
            while (sim.timer.Now < start.AddMinutes(60))
            {
                sim.timer.Sync(sim.timer.Now.AddMinutes(1));
            }
            Assert.False(sim.SevereEnd.Enabled);

            sim.timer.Sync(sim.timer.Now.AddMinutes(1));
            Assert.True(sim.SevereEnd.Enabled);
            Assert.True(sim.SevereEnd.ShowDemoPage);
            Assert.True(sim.timer.Paused);
        }
    }
}
