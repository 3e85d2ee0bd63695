/*
 * Runs the whole program and steers it from a callback that ProgramWindow.Run calls repeatedly
 * with the main form and the open forms; the run ends when the callback returns true. The callback
 * starts a new game and waits until loading has finished. It then ends the game severely through
 * the simulation's private EndSevere, accepts the feedback window, and closes the main form once
 * the simulation is gone. Local flags carry state between calls, so each step happens once and in
 * order.
 */
using System;
using System.Linq;
using System.Reflection;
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
            // Once fired is set, the start form is not clicked again after the game ends, and
            // EndSevere is not raised a second time.
            bool fired = false;

            ProgramWindow.Run("the program did not end", (main, open) =>
            {
                Start start = open.OfType<Start>().FirstOrDefault(f => f.Visible);
                if (start != null && !fired)
                {
                    ((Button)start.Controls.Find("newButton", true)[0]).PerformClick();
                    return false;
                }
                FeedbackWindow feedback = open.OfType<FeedbackWindow>().FirstOrDefault(f => f.Visible);
                if (feedback != null)
                {
                    shown = feedback.Text;
                    ((Button)feedback.AcceptButton).PerformClick();
                    return false;
                }
                Sim sim = (Sim)simField.GetValue(main);
                // Once New has finished loading (no wait form left), the game fires the player.
                if (sim != null && !fired && !sim.timer.Paused && !open.Any(f => f is WaitForm))
                {
                    fired = true;
                    // The first argument is the title the test later expects as the feedback
                    // window's text.
                    typeof(Sim).GetMethod("EndSevere", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(sim, new object[] { "Oh No!", "OK", "You're FIRED!" });
                }
                else if (sim == null && shown != null)
                {
                    // A null sim after the feedback was shown means the accept button ended the
                    // game.
                    ended = true;
                    main.Close();
                    return true;
                }
                return false;
            });
            Assert.Equal("Oh No!", shown);
            Assert.True(ended);
        }
    }
}
