/*
 * Tests timetable rules read from a throwaway SQLite file: special dates that make a weekday run
 * as another day, and expert levels that reject train numbers by series. CreateTimetable writes
 * the given SQL into a new temporary database. Each test opens that file through DBXFer and builds
 * the rule object against a Sim from CreateSim. In finally, each test clears the SQLite connection
 * pools before deleting the file, so no pooled connection keeps it in use.
 */
using System;
using System.IO;
using Common.Helpers;
using Common.Parsing;
using Mono.Data.Sqlite;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using Xunit;

namespace Signals.Tests
{
    public class TimetableRulesTests
    {
        private static string CreateTimetable(string sql)
        {
            // A GUID name gives every call its own file, so tests running side by side never share
            // a database.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            using (SqliteConnection c = new SqliteConnection("Data Source=" + path))
            {
                c.Open();
                using (SqliteCommand cmd = c.CreateCommand())
                {
                    // The string holds several statements, a CREATE followed by INSERTs, and the
                    // tests rely on all of them running in this one call.
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            return path;
        }

        private static Sim CreateSim()
        {
            // Both tests use a clock at 06:00 on 2027-03-29, the special date registered in the
            // first test.
            Sim sim = TestStation.NewSim(new DateTime(2027, 3, 29, 6, 0, 0), new LocalizationAgent("", "en"));
            // Loading: the schedule takes its state from a save and spawns no trains now.
            sim.Loading = true;
            return sim;
        }

        [Fact]
        public void SpecialDateRunsTheTrainsOfItsRegisteredDay()
        {
            // Easter Monday 2027 (a Monday) runs as a Sunday.
            string path = CreateTimetable(
                "CREATE TABLE SpecialDates (ID INTEGER, SpecialDateDescription_EN TEXT, SpecialDateDayOfWeek INTEGER, SpecialDate DATETIME);" +
                "INSERT INTO SpecialDates VALUES (1, 'Easter Monday', 0, '2027-03-29 00:00:00');");
            try
            {
                using (DBXFer transfer = new DBXFer("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";"))
                {
                    Sim sim = CreateSim();
                    Schedule schedule = new Schedule(transfer, null, sim);
                    // 2027-03-29 is a Monday. Its SpecialDates row, stored at midnight, carries
                    // day of week 0, which here makes it run as a Sunday. The 14:30 time shows the
                    // date matches whatever the time of day.
                    DateTime easterMonday = new DateTime(2027, 3, 29, 14, 30, 0);
                    TimeTableItem sundayTrain = new TimeTableItem(sim) { Sunday = true };
                    TimeTableItem mondayTrain = new TimeTableItem(sim) { Monday = true };

                    Assert.True(schedule.IsSpecialDate(easterMonday));
                    // ToString returns the SpecialDateDescription_EN column of the matching row.
                    Assert.Equal("Easter Monday", schedule.GetSpecialDate(easterMonday).ToString());
                    DateHelper.Day day = DateHelper.GetDayOfWeek(easterMonday);
                    Assert.True(schedule.RunsThisDay(sundayTrain, day));
                    Assert.False(schedule.RunsThisDay(mondayTrain, day));
                    // A week later the Monday is an ordinary one again.
                    Assert.True(schedule.RunsThisDay(mondayTrain, DateHelper.GetDayOfWeek(easterMonday.AddDays(7))));
                }
            }
            finally
            {
                // This runs even when an assertion fails, so the temporary file is removed in
                // every case.
                SqliteConnection.ClearAllPools();
                File.Delete(path);
            }
        }

        [Fact]
        public void ExpertLevelRejectsTheTrainNumbersOfItsSeries()
        {
            // Level 2 rejects the four-digit 12xx series and train 77; level 1 rejects nothing.
            string path = CreateTimetable(
                "CREATE TABLE ExpertLevels (ID INTEGER, RejectSeries TEXT, Title_EN TEXT, Description_EN TEXT);" +
                "INSERT INTO ExpertLevels VALUES (1, NULL, 'All trains', 'Every train runs.');" +
                "INSERT INTO ExpertLevels VALUES (2, '12XX;;77', 'Quiet', 'No stopping trains.');");
            try
            {
                using (DBXFer transfer = new DBXFer("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";"))
                {
                    Sim sim = CreateSim();
                    TimetableExpertLevels levels = new TimetableExpertLevels(transfer, sim);
                    Assert.True(levels.HasValues);

                    sim.CurrentExpertLevel = 2;
                    // '12XX' means the X positions match any one digit, so the four-digit 1234 is
                    // rejected but the five-digit 12345 is not. '77' matches only the whole number
                    // 77, not 177. The empty entry between the two semicolons rejects none of the
                    // numbers tested.
                    Assert.True(levels.IsRejected("1234"));
                    Assert.True(levels.IsRejected("77"));
                    Assert.False(levels.IsRejected("12345"));
                    Assert.False(levels.IsRejected("177"));

                    // IsRejected reads sim.CurrentExpertLevel on each call, so changing the level
                    // changes the answer without rebuilding levels. Level 1's NULL RejectSeries
                    // rejects nothing.
                    sim.CurrentExpertLevel = 1;
                    Assert.False(levels.IsRejected("1234"));
                }
            }
            finally
            {
                SqliteConnection.ClearAllPools();
                File.Delete(path);
            }
        }
    }
}
