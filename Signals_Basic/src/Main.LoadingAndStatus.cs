// This file is responsible for App Initial Startup, Finalizing Loading,
// First start Process, settings Process, Save SimulationState,Notebook,Updates,Briefing.

using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

using Signals_Basic.Forms;
using Signals_Basic.Properties;
using RenviRen.UI;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.GamePlay;
using RenviRen.VectorUI;
using RenviRen.Simulation;
using RenviRen.TimeTable;

using Common.Widgets;
using Common.Helpers;

using Ionic.Zip;

namespace Signals_Basic
{
	// This is the main form for Braunschweig Hbf.

	public partial class Main : Form
	{
        /// <summary>
        /// End loading the scrren
        /// </summary>
		private void FinalizeLoading()
		{
			// The wait form's text is set at several stages below, so the user can follow the last
			// part of loading; it is closed near the end of this method.
			wf.SetText(Loc.Get(7112));
			// Salary changes are handled by salary_salaryChange from here on, while the lines just
			// below paint the starting value once because no change event has fired yet.
			sim.salary.salaryChange += new SalaryChange(salary_salaryChange);
			if (sim.salary.CurrentSalary < 0)
			{
				salaryLabel.ForeColor = Color.Red;
			}
			else
			{
				salaryLabel.ForeColor = Color.Black;
			}
			sim.commSystem.OnSendToNotebook += new RenviRen.Comm.OnSendItemToNotebook(hglCommForm_OnSendToNotebook);
			salaryLabel.Text = CURRENCY + sim.salary.CurrentSalary;
			SetSimSpeedLabel();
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
			timeLabel.Visible = true;
			routeFeedbackLabel.Visible = true;
			routeFeedbackLabel.Text = "";
			washroomBar.Image = urineMeter.GetImage();
			washroomBar.Visible = Settings.Default.BreaksEnable;
			MPStateLabel.Visible = false;
			// A running scenario hides every save control and the last-saved display, while a free
			// game shows them all.
			if (sim.Scenario != null)
			{
				lastSavedLabel.Visible = false;
				lastSavedToolStripLabel.Visible = false;
				saveAsToolStripMenuItem.Visible = false;
				saveToolStripMenuItem.Visible = false;
			}
			else
			{
				lastSavedLabel.Visible = true;
				lastSavedToolStripLabel.Visible = true;
				saveAsToolStripMenuItem.Visible = true;
				saveToolStripMenuItem.Visible = true;
			}
			// The tile panel becomes an MDI child of this form, so it lives inside the main
			// window's client area.
			sim.tilePanel.MdiParent = this;
			sim.tilePanel.Visible = true;
			sim.tilePanel.Show();
			sim.TileDisplayGrid.IsHitExpert = !Settings.Default.PanelEasyClickMode;
			sim.TileDisplayGrid.PanningRequiresCTRL = Settings.Default.PanelPanWithCTRL;
			sim.groupButtonForm.MdiParent = this;
			// With RememberWorkspace on, the stored location and size are only applied when
			// Is.Valid accepts them; an invalid location falls back to the top-left corner and an
			// invalid size keeps the panel's current size.
			if (Settings.Default.RememberWorkspace)
			{
				if (Is.Valid(Settings.Default.PanelLocation))
				{
					sim.tilePanel.Location = Settings.Default.PanelLocation;
				}
				else
				{
					sim.tilePanel.Left = 0;
					sim.tilePanel.Top = 0;
				}
				if (Is.Valid(Settings.Default.PanelSize))
				{
					sim.tilePanel.Size = Settings.Default.PanelSize;
				}
			}
			else
			{
				sim.tilePanel.Left = 0;
				sim.tilePanel.Top = 0;
			}
            SimStartLayoutWindowsGermany();
			sim.SelectPanelPreset(1);
			// ForceZoom runs between ConnectEvent(false) and ConnectEvent(true), so the preset
			// window's event hookup is switched off while its zoom is set to the grid's current
			// scale.
			ZoomPresetWindow.ConnectEvent(false);
			ZoomPresetWindow.ForceZoom(sim.TileDisplayGrid.Scale);
			ZoomPresetWindow.ConnectEvent(true);
			if (Settings.Default.RememberWorkspace)
			{
				if (Settings.Default.CatenarySwitchVisible)
				{
					CatenarySwitchesForm.Show();
				}
				if (Settings.Default.NeighbourDispatchersVisible)
				{
					NeighbourDispatchers.Show();
				}
				if (Settings.Default.GenericPanelVisible)
				{
					GenericPanel.Show();
				}
				if (Settings.Default.PanelObserverVisible)
				{
					TileWatches.Show();
				}
				if (Settings.Default.PanelFreeObserverVisible)
				{
					FreeWatches.Show();
				}
				// In multiplayer the upcoming-trains window is hidden explicitly when the setting
				// is off, rather than being left in whatever state it had.
				if (Settings.Default.UpcomingTrainsVisible)
				{
					CheatWindow.Show();
				}
				else if (sim.Multiplayer.Enabled)
				{
					CheatWindow.Visible = false;
				}
				if (Settings.Default.PanelPresetFormVisible)
				{
					ZoomPresetWindow.Show();
				}
				// The saved observer tile lists are only imported when non-empty, and they are
				// applied to the same tile grid the panel displays.
				if (!string.IsNullOrEmpty(Settings.Default.PanelObserverTiles))
				{
					TileWatches.Import(sim.TileDisplayGrid, Settings.Default.PanelObserverTiles);
				}
				if (!string.IsNullOrEmpty(Settings.Default.PanelFreeObserverTiles))
				{
					FreeWatches.Import(sim.TileDisplayGrid, Settings.Default.PanelFreeObserverTiles);
				}
				if (Settings.Default.SalaryViewerVisible)
				{
					SalaryViewer.Show();
				}
				if (Settings.Default.MovementOrdersVisible)
				{
					MovementOrders.Show();
				}
				if (Settings.Default.EngineeringWorksVisible)
				{
					FutureWorks.Show();
				}
				else if (sim.Multiplayer.Enabled)
				{
					FutureWorks.Visible = false;
				}
				if (Settings.Default.CatenaryOverviewVisible)
				{
					CatenaryOverviewForm.Show();
				}
				if (Settings.Default.PunchCardWindowVisible)
				{
					// The punch card window is loaded synchronously before it is shown here,
					// unlike the background BeginLoad further down.
					PunchCardWindow.Load();
					PunchCardWindow.Show();
				}
				// The CTA window opens only when it is both marked visible and enabled; LoadSync
				// fills it before Show.
				if (Settings.Default.CTAWindowVisible && Settings.Default.CTAWindowEnabled)
				{
					CTAForm.LoadSync();
					CTAForm.Show();
				}
			}
			wf.SetText(Loc.Get(7113));
			// Background loading runs whether or not the window was restored above: CTA only when
			// enabled, the punch card window in every case.
			if (Settings.Default.CTAWindowEnabled)
			{
				CTAForm.BeginLoad();
			}
			PunchCardWindow.BeginLoad();
			wf.SetText(Loc.Get(7114));
			// The sim timer is started here only when Loading is set; otherwise this method leaves
			// the timer alone.
			if (Loading)
			{
				sim.timer.Start();
			}
			// Any exception while closing the wait form is swallowed, and wf is set to null
			// afterwards, so sim_loadUpdate stops sending progress to it. DoEvents lets the close
			// be processed before the method goes on.
			try
			{
				if (wf != null)
				{
					wf.ClearText();
					wf.Close();
					Application.DoEvents();
				}
				wf = null;
			}
			catch
			{
			}
			// The briefing is offered only for a game that is not being loaded and only when
			// ShowBriefingExpert is set.
			if (!Loading && Settings.Default.ShowBriefingExpert)
			{
				BriefPlayer();
			}
		}

        /// <summary>
        /// Make Date and Time
        /// </summary>

		private void UpdateDateTimeText()
		{
			riseLabel.Text = DateHelper.FormatTime(sim.SunRiseTime);
			setLabel.Text = DateHelper.FormatTime(sim.SunSetTime);
			// The special-date suffix is appended after a space, and it is an empty string on
			// ordinary days.
			longDateLabel.Text = ComputeLongDate() + " " + SpecialDateString();
			timeLabel.Text = ComputeShortTime();
		}

        /// <summary>
        /// Current time
        /// </summary>
        /// <returns></returns>

		private string ComputeShortTime()
		{
			// 24-hour format with seconds, e.g. 14:05:09.
			return sim.timer.Now.ToString("HH:mm:ss");
		}

		private string ComputeLongDate()
		{
			return DateHelper.FormatDateLong(sim.timer.Now);
		}

        /// <summary>
        /// On special date show
        /// </summary>
        /// <returns></returns>

		private string SpecialDateString()
		{
			// Ordinary days return the empty string. A special date yields " (description -
			// weekday)", where the weekday text comes from key 6000 plus the date's day value,
			// e.g. day 2 gives key 6002.
			string str = "";
			if (sim.schedule.IsSpecialDate(sim.timer.Now))
			{
				SpecialDate specialDate = sim.schedule.GetSpecialDate(sim.timer.Now);
				str = " (" + specialDate.description + " - " + Loc.Get(6000u + (uint)specialDate.day, "DayOfWeek") + ")";
			}
			return str;
		}

        /// <summary>
        /// Update Temperature
        /// </summary>

		private void UpdateTemperatureText()
		{
			temperatureLabel.Text = sim.CurrentTemperature.ToString("0.0") + " °C";
		}

        /// <summary>
        /// Update Visibility
        /// </summary>

		private void UpdateVisibilityText()
		{
			// The lowest visibility picks one of four bands. At 100 m or less it shows " < 100m"
			// in red. Between 100 and 500 m it is rounded down to ten metres and shown in red,
			// e.g. 347.6 becomes 347.6 - 7.6 = 340, giving " 340m". From 500 to 1000 m it is
			// rounded the same way in the normal colour. Above 1000 m it shows " > 1000m".
			double val = sim.LowestVisibility();
			if (val <= 100.0)
			{
				visibilityLabel.Text = " < 100m ";
				visibilityLabel.ForeColor = Color.FromArgb(176, 23, 31);
			}
			else if (val < 500.0)
			{
				val = Math.Abs(val - val % 10.0);
				visibilityLabel.Text = " " + (int)val + "m";
				visibilityLabel.ForeColor = Color.FromArgb(176, 23, 31);
			}
			else if (val > 1000.0)
			{
				visibilityLabel.Text = " > 1000m";
				visibilityLabel.ForeColor = SystemColors.ControlText;
			}
			else
			{
				val = Math.Abs(val - val % 10.0);
				visibilityLabel.Text = " " + (int)val + "m";
				visibilityLabel.ForeColor = SystemColors.ControlText;
			}
		}

        /// <summary>
        /// On simulation termination go back to start screen
        /// </summary>
        private void sim_endSimulation()
        {
            // The simulation is torn down before the start screen is opened, which is modal and
            // decides what runs next.
            End();
            ShowStartScreen();
        }

        /// <summary>
        /// On resume from pause reset the labels and send the simulation time to connected clients
        /// </summary>
		private void timer_onResume(object sender)
		{
			// Any self-pause state is cleared and the route feedback label is reset to its neutral
			// look. When this instance hosts a server, clients then get the current time, speed
			// and paused flag so they stay in step.
			ResumeFromSelfPause();
			routeFeedbackLabel.BackColor = SystemColors.Control;
			routeFeedbackLabel.Text = "";
			SetSimSpeedLabel();
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new Common.Network.Packets.SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused));
			}
		}

        /// <summary>
        /// On pause update the speed label and send the simulation time to connected clients
        /// </summary>
        /// <param name="sender"></param>
		private void timer_onPause(object sender)
		{
			// Clients hear about a pause through the same packet as a resume, with
			// sim.timer.Paused carrying the new state.
			SetSimSpeedLabel();
            if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new Common.Network.Packets.SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused));
			}
        }

        /// <summary>
        /// Work on speed multiply and adjust the speedlabel accordingly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="multiplier"></param>
        /// <param name="previous"></param>

		private void timer_onMultiplierChange(object sender, double multiplier, double previous)
		{
			SetSimSpeedLabel();
			// No packet is sent when the previous multiplier was 0. The packet carries the new
			// multiplier passed in by the event rather than reading it from the timer.
			if (NetworkManagerServer != null && previous != 0)
			{
				NetworkManagerServer.SendToAll(new Common.Network.Packets.SimTimePacket(sim.timer.Now, multiplier, sim.timer.Paused));
			}
		}

		private void sim_failureScheduled(DateTime time)
		{
		}

		private void sim_workAdded(EngineeringWorkItem sender)
		{
			// A work type other than the two handled below keeps an empty name and type code 0,
			// which is the same code as catenary earthing.
			string workName = string.Empty;
			int workType = 0;

            // Possession is when the track is closed based on upcoming works. This is to notify track controller that there is
            // an upcoming works. There may be work on signals , track etc. - depending on the track block rail traffic might be disturbed.
            // Earthing is when the catenary (electric cable at the ceiling of the rail etc.) is set to zero in terms of eletric power.
            // In any case both ways the work can be done safely on the rails.
            if (sender.Type == EngineeringWorkType.CatenaryEarthing)
            {
                workName = Loc.Get(12, "Catenary Earthing");
                workType = 0;
            }
			else if (sender.Type == EngineeringWorkType.Posession)
			{
                workName = Loc.Get(11, "Track Possession");
                workType = 1;
			}

			// Each added work item is listed in the future works window with its localized name,
			// type code, time window, site name and ID.
			FutureWorks.Add(workName, workType, sender.StartTime, sender.EndTime, sender.Site.FriendlyName, sender.ID);
		}

		private void sim_greasingAdded(Greasing sender)
		{
		}

        /// <summary>
        /// Update the progress of the waiting form while loading
        /// </summary>
        /// <param name="value"></param>

		private void sim_loadUpdate(double value)
		{
			// Progress updates that arrive after FinalizeLoading has closed the wait form and set
			// wf to null are ignored.
			if (wf != null)
			{
				wf.SetPosition(value);
			}
		}

        /// <summary>
        /// Pass salary and give information to Main app
        /// </summary>
        /// <param name="newValue"></param>

		private void salary_salaryChange(int newValue)
		{
			// Negative salary turns red, zero or more is black, and the amount is shown after the
			// CURRENCY prefix, e.g. -50 gives red CURRENCY + "-50".
			if (newValue < 0)
			{
				salaryLabel.ForeColor = Color.Red;
			}
			else
			{
				salaryLabel.ForeColor = Color.Black;
			}
            salaryLabel.Text = CURRENCY + newValue;
        }

        /// <summary>
        /// send signal to NoteBook
        /// </summary>
        /// <param name="text"></param>

		private void hglCommForm_OnSendToNotebook(string text)
		{
			// The notebook window is only brought up once the briefing has been shown, but the
			// text is passed to the notebook in every case.
			if (BriefingShown)
			{
				NoteBook.Show();
			}
			NoteBook.Receive(text);
		}

        /// <summary>
        /// Debug Viewer - use only for debug
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="text"></param>

        private void sim_onViewDebug(object sender, string text)
		{
			// A new debug viewer window, 300 pixels wide and non-modal, opens on each call.
			DebugViewer debugViewer = new DebugViewer(sender, text);
			debugViewer.Width = 300;
			debugViewer.Show();
		}

        /// <summary>
        /// On Start Process set the title, validate the files and cache the system data
        /// </summary>

		private void Main_Load(object sender, EventArgs e)
		{
			// The window title and the About menu text both come from the product name in the
			// running assembly's version resource.
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			Text = versionInfo.ProductName;
			aboutToolStripMenuItem.Text = "About " + versionInfo.ProductName;
			// Because of the short-circuit, the error box only appears when ValidFiles fails.
			// Closing the box with OK then calls Close.
			if (!ValidFiles() && MessageBox.Show(Loc.Get(2020), "", MessageBoxButtons.OK, MessageBoxIcon.Hand) == DialogResult.OK)
			{
				Close();
			}
			// System data is cached at every load, after the file check.
			CacheSystemData();
		}

		/// <summary>
		/// The outer archive next to the executable is opened, and only its first entry is
		/// extracted into a random temporary folder. That entry must contain a password-protected
		/// archive named "data". Each file in that inner archive has every byte XORed with a fixed
		/// constant, is decoded as UTF-8, and is stored in SystemDataCache under its entry name.
		/// </summary>
		private void CacheSystemData()
		{
			string basePath = Path.GetDirectoryName(Application.ExecutablePath);
			string filePath = Path.Combine(basePath, "system_de.dat");
			// A missing system_de.dat leaves SystemDataCache without these entries, and no message
			// is shown.
			if (!File.Exists(filePath))
			{
				return;
			}
			string tempPath = Path.GetTempPath();
			string password = "ZIP_PASSWORD_PLACEHOLDER";
			using (ZipFile zipFile = ZipFile.Read(filePath))
			{
				zipFile.Password = password;
				// If the outer archive has no entries, zipEntry stays null and the Extract call
				// throws; the catch below then reports it in a message box.
				ZipEntry zipEntry = null;
				foreach (ZipEntry zipEntry2 in zipFile.Entries)
				{
					zipEntry = zipEntry2;
					break;
				}
				string path = Path.Combine(tempPath, Path.GetRandomFileName());
				try
				{
					Directory.CreateDirectory(path);
					zipEntry.Extract(path);
					string path2 = Path.Combine(path, "data");
					using (ZipFile zipFile2 = new ZipFile(path2))
					{
						zipFile2.Password = password;
						foreach (ZipEntry current in zipFile2.Entries)
						{
							if (!current.IsDirectory)
							{
								current.Extract(path, ExtractExistingFileAction.OverwriteSilently);
								string text = Path.Combine(path, current.FileName);
								using (FileStream fileStream = new FileStream(text, FileMode.Open))
								{
									byte[] array = new byte[fileStream.Length];
									// The position doubles as the array index, so each byte read
									// lands at its own offset, and the loop ends when the position
									// reaches the length.
									while (fileStream.Position < fileStream.Length)
									{
										array[fileStream.Position] = (byte)(fileStream.ReadByte() ^ 147);
									}
									SystemDataCache.Add(current.FileName, Encoding.UTF8.GetString(array));
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("Error unpacking data: \r\n\r\n" + ex.ToString());
				}
				finally
				{
					// The temporary folder is deleted recursively whether unpacking succeeded or
					// failed; any error during deletion is ignored.
					try
					{
						Directory.Delete(path, true);
					}
					catch
					{
					}
				}
			}
		}

        /// <summary>
        /// First start process, initialize new or load simulation..
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

		private void Main_Shown(object sender, EventArgs e)
		{
			// The first-start flag is cleared before the dialog opens and is persisted by
			// settingsSaver afterwards, so the first-start dialog runs once per settings store.
			if (Settings.Default.AppFirstStart)
			{
				Settings.Default.AppFirstStart = false;
				using (FirstStartForm firstStartForm = new FirstStartForm(this))
				{
					firstStartForm.Location = ScreenHelper.CenterScreen(this, firstStartForm);
					firstStartForm.ShowDialog();
				}
				settingsSaver.Save();
				SetIconAndTitle();
			}
			// In fastdebug mode the start screen is skipped and a new simulation starts directly;
			// any error text it reports is discarded.
			if (!fastdebug)
			{
				ShowStartScreen();
				return;
			}
			string error = "";
			InitNew(false, ref error);
		}

        /// <summary>
        /// Show the start screen and act on the chosen option.
        /// </summary>

		private void ShowStartScreen()
		{
			// Any previous start form is closed, with exceptions ignored, and dropped before a
			// fresh one is shown modally.
			if (startForm != null)
			{
				try
				{
					startForm.Close();
				}
				catch
				{
				}
				finally
				{
					startForm = null;
				}
			}
			startForm = new Start(this);
			startForm.StartPosition = FormStartPosition.CenterScreen;
			startForm.ShowDialog();
			// When flag is set, the start screen opens again through recursion. That happens when
			// a new game or scenario fails to initialise, and every time after LoadExisting,
			// because that branch always sets flag after NotifyUserDemoVersion.
			bool flag = false;
			if (startForm.Result == Start.StartDialogResult.StartNew)
			{
				string error = "";
				flag = !InitNew(false, ref error);
			}
			if (startForm.Result == Start.StartDialogResult.LoadExisting)
			{
				NotifyUserDemoVersion();
				flag = true;
			}
			if (startForm.Result == Start.StartDialogResult.StartScenario)
			{
				string error2 = "";
				// A scenario start that returns error text falls back to LoadExisting with that
				// text, and LoadExisting's result decides whether the start screen returns.
				flag = !InitNew(true, ref error2);
				if (!string.IsNullOrEmpty(error2))
				{
					flag = !LoadExisting(error2);
				}
			}
			// Exit disposes the dialog, runs the update sequence if one is pending, and closes the
			// main form.
			if (startForm.Result == Start.StartDialogResult.Exit)
			{
				startForm.Dispose();
				if (PerformUpdate)
				{
					InitiateUpdateSequence();
				}
				Close();
			}
			// After the settings dialog closes, the start screen reopens through recursion.
			if (startForm.Result == Start.StartDialogResult.EditSettings)
			{
				ShowSettings(false);
				ShowStartScreen();
			}
			if (flag)
			{
				ShowStartScreen();
			}
		}

		private void settingsToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			// Settings can only be edited with no simulation loaded; otherwise an information box
			// is shown and nothing opens.
			if (sim == null)
			{
				ShowSettings(false);
				return;
			}
			MessageBox.Show(localization.Get(61), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

        /// <summary>
        /// Import Settings form for with Language button
        /// </summary>
        /// <param name="WithLanguage"></param>

		internal void ShowSettings(bool WithLanguage)
		{
			// The settings dialog is modal and is disposed as soon as it closes, and the field is
			// cleared so no disposed form stays referenced.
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

		private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			About about = new About(this);
			about.ShowDialog();
			about.Dispose();
		}

        /// <summary>
        /// Close the running simulation and go back to the start screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// cancel can be set by the exit dialog (Don't Quit) or by SaveSimulation. Either one
			// stops the method before End, so the simulation keeps running.
			bool cancel = false;
            bool shouldSave = QuerySaveBeforeEnd(ref cancel);
			if (shouldSave && !cancel)
            {
                SaveSimulation(ref cancel);
            }
			if (cancel)
			{
				return;
			}
			End();
			ShowDemoPage();
			ShowStartScreen();
		}

        /// <summary>
        /// Ask whether to save the simulation before ending it
        /// </summary>
        /// <param name="cancel"></param>
        /// <returns></returns>

		private bool QuerySaveBeforeEnd(ref bool cancel)
		{
			// The three flags go to the exit dialog. With a scenario active all three stay false.
			// With no scenario and CanSave false, only isSaving is true. With no scenario and
			// CanSave true, isSolo and isSavingOrInScenario are true. A busy save worker then
			// forces isSaving true and isSavingOrInScenario false, but leaves isSolo as it was.
			bool shouldSave = false;
			bool isSaving = false;
			bool isSolo = false;
			bool isSavingOrInScenario = false;
			if (sim.Scenario != null)
			{
				isSolo = false;
			}
			if (!sim.CanSave && sim.Scenario == null)
			{
				isSaving = true;
				isSavingOrInScenario = false;
			}
			else if (sim.CanSave && sim.Scenario == null)
			{
				isSolo = true;
				isSavingOrInScenario = true;
			}
			if (saveWorker.IsBusy)
			{
				isSaving = true;
				isSavingOrInScenario = false;
			}
			using (ExitConfirmForm exitConfirmForm = new ExitConfirmForm(isSaving, isSolo, isSavingOrInScenario))
			{
				exitConfirmForm.TopMost = true;
				exitConfirmForm.ShowInTaskbar = false;
				exitConfirmForm.StartPosition = FormStartPosition.Manual;
				exitConfirmForm.Location = ScreenHelper.CenterScreen(this, exitConfirmForm);
				exitConfirmForm.ShowDialog();
				// Any result other than the three checked here leaves cancel untouched and returns
				// false, so nothing is saved.
				if (exitConfirmForm.Result == ExitConfirmForm.ExitConfirmResult.DontQuit)
				{
					cancel = true;
				}
				else if (exitConfirmForm.Result == ExitConfirmForm.ExitConfirmResult.SaveAndQuit)
				{
					shouldSave = true;
				}
				else if (exitConfirmForm.Result == ExitConfirmForm.ExitConfirmResult.Quit)
				{
					shouldSave = false;
				}
			}
			return shouldSave;
		}

		private static void CloseForm(Form form)
		{
			// Only non-null forms that are currently visible are closed; hidden or missing forms
			// are left as they are.
			if (form != null && form.Visible)
			{
				form.Close();
			}
		}
	}
}
