using System;
using System.Collections.Generic;
using System.Reflection;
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
            Sim sim = new Sim(null, hengelo_data.Hengelo.ResourceManager, hengelo_data.NX_Hengelo.ResourceManager,
                new DateTime(1974, 11, 15, 8, 5, 24), new LocalizationAgent("", "en"));
            Assembly program = typeof(Signals_Basic.Main).Assembly;
            object settings = program.GetType("Signals_Basic.Properties.Settings").GetProperty("Default").GetValue(null);
            sim.Settings = (Dictionary<string, object>)Activator.CreateInstance(program.GetType("Signals_Basic.SettingsAlt.SettingsOverride"), settings);
            sim.DPIScale = 1f;

            sim.Load(false);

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
