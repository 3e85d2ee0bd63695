using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RenviRen.Simulation;
using Signals_Basic;
using Signals_Basic.Forms;
using Xunit;
using ProgramSettings = Signals_Basic.Properties.Settings;

namespace Signals.Tests
{
    /// <summary>
    /// The break dialog answers with the button the player chose: Hold It leaves the meter as it
    /// is (No), and is not taken for an accident (Cancel). A player who leaves the game alone gets
    /// the idle pause.
    /// </summary>
    public class BreakTests
    {
        [Fact]
        public void HoldItAnswersNo()
        {
            using (BreakTimerForm form = new BreakTimerForm(TimeSpan.FromMinutes(5), false))
            {
                form.Shown += delegate { ((Button)form.Controls.Find("holdItButton", true)[0]).PerformClick(); };
                Assert.Equal(DialogResult.No, form.ShowDialog());
            }
        }

        [Fact]
        public void IdlePauseComesThoughTrainsEnterMeanwhile()
        {
            FieldInfo simField = typeof(Main).GetField("sim", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo lastInput = typeof(Main).GetField("TimeSinceUserInput", BindingFlags.NonPublic | BindingFlags.Instance);
            bool before = ProgramSettings.Default.PauseWhenInactiveExpert;
            bool idle = false, selfPaused = false, closing = false;
            int ticks = 0;
            ProgramSettings.Default.PauseWhenInactiveExpert = true;
            try
            {
                ProgramWindow.Run("the program did not end", (main, open) =>
                {
                    Start start = open.OfType<Start>().FirstOrDefault(f => f.Visible);
                    if (start != null && !idle)
                    {
                        ((Button)start.Controls.Find("newButton", true)[0]).PerformClick();
                        return false;
                    }
                    ExitConfirmForm confirm = open.OfType<ExitConfirmForm>().FirstOrDefault(f => f.Visible);
                    if (confirm != null)
                    {
                        confirm.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Quit").PerformClick();
                        return true;
                    }
                    Sim sim = (Sim)simField.GetValue(main);
                    if (sim != null && !idle && !sim.timer.Paused && !open.Any(f => f is WaitForm))
                    {
                        // No input for sixteen minutes while the game runs them: its first trains
                        // enter and build their paths.
                        idle = true;
                        lastInput.SetValue(main, DateTime.Now.AddMinutes(-16));
                        for (int step = 0; step < 1920; step++)
                        {
                            sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                            sim.Update();
                        }
                    }
                    else if (idle && !closing)
                    {
                        // The idle time is checked every 200 ms: the pause is looked for in the next
                        // two seconds, then the program quits.
                        selfPaused = main.IsSelfPaused;
                        closing = selfPaused || ++ticks == 10;
                        if (closing) main.BeginInvoke((Action)(() => main.Close()));
                    }
                    return false;
                });
                Assert.True(selfPaused);
            }
            finally
            {
                ProgramSettings.Default.PauseWhenInactiveExpert = before;
                ProgramSettings.Default.Save();
            }
        }
    }
}
