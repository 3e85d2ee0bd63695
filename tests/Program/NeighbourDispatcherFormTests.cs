using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RenviRen;
using RenviRen.Interlocking;
using RenviRen.Simulation;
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
            // The shipped station is built and loaded, so the form has real neighbours and routes
            // to list.
            Sim sim = TestStation.LoadHengelo();
            AIDispatcher neighbour = sim.Neighbours[0];
            Route route = sim.routeList.AsArray().Cast<Route>().First();
            // The job goes into the neighbour's list before the form opens, so it is there when
            // the neighbour's button is clicked.
            neighbour.ToDoList.Add(new AI_RouteAction(neighbour, route.StartSignal, route.EndButtonForRoute, route.LastTrack,
                "", 0, Signal.AutoHandler.HandleType.NoCall));

            using (NeighbourDispatcherForm form = new NeighbourDispatcherForm(sim))
            {
                form.Show();
                ListView jobs = (ListView)form.Controls.Find("dispatcherList", true)[0];
                ((Button)form.Controls.Find(neighbour.Name, true)[0]).PerformClick();
                // The neighbour's button, clicked just above, fills the list with that neighbour's
                // jobs. The added job is the first item.
                jobs.Items[0].Selected = true;

                // The menu is opened as a right-click would open it. It is then closed so it does
                // not outlive the test.
                jobs.ContextMenuStrip.Show(jobs, Point.Empty);
                Assert.Contains(jobs.ContextMenuStrip.Items.Cast<ToolStripItem>(), item => item.Text == "Cancel");
                jobs.ContextMenuStrip.Close();
                form.Disconnect();
            }
        }
    }
}
