using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Common.Helpers;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.Simulation;
using Signals_Basic.Forms;
using Xunit;
using Direction = RenviRen.Vehicles.Direction;

namespace Signals.Tests
{
    /// <summary>
    /// The written order for the level crossing, as Main opens it when the dispatcher issues one to
    /// a train: the shipped station's crossing is chosen on the form and OK becomes possible.
    /// </summary>
    public class WrittenOrderTests
    {
        [Fact]
        public void CrossingOrderOffersTheStationsCrossingAndIsValidOnceOneIsChosen()
        {
            Sim sim = TestStation.LoadHengelo();

            using (WrittenOrderWindow window = new WrittenOrderWindow(sim, Direction.Right, WrittenOrderWindow.VisualType.Modern))
            {
                RRCrossingWrittenOrder order = new RRCrossingWrittenOrder("7914", "", sim.ThisBox, sim.timer.Now);
                window.Order = order;
                Button ok = window.Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.OK);
                Assert.False(ok.Enabled);

                ComboBox station = (ComboBox)window.Controls.Find("stationCombo", true)[0];
                Assert.Equal(new object[] { "Enschede" }, station.Items.Cast<object>().ToArray());
                station.SelectedIndex = 0;
                ComboBox crossing = (ComboBox)window.Controls.Find("crossing1Combo", true)[0];
                crossing.SelectedIndex = 1;

                Assert.Equal("Enschede", order.Station);
                Assert.Single(order.Crossings);
                Assert.True(ok.Enabled);
            }

            // The order to pass a signal at danger: the number written on the form names the signal.
            WrittenOrderGermany redSignal = new WrittenOrderGermany(WrittenOrderGermany.OrderType.PassRedSignals, "7914",
                sim.timer.Now, sim.ThisBox, "A", "B");
            using (WrittenOrderWindowGermany window = new WrittenOrderWindowGermany(redSignal, sim))
            {
                window.Show();
                window.Controls.Find("signalBox", true)[0].Text = "102";
                Button ok = window.Controls.OfType<Button>().Single(b => b.Text == "OK");
                Assert.True(ok.Enabled);
                ok.PerformClick();

                Assert.Equal(DialogResult.OK, window.DialogResult);
                Assert.Equal(sim.SignalByName("102"), redSignal.SignalsToPassAtRed.Single());
            }
        }

        /// <summary>An order that already names the station's crossing shows that crossing when opened again, on both forms.</summary>
        [Fact]
        public void CrossingOrderOpenedAgainShowsItsCrossing()
        {
            Sim sim = TestStation.LoadHengelo();
            foreach (WrittenOrderWindow.VisualType type in new[] { WrittenOrderWindow.VisualType.Classic, WrittenOrderWindow.VisualType.Modern })
            {
                RRCrossingWrittenOrder order = new RRCrossingWrittenOrder("7914", "Enschede", sim.ThisBox, sim.timer.Now);
                order.Crossings.Add(sim.CrossingGroupsByStation("Enschede")[0]);
                using (WrittenOrderWindow window = new WrittenOrderWindow(sim, Direction.Right, type))
                {
                    window.Order = order;
                    ComboBox crossing = (ComboBox)window.Controls.Find("crossing1Combo", true)[0];
                    Assert.Equal(1, crossing.SelectedIndex);
                    Assert.Single(order.Crossings);
                }
            }
        }
    }
}
