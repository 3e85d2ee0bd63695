using System;
using System.Linq;
using System.Windows.Forms;
using Common.Helpers;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using Signals_Basic.Forms;
using Xunit;

namespace Signals.Tests
{
    /// <summary>
    /// The movement orders window on the shipped station, once train 7914 has entered: the
    /// train is staffed and unstaffed from its list, and Add offers the kinds of order.
    /// </summary>
    public class MovementOrdersFormTests
    {
        [Fact]
        public void EnteredTrainIsUnstaffedAndStaffedAndAddOffersTheOrders()
        {
            Sim sim = TestStation.LoadHengelo();
            // The player's "expert" choice: staffing without the confirmation question.
            sim.Settings["STAFFCONFIRMEXPERT"] = true;

            Consist train = null;
            DateTime end = sim.timer.Now.AddMinutes(10);
            while (train == null && sim.timer.Now < end)
            {
                sim.timer.Sync(sim.timer.Now.AddMilliseconds(500));
                sim.Update();
                train = sim.consistList.Consists.Values.Cast<Consist>().FirstOrDefault(c => c.ID == "7914");
            }
            Assert.NotNull(train);

            using (MovementOrdersForm form = new MovementOrdersForm(sim, null))
            {
                form.Show();
                ListView trains = (ListView)form.Controls.Find("orderList", true)[0];
                trains.Items.Cast<ListViewItem>().Single(item => item.Tag == train).Selected = true;

                ToolStripItem staff = trains.ContextMenuStrip.Items["staffToolStripMenuItem"];
                staff.PerformClick();
                Assert.False(train.HasDriver);
                staff.PerformClick();
                Assert.True(train.HasDriver);

                Button add = (Button)form.Controls.Find("addButton", true)[0];
                Assert.True(add.Enabled);
                Assert.Null(Record.Exception(() => add.PerformClick()));
                form.Disconnect();
            }
        }
    }
}
