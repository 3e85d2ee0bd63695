using System.Diagnostics;

namespace RenviRen.Simulation
{
    /// <summary>
    /// Measures the duration of the loading steps: Duration is the time in milliseconds between
    /// the last Start and the Stop that followed it.
    /// </summary>
    internal class HiPerfTimer
    {
        private long startTicks;
        private long stopTicks;

        public void Start()
        {
            startTicks = Stopwatch.GetTimestamp();
        }

        public void Stop()
        {
            stopTicks = Stopwatch.GetTimestamp();
        }

        public double Duration
        {
            get { return (stopTicks - startTicks) * 1000.0 / Stopwatch.Frequency; }
        }
    }
}
