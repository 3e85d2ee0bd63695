/*
 * Exercises small shared helpers one fact at a time: the comma-separated resource parser, the XML
 * path lookup, the database transfer that opens a SQLite file named in a Jet-style connection
 * string, the simulation clock, and the localization table with its fallbacks. Each fact builds
 * its own input in memory or in a temporary file and removes the file afterwards. The facts share
 * no state and can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Xml;
using Common.Helpers;
using Common.Parsing;
using Mono.Data.Sqlite;
using Xunit;

namespace Signals.Tests
{
    public class CommonCoreTests
    {
        [Fact]
        public void CommaSeparatedResourceKeepsQuotedCommasAndSkipsBlankLines()
        {
            // Shaped like the panel's "buttondata" rows: row, col, "ID", "text", COLOUR.
            List<List<string>> rows = Parser.ParseCommaSeparatedResource("0,1,\"KBR\",\"Call, then wait\",RED\r\n\r\n1,2,\"X\",\"\",GREEN\n");

            // The blank line between the two rows is skipped, so only two rows come back. Both
            // \r\n and \n end a row.
            Assert.Equal(2, rows.Count);
            // Fields keep their surrounding quotes, and the comma inside the quoted text does not
            // split it, so the first row has five fields, not six.
            Assert.Equal(new[] { "0", "1", "\"KBR\"", "\"Call, then wait\"", "RED" }, rows[0]);
            // An empty quoted field stays as two quote characters rather than becoming an empty
            // string.
            Assert.Equal("\"\"", rows[1][3]);
            Assert.Equal("GREEN", rows[1][4]);
        }

        [Fact]
        public void XmlTreeFollowsThePathAndRefusesAnUnknownOne()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Sounds><Sound><Call>call_wav</Call><CatenarySwitch><Off>cat_off</Off></CatenarySwitch></Sound></Sounds>");
            XMLTree tree = new XMLTree(doc, "sounds");

            // Paths given to GetString start at the children of the root element: Sounds itself is
            // not named.
            Assert.Equal("call_wav", tree.GetString("Sound", "Call"));
            // The path may also be passed as one object array, here three levels deep.
            Assert.Equal("cat_off", tree.GetString(new object[] { "Sound", "CatenarySwitch", "Off" }));
            // A name that is not found along the path raises ArgumentException instead of
            // returning null or an empty string.
            Assert.Throws<ArgumentException>(() => tree.GetString("Sound", "Ring"));
        }

        [Fact]
        public void DbxFerAnswersTheEnginesQueriesFromAJetConnectionString()
        {
            // A fresh file name for each run keeps repeated or parallel runs from sharing a
            // database.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            try
            {
                using (SqliteConnection c = new SqliteConnection("Data Source=" + path))
                {
                    c.Open();
                    using (SqliteCommand cmd = c.CreateCommand())
                    {
                        // One metadata row, and two movement orders of which only ID 2 has type 4.
                        cmd.CommandText = "CREATE TABLE MetaTable (AUTHOR TEXT, VERSION TEXT);" +
                            "INSERT INTO MetaTable VALUES ('Signalman', '8c2f2a4e-4d0b-4e8c-9a57-0b6f1d3c2e11');" +
                            "CREATE TABLE MovementOrders (ID INTEGER, MovementType INTEGER);" +
                            "INSERT INTO MovementOrders VALUES (1, 3); INSERT INTO MovementOrders VALUES (2, 4);";
                        cmd.ExecuteNonQuery();
                    }
                }

                // The connection string names the Jet provider, yet the file is a SQLite database;
                // the transfer is expected to read it all the same.
                using (DBXFer transfer = new DBXFer("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";"))
                {
                    using (DbDataReader meta = transfer.Command("SELECT * FROM MetaTable"))
                    {
                        Assert.True(meta.Read());
                        Assert.Equal("Signalman", meta.GetString(meta.GetOrdinal("AUTHOR")));
                        // The version is checked only for having the form of a GUID, not for an
                        // exact value.
                        Assert.True(meta.GetString(meta.GetOrdinal("VERSION")).IsGuid());
                    }
                    using (DbDataReader orders = transfer.Command("SELECT * FROM MovementOrders WHERE MovementType = 4"))
                    {
                        Assert.True(orders.Read());
                        Assert.Equal(2, orders.GetInt32(orders.GetOrdinal("ID")));
                        // Exactly one row matches the filter.
                        Assert.False(orders.Read());
                    }
                }
                // Opening a data source that does not exist throws, instead of creating an empty
                // database.
                Assert.ThrowsAny<Exception>(() => new DBXFer("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ".missing;"));
            }
            finally
            {
                // Pooled SQLite connections can keep the file open; clearing the pools first lets
                // File.Delete remove it.
                SqliteConnection.ClearAllPools();
                File.Delete(path);
            }
        }

        [Fact]
        public void SimTimerAdvancesByItsIntervalPerTickAndStopsWhenPaused()
        {
            // Starting one second before a full minute puts the first minute crossing within the
            // first 8 ticks (8 × 250 ms = 2 simulated seconds), so exactly one new-minute event is
            // expected.
            DateTime start = new DateTime(2026, 12, 13, 7, 59, 59);
            int ticks = 0, minutes = 0;
            using (SimTimer timer = new SimTimer(start, 250, 10))
            {
                // Ticks are counted with Interlocked and read with Volatile so the count stays
                // exact if the timer raises its events on another thread.
                timer.OnTick += (s, e) => Interlocked.Increment(ref ticks);
                timer.onNewMinute += s => Interlocked.Increment(ref minutes);
                timer.Start();
                // Waits up to 5 seconds of real time for at least 8 ticks.
                SpinWait.SpinUntil(() => Volatile.Read(ref ticks) >= 8, 5000);
                timer.Pause();
                // The short sleep lets a tick already under way finish before the count is taken.
                Thread.Sleep(100);
                int counted = Volatile.Read(ref ticks);

                Assert.True(counted >= 8);
                // Simulated time equals ticks × 250 ms exactly; for example 8 ticks give start
                // plus 2000 ms, so no tick moved the clock without being reported.
                Assert.Equal(start.AddMilliseconds(250 * counted), timer.Now);
                Assert.Equal(1, minutes);
                Thread.Sleep(200);
                // While paused, the count must not change.
                Assert.Equal(counted, Volatile.Read(ref ticks));
            }
        }

        [Fact]
        public void LocalizationFallsBackToTheCallersTextThenToEnglish()
        {
            // A header of language codes, then rows; row 89 has an empty Dutch cell, and the agent
            // is asked for Dutch.
            LocalizationAgent loc = new LocalizationAgent("id,en,nl\n84,\"Call ended\",\"Gesprek beëindigd\"\n89,\"You sent train TRAIN into danger.\",\n", "nl");

            Assert.Equal("Gesprek beëindigd", loc.Get(84));
            // An ID missing from the table returns the caller's text.
            Assert.Equal("fallback", loc.Get(90, "fallback"));
            // Row 89's empty Dutch cell falls back to English, and the macro then replaces TRAIN
            // with 4711.
            Assert.Equal("You sent train 4711 into danger.", loc.Get(89, StringHelper.Macro("TRAIN", "4711")));
        }
    }
}
