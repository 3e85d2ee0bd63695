using System;
using System.Collections;
using System.Drawing;
using System.Threading;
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
            Exception failure = null;

            Thread ui = new Thread(() =>
            {
                try
                {
                    Main main = new Main();
                    bool settingsDone = false;
                    System.Windows.Forms.Timer watcher = new System.Windows.Forms.Timer();
                    watcher.Interval = 200;
                    watcher.Tick += delegate
                    {
                        foreach (Form form in Application.OpenForms)
                        {
                            FirstStartForm welcome = form as FirstStartForm;
                            if (welcome != null)
                            {
                                ((Button)welcome.AcceptButton).PerformClick();
                                return;
                            }
                            EditSettings dialog = form as EditSettings;
                            if (dialog != null && dialog.Visible)
                            {
                                // Deutsch, then OK.
                                ((ComboBox)dialog.Controls.Find("languageCombo", true)[0]).SelectedIndex = 2;
                                ((Button)dialog.Controls.Find("button1", true)[0]).PerformClick();
                                settingsDone = true;
                                return;
                            }
                            Start start = form as Start;
                            if (start != null && start.Visible)
                            {
                                string button = settingsDone ? "quitButton" : "settingsButton";
                                if (settingsDone)
                                {
                                    chosen = ProgramSettings.Default.Language;
                                    agent = main.Loc.Language;
                                    newButton = start.Controls.Find("newButton", true)[0].Text;
                                    watcher.Stop();
                                }
                                ((Button)start.Controls.Find(button, true)[0]).PerformClick();
                                return;
                            }
                        }
                    };
                    watcher.Start();
                    Application.Run(main);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            try
            {
                Assert.True(ui.Join(TimeSpan.FromMinutes(2)), "the program did not end after Settings and Exit");
                Assert.Null(failure);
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
