/*
 * Drives the real main form through ProgramWindow.Run, whose watch callback runs on the window
 * thread every 200 ms until it returns true. Each callback looks for the visible Start dialog. The
 * first test records the texts of its buttons, then clicks Exit and expects the dialog's result to
 * be Exit. The second test cancels Start, clicks View > Time with no game loaded, and reads the
 * caption of the modal answer that appears. Both tests write what they see into captured locals on
 * the window thread and assert on them only after Run has joined that thread.
 */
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
                    // A name that matches zero controls or several, or a hidden control, is stored
                    // as null, so the asserts below fail on a comparison instead of throwing here.
                    buttons[name] = found.Length == 1 && found[0].Visible ? found[0].Text : null;
                }
                // Subscribed before the click, so Result is read once Exit has closed the dialog.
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

        [Fact]
        public void ViewTimeWithoutAGameAsksToLoadASimulationFirst()
        {
            string caption = null, expected = null;
            Exception thrown = null;
            bool clicked = false;
            ProgramWindow.Run("the program did not end after View > Time and its answer", (main, open) =>
            {
                Start start = open.OfType<Start>().FirstOrDefault(f => f.Visible);
                if (start != null)
                {
                    ((Button)start.Controls.Find("cancel", true)[0]).PerformClick();
                    return false;
                }
                // With Start gone, the only visible modal form is the answer to View > Time.
                Form answer = open.FirstOrDefault(f => f.Visible && f.Modal);
                if (answer != null)
                {
                    caption = answer.Text;
                    expected = main.Loc.Get(62);
                    answer.Close();
                }
                else if (!clicked)
                {
                    // Clicked after this tick returns, so the next ticks see its answer.
                    clicked = true;
                    ToolStripMenuItem view = (ToolStripMenuItem)((MenuStrip)main.Controls.Find("menuStrip1", true)[0]).Items["viewToolStripMenuItem"];
                    main.BeginInvoke((Action)(() =>
                    {
                        // The exception is kept for the assert after Run, not left to escape on
                        // the window thread.
                        try { view.DropDownItems["timeToolStripMenuItem"].PerformClick(); }
                        catch (Exception e) { thrown = e; }
                    }));
                }
                else if (caption != null || thrown != null)
                {
                    // Closing the main form ends Application.Run, so Run's join returns.
                    main.Close();
                    return true;
                }
                return false;
            });

            Assert.Null(thrown);
            Assert.Equal(expected, caption);
        }
    }
}
