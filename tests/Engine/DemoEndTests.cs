using System;
using System.Collections.Generic;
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
            Sim sim = TestStation.LoadHengelo();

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
