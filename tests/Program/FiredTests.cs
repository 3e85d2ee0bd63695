using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Common.MajorFeedback;
using RenviRen.Simulation;
using Signals_Basic;
using Signals_Basic.Forms;
using Xunit;

namespace Signals.Tests
{
    /// <summary>
    /// Fired: a severe end of the running game shows its feedback window, and its button ends the game.
    /// </summary>
    public class FiredTests
    {
        [Fact]
        public void FiredShowsTheFeedbackWindowAndItsButtonEndsTheGame()
        {
            FieldInfo simField = typeof(Main).GetField("sim", BindingFlags.NonPublic | BindingFlags.Instance);
            string shown = null;
            bool ended = false;
            Exception failure = null;

            Thread ui = new Thread(() =>
            {
                try
                {
                    Main main = new Main();
                    bool fired = false;
                    System.Windows.Forms.Timer watcher = new System.Windows.Forms.Timer();
                    watcher.Interval = 200;
                    watcher.Tick += delegate
                    {
                        Form[] open = Application.OpenForms.Cast<Form>().ToArray();
                        foreach (Form form in open)
                        {
                            FirstStartForm welcome = form as FirstStartForm;
                            if (welcome != null)
                            {
                                ((Button)welcome.AcceptButton).PerformClick();
                                return;
                            }
                            Start start = form as Start;
                            if (start != null && start.Visible && !fired)
                            {
                                ((Button)start.Controls.Find("newButton", true)[0]).PerformClick();
                                return;
                            }
                            FeedbackWindow feedback = form as FeedbackWindow;
                            if (feedback != null && feedback.Visible)
                            {
                                shown = feedback.Text;
                                ((Button)feedback.AcceptButton).PerformClick();
                                return;
                            }
                        }
                        Sim sim = (Sim)simField.GetValue(main);
                        // Once New has finished loading (no wait form left), the game fires the player.
                        if (sim != null && !fired && !sim.timer.Paused && !open.Any(f => f is WaitForm))
                        {
                            fired = true;
                            typeof(Sim).GetMethod("EndSevere", BindingFlags.NonPublic | BindingFlags.Instance)
                                .Invoke(sim, new object[] { "Oh No!", "OK", "You're FIRED!" });
                        }
                        else if (sim == null && shown != null)
                        {
                            ended = true;
                            watcher.Stop();
                            main.Close();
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
            Assert.True(ui.Join(TimeSpan.FromMinutes(2)), "the program did not end");
            Assert.Null(failure);
            Assert.Equal("Oh No!", shown);
            Assert.True(ended);
        }
    }
}
