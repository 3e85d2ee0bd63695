using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;
using Common.Helpers;
using RenviRen.Simulation;
using RenviRen.Vehicles;

// Windows Forms under Mono is not safe with forms made on several threads at once: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Signals.Tests
{
    /// <summary>
    /// A station without resources or data: every name is absent, so a simulation is built, not loaded.
    /// </summary>
    internal class TestStation : ResourceManager
    {
        public override object GetObject(string name) { return null; }
        public override object GetObject(string name, CultureInfo culture) { return null; }
        public override string GetString(string name) { return null; }
        public override string GetString(string name, CultureInfo culture) { return null; }

        /// <summary>A simulation of this station starting at start.</summary>
        internal static Sim NewSim(DateTime start, LocalizationAgent locale)
        {
            return new Sim(null, new TestStation(), new TestStation(), start, locale);
        }

        /// <summary>
        /// The shipped Hengelo station, built and loaded as Main.InitNew does: the program's settings,
        /// the given options on, and 08:05:24 on Friday 15 November 1974.
        /// </summary>
        internal static Sim LoadHengelo(params string[] optionsOn)
        {
            Sim sim = new Sim(null, hengelo_data.Hengelo.ResourceManager, hengelo_data.NX_Hengelo.ResourceManager,
                new DateTime(1974, 11, 15, 8, 5, 24), new LocalizationAgent("", "en"));
            sim.Settings = new Signals_Basic.SettingsAlt.SettingsOverride(Signals_Basic.Properties.Settings.Default);
            foreach (string option in optionsOn) sim.Settings[option] = true;
            sim.DPIScale = 1f;
            sim.Load(false);
            return sim;
        }

        /// <summary>
        /// Runs the simulation for the given simulated seconds in half-second steps, with the forms'
        /// messages between them (the switch motors run on a 250 ms forms timer).
        /// </summary>
        internal static void Run(Sim sim, int seconds)
        {
            DateTime end = sim.timer.Now.AddSeconds(seconds);
            while (sim.timer.Now < end)
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
                Thread.Sleep(50);
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>Runs the simulation until train 7914 has entered, at most ten minutes.</summary>
        internal static Consist Enter7914(Sim sim)
        {
            Consist train = null;
            DateTime end = sim.timer.Now.AddMinutes(10);
            while (train == null && sim.timer.Now < end)
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
                train = sim.consistList.Consists.Values.Cast<Consist>().FirstOrDefault(c => c.ID == "7914");
            }
            Xunit.Assert.NotNull(train);
            return train;
        }
    }

    /// <summary>The window's thread: what is posted to it runs when the test takes it.</summary>
    internal class WindowThread : SynchronizationContext
    {
        public readonly BlockingCollection<SendOrPostCallback> Posted = new BlockingCollection<SendOrPostCallback>();

        public override void Post(SendOrPostCallback d, object state)
        {
            Posted.Add(delegate { d(state); });
        }
    }
}
