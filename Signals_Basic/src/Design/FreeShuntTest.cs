using System;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Simulation;

namespace Signals_Basic.Design
{
    /// <summary>
    /// Test window for free shunting: lists the regions of the simulation and shows the state of
    /// the one selected.
    /// </summary>
    public class FreeShuntTest : Form
    {
        public FreeShuntTest(Sim simulation)
        {
            Text = "Free shunting";
            ClientSize = new Size(500, 400);
            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            Controls.Add(grid);
            ListBox regions = new ListBox();
            regions.Dock = DockStyle.Left;
            regions.Width = 160;
            foreach (FreeShuntingRegion region in simulation.FreeShuntRegions)
            {
                regions.Items.Add(region);
            }
            regions.SelectedIndexChanged += delegate (object sender, EventArgs e) { grid.SelectedObject = regions.SelectedItem; };
            Controls.Add(regions);
        }
    }
}
