/*
 * Shows the timetable of one train: the user types a train ID, and the form looks it up first
 * among running consists, then among unspawned scheduled trains, then in the reference schedule,
 * and fills planned and actual stops plus the header labels. While a running consist is shown, the
 * form listens to that consist's stop/start event and to the consist list's platform-visit event
 * so it can redraw. If a character is appended more than WAIT_TIME seconds after the last match,
 * the search text restarts with just that character. A user close only hides the form, and the
 * consist button passes the shown train to the parent's consist viewer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;
using RenviRen;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using RenviRen.Vehicles;
using Signals_Basic.Properties;

namespace Signals_Basic.Forms{
    public partial class TimeTableViewerForm : Form{
        /// <summary>
        /// Shown in the planned time columns when a stop has no time, marked by DateTime.MaxValue.
        /// </summary>
        private const string DEFAULT_TIME = "--:--";
        /// <summary>
        /// Placeholder in the actual columns for stops the train has not visited yet.
        /// </summary>
        private const string EMPTY_TIME = "  .  ";
        private const int WAIT_TIME = 5;        //this time has to pass before TTV accepts input WAIT_TIME=Seconds
        /// <summary>
        /// ID of the last train that matched; RefreshTrain compares its length with the box text to
        /// tell whether the user appended characters.
        /// </summary>
        public string LastValidEntryText { get; set; }
        /// <summary>
        /// Time of the last match; MaxValue means no timed match, and MaxValue is never older than
        /// now minus WAIT_TIME, so the restart check in RefreshTrain stays off.
        /// </summary>
        private DateTime LastValidEntry = DateTime.MaxValue;
        private Sim simulation;
        private Main parent;

        /// <summary>
        /// Monospaced font is applied to every row and sub-item so the time columns line up.
        /// </summary>
        private Font PfDataFont = new Font(FontFamily.GenericMonospace, 10f);

        /// <summary>
        /// The platform-visit subscription made here is removed in TimeTableViewer_FormClosing when
        /// the close is not made by the user.
        /// </summary>
        public TimeTableViewerForm(Sim simulation, Main parent) {
            InitializeComponent();
            this.simulation = simulation;
            this.parent = parent;
            simulation.consistList.onConsistPlatformVisit += consistList_onConsistPlatformVisit;
            Init();
        }

        /// <summary>
        /// Raised for every consist's platform visit; the rows are redrawn only when the visiting
        /// consist is the one whose ID is in the search box.
        /// </summary>
        private void consistList_onConsistPlatformVisit(Consist consist) {
            Consist train = simulation.consistList.WithTrainID(findTrain.Text);
            if (train == consist)
                RefreshTrain();
        }

        /// <summary>
        /// Setting a different ID already runs RefreshTrain through TextChanged; the explicit call
        /// also refreshes when the ID is null, empty or unchanged.
        /// </summary>
        public void ShowWithTrainID(string trainID) {
            if (!string.IsNullOrEmpty(trainID))
                findTrain.Text = trainID;
            RefreshTrain();
            Show();
            this.BringToFront();
        }


        private void Init() {
            ClearDataItems();
        }

        /// <summary>
        /// Lookup order matters: a running consist wins over an unspawned schedule entry, which
        /// wins over a reference entry; the box turns green for a live train, blue for a schedule
        /// entry and yellow for no match.
        /// </summary>
        private void RefreshTrain() {
            Consist train = null;
            TimeTableItem refTrain = null;
            ClearDataItems();
            DateTime waitRefreshwindow = DateTime.Now.AddSeconds(-WAIT_TIME);
            // Example: last match at 12:00:00, refresh at 12:00:07, so the window edge is 12:00:02
            // and the match counts as old; if "ICE5" had matched and "7" is typed, the box becomes
            // just "7".
            if (LastValidEntry < waitRefreshwindow) { //if LastValidEntry is older than 5 seconds, start a new entry with the last typed character.
                if (findTrain.Text.Length > LastValidEntryText.Length) {
                    // Only an append at the caret's end position triggers the restart; edits in
                    // the middle keep the full text.
                    if (findTrain.SelectionStart == findTrain.TextLength) {
                        // Set before the text change so the nested refresh started by it skips
                        // this block.
                        LastValidEntry = DateTime.MaxValue;

                        findTrain.TextAlignChanged -= findTrain_TextChanged; // Deaktiviert, da zwar alle Züge angezeigt werden, aber Eingabe direkt wieder auf null gesetzt wird.
                        // Assigning Text raises TextChanged, which runs RefreshTrain again nested
                        // with the one-character text before this pass continues.
                        findTrain.Text = findTrain.Text.Substring(findTrain.Text.Length - 1, 1);
                        // Caret goes after the kept character so further typing appends to it.
                        findTrain.SelectionStart = 1;
                        findTrain.TextAlignChanged += findTrain_TextChanged;      // Aktiviert
                    }
                }
            }

            // A running consist is subscribed to before filling, and CurrentReferenceTrain is
            // cleared so viewConsistButton_Click uses the consist.
            if (TrainExists(findTrain.Text, ref train)) {
                SubscribeToTrain(train);
                CurrentReferenceTrain = null;
                FillDataForTrain(train);
                findTrain.BackColor = Color.LightGreen;
                // Starts the WAIT_TIME window from this match.
                LastValidEntry = DateTime.Now;
                LastValidEntryText = train.ID;
                viewConsistButton.Enabled = true;
            } else if (FutureTrainExists(findTrain.Text, ref refTrain)) {
                FillDataForRefTrain(refTrain);
                CurrentReferenceTrain = refTrain;
                if (CurrentTrain != null) {
                    CurrentTrain.onStopOrStart -= CurrentTrain_onStopOrStart;
                    CurrentTrain = null;
                }
                findTrain.BackColor = Color.LightBlue;
                LastValidEntry = DateTime.Now;
                LastValidEntryText = refTrain.Train_ID;
                viewConsistButton.Enabled = true;
            } else if (ReferenceTrainExists(findTrain.Text, ref refTrain)) {
                FillDataForRefTrain(refTrain);
                CurrentReferenceTrain = refTrain;
                if (CurrentTrain != null) {
                    CurrentTrain.onStopOrStart -= CurrentTrain_onStopOrStart;
                    CurrentTrain = null;
                }
                findTrain.BackColor = Color.LightBlue;
                LastValidEntry = DateTime.Now;
                LastValidEntryText = refTrain.Train_ID;
                viewConsistButton.Enabled = true;
            } else {
                if (CurrentTrain != null) {
                    CurrentTrain.onStopOrStart -= CurrentTrain_onStopOrStart;
                    CurrentTrain = null;
                    findTrain.BackColor = Color.LightGreen;
                }
                CurrentReferenceTrain = null;
                ClearDataItems();
                findTrain.BackColor = Color.Yellow;
                LastValidEntry = DateTime.MaxValue;
                viewConsistButton.Enabled = false;
            }
        }

        private void findTrain_TextChanged(object sender, EventArgs e) {
            RefreshTrain();
        }

        /// <summary>
        /// Builds one row per planned stop, paired by index with PlatformStopsActual; with 4
        /// planned and 2 actual stops, rows 0 and 1 get actual data and rows 2 and 3 only planned
        /// columns, and with no actual stops at all no rows are added.
        /// </summary>
        private void FillDataForTrain(Consist train) {
            for (int i = 0; i < train.PlatformStops.Count; i++) {
                bool isHaeltAn = false;
                bool isVisited = false;
                // A row is marked as the current stop when its station equals the station of the
                // platform under the train's last On entry.
                if (train.On.Last.HasPlatform && train.On.Last.Platform.Station == train.PlatformStops[i].Platform.Station)
                    isHaeltAn = true;
                if (train.PlatformStopsActual.Count > 0) {
                    if (train.PlatformStopsActual.Count > i) {
                        if (train.PlatformStopsActual[i].Visited) {
                            isVisited = true;
                        }
                        AddItemToTable(train.PlatformStops[i], train.PlatformStopsActual[i], isVisited, isHaeltAn);
                    } else {
                        AddItemToTable(train.PlatformStops[i], null, isVisited, isHaeltAn);
                    }
                }
            }
            trainInstructionsLabel.Text = train.TrainInstructions;
            maxSpeedLabel.Text = train.MaxTechAllowed + " km/h";
            currentLocationLabel.Text = train.LastUILocation;
            startNXLabel.Text = train.StartNX;
            endNXLabel.Text = train.EndNX;
        }

        /// <summary>
        /// Reference entries have no live state, so every row gets only planned columns and the
        /// speed and location labels show placeholders.
        /// </summary>
        private void FillDataForRefTrain(TimeTableItem refTrain) {
            for (int i = 0; i < refTrain.PlatformStops.Count; i++) {
                AddItemToTable(refTrain.PlatformStops[i],null, false, false);
            }
            trainInstructionsLabel.Text = refTrain.TrainInstructions;
            maxSpeedLabel.Text = "--- km/h";
            currentLocationLabel.Text = "---";
            startNXLabel.Text = refTrain.Start_NX;
            endNXLabel.Text = refTrain.End_NX;
        }

        /// <summary>
        /// After RefreshTrain at most one of CurrentReferenceTrain and CurrentTrain is non-null;
        /// viewConsistButton_Click checks CurrentTrain first.
        /// </summary>
        public TimeTableItem CurrentReferenceTrain { get; set; }
        public Consist CurrentTrain { get; set; }

        /// <summary>
        /// Handlers are swapped only when a different consist is chosen, so refreshing the same
        /// train does not stack duplicate onStopOrStart handlers.
        /// </summary>
        private void SubscribeToTrain(Consist train) {
            if (CurrentTrain != train) {
                if (CurrentTrain != null)
                    CurrentTrain.onStopOrStart -= CurrentTrain_onStopOrStart;
                CurrentTrain = train;
                CurrentTrain.onStopOrStart += CurrentTrain_onStopOrStart;
            }
        }

        /// <summary>
        /// Redraws from the consist passed by the event, which is the one SubscribeToTrain attached
        /// to.
        /// </summary>
        private void CurrentTrain_onStopOrStart(Consist train) {
            ClearDataItems();
            FillDataForTrain(train);
        }

        /// <summary>
        /// Empties the list and every value label; each refresh starts here so rows from the
        /// previous train never remain.
        /// </summary>
        private void ClearDataItems() {
            PfData.Items.Clear();
            trainInstructionsLabel.Text = "";
            maxSpeedLabel.Text = "";
            currentLocationLabel.Text = "";
            startNXLabel.Text = "";
            endNXLabel.Text = "";
        }


        /// <summary>
        /// A null or empty ID returns false without a lookup and leaves train unchanged.
        /// </summary>
        private bool TrainExists(string trainID, ref Consist train) {
            bool retValue = false;
            if (!string.IsNullOrEmpty(trainID)) {
                train = simulation.consistList.WithTrainID(trainID);
                if (train != null)
                    retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Takes the first unspawned entry whose Train_ID matches exactly; the result relies on
        /// refTrain being null on entry, which RefreshTrain ensures.
        /// </summary>
        private bool FutureTrainExists(string trainID, ref TimeTableItem refTrain) {
            bool retValue = false;
            Schedule schedule = simulation.schedule;
            List<TimeTableItem> unspwaned = schedule.GetUnspawned(90, Settings.Default.MinCheatWindowTrainsExpert);

            foreach (TimeTableItem tti in unspwaned) {
                if (tti.Train_ID == trainID) {
                    refTrain = tti;
                    break;
                }
            }

            if (refTrain != null) {
                retValue = true;
            }
            return retValue;
        }
        /// <summary>
        /// The result is decided solely by whether FindInReference returns an entry.
        /// </summary>
        private bool ReferenceTrainExists(string trainID, ref TimeTableItem refTrain) {
            bool retValue = false;
            Schedule schedule = simulation.schedule;

            refTrain = schedule.FindInReference(trainID);
            if (refTrain != null)
                retValue = true;

            return retValue;
        }


        /// <summary>
        /// Row colour is gold at the current stop, mint for a visited stop and lemon otherwise;
        /// columns are station, planned arrive, depart and UIInfo, then four actual columns only
        /// when ActualStop is given.
        /// </summary>
        private void AddItemToTable(PlatformItem ScheduledStop, PlatformItem ActualStop, bool isVisited, bool isAtStop) {
            Color rowColor = Color.LemonChiffon;
            if (isAtStop)
                rowColor = Color.Gold;
            else if (isVisited)
                rowColor = Color.MintCream;
            ListViewItem item = new ListViewItem(ScheduledStop.Platform.Station);
            item.ForeColor = Color.Black;
            item.BackColor = rowColor;
            item.Font = PfDataFont;

            // Lets each sub-item keep its own back colour, so single actual cells can be
            // highlighted yellow.
            item.UseItemStyleForSubItems = false;

            if (ScheduledStop.Arrive == DateTime.MaxValue) //wenn kein Ankunftszeit, dann "--:--". 
                item.SubItems.Add(DEFAULT_TIME, Color.Black, rowColor, PfData.Font);
            else
                item.SubItems.Add(DateHelper.FormatTime(ScheduledStop.Arrive), Color.Black, rowColor, PfData.Font);
            
            if (ScheduledStop.Depart == DateTime.MaxValue) //wenn kein Abfahrtzeit, dann "--:--". 
                item.SubItems.Add(DEFAULT_TIME, Color.Black, rowColor, PfData.Font);
            else
                item.SubItems.Add(DateHelper.FormatTime(ScheduledStop.Depart), Color.Black, rowColor, PfData.Font);
            
            item.SubItems.Add(ScheduledStop.UIInfo, Color.Black, rowColor, PfData.Font);

            // Actual columns use yellow for deviations, the row colour at the current stop and
            // default styling otherwise.
            if (ActualStop != null) {
                if (ActualStop.Arrive == DateTime.MaxValue) { //wenn kein Ankunftszeit, dann "-". 
                    if (isAtStop)
                        item.SubItems.Add(@"-", Color.Black, rowColor, PfData.Font);
                    else
                        item.SubItems.Add(@"-");
                } else if (ActualStop.Visited) {
                    // Example: planned 10:15, actual 10:16:30 is later than 10:16 and turns
                    // yellow; an actual 10:16:00 does not.
                    if (ActualStop.Arrive > ScheduledStop.Arrive.AddMinutesSafe(1))
                        item.SubItems.Add(DateHelper.FormatTime(ActualStop.Arrive), Color.Black, Color.Yellow, PfData.Font);
                    else if (isAtStop)
                        item.SubItems.Add(DateHelper.FormatTime(ActualStop.Arrive), Color.Black, rowColor, PfData.Font);
                    else
                        item.SubItems.Add(DateHelper.FormatTime(ActualStop.Arrive));
                } else {
                    item.SubItems.Add(EMPTY_TIME);
                }

                if (ActualStop.Depart == DateTime.MaxValue) { //wenn kein Abfahrtzeit, dann "-". 
                    if (isAtStop)
                        item.SubItems.Add(@"-", Color.Black, rowColor, PfData.Font);
                    else
                        item.SubItems.Add(@"-");
                } else if (ActualStop.Visited) {
                    if (ActualStop.Depart > ScheduledStop.Depart.AddMinutesSafe(1))
                        item.SubItems.Add(DateHelper.FormatTime(ActualStop.Depart), Color.Black, Color.Yellow, PfData.Font);
                    else if (isAtStop)
                        item.SubItems.Add(DateHelper.FormatTime(ActualStop.Depart), Color.Black, rowColor, PfData.Font);
                    else
                        item.SubItems.Add(DateHelper.FormatTime(ActualStop.Depart));
                } else {
                    item.SubItems.Add(EMPTY_TIME);
                }

                if (ActualStop.Visited) {
                    // A track that differs from the planned UIInfo is highlighted yellow.
                    if (ActualStop.UIInfo != ScheduledStop.UIInfo)
                        item.SubItems.Add(ActualStop.UIInfo, Color.Black, Color.Yellow, PfData.Font);
                    else if (isAtStop)
                        item.SubItems.Add(ActualStop.UIInfo, Color.Black, rowColor, PfData.Font);
                    else
                        item.SubItems.Add(ActualStop.UIInfo);
                } else {
                    item.SubItems.Add(EMPTY_TIME);
                }

                if (ActualStop.Visited) {
                    // Delays of 2 or more are highlighted; a delay of 1 keeps the row styling.
                    if (ActualStop.Delay >= 2)
                        item.SubItems.Add(ActualStop.Delay.ToString(), Color.Black, Color.Yellow, PfData.Font);
                    else if (isAtStop)
                        item.SubItems.Add(ActualStop.Delay.ToString(), Color.Black, rowColor, PfData.Font);
                    else
                        item.SubItems.Add(ActualStop.Delay.ToString());
                } else {
                    item.SubItems.Add(EMPTY_TIME);
                }
            }

            // Overrides the PfData.Font passed to each sub-item above with the monospaced font.
            foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                subItem.Font = PfDataFont;
            PfData.Items.Add(item);
        }

        /// <summary>
        /// Hides rather than closes, so subscriptions and the current train stay in place for
        /// ShowWithTrainID.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) {
            this.Hide();
        }

        private void TimeTableViewer_FormClosing(object sender, FormClosingEventArgs e) {
            // A user close is cancelled and turned into a hide so the form can be shown again;
            // other close reasons detach from the consist list so it no longer calls into this
            // form.
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                Hide();
            } else {
                simulation.consistList.onConsistPlatformVisit -= consistList_onConsistPlatformVisit;
            }
        }

        private void findTrain_KeyPress(object sender, KeyPressEventArgs e) {
            
        }

        private void findTrain_KeyDown(object sender, KeyEventArgs e) {
            // Clearing the text runs RefreshTrain through TextChanged, which takes the no-match
            // branch.
            if (e.KeyData == Keys.Escape) {
                findTrain.Text = "";
            }
        }

        /// <summary>
        /// Simulation shortcuts are turned off while typing so keys reach the box; findTrain_Leave
        /// turns them back on.
        /// </summary>
        private void findTrain_Enter(object sender, EventArgs e) {
            if (simulation != null)
                simulation.DisableShortCuts();
            if (findTrain.BackColor == Color.White)
                findTrain.BackColor = Color.Yellow;
        }

        private void findTrain_Leave(object sender, EventArgs e) {
            simulation.EnableShortCuts();
            if (findTrain.BackColor == Color.Yellow)
                findTrain.BackColor = Color.White;
        }

        /// <summary>
        /// Labels and the list also route clicks and focus to the search box through PfData_Click.
        /// </summary>
        private void TimeTableViewer_Activated(object sender, EventArgs e) {
            findTrain.Focus();
        }

        private void PfData_Click(object sender, EventArgs e) {
            findTrain.Focus();
        }


        /// <summary>
        /// A live consist is shown with its actual, planned and history stops; a schedule entry has
        /// its vehicles and physics built here first.
        /// </summary>
        private void viewConsistButton_Click(object sender, EventArgs e) {
            if (CurrentTrain != null) {
                Consist consist = CurrentTrain;
                string trainPath = "";
                if (!string.IsNullOrEmpty(consist.EndNX) && !string.IsNullOrEmpty(consist.StartNX))
                    trainPath = "(" + consist.StartNX + " - " + consist.EndNX + ")";
                parent.ConsistViewer = null;
                parent.ConsistViewer.ShowConsist(consist.ID, trainPath, consist.CurrentDirection, consist.Physics, consist.Vehicles, consist.PlatformStopsActual.ToArray(), consist.PlatformStops.ToArray(), consist.PlatformStopsHistory.ToArray()); 
            } else if (CurrentReferenceTrain != null) {
                TimeTableItem train = CurrentReferenceTrain;
                RenviRen.Infrastructure.Track track = simulation.TrackByDescription(train.EntryPoint);
                // Stays 0 (Left) unless the entry track is unknown or spawns Right.
                RenviRen.Vehicles.Direction trainStartDirection = 0;
                // An unknown entry track falls back to the entry's ExtraOrdinaryDirection.
                if (track == null)
                    trainStartDirection = train.ExtraOrdinaryDirection;
                else if (track.SpawnDirection == RenviRen.Direction.Right)
                    trainStartDirection = RenviRen.Vehicles.Direction.Right;

                RollingStockList vehicles = simulation.schedule.GetVehicles(train, trainStartDirection);
                // Physics start from the train model's consist physics and are then adjusted by
                // Consist.ModifyPhysics for the built vehicles.
                VehiclePhysics physics = new VehiclePhysics(simulation.consistList.ConsistPhysics(train.TrainModel));
                Consist.ModifyPhysics(physics, vehicles);
                string trainPath = "(" + train.Start_NX + " - " + train.End_NX + ")";
                // Planned stops are passed as both actual and planned, with no history, since the
                // train has not run yet.
                parent.ConsistViewer.ShowConsist(train.Train_ID, trainPath, trainStartDirection, physics, vehicles, train.PlatformStops.ToArray(), train.PlatformStops.ToArray(), null);
                parent.ConsistViewer.Show();
                parent.ConsistViewer.BringToFront();
            }
        }
        private void PfData_SelectedIndexChanged(object sender, EventArgs e) {

        }

        private void keepWindowOnTopToolStripMenuItem_Click(object sender, EventArgs e) {

        }
        private void contextMenuStrip_Opening(object sender, CancelEventArgs e) {
            // Cancelling the Opening event stops the menu from being displayed each time it is
            // requested.
            e.Cancel = true;
        }

        private void TimeTableViewerForm_Deactivate(object sender, EventArgs e) {
            
        }

        /// <summary>
        /// When focus leaves with the last matched text still in the box, LastValidEntry is
        /// backdated to the window edge, so the next appended character after returning starts a
        /// new ID at once.
        /// </summary>
        private void TimeTableViewerForm_Leave(object sender, EventArgs e) {
            if (LastValidEntryText == findTrain.Text)
                LastValidEntry = DateTime.Now.AddSeconds(-WAIT_TIME);
            
        }
    }
}
