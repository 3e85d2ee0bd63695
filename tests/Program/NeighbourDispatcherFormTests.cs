using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RenviRen;
using RenviRen.Interlocking;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using Signals_Basic.Forms;
using Xunit;

namespace Signals.Tests
{
    /// <summary>The neighbouring dispatchers' window on the shipped station.</summary>
    public class NeighbourDispatcherFormTests
    {
        /// <summary>A job whose train is not (or no longer) in the simulation still opens its menu.</summary>
        [Fact]
        public void JobWithoutATrainOpensItsMenu()
        {
            Sim sim = TestStation.LoadHengelo();
            AIDispatcher neighbour = sim.Neighbours[0];
            Route route = sim.routeList.AsArray().Cast<Route>().First();
            neighbour.ToDoList.Add(new AI_RouteAction(neighbour, route.StartSignal, route.EndButtonForRoute, route.LastTrack,
                "", 0, Signal.AutoHandler.HandleType.NoCall));

            using (NeighbourDispatcherForm form = new NeighbourDispatcherForm(sim))
            {
                form.Show();
                ListView jobs = (ListView)form.Controls.Find("dispatcherList", true)[0];
                ((Button)form.Controls.Find(neighbour.Name, true)[0]).PerformClick();
                jobs.Items[0].Selected = true;

                jobs.ContextMenuStrip.Show(jobs, Point.Empty);
                Assert.Contains(jobs.ContextMenuStrip.Items.Cast<ToolStripItem>(), item => item.Text == "Cancel");
                jobs.ContextMenuStrip.Close();
                form.Disconnect();
            }
        }

        /// <summary>Hold Back holds an entered train back at the gateway without stopping it.</summary>
        [Fact]
        public void HoldBackHoldsTheTrainBackWithoutStoppingIt()
        {
            OnTrainJobMenu((neighbour, train) => { }, (neighbour, train, entries) =>
            {
                entries.Single(item => item.Text == "Hold Back").PerformClick();
                Assert.Contains(train.ID, neighbour.TrainsToBeHeldBack);
                Assert.DoesNotContain(train.ID, neighbour.TrainsToBeStopped);
            });
        }

        /// <summary>A train already held back is offered Continue, not Hold Back, and can still be held.</summary>
        [Fact]
        public void HeldBackTrainIsOfferedContinue()
        {
            OnTrainJobMenu((neighbour, train) => neighbour.AddHeldBackTrain(train.ID), (neighbour, train, entries) =>
            {
                string[] texts = entries.Select(item => item.Text).ToArray();
                Assert.Contains("Continue", texts);
                Assert.Contains("Hold", texts);
                Assert.DoesNotContain("Hold Back", texts);
            });
        }

        /// <summary>
        /// Runs the shipped station until train 7914 has entered, gives the first neighbour a job
        /// for it, readies the train with prepare, and hands the entries of that job's menu to check.
        /// </summary>
        private static void OnTrainJobMenu(Action<AIDispatcher, Consist> prepare, Action<AIDispatcher, Consist, ToolStripItem[]> check)
        {
            Sim sim = TestStation.LoadHengelo();
            Consist train = TestStation.Enter7914(sim);
            AIDispatcher neighbour = sim.Neighbours[0];
            Route route = sim.routeList.AsArray().Cast<Route>().First();
            AI_RouteAction job = new AI_RouteAction(neighbour, route.StartSignal, route.EndButtonForRoute, route.LastTrack,
                train.Guid, 0, Signal.AutoHandler.HandleType.NoCall);
            neighbour.ToDoList.Add(job);
            prepare(neighbour, train);

            using (NeighbourDispatcherForm form = new NeighbourDispatcherForm(sim))
            {
                form.Show();
                ListView jobs = (ListView)form.Controls.Find("dispatcherList", true)[0];
                ((Button)form.Controls.Find(neighbour.Name, true)[0]).PerformClick();
                jobs.Items.Cast<ListViewItem>().Single(item => item.Tag == job).Selected = true;

                jobs.ContextMenuStrip.Show(jobs, Point.Empty);
                check(neighbour, train, jobs.ContextMenuStrip.Items.Cast<ToolStripItem>().ToArray());
                jobs.ContextMenuStrip.Close();
                form.Disconnect();
            }
        }
    }
}
