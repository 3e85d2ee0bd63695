/*
 * Handles the main window's menus, status-bar blinking, autosave, multiplayer menu state,
 * per-train speedometer windows and a break meter that can pause the simulation. Most menu
 * handlers check the shared sim field first; when it is null they show a localized "load a
 * simulation first" notice instead of opening a window. saveBlinkTimer_Tick drives two blink
 * sequences and autosave from wall-clock targets. peepeeTimer_Tick fills urineMeter, and the
 * meter's reset and toilet-time events redraw washroomBar and can lead into ToiletTime.
 * Speedometer windows are kept in ActiveSpeedometers, keyed by consist: they are added when a
 * train is chosen and removed when their window closes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;

using RenviRen.Vehicles;


namespace Signals_Basic
{
	partial class Main
	{
		/// <summary>
		/// Shows the volume dialog modally, stores its value in the settings and saves them. It
		/// then pushes the same volume to the sim's sound manager, to mp3Player and to
		/// CoworkerSounds, but only while a simulation is loaded. Any exception is swallowed, so a
		/// failure at one step silently skips every step after it.
		/// </summary>
		private void EditVolume()
		{
			try
			{
				using (Signals_Basic.Forms.Volume vol = new Signals_Basic.Forms.Volume(Properties.Settings.Default.Volume))
				{
					int resizeBorder = System.Windows.Forms.SystemInformation.VerticalResizeBorderThickness;
					int titleBarHeight = System.Windows.Forms.SystemInformation.CaptionHeight;
					int resizeBorder2 = System.Windows.Forms.SystemInformation.HorizontalResizeBorderThickness;
					// Places the dialog just inside the main window's left edge, with its bottom
					// near the top of the status strip. The caption height and resize border turn
					// the status strip's client-relative Top into screen coordinates. Example: Top
					// 100, caption 23, border 4, statusStrip1.Top 600 and dialog height 150 give Y
					// = 100+23+600-150+4-1 = 576.
					vol.Location = new Point(Left + resizeBorder + 1, Top + titleBarHeight + statusStrip1.Top - vol.ClientSize.Height + resizeBorder2 - 1);
					vol.ShowDialog();
					// The dialog result is not checked, so Vol is stored however the dialog was
					// closed.
					Properties.Settings.Default.Volume = vol.Vol;
					settingsSaver.Save();
				}
				if (sim != null)
				{
					sim.soundManager.Volume = Properties.Settings.Default.Volume;
					mp3Player.Volume = Properties.Settings.Default.Volume;
					CoworkerSounds.Volume = Properties.Settings.Default.Volume;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Save and Save As are enabled only when the sim reports it can save and saveWorker is not
		/// already running a save. With no sim loaded, both items keep whatever state they last
		/// had.
		/// </summary>
		private void simulationToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			if (sim != null)
			{
				if (sim.CanSave && !saveWorker.IsBusy)
				{
					saveAsToolStripMenuItem.Enabled = true;
					saveToolStripMenuItem.Enabled = true;
				}
				else
				{
					saveAsToolStripMenuItem.Enabled = false;
					saveToolStripMenuItem.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Each click opens a separate non-modal viewer over sim.commSystem.
		/// </summary>
		private void commSystemToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Forms.DebugViewer dv = new Signals_Basic.Forms.DebugViewer(sim.commSystem, "Comm System");
			dv.Show();
		}

		/// <summary>
		/// Runs both 200 ms blink sequences and then the autosave check. A sequence starts when its
		/// target time is set. Each tick past the target raises the count, schedules the next flip
		/// 200 ms later and shows inverted colours on even counts. When the count reaches its
		/// limit, it resets to 0 and parks the target at DateTime.MaxValue so the sequence stops,
		/// then restores normal colours. Example: with numSaveBlinks = 4 the label goes normal,
		/// inverted, normal, inverted, then normal.
		/// </summary>
		private void saveBlinkTimer_Tick(object sender, EventArgs e)
		{
			if (sim != null)
			{
				if (saveBlinkTimeTarget < DateTime.Now)
				{
					if (currentSaveBlinks < numSaveBlinks)
					{
						currentSaveBlinks++;
						saveBlinkTimeTarget = DateTime.Now.AddMilliseconds(200.00);
						ToggleLastSavedIndicator(currentSaveBlinks % 2 == 0);
					}
					else
					{
						currentSaveBlinks = 0;
						saveBlinkTimeTarget = DateTime.MaxValue;
						ToggleLastSavedIndicator(false);
					}
				}

				if (messageBlinkTimeTarget < DateTime.Now)
				{
					if (currentMessageBlinks < numMessageBlinks)
					{
						currentMessageBlinks++;
						messageBlinkTimeTarget = DateTime.Now.AddMilliseconds(200.00);
						ToggleMessageIndicator(currentMessageBlinks % 2 == 0);
					}
					else
					{
						currentMessageBlinks = 0;
						messageBlinkTimeTarget = DateTime.MaxValue;
						ToggleMessageIndicator(false);
					}
				}

				// Autosave runs once AutoSaveTime has passed, but only if autosave is enabled, the
				// sim can save and no save is in progress. The IsBusy check stops a second save
				// from starting on top of a running one. The ref result of SaveSimulation is
				// discarded here.
				if (Properties.Settings.Default.Autosave && AutoSaveTime < DateTime.Now && sim.CanSave &&
						!saveWorker.IsBusy)
				{
					bool dummy = false;
					SaveSimulation(ref dummy);
				}
			}
		}

		/// <summary>
		/// On shows both last-saved labels in the inverted system control colours; off restores the
		/// plain system colours. The two labels always end up with the same pair.
		/// </summary>
		private void ToggleLastSavedIndicator(bool indicateOn)
		{
			if (indicateOn)
			{
				lastSavedToolStripLabel.ForeColor = Compositing.Operations.Inverted(SystemColors.ControlText);
				lastSavedToolStripLabel.BackColor = Compositing.Operations.Inverted(SystemColors.Control);
				lastSavedLabel.ForeColor = lastSavedToolStripLabel.ForeColor;
				lastSavedLabel.BackColor = lastSavedToolStripLabel.BackColor;
			}
			else
			{
				lastSavedToolStripLabel.ForeColor = SystemColors.ControlText;
				lastSavedToolStripLabel.BackColor = SystemColors.Control;
				lastSavedLabel.ForeColor = lastSavedToolStripLabel.ForeColor;
				lastSavedLabel.BackColor = lastSavedToolStripLabel.BackColor;
			}
		}

		/// <summary>
		/// The message and pause indicators share routeFeedbackLabel, so whichever toggle ran last
		/// decides how the label looks. This one swaps yellow and black.
		/// </summary>
		private void ToggleMessageIndicator(bool indicateOn)
		{
			if (indicateOn)
			{
				routeFeedbackLabel.ForeColor = Color.Yellow;
				routeFeedbackLabel.BackColor = Color.Black;
			}
			else
			{
				routeFeedbackLabel.ForeColor = Color.Black;
				routeFeedbackLabel.BackColor = Color.Yellow;
			}
		}

		/// <summary>
		/// The same swap as ToggleMessageIndicator, but in red, on the same label.
		/// </summary>
		private void TogglePauseIndicater(bool indicateOn)
		{
			if (indicateOn)
			{
				routeFeedbackLabel.ForeColor = Color.Red;
				routeFeedbackLabel.BackColor = Color.Black;
			}
			else
			{
				routeFeedbackLabel.ForeColor = Color.Black;
				routeFeedbackLabel.BackColor = Color.Red;
			}
		}

		private void prototypeVectorLayoutToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		#region XML Codegen Nonsense

		/// <summary>
		/// Rebuilds the Help menu each time it opens. The About text is a localized string whose
		/// PROGRAMNAME macro is filled from the assembly's ProductName. The license-key item is
		/// hidden here. Update checking is visible only when keyValidated is set, so the separator
		/// is hidden exactly when keyValidated is false.
		/// </summary>
		private void helpToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			string productName = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
			aboutToolStripMenuItem.Text = Loc.Get(97, Common.Helpers.StringHelper.Macro("PROGRAMNAME", productName));

			enterLicenseKeyToolStripMenuItem.Visible = false;
			checkForUpdatesToolStripMenuItem.Visible = keyValidated;
			if (!checkForUpdatesToolStripMenuItem.Visible && !enterLicenseKeyToolStripMenuItem.Visible)
			{
				splitter2.Visible = false;
			}

			// The log item appears only when CurrentSimLog names a file that currently exists.
			if (!string.IsNullOrEmpty(CurrentSimLog) && File.Exists(CurrentSimLog))
			{
				viewSimLogToolStripMenuItem.Visible = true;
			}
			else
			{
				viewSimLogToolStripMenuItem.Visible = false;
			}
		}

		/// <summary>
		/// Returns true only when the file exists and is at least size bytes long. Errors while
		/// reading Exists or Length give false. A size of 0 accepts any existing file, even an
		/// empty one.
		/// </summary>
		private static bool FileItegrity(string path, long size)
		{
			FileInfo fi = new FileInfo(path);
			bool result = false;
			try
			{
				if (fi.Exists && fi.Length >= size)
				{
					result = true;
				}
			}
			catch { }
			return result;
		}

		private void prototypeSpeecGaugeToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void closeToolStripMenuItem1_Click(object sender, EventArgs e)
		{
		}

		private void breakToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void repairToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void openToolStripMenuItem1_Click(object sender, EventArgs e)
		{
		}

		private void closeToolStripMenuItem2_Click(object sender, EventArgs e)
		{
		}

		private void crossingControlsToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// DescriptorOverview is one form reused across clicks: Show followed by BringToFront also
		/// raises it if it is already open.
		/// </summary>
		private void trainDescriptorOverviewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				DescriptorOverview.Show();
				DescriptorOverview.BringToFront();
			}
			else
			{
				MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Opens a new viewer over the array from sim.crossings.ToArray(); every click creates
		/// another window.
		/// </summary>
		private void rRCrossingsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Forms.DebugViewer dv = new Signals_Basic.Forms.DebugViewer(sim.crossings.ToArray(), "RR Crossings");
			dv.Show();
		}

		/// <summary>
		/// Opens a toplevel window to edit and test stuff.
		/// Stuff meaning track circuits, signals, switches etc. Anything really.
		/// </summary>
		private void freeShuntingTestingToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Each click creates a new free-shunting test window bound to the current sim.
			Design.FreeShuntTest ftest = new Design.FreeShuntTest(sim);
			ftest.Show();
		}

		/// <summary>
		/// This begins the update sequence regardless of user administrative rights.
		/// Since there are two ways to invoke the update sequence -- direct start and through the Update menu --
		/// an internal method is required which presupposed correct administrative rights.
		/// </summary>
		internal static void InitiateUpdateSequence()
		{
			// args[0] is the path of the running program, so Update.exe is expected in the same
			// folder. The updater is started with "silent resume" and is not waited for. Any
			// failure, including a missing updater, is swallowed, so the caller gets no sign that
			// nothing started.
			string[] args = Environment.GetCommandLineArgs();
			try
			{
				string simRootDir = Path.GetDirectoryName(args[0]);
				string targetFileName = Path.Combine(simRootDir, "Update.exe"); //Real application
				Process p = new Process();
				p.StartInfo.FileName = targetFileName;
				p.StartInfo.Arguments = "silent resume";
				p.Start();
			}
			catch { }
		}

		private void rRCrossingViewerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// A new crossing viewer is created per click and given the current sim.
			Forms.RRCrossingViewer viewer = new Signals_Basic.Forms.RRCrossingViewer(sim);
			viewer.Show();
		}

		/// <summary>
		/// Checks for available updates.
		/// </summary>
		private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			BeginOpUpdate();
		}

		private void toolStripMenuItem15_Click(object sender, EventArgs e)
		{
			// Requests platform announcement "001" from the loaded sim.
			sim.PlatformAnnounce("001");
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if (sim != null)
			{
				if (m.Msg == WM_MOUSEACTIVATE || m.Msg == WM_PARENTNOTIFY)
				{
					ResumeFromSelfPause();
				}
			}
			base.WndProc(ref m);
		}

		private void viewNetworkLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Shows the network console only if it has already been created; otherwise the click
			// does nothing.
			if (networkConsoleForm != null)
			{
				networkConsoleForm.Show();
			}
		}

		private void punchCardReaderToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void commToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				TechForm.Show();
				TechForm.BringToFront();
			}
			else
			{
				MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void platformAnnouncementsToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				PunchCardWindow.Show();
				PunchCardWindow.BringToFront();
			}
			else
			{
				MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void rRCrossingsToolStripMenuItem1_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// The catenary switches window opens only when the sim's CATENARYEXPERT setting, unboxed
		/// as a bool, is true. Otherwise a localized notice names the required expert option.
		/// </summary>
		private void catenaryControlsToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				if ((bool)sim.Settings["CATENARYEXPERT"])
				{
					CatenarySwitchesForm.Show();
					CatenarySwitchesForm.BringToFront();
				}
				else
				{
					MessageBox.Show(
						localization.Get(2002, "Catenary Connectors are only available if the Expert Option is activated."),
						"",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information
					);
				}
			}
			else
			{
				MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// The conversation window belongs to the sim itself, not to this form.
		/// </summary>
		private void conversationsToolStripMenuItem2_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				sim.transForm.Show();
				sim.transForm.BringToFront();
			}
			else
			{
				MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void communicationsToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				sim.hglLocationForm.Show();
				sim.hglLocationForm.BringToFront();
			}
			else
			{
				MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void movementOrdersToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				MovementOrders.Show();
				MovementOrders.BringToFront();
			}
			else
			{
				MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}


		/// <summary>
		/// Maps each consist to its open speedometer window, which allows at most one speedometer
		/// per train. The dictionary is created on first access, so callers can use the property
		/// without a null check.
		/// </summary>
		public Dictionary<Consist, Speedometer> ActiveSpeedometers
		{
			get
			{
				if (activeSpeedometers == null)
				{
					activeSpeedometers = new Dictionary<Consist, Speedometer>();
				}
				return activeSpeedometers;
			}
		}

		private void speedometersToolStripMenuItem_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Runs when a speedometer closes. The window's entry is disposed and removed, so choosing
		/// the same train again builds a fresh window instead of reaching a closed one.
		/// </summary>
		private void speedo_FormClosed(object sender, FormClosedEventArgs e)
		{
			Speedometer speedo = (sender as Speedometer);
			if (speedo != null)
			{
				if (ActiveSpeedometers.ContainsKey(speedo.ShownTrain))
				{
					Consist t = speedo.ShownTrain;
					ActiveSpeedometers[t].Dispose();
					ActiveSpeedometers.Remove(t);
				}
			}
		}


		private void chooseTrainToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{

		}

		private void speedometersToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			// Clears the submenu before rebuilding it, then puts the fixed choose-train item back
			// first. Without the clear, items for closed speedometers would pile up and repeat.
			speedometersToolStripMenuItem.DropDownItems.Clear();
			speedometersToolStripMenuItem.DropDownItems.Add(chooseTrainToolStripMenuItem);
			foreach (Speedometer sp in ActiveSpeedometers.Values)
			{
				// Each item is titled with the window's caption and carries the window in Tag for
				// item_Click.
				ToolStripMenuItem item = new ToolStripMenuItem(sp.Text);
				item.Click += new EventHandler(item_Click);
				item.Tag = sp;
				speedometersToolStripMenuItem.DropDownItems.Add(item);
			}
		}


		/// <summary>
		/// Brings the speedometer stored in the clicked item's Tag to the front. Senders that are
		/// not menu items, or items without a speedometer tag, are ignored.
		/// </summary>
		void item_Click(object sender, EventArgs e)
		{
			if (sender != null && sender is ToolStripMenuItem)
			{
				ToolStripMenuItem item = (sender as ToolStripMenuItem);
				if (item != null && item.Tag as Speedometer != null)
				{
					Speedometer c = (item.Tag as Speedometer);
					if (c != null)
					{
						c.Show();
						c.BringToFront();
					}
				}
			}
		}

		/// <summary>
		/// Lets the user pick a consist from sim.consistList. On OK it either raises that train's
		/// existing speedometer or builds a new one as an MDI child and registers it. Any other
		/// dialog result changes nothing.
		/// </summary>
		private void chooseTrainToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				Forms.TrainSelectorForm selector = new Signals_Basic.Forms.TrainSelectorForm(sim.consistList.ToArray());
				DialogResult d = selector.ShowDialog();
				if (d == DialogResult.OK)
				{
					if (!ActiveSpeedometers.ContainsKey(selector.SelectedTrain))
					{
						Speedometer newSpeedo = new Speedometer(sim, selector.SelectedTrain);
						newSpeedo.MdiParent = this;
						// Hooking FormClosed ties the dictionary entry's lifetime to the window,
						// so closing it frees the train for a new speedometer.
						newSpeedo.FormClosed += new FormClosedEventHandler(speedo_FormClosed);
						newSpeedo.Show();
						ActiveSpeedometers.Add(selector.SelectedTrain, newSpeedo);
					}
					else
					{
						ActiveSpeedometers[selector.SelectedTrain].Show();
						ActiveSpeedometers[selector.SelectedTrain].BringToFront();
					}
				}
				// The selector is disposed by hand, because a form shown with ShowDialog is not
				// disposed when it closes.
				selector.Dispose();
			}
			else
			{
				MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void crossingOverviewToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The CTA window is gated by the CTAWindowEnabled user setting rather than by a sim
		/// setting.
		/// </summary>
		private void cTAUnitsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				if (Properties.Settings.Default.CTAWindowEnabled)
				{
					CTAForm.Show();
					CTAForm.BringToFront();
				}
				else
				{
					MessageBox.Show(
						localization.Get(2042, "CTA Units are only available if the Expert Option is activated."),
						"",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information
					);
				}
			}
			else
			{
				MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Releases the shared helpers when the main window closes: the network console if not yet
		/// disposed, the temporary toilet sound file, version, mp3Player, coworkerSounds and
		/// serverCentral. Failures in the file delete and in disposing version are swallowed, so
		/// later steps still run. mp3Player is disposed without a null check.
		/// </summary>
		private void Main_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (networkConsoleForm != null && !networkConsoleForm.IsDisposed)
			{
				networkConsoleForm.Dispose();
			}

			try
			{
				File.Delete(toiletSoundPath);
			}
			catch (Exception) { }

			if (version != null)
			{
				try
				{
					version.Dispose();
				}
				catch (Exception) { }
			}

			mp3Player.Dispose();

			if (coworkerSounds != null)
			{
				coworkerSounds.Dispose();
			}

			if (serverCentral != null)
			{
				serverCentral.Dispose();
			}
		}

		/// <summary>
		/// With no sim, all four multiplayer items are disabled. With an active server only End,
		/// Status and Chat are enabled; otherwise only Begin is. While a sim is loaded, Begin is
		/// always the opposite of the other three.
		/// </summary>
		private void multiplayerToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			if (sim != null)
			{
				if (NetworkManagerServer != null && NetworkManagerServer.IsActive)
				{
					beginToolStripMenuItem.Enabled = false;
					endToolStripMenuItem.Enabled = true;
					statusToolStripMenuItem.Enabled = true;
					chatToolStripMenuItem.Enabled = true;
				}
				else
				{
					beginToolStripMenuItem.Enabled = true;
					endToolStripMenuItem.Enabled = false;
					statusToolStripMenuItem.Enabled = false;
					chatToolStripMenuItem.Enabled = false;
				}
			}
			else
			{
				beginToolStripMenuItem.Enabled = false;
				endToolStripMenuItem.Enabled = false;
				statusToolStripMenuItem.Enabled = false;
				chatToolStripMenuItem.Enabled = false;
			}
		}

		private void endToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Disconnects only when both a server manager and a sim exist.
			if (NetworkManagerServer != null && sim != null)
			{
				DisconnectMultiplayer();
			}
		}

		private void chatToolStripMenuItem_Click(object sender, EventArgs e)
		{
			chatWindow.Show();
			chatWindow.BringToFront();
		}

		/// <summary>
		/// Each tick adds the timer interval to urineMeter, converted from milliseconds to ticks.
		/// Example: 1000 ms × 10,000 gives 10,000,000 ticks, which is one second. The meter fills
		/// while the sim runs, and also during a break even though the sim is then paused. It does
		/// not fill during any other pause, or at all while BreaksEnable is off.
		/// </summary>
		private void peepeeTimer_Tick(object sender, EventArgs e)
		{
			if (sim != null)
			{
				if (Properties.Settings.Default.BreaksEnable)
				{
					if (!sim.timer.Paused || UserIsOnABreak)
					{
						urineMeter.Add(new TimeSpan(peepeeTimer.Interval * TimeSpan.TicksPerMillisecond));
						// The old bar image is disposed before the new one from GetImage is
						// assigned.
						if (washroomBar.Image != null)
						{
							washroomBar.Image.Dispose();
						}
						washroomBar.Image = urineMeter.GetImage();
					}
				}
			}
		}

		/// <summary>
		/// Handles the meter's reset event by redrawing the bar, but only while a sim is loaded.
		/// </summary>
		private void urineMeter_onReset()
		{
			if (sim != null)
			{
				if (washroomBar.Image != null)
				{
					washroomBar.Image.Dispose();
				}
				washroomBar.Image = urineMeter.GetImage();
				washroomBar.Invalidate();
			}
		}

		/// <summary>
		/// Raised by urineMeter. It redraws the bar without checking for a sim, then starts
		/// ToiletTime, which itself does nothing without a running sim.
		/// </summary>
		private void urineMeter_onToiletTime()
		{
			if (washroomBar.Image != null)
			{
				washroomBar.Image.Dispose();
			}
			washroomBar.Image = urineMeter.GetImage();
			washroomBar.Invalidate();
			ToiletTime();
		}

		private void washroomBar_Click(object sender, EventArgs e)
		{
			ToiletTime();
		}

		/// <summary>
		/// Set while ToiletTime runs its break. peepeeTimer_Tick reads it so the meter keeps
		/// filling during a break, even though the sim is then paused.
		/// </summary>
		bool UserIsOnABreak { get; set; }

		/// <summary>
		/// Acts only when a sim is loaded and its timer is running. With BreaksPauseSim, the sim is
		/// paused behind a message box and resumed afterwards. Otherwise the sim keeps running at
		/// normal speed while a break timer dialog decides the outcome.
		/// </summary>
		private void ToiletTime()
		{
			if (sim != null)
			{
				if (!sim.timer.Paused)
				{
                    if (Properties.Settings.Default.BreaksPauseSim)
					{
						sim.Pause();
						UserIsOnABreak = true;
						// The optional toilet sound and the meter reset happen only when the box
						// returns OK. A failure to play the sound is ignored.
						if (MessageBox.Show(Loc.Get(2026), "", MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
						{
							if (Properties.Settings.Default.BreaksPlaySound)
							{
								try
								{
									mp3Player.Play(toiletSoundPath);
								}
								catch (Exception) { }
							}
							urineMeter.Reset();
						}
						UserIsOnABreak = false;
						// UserIsOnABreak is cleared before the sim timer restarts, so the next
						// tick no longer counts as break time.
						sim.timer.Start();
					}
					else
					{
						UserIsOnABreak = true;
						// Stopping peepeeTimer keeps the meter from filling while the break dialog
						// is open. The speed multiplier is set to 1 for the break.
						peepeeTimer.Stop();
						sim.timer.SpeedMultiplier = 1;

						// BreaksLength is scaled by 600,000,000 ticks, which is one minute of 100
						// ns ticks. Example: a BreaksLength of 5 gives 3,000,000,000 ticks, a
						// five-minute break.
						long fullBladderTime = (long)(600000000.00 * Properties.Settings.Default.BreaksLength);

						using (Forms.BreakTimerForm i = new Signals_Basic.Forms.BreakTimerForm(new TimeSpan(fullBladderTime), urineMeter.IsFull))
						{
							// Takes the screen holding most of the main window, so the dialog is
							// centered on that monitor.
							Screen s = Screen.FromRectangle(Bounds); // For dual-monitors
							// NB: for some reason the automatic CenterToParent behaviour is not working...
							i.Top = (Math.Abs(i.Height - s.Bounds.Height) / 2) + s.WorkingArea.Top;
							// Each offset is half the difference between the dialog size and the
							// full screen size, added to the working area's origin. Example: a 400
							// px wide dialog on a 1920 px screen whose working area starts at 0
							// gets Left = 760.
							i.Left = (Math.Abs(i.Width - s.Bounds.Width) / 2) + s.WorkingArea.Left;
							i.TopMost = true;

							// Cancel charges an accident and resets the meter. OK only resets it.
							// Abort charges an accident, resets the meter and then shows the paper
							// check form. No leaves the meter unchanged, and any other result also
							// does nothing.
							switch (i.ShowDialog())
							{
								case DialogResult.Cancel:
									sim.DispatcherHasBathroomAccident();
									urineMeter.Reset();
									break;
								case DialogResult.OK:
									urineMeter.Reset();
									break;
								case DialogResult.Abort:
									sim.DispatcherHasBathroomAccident();
									urineMeter.Reset();
									using (Forms.ToiletPaperForm paperCheck = new Forms.ToiletPaperForm())
									{
										paperCheck.ShowDialog();
									}
									break;
								case DialogResult.No: // Back
									// Do nothing, user's bladder is too cute to wake up from his sleep
									break;
							}
						}
						// peepeeTimer is restarted whichever result the dialog returned.
						peepeeTimer.Start();
						UserIsOnABreak = false;
					}
				}
			}
		}

		private void callRedCapToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Calls the named red cap only if the sim has one under that name; otherwise nothing
			// happens.
			if (sim != null && sim.RedCaps.Exists("Hengelo"))
			{
				sim.RedCaps["Hengelo"].Call();
			}
		}

		private void MPStateLabel_Click(object sender, EventArgs e)
		{
			ShowMultiPlayerStatus();
		}

		private void salaryLabel_Click(object sender, EventArgs e)
		{
			ShowSalaryWindow();
		}

		/// <summary>
		/// Users without administrator rights see a localized warning and can still go on by
		/// answering Yes. Administrators go straight to the key form. BeginOpUpdate uses the same
		/// check.
		/// </summary>
		private void enterLicenseKeyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
			System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
			if (!principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
			{
				string message = Loc.Get(2052)
					+ "\r\n\r\n"
					+ Loc.Get(2053);
				if (System.Windows.Forms.MessageBox.Show(message, Loc.Get(2054), MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
				{
					BeginKeyInsertion();
				}
			}
			else
			{
				BeginKeyInsertion();
			}
		}


		private void BeginKeyInsertion()
		{
			// Obligatory key check block
			using (Signals_Basic.Forms.InsertLicenseKeyForm keyInput = new Forms.InsertLicenseKeyForm(this))
			{
				// The key form is centered on the main window by a helper and shown modally; the
				// using block disposes it afterwards.
				keyInput.Location = Common.Helpers.ScreenHelper.CenterScreen(this, keyInput);
				keyInput.ShowDialog();
			}
		}

		private void settingsToolStripMenuItem1_Click_1(object sender, EventArgs e)
		{
			ShowSettings(false);
		}

		/// <summary>
		/// Recomputes the View menu each time it opens. Several items are always hidden. The
		/// speedometer submenu shows only in training mode, and neighbouring dispatchers only when
		/// the sim lists at least one neighbour. The catenary overview shows only with more than
		/// one catenary group. The timetable plugin item is only ever switched on here, so once
		/// shown it stays visible on later openings.
		/// </summary>
		private void viewToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			bool trainingMode = false;
			magnifierToolStripMenuItem.Visible = false;
			genericPanelToolStripMenuItem.Visible = false;
			bridgeScheduleToolStripItem.Visible = false;
			crossingOverviewToolStripMenuItem.Visible = false;
			trainDescriptorOverviewToolStripMenuItem.Visible = false;
			if (sim != null && sim.TrainingMode)
			{
				trainingMode = true;
			}
			if (sim != null && TimeTablePlugin.UserInterface != null)
			{
				timetablePluginToolStripMenuItem.Visible = true;
			}
			speedometersToolStripMenuItem.Visible = trainingMode;

			if (sim != null && sim.Neighbours != null && sim.Neighbours.Count > 0)
			{
				neighbouringDispatchersToolStripMenuItem.Visible = true;
			}
			else
			{
				neighbouringDispatchersToolStripMenuItem.Visible = false;
			}

			if (sim == null)
			{
				catenaryOverviewToolStripMenuItem.Visible = false;
			}
			else if (sim.catenaryGroups.Count > 1)
			{
				catenaryOverviewToolStripMenuItem.Visible = true;
			}
			else
			{
				catenaryOverviewToolStripMenuItem.Visible = false;
			}
		}

		private void timeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				// The time panel belongs to the sim and is reused across clicks.
				sim.timePanel.Show();
				sim.timePanel.BringToFront();
			}
			else
			{
				MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void timetablePluginToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Opens the plugin's window only when a sim, the plugin and its user interface all
			// exist; otherwise the click does nothing.
			if (sim != null && TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
			{
				TimeTablePlugin.UserInterface.Show();
				TimeTablePlugin.UserInterface.BringToFront();
			}
		}

		/// <summary>
		/// Returns the user's folder in which options etc. are stored
		/// </summary>
		/// <returns></returns>
		public static string GetUserDir()
		{
			// SpecialFolder.Personal resolves to the user's documents folder.
			string t = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// The folder is Documents\Beldanor\<ProductName>. A failure to create it is ignored, so
			// the returned path may not exist.
			string dir = Path.Combine(Path.Combine(t, "Beldanor"), Application.ProductName);
			try
			{
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
			}
			catch
			{ }
			return dir;
		}

		private void resetWindowsToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			OrganizeWindowsSafeModeGermanLayout();
		}

		private void telerailToolStripMenuItem_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Holds the window state the timetable plugin had before Main_Resize minimized it together
		/// with the main form.
		/// </summary>
		FormWindowState PluginWindowState { get; set; }

		private void Main_Resize(object sender, EventArgs e)
		{
			// A plugin window that is not an MDI child is a separate top-level window and would
			// otherwise stay open. It is minimized with the main form after its previous state is
			// saved.
			if (WindowState == FormWindowState.Minimized && TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
			{
				if (!TimeTablePlugin.UserInterface.IsMdiChild)
				{
					PluginWindowState = TimeTablePlugin.UserInterface.WindowState;
					TimeTablePlugin.UserInterface.WindowState = FormWindowState.Minimized;
				}
			}
		}

		private void Main_MdiChildActivate(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Displays a live timetable viewer.
		/// </summary>
		private void timetableViewerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// TimeTableViewer is reused across clicks. Without a sim, a localized notice is shown
			// instead.
			if (sim != null)
			{
				TimeTableViewer.Show();
				TimeTableViewer.BringToFront();
			}
			else
			{
				MessageBox.Show(
					Loc.Get(2003, "This menu item is available when the simulation is running."),
					"",
					MessageBoxButtons.OK,
					MessageBoxIcon.Information
				);
			}
		}

		private void viewSimLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string tempFileName = Path.GetRandomFileName();
			// GetRandomFileName returns an 8.3 name. Dropping its last three characters keeps the
			// dot, so "abcdefgh.xyz" becomes "abcdefgh.txt".
			tempFileName = tempFileName.Remove(tempFileName.Length - 3) + "txt"; // To allow opening with notepad
			string tempPath = Path.Combine(Path.GetTempPath(), tempFileName);

			bool isFileCopied = false;
			// We have to copy the file because it will be literally "in use" until the sim is terminated
			try
			{
				File.Copy(CurrentSimLog, tempPath);
				isFileCopied = true;
			}
			catch (Exception) { }


			// If the copy fails, nothing is shown. Otherwise the copy is opened through the
			// shell's handler for .txt files.
			if (isFileCopied)
			{
				using (Process p = new Process())
				{
					p.StartInfo.FileName = tempPath;
					p.Start();
				}
			}
		}

		/// <summary>
		/// Shows the current Windows account name in a message box.
		/// </summary>
		private void ShowCurrentUser()
		{
			System.Windows.Forms.MessageBox.Show(
				string.Format(
					"You are working with Username : {0}",
					System.Security.Principal.WindowsIdentity.GetCurrent().Name
				),
				"Logon Information",
				MessageBoxButtons.OK,
				MessageBoxIcon.Information
			);
		}

		private void trainPrintoutToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Applies the same administrator check as the license-key handler: non-administrators are
		/// warned and may go on. The update window is shown modally in both branches and disposed
		/// afterwards.
		/// </summary>
		internal void BeginOpUpdate()
		{
			System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
			System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
			if (!principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
			{
				string message = Loc.Get(2052)
					+ "\r\n\r\n"
					+ Loc.Get(2053);
				if (System.Windows.Forms.MessageBox.Show(message, Loc.Get(2054), MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
				{
					using (Forms.OpUpdates updateWindow = new Forms.OpUpdates(this))
					{
						updateWindow.ShowDialog();
					}
				}
			}
			else
			{
				using (Forms.OpUpdates updateWindow = new Forms.OpUpdates(this))
				{
					updateWindow.ShowDialog();
				}
			}
		}

		private void routeStuffToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				// Opens a new route verifier bound to the current sim; nothing happens without a
				// sim.
				Design.RouteVerifierForm rv = new Signals_Basic.Design.RouteVerifierForm(sim);
				rv.Show();
			}
		}

		private void switchBMPDumpToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void bridgeOverviewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// sim is passed as it stands, null included, and each click creates a new overview
			// window.
			Forms.BridgeOverview b = new Forms.BridgeOverview(this, sim);
			b.Show();
		}

		private void bridgeScheduleToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Forms.BridgeScheduleWindow b = new Forms.BridgeScheduleWindow(this, sim);
			b.Show();
		}

		private void aToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The test windows open as MDI children of this form, a new one per click.
			Debugging.TestWindowA tw = new Debugging.TestWindowA();
			tw.MdiParent = this;
			tw.Show();
		}

		private void bToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Debugging.TestWindowB tw = new Debugging.TestWindowB();
			tw.MdiParent = this;
			tw.Show();
		}

		private void mFBSignalsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Opens a new viewer over the array from sim.FootBridgeSignals.ToArray().
			Forms.DebugViewer dv = new Forms.DebugViewer(sim.FootBridgeSignals.ToArray(), "Mid foot bridge signals");
			dv.Show();
		}

		private void freeShuntingRegionsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Opens a new viewer over the array from sim.FreeShuntRegions.ToArray().
			Forms.DebugViewer dv = new Forms.DebugViewer(sim.FreeShuntRegions.ToArray(), "Free Shunting Regions");
			dv.Show();
		}

		#endregion
	}
}
