/*
 * Main form code that reacts to simulation, timer and dialog events, and loads a simulation
 * session into the workspace. FinalizeLoading runs once the simulation has loaded. It wires the
 * salary and notebook events, docks and places the child windows, starts the background loads and
 * closes the wait form. The timer handlers keep the speed label current and, when a server exists,
 * broadcast the sim time to connected clients. ShowStartScreen is the hub the user returns to
 * after closing or ending a session. It re-opens itself recursively until a session loads or the
 * user exits.
 */
namespace Signals_Basic
{
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.IO.Ports;
	using System.Reflection;
	using System.Threading;
	using System.Security.AccessControl;
	using System.Security.Cryptography;
	using System.Security.Principal;
	using System.Text;
	using System.Timers;
	using System.Windows.Forms;
	using Common;
	using Common.Data;
	using Common.Helpers;
	using Common.Network;
	using Common.Network.Packets;
	using Common.Network.Sockets;
	using Common.Multiplayer;
	using Common.Multiplayer.MPErrors;
	using Common.Multiplayer.MPSessions;
	using Common.Multiplayer.MPTypes;
	using Common.Threading;
	using Common.Widgets;
	using Common.Wrappers;
	using Common.Zip;
	using RenviRen.Algorithms;
	using RenviRen.Comm;
	using RenviRen.Signalling;
	using RenviRen.Simulation;
	using RenviRen.Simulation.Scenarios;
	using RenviRen.Multiplayer.Semaphor;
	using RenviRen.GamePlay;
	using RenviRen.GamePlay.WrittenOrders;
	using RenviRen.System;
	using Signals_Basic.Forms;
	using RenviRen.TimeTable;
	using RenviRen.Vehicles;
	using RenviRen.Trackside;
	using RenviRen.TimeTable.Exporter;
	using RenviRen.TimeTable.Importer;
	using EString     = Common.Technical.CheckedString;
	using EStringList = Common.Technical.CheckedStringCollection;
	using Timer = System.Windows.Forms.Timer;

	public partial class Main : System.Windows.Forms.Form
	{
		#region Handlers : custom
		/// <summary>
		/// F12 is the only key handled here, and it toggles the timetable viewer. When the viewer
		/// opens, it jumps to the last called train, and that ID is then cleared so a later F12
		/// does not reuse it.
		/// </summary>
		private void sim_onFunctionKeyPressed(int fKey) {
			//show f12 screen
			if(fKey == 12) {
				if(TimeTableViewer.Visible) {
					TimeTableViewer.Hide();
				} else {
					TimeTableViewer.ShowWithTrainID(sim.LastCalledTrainID);
					sim.LastCalledTrainID = string.Empty;
					TimeTableViewer.Show();
					TimeTableViewer.BringToFront();
				}
			}
		}
		
		/// <summary>
		/// Handles a written crossing order for a conversation. If a multiplayer client owns the
		/// request, it is forwarded as a packet and the conversation state is left alone. Otherwise
		/// a local dialog collects the order and sets the conversation to successState or
		/// failState.
		/// </summary>
		private void sim_onWrittenOrderCrossing(CommConversation conversation, int successState, int failState, string multiPlayerID) {
            if (sim != null)
            {
                bool hasCalledTrain = false;
                if (conversation.CalledTrain != null) { hasCalledTrain = true; }
                // Down is only a default; both branches below overwrite it, from the called train
                // or from the red cap's direction toward the selected destination.
                RenviRen.Vehicles.Direction direction = RenviRen.Vehicles.Direction.Down;
                if (hasCalledTrain)
                {
                    direction = conversation.CalledTrain.CurrentDirection;
                }
                else
                {
                    direction = conversation.CalledRedCap.Direction(conversation.SelectedDestination);
                }

                J2xSocket client = null;

                // Remote routing needs all four conditions: an existing server, an active server,
                // a non-empty ID and a connected client. IsClientConnected also fills client
                // through the ref parameter, which SendTo uses.
                if (NetworkManagerServer != null && NetworkManagerServer.IsActive && 
                    !String.IsNullOrEmpty(multiPlayerID) && NetworkManagerServer.IsClientConnected(multiPlayerID, ref client))
                {
                    // With a train, the packet carries the train ID and an empty destination.
                    // Without one, it carries an empty train ID and the selected destination. The
                    // vehicle direction is cast to the multiplayer Direction type.
                    if (hasCalledTrain)
                    {
                        NetworkManagerServer.SendTo(client,
                            new WrittenOrderRequestPacket(conversation.CalledTrain.ID, "", sim.ThisBox, "",
                            sim.timer.Now, (Common.Multiplayer.MPTypes.Direction)direction, hasCalledTrain,
                            successState, failState));
                    }
                    else
                    {
                        NetworkManagerServer.SendTo(client,
                            new WrittenOrderRequestPacket("", "", sim.ThisBox, conversation.SelectedDestination,
                            sim.timer.Now, (Common.Multiplayer.MPTypes.Direction)direction, hasCalledTrain,
                            successState, failState));
                    }
                }
                else
                {
                    WrittenOrderWindow.VisualType type = WrittenOrderWindow.VisualType.Modern;
                    // The visual style of the dialog comes from the user setting; Modern is used
                    // unless classic crossing orders are enabled.
                    if (Properties.Settings.Default.UseClassicCrossingWO)
                    {
                        type = WrittenOrderWindow.VisualType.Classic;
                    }
                    using (WrittenOrderWindow ow = new WrittenOrderWindow(sim, direction, type))
                    {
                        RRCrossingWrittenOrder order;
                        if (hasCalledTrain)
                        {
                            order = new RRCrossingWrittenOrder(conversation.CalledTrain.ID, "", sim.ThisBox, sim.timer.Now);
                        }
                        else
                        {
                            order = new RRCrossingWrittenOrder(new RRCrossingWrittenOrder("", "", sim.ThisBox, sim.timer.Now));
                        }
                        ow.Order = order;
                        // On OK, the crossings the dialog gathered go to the called train's
                        // conversation list, or to the red cap under the selected destination. Any
                        // other dialog result sets failState and stores nothing.
                        if (ow.ShowDialog() == DialogResult.OK)
                        {
                            conversation.State = successState;
                            if (hasCalledTrain)
                            {
                                conversation.WOCrossings.AddRange(order.Crossings);
                            }
                            else
                            {
                                conversation.CalledRedCap.Add(conversation.SelectedDestination, order.Crossings);
                            }
                        }
                        else
                        {
                            conversation.State = failState;
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Shows a route message in neutral system colours, which replaces any highlight colours
		/// left by an earlier message.
		/// </summary>
		private void routeList_onRouteMessage(string message) {
			routeFeedbackLabel.Text = message;
			routeFeedbackLabel.ForeColor = SystemColors.ControlText;
			routeFeedbackLabel.BackColor = SystemColors.Control;
		}
		
		private void sim_onCoworkerReminder(string text, string soundPath) {
			routeFeedbackLabel.Text = text;
			// The blink target is set to the current time along with the reminder text.
			this.messageBlinkTimeTarget = DateTime.Now;
			this.TryPlaySound(soundPath);
		}

		/// <summary>
		/// The player is created on first use with the volume setting read at that moment, and the
		/// same instance is reused afterwards.
		/// </summary>
		private Mp3Player CoworkerSounds {
			get
			{
				return coworkerSounds ?? (coworkerSounds = new Mp3Player(Signals_Basic.Properties.Settings.Default.Volume));
			}
		}
		
		/// <summary>
		/// A sound is dropped rather than queued when the file is missing or the player is still
		/// busy.
		/// </summary>
		private void TryPlaySound(string soundPath) {
			if(File.Exists(soundPath))
			{
				if(!this.CoworkerSounds.IsBusy)
				{
					this.CoworkerSounds.Play(soundPath);
				}
			}
		}

		#endregion

		/// <summary>
		/// Produces a timestamp name of year, month, day, hour and minute followed by ".txt". Two
		/// calls in the same minute give the same name.
		/// </summary>
		private static string LogName()
        {
			return DateTime.Now.ToString("yyyyMMddHHmm") + ".txt";
		}
		
		/// <summary>
		/// Pauses the simulation while the modal briefing is open, then shows the notebook and
		/// restarts the sim. BriefingShown is set so later notebook messages can open the notebook
		/// themselves.
		/// </summary>
		private void BriefPlayer() {
			sim.Pause();
			using (BriefingForm briefingForm = new BriefingForm(this)) {
				briefingForm.SetText(this.ComputeBriefing());
				briefingForm.SetDateTime(this.ComputeLongDate());
				briefingForm.SetSpecialDate(this.SpecialDateString());
				briefingForm.SetSunRise(DateHelper.FormatTime(sim.SunRiseTime));
				briefingForm.SetSunSet(DateHelper.FormatTime(sim.SunSetTime));
				briefingForm.SetVisibility(this.visibilityLabel.Text);
				briefingForm.SetTemperature(sim.CurrentTemperature.ToString("0.0") + " °C");
				
				Screen thisScreen = Screen.FromHandle(this.Handle);
				// Centres the form in the working area of the screen that holds this window. For
				// example, a width of 1920 and a form of 800 give (1920-800)/2 = 560 plus the
				// area's left edge. If the form is wider than the area, Math.Abs turns the
				// negative offset positive, so the form still starts inside the area.
				briefingForm.Left = Math.Abs((thisScreen.WorkingArea.Width - briefingForm.Width) / 2) + thisScreen.WorkingArea.Left;
				briefingForm.Top = Math.Abs((thisScreen.WorkingArea.Height - briefingForm.Height) / 2) + thisScreen.WorkingArea.Top;
				
				briefingForm.ShowDialog();
				this.BriefingShown = true;
			}
			NoteBook.Show();
			sim.Start();
		}
		
		/// <summary>
		/// Notes are appended from the last one to the first, so the newest note heads the
		/// briefing. With no notes, a localized greeting and a "no notes" line are used instead.
		/// </summary>
		private string ComputeBriefing() {
			string[] notes = NoteBook.GetNotes();
			StringBuilder builder = new StringBuilder();
			
			if(notes.Length > 0) {
				for(int i = notes.Length - 1; i >= 0; i--) {
					builder.AppendLine(notes[i]);
				}
			} else {
				builder.AppendLine(this.Loc.Get(87, "Good Day!"));
				builder.AppendLine();
				builder.AppendLine(this.Loc.Get(88, "I don't have any special scheduling notes for you."));
			}
			
			return builder.ToString();
		}
		
		#region Handlers : Sim
		/// <summary>
		/// The four danger label handlers copy the panel's current cursor onto the catenary
		/// switches form while placing or removing is active, and restore the default cursor when
		/// it ends.
		/// </summary>
		private void sim_removingDangerLabelDisabled() {
			CatenarySwitchesForm.Cursor = Cursors.Default;
		}
		
		private void sim_removingDangerLabelActivated() {
			CatenarySwitchesForm.Cursor = sim.panel.Cursor;
		}
		
		private void sim_placingDangerLabelDisabled() {
			CatenarySwitchesForm.Cursor = Cursors.Default;
		}
		
		private void sim_placingDangerLabelActivated() {
			CatenarySwitchesForm.Cursor = sim.panel.Cursor;
		}
		
		private void sim_visibilityChange()
		{
			this.UpdateVisibilityText();
		}
		
		private void sim_temperatureChange()
		{
			this.UpdateTemperatureText();
		}
		
		private void sim_sunTransitionChange()
		{
			this.UpdateDateTimeText();
		}
		
		/// <summary>
		/// The order of window placement matters. Default positions chain off earlier windows: the
		/// time panel sits below the main panel, the comm form to the right of the time panel, the
		/// location form to the right of the comm form, and the trans form below the panel and comm
		/// form. Moving a block would make those defaults read stale sizes.
		/// </summary>
		private void FinalizeLoading() {
			wf.SetText(this.Loc.Get(7112));
			
			// The salary label is coloured and filled once here; after that it follows
			// salaryChange events.
			sim.salary.salaryChange += new SalaryChange(salary_salaryChange);
			
			if(sim.salary.CurrentSalary < 0) {
				salaryLabel.ForeColor = Color.Red;
			} else {
				salaryLabel.ForeColor = Color.Black;
			}
			
			sim.hglCommForm.OnSendToNotebook += new OnSendItemToNotebook(hglCommForm_OnSendToNotebook);
			
			salaryLabel.Text = " ƒ " + sim.salary.CurrentSalary;
			
			this.SetSimSpeedLabel();
			
			UpdateVisibilityText();
			UpdateDateTimeText();
			visibilityLabel.Visible = true;
			temperatureLabel.Visible = true;
			riseSetLabel.Visible = true;
			riseLabel.Visible = true;
			setLabel.Visible = true;
			salaryLabel.Visible = true;
			spacer2.Visible = true;
			speedLabel.Visible = true;
			longDateLabel.Visible = true;
			routeFeedbackLabel.Visible = true;
			routeFeedbackLabel.Text = "";
			this.washroomBar.Image = (Image)urineMeter.GetImage();
			this.washroomBar.Visible = Properties.Settings.Default.BreaksEnable;
			this.MPStateLabel.Visible = false;
			
			// Scenarios hide every save control, and free play shows them.
			if(sim.Scenario != null)
			{
				this.lastSavedLabel.Visible = false;
				this.lastSavedToolStripLabel.Visible = false;
				this.saveAsToolStripMenuItem.Visible = false;
				this.saveToolStripMenuItem.Visible = false;
			}
			else
			{
				this.lastSavedLabel.Visible = true;
				this.lastSavedToolStripLabel.Visible = true;
				this.saveAsToolStripMenuItem.Visible = true;
				this.saveToolStripMenuItem.Visible = true;
			}
			
			sim.panel.MdiParent = this;
			sim.panel.Visible = true;
			sim.panel.Show();
			
			// Magnifier copying is suspended while windows are created and moved, then re-enabled
			// and forced to refresh once the layout is done.
			MagnifierForm.bypassCopy = true;
			
			if (Properties.Settings.Default.RememberWorkspace)
			{
				// Saved positions and sizes are applied only when Is.Valid accepts them; otherwise
				// the computed default position is used, and the size stays as it is.
				if(Is.Valid(Properties.Settings.Default.PanelLocation))
					sim.panel.Location = Properties.Settings.Default.PanelLocation;
				else
				{
					sim.panel.Left = 0;
					sim.panel.Top = 0;
				}
				
				if(Is.Valid(Properties.Settings.Default.PanelSize))
					sim.panel.Size = Properties.Settings.Default.PanelSize;
			}
			else
			{
				sim.panel.Left = 0;
				sim.panel.Top = 0;
			}
			
			// A scenario also sets where the panel view is scrolled to.
			if(sim.Scenario != null) {
				sim.ScrollPanel(sim.Scenario.PanelPosition);
			}
			
			sim.timePanel.MdiParent = this;
			sim.timePanel.Show();
			
			if (Properties.Settings.Default.RememberWorkspace)
			{
				if(Is.Valid(Properties.Settings.Default.TimeFormLocation))
					sim.timePanel.Location = Properties.Settings.Default.TimeFormLocation;
				else
				{
					sim.timePanel.Left = 0;
					sim.timePanel.Top = sim.panel.Height + sim.panel.Top;
				}
			}
			else
			{
				sim.timePanel.Left = 0;
				sim.timePanel.Top = sim.panel.Height + sim.panel.Top;
			}
			
			sim.hglCommForm.MdiParent = this;
			sim.hglCommForm.Show();
			
			if (Properties.Settings.Default.RememberWorkspace)
			{
				if(Is.Valid(Properties.Settings.Default.CommFormLocation))
					sim.hglCommForm.Location = Properties.Settings.Default.CommFormLocation;
				else
				{
					sim.hglCommForm.Left = sim.timePanel.Left + sim.timePanel.Width;
					sim.hglCommForm.Top = sim.panel.Height + sim.panel.Top;
				}
			}
			else
			{
				sim.hglCommForm.Left = sim.timePanel.Left + sim.timePanel.Width;
				sim.hglCommForm.Top = sim.panel.Height + sim.panel.Top;
			}
			
			sim.hglLocationForm.MdiParent = this;
			sim.hglLocationForm.Show();
			
			if (Properties.Settings.Default.RememberWorkspace)
			{
				if(Is.Valid(Properties.Settings.Default.LocationCommLocation))
					sim.hglLocationForm.Location = Properties.Settings.Default.LocationCommLocation;
				else
				{
					sim.hglLocationForm.Left = sim.hglCommForm.Width + sim.hglCommForm.Left;
					sim.hglLocationForm.Top = sim.hglCommForm.Top;
				}
			}
			else
			{
				sim.hglLocationForm.Left = sim.hglCommForm.Width + sim.hglCommForm.Left;
				sim.hglLocationForm.Top = sim.hglCommForm.Top;
			}
			
			sim.transForm.MdiParent = this;
			sim.transForm.Show();
			
			if (Properties.Settings.Default.RememberWorkspace)
			{
				if(Is.Valid(Properties.Settings.Default.TransFormLocation))
					sim.transForm.Location = Properties.Settings.Default.TransFormLocation;
				else
				{
					sim.transForm.Left = 0;
					sim.transForm.Top = sim.panel.Height + sim.panel.Top + sim.hglCommForm.Height;
				}
				
				if(Is.Valid(Properties.Settings.Default.TransFormSize))
					sim.transForm.Size = Properties.Settings.Default.TransFormSize;
				
				if(Is.Valid(Properties.Settings.Default.TransFormSplitter))
					sim.transForm.splitContainer1.SplitterDistance = Properties.Settings.Default.TransFormSplitter;
			}
			else
			{
				sim.transForm.Left = 0;
				sim.transForm.Top = sim.panel.Height + sim.panel.Top + sim.hglCommForm.Height;
			}
			
			if(Properties.Settings.Default.RememberWorkspace)
			{
				if(Properties.Settings.Default.CatenarySwitchVisible)
					this.CatenarySwitchesForm.Show();
				// In multiplayer, windows whose remembered flag is off are hidden explicitly
				// rather than left in their current state.
				if(Properties.Settings.Default.UpcomingTrainsVisible)
					this.CheatWindow.Show();
				else if(sim.Multiplayer.Enabled)
                {
					this.CheatWindow.Visible = false;
				}
				if(Properties.Settings.Default.RRCBoxesVisible)
					this.RRCBoxes.Show();
				if(Properties.Settings.Default.SalaryViewerVisible)
					this.SalaryViewer.Show();
				if(Properties.Settings.Default.MovementOrdersVisible)
					this.MovementOrders.Show();
				if(Properties.Settings.Default.EngineeringWorksVisible)
					this.FutureWorks.Show();
				else if(sim.Multiplayer.Enabled)
				{
					this.FutureWorks.Visible = false;
				}
				if(Properties.Settings.Default.CatenaryOverviewVisible)
					this.CatenaryOverviewForm.Show();
				if(Properties.Settings.Default.MagnifierVisible)
					this.MagnifierForm.Show();
				if (Properties.Settings.Default.TrainDescriptorVisible)
					this.DescriptorOverview.Show();
				else if(sim.Multiplayer.Enabled)
                {
					this.DescriptorOverview.Visible = false;
				}
				if (Properties.Settings.Default.RRCBoxesVisible)
				{
					// Sync load instead of async; even on large maps this takes
					// only a small amount of time as it happens at map load.
					this.RRCBoxes.LoadSync();
					this.RRCBoxes.Show();
				}
				if (Properties.Settings.Default.PunchCardWindowVisible)
				{
					this.PunchCardWindow.Load();
					this.PunchCardWindow.Show();
				}
				if (Properties.Settings.Default.CrossingWindowVisible)
                {
					this.CrossingWindow.Show();
                }
				// The CTA window needs both its visible flag and its enabled flag before it is
				// loaded and shown.
				if (Properties.Settings.Default.CTAWindowVisible && Properties.Settings.Default.CTAWindowEnabled)
				{
					this.CTAForm.LoadSync();
					this.CTAForm.Show();
				}
			}
			
			wf.SetText(Loc.Get(7113));
			// Background loads start after the synchronous ones above. CTA loads only when it is
			// enabled, and the punch card and RRC boxes always load.
			if (Properties.Settings.Default.CTAWindowEnabled)
			{
				this.CTAForm.BeginLoad();
			}
			this.PunchCardWindow.BeginLoad();
			wf.SetText(Loc.Get(7114));
			this.RRCBoxes.BeginLoad();
			
			if(Properties.Settings.Default.RememberWorkspace)
			{
				MagnifierForm.Magnification = Properties.Settings.Default.MagnifierMagnification;
				if(Properties.Settings.Default.MagnifierVisible)
					MagnifierForm.Show();
			}
			
			MagnifierForm.bypassCopy = false;
			
			if(MagnifierForm.Visible)
				MagnifierForm.ForceUpdate();
			
			// When Loading is set, the timer is started here and no briefing is shown. A fresh
			// start instead runs the briefing, which restarts the sim itself.
			if(Loading)
				sim.timer.Start();
			
			// Closing the wait form is wrapped so a failure cannot stop loading from finishing.
			// DoEvents lets the close be processed, and wf is nulled so sim_loadUpdate stops using
			// it.
			try
			{
				if(wf != null)
				{
					wf.ClearText();
					wf.Close();
					Application.DoEvents();
				}
				wf = null;
			}
			catch {}
			
			if(!Loading && Properties.Settings.Default.ShowBriefingExpert)
				BriefPlayer();
		}
		
		/// <summary>
		/// A paused timer shows " 0x " in red. Multipliers of 1 or more are rounded to whole
		/// numbers, so 2.6 gives " 3x ". Smaller values keep two decimals, so 0.25 gives " 0.25x ".
		/// </summary>
		private void SetSimSpeedLabel() {
			if(sim.timer.Paused) {
				speedLabel.ForeColor = Color.FromArgb(176, 23, 31);
				speedLabel.Text = " 0x ";
			} else  {
				speedLabel.ForeColor = SystemColors.ControlText;
				
				if(sim.timer.SpeedMultiplier >= 1) {
					speedLabel.Text = " " + (int)Math.Round(sim.timer.SpeedMultiplier, 0) + "x ";
				} else {
					speedLabel.Text = " " + sim.timer.SpeedMultiplier.ToString("0.00") + "x ";
				}
			}
		}
		
		private void UpdateDateTimeText() {
			riseLabel.Text = DateHelper.FormatTime(sim.SunRiseTime);
			setLabel.Text = DateHelper.FormatTime(sim.SunSetTime);
			longDateLabel.Text = this.ComputeLongDate() + this.SpecialDateString();
		}
		
		private string ComputeLongDate () {
			return DateHelper.FormatDateLong(sim.timer.Now);
		}
		
		/// <summary>
		/// Returns an empty string on ordinary days. On special dates it returns the description
		/// and a localized weekday name, looked up with key 6000 plus the day value.
		/// </summary>
		private string SpecialDateString () {
			string back = "";
			if(sim.schedule.IsSpecialDate(sim.timer.Now)) {
				SpecialDate sd = sim.schedule.GetSpecialDate(sim.timer.Now);
				
				back = " (" + sd.description + " - " + this.Loc.Get(6000u + (uint)sd.day, "DayOfWeek") + ")";
			}
			
			return back;
		}
		
		private void UpdateTemperatureText() {
			this.temperatureLabel.Text = sim.CurrentTemperature.ToString("0.0") + " °C";
		}
		
		/// <summary>
		/// Uses the lowest visibility the sim reports. Values between 100 and 500 show in red,
		/// truncated to tens, so 437.6 becomes 437.6-7.6 = 430 and shows " 430m". 100 or less shows
		/// " &lt; 100m". Above 1000 shows " &gt; 1000m". Everything from 500 to 1000 inclusive is
		/// truncated to tens and shown in the normal colour, so exactly 1000 shows "1000m".
		/// </summary>
		private void UpdateVisibilityText() {
			double visibility = sim.LowestVisibility();
			
			if(visibility <= 100) {
				visibilityLabel.Text = " < 100m ";
				visibilityLabel.ForeColor = Color.FromArgb(176, 23, 31);
			} else if(visibility < 500) {
				visibility = Math.Abs(visibility - visibility % 10);
				visibilityLabel.Text = " " + (int)visibility + "m";
				visibilityLabel.ForeColor = Color.FromArgb(176, 23, 31);
			} else if(visibility > 1000) {
				visibilityLabel.Text = " > 1000m";
				visibilityLabel.ForeColor = SystemColors.ControlText;
			} else {
				visibility = Math.Abs(visibility - visibility % 10);
				visibilityLabel.Text = " " + (int)visibility + "m";
				visibilityLabel.ForeColor = SystemColors.ControlText;
			}
		}
		
		/// <summary>
		/// Ending the simulation tears down the session and goes back to the demo page and start
		/// screen.
		/// </summary>
		private void sim_endSimulation() {
			End();
			ShowDemoPage();
			ShowStartScreen();
		}
		
		/// <summary>
		/// Resuming clears the feedback label and, when a server exists, broadcasts the current
		/// time, multiplier and paused flag so clients stay in step.
		/// </summary>
		private void timer_onResume(object sender) {
			ResumeFromSelfPause();
			routeFeedbackLabel.BackColor = SystemColors.Control;
			routeFeedbackLabel.Text = "";
			SetSimSpeedLabel();

			if(NetworkManagerServer != null)
            {
				NetworkManagerServer.SendToAll(
					new SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused)
				);
            }
		}
		
		private void timer_onPause(object sender) {
			SetSimSpeedLabel();

			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(
					new SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused)
				);
			}
		}
		
		private void timer_onMultiplierChange(object sender, double multiplier, double previous) {
			SetSimSpeedLabel();

			// No packet goes out when the previous multiplier was 0.
			if (NetworkManagerServer != null && previous != 0)
			{
				NetworkManagerServer.SendToAll(
					new SimTimePacket(sim.timer.Now, multiplier, sim.timer.Paused)
				);
			}
		}
		
		private void sim_failureScheduled(DateTime time) {
			
		}
		
		/// <summary>
		/// Earthing maps to type 0 and Greasing to type 1. Any other work type is added with an
		/// empty name and type 0.
		/// </summary>
		private void sim_workAdded(EngineeringWorkItem sender) {
			string name = string.Empty;
			int type = 0;
			
			if (sender.Type == EngineeringWorkType.Earthing) {
				name = this.Loc.Get(12,"Catenary Earthing");
				type = 0;
			} else if (sender.Type == EngineeringWorkType.Greasing) {
				name = this.Loc.Get(11, "Track Possession");
				type = 1;
			}
			
			this.FutureWorks.Add(
				name,
				type,
				sender.StartTime,
				sender.EndTime,
				sender.Site.FriendlyName,
				sender.ID
			);
		}
		
		private void sim_greasingAdded (RenviRen.GamePlay.Greasing sender) {
			
		}
		
		/// <summary>
		/// Forwards load progress to the wait form only while it still exists; FinalizeLoading sets
		/// it to null.
		/// </summary>
		private void sim_loadUpdate (double value) {
			if(wf != null)
				wf.SetPosition(value);
		}
		
		private void salary_salaryChange(int newValue) {
			salaryLabel.ForeColor = newValue < 0 ? Color.Red : Color.Black;
			salaryLabel.Text = " ƒ " + newValue;
		}
		
		/// <summary>
		/// The notebook is brought up only once the briefing has been shown; before that, text is
		/// still received but the window stays as it is.
		/// </summary>
		private void hglCommForm_OnSendToNotebook(string text) {
			if(this.BriefingShown)
				NoteBook.Show();
			NoteBook.Receive(text);
		}
		
		/// <summary>
		/// Each call opens a new, non-modal debug viewer that is not tracked anywhere.
		/// </summary>
		private void sim_onViewDebug(object sender, string text) {
			var frm = new DebugViewer(sender, text);
			frm.Width = 300;
			frm.Show();
		}
		
		#region Window Load
		/// <summary>
		/// Sets the title and About entry from the assembly's product name. If file validation
		/// fails, the error box offers only OK, so the form closes after it.
		/// </summary>
		private void Main_Load(object sender, EventArgs e) {
			FileVersionInfo fv = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			this.Text = fv.ProductName;
			aboutToolStripMenuItem.Text = "About " + fv.ProductName;
			
			if(!this.ValidFiles()) {
				if(MessageBox.Show(this.Loc.Get(2020), "", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK) {
					this.Close();
				}
			}
		}
		
		/// <summary>
		/// The first-start flag is cleared before the first-start form opens and then saved, so the
		/// form appears only once. In fastdebug mode, the start screen is skipped and a new session
		/// starts directly.
		/// </summary>
		private void Main_Shown (object sender, EventArgs e) {
			if(Properties.Settings.Default.AppFirstStart) {
				Properties.Settings.Default.AppFirstStart = false;
				using(var frm = new FirstStartForm(this)) {
					frm.Location = ScreenHelper.CenterScreen(this, frm);
					frm.ShowDialog();
				}
				settingsSaver.Save();
			}
			
			if(!this.fastdebug) {
				this.ShowStartScreen();
				return;
			}
			string msg = "";
			this.InitNew(false, ref msg);
		}
		#endregion
		#endregion
		
		#region Show - Hide
		/// <summary>
		/// Any earlier start form is closed, with errors ignored, before a new modal one is
		/// created. Each result branch may call this method again, so the start screen keeps
		/// returning until a session loads or Exit closes the main form.
		/// </summary>
		private void ShowStartScreen()
		{
			if(startForm != null)
			{
				try
				{
					startForm.Close();
				}
				catch {}
				finally
				{
					startForm = null;
				}
			}

			startForm = new Start(this);
			startForm.StartPosition = FormStartPosition.CenterScreen;
			startForm.ShowDialog();

			bool showStart = false;

			if(startForm.Result == Start.StartDialogResult.LoadCurrent)
			{
				string msg = "";
				// The start screen returns if InitNew reports failure.
				showStart = !this.InitNew(false, ref msg);
			}

			if(startForm.Result == Start.StartDialogResult.LoadExisting)
			{
				// Loading an existing file only shows the demo notice and always returns to the
				// start screen.
				this.NotifyUserDemoVersion();
				showStart = true;
			}

			if(startForm.Result == Start.StartDialogResult.StartScenario)
			{
				string scPath = "";
				// For a scenario, InitNew may fill scPath. If it does, the result of LoadExisting
				// decides whether the start screen comes back.
				showStart = !this.InitNew(true, ref scPath);

				if(!String.IsNullOrEmpty(scPath))
					showStart = !LoadExisting(scPath);
			}

			// Exit disposes the start form, runs the update sequence when one is pending, and
			// closes the main window.
			if(startForm.Result == Start.StartDialogResult.Exit)
			{
				startForm.Dispose();

				if(PerformUpdate)
					InitiateUpdateSequence();

				this.Close();
			}

			if(startForm.Result == Start.StartDialogResult.EditSettings)
			{
				this.ShowSettings(false);
				this.ShowStartScreen();
			}

			if(showStart)
				this.ShowStartScreen();
		}
		
		/// <summary>
		/// Settings can be edited only when no simulation is loaded; otherwise a localized notice
		/// is shown.
		/// </summary>
		private void settingsToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			if(sim == null)
				this.ShowSettings(false);
			else
				MessageBox.Show(localization.Get(61), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// The dialog is held in the settings field only while it is open, and the field is reset
		/// to null after disposal.
		/// </summary>
		internal void ShowSettings(bool WithLanguage) {
			settings = new EditSettings(this, WithLanguage);
			settings.StartPosition = FormStartPosition.CenterScreen;
			settings.BringToFront();
			
			settings.ShowDialog();
			
			settings.Dispose();
			settings = null;
		}
		
		private void routesToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}
		
		private void aboutToolStripMenuItem_Click(object sender, EventArgs e) {
			About about = new About(this);
			about.ShowDialog();
			about.Dispose();
		}
		#endregion
		
		#region Saving
		/// <summary>
		/// Passes its local flag as QuerySaveBeforeEnd's cancel parameter, which is set only when
		/// the user cancels. The return value, true for save-and-quit, triggers SaveSimulation. The
		/// session ends and the start screen returns only while the flag stays false.
		/// </summary>
		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			bool doSave = false;
			
			bool exit = this.QuerySaveBeforeEnd(ref doSave);
			
			if(exit && !doSave)
				this.SaveSimulation(ref doSave);
			
			if(!doSave)
			{
				this.End();
				this.ShowDemoPage();
				this.ShowStartScreen();
			}
		}
		
		/// <summary>
		/// Builds the exit dialog options from sim state. A scenario allows no save. Free play that
		/// cannot save sets the first flag. Free play that can save allows only save-as. A busy
		/// save worker overrides this with the first flag and clears save-as-only. Returns true
		/// only for SaveAndQuit.
		/// </summary>
		private bool QuerySaveBeforeEnd(ref bool cancel)
		{
			bool doSave = false;

			bool gd1 = false;
			bool canSave = false;
			bool onlySaveAs = false;
			
			if(sim.Scenario != null)
			{
				canSave = false;
			}
			
			if(!sim.CanSave && sim.Scenario == null)
			{
				gd1 = true;
				onlySaveAs = false;
			}
			else if(sim.CanSave && sim.Scenario == null)
			{
				canSave = true;
				onlySaveAs = true;
			}
			
			if(this.saveWorker.IsBusy)
			{
				gd1 = true;
				onlySaveAs = false;
			}
			
			using(var frm = new ExitConfirmForm(gd1, canSave, onlySaveAs))
			{
				frm.TopMost = true;
				frm.ShowInTaskbar = false;
				frm.StartPosition = FormStartPosition.Manual;
				frm.Location = ScreenHelper.CenterScreen(this, frm);
				
				frm.ShowDialog();
				if(frm.Result == ExitConfirmForm.ExitConfirmResult.Cancel)
				{
					cancel = true;
				}
				else if(frm.Result == ExitConfirmForm.ExitConfirmResult.SaveAndQuit)
				{
					doSave = true;
				}
				else if(frm.Result == ExitConfirmForm.ExitConfirmResult.Quit)
				{
					doSave = false;
				}
			}
			
			return doSave;
		}
		#endregion
		
		/// <summary>
		/// Closes a form only when it exists and is visible; hidden or null forms are left alone.
		/// </summary>
		static void CloseForm(Form form)
		{
			if(form != null && form.Visible)
				form.Close();
		}
	}
}
