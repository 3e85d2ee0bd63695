using System;
using System.IO;
using RenviRen.Simulation;
using Xunit;

namespace Signals.Tests
{
    /// <summary>
    /// The plug-ins, loaded by name through the program's PluginLoader and connected to a simulation
    /// as the program does when a game starts.
    /// </summary>
    public class PluginTests
    {
        private static Sim NewSim()
        {
            return TestStation.NewSim(new DateTime(2024, 3, 15, 14, 30, 0), null);
        }

        [Fact]
        public void LogPluginWritesEachLogEntryWithItsTime()
        {
            PluginLoader logging = new PluginLoader("simlogging", "LoggingPlugin");
            Sim sim = NewSim();
            string path = Path.GetTempFileName();
            logging.Connect(null, sim, path);
            sim.Log.Write("Logging started.");

            // The program's "view log" command copies the file while it is still open.
            string copy = path + ".txt";
            File.Copy(path, copy);
            logging.Disconnect();
            Assert.Equal("2024-03-15 14:30:00 ~ Logging started.", File.ReadAllText(copy).TrimEnd());
        }

        [Fact]
        public void TimetablePluginShowsItsViewerUntilDisconnected()
        {
            PluginLoader timetable = new PluginLoader("timetable", "TimeTablePlugin");
            timetable.Connect(null, NewSim(), "");
            Assert.Equal("ViewerForm", timetable.UserInterface.GetType().Name);
            timetable.Disconnect();
            Assert.Null(timetable.UserInterface);
        }
    }
}
