using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common.Helpers;
using RenviRen.MovementOrders;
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

            Consist train = TestStation.Enter7914(sim);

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

        [Fact]
        public void EditingACurrentOrderWithFewerPreparedOrdersOpensThePreparedTab()
        {
            Sim sim = TestStation.LoadHengelo();
            Consist train = TestStation.Enter7914(sim);
            // Two turnarounds the train is to do, and prepared orders of its own: the first alone.
            train.CurrentOrders.AddLast(new TurnaroundOrder(1, -1, train.ID, "", "", -1));
            train.CurrentOrders.AddLast(new TurnaroundOrder(2, 1, train.ID, "", "", -1));
            train.PreparedOrders = new MovementOrderList(train.CurrentOrders);
            train.PreparedOrders.RemoveLast();

            using (MovementOrdersForm form = new MovementOrdersForm(sim, null))
            {
                form.Show();
                ListView trains = (ListView)form.Controls.Find("orderList", true)[0];
                trains.Items.Cast<ListViewItem>().Single(item => item.Tag == train).Selected = true;
                ListView current = (ListView)form.Controls.Find("currentList", true)[0];
                current.Items[current.Items.Count - 1].Selected = true;

                Assert.Null(Record.Exception(() => ((Button)form.Controls.Find("editButton", true)[0]).PerformClick()));
                Assert.Same(form.PreparedTab, ((TabControl)form.Controls.Find("editOrderTabs", true)[0]).SelectedTab);
                Assert.Equal(train.CurrentOrders.Count - 1, train.PreparedOrders.Count);
                form.Disconnect();
            }
        }

        [Fact]
        public void TheUncoupleArrowPointsAtTheCouplerGapWhenTheFormFacesAgainstTheVehicleList()
        {
            Sim sim = TestStation.LoadHengelo();
            Consist train = TestStation.Enter7914(sim);
            // Two units coupled, listed leftwards, the second of half length; the form faces the train's way.
            RollingStockList vehicles = new RollingStockList(train.Vehicles, train.Vehicles, Direction.Left);
            vehicles[1].Length /= 2;

            using (UncoupleSelectionForm form = new UncoupleSelectionForm(sim, train.CurrentDirection, vehicles, 0, train.ID))
            {
                Bitmap picture = (Bitmap)((PictureBox)form.Controls.Find("rightConsistPictureBox", true)[0]).Image;
                // The pale red arrow above the roofs marks the coupling first chosen.
                double middle = Enumerable.Range(0, picture.Width).Where(x => picture.GetPixel(x, 5).ToArgb() == Color.FromArgb(246, 191, 191).ToArgb()).Average();
                Assert.InRange(middle, form.VehicleRectangles[1].Right - 1, form.VehicleRectangles[0].Left + 1);
            }
        }
    }
}
