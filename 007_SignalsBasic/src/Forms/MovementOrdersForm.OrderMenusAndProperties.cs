/*
 * Lets the player add, edit and delete the movement orders prepared for a consist in this form.
 * Each non-empty menu handler makes a blank order of one kind, flags it as user created, shows it
 * in the order sentence using a template from the simulation, and puts the list buttons into
 * adding mode. FillOrderProperties later reads the named controls of the orderSentence panel and
 * writes them onto an order. When the editing flag is set, that order is the one tagged on the
 * selected prepared-list item; otherwise it is the matching *Added field made by the menu handler.
 * Deleting takes the single selected prepared order off the consist and redraws the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Common;
using Common.Widgets;
using RenviRen;
using RenviRen.GamePlay;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.GamePlay.TimeTables;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using RenviRen.Drivers;
using Signals_Basic.Properties;

namespace Signals_Basic.Forms
{
    public partial class MovementOrdersForm : Form
    {
        /// <summary>
        /// Makes sure the prepared list is on screen before an order is added, then opens the order
        /// type menu when showTypeChoice is true.
        /// </summary>
        void EnterAddMode(bool showTypeChoice)
        {
            // Orders are only added to the prepared list, so when the current orders tab is
            // showing, the form moves to the prepared tab first.
            if (this.editOrderTabs.SelectedTab == this.CurrentTab)
            {
                // An empty prepared list is first filled from the consist's current orders, so the
                // added order joins the running plan. A prepared list that already holds orders is
                // kept, so earlier edits survive.
                if (this.CurrentConsist.PreparedOrders.Count == 0)
                {
                    this.CurrentConsist.PreparedOrders =
                        new MovementOrderList(this.CurrentConsist.CurrentOrders);

                    // The consist is read from currentList.Tag, so that tag must already hold the
                    // consist shown in the current list.
                    this.FillDetails(this.CurrentConsist.PreparedOrders, this.preparedList,
                                     (Consist) this.currentList.Tag);
                }
                this.editOrderTabs.SelectedTab = this.PreparedTab;
            }

            if (showTypeChoice)
            {
                // The point is relative to addButton, so the menu opens at the button's top-left
                // corner.
                this.chooseOrderType.Show(this.addButton, new Point(0, 0));
            }
        }

        void renumberToolStripMenuItem_Click(object sender, EventArgs e)
        {}

        void turnaroundToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // EditOrderType is set before the order is shown so that FillOrderProperties later
            // picks the turnaround branch.
            this.EditOrderType = EditType.Turnaround;
            // The constructor gets int.MinValue, empty strings and -1 instead of real data. The
            // station and track that the sentence controls carry are written later by
            // FillTurnaroundOrderProperties.
            this.turnaroundAdded = new TurnaroundOrder(int.MinValue, int.MinValue, "", "", "", -1);

            this.turnaroundAdded.UserCreated = true;
            // The simulation supplies a template for this consist and order, and ShowTurnaround
            // builds the orderSentence controls from it. The Fill method reads those same controls
            // back.
            this.ShowTurnaround(this.turnaroundAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.turnaroundAdded));
            // Switching to adding mode here lets the save or cancel buttons act on the order held
            // in turnaroundAdded.
            this.SetListButtonsMode(EditMode.Adding);
        }

        void coupleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.Couple;
            // Fields the sentence does not edit keep these placeholder values, such as the
            // direction ObjectDirection and both flags false.
            this.coupleAdded = new CoupleOrder(int.MinValue, "",
                                               int.MinValue, "", "", "", "",
                                               Direction.ObjectDirection, false, false, -1);

            this.coupleAdded.UserCreated = true;

            this.ShowCouple(this.coupleAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.coupleAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void uncoupleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.Uncouple;
            // The sentence controls overwrite both IDs, both directions and the uncouple index.
            // The other numeric arguments stay as given here.
            this.uncoupleAdded = new UncoupleOrder(
                int.MinValue, "",
                int.MinValue, "", "",
                "", "", 0, Direction.ObjectDirection, Direction.ObjectDirection, -1, -1, false, false, -1);

            this.uncoupleAdded.UserCreated = true;

            this.ShowUncouple(this.uncoupleAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.uncoupleAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void callDispatcherToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.Call;

            // The station goes in as null here, unlike the empty string most other handlers use.
            // FillCallOrderProperties replaces it from the STATION control.
            this.callAdded = new CallOrder(int.MinValue, null, int.MinValue, "", "", -1);

            this.callAdded.UserCreated = true;

            this.ShowCall(this.callAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.callAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void changeDriverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.ChangeDriver;

            // A new driver change starts with Driver.Type.Near and the simulation clock's current
            // time.
            this.driverAdded = new ChangeDriverOrder(int.MinValue, null, int.MinValue, "", "", -1, Driver.Type.Near, simulation.timer.Now);


            this.driverAdded.UserCreated = true;

            this.ShowChangeDriver(this.driverAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.driverAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void freeShuntingToolStripMenuItem_Click(object sender, EventArgs e)
        {}

        void spotCarsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.SpotCars;

            // The direction starts as Direction.None. FillSpotCarsProperties replaces it with the
            // value held in the DIRECTION control's Tag.
            this.spotCarsAdded = new SpotCarsOrder(int.MinValue, "", -1, "", "", "", -1, "", Direction.None, "", -1);

            this.spotCarsAdded.UserCreated = true;

            this.ShowSpotCars(this.spotCarsAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.spotCarsAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void spotCarsAtToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.SpotCarsSpecify;

            this.spotCarsSpecifyAdded = new SpotCarsSpecifyOrder(int.MinValue, "", -1, "", "", "", -1, 0, "", "", -1);

            this.spotCarsSpecifyAdded.UserCreated = true;

            this.ShowSpotCarsSpecify(this.spotCarsSpecifyAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.spotCarsSpecifyAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void stableCarsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.StableCars;

            this.stableCarsAdded = new StableCarsOrder(int.MinValue, "", -1, "", "", "", -1, -1);

            this.stableCarsAdded.UserCreated = true;

            this.ShowStableCars(this.stableCarsAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.stableCarsAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void takeSwitchLockToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.SwitchLock;

            this.switchLockAdded = new SwitchLockOrder(int.MinValue, "", -1, "", "", "", "", -1);

            this.switchLockAdded.UserCreated = true;

            this.ShowSwitchLock(this.switchLockAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.switchLockAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void pullUpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.PullUp;

            this.pullUpAdded = new PullUpOrder(int.MinValue, "", "", "", -1, "", -1);

            this.pullUpAdded.UserCreated = true;

            this.ShowPullUp(this.pullUpAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.pullUpAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void stopShortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.StopShort;

            this.stopShortAdded = new StopShortOrder(int.MinValue, "", "", 0, "", -1, -1);

            this.stopShortAdded.UserCreated = true;

            this.ShowStopShort(this.stopShortAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.stopShortAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void stopAheadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.StopAhead;

            this.stopAheadAdded = new StopAheadOrder(int.MinValue, "", "", "", -1, -1);

            this.stopAheadAdded.UserCreated = true;

            this.ShowStopAhead(this.stopAheadAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.stopAheadAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        void takeSpurToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.EditOrderType = EditType.Spur;

            this.spurAdded = new SpurOrder(int.MinValue, "", -1, "", -1);

            this.spurAdded.UserCreated = true;

            this.ShowSpur(this.spurAdded, this.simulation.GetMOTemplate(this.CurrentConsist, this.spurAdded));
            this.SetListButtonsMode(EditMode.Adding);
        }

        /// <summary>
        /// fill the properties of the edited order from the order sentence
        /// </summary>
        void FillOrderProperties(EditType EditOrder)
        {
            // Layout is suspended while the chosen Fill method changes the order. EditType.None
            // and any value not listed leave the order unchanged.
            this.SuspendLayout();

            switch (EditOrder)
            {
                case EditType.Renumber:
                    this.FillRenumberOrderProperties();
                    break;
                case EditType.Turnaround:
                    this.FillTurnaroundOrderProperties();
                    break;
                case EditType.Couple:
                    this.FillCoupleOrderProperties();
                    break;
                case EditType.Uncouple:
                    this.FillUncoupleOrderProperties();
                    break;
                case EditType.Call:
                    this.FillCallOrderProperties();
                    break;
                case EditType.ChangeDriver:
                    this.FillChangeDriverProperties();
                    break;
                case EditType.SpotCars:
                    this.FillSpotCarsProperties();
                    break;
                case EditType.SpotCarsSpecify:
                    this.FillSpotCarsSpecifyProperties();
                    break;
                case EditType.StableCars:
                    this.FillStableCarsProperties();
                    break;
                case EditType.PullUp:
                    this.FillPullUpProperties();
                    break;
                case EditType.StopShort:
                    this.FillStopShortProperties();
                    break;
                case EditType.StopAhead:
                    this.FillStopAheadProperties();
                    break;
                case EditType.SwitchLock:
                    this.FillSwitchLockProperties();
                    break;
                case EditType.Spur:
                    this.FillSpurOrderProperties();
                    break;
                case EditType.TimeTableAssignment:
                    this.FillTimeTableAssignmentOrderProperties();
                    break;
                case EditType.ChangePassengers:
                    this.FillChangePassengerProperties();
                    break;
                case EditType.Target:
                    this.FillTargetProperties();
                    break;
                case EditType.None:
                    break;
            }

            this.ResumeLayout();
        }

        /// <summary>
        /// Writes the station, track, lock action and lock ID from the sentence onto the switch
        /// lock order.
        /// </summary>
        void FillSwitchLockProperties()
        {
            // When editing, the selected prepared item is changed in place, so at least one item
            // must be selected or SelectedItems[0] throws. When adding, switchLockAdded must
            // already exist from the menu handler.
            if (this.editing)
                this.switchLockAdded = (SwitchLockOrder) this.preparedList.SelectedItems[0].Tag;

            this.switchLockAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.switchLockAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
            ComboBox c = (ComboBox) this.orderSentence.Controls["SWITCHLOCKACTIONS"];

            // Index 0 of the action combo means a change of ID, which takes the trimmed NEWID
            // text. Any other index, including -1 for no selection, means Take and clears NewID.
            if (c.SelectedIndex == 0)
            {
                this.switchLockAdded.OrderAction = SwitchLockOrder.Action.ChangeID;
                this.switchLockAdded.NewID = this.orderSentence.Controls["NEWID"].Text.Trim();
            }
            else
            {
                this.switchLockAdded.OrderAction = SwitchLockOrder.Action.Take;
                this.switchLockAdded.NewID = "";
            }

            // SelectedValue must be set here; if no lock is chosen, ToString on null throws.
            this.switchLockAdded.LockID = ((ComboBox) this.orderSentence.Controls["SWITCHLOCK"]).SelectedValue.ToString();
        }

        void FillStopShortProperties()
        {
            if (this.editing)
                this.stopShortAdded = (StopShortOrder) this.preparedList.SelectedItems[0].Tag;

            this.stopShortAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.stopShortAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
            // The text is parsed as a float in the current culture and rounded down, so "12.7"
            // gives 12 and "-0.5" gives -1. Text that is not a number throws FormatException.
            this.stopShortAdded.Distance =
                (int) Math.Floor(float.Parse(this.orderSentence.Controls["DISTANCE"].Text));
        }

        void FillPullUpProperties()
        {
            if (this.editing)
                this.pullUpAdded = (PullUpOrder) this.preparedList.SelectedItems[0].Tag;

            this.pullUpAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.pullUpAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);


            ComboBox c = (ComboBox) this.orderSentence.Controls["SIGNAL"];

            // Index 0 and no selection (-1) both mean no signal, stored as an empty string. The
            // early return skips reading the combo text.
            if (c.SelectedIndex <= 0)
            {
                this.pullUpAdded.Signal = "";
                return;
            }

            // The signal is stored by the combo's displayed text, not by its value.
            this.pullUpAdded.Signal = ((ComboBox) this.orderSentence.Controls["SIGNAL"]).Text;
        }

        void FillTargetProperties()
        {
            if (this.editing)
                this.targetAdded = (TargetOrder)this.preparedList.SelectedItems[0].Tag;

            this.targetAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);

            // Clearing first makes the new path replace the old target tracks instead of being
            // added to them. If the PATH button's Tag is not a List<string>, AddRange receives
            // null and throws.
            this.targetAdded.TargetTracks.Clear();
            this.targetAdded.TargetTracks.AddRange(
                (this.orderSentence.Controls["PATH"] as Button).Tag as List<string>);
        }

        void FillSpotCarsSpecifyProperties()
        {
            if (this.editing)
                this.spotCarsSpecifyAdded = (SpotCarsSpecifyOrder) this.preparedList.SelectedItems[0].Tag;

            this.spotCarsSpecifyAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.spotCarsSpecifyAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);

            ComboBox c = (ComboBox) this.orderSentence.Controls["SEQUENCE"];
            // A sequence must be selected. The sequence number and the region name are both taken
            // from this one item, so they always agree.
            FreeShuntingRegion.SequenceInfo a = (FreeShuntingRegion.SequenceInfo) c.SelectedItem;
            this.spotCarsSpecifyAdded.Sequence = a.sequenceNumber;
            this.spotCarsSpecifyAdded.FreeShuntRegion = a.region.Name;
        }

        void FillSpotCarsProperties()
        {
            if (this.editing)
                this.spotCarsAdded = (SpotCarsOrder) this.preparedList.SelectedItems[0].Tag;

            this.spotCarsAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.spotCarsAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);

            ComboBox c = (ComboBox) this.orderSentence.Controls["SEQUENCE"];
            FreeShuntingRegion.SequenceInfo a = (FreeShuntingRegion.SequenceInfo) c.SelectedItem;
            this.spotCarsAdded.Sequence = a.sequenceNumber;
            this.spotCarsAdded.FreeShuntRegion = a.region.Name;
            // The DIRECTION control carries the Direction in its Tag, which is unboxed here. NEWID
            // is read from the combo's selected item, so no selection gives a null NewID.
            this.spotCarsAdded.Direction = (Direction) this.orderSentence.Controls["DIRECTION"].Tag;
            this.spotCarsAdded.NewID = (string) ((ComboBox) this.orderSentence.Controls["NEWID"]).SelectedItem;
            // The end track is looked up from the region by the chosen sequence number. It is not
            // read from the TRACK combo.
            this.spotCarsAdded.EndTrack = a.region.GetSequence(a.sequenceNumber).Track;
        }

        void FillStableCarsProperties()
        {
            if (this.editing)
                this.stableCarsAdded = (StableCarsOrder) this.preparedList.SelectedItems[0].Tag;

            this.stableCarsAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.stableCarsAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);

            ComboBox c = (ComboBox) this.orderSentence.Controls["SEQUENCE"];
            FreeShuntingRegion.SequenceInfo a = (FreeShuntingRegion.SequenceInfo) c.SelectedItem;
            this.stableCarsAdded.Sequence = a.sequenceNumber;
            this.stableCarsAdded.FreeShuntRegion = a.region.Name;
        }

        void FillStopAheadProperties()
        {
            if (this.editing)
                this.stopAheadAdded = (StopAheadOrder) this.preparedList.SelectedItems[0].Tag;

            this.stopAheadAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.stopAheadAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
        }

        void FillUncoupleOrderProperties()
        {
            if (this.editing)
                this.uncoupleAdded = (UncoupleOrder) this.preparedList.SelectedItems[0].Tag;

            this.FillTrack(this.uncoupleAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
            this.uncoupleAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.uncoupleAdded.LeftID = this.orderSentence.Controls["IDLEFT"].Text;
            this.uncoupleAdded.RightID = this.orderSentence.Controls["IDRIGHT"].Text;
            // The CHOOSEINDEX control holds an UncoupleOrder in its Tag, and only its
            // UncoupleIndex is copied onto the edited order.
            this.uncoupleAdded.UncoupleIndex =
                ((UncoupleOrder) this.orderSentence.Controls["CHOOSEINDEX"].Tag).UncoupleIndex;
            // The left and right directions are unboxed from the Tags of their own controls, so
            // each Tag must hold a Direction.
            this.uncoupleAdded.DirectionLeft = (Direction) this.orderSentence.Controls["DIRECTIONLEFT"].Tag;
            this.uncoupleAdded.DirectionRight = (Direction) this.orderSentence.Controls["DIRECTIONRIGHT"].Tag;
        }

        void FillCoupleOrderProperties()
        {
            if (this.editing)
                this.coupleAdded = (CoupleOrder) this.preparedList.SelectedItems[0].Tag;

            this.FillTrack(this.coupleAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
            this.coupleAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            // The partner ID and the new ID are taken as raw text, without trimming, unlike NewID
            // in FillSwitchLockProperties.
            this.coupleAdded.ID_Partner = this.orderSentence.Controls["SECONDID"].Text;
            this.coupleAdded.NewID = this.orderSentence.Controls["NEWID"].Text;
            this.coupleAdded.Direction = (Direction) this.orderSentence.Controls["DIRECTION"].Tag;
        }

        void FillTurnaroundOrderProperties()
        {
            if (this.editing)
                this.turnaroundAdded = (TurnaroundOrder) this.preparedList.SelectedItems[0].Tag;

            this.turnaroundAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.turnaroundAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
        }

        void FillCallOrderProperties()
        {
            if (this.editing)
                this.callAdded = (CallOrder) this.preparedList.SelectedItems[0].Tag;

            this.callAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.callAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
        }

        void FillChangePassengerProperties()
        {
            if (this.editing)
                this.changePassengersAdded = (ChangePassengers) this.preparedList.SelectedItems[0].Tag;

            this.changePassengersAdded.Station =
                this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.changePassengersAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
        }

        void FillChangeDriverProperties()
        {
            if (this.editing)
                this.driverAdded = (ChangeDriverOrder) this.preparedList.SelectedItems[0].Tag;

            this.driverAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.driverAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);

            ComboBox d = (ComboBox) this.orderSentence.Controls["DRIVER"];
            int i = d.SelectedIndex;

            // The combo's index is cast straight to the enum, so the items must be listed in
            // Driver.Type order. With no selection the index is -1, and the cast does not check
            // that the result is a defined value.
            this.driverAdded.DriverType = (Driver.Type) i;
        }

        void FillRenumberOrderProperties()
        {
            if (this.editing)
                this.renumberAdded = (RenumberOrder) this.preparedList.SelectedItems[0].Tag;

            // A renumber order stores the NEWID text untrimmed, along with the station and track.
            this.renumberAdded.RenumberID = this.orderSentence.Controls["NEWID"].Text;
            this.renumberAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.renumberAdded,
                           (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
        }

        /// <summary>
        /// Stores the track's Description on the order. If the combo held no TrackInfo, or the
        /// TrackInfo has no Track, an empty string is stored.
        /// </summary>
        void FillTrack(MovementOrder order, TrackInfo trackInfo)
        {
            if (trackInfo != null && trackInfo.Track != null)
                order.Track = trackInfo.Track.Description;
            else
                order.Track = string.Empty;

            return;
        }

        /// <summary>
        /// Returns the Track behind the combo's selected TrackInfo. A null combo, no selection, or
        /// an item of another type all give null.
        /// </summary>
        Track GetTrackFromTrackInfo(ComboBox trackCombo)
        {
            Track track = null;
            if (trackCombo != null && trackCombo.SelectedItem != null)
            {
                TrackInfo ti = trackCombo.SelectedItem as TrackInfo;

                if (ti != null)
                    track = ti.Track;
            }

            return track;
        }

        void FillTimeTableAssignmentOrderProperties()
        {
            if (this.editing)
                this.ttAssignmentAdded = (TimeTableAssignmentOrder) this.preparedList.SelectedItems[0].Tag;

            this.ttAssignmentAdded.RenumberID = this.orderSentence.Controls["NEWID"].Text;
            this.ttAssignmentAdded.Station = this.Simulation.GetstationKey(this.orderSentence.Controls["STATION"].Text);
            this.FillTrack(this.ttAssignmentAdded,
                                       (this.orderSentence.Controls["TRACK"] as ComboBox).SelectedItem as TrackInfo);
            // Only the date is taken from the simulation clock. The time of day comes from the
            // HOURS and MINUTES spinners with seconds set to zero, so a clock on some day at 14:05
            // with 9 and 30 entered gives that day at 09:30:00. Hours above 23 or minutes above 59
            // would make the DateTime constructor throw.
            DateTime now = this.simulation.timer.Now;

            this.ttAssignmentAdded.ReferenceTime = new DateTime(now.Year, now.Month, now.Day,
                                                                (int)((NumericUpDown)this.orderSentence.Controls["HOURS"]).Value,
                                                                (int)((NumericUpDown)this.orderSentence.Controls["MINUTES"]).Value,
                                                                0);

            // TEMPLATE and FILTER are not always in the sentence. When one is missing, the
            // matching property keeps its earlier value.
            if (this.orderSentence.Controls.ContainsKey("TEMPLATE"))
            {
                ComboBox templates = (ComboBox)this.orderSentence.Controls["TEMPLATE"];
                PlatformItemListTemplateManager.Display selected = (PlatformItemListTemplateManager.Display)templates.SelectedItem;
                this.ttAssignmentAdded.TemplateID = selected.ID;
            }

            if (this.orderSentence.Controls.ContainsKey("FILTER"))
            {
                ComboBox dirs = (ComboBox)this.orderSentence.Controls["FILTER"];
                // The filter direction is the combo's selected string; with no selection it
                // becomes null.
                this.ttAssignmentAdded.FilterDirection = (string)dirs.SelectedItem;
            }
        }

        void FillSpurOrderProperties()
        {
            if (this.editing)
                this.spurAdded = (SpurOrder) this.preparedList.SelectedItems[0].Tag;

            // With no spur chosen the order gets an empty spur name. Otherwise the selected value
            // must be a Spur, and its Name is stored.
            if (((ComboBox) this.orderSentence.Controls["SPUR"]).SelectedValue == null)
            {
                this.spurAdded.Spur = "";
                return;
            }

            this.spurAdded.Spur = ((Spur) ((ComboBox) this.orderSentence.Controls["SPUR"]).SelectedValue).Name;
        }

        /// <summary>
        /// delete an order, test confirmation dialog is enabled
        /// </summary>
        void deleteButton_Click(object sender, EventArgs e)
        {
            // When the expert setting is on, the order is deleted without asking.
            if (Settings.Default.DeletePrepOrdersExpert)
            {
                this.DeleteOrderAndUpdate();
                return;
            }
            const string txt = "Are you sure you want to delete this movement order?";
            // The message comes from the simulation's localisation lookup, with the English text
            // passed in alongside the numeric key.
            string msg = simulation.Loc.Get(3006, txt);
            // The second button, No, is the default, so pressing Enter does not delete.
            DialogResult result = MessageBox.Show(msg, "",
                                                  MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                                  MessageBoxDefaultButton.Button2);
            if (result == DialogResult.Yes)
                this.DeleteOrderAndUpdate();
        }

        private void DeleteOrderAndUpdate()
        {

            // Deletes only when the prepared tab is showing and exactly one order is selected;
            // otherwise nothing is removed.
            if (this.editOrderTabs.SelectedTab == this.PreparedTab && this.preparedList.SelectedItems.Count == 1)
            {
                // The first order is removed with RemoveFirst. Any other order is removed by the
                // MovementOrder object tagged on the list item. In both cases the consist is taken
                // from preparedList.Tag.
                if (this.preparedList.SelectedItems[0].Index == 0)
                    ((Consist)this.preparedList.Tag).PreparedOrders.RemoveFirst();
                else
                    ((Consist)this.preparedList.Tag).PreparedOrders.Remove((MovementOrder)this.preparedList.SelectedItems[0].Tag);

                // The list is rebuilt from the consist's updated prepared orders, and the buttons
                // go back to allowing a new add because no order remains selected.
                this.FillDetails(((Consist)this.preparedList.Tag).PreparedOrders, this.preparedList, ((Consist)this.preparedList.Tag));
                this.SetListButtonsMode(EditMode.AllowAdd);
            }
            // The train list is refreshed even when nothing was deleted.
            this.GetCurrentTrains();
        }
    }
}
