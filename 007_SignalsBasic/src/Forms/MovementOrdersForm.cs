/*
 * Turns a movement order into a row of editable controls inside orderSentence, one control or
 * label per token of a template string array. Each Show method first builds the combos, buttons
 * and text boxes its order needs, then walks the template: a token is offered to ConvertControl
 * for each control, or checked inline, and converted is passed by ref so that ToLabel, or
 * GetSentenceLabel in ShowSpur, handles only the tokens nothing else took. The handlers shown here
 * keep their state on the controls themselves, in Tag, BackColor, Enabled and DataSource, and each
 * one ends by calling RunValidityCheck. The path button opens a GoToTrackForm dialog, prepared
 * from network stacks and track occupation, and stores the chosen tracks in its Tag. The filter
 * combo refills the combo named TEMPLATE, so that control has to be in orderSentence for filter
 * changes to reach it.
 */
using Common;
using Common.Helpers;
using RenviRen;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Emergencies;
using RenviRen.Infrastructure.Platforms;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using RenviRen.MovementOrders.Track;
using RenviRen.Signal;
using RenviRen.Simulation;
using RenviRen.Simulation.Solutions;
using RenviRen.Time;
using RenviRen.TimeTable;
using RenviRen.Vehicles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Signals_Basic;
using Signals_Basic.Forms;
using Signals_Basic.Properties;
using RenviRen.MovementOrders.Spur;
namespace Signals_Basic.Forms
{
    public partial class MovementOrdersForm : Form
    {

        /// <summary>
        /// The FillTrainIDs
        /// </summary>
        /// <param name="combo">The combo<see cref="ComboBox"/></param>
        /// <param name="consist">The consist<see cref="Consist"/></param>
        /// <param name="startTrack">The startTrack<see cref="Track"/></param>
        /// <param name="endTrack">The endTrack<see cref="Track"/></param>
        /// <param name="currentID">The currentID<see cref="string"/></param>
        private void FillTrainIDs(ref ComboBox combo, Consist consist, Track startTrack, Track endTrack, string currentID)
        {
            // The list is filled only when consist, start track and end track are all set.
            // Otherwise the combo is emptied, given the Control colour and disabled, so an order
            // that is only half specified offers no train numbers.
            if (startTrack != null && endTrack != null && consist != null)
            {
                combo.Enabled = true;
                // The simulation supplies the valid timetable items for this consist and track
                // pair, but only each item's Train_ID string goes into the combo, so the selection
                // below works on those strings.
                var freeIDs = new List<TimeTableItem>(simulation.GetValidTrainNumbers(consist, startTrack, endTrack));
                // Clearing first stops repeated calls from keeping old entries next to the new
                // ones.
                combo.Items.Clear();
                foreach (var item in freeIDs)
                {
                    combo.Items.Add(item.Train_ID);
                }
                // IndexOf returns -1 when currentID is not among the valid numbers, and setting
                // SelectedIndex to -1 leaves the combo with no selection. A null currentID skips
                // the selection step.
                if (currentID != null)
                {
                    combo.SelectedIndex = combo.Items.IndexOf(currentID);
                }

                // The Window colour makes the combo look active again after an earlier call may
                // have greyed it.
                combo.BackColor = SystemColors.Window;
            }
            else
            {
                combo.Items.Clear();
                combo.BackColor = SystemColors.Control;
                combo.Enabled = false;
            }
        }

        /// <summary>
        /// The GetLabel
        /// </summary>
        /// <param name="value">The value<see cref="string"/></param>
        /// <param name="name">The name<see cref="string"/></param>
        /// <param name="hint">The hint<see cref="string"/></param>
        /// <param name="order">The order<see cref="MovementOrder"/></param>
        /// <returns>The <see cref="Label"/></returns>
        private Label GetLabel(string value, string name, string hint, MovementOrder order)
        {
            // Sentence labels use sentenceFont, bottom-left alignment, a 5-pixel top padding and
            // no margin, the same styling ShowUncouple gives its vehicle labels, so text in the
            // row sits level with the taller controls. Tag carries the order so code that gets the
            // label can reach it.
            var res = new Label()
            {
                Name = name,
                Tag = order,
                Font = sentenceFont,
                TextAlign = System.Drawing.ContentAlignment.BottomLeft,
                Padding = new Padding(0, 5, 0, 0),
                Text = value,
                Margin = Padding.Empty,
                AutoSize = true,
            };
            return res;
        }

        /// <summary>
        /// The ShowSpotCarsSpecify
        /// </summary>
        /// <param name="order">The order<see cref="SpotCarsSpecifyOrder"/></param>
        /// <param name="template">The template<see cref="string[]"/></param>
        private void ShowSpotCarsSpecify(SpotCarsSpecifyOrder order, string[] template)
        {
            this.cancelEditingButton.Focus();
            // The station and track combos are built from the order's movement kind and its
            // current station and track. The free-shunt combo also takes FreeShuntRegion and
            // Sequence, so all three start on the order's stored values.
            var stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
            var trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

            var sequenceCombo = CreateFreeShuntCombo(order.MovementKind, order.Station, order.Track, order.FreeShuntRegion, order.Sequence);

            bool converted;

            // For each template token, converted starts false and is passed by ref to every
            // ConvertControl call along with one control and its token name, and ToLabel gets the
            // final flag. The order of tokens in the template therefore sets the order of the row.
            foreach (var item in template)
            {
                converted = false;

                ConvertControl(stationCombo, "STATION", item, ref converted);
                ConvertControl(trackCombo, "TRACK", item, ref converted);
                ConvertControl(sequenceCombo, "SEQUENCE", item, ref converted);
                ToLabel(item, converted);
            }
        }

        /// <summary>
        /// The ShowStableCars
        /// </summary>
        /// <param name="order">The order<see cref="StableCarsOrder"/></param>
        /// <param name="template">The template<see cref="string[]"/></param>
        private void ShowStableCars(StableCarsOrder order, string[] template)
        {
            this.cancelEditingButton.Focus();
            // Built the same way as ShowSpotCarsSpecify: station, track and free-shunt sequence
            // combos fed from the order, then one pass over the template.
            var stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
            var trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

            var sequenceCombo = CreateFreeShuntCombo(order.MovementKind, order.Station, order.Track, order.FreeShuntRegion, order.Sequence);

            bool converted;

            foreach (var item in template)
            {
                converted = false;

                ConvertControl(stationCombo, "STATION", item, ref converted);
                ConvertControl(trackCombo, "TRACK", item, ref converted);
                ConvertControl(sequenceCombo, "SEQUENCE", item, ref converted);
                ToLabel(item, converted);
            }
        }

        /// <summary>
        /// The ShowChangePassengers
        /// </summary>
        /// <param name="order">The order<see cref="ChangePassengers"/></param>
        /// <param name="template">The template<see cref="string[]"/></param>
        private void ShowChangePassengers(ChangePassengers order, string[] template)
        {
            this.cancelEditingButton.Focus();
            var stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
            var trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

            // The action combo is built inline instead of by a Create helper. DropDownList keeps
            // the user to the listed actions, and PassengerActionChanged is attached before the
            // combo is filled.
            var actionCombo = new ComboBox();
            actionCombo.Name = "ACTION";
            actionCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            actionCombo.SelectedValueChanged += new System.EventHandler(PassengerActionChanged);
            actionCombo.Width = 100;

            // FillPassengerActions gets the order's current Action along with the combo to fill.
            FillPassengerActions(actionCombo, order.Action);

            bool converted;

            foreach (var item in template)
            {
                converted = false;

                ConvertControl(stationCombo, "STATION", item, ref converted);
                ConvertControl(trackCombo, "TRACK", item, ref converted);
                ConvertControl(actionCombo, "ACTION", item, ref converted);
                ToLabel(item, converted);
            }
        }

        /// <summary>
        /// The ShowTargetOrder
        /// </summary>
        /// <param name="order">The order<see cref="TargetOrder"/></param>
        /// <param name="template">The template<see cref="string[]"/></param>
        private void ShowTargetOrder(TargetOrder order, string[] template)
        {
            this.cancelEditingButton.Focus();
            // Target orders have only the STATION and PATH tokens as controls. The path is not
            // typed into the row; it is edited through the button, whose Tag holds the chosen
            // track names.
            var stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
            var pathButton = CreatePathButton(order);

            bool converted;

            foreach (var item in template)
            {
                converted = false;

                ConvertControl(stationCombo, "STATION", item, ref converted);
                ConvertControl(pathButton, "PATH", item, ref converted);
                ToLabel(item, converted);
            }
        }

        /// <summary>
        /// The CreatePathButton
        /// </summary>
        /// <param name="order">The order<see cref="TargetOrder"/></param>
        /// <returns>The <see cref="Button"/></returns>
        private Button CreatePathButton(TargetOrder order)
        {
            // The caption is the simulation's pretty-printed form of the target tracks. It falls
            // back to EMPTY_PATH when that text is null or empty, and StringHelper.Shorten limits
            // it to 30 so a long route does not widen the row.
            var path = simulation.PrettyPrintTargetOrderTracks(order.TargetTracks);
            if (string.IsNullOrEmpty(path))
            {
                path = EMPTY_PATH;
            }
            var pathButton = new Button();
            pathButton.Name = "PATH";
            pathButton.BackColor = System.Drawing.SystemColors.Control;
            pathButton.AutoSize = true;
            pathButton.Text = StringHelper.Shorten(path, 30);
            pathButton.UseVisualStyleBackColor = true;
            pathButton.Click += new System.EventHandler(PathButtonClick);
            // Tag gets its own copy of TargetTracks. PathButtonClick reads it as the dialog's
            // preset and replaces it after OK, so choices made in the dialog change the Tag list,
            // not the order's list.
            pathButton.Tag = new List<string>(order.TargetTracks);
            return pathButton;
        }

        /// <summary>
        /// Gets or sets a value indicating whether ShowCurrentOccupation
        /// </summary>
        public bool ShowCurrentOccupation { get => showCurrentOccupation; set => showCurrentOccupation = value; }
        /// <summary>
        /// Gets or sets a value indicating whether ShowOtherOccupations
        /// </summary>
        public bool ShowOtherOccupations { get => showOtherOccupations; set => showOtherOccupations = value; }

        /// <summary>
        /// The PathButtonClick
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void PathButtonClick(object sender, EventArgs e)
        {
            // The preset is whatever list the button holds in Tag, or an empty list if Tag is not
            // a List<string>. Whether the preset is empty decides which tracks are gathered below.
            var button = sender as Button;
            var preset = button.Tag as List<string> ?? new List<string>();
            // The station comes from the text of the STATION control in the same row. With no
            // station text the dialog is not opened and only the validity check runs.
            var stationBox = orderSentence.Controls["STATION"] as ComboBox;
            var stationChoosen = stationBox.Text;

            if (!string.IsNullOrEmpty(stationChoosen))
            {
                // access collects access track names offered to the dialog, trains collects
                // descriptions of the current consist's tracks, and includeTrains maps each listed
                // track to the ID of the consist standing on it.
                List<string> access = new List<string>();
                List<string> trains = new List<string>();
                // Nothing is prepared unless there is a current consist with at least one track in
                // On; otherwise the dialog is skipped. The last track in On is used to find the
                // consist's network stack.
                if (CurrentConsist != null && CurrentConsist.On.Count > 0)
                {
                    var includeTrains = new Dictionary<Track, string>();
                    NetworkStack consistNetworkStack = simulation.GetNetworkStackByTrack(CurrentConsist.On.Last);
                    NetworkStack stationNetworkStack = simulation.GetNetworkStackByArea(simulation.GetstationKey(stationChoosen));
                    // With no preset, what is offered depends on how the consist's stack relates
                    // to the station's. A consist in no stack gets the station's access tracks, a
                    // consist in the same stack gets its own tracks or the track
                    // TrackConnectedToSpawnTrack returns, and a consist in a different stack gets
                    // its own stack's access tracks.
                    if (preset.Count == 0)
                    {
                        if (stationNetworkStack != null)
                        {
                            if (consistNetworkStack == null)
                            {
                                access = stationNetworkStack.AccessTrackNames;
                            }
                            else if (consistNetworkStack == stationNetworkStack)
                            {
                                if (consistNetworkStack.Contains(CurrentConsist.On.Last))
                                {
                                    // Example: a consist on tracks A, B and C, where only B and C
                                    // lie in the stack, adds the descriptions of B and C to trains
                                    // and maps both tracks to the consist's ID. The ContainsKey
                                    // check stops a track listed twice in On from making
                                    // Dictionary.Add throw.
                                    for (int i = 0; i < CurrentConsist.On.Count; i++)
                                    {
                                        if (consistNetworkStack.Contains(CurrentConsist.On[i]))
                                        {
                                            trains.Add(CurrentConsist.On[i].Description);

                                            if (!includeTrains.ContainsKey(CurrentConsist.On[i]))
                                            {
                                                includeTrains.Add(CurrentConsist.On[i], CurrentConsist.ID);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // When the last track is outside the stack, the station stack
                                    // is asked for the track connected to it. A null result adds
                                    // nothing and leaves access empty.
                                    var trackNameToAdd = stationNetworkStack.TrackConnectedToSpawnTrack(CurrentConsist.On.Last);
                                    if (trackNameToAdd != null)
                                    {
                                        access.Add(trackNameToAdd.Description);
                                    }
                                }
                            }
                            else
                            {
                                // When the stacks differ, the consist's stack supplies the access
                                // names, not the station's.
                                access = consistNetworkStack.AccessTrackNames;
                            }
                        }
                    }
                    else
                    {
                        // With a preset path, only the current consist's own tracks are gathered,
                        // and only when the consist and the station share a non-null stack. access
                        // stays empty in this branch.
                        if (consistNetworkStack != null && consistNetworkStack == stationNetworkStack)
                        {
                            for (int i = 0; i < CurrentConsist.On.Count; i++)
                            {
                                if (consistNetworkStack.Contains(CurrentConsist.On[i]))
                                {
                                    trains.Add(CurrentConsist.On[i].Description);

                                    if (!includeTrains.ContainsKey(CurrentConsist.On[i]))
                                    {
                                        includeTrains.Add(CurrentConsist.On[i], CurrentConsist.ID);
                                    }
                                }
                            }
                        }
                    }

                    // Occupied station and access tracks that are not already counted as the
                    // current consist's are listed as occupied by others. This test compares track
                    // descriptions, while includeTrains is keyed by Track objects.
                    List<string> occupiedTrackNames = new List<string>();
                    // A null station stack skips both scans, so only the current consist's data
                    // reaches the dialog.
                    var stationTracks = stationNetworkStack?.Tracks;
                    if (stationTracks != null)
                    foreach (var stationTrack in stationTracks)
                    {
                        if (stationTrack.Track.Occupied)
                        {
                            if (!trains.Contains(stationTrack.Track.Description))
                            {
                                occupiedTrackNames.Add(stationTrack.Track.Description);

                                if (!includeTrains.ContainsKey(stationTrack.Track))
                                {
                                    // consistList is copied with ToArray before searching. The
                                    // first other consist whose On contains the track supplies the
                                    // ID. An occupied track with no such consist still appears in
                                    // occupiedTrackNames but gets no entry in includeTrains.
                                    var otherConsist = simulation.consistList.ToArray().FirstOrDefault(c => c != CurrentConsist && c.On.Contains(stationTrack.Track));
                                    if (otherConsist != null)
                                    {
                                        includeTrains.Add(stationTrack.Track, otherConsist.ID);
                                    }
                                }
                            }

                        }
                    }
                    // Access tracks are scanned the same way, so a consist standing on an access
                    // track of the station is also reported.
                    if (stationNetworkStack != null)
                    foreach (var accessTrack in stationNetworkStack.Access)
                    {
                        if (accessTrack.Track.Occupied)
                        {
                            if (!trains.Contains(accessTrack.Track.Description))
                            {
                                occupiedTrackNames.Add(accessTrack.Track.Description);

                                if (!includeTrains.ContainsKey(accessTrack.Track))
                                {
                                    var otherConsist = simulation.consistList.ToArray().FirstOrDefault(c => c != CurrentConsist && c.On.Contains(accessTrack.Track));
                                    if (otherConsist != null)
                                    {
                                        includeTrains.Add(accessTrack.Track, otherConsist.ID);
                                    }
                                }
                            }

                        }
                    }



                    // The station is passed as the key GetstationKey returns for the chosen name,
                    // together with the preset, the gathered lists, both occupation toggles and
                    // the track-to-ID map.
                    var form = new GoToTrackForm(simulation, simulation.GetstationKey(stationChoosen), preset, access, trains, occupiedTrackNames, this.ShowCurrentOccupation, this.ShowOtherOccupations, includeTrains);
                    try
                    {
                        // On OK the chosen tracks are copied into a new list that becomes the
                        // button's Tag and caption; any other result keeps the old Tag. The
                        // occupation toggles are copied back whatever the result, so the next
                        // dialog opens with the user's last settings, and finally disposes the
                        // form even if ShowDialog throws.
                        form.Location = ScreenHelper.CenterScreen(parent, form);
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            var tracks = new List<string>(form.Tracks);
                            button.Tag = tracks;
                            SetPathButtonText(button, tracks);
                        }
                        this.ShowCurrentOccupation = form.ShowCurrentOccupation;
                        this.ShowOtherOccupations = form.ShowOtherOccupations;
                    }
                    finally
                    {
                        form.Dispose();
                    }
                }
            }
            // The validity check runs on every click, including clicks where no dialog was shown.
            RunValidityCheck();
        }

        /// <summary>
        /// The SetPathButtonText
        /// </summary>
        /// <param name="b">The b<see cref="Button"/></param>
        /// <param name="tracks">The tracks<see cref="List{string}"/></param>
        private void SetPathButtonText(Button b, List<string> tracks)
        {
            // Formats the caption exactly as CreatePathButton does: EMPTY_PATH when the printed
            // path is null or empty, and a limit of 30. A path picked in the dialog therefore
            // reads the same as one loaded from the order.
            var path = simulation.PrettyPrintTargetOrderTracks(tracks);
            if (string.IsNullOrEmpty(path))
            {
                path = EMPTY_PATH;
            }
            b.Text = StringHelper.Shorten(path, 30);
        }

        /// <summary>
        /// The ShowChangeDriver
        /// </summary>
        /// <param name="order">The order<see cref="ChangeDriverOrder"/></param>
        /// <param name="template">The template<see cref="string[]"/></param>
        private void ShowChangeDriver(ChangeDriverOrder order, string[] template)
        {
            //Changes locomotives/driver positions
            this.cancelEditingButton.Focus();
            // Besides the shared station and track combos, the row gets a driver combo filled from
            // order.DriverType.
            var stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
            var trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

            // The driver combo's Name is DRIVER, but it is passed to ConvertControl below under
            // the ACTION token.
            var driverCombo = new ComboBox();
            driverCombo.Name = "DRIVER";
            driverCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            driverCombo.SelectedValueChanged += new System.EventHandler(driverCombo_SelectedValueChanged);
            driverCombo.Width = 230;

            FillDriverTypes(driverCombo, order.DriverType);

            bool converted;

            foreach (var item in template)
            {
                converted = false;

                ConvertControl(stationCombo, "STATION", item, ref converted);
                ConvertControl(trackCombo, "TRACK", item, ref converted);
                ConvertControl(driverCombo, "ACTION", item, ref converted);
                ToLabel(item, converted);
            }
        }

        /// <summary>
        /// The ShowSpur
        /// </summary>
        /// <param name="order">The order<see cref="SpurOrder"/></param>
        /// <param name="template">The template<see cref="string[]"/></param>
        private void ShowSpur(SpurOrder order, string[] template)
        {
            bool converted;
            this.cancelEditingButton.Focus();
            // Unlike most Show methods, this one handles its tokens inline. The SPUR token adds
            // spurCombo to orderSentence, and every other token becomes a label from
            // GetSentenceLabel. Tag holds the order so a handler that receives the combo as sender
            // can reach it.
            var spurCombo = new ComboBox();
            spurCombo.Name = "SPUR";
            spurCombo.Tag = order;
            spurCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            spurCombo.SelectedValueChanged += new System.EventHandler(spurCombo_SelectedValueChanged);
            FillSpurs(spurCombo);

            foreach (var item in template)
            {
                converted = false;
                if (item == "SPUR")
                {
                    orderSentence.Controls.Add(spurCombo);
                    // A saved spur name is looked up with GetSpurByName and matched against the
                    // bound items with ==, which on object-typed items compares references, so
                    // only that exact Spur object is selected. An empty name or one that is not
                    // found leaves the selection as binding set it.
                    if (!string.IsNullOrEmpty(order.Spur))
                    {
                        var spur = simulation.GetSpurByName(order.Spur);
                        if (spur != null)
                        {
                            foreach (var i in spurCombo.Items)
                            {
                                if (i == spur)
                                {
                                    spurCombo.SelectedIndex = spurCombo.Items.IndexOf(i);
                                }
                            }
                        }                      
                    }
                    converted = true;
                }
                
                // Any token SPUR did not take becomes a plain sentence label.
                if (!converted)//default solution
                {
                    orderSentence.Controls.Add(GetSentenceLabel(item));
                    converted = true;
                   
                }
            }
            // Validity is checked right after the row is built here, as in ShowUncouple and
            // ShowCouple but not in the other Show methods.
            RunValidityCheck();
        }

        /// <summary>
        /// The FillSpurs
        /// </summary>
        /// <param name="spurCombo">The spurCombo<see cref="ComboBox"/></param>
        private void FillSpurs(ComboBox spurCombo)
        {
            // A Spur named DUMMYSPUR is inserted at index 0, ahead of the regular spurs. Binding
            // the array through DataSource with DisplayMember FriendlyName shows each Spur by that
            // property while the items stay Spur objects, which ShowSpur relies on when it
            // compares them with ==.
            var regularSpurs = simulation.GetRegularSpurs();
            regularSpurs.Insert(0, new Spur("DUMMYSPUR", "", null, null, null)); ;
            spurCombo.DataSource = regularSpurs.ToArray();
            spurCombo.DisplayMember = "FriendlyName";
        }

        /// <summary>
        /// The ShowUncouple
        /// </summary>
        /// <param name="order">The order<see cref="UncoupleOrder"/></param>
        /// <param name="template">The template<see cref="string[]"/></param>
        private void ShowUncouple(UncoupleOrder order, string[] template)
        {
            //Trennt Wagen ab
            this.cancelEditingButton.Focus();

            // Uncouple rows combine the shared station and track combos with inline controls:
            // IDLEFT and IDRIGHT text boxes, a CHOOSEINDEX button, the VEHLEFT and VEHRIGHT
            // labels, and one direction button for each side.
            var stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
            var trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

            bool converted;

            foreach (var item in template)
            {
                converted = false;

                if (item == "IDLEFT")
                {
                    orderSentence.Controls.Add(GetTextBox(order.LeftID, "IDLEFT", "Train ID"));
                    converted = true;
                }

                if (item == "IDRIGHT")
                {
                    orderSentence.Controls.Add(GetTextBox(order.RightID, "IDRIGHT", "Train ID"));
                    converted = true;
                }

                if (item == "CHOOSEINDEX")
                {
                    var indexButton = new Button();
                    indexButton.Name = "CHOOSEINDEX";
                    indexButton.Tag = order;
                    // The button caption comes from Sim.ComputeUncoupleIndices for the current
                    // consist and the stored UncoupleIndex, and Tag keeps the order for
                    // indexButton_Click.
                    string vehiclename = Sim.ComputeUncoupleIndices(CurrentConsist, order.UncoupleIndex);
                    indexButton.Text = vehiclename;
                    indexButton.UseVisualStyleBackColor = true;
                    indexButton.Padding = Padding.Empty;
                    indexButton.Click += new System.EventHandler(indexButton_Click);
                    indexButton.AutoSize = true;
                    indexButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    orderSentence.Controls.Add(indexButton);
                    converted = true;
                }
                if (item == "VEHLEFT")
                {
                    Label labelIDLeft = new Label();
                    labelIDLeft.Name = "VEHLEFT";
                    labelIDLeft.Font = sentenceFont;
                    labelIDLeft.TextAlign = ContentAlignment.BottomLeft;
                    labelIDLeft.Padding = new Padding(0, 5, 0, 0);
                    // The text starts as the token and is then replaced. With more than one car
                    // the left vehicle name is computed from UncoupleIndex; otherwise ??? is shown
                    // and the computation is not called. Example: CarCount 1 gives ???, while
                    // CarCount 3 gives the computed left vehicle.
                    labelIDLeft.Text = item;
                    labelIDLeft.Margin = Padding.Empty;
                    labelIDLeft.AutoSize = true;

                    if (CurrentConsist.Vehicles.CarCount > 1)
                    {
                        labelIDLeft.Text = Sim.ComputeUncoupleLeftVehicle(CurrentConsist, order.UncoupleIndex);
                    }
                    else
                    {
                        labelIDLeft.Text = "???";
                    }
                    orderSentence.Controls.Add(labelIDLeft);

                    converted = true;
                }
                if (item == "VEHRIGHT")
                {
                    Label labelIDRight = new Label();
                    labelIDRight.Name = "VEHRIGHT";
                    labelIDRight.Font = sentenceFont;
                    labelIDRight.TextAlign = ContentAlignment.BottomLeft;
                    labelIDRight.Padding = new Padding(0, 5, 0, 0);
                    labelIDRight.Text = item;
                    labelIDRight.Margin = Padding.Empty;
                    labelIDRight.AutoSize = true;
                    // Same rule for the right side: the computed vehicle name only when CarCount
                    // is above 1, otherwise ???.
                    if (CurrentConsist.Vehicles.CarCount > 1)
                    {
                        labelIDRight.Text = Sim.ComputeUncoupleRightVehicle(CurrentConsist, order.UncoupleIndex);
                    }
                    else
                    {
                        labelIDRight.Text = "???";
                    }
                    orderSentence.Controls.Add(labelIDRight);

                    converted = true;
                }

                ConvertControl(stationCombo, "STATION", item, ref converted);
                ConvertControl(trackCombo, "TRACK", item, ref converted);

                if (item == "DIRECTIONLEFT")
                {
                    var directionLeftButton = new Button();
                    directionLeftButton.Name = "DIRECTIONLEFT";
                    directionLeftButton.UseVisualStyleBackColor = true;
                    // Tag is set to the stored direction and then overwritten. Up stays Up and
                    // shows dir_left, and every other Direction value becomes Down and shows
                    // dir_right, so the button always carries one of these two values.
                    directionLeftButton.Tag = order.DirectionLeft;
                    if (order.DirectionLeft == Direction.Up)
                    {
                        directionLeftButton.Image = Resources.dir_left;
                        directionLeftButton.Tag = Direction.Up;
                    }
                    else
                    {
                        directionLeftButton.Image = Resources.dir_right;
                        directionLeftButton.Tag = Direction.Down;
                    }
                    directionLeftButton.Padding = Padding.Empty;
                    directionLeftButton.Click += new System.EventHandler(directionButton_Click);
                    directionLeftButton.AutoSize = true;
                    directionLeftButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    orderSentence.Controls.Add(directionLeftButton);

                    converted = true;
                }
                if (item == "DIRECTIONRIGHT")
                {
                    var directionRightButton = new Button();
                    directionRightButton.Name = "DIRECTIONRIGHT";
                    directionRightButton.UseVisualStyleBackColor = true;
                    directionRightButton.Tag = order.DirectionRight;
                    // The right-side button uses the same rule: any value except Up is stored as
                    // Down.
                    if (order.DirectionRight == Direction.Up)
                    {
                        directionRightButton.Image = Resources.dir_left;
                        directionRightButton.Tag = Direction.Up;
                    }
                    else
                    {
                        directionRightButton.Image = Resources.dir_right;
                        directionRightButton.Tag = Direction.Down;
                    }
                    directionRightButton.Padding = Padding.Empty;
                    directionRightButton.Click += new System.EventHandler(directionButton_Click);
                    directionRightButton.AutoSize = true;
                    directionRightButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    orderSentence.Controls.Add(directionRightButton);

                    converted = true;
                }

                // ToLabel runs last so it sees whether any branch above took the token.
                ToLabel(item, converted);
            }
            RunValidityCheck();
        }

        /// <summary>
        /// The ShowCouple
        /// </summary>
        /// <param name="order">The order<see cref="CoupleOrder"/></param>
        /// <param name="template">The template<see cref="string[]"/></param>
        private void ShowCouple(CoupleOrder order, string[] template)
        {
            // Koppelt Wagen

            this.cancelEditingButton.Focus();

            var stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
            var trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

            bool converted;

            foreach (var item in template)
            {
                converted = false;
                // Couple rows add NEWID and SECONDID text boxes built from order.NewID and
                // order.ID_Partner, and GetDirectionButton handles the DIRECTION token.
                ConvertControl(stationCombo, "STATION", item, ref converted);
                ConvertControl(trackCombo, "TRACK", item, ref converted);
                ConvertControl(GetTextBox(order.NewID, "NEWID", "Train ID"), "NEWID", item, ref converted);
                ConvertControl(GetTextBox(order.ID_Partner, "SECONDID", "Train ID"), "SECONDID", item, ref converted);
                GetDirectionButton(order.Direction, item, ref converted);
                ToLabel(item, converted);
            }
            RunValidityCheck();
        }

        /// <summary>
        /// The GetDirectionButton
        /// </summary>
        /// <param name="direction">The direction<see cref="Direction"/></param>
        /// <param name="item">The item<see cref="string"/></param>
        /// <param name="converted">The converted<see cref="bool"/></param>
        private void GetDirectionButton(Direction direction, string item, ref bool converted)
        {
            // Only the DIRECTION token makes a button; any other token leaves converted unchanged.
            // Unlike the uncouple buttons, Tag keeps the passed direction as it is, and only the
            // image depends on it: dir_left for Up, dir_right for anything else.
            if (item == "DIRECTION")
            {
                var directionButton = new Button();
                directionButton.Name = "DIRECTION";
                directionButton.UseVisualStyleBackColor = true;
                directionButton.Tag = direction;
                if (direction == Direction.Up)
                {
                    directionButton.Image = Resources.dir_left;
                }
                else
                {
                    directionButton.Image = Resources.dir_right;
                }
                directionButton.Padding = Padding.Empty;
                directionButton.Click += new System.EventHandler(directionButton_Click);
                directionButton.AutoSize = true;
                directionButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                // The button is added straight to orderSentence here, since the method returns
                // nothing, so this method also sets converted itself.
                orderSentence.Controls.Add(directionButton);
                converted = true;
            }
        }

        /// <summary>
        /// The ShowRenumber
        /// </summary>
        /// <param name="order">The order<see cref="RenumberOrder"/></param>
        /// <param name="template">The template<see cref="string[]"/></param>
        private void ShowRenumber(RenumberOrder order, string[] template)
        {
            //Ändert Zugnummer
            this.cancelEditingButton.Focus();

            // Renumber rows hold the station and track combos and a NEWID text box prefilled from
            // RenumberID.
            var stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
            var trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

            bool converted;

            foreach (var item in template)
            {
                converted = false;

                ConvertControl(stationCombo, "STATION", item, ref converted);
                ConvertControl(trackCombo, "TRACK", item, ref converted);
                ConvertControl(GetTextBox(order.RenumberID, "NEWID", "Train ID"), "NEWID", item, ref converted);
                ToLabel(item, converted);
            }
        }

        /// <summary>
        /// The ShowTTAssignment
        /// </summary>
        /// <param name="order">The order<see cref="TimeTableAssignmentOrder"/></param>
        /// <param name="template">The template<see cref="string[]"/></param>
        private void ShowTTAssignment(TimeTableAssignmentOrder order, string[] template)
        {
            this.cancelEditingButton.Focus();

            var stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);

            var trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

            // The filter handler finds the template combo in orderSentence by the name TEMPLATE.
            // If the template has no TEMPLATE token, filter changes have no combo to refill.
            var filterCombo = CreateFilterCombo(order, "FILTER");

            var templateCombo = CreateTemplateCombo(order, "TEMPLATE");

            bool converted;
            foreach (var item in template)
            {
                converted = false;

                ConvertControl(stationCombo, "STATION", item, ref converted);
                ConvertControl(trackCombo, "TRACK", item, ref converted);
                // NEWID is prefilled from RenumberID. The reference time is split into an hour
                // spinner given 23 and 0 and a minute spinner given 59 and 0, matching 24-hour
                // clock ranges. These controls are created again for each token.
                ConvertControl(this.GetTextBox(order.RenumberID, "NEWID", "Train ID"), "NEWID", item, ref converted);
                ConvertControl(GetUpDown(order.ReferenceTime.Hour, 23, 0, "HOURS", "Hour"), "HOURS", item, ref converted);
                ConvertControl(GetUpDown(order.ReferenceTime.Minute, 59, 0, "MINUTES", "Minute"), "MINUTES", item, ref converted);
                ConvertControl(filterCombo, "FILTER", item, ref converted);
                ConvertControl(templateCombo, "TEMPLATE", item, ref converted);

                ToLabel(item, converted);
            }
        }

        /// <summary>
        /// The CreateFilterCombo
        /// </summary>
        /// <param name="order">The order<see cref="TimeTableAssignmentOrder"/></param>
        /// <param name="name">The name<see cref="string"/></param>
        /// <returns>The <see cref="ComboBox"/></returns>
        private ComboBox CreateFilterCombo(TimeTableAssignmentOrder order, string name)
        {
            // Items are an empty string followed by the simulation's template filters, so index 0
            // means no filter.
            var filterCombo = new ComboBox();
            filterCombo.Name = name;
            filterCombo.Tag = order;
            filterCombo.SelectedValueChanged += new System.EventHandler(filterCombo_SelectedValueChanged);
            filterCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            var filters = new List<string>(simulation.PlatformItemListTemplates.Filters);
            filters.Insert(0, "");
            filterCombo.Items.AddRange(filters.ToArray());
            // A stored FilterDirection is selected only if it is still among the filters.
            // Otherwise the empty entry is selected and the combo turns yellowBox, the colour
            // these handlers give a choice left at its placeholder. Because the handler is already
            // attached, setting SelectedIndex here can run it, and it copes with a missing
            // TEMPLATE control.
            if (!string.IsNullOrEmpty(order.FilterDirection) && filterCombo.Items.Contains(order.FilterDirection))
            {
                filterCombo.SelectedIndex = filterCombo.Items.IndexOf(order.FilterDirection);
            }
            else
            {
                filterCombo.SelectedIndex = 0;
                filterCombo.BackColor = yellowBox;
            }

            return filterCombo;
        }

        /// <summary>
        /// The CreateTemplateCombo
        /// </summary>
        /// <param name="order">The order<see cref="TimeTableAssignmentOrder"/></param>
        /// <param name="name">The name<see cref="string"/></param>
        /// <returns>The <see cref="ComboBox"/></returns>
        private ComboBox CreateTemplateCombo(TimeTableAssignmentOrder order, string name)
        {
            var templateCombo = new ComboBox();
            templateCombo.Name = name;
            templateCombo.Tag = order;
            templateCombo.SelectedValueChanged += new System.EventHandler(templateCombo_SelectedValueChanged);
            templateCombo.DropDownStyle = ComboBoxStyle.DropDownList;

            // Templates are listed only when a filter direction is stored. The list uses the
            // simulation's language and puts a Display with ID -1 and an empty name at index 0.
            // With no direction the combo stays empty and disabled.
            if (!string.IsNullOrEmpty(order.FilterDirection))
            {
                var template = simulation.PlatformItemListTemplates.GetDisplayList(simulation.Loc.Language, order.FilterDirection);
                template.Insert(0, new PlatformItemListTemplateManager.Display(-1, ""));
                templateCombo.Items.AddRange(template.ToArray());
            }
            else
            {
                templateCombo.Enabled = false;
            }

            // A stored TemplateID above 0 is matched by ID against the items and selected. An ID
            // of 0 or below, or one not in the list, leaves no selection.
            if (order.TemplateID > 0)
            {
                foreach (var item in templateCombo.Items)
                {
                    if ((item as PlatformItemListTemplateManager.Display).ID == order.TemplateID)
                    {
                        templateCombo.SelectedItem = item;
                        break;
                    }
                }
            }
            return templateCombo;
        }

        /// <summary>
        /// The templateCombo_SelectedValueChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void templateCombo_SelectedValueChanged(object sender, EventArgs e)
        {
            // Index 0 is the placeholder and -1 means nothing is selected. Both count as unset and
            // colour the combo yellowBox, while any real template restores the Window colour.
            var templateCombo = sender as ComboBox;
            if (templateCombo.SelectedIndex > 0)
            {
                templateCombo.BackColor = SystemColors.Window;
            }
            else
            {
                templateCombo.BackColor = yellowBox;
            }
            RunValidityCheck();
        }

        /// <summary>
        /// The filterCombo_SelectedValueChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void filterCombo_SelectedValueChanged(object sender, EventArgs e)
        {
            // The template combo is reached through orderSentence by the name TEMPLATE; without it
            // only the validity check runs.
            if (this.orderSentence.Controls.ContainsKey("TEMPLATE"))
            {

                var template = this.orderSentence.Controls["TEMPLATE"] as ComboBox;
                var filterCombo = sender as ComboBox;
                // Picking a real filter (index above 0) enables the template combo and binds it to
                // a new list for that direction, with the -1 placeholder first. The list is
                // replaced, so the template combo is marked yellow until a template is picked, and
                // the filter turns white because it is now set.
                if (filterCombo.SelectedIndex > 0)
                {
                    template.Enabled = true;
                    var direction = (string)filterCombo.SelectedItem;
                    var templates = simulation.PlatformItemListTemplates.GetDisplayList(simulation.Loc.Language, direction);
                    templates.Insert(0, new PlatformItemListTemplateManager.Display(-1, ""));
                    template.DataSource = templates.ToArray();
                    template.DisplayMember = "Name";
                    template.BackColor = yellowBox;
                    filterCombo.BackColor = SystemColors.Window;
                }
                else
                {
                    // The empty filter, or no selection, unbinds the template list, greys and
                    // disables it, and marks the filter itself yellow as unset.
                    template.DataSource = null;
                    template.BackColor = SystemColors.Control;
                    template.Enabled = false;
                    filterCombo.BackColor = yellowBox;
                }
            }
            // The check runs after every filter change, including when no TEMPLATE control exists.
            RunValidityCheck();
        }
    }
}
