using RenviRen.Infrastructure.Crossings;
using RenviRen.Simulation;
using Signals_Basic.Forms;
using Xunit;

namespace Signals.Tests
{
    /// <summary>The crossings' overview on the shipped station.</summary>
    public class CrossingOverviewTests
    {
        /// <summary>A crossing that starts to close shows the closing icon in its row.</summary>
        [Fact]
        public void ClosingCrossingShowsTheClosingIcon()
        {
            Sim sim = TestStation.LoadHengelo();
            RRCrossingGroup group = sim.crossingGroups[0];
            using (CrossingOverview form = new CrossingOverview(null, sim))
            {
                group.Close();
                Assert.Equal(RRCrossingGroup.RRCrossingMode.Closing, group.Status);
                System.Windows.Forms.ListViewItem row = form.Index[group];
                Assert.Equal("crossing_ui_closing.png", row.ListView.SmallImageList.Images.Keys[row.ImageIndex]);
                form.Disconnect();
            }
        }
    }
}
