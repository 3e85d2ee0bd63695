/*
 * Registers Spawn as the simulation's spawnDelegate and prefills the ID with a fresh GUID in
 * 32-hex-digit N format, selected for overwriting. Select Spawn Track turns on
 * simulation.Selecting and only hides the form; Done turns it off, then closes and disposes the
 * form.
 */
using System;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.Infrastructure;

namespace Signals_Basic
{
    public partial class SpawnConsist : Form
    {
        private Sim simulation;
        public SpawnConsist(Sim simulation)
        {
            InitializeComponent();
            this.simulation = simulation;
            this.simulation.spawnDelegate = Spawn;
            IDBox.Text = Guid.NewGuid().ToString("N");
            IDBox.SelectAll();
        }

        public void Spawn(Track track)
        {
            
        }

        private void button1_Click(object sender, EventArgs e)
        {
            simulation.Selecting = true;
            this.Hide();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            simulation.Selecting = false;
            this.Close();
            this.Dispose();
        }
    }
}
