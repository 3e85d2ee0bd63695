using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Signals_Basic;
using Xunit;

namespace Signals.Tests
{
    /// <summary>The program's main form, run as Program.Main runs it, on a window thread of its own.</summary>
    internal static class ProgramWindow
    {
        /// <summary>
        /// Runs the main form until the program ends. Every 200 ms a first start's welcome form is
        /// accepted; otherwise watch gets the main form and the open forms, and returns true once it
        /// has seen enough. The test fails when the program throws or has not ended in two minutes.
        /// </summary>
        internal static void Run(string notEnded, Func<Main, Form[], bool> watch)
        {
            Exception failure = null;
            Thread ui = new Thread(() =>
            {
                try
                {
                    Main main = new Main();
                    System.Windows.Forms.Timer watcher = new System.Windows.Forms.Timer();
                    watcher.Interval = 200;
                    watcher.Tick += delegate
                    {
                        Form[] open = Application.OpenForms.Cast<Form>().ToArray();
                        FirstStartForm welcome = open.OfType<FirstStartForm>().FirstOrDefault();
                        if (welcome != null)
                        {
                            ((Button)welcome.AcceptButton).PerformClick();
                        }
                        else if (watch(main, open))
                        {
                            watcher.Stop();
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
            Assert.True(ui.Join(TimeSpan.FromMinutes(2)), notEnded);
            Assert.Null(failure);
        }
    }
}
