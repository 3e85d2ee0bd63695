/*
 * Builds the editable "sentence" that shows a movement order as a row of labels and input controls
 * inside orderSentence. Each Show method first creates the controls its order kind needs, named
 * after template placeholders such as STATION or TRACK. It then walks the template's tokens,
 * offering each token to ConvertControl (or a hand-written check) and handing the resulting
 * converted flag to ToLabel. Controls keep either the order or their current value in Tag, so
 * their click and selection handlers can find it. Those handlers look up sibling controls by name,
 * mark unset choices with yellowBox and call RunValidityCheck.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using RenviRen.Simulation;
using RenviRen.Infrastructure;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using RenviRen.Vehicles;
using RenviRen.TimeTable;

using Common.Helpers;
using Signals_Basic.Properties;
using RenviRen.Infrastructure.Platforms;

#endregion

namespace Signals_Basic.Forms
{
	public partial class MovementOrdersForm : Form
	{
		#region Fill

		/// <summary>
		/// Fills the combo with valid train numbers only when a consist, start track and end track
		/// are all known. If any of the three is null, the combo is emptied, disabled and given the
		/// Control background.
		/// </summary>
		private void FillTrainIDs(ref ComboBox combo, Consist consist, Track startTrack, Track endTrack, string currentID)
		{
			if (startTrack != null && endTrack != null && consist != null)
			{
				combo.Enabled = true;
				// The simulation decides which timetable entries fit this consist between the two
				// tracks. Only their Train_ID strings go into the combo.
				List<TimeTableItem> trains = new List<TimeTableItem>(simulation.GetValidTrainNumbers(consist, startTrack, endTrack));
				combo.Items.Clear();
				foreach (TimeTableItem x in trains)
					combo.Items.Add(x.Train_ID);

				// If currentID is not among the listed IDs, IndexOf returns -1, and setting
				// SelectedIndex to -1 leaves the combo with no selection.
				if (currentID != null)
					combo.SelectedIndex = combo.Items.IndexOf(currentID);

				combo.BackColor = SystemColors.Window;
			}
			else
			{
				combo.Items.Clear();
				combo.BackColor = SystemColors.Control;
				combo.Enabled = false;
			}
		}

		#endregion

		#region "Get"

		/// <summary>
		/// Tag carries the order, so code that later finds this label can reach the order it
		/// describes.
		/// </summary>
		private Label GetLabel(string value, string name, string hint, MovementOrder order)
		{
			return new Label()
			{
				Name = name,
				Tag = order,
				Font = sentenceFont,
				TextAlign = System.Drawing.ContentAlignment.BottomLeft,
				Padding = new System.Windows.Forms.Padding(0, 5, 0, 0),
				Text = value,
				Margin = Padding.Empty,
				AutoSize = true,
			};
		}

		#endregion

		#region Show Movement Orders - Kinds

		//--- Free Shunting Specify
		private void ShowSpotCarsSpecify(RenviRen.MovementOrders.FreeShunting.SpotCarsSpecifyOrder order, string[] template)
		{
			//--- Clear
			cancelEditingButton.Focus();

			// The combos are built once before the loop. Each one is placed at most where its
			// placeholder token appears in the template.
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);
			ComboBox seqCombo = CreateFreeShuntCombo(order.MovementKind, order.Station, order.Track, order.FreeShuntRegion, order.Sequence);

			bool converted;

			// The template is an ordered list of tokens. Each pass handles one token and ends with
			// ToLabel, so the sentence keeps the template's word order.
			foreach (string item in template)
			{
				// Reset for every token. ToLabel then receives a flag that reflects only this
				// token's matches.
				converted = false;
				//--- Controls
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				ConvertControl(seqCombo, "SEQUENCE", item, ref converted);
				//--- Label
				ToLabel(item, converted);
			}
		} //ShowSpotCarsSpecify

		//--- Free Shunting Stable
		private void ShowStableCars(RenviRen.MovementOrders.FreeShunting.StableCarsOrder order, string[] template)
		{
			//--- Clear
			cancelEditingButton.Focus();

			// The same station, track and sequence combos as in ShowSpotCarsSpecify, built from
			// the stable order's own fields.
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);
			ComboBox seqCombo = CreateFreeShuntCombo(order.MovementKind, order.Station, order.Track, order.FreeShuntRegion, order.Sequence);

			bool converted;

			foreach (string item in template)
			{
				converted = false;
				//--- Controls
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				ConvertControl(seqCombo, "SEQUENCE", item, ref converted);
				//--- Label
				ToLabel(item, converted);
			}
		} //ShowStableCars

		//--- ChangePassengers
		private void ShowChangePassengers(RenviRen.MovementOrders.ChangePassengers order, string[] template)
		{
			//--- Clear
			cancelEditingButton.Focus();

			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			// The ACTION combo is a drop-down list, so the user can only pick from what
			// FillPassengerActions puts in. Changes go to PassengerActionChanged.
			ComboBox passengerAction = new ComboBox();
			passengerAction.Name = "ACTION";
			passengerAction.DropDownStyle = ComboBoxStyle.DropDownList;
			passengerAction.SelectedValueChanged += new EventHandler(PassengerActionChanged);
			passengerAction.Width = 100;

			// Fills the choices and preselects the order's current action.
			FillPassengerActions(passengerAction, order.Action);

			bool converted;

			foreach (string item in template)
			{
				converted = false;
				//--- Controls
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				ConvertControl(passengerAction, "ACTION", item, ref converted);
				//--- Label
				ToLabel(item, converted);
			}
		} //ShowChangePassengers

		//--- Target Order
		private void ShowTargetOrder(RenviRen.MovementOrders.TargetOrder order, string[] template)
		{
			//--- Clear
			cancelEditingButton.Focus();

			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			// The PATH button carries the order's target tracks in its Tag. PathButtonClick reads
			// and replaces that list.
			Button pathButton = CreatePathButton(order);

			bool converted;

			foreach (string item in template)
			{
				converted = false;
				//--- Controls
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(pathButton, "PATH", item, ref converted);
				//--- Label
				ToLabel(item, converted);
			}
		} //ShowTargetOrder

		/// <summary>
		/// Shows the order's target tracks as text, falling back to EMPTY_PATH when the
		/// pretty-printed text is empty. The text is cut to 30 characters by StringHelper.Shorten.
		/// Tag holds a new list built from order.TargetTracks, so the dialog edits that list rather
		/// than the order's own collection.
		/// </summary>
		private Button CreatePathButton(TargetOrder order)
		{
			string tracks = simulation.PrettyPrintTargetOrderTracks(order.TargetTracks);
			if (string.IsNullOrEmpty(tracks))
				tracks = EMPTY_PATH;

			Button b = new Button();
			b.Name = "PATH";
			b.BackColor = SystemColors.Control;
			b.AutoSize = true;
			b.Text = StringHelper.Shorten(tracks, 30);
			b.UseVisualStyleBackColor = true;
			b.Click += new EventHandler(PathButtonClick);
			b.Tag = new List<string>(order.TargetTracks);

			return b;
		}

		/// <summary>
		/// These two flags remember the occupation check boxes of GoToTrackForm between openings.
		/// PathButtonClick passes them in and reads them back.
		/// </summary>
		public bool ShowCurrentOccupation { get => showCurrentOccupation; set => showCurrentOccupation = value; }
		public bool ShowOtherOccupations { get => showOtherOccupations; set => showOtherOccupations = value; }

		/// <summary>
		/// Opens the track-picking dialog for a target order. It gathers which tracks of the chosen
		/// station to suggest and which are occupied, and by whom. The dialog opens only when a
		/// station is entered and the current consist stands on at least one track.
		/// RunValidityCheck runs at the end in every case.
		/// </summary>
		private void PathButtonClick(object sender, EventArgs e)
		{
			Button b = sender as Button;
			// A button whose Tag is missing or not a string list is treated as having an empty
			// path.
			List<string> tracks = b.Tag as List<string> ?? new List<string>();

			// The station is read from the STATION combo in the same sentence, so this handler
			// depends on that control being present under that name.
			ComboBox c = orderSentence.Controls["STATION"] as ComboBox;
			string station = c.Text;

			if (!string.IsNullOrEmpty(station))
			{
				List<string> SpawnTracksOfStation = new List<string>();
				List<string> OccupiedRouteSuggestions = new List<string>();

				// On.Last is the track used to find where the consist stands. With no consist or
				// no occupied track, none of the suggestion lists are built.
				if (CurrentConsist != null && CurrentConsist.On.Count > 0)
				{
					var OccupiedRouteSuggerstionsConsists = new Dictionary<Track, string>();

					// stationStack is the network stack the consist's last track belongs to.
					// routeSuggestionStack is the stack of the station picked in the combo. Either
					// can be null.
					NetworkStack stationStack = simulation.GetNetworkStackByTrack(CurrentConsist.On.Last);
					NetworkStack routeSuggestionStack = simulation.GetNetworkStackByArea(simulation.GetstationKey(station));
					// With an empty path, the code suggests where the route could start. If the
					// consist is on no stack, all access tracks of the target station are
					// suggested. If it is on the target stack, its own tracks there are marked as
					// occupied. If it is on another stack, that stack's access tracks are
					// suggested.
					if (tracks.Count == 0 && routeSuggestionStack != null)
					{
						if (stationStack == null)
						{
							SpawnTracksOfStation = routeSuggestionStack.AccessTrackNames;
						}
						else if (stationStack == routeSuggestionStack)
						{
							// The consist's last track lies inside the target stack. Every track
							// of the consist that is also in that stack is recorded as occupied by
							// the current consist.
							if (routeSuggestionStack.Contains(CurrentConsist.On.Last))
							{
								//--- Spawned on the station itself
								for (int i = 0; i < CurrentConsist.On.Count; i++)
								{
									if (routeSuggestionStack.Contains(CurrentConsist.On[i]))
									{
										OccupiedRouteSuggestions.Add(CurrentConsist.On[i].Description);
										// Dictionary.Add throws on a duplicate key, so each track
										// is mapped to a consist ID only once.
										if (!OccupiedRouteSuggerstionsConsists.ContainsKey(CurrentConsist.On[i]))
											OccupiedRouteSuggerstionsConsists.Add(CurrentConsist.On[i], CurrentConsist.ID);
									}
								}
							}
							else
							{
								//--- Spawned on a neighbouring stack e.g. shunting access
								Track connectedTrack = routeSuggestionStack.TrackConnectedToSpawnTrack(CurrentConsist.On.Last);
								// If no track of the target stack connects to the consist's track,
								// no spawn suggestion is made.
								if (connectedTrack != null)
									SpawnTracksOfStation.Add(connectedTrack.Description);
							}
						}
						else
						{
							// The consist stands on a different stack, so that stack's access
							// tracks are offered as starting points.
							SpawnTracksOfStation = stationStack.AccessTrackNames;
						}
					}
					else if (tracks.Count > 0 && stationStack != null && stationStack == routeSuggestionStack)
					{
						for (int i = 0; i < CurrentConsist.On.Count; i++)
						{
							if (stationStack.Contains(CurrentConsist.On[i]))
							{
								OccupiedRouteSuggestions.Add(CurrentConsist.On[i].Description);
								if (!OccupiedRouteSuggerstionsConsists.ContainsKey(CurrentConsist.On[i]))
									OccupiedRouteSuggerstionsConsists.Add(CurrentConsist.On[i], CurrentConsist.ID);
							}
						}
					}
					// Lists the target stack's tracks that are occupied but not already attributed
					// to the current consist. Each one is mapped to the first other consist found
					// standing on it.
					List<string> OccupiedOtherConsists = new List<string>();

					if (routeSuggestionStack != null)
					foreach (NetworkStack.StackTrack track in routeSuggestionStack.Tracks)
					{
						if (track.Track.Occupied && !OccupiedRouteSuggestions.Contains(track.Track.Description))
						{
							OccupiedOtherConsists.Add(track.Track.Description);
							if (!OccupiedRouteSuggerstionsConsists.ContainsKey(track.Track))
							{
								// The loop runs over an array copy of consistList. It stops at the
								// first matching consist, so a track shared by several consists
								// shows only one ID.
								foreach (Consist consist in simulation.consistList.ToArray())
								{
									if (consist != CurrentConsist && consist.On.Contains(track.Track))
									{
										OccupiedRouteSuggerstionsConsists.Add(track.Track, consist.ID);
										break;
									}
								}
							}
						}
					}
					// Same scan as above, but over the stack's access tracks, so occupation just
					// outside the station is also reported.
					if (routeSuggestionStack != null)
					foreach (NetworkStack.AccessTrack track in routeSuggestionStack.Access)
					{
						if (track.Track.Occupied && !OccupiedRouteSuggestions.Contains(track.Track.Description))
						{
							OccupiedOtherConsists.Add(track.Track.Description);
							if (!OccupiedRouteSuggerstionsConsists.ContainsKey(track.Track))
							{
								foreach (Consist consist in simulation.consistList.ToArray())
								{
									if (consist != CurrentConsist && consist.On.Contains(track.Track))
									{
										OccupiedRouteSuggerstionsConsists.Add(track.Track, consist.ID);
										break;
									}
								}
							}
						}
					}
					// The dialog is disposed by the using block. It receives the station key, the
					// current path, the suggestions, the occupation lists, both display flags and
					// the track-to-consist map.
					using (GoToTrackForm f = new GoToTrackForm(simulation, simulation.GetstationKey(station), tracks,
						SpawnTracksOfStation, OccupiedRouteSuggestions, OccupiedOtherConsists,
						ShowCurrentOccupation, ShowOtherOccupations, OccupiedRouteSuggerstionsConsists))
					{
						f.Location = ScreenHelper.CenterScreen(parent, f);
						// Only an OK result replaces the button's track list and text. Cancelling
						// keeps the previous path.
						if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						{
							List<string> newTracks = new List<string>(f.Tracks);

							b.Tag = newTracks;
							SetPathButtonText(b, newTracks);
						}
						// The occupation display flags are copied back even when the dialog is
						// cancelled.
						ShowCurrentOccupation = f.ShowCurrentOccupation;
						ShowOtherOccupations = f.ShowOtherOccupations;
					}
				}
			}

			// Runs whether or not the dialog was shown, so the form's validity state always
			// follows a path-button click.
			RunValidityCheck();
		}

		/// <summary>
		/// Gives the same text as CreatePathButton: pretty-printed tracks, EMPTY_PATH when empty,
		/// at most 30 characters.
		/// </summary>
		private void SetPathButtonText(Button b, List<string> tracks)
		{
			string text = simulation.PrettyPrintTargetOrderTracks(tracks);
			if (string.IsNullOrEmpty(text))
				text = EMPTY_PATH;

			b.Text = StringHelper.Shorten(text, 30);
		}

		//--- Change Driver
		private void ShowChangeDriver(ChangeDriverOrder order, string[] template)
		{
			//--- Clear
			cancelEditingButton.Focus();

			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			// Drop-down list of driver types. It is named DRIVER but is offered to the template
			// under the ACTION placeholder.
			ComboBox driverType = new ComboBox();
			driverType.Name = "DRIVER";
			driverType.DropDownStyle = ComboBoxStyle.DropDownList;
			driverType.SelectedValueChanged += new EventHandler(driverCombo_SelectedValueChanged);
			driverType.Width = 230;

			FillDriverTypes(driverType, order.DriverType);

			bool converted;

			foreach (string item in template)
			{
				converted = false;
				//--- Controls
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				ConvertControl(driverType, "ACTION", item, ref converted);
				//--- Label
				ToLabel(item, converted);
			}
		} //showChangeDriver

		//--- Spur
		private void ShowSpur(SpurOrder order, string[] template)
		{
			cancelEditingButton.Focus();

			// Tag holds the order so spurCombo_SelectedValueChanged can reach it.
			ComboBox spurCombo = new ComboBox();
			spurCombo.Name = "SPUR";
			spurCombo.Tag = order;
			spurCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			spurCombo.SelectedValueChanged += new EventHandler(spurCombo_SelectedValueChanged);

			FillSpurs(spurCombo);

			bool converted;
			// Handles tokens by itself instead of through ConvertControl and ToLabel. SPUR becomes
			// the combo and every other token becomes a sentence label.
			foreach (string item in template)
			{
				converted = false;

				if (item == "SPUR")
				{
					// The combo is added to the sentence before its selection is set.
					orderSentence.Controls.Add(spurCombo);
					if (!string.IsNullOrEmpty(order.Spur))
					{
						Spur spur = simulation.GetSpurByName(order.Spur);
						if (spur != null)
						{
							// == on object compares references. The saved spur is selected only if
							// GetSpurByName returns the very instance that FillSpurs placed in the
							// data source.
							foreach (Object obj in spurCombo.Items)
								if (obj == spur)
									spurCombo.SelectedIndex = spurCombo.Items.IndexOf(obj);
						}
					}
					converted = true;
				}

				if (!converted)
				{
					orderSentence.Controls.Add(GetSentenceLabel(item));
					converted = true;
				}
			}
			// Run after the whole sentence is built, so the check sees the selected spur.
			RunValidityCheck();
		}

		/// <summary>
		/// Binds the combo to the regular spurs and shows each one by its FriendlyName.
		/// </summary>
		private void FillSpurs(ComboBox spurCombo)
		{
			List<Spur> spurs = simulation.GetRegularSpurs();
			// A constructed Spur named DUMMYSPUR is placed at index 0, ahead of all regular spurs.
			spurs.Insert(0, new Spur("DUMMYSPUR", "", null, null, null));

			spurCombo.DataSource = spurs.ToArray();
			spurCombo.DisplayMember = "FriendlyName";
		}

		//--- Uncouple
		private void ShowUncouple(UncoupleOrder order, string[] template)
		{
			//--- Clear
			cancelEditingButton.Focus();

			//--- Fill Combos
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			// Apart from STATION and TRACK, uncoupling builds its controls inline per token.
			// Several of them read CurrentConsist, so it must be set when this runs.
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			bool converted;

			foreach (string item in template)
			{
				converted = false;
				//--- Controls
				if (item == "IDLEFT")
				{
					// The two text boxes hold the train IDs the left and right parts will carry
					// after uncoupling.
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
					Button indexButton = new Button();
					indexButton.Name = "CHOOSEINDEX";
					indexButton.Tag = order;

					// The button text comes from the consist and the stored uncouple index. Tag
					// keeps the order so indexButton_Click can change that index.
					string indexText = Sim.ComputeUncoupleIndices(CurrentConsist, order.UncoupleIndex);
					indexButton.Text = indexText;
					indexButton.UseVisualStyleBackColor = true;
					indexButton.Padding = Padding.Empty;
					indexButton.Click += new EventHandler(indexButton_Click);
					indexButton.AutoSize = true;
					indexButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

					orderSentence.Controls.Add(indexButton);
					converted = true;
				}
				// The label first gets the token as text. That text is replaced right away by the
				// vehicle at the left side of the split point.
				if (item == "VEHLEFT")
				{
					Label vehLeft = new Label();
					vehLeft.Name = "VEHLEFT";
					vehLeft.Font = sentenceFont;
					vehLeft.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
					vehLeft.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
					vehLeft.Text = item;
					vehLeft.Margin = Padding.Empty;
					vehLeft.AutoSize = true;
					// With one car or fewer there is nothing to split, so "???" is shown instead
					// of a vehicle.
					if (CurrentConsist.Vehicles.CarCount > 1)
						vehLeft.Text = Sim.ComputeUncoupleLeftVehicle(CurrentConsist, order.UncoupleIndex);
					else
						vehLeft.Text = "???";

					orderSentence.Controls.Add(vehLeft);

					converted = true;
				}
				if (item == "VEHRIGHT")
				{
					Label vehRight = new Label();
					vehRight.Name = "VEHRIGHT";
					vehRight.Font = sentenceFont;
					vehRight.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
					vehRight.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
					vehRight.Text = item;
					vehRight.Margin = Padding.Empty;
					vehRight.AutoSize = true;
					// Same rule as for VEHLEFT: the right-hand vehicle is computed only when the
					// consist has more than one car.
					if (CurrentConsist.Vehicles.CarCount > 1)
						vehRight.Text = Sim.ComputeUncoupleRightVehicle(CurrentConsist, order.UncoupleIndex);
					else
						vehRight.Text = "???";

					orderSentence.Controls.Add(vehRight);

					converted = true;
				}
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				if (item == "DIRECTIONLEFT")
				{
					Button directionLeft = new Button();
					directionLeft.Name = "DIRECTIONLEFT";
					directionLeft.UseVisualStyleBackColor = true;
					// Tag is first set to the order's value and then overwritten with Left or
					// Right. Any value other than Left is shown and stored as Right.
					directionLeft.Tag = order.DirectionLeft;
					if (order.DirectionLeft == Direction.Left)
					{
						directionLeft.Image = Resources.dir_left;
						directionLeft.Tag = Direction.Left;
					}
					else
					{
						directionLeft.Image = Resources.dir_right;
						directionLeft.Tag = Direction.Right;
					}
					directionLeft.Padding = Padding.Empty;
					// Shares directionButton_Click with the other direction buttons, which reads
					// the Direction kept in Tag.
					directionLeft.Click += new EventHandler(directionButton_Click);
					directionLeft.AutoSize = true;
					directionLeft.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

					orderSentence.Controls.Add(directionLeft);
					converted = true;
				}
				if (item == "DIRECTIONRIGHT")
				{
					Button directionRight = new Button();
					directionRight.Name = "DIRECTIONRIGHT";
					directionRight.UseVisualStyleBackColor = true;
					// Same rule for the right part: anything but Left becomes Right, both in the
					// image and in Tag.
					directionRight.Tag = order.DirectionRight;
					if (order.DirectionRight == Direction.Left)
					{
						directionRight.Image = Resources.dir_left;
						directionRight.Tag = Direction.Left;
					}
					else
					{
						directionRight.Image = Resources.dir_right;
						directionRight.Tag = Direction.Right;
					}
					directionRight.Padding = Padding.Empty;
					directionRight.Click += new EventHandler(directionButton_Click);
					directionRight.AutoSize = true;
					directionRight.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

					orderSentence.Controls.Add(directionRight);
					converted = true;
				}
				//--- Label
				ToLabel(item, converted);
			}

			//--- Validity Check
			RunValidityCheck();
		} //ShowUncouple

		//--- Couple
		private void ShowCouple(CoupleOrder order, string[] template)
		{
			//--- Clear
			cancelEditingButton.Focus();

			//--- Fill Combos
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			bool converted;

			foreach (string item in template)
			{
				converted = false;
				//--- Controls
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				// A new text box is created on every pass through the loop. Its ID, name and hint
				// are fixed, so each pass builds an equal control for the NEWID placeholder.
				ConvertControl(GetTextBox(order.NewID, "NEWID", "Train ID"), "NEWID", item, ref converted);
				ConvertControl(GetTextBox(order.ID_Partner, "SECONDID", "Train ID"), "SECONDID", item, ref converted);
				// The DIRECTION token is handled by GetDirectionButton, which sets converted
				// itself when it adds the button.
				GetDirectionButton(order.Direction, item, ref converted);
				//--- Label
				ToLabel(item, converted);
			}

			//--- Validity Check
			RunValidityCheck();
		} //showCouple

		/// <summary>
		/// Adds a direction button only when the token is DIRECTION. Tag holds the direction, and
		/// the image shows left for Direction.Left and right for any other value.
		/// </summary>
		private void GetDirectionButton(Direction direction, string item, ref bool converted)
		{
			if (item == "DIRECTION")
			{
				Button directionButton = new Button();
				directionButton.Name = "DIRECTION";
				directionButton.UseVisualStyleBackColor = true;
				directionButton.Tag = direction;
				if (direction == Direction.Left)
					directionButton.Image = Resources.dir_left;
				else
					directionButton.Image = Resources.dir_right;

				directionButton.Padding = Padding.Empty;
				directionButton.Click += new EventHandler(directionButton_Click);
				directionButton.AutoSize = true;
				directionButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

				orderSentence.Controls.Add(directionButton);
				converted = true;
			}
		}

		//--- Renumber
		private void ShowRenumber(RenumberOrder order, string[] template)
		{
			//--- Clear
			cancelEditingButton.Focus();

			//--- Fill Combos
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			bool converted;

			foreach (string item in template)
			{
				converted = false;
				//--- Controls
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				// Renumbering takes a new ID from a text box under the NEWID placeholder, filled
				// from order.RenumberID.
				ConvertControl(GetTextBox(order.RenumberID, "NEWID", "Train ID"), "NEWID", item, ref converted);
				//--- Label
				ToLabel(item, converted);
			}
		} //ShowRenumber

		//--- Timetable Assignment
		private void ShowTTAssignment(TimeTableAssignmentOrder order, string[] template)
		{
			//--- Clear
			cancelEditingButton.Focus();

			//--- Fill Combos
			ComboBox stationCombo = CreateStationCombo(order, order.MovementKind, order.Station);
			ComboBox trackCombo = CreateTrackCombo(order.MovementKind, order.Station, order.Track);

			// The filter and template combos are built before the loop.
			// filterCombo_SelectedValueChanged later finds the template combo by its TEMPLATE
			// name.
			ComboBox filterCombo = CreateFilterCombo(order, "FILTER");
			ComboBox templateCombo = CreateTemplateCombo(order, "TEMPLATE");

			bool converted;

			foreach (string item in template)
			{
				converted = false;
				//--- Controls
				ConvertControl(stationCombo, "STATION", item, ref converted);
				ConvertControl(trackCombo, "TRACK", item, ref converted);
				ConvertControl(GetTextBox(order.RenumberID, "NEWID", "Train ID"), "NEWID", item, ref converted);
				// The up-down controls start at the reference time's hour and minute, bounded by
				// 23 and 0 for hours and by 59 and 0 for minutes.
				ConvertControl(GetUpDown(order.ReferenceTime.Hour, 23, 0, "HOURS", "Hour"), "HOURS", item, ref converted);
				ConvertControl(GetUpDown(order.ReferenceTime.Minute, 59, 0, "MINUTES", "Minute"), "MINUTES", item, ref converted);
				ConvertControl(filterCombo, "FILTER", item, ref converted);
				ConvertControl(templateCombo, "TEMPLATE", item, ref converted);
				//--- Label
				ToLabel(item, converted);
			}
		} //ShowTTAssignment

		/// <summary>
		/// Lists the platform filters with an empty entry at index 0. A saved FilterDirection is
		/// preselected only if it appears in the list. Otherwise the blank entry is chosen and the
		/// box turns yellowBox. For example, a FilterDirection that is missing from Filters shows
		/// as blank and yellow.
		/// </summary>
		private ComboBox CreateFilterCombo(TimeTableAssignmentOrder order, string name)
		{
			ComboBox filterCombo = new ComboBox();
			filterCombo.Name = name;
			filterCombo.Tag = order;
			filterCombo.SelectedValueChanged += new EventHandler(filterCombo_SelectedValueChanged);
			filterCombo.DropDownStyle = ComboBoxStyle.DropDownList;

			List<string> filters = new List<string>(simulation.PlatformItemListTemplates.Filters);
			filters.Insert(0, "");
			filterCombo.Items.AddRange(filters.ToArray());

			if (!string.IsNullOrEmpty(order.FilterDirection) && filterCombo.Items.Contains(order.FilterDirection))
				filterCombo.SelectedIndex = filterCombo.Items.IndexOf(order.FilterDirection);
			else
			{
				filterCombo.SelectedIndex = 0;
				filterCombo.BackColor = yellowBox;
			}

			return filterCombo;
		}

		/// <summary>
		/// The template list depends on the filter. When the order has a FilterDirection, its
		/// templates are loaded for the simulation's language, after a Display with ID -1 as the
		/// blank first entry. Without a filter, the combo stays empty and disabled.
		/// </summary>
		private ComboBox CreateTemplateCombo(TimeTableAssignmentOrder order, string name)
		{
			ComboBox templateCombo = new ComboBox();
			templateCombo.Name = name;
			templateCombo.Tag = order;
			templateCombo.SelectedValueChanged += new EventHandler(templateCombo_SelectedValueChanged);
			templateCombo.DropDownStyle = ComboBoxStyle.DropDownList;

			if (!string.IsNullOrEmpty(order.FilterDirection))
			{
				List<PlatformItemListTemplateManager.Display> templates
					= simulation.PlatformItemListTemplates.GetDisplayList(simulation.Loc.Language, order.FilterDirection);
				templates.Insert(0, new PlatformItemListTemplateManager.Display(-1, ""));
				templateCombo.Items.AddRange(templates.ToArray());
			}
			else
			{
				templateCombo.Enabled = false;
			}

			// Only IDs above zero are searched, so the blank entry with ID -1 is never restored
			// this way. With no filter, Items is empty and nothing is selected.
			if (order.TemplateID > 0)
			{
				foreach (Object obj in templateCombo.Items)
				{
					PlatformItemListTemplateManager.Display t = obj as PlatformItemListTemplateManager.Display;
					if (t.ID == order.TemplateID)
					{
						templateCombo.SelectedItem = obj;
						break;
					}
				}
			}

			return templateCombo;
		}

		/// <summary>
		/// Index 0 is the blank entry, so any real template turns the box to the Window colour and
		/// the blank entry turns it yellow.
		/// </summary>
		private void templateCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			ComboBox b = sender as ComboBox;
			if (b.SelectedIndex > 0)
			{
				b.BackColor = SystemColors.Window;
			}
			else
			{
				b.BackColor = yellowBox;
			}
			RunValidityCheck();
		}

		/// <summary>
		/// Keeps the template combo in step with the filter, but only when a TEMPLATE control is
		/// already in the sentence. A real filter reloads its templates, with the blank entry
		/// first, and marks the template combo yellow until one is picked. The blank filter clears
		/// and disables the template combo and marks the filter yellow.
		/// </summary>
		private void filterCombo_SelectedValueChanged(object sender, EventArgs e)
		{
			if (orderSentence.Controls.ContainsKey("TEMPLATE"))
			{
				ComboBox template = orderSentence.Controls["TEMPLATE"] as ComboBox;
				ComboBox b = sender as ComboBox;
				if (b.SelectedIndex > 0)
				{
					template.Enabled = true;
					string direction = (string)b.SelectedItem;
					List<PlatformItemListTemplateManager.Display> templates
						= simulation.PlatformItemListTemplates.GetDisplayList(simulation.Loc.Language, direction);
					templates.Insert(0, new PlatformItemListTemplateManager.Display(-1, ""));
					// The template combo is rebound through DataSource with DisplayMember "Name",
					// replacing whatever list it held before.
					template.DataSource = templates.ToArray();
					template.DisplayMember = "Name";
					template.BackColor = yellowBox;
					b.BackColor = SystemColors.Window;
				}
				else
				{
					// Clearing DataSource removes the template choices. The template combo cannot
					// be used again until a real filter is picked.
					template.DataSource = null;
					template.BackColor = SystemColors.Control;
					template.Enabled = false;
					b.BackColor = yellowBox;
				}
			}
			RunValidityCheck();
		}
		#endregion
	} //MovementOrdersForm
} //Namespace
