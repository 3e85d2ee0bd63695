using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Helpers;
using Common.Parsing;
using Mono.Data.Sqlite;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using Xunit;

namespace Signals.Tests
{
    public class HengeloTimetableTests
    {
        [Fact]
        public void ShippedTimetableGivesTheTrainsOfTheFirstHour()
        {
            // As the load does: the station's timetable resource is written to a file and read through DBXFer.
            byte[] bytes = (byte[])hengelo_data.Hengelo.ResourceManager.GetObject("hengelo_timetable");
            string path;
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                path = TempFile.WriteFile(stream);
            }
            try
            {
                using (DBXFer transfer = new DBXFer("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";"))
                {
                    // The game's start; a station without tracks or platforms, so every train stays in the reference list.
                    Sim sim = TestStation.NewSim(new DateTime(1974, 11, 15, 8, 5, 24), new LocalizationAgent("", "en"));
                    sim.trackHashed = new Hashtable();
                    sim.platforms = new List<Platform>();
                    sim.Settings = new Dictionary<string, object>
                    {
                        { "PRESPAWNINGEXPERT", false }, { "SPAWNEXACTTIME", true }, { "DELAYSUSED", false }, { "EXTRATRAINS", 0 },
                    };

                    Schedule schedule = new Schedule(transfer, null, sim);

                    Assert.Equal(new[] { "7914", "1739", "49302", "80633", "7923", "1742" },
                        schedule.reference.ConvertAll(item => item.Train_ID).ToArray());
                    TimeTableItem first = schedule.reference[0];
                    Assert.Equal("SPAWN_ALMELO_0", first.EntryPoint);
                    Assert.Equal(new DateTime(1974, 11, 15, 8, 10, 0), first.EntryPoint_time);
                    Assert.Equal("Es", first.HeadedTowards);
                    Assert.Equal(1, first.PathTemplateID);
                    Assert.Equal("Hengelo,1,HGL_1,08:13,08:14,50", first.RawPlatformDataString);
                    Assert.False(first.Stale);
                    Assert.Equal("SPAWN_ENSCHEDE_0", schedule.reference[1].EntryPoint);
                }
            }
            finally
            {
                SqliteConnection.ClearAllPools();
                File.Delete(path);
            }
        }

        [Fact]
        public void PrespawningPlacesATrainThatIsOnItsWayToItsStopAtTheStart()
        {
            // As TestStation.LoadHengelo, with prespawning on, no delays and the game starting at 08:11:30: 7914 came in
            // from Almelo at 08:10 and is due at platform 1 at 08:13.
            Sim sim = new Sim(null, hengelo_data.Hengelo.ResourceManager, hengelo_data.NX_Hengelo.ResourceManager,
                new DateTime(1974, 11, 15, 8, 11, 30), new LocalizationAgent("", "en"));
            sim.Settings = new Signals_Basic.SettingsAlt.SettingsOverride(Signals_Basic.Properties.Settings.Default);
            sim.Settings["PRESPAWNINGEXPERT"] = true;
            sim.Settings["SPAWNEXACTTIME"] = true;
            sim.Settings["DELAYSUSED"] = false;
            sim.DPIScale = 1f;
            sim.Load(false);

            // It stands behind the last signal before its stop that the path names, AML1, heading for Enschede.
            RenviRen.Vehicles.Consist train = Assert.Single(sim.consistList.Consists.Values.Cast<RenviRen.Vehicles.Consist>());
            Assert.Equal("7914", train.ID);
            Assert.Equal(new[] { "AML_0" }, train.On.Descriptions);
            Assert.Equal(RenviRen.Vehicles.Direction.Right, train.CurrentDirection);
        }
    }
}
