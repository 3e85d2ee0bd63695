/*
 * Shows a tool window with one tab per power cycle manager of the given simulation, each tab
 * filled by a TechnicianCommControl built from that manager and the simulation. When the
 * remember-workspace setting is on, the window's location and size are restored from settings at
 * construction and written back whenever it closes. A close by the user only hides the window, so
 * its tabs stay built and it can be shown again.
 */
using System.Windows.Forms;
using Common.Helpers;
using Signals_Basic.Properties;
using RenviRen.GamePlay;
using RenviRen.Simulation;

namespace Signals_Basic.Forms
{
    public partial class TechnicianCommForm : Form
    {
        Sim simulation;
        Main parentForm;

        public Sim Simulation
        {
            get { return simulation; }
            set { simulation = value; }
        }

        /// <summary>
        /// Defines the form showing one technician comms tab per power cycle manager.
        /// </summary>
        public TechnicianCommForm(Sim simulation, Main parent)
        {
            InitializeComponent();

            this.Simulation = simulation;
            parentForm = parent;

            // Each saved value is checked on its own, so a valid location can be restored even
            // when the saved size is not valid.
            if (Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Settings.Default.TechnicianTalkLocation))
                {
                    this.Location = Settings.Default.TechnicianTalkLocation;
                }

                if (Is.Valid(Settings.Default.TechnicianTalkSize))
                {
                    this.Size = Settings.Default.TechnicianTalkSize;
                }
            }

            // With a null manager list the form still opens, just with no tabs.
            if (simulation.powerCycleManagers != null)
            {
                foreach (PowerCycleManager pcm in simulation.powerCycleManagers)
                {
                    CreateTab(simulation, pcm);
                }
            }
        }

        /// <summary>
        /// Creates a technician comms tab from a given power cycle manager.
        /// </summary>
        private void CreateTab(Sim simulation, PowerCycleManager pcm)
        {
            TabPage tabpage = new TabPage(pcm.FriendlyName);

            TechnicianCommControl tcc = new TechnicianCommControl(simulation, pcm);
            tcc.Parent = tabpage;
            tabpage.Controls.Add(tcc);
            tcc.Dock = DockStyle.Fill;
            
            tabs.TabPages.Add(tabpage);
        }

        private void TechnicianCommForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Location and size are stored before the close is cancelled, so hiding the window
            // also records where it was.
            if (Settings.Default.RememberWorkspace)
            {
                Settings.Default.TechnicianTalkLocation = this.Location;
                Settings.Default.TechnicianTalkSize = this.Size;
            }

            // Other close reasons, such as the application exiting, are not cancelled and the form
            // really closes.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        internal void Disconnect()
        {
        }
    }
}
