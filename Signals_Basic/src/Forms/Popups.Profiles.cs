/*
 * A tool window that lists the simulation's consists in a combo box and draws the chosen one's
 * profile onto the picture box at its current speed. The constructor subscribes to spawn, despawn
 * and clock events: spawns and despawns rebuild the list, and each clock tick redraws. Picking an
 * item sets CurrentlyShown, which renders the profile and copies its scales into the two up-down
 * boxes. Editing those boxes writes the scales back to the profile. The subscriptions are removed
 * when the form is disposed.
 */
using System;
using System.Windows.Forms;
using RenviRen.Vehicles;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using OnSpawn = RenviRen.TimeTable.OnSpawn;
using Common.Helpers;

namespace Signals_Basic.Forms {
    public partial class Profiles : Form {
        private Consist currentlyShown;
        private RenviRen.Simulation.Sim simulation;

        private Consist CurrentlyShown {
            get { return currentlyShown; }
            set {
                // Reassigning the same consist does nothing, so a list rebuild that reselects it
                // does not redraw. A null selection returns early and leaves the last drawing on
                // the canvas.
                if(currentlyShown != value) {
                    currentlyShown = value;
                    if(currentlyShown == null) return;
                    currentlyShown.Profile.Render(canvas, (int)currentlyShown.Speed);

                    // The scale must lie in the box's range (0 to 1,000,000 vertical, 0 to
                    // 100,000,000 horizontal) or Value throws. The ValueChanged handler then
                    // writes the same value back to the new consist.
                    vertUpDown.Value = Convert.ToDecimal(currentlyShown.Profile.VertScale);
                    horzUpDown.Value = Convert.ToDecimal(currentlyShown.Profile.HorzScale);
                }
            }
        }

        public Profiles(RenviRen.Simulation.Sim simulation) {
            InitializeComponent();
            this.simulation = simulation;

            simulation.schedule.OnSpawn += new OnSpawn(schedule_OnSpawn);
            simulation.OnDeSpawn += new OnDespawn(simulation_OnDeSpawn);
            simulation.timer.onTimeChange += new TimeChange(timer_onTimeChange);
            this.Disposed += new EventHandler(Profiles_Disposed);

            GenerateList();
        }

        private void Profiles_Disposed(object sender, EventArgs e) {
            // New delegate instances still unsubscribe, because delegates compare equal by target
            // and method.
            simulation.schedule.OnSpawn -= new OnSpawn(schedule_OnSpawn);
            simulation.OnDeSpawn -= new OnDespawn(simulation_OnDeSpawn);
            simulation.timer.onTimeChange -= new TimeChange(timer_onTimeChange);
        }

        void timer_onTimeChange(object sender, TimeChangeEventArgs e) {
            // Any exception from a redraw is swallowed, so one bad tick cannot break the clock
            // event.
            try {
                if(CurrentlyShown != null) CurrentlyShown.Profile.Render(canvas, (int)CurrentlyShown.Speed);
            } catch {
            }
        }

        private void GenerateList() {
            // The selection is saved before Clear, because clearing drops the combo box's
            // selection.
            Consist shown = CurrentlyShown;
            consists.Items.Clear();
            // ToArray iterates a snapshot of the consist list.
            foreach(Consist consist in simulation.consistList.ToArray()) {
                consists.Items.Add(consist);
            }
            if(shown != null && consists.Items.Contains(shown)) consists.SelectedItem = shown;
        }
        void simulation_OnDeSpawn(Consist consist) {
            GenerateList();
        }
        void schedule_OnSpawn(Consist spawned, DateTime time) {
            GenerateList();
        }

        private void consists_SelectedValueChanged(object sender, EventArgs e) {
            this.CurrentlyShown = (Consist)consists.SelectedItem;
        }
        private void vertUpDown_ValueChanged(object sender, EventArgs e) {
            if(CurrentlyShown == null) return;
            CurrentlyShown.Profile.VertScale = Convert.ToSingle(vertUpDown.Value);
        }
        private void horzUpDown_ValueChanged(object sender, EventArgs e) {
            if(CurrentlyShown == null) return;
            CurrentlyShown.Profile.HorzScale = Convert.ToSingle(horzUpDown.Value);
        }
    }
}
