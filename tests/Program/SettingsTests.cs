using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Signals_Basic;
using Signals_Basic.Forms;
using Xunit;
using ProgramSettings = Signals_Basic.Properties.Settings;

namespace Signals.Tests
{
    /// <summary>
    /// The program's settings: handed to the engine by upper-cased name, and the language chosen
    /// in the settings dialog.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SettingsOverrideHandsTheProgramsSettingsToTheEngineByUpperCasedName()
        {
            // As Main builds it for a new game.
            Signals_Basic.SettingsAlt.SettingsOverride settings = new Signals_Basic.SettingsAlt.SettingsOverride(ProgramSettings.Default);

            // The engine reads them by upper-cased name, each cast to the setting's own type.
            Assert.Equal(ProgramSettings.Default.Delays, (int)settings["DELAYS"]);
            Assert.Equal(ProgramSettings.Default.SuperRouteExpert, (bool)settings["SUPERROUTEEXPERT"]);
            Assert.Equal(ProgramSettings.Default.SmallDelayRange, (Point)settings["SmallDelayRange"]);

            // A scenario's own settings override them by name, whatever its case.
            Hashtable scenario = new Hashtable();
            scenario.Add("delays", ProgramSettings.Default.Delays + 1);
            settings.Merge(scenario);
            Assert.Equal(ProgramSettings.Default.Delays + 1, (int)settings["DELAYS"]);
        }

        [Fact]
        public void SettingsDialogFromTheStartScreenSwitchesTheLanguage()
        {
            string before = ProgramSettings.Default.Language;
            string chosen = null;
            string agent = null;
            string newButton = null;
            bool settingsDone = false;

            try
            {
                ProgramWindow.Run("the program did not end after Settings and Exit", (main, open) =>
                {
                    EditSettings dialog = open.OfType<EditSettings>().FirstOrDefault(f => f.Visible);
                    if (dialog != null)
                    {
                        // Deutsch, then OK.
                        ((ComboBox)dialog.Controls.Find("languageCombo", true)[0]).SelectedIndex = 2;
                        ((Button)dialog.Controls.Find("button1", true)[0]).PerformClick();
                        settingsDone = true;
                        return false;
                    }
                    Start start = open.OfType<Start>().FirstOrDefault(f => f.Visible);
                    if (start == null) return false;
                    if (settingsDone)
                    {
                        chosen = ProgramSettings.Default.Language;
                        agent = main.Loc.Language;
                        newButton = start.Controls.Find("newButton", true)[0].Text;
                    }
                    ((Button)start.Controls.Find(settingsDone ? "quitButton" : "settingsButton", true)[0]).PerformClick();
                    return settingsDone;
                });
                Assert.Equal("de", chosen);
                Assert.Equal("de", agent);
                // The start screen that comes back reads its texts in German.
                Assert.Equal("Neu", newButton);
            }
            finally
            {
                ProgramSettings.Default.Language = before;
                ProgramSettings.Default.Save();
            }
        }
    }
}
