using System;
using System.IO;
using System.Windows.Forms;
using RenviRen.Plugins;
using RenviRen.Simulation;

namespace simlogging
{
    /// <summary>
    /// Writes every entry of the simulation's log as a line with its simulated time to the file the
    /// program names. The file stays open, shared for reading, until Disconnect, so the program can
    /// copy it while the simulation runs.
    /// </summary>
    public class LoggingPlugin : IPlugin
    {
        private StreamWriter writer;
        private Sim simulation;

        public string Name { get; set; } = "simlogging";

        public IPluginHost Host { get; set; }

        /// <summary>
        /// The log plug-in has no window.
        /// </summary>
        public Form UserInterface { get; set; }

        public void Connect(Form Parent, Sim simulation, string path)
        {
            Disconnect();
            writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            writer.AutoFlush = true;
            this.simulation = simulation;
            simulation.Log.onLogEvent += new LogEvent(Log_onLogEvent);
        }

        public void Disconnect()
        {
            if (simulation != null)
            {
                simulation.Log.onLogEvent -= new LogEvent(Log_onLogEvent);
                simulation = null;
            }
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }
        }

        private void Log_onLogEvent(DateTime time, string logText)
        {
            lock (this)
            {
                if (writer != null)
                {
                    writer.WriteLine(time.ToString("yyyy-MM-dd HH:mm:ss") + " " + logText);
                }
            }
        }
    }
}
