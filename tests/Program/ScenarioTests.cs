using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RenviRen.Simulation.Scenarios;
using Signals_Basic.Forms;
using Xunit;

namespace Signals.Tests
{
    /// <summary>
    /// The Scenario dialog lists the scenarios shipped beside the program (copied to the tests'
    /// folder as to the exe's), each read by the engine's parser.
    /// </summary>
    public class ScenarioTests
    {
        [Fact]
        public void ScenarioDialogListsTheShippedScenarios()
        {
            using (LoadScenario dialog = new LoadScenario(System.IO.Path.GetDirectoryName(typeof(ScenarioTests).Assembly.Location), null, true, null))
            {
                ListView list = (ListView)dialog.Controls.Find("scenarioListView", true)[0];
                List<SituationScenario> scenarios = list.Items.Cast<ListViewItem>().Select(item => item.Tag).OfType<SituationScenario>().ToList();

                Assert.Equal(2, scenarios.Count);
                Assert.All(scenarios, scenario => Assert.True(scenario.Valid));
                Assert.All(scenarios, scenario => Assert.StartsWith("Hengelo", scenario.Description));
                Assert.Single(scenarios, scenario => scenario.IsTutorial);
            }
        }
    }
}
