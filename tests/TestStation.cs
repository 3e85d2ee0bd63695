using System;
using System.Globalization;
using System.Resources;
using Common.Helpers;
using RenviRen.Simulation;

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
    }
}
