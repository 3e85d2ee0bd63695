using System.Drawing;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.TimeTable;

namespace ProcessPlan
{
    /// <summary>
    /// The process plan: the trains the timetable still brings in the next hours, with their
    /// expected time, number and entry point, refreshed every half minute.
    /// </summary>
    public class ProcessPlanForm : Form
    {
        /// <summary>
        /// The look-ahead window in minutes passed to GetUnspawned: 180 minutes is three hours.
        /// </summary>
        private const int MINUTES_AHEAD = 180;
        private readonly Sim simulation;
        private readonly ListView list = new ListView();
        private readonly Timer refresh = new Timer();

        public ProcessPlanForm(Sim simulation)
        {
            this.simulation = simulation;
            Text = "Process Plan";
            ClientSize = new Size(360, 420);
            list.View = View.Details;
            list.FullRowSelect = true;
            list.Dock = DockStyle.Fill;
            list.Columns.Add("Time", 70);
            list.Columns.Add("Train", 90);
            list.Columns.Add("From", 180);
            Controls.Add(list);
            // 30000 ms is a refill every 30 seconds.
            refresh.Interval = 30000;
            refresh.Tick += delegate { Fill(); };
            refresh.Start();
            // Disposing the timer on close stops Fill from running for a form that is gone.
            FormClosed += delegate { refresh.Dispose(); };
            Fill();
        }

        private void Fill()
        {
            // Repaint is held off until EndUpdate, so the clear and refill show as one change.
            list.BeginUpdate();
            list.Items.Clear();
            foreach (TimeTableItem item in simulation.schedule.GetUnspawned(MINUTES_AHEAD))
            {
                // "HH:mm" is the 24-hour clock, so a quarter past two in the afternoon shows as
                // 14:15.
                ListViewItem row = new ListViewItem(item.ExpectedTime.ToString("HH:mm"));
                row.SubItems.Add(item.Train_ID);
                row.SubItems.Add(simulation.NeighbourName(item.EntryPoint));
                list.Items.Add(row);
            }
            list.EndUpdate();
        }
    }
}
