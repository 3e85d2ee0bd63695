using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Helpers;
using RenviRen.Infrastructure.Catenary;
using RenviRen.Simulation;
using Xunit;

namespace Signals.Tests
{
    public class CatenaryTests
    {
        [Fact]
        public void OpeningTheFeederOfTrackOneUnpowersItsCatenary()
        {
            // As Main.InitNew builds and loads it, with the expert option Catenary Expert on.
            Sim sim = new Sim(null, hengelo_data.Hengelo.ResourceManager, hengelo_data.NX_Hengelo.ResourceManager,
                new DateTime(1974, 11, 15, 8, 5, 24), new LocalizationAgent("", "en"));
            Assembly program = typeof(Signals_Basic.Main).Assembly;
            object settings = program.GetType("Signals_Basic.Properties.Settings").GetProperty("Default").GetValue(null);
            sim.Settings = (Dictionary<string, object>)Activator.CreateInstance(program.GetType("Signals_Basic.SettingsAlt.SettingsOverride"), settings);
            sim.Settings["CATENARYEXPERT"] = true;
            sim.DPIScale = 1f;
            sim.Load(false);

            Assert.Equal(3, sim.catenarySystem.Count);
            CatenaryGroup track1 = sim.catenaryGroups.Find(g => g.ID == "CAT_1");
            CatenaryGroup track2 = sim.catenaryGroups.Find(g => g.ID == "CAT_2");
            Assert.True(track1.Powered);

            CatenaryConnector feeder = sim.catenarySystem.CatenaryConnectorsByArea["HGL"].Find(c => c.Name == "VS_1");
            ((CatenarySerial)feeder).Move();

            Assert.False(track1.Powered);
            Assert.True(track2.Powered);
        }
    }
}
