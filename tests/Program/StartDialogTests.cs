using System;
using System.Collections.Generic;
using System.Linq;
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
            ProgramWindow.Run("the program did not end after Exit", (main, open) =>
            {
                Start start = open.OfType<Start>().FirstOrDefault(f => f.Visible);
                if (start == null) return false;
                foreach (string name in new[] { "newButton", "loadButton", "scenarioButton", "settingsButton", "cancel", "quitButton" })
                {
                    Control[] found = start.Controls.Find(name, true);
                    buttons[name] = found.Length == 1 && found[0].Visible ? found[0].Text : null;
                }
                start.FormClosed += delegate { result = start.Result; };
                ((Button)start.Controls.Find("quitButton", true)[0]).PerformClick();
                return true;
            });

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
