/*
 * Drives the order-editing part of the movement orders form. It fills the train list, the current
 * and prepared order lists for the selected train, and the controls of the order "sentence" being
 * built. SetListButtonsMode switches buttons, lists and colours between browsing, adding and
 * editing. The sentence controls are looked up by name in orderSentence ("TRACK", "SEQUENCE",
 * "PATH" and so on), and each change handler refills the dependent controls before calling
 * RunValidityCheck. While an add or edit is open the train list is disabled, and list changes that
 * arrive meanwhile only set the update flag, so the list is rebuilt later.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


using RenviRen;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using RenviRen.Simulation;
using RenviRen.Drivers;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using Direction = RenviRen.Vehicles.Direction;


namespace Signals_Basic.Forms
{
	public partial class MovementOrdersForm : Form
	{
		/// <summary>
		/// Sets Mode and enables or disables every list and editing control for the given stage.
		/// The supervisor button's visibility is decided first, from settings, training mode and
		/// the state of CurrentConsist, and its enabled state is then set per mode.
		/// </summary>
		void SetListButtonsMode(EditMode editMode)
		{
            // staffIsOn becomes true if any one of the checks below passes; with no consist or no
            // simulation it stays false.
            bool staffIsOn = false;
            if (CurrentConsist != null && simulation != null)
            {
                // A consist whose ID fails IsDisplayable (empty, longer than 6 characters, or not
                // numeric) always qualifies.
                if (!IsDisplayable(CurrentConsist.ID)) staffIsOn = true;
                if (!CurrentConsist.HasDriver && !CurrentConsist.Vehicles.IsCarsOnly) staffIsOn = true;      //show the "staff on" button if the loco has no driver, and if the train is NOT cars only

                // True while departure is still more than 10 minutes away: with departure at
                // 12:30, at 12:15 the check 12:15 < 12:20 passes, but at 12:25 it fails.
                if (CurrentConsist.StationDepartTime > simulation.timer.Now) if (simulation.timer.Now < CurrentConsist.StationDepartTime.AddMinutes(-10)) staffIsOn = true;     //in 10 minutes time, show the staff on button
                if (CurrentConsist.TimeOut > simulation.timer.Now) if (simulation.timer.Now < CurrentConsist.TimeOut.AddMinutes(-10)) staffIsOn = true;     //in 10 minutes time, show the staff on button

                // DateTime.MaxValue marks "not stopped", so the test only runs once a stop time is
                // set; it passes more than 5 minutes after that time.
                if (CurrentConsist.TimeAtWhichTrainStopped < DateTime.MaxValue) if (simulation.timer.Now > CurrentConsist.TimeAtWhichTrainStopped.AddMinutes(5)) staffIsOn = true;      //gone more the 5 mins past when it should have done
            }
            // The expert setting or training mode shows the button whatever staffIsOn says.
            if (Properties.Settings.Default.MovementOrderYardMasterExpert) supervisorButton.Visible = true;
            else if (simulation != null && simulation.TrainingMode) supervisorButton.Visible = true;
            else if (staffIsOn) supervisorButton.Visible = true;
            else supervisorButton.Visible = false;

            // Mode is stored before the switch, so code that reads it sees the new stage even if a
            // case does nothing.
            Mode = editMode;
			switch(editMode)
			{
			    // Browsing with no editing at all: every editing button is off and the reorder
			    // arrows are turned off directly, not through SetReorderMode.
			    case EditMode.Off:
                    {
                        editButton.Enabled = false;

                        addButton.Enabled = false;
                        deleteButton.Enabled = false;

                        editOrderTabs.Enabled = true;
                        doneEditingButton.Enabled = false;
                        cancelEditingButton.Enabled = false;
                        supervisorButton.Enabled = false;
                        orderList.Enabled = true;

                        reorder_down.Enabled = false;
                        reorder_up.Enabled = false;
                        orderSentence.BackColor = System.Drawing.SystemColors.ControlLight;
                        panel2.BackColor = System.Drawing.SystemColors.ControlLight;
                        
                        break;
                    }
			    // Add, edit and delete are offered only when a consist is selected and its orders
			    // are not locked; the list and tabs stay usable.
			    case EditMode.AllowEditAddDelete:
                    {
                        if (CurrentConsist != null && !CurrentConsist.OrdersLocked)
                        {
                            addButton.Enabled = true;
                            editButton.Enabled = true;
                            deleteButton.Enabled = true;
                        }
                        else
                        {
                            addButton.Enabled = false;
                            editButton.Enabled = false;
                            deleteButton.Enabled = false;
                        }
                        editOrderTabs.Enabled = true;
                        doneEditingButton.Enabled = false;
                        cancelEditingButton.Enabled = false;
                        // The supervisor button follows the same lock as the add and edit buttons.
                        if (CurrentConsist != null) supervisorButton.Enabled = !CurrentConsist.OrdersLocked;
                        else supervisorButton.Enabled = false;
                        orderList.Enabled = true;

                        orderSentence.BackColor = System.Drawing.SystemColors.ControlLight;
                        panel2.BackColor = System.Drawing.SystemColors.ControlLight;
                        
                        // The reorder arrows are left to SetReorderMode, which works them out from
                        // the current selection.
                        SetReorderMode();
                        break;
                    }
			    // Same as AllowEditAddDelete, except that delete stays off even for an unlocked
			    // consist.
			    case EditMode.AllowAddEdit:
                    {
                        if (CurrentConsist != null && !CurrentConsist.OrdersLocked)
                        {
                            addButton.Enabled = true;
                            editButton.Enabled = true;
                        }
                        else
                        {
                            addButton.Enabled = false;
                            editButton.Enabled = false;
                        }
                        deleteButton.Enabled = false;

                        editOrderTabs.Enabled = true;
                        doneEditingButton.Enabled = false;
                        cancelEditingButton.Enabled = false;

                        if (CurrentConsist != null) supervisorButton.Enabled = !CurrentConsist.OrdersLocked;
                        else supervisorButton.Enabled = false;
                        orderList.Enabled = true;

                        orderSentence.BackColor = System.Drawing.SystemColors.ControlLight;
                        panel2.BackColor = System.Drawing.SystemColors.ControlLight;
                        
                        SetReorderMode();
                        break;
                    }
			    // Only adding is offered, and only for an unlocked consist; FillDetails uses this
			    // mode after a train is selected.
			    case EditMode.AllowAdd:
                    {
                        editButton.Enabled = false;

                        if (CurrentConsist != null && !CurrentConsist.OrdersLocked)
                        {
                            addButton.Enabled = true;
                        }
                        else
                        {
                            addButton.Enabled = false;
                        }
                        deleteButton.Enabled = false;
                        editOrderTabs.Enabled = true;

                        doneEditingButton.Enabled = false;
                        cancelEditingButton.Enabled = false;
                        if (CurrentConsist != null) supervisorButton.Enabled = !CurrentConsist.OrdersLocked;
                        else supervisorButton.Enabled = false;
                        orderList.Enabled = true;

                        orderSentence.BackColor = System.Drawing.SystemColors.ControlLight;
                        panel2.BackColor = System.Drawing.SystemColors.ControlLight;
                        
                        SetReorderMode();
                        break;
                    }
			    // While an order is being built, the train list and tabs are disabled so the
			    // selection cannot change underneath it; only cancel works until validation moves
			    // the mode to AddValid.
			    case EditMode.Adding:
                    {
                        editButton.Enabled = false;

                        addButton.Enabled = false;
                        deleteButton.Enabled = false;

                        editOrderTabs.Enabled = false;
                        doneEditingButton.Enabled = false;
                        cancelEditingButton.Enabled = true;
                        supervisorButton.Enabled = false;
                        orderList.Enabled = false;

                        reorder_down.Enabled = false;
                        reorder_up.Enabled = false;

                        // The yellow background marks the sentence as being edited.
                        orderSentence.BackColor = yellowControl;
                        panel2.BackColor = yellowControl;
                        
                        break;
                    }
			    // Same lockdown as Adding, but for changing an existing order; EditValid enables
			    // done.
			    case EditMode.Editing:
                    {
                        editButton.Enabled = false;

                        addButton.Enabled = false;
                        deleteButton.Enabled = false;

                        editOrderTabs.Enabled = false;
                        doneEditingButton.Enabled = false;
                        cancelEditingButton.Enabled = true;
                        supervisorButton.Enabled = false;
                        orderList.Enabled = false;

                        reorder_down.Enabled = false;
                        reorder_up.Enabled = false;

                        orderSentence.BackColor = yellowControl;
                        panel2.BackColor = yellowControl;
                        
                        break;
                    }
			    // The order being edited passed validation, so done is enabled next to cancel.
			    case EditMode.EditValid:
                    {
                        editButton.Enabled = false;

                        addButton.Enabled = false;
                        deleteButton.Enabled = false;

                        editOrderTabs.Enabled = false;
                        doneEditingButton.Enabled = true;
                        cancelEditingButton.Enabled = true;
                        supervisorButton.Enabled = false;
                        orderList.Enabled = false;

                        reorder_down.Enabled = false;
                        reorder_up.Enabled = false;

                        orderSentence.BackColor = yellowControl;
                        panel2.BackColor = yellowControl;
                        
                        break;
                    }
			    // An added order passed validation; the controls match EditValid.
			    case EditMode.AddValid:
                    {
                        editButton.Enabled = false;

                        addButton.Enabled = false;
                        deleteButton.Enabled = false;

                        editOrderTabs.Enabled = false;
                        doneEditingButton.Enabled = true;
                        cancelEditingButton.Enabled = true;
                        supervisorButton.Enabled = false;
                        orderList.Enabled = false;

                        reorder_down.Enabled = false;
                        reorder_up.Enabled = false;

                        orderSentence.BackColor = yellowControl;
                        panel2.BackColor = yellowControl;
                        
                        break;
                    }
			    default: break;
			}
		}

        /// <summary>
        /// An empty text box turns yellow to mark a missing value; any text puts back the normal
        /// window colour. Validity is rechecked either way.
        /// </summary>
        void textbox_TextChanged(object sender, EventArgs e)
        {
            TextBox box = (TextBox)sender;
            box.BackColor = System.Drawing.SystemColors.Window;
            if (string.IsNullOrEmpty(box.Text))
            {
                box.BackColor = Color.Yellow;
            }
            RunValidityCheck();
        }
		
		/// <summary>
		/// Picking a station refills the sentence's track combo with the tracks allowed at that
		/// station for the order's kind. The order comes from the station combo's Tag.
		/// </summary>
		void stationCombo_SelectedValueChanged(object sender, EventArgs e)
		{
            ComboBox comboControl = sender as ComboBox;
            comboControl.BackColor = System.Drawing.SystemColors.Window;
            
            //get track dropdown control, fill it up with tracks
			foreach(Control c in orderSentence.Controls)
			{
				// Only the first control named TRACK is refilled, because the loop then breaks.
				if(c.Name == "TRACK")
				{
					ComboBox control = c as ComboBox;
					control.Enabled = true;
					control.BackColor = System.Drawing.SystemColors.Window;
				
                    MovementOrder mo = comboControl.Tag as MovementOrder;
                    
                    FillTrackListForStation(control, comboControl.Text, mo.MovementKind);
					break;
				}
			}
            
            //get the path button, set it to zero paths...
            if (orderSentence.Controls.ContainsKey("PATH"))
            {
                // A path chosen earlier belonged to the old station, so it is cleared to an empty
                // list with the empty-path text.
                orderSentence.Controls["PATH"].Tag = new List<string>();
                orderSentence.Controls["PATH"].Text = EMPTY_PATH;
            }
			
			RunValidityCheck();
		}
		
		/// <summary>
		/// For a spot-cars order, turns the chosen shunt sequence into the track the cars will end
		/// up on, shows it in the RESULT label and refills the NEWID combo. It needs RESULT and
		/// SEQUENCE to exist, and then also reads NEWID.
		/// </summary>
		void shuntCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			if (orderSentence.Controls.ContainsKey("RESULT") && orderSentence.Controls.ContainsKey("SEQUENCE"))     //label showing NEW track we will move to
			{
				Label result = (Label) orderSentence.Controls["RESULT"];

				if (result.Tag is SpotCarsOrder)
				{
					ComboBox sequenceCombo = (ComboBox) orderSentence.Controls["SEQUENCE"];
					ComboBox newIDCombo = (ComboBox) orderSentence.Controls["NEWID"];
					
					FreeShuntingRegion.SequenceInfo info = (FreeShuntingRegion.SequenceInfo) sequenceCombo.SelectedItem;
					
					// A negative sequence number is the "new track" entry, which has no track, so
					// the result falls back to UNKNOWN_TRACK.
					if (info.sequenceNumber >= 0) //if it is a real sequence...
					{
                        string track = info.region.GetSequence(info.sequenceNumber).Track;
                        
                        Track trackClicked = simulation.TrackByDescription(track);
                        
                        // The sequence names a track description that the simulation does not
                        // know, so the train ID choices are filled with no tracks.
                        if (trackClicked == null)
                        {
                            //error occoured - could not find a track with that description...
                            result.Text = UNKNOWN_TRACK;

                            FillTrainIDs(ref newIDCombo, CurrentConsist, null, null, "");
                        }
                        else
                        {                            
                            result.Text = trackClicked.FriendlyName;
                            Track locationTrack = simulation.TrackByDescription(track);

                            // The selected follow-on ID is kept so the refill can try to reselect
                            // it. The handler is detached from the sender while FillTrainIDs runs,
                            // so selection changes made during the refill do not re-enter this
                            // handler.
                            string selFollowID = newIDCombo.SelectedValue as string;

                            (sender as ComboBox).SelectedValueChanged -= shuntCombo_SelectedValueChanged;
                            FillTrainIDs(ref newIDCombo, CurrentConsist, locationTrack, trackClicked, selFollowID);
                            (sender as ComboBox).SelectedValueChanged += shuntCombo_SelectedValueChanged;
                        }
					}
					else	//the "sequence" combo is showing we need a new track...
					{
						result.Text = UNKNOWN_TRACK;

						FillTrainIDs(ref newIDCombo, CurrentConsist, null, null, "");
					}
				}
			}
			
			RunValidityCheck();
		}
		
		/// <summary>
		/// Choosing a track refills whichever dependent control the current order type uses: shunt
		/// sequences, signals, switch locks, or the path for a target order.
		/// </summary>
		void trackCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			ComboBox control = sender as ComboBox;
			control.BackColor = System.Drawing.SystemColors.Window;
			
			if (EditOrderType == EditType.StableCars || EditOrderType == EditType.SpotCarsSpecify || EditOrderType == EditType.SpotCars)	//replenish the sequences showing..
			{
				foreach(Control c in orderSentence.Controls)
				{
					if(c.Name == "SEQUENCE")
					{
						Track track = GetTrackFromTrackInfo(control);

						ComboBox sequenceCombo = c as ComboBox;
						sequenceCombo.Enabled = true;
						sequenceCombo.BackColor = System.Drawing.SystemColors.Window;
	
						if (track != null)
	                    {
							// Stable-cars orders list stable-cars sequences; both spot-car edit
							// types list spot-cars sequences. -1 passes no sequence to preselect.
							SequenceType getType = SequenceType.SpotCars;
							if (EditOrderType == EditType.StableCars) getType = SequenceType.StableCars;
							
							FillShuntSequences(ref sequenceCombo, getType, track.Description, -1);
	                    }
	 				}
				}      
			}
            if (EditOrderType == EditType.PullUp)
            {
                foreach (Control c in orderSentence.Controls)
                {
                    if (c.Name == "SIGNAL")
                    {
                        Track track = GetTrackFromTrackInfo(control);
                        string trackName = "";

                        // With no track found, the signal list is filled for an empty track name.
                        if (track != null)
                        {
                            trackName = track.Description;
                        }

                        FillSignalsForTrack(c as ComboBox, trackName, "");
                    }
                }
            }
            if (EditOrderType == EditType.SwitchLock)
            {
                foreach (Control c in orderSentence.Controls)
                {
                    if (c.Name == "SWITCHLOCK")
                    {
                        // Same pattern as the signal refill, but only the first SWITCHLOCK control
                        // is handled.
                        Track track = GetTrackFromTrackInfo(control);
                        string trackName = "";

                        if (track != null)
                        {
                            trackName = track.Description;
                        }

                        FillGLocksForTrack(c as ComboBox, trackName, "");
                        break;
                    }
                }
            }

            // A target order's path restarts as a one-item list holding the chosen track's
            // description; the button keeps the list in its Tag and shows it as text.
            if (EditOrderType == EditType.Target)						//may have to update "path" label?
			{
				Button pathButton = (Button) orderSentence.Controls["PATH"];
				List<string> order = new List<string>();
				order.Add(GetTrackFromTrackInfo(control).Description);
				
				pathButton.Tag = order;
				SetPathButtonText(pathButton, order);
			}
			
			RunValidityCheck();
		}

		void spurCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			RunValidityCheck();
		}
		
		void driverCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			RunValidityCheck();
		}
		
		/// <summary>
		/// The button's Tag holds the chosen Direction. Left flips to Right, and any other value
		/// flips to Left; the image changes to match.
		/// </summary>
		void directionButton_Click(object sender, EventArgs e)
		{
			Button control = sender as Button;
			Direction getDir = (Direction) control.Tag;
			
			if (getDir == Direction.Left)
			{
				control.Tag = Direction.Right;
				control.Image = Properties.Resources.dir_right;
			}
			else
			{
				control.Tag = Direction.Left;
				control.Image = Properties.Resources.dir_left;
			}
			
			RunValidityCheck();
		}
		
		/// <summary>
		/// Opens the vehicle picker for an uncouple order stored in the button's Tag, then updates
		/// the index text and the left and right vehicle boxes.
		/// </summary>
		void indexButton_Click(object sender, EventArgs e)
		{
			Button button = sender as Button;
			
			// A single-vehicle train has no place to split, so the dialog is never opened.
			if (CurrentConsist.Vehicles.CarCount < 2)
			{
                MessageBox.Show("This uncoupling order appears to be invalid - the train has only 1 vehicle!");
				return;
			}
			
            using (UncoupleSelectionForm selectionscreen = new UncoupleSelectionForm(simulation, CurrentConsist.CurrentDirection, CurrentConsist.Vehicles, ((UncoupleOrder)button.Tag).UncoupleIndex, CurrentConsist.ID))
            {
                selectionscreen.Location = new Point(System.Windows.Forms.Control.MousePosition.X - selectionscreen.Width / 2, System.Windows.Forms.Control.MousePosition.Y - selectionscreen.Height / 2);
                // The picker is centred on the mouse. Once it closes, its SelectedIndex is written
                // back into the order and the Sim helpers build the button text and the VEHLEFT
                // and VEHRIGHT texts from that index.
                selectionscreen.ShowDialog();

                ((UncoupleOrder)button.Tag).UncoupleIndex = selectionscreen.SelectedIndex;

                //work out new text...
                string txt = Sim.ComputeUncoupleIndices(CurrentConsist, selectionscreen.SelectedIndex);

                button.Text = txt;

                //update textbox for vehicles left/right...
                orderSentence.Controls["VEHLEFT"].Text = Sim.ComputeUncoupleLeftVehicle(CurrentConsist, selectionscreen.SelectedIndex);
                orderSentence.Controls["VEHRIGHT"].Text = Sim.ComputeUncoupleRightVehicle(CurrentConsist, selectionscreen.SelectedIndex);
            }
		}

        void orderList_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillDetails();
        }
		
		/// <summary>
		/// Shows the selected train's two order lists and its location, or falls back to the Off
		/// mode when not exactly one train is selected.
		/// </summary>
		void FillDetails()
		{
            if (orderList.SelectedItems.Count == 1)
            {
                // orderlistIndex and CurrentConsist are taken from the selected item, whose Tag
                // holds the Consist.
                orderlistIndex = orderList.Items.IndexOf(orderList.SelectedItems[0]);

                CurrentConsist = (Consist)orderList.SelectedItems[0].Tag;

                FillDetails(CurrentConsist.CurrentOrders, currentList, CurrentConsist);
                FillDetails(CurrentConsist.PreparedOrders, preparedList, CurrentConsist);

                SetCurrentTabText(CurrentConsist.ID);
                SetPreparedTabText(CurrentConsist.ID);

                // A new selection starts in AllowAdd, which offers adding only, and only when the
                // orders are not locked.
                SetListButtonsMode(EditMode.AllowAdd);

                if (CurrentConsist.On.Count > 0)
                {
                    // A train standing still in a block also shows its distance to the next
                    // signal. Convert.ToInt32 rounds to nearest, with halves going to the even
                    // number: 152.5 m shows as 152 m and 153.5 m as 154 m.
                    if (CurrentConsist.On.Last.TrackType == Track.Type.Block && CurrentConsist.Speed == 0)
                    {
                        int distance = Convert.ToInt32(CurrentConsist.CurrSigProfile.DistanceToNextSignal);		//to the end of THIS block

                        // With no signal ahead, only the distance is shown.
                        if (CurrentConsist.signalAhead != null)
                        {
                            string signal = CurrentConsist.signalAhead.Description;
                            textinfoLabel.Text = CurrentConsist.LastUILocation + " (" + distance.ToString() + " m - s" + signal + " )";
                        }
                        else
                        {
                            textinfoLabel.Text = CurrentConsist.LastUILocation + " (" + distance.ToString() + " m)";
                        }
                    }
                    else
                    {
                        textinfoLabel.Text = CurrentConsist.LastUILocation;
                    }

                }
            }
            else
            {
                SetModeToOff();
                textinfoLabel.Text = "";
            }
            
		}

        /// <summary>
        /// An ID counts as displayable only if it is non-empty, at most 6 characters and numeric
        /// according to StringHelper: "1234" passes, while "1234567" and "A12" fail.
        /// SetListButtonsMode uses a failure as one reason to show the supervisor button.
        /// </summary>
        bool IsDisplayable(string ID)
        {
           bool ok = true;     //by default the ID is ok

           if (string.IsNullOrEmpty(ID))
           {
               ok = false;
           }
                //Too long
           else if (ID.Length > 6) ok = false;
           else if (!Common.Helpers.StringHelper.IsNumeric(ID)) ok = false;

           return ok;
        }

        void simulation_OnDeSpawn(Consist consist)
        {
            RemoveTrainFromOrderList(consist);
        }
		void schedule_OnSpawn(Consist spawned, DateTime time)
		{
			AddTrainToOrderList(spawned);
		}

        /// <summary>
        /// A changed set of orders only raises the update flag; the list is rebuilt later, for
        /// example when editing is cancelled.
        /// </summary>
        void consistList_onMovementOrdersChange(Consist train)
        {
            RequireUpdate = true;
        }

        /// <summary>
        /// The tab reads as the localised heading, three spaces, the ID and two spaces; an empty ID
        /// leaves just the heading.
        /// </summary>
        void SetCurrentTabText(string ID)
        {
           string left = "   ";
           string right = "  ";

           if (string.IsNullOrEmpty(ID))
           {
               left = "";
               right = "";
           }

           CurrentTab.Text = simulation.Loc.Get(3001, "Current Orders") + left + ID + right;
       }

        void SetPreparedTabText(string ID)
        {
            string left = "   ";
            string right = "  ";

            if (string.IsNullOrEmpty(ID))
            {
                left = "";
                right = "";
            }

            PreparedTab.Text = simulation.Loc.Get(3002, "Prepared Orders") + left + ID + right;
        }

		/// <summary>
		/// Relies on the prepared orders being the second tab page and the current orders the
		/// first.
		/// </summary>
		public TabPage PreparedTab
		{
			get{
				return editOrderTabs.TabPages[1];
			}
		}
		public TabPage CurrentTab
		{
			get{
                return editOrderTabs.TabPages[0];
			}
		}

		void AddTrainToOrderList(Consist train)
		{
            // The list is disabled while an order is being added or edited. Changes that arrive
            // then are deferred by setting requireUpdate instead of changing the list (not the property,
            // whose rebuild would land here again).
            if (orderList.Enabled)
			{
                // An item made this way starts with one empty sub-item, so the added columns come
                // after it in order: ID, current order count, prepared order count.
                ListViewItem newItem = new ListViewItem();
                newItem.Tag = train;
				newItem.SubItems.Add(train.ID);		//main ID for the train
				// Counts read like "3 " plus ORDER_STRING, or "1 " plus ORDER_STRING_SINGULAR.
				newItem.SubItems.Add(train.CurrentOrders.Count + " " + CorrectOrderString(train.CurrentOrders.Count));
				newItem.SubItems.Add(train.PreparedOrders.Count + " " + CorrectOrderString(train.PreparedOrders.Count));
				
                orderList.Items.Add(newItem);
			}
			else
			{
				requireUpdate = true;
			}
		}

        /// <summary>
        /// Only exactly 1 takes the singular text; 0 and every larger count use ORDER_STRING.
        /// </summary>
        string CorrectOrderString(int count)
        {
            if (count == 1)
            {
                return ORDER_STRING_SINGULAR;
            }
            return ORDER_STRING;
        }
        
		/// <summary>
		/// The item is found by reference equality on its Tag. A consist that is not in the list
		/// changes nothing, and a disabled list defers the change through requireUpdate.
		/// </summary>
		void RemoveTrainFromOrderList(Consist consist)
		{
            if (orderList.Enabled)
			{
                //get train item from list...
                ListViewItem itemToRemove = null;
                foreach (ListViewItem item in orderList.Items)
                {
                    if (item.Tag == consist) { itemToRemove = item; break; }
                }
				
                if (itemToRemove != null)
                {
                    orderList.Items.Remove(itemToRemove);                   
                }
			}
			else
			{
				requireUpdate = true;
			}
		}
		
		/// <summary>
		/// Rebuilds the train list from the simulation's consists, keeping the selected train
		/// selected through its Guid.
		/// </summary>
		void GetCurrentTrains()
		{
			string currTrainGuid = "";
            
            if (orderList.SelectedItems.Count == 1)
			{
                currTrainGuid = ((Consist)orderList.SelectedItems[0].Tag).Guid;
			}
			
            orderList.Items.Clear();

            
            foreach (Consist train in simulation.consistList.ToArray())
			{
                // Consists made only of cars are never listed. A train with a driver is always
                // added; a train without one is added only when showUnstaffed is set.
                if (!train.Vehicles.IsCarsOnly)
                {
                    if ((showUnstaffed && !train.HasDriver) || train.HasDriver) AddTrainToOrderList(train);
                }
			}
			
            // Sorting happens before reselection, so the reselected item is the one EnsureVisible
            // scrolls to.
            orderList.Sort();
			
			//see if we can reselect previously selected train...
			if (!string.IsNullOrEmpty(currTrainGuid))
			{
                foreach (ListViewItem item in orderList.Items)
				{
					if (((Consist)item.Tag).Guid == currTrainGuid)
					{
						item.Selected = true;
						item.EnsureVisible();
						break;
					}
				}
			}
        }

        /// <summary>
        /// Fills one order list with a phrase for each order and keeps the order in each item's
        /// Tag. The consist goes in the list's Tag, which addButton_Click reads back from
        /// currentList.
        /// </summary>
        void FillDetails(IEnumerable<MovementOrder> movementOrderList, ListView list, Consist consist)
        {
            list.Items.Clear();

            foreach (MovementOrder mo in movementOrderList)
            {
                ListViewItem l = new ListViewItem();
                l.SubItems.Add(simulation.ConvertOrderToPhrase(CurrentConsist, mo));
                l.Tag = mo;

                list.Items.Add(l);
            }

            list.Tag = consist;

            // The reorder arrows depend on the list contents, so they are recomputed after each
            // refill.
            SetReorderMode();
        }
		
		#region Sentence Functions
		/// <summary>
		/// Clears the Sentence control
		/// </summary>
		void ClearSentence()
		{
			orderSentence.Controls.Clear();
		}
		
		/// <summary>
		/// Fills the track combo with the station's tracks that allow this order kind. Stack tracks
		/// are left out, and some kinds also need switch locks or shunt sequences on the track.
		/// </summary>
		void FillTrackListForStation(ComboBox trackCombo, string station, MovementOrder.Kind kind)
		{
			trackCombo.Items.Clear();
			station = simulation.GetstationKey(station);
			
			// The "unspecified" entry is offered only if every track at the station allows the
			// kind, and never for the five kinds that must name a particular track.
			if (simulation.MovementOrderPermissions.AllowedAll(station, kind) &&
                kind !=  MovementOrder.Kind.SpotCars &&
                kind !=  MovementOrder.Kind.StableCars &&
                kind !=  MovementOrder.Kind.PullUp &&
           		kind !=  MovementOrder.Kind.SwitchLock &&
                kind !=  MovementOrder.Kind.ChangePassengers)
			{
				trackCombo.Items.Add(new TrackInfo(unspecified));
			}
			
			foreach(Track t in simulation.GetTrackForStation(station))
			{
				//check for global restrictions...
				if (t.IsStack == false && simulation.MovementOrderPermissions.Allowed(station, t, kind))
				{
					// Switch-lock orders list only tracks with at least one switch lock; stable
					// and spot orders list only tracks with sequences of that type.
					if (kind == MovementOrder.Kind.SwitchLock)
					{
						if (t.SwitchLocks.Count > 0)
						{
                            trackCombo.Items.Add(new TrackInfo(t));
						}
					}
					else if (kind == MovementOrder.Kind.StableCars)
					{
						if (simulation.HasSequencesFor(t, SequenceType.StableCars) == true)
						{
                            trackCombo.Items.Add(new TrackInfo(t));
						}
					}
					else if (kind == MovementOrder.Kind.SpotCars)
					{
						if (simulation.HasSequencesFor(t, SequenceType.SpotCars) == true)
						{
                            trackCombo.Items.Add(new TrackInfo(t));
						}
					}
					else
					{
                        trackCombo.Items.Add(new TrackInfo(t));
					}
				}
			}

            
			//if no tracks available, clear and disable combo...
			if (string.IsNullOrEmpty(trackCombo.Text))
			{
				// When nothing is shown, the first entry is picked if there is one. With no
				// entries at all the combo is greyed out and disabled, and for a switch-lock order
				// the lock combo is refilled too: the empty track combo gives it an empty track
				// name when the lookup finds no track.
				if (trackCombo.Items.Count > 0)
				{
				    //if no selection, try selecting the first...
					trackCombo.SelectedIndex = 0;
                    trackCombo.BackColor = System.Drawing.SystemColors.Window;
					trackCombo.Enabled = true;
				}
				else
				{
                    trackCombo.BackColor = System.Drawing.SystemColors.Control;
					trackCombo.Enabled = false;
					
                    if (EditOrderType == EditType.SwitchLock)
                    {
                        foreach (Control c in orderSentence.Controls)
                        {
                            if (c.Name == "SWITCHLOCK")
                            {
                                Track track = GetTrackFromTrackInfo(trackCombo);
                                string trackName = "";

                                if (track != null)
                                {
                                    trackName = track.Description;
                                }

                                FillGLocksForTrack(c as ComboBox, trackName, "");
                                break;
                            }
                        }
                    }
				}
			}
		}
		
		/// <summary>
		/// Lists every Driver.Type as localised text and selects the one equal to current.
		/// retSelect stops growing once the match is seen: for values A, B, C with current B it
		/// ends at 1. With no match it reaches the last index, so the last entry is selected.
		/// </summary>
		void FillDriverTypes(ComboBox driverCombo, Driver.Type current)
		{
			driverCombo.Items.Clear();
            int retSelect = -1;
            bool setSelect = false;
    
			foreach(Driver.Type newType in Enum.GetValues(typeof(Driver.Type)))
			{
				driverCombo.Items.Add(Driver.LocalisedHandoverAction(simulation.Loc, newType));
                if (setSelect == false) retSelect++;
				if(newType == current) setSelect = true;
			}
			
			if (driverCombo.Items.Count > 0)
			{
                driverCombo.SelectedIndex = retSelect;
			}
		}
		
		
		/// <summary>
		/// Same selection scheme as FillDriverTypes, applied to the passenger actions.
		/// </summary>
		void FillPassengerActions(ComboBox combo, ChangePassengers.PassengerAction current)
		{
			combo.Items.Clear();
            int retSelect = -1;
            bool setSelect = false;
            
            
			foreach(ChangePassengers.PassengerAction newType in Enum.GetValues(typeof(ChangePassengers.PassengerAction)))
			{
				combo.Items.Add(ChangePassengers.LocalisedAction(simulation.Loc, newType));
                if (setSelect == false) retSelect++;
				
                if(newType == current) setSelect = true;
			}
			
			if (combo.Items.Count > 0)
			{
                combo.SelectedIndex = retSelect;
			}
		}
		
		void PassengerActionChanged(object sender, EventArgs e)
		{
			RunValidityCheck();
		}
		#endregion

        private void editButton_Click(object sender, EventArgs e)
        {
            EnterEditMode();
        }

        /// <summary>
        /// Opens the selected order for editing. Edits always happen on the prepared list, so a
        /// current order is first carried over to the same position there.
        /// </summary>
        private void EnterEditMode()
        {
            // Prepared orders the train already has need not line up with its current orders, so
            // a current order has no known place among them: the order to edit is picked there.
            if (editOrderTabs.SelectedTab == CurrentTab && CurrentConsist.PreparedOrders.Count > 0)
            {
                editOrderTabs.SelectedTab = PreparedTab;
                return;
            }
            this.SuspendLayout();


            // editing is set before the lists are touched, so code that runs during the refill
            // below sees that an edit is under way.
            editing = true;
            if (editOrderTabs.SelectedTab == CurrentTab)
            {
                // The current list must have a selected item. Its position is reused on the
                // prepared list, which matches because the prepared orders are copied from the
                // current ones.
                int oldIndex = currentList.Items.IndexOf(((ListView)currentList).SelectedItems[0]);
                if (CurrentConsist.PreparedOrders.Count == 0)
                {
                    CurrentConsist.PreparedOrders = new MovementOrderList(CurrentConsist.CurrentOrders);

                    this.FillDetails(CurrentConsist.PreparedOrders, preparedList, CurrentConsist);
                    // The train list is rebuilt so its prepared-order count shows the new copy.
                    GetCurrentTrains();
                }

                editOrderTabs.SelectedTab = PreparedTab;
                preparedList.Items[oldIndex].Selected = true;

                // Editing disables the train list, so spawns and despawns from now on are deferred
                // until the edit ends.
                SetListButtonsMode(EditMode.Editing);

                ShowOrder((MovementOrder)preparedList.SelectedItems[0].Tag);
            }
            else
            {
                // Already on the prepared tab: the order selected there is opened directly.
                SetListButtonsMode(EditMode.Editing);
                ShowOrder((MovementOrder)preparedList.SelectedItems[0].Tag);
            }



            this.ResumeLayout();
            
        }

        /// <summary>
        /// After Reset, any list changes deferred during the edit are applied by rebuilding the
        /// train list.
        /// </summary>
        private void cancelEditingButton_Click(object sender, EventArgs e)
        {
            Reset();
            if (RequireUpdate)
            {
                GetCurrentTrains();
            }
        }

        /// <summary>
        /// As with editing, adding works on the prepared orders: if none exist yet, the current
        /// orders are copied first. Then the order-type menu opens at the add button.
        /// </summary>
        private void addButton_Click(object sender, EventArgs e)
        {
            if (editOrderTabs.SelectedTab == CurrentTab)
            {
                if (CurrentConsist.PreparedOrders.Count == 0)
                {
                    CurrentConsist.PreparedOrders = new MovementOrderList(CurrentConsist.CurrentOrders);

                    this.FillDetails(CurrentConsist.PreparedOrders, preparedList, (Consist)currentList.Tag);
                }
                editOrderTabs.SelectedTab = PreparedTab;
            }
            chooseOrderType.Show(addButton, new Point(0, 0));
        }
        
        private void renumberToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a new user-created turnaround order, shows its sentence filled from the
        /// simulation's template for this consist, and enters Adding mode. That mode locks the
        /// lists until the order is finished or cancelled.
        /// </summary>
        private void turnaroundToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EditOrderType = EditType.Turnaround;
            turnaroundAdded = new TurnaroundOrder(int.MinValue, int.MinValue, "", "", "", -1);
            turnaroundAdded.UserCreated = true;
            ShowTurnaround(turnaroundAdded, simulation.GetMOTemplate(CurrentConsist, turnaroundAdded));
            SetListButtonsMode(EditMode.Adding);
        }
	}
}
