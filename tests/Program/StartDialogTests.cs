using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Signals_Basic;
using Xunit;

namespace Signals.Tests
{
    /// <summary>
    /// The program's start: the real main form, run as Program.Main runs it, opens its Start
    /// dialog; the dialog's Exit ends the program.
    /// </summary>
    public class StartDialogTests
    {
        [Fact]
        public void StartDialogOffersItsChoicesAndExitEndsTheProgram()
        {
            Dictionary<string, string> buttons = new Dictionary<string, string>();
            Start.StartDialogResult? result = null;
            Exception failure = null;

            Thread ui = new Thread(() =>
            {
                try
                {
                    System.Windows.Forms.Timer watcher = new System.Windows.Forms.Timer();
                    watcher.Interval = 200;
                    watcher.Tick += delegate
                    {
                        foreach (Form form in Application.OpenForms)
                        {
                            // A first start shows the welcome form before the start screen.
                            FirstStartForm welcome = form as FirstStartForm;
                            if (welcome != null)
                            {
                                ((Button)welcome.AcceptButton).PerformClick();
                                return;
                            }
                            Start start = form as Start;
                            if (start != null && start.Visible && buttons.Count == 0)
                            {
                                foreach (string name in new[] { "newButton", "loadButton", "scenarioButton", "settingsButton", "cancel", "quitButton" })
                                {
                                    Control[] found = start.Controls.Find(name, true);
                                    buttons[name] = found.Length == 1 && found[0].Visible ? found[0].Text : null;
                                }
                                start.FormClosed += delegate { result = start.Result; };
                                ((Button)start.Controls.Find("quitButton", true)[0]).PerformClick();
                                watcher.Stop();
                                return;
                            }
                        }
                    };
                    watcher.Start();
                    Application.Run(new Main());
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromMinutes(2)), "the program did not end after Exit");
            Assert.Null(failure);

            Assert.Equal("New", buttons["newButton"]);
            Assert.Equal("Load", buttons["loadButton"]);
            Assert.Equal("Scenario", buttons["scenarioButton"]);
            Assert.Equal("Settings", buttons["settingsButton"]);
            Assert.Equal("Cancel", buttons["cancel"]);
            Assert.Equal("Exit", buttons["quitButton"]);
            Assert.Equal(Start.StartDialogResult.Exit, result);
        }
    }
}
