/*
 * Tears down a running simulation and handles the new, load, save and save-as menu commands of the
 * main window. End is the central teardown. It unhooks simulation events and records observer
 * tiles, view presets and tool-window layout into the application settings. It then disconnects,
 * hides and closes every tool form and unloads the simulation. It waits briefly for a multiplayer
 * disconnect and any background save, then clears sim and persists the settings.
 * SaveSimulation(sim, path) snapshots the simulation into a SimLoadSave for saveWorker,
 * SerializeToFile writes such an object as a zip with one binary-formatted entry named "default",
 * and DeserializeFromFile reads the first entry back through SaveGameBinder; the parameterless
 * SaveSimulation used by the menu items only notifies the user and reports cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Common;
using Common.Network;
using Common.Network.Protocol;
    using Common.Network.Events;
using Common.Helpers;
using Common.Logging;
using Common.Scripting;
using Common.Scripting.Triggers;
using Ionic.Zip;

using Signals_Basic.Forms;

using RenviRen;
using RenviRen.Comm;
using RenviRen.Failures;
using RenviRen.Places;
using RenviRen.Places.Signals;
using RenviRen.TrainOrders;
using RenviRen.Routes;
using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.VectorUI;
using RenviRen.Vehicles;
using RenviRen.UI.TileDrawing.Controls;

namespace Signals_Basic
{
	public partial class Main : Form
	{
		#region Load and Save

		/// <summary>
		/// Teardown runs on the UI thread and is ordered. Settings are captured first, while the
		/// windows still exist. Tool forms are disconnected before the simulation's events are
		/// unhooked, and windows are hidden and closed before sim.Unload. The form fields are
		/// nulled last, so checks made later see no window. Everything that touches sim, except the
		/// last closes and the console cleanup, sits inside the sim != null test.
		/// </summary>
		private void End()
		{
            // The wait form is shown first so that the stage texts set later ("Mopping Up
            // Simulation...", "Stopping MultiPlayer Server...") are visible while the rest of this
            // method blocks the UI thread.
            wf = new WaitForm(this, false);
            wf.Show();

            // Stays null unless a multiplayer server is running; further down it decides whether
            // to wait up to three seconds for that disconnect to finish.
            IAsyncResult result = null;

			if (sim != null)
			{
				panelToolStripMenuItem.Visible = false;
				multiplayerToolStripMenuItem.Visible = false;

				// These handlers are removed first so the simulation stops calling back into this
				// form while it is being dismantled; removal with a new delegate works because
				// delegates compare equal by target and method.
				sim.onCoworkerReminder -= new CoworkerReminder(sim_onCoworkerReminder);
				sim.temperatureChange -= new TemperatureChange(sim_temperatureChange);
				sim.onFunctionKeyPressed -= new SimulationFunctionKeyPressed(sim_onFunctionKeyPressed);

                // The observer tile lists are exported outside the RememberWorkspace test, so they
                // are kept even when workspace layout is not remembered.
                if (tileWatches != null)
                    Signals_Basic.Properties.Settings.Default.PanelObserverTiles = tileWatches.ExportTiles();

                if (freeWatches != null)
                    Signals_Basic.Properties.Settings.Default.PanelFreeObserverTiles = freeWatches.ExportTiles();

                // DisconnectMultiplayer returns an IAsyncResult, so the disconnect proceeds in the
                // background while the teardown below runs and is only awaited near the end.
                if (NetworkManagerServer != null && sim != null)
                    result = DisconnectMultiplayer();

				if (sim.ZoomPresetManager != null)
				{
					// Presets are stored per UI language: "nl" and "de" have their own settings
					// and every other language falls into the EN slot; the comparison is
					// lower-cased, so a language of "NL" still picks the NL setting.
					if (Loc.Language.ToLower() == "nl")
						Signals_Basic.Properties.Settings.Default.PanelViewPresetsNL = sim.ZoomPresetManager.Export();
					else if (Loc.Language.ToLower() == "de")
						Signals_Basic.Properties.Settings.Default.PanelViewPresetsDE = sim.ZoomPresetManager.Export();
					else
						Signals_Basic.Properties.Settings.Default.PanelViewPresetsEN = sim.ZoomPresetManager.Export();
				}

				// A single empty catch covers all of these reads: if one property throws, every
				// setting after it keeps its previous value and the teardown continues.
				if (Signals_Basic.Properties.Settings.Default.RememberWorkspace)
				{
					try
					{
						Signals_Basic.Properties.Settings.Default.LocationCommLocation = sim.hglLocationForm.Location;
						Signals_Basic.Properties.Settings.Default.TimeFormLocation = sim.timePanel.Location;
						Signals_Basic.Properties.Settings.Default.TransFormSize = sim.transForm.Size;
						Signals_Basic.Properties.Settings.Default.TransFormLocation = sim.transForm.Location;
						Signals_Basic.Properties.Settings.Default.TransFormSplitter = sim.transForm.splitContainer1.SplitterDistance;
						
						// The null test uses the backing field, so a tool window that was never
						// opened in this session is recorded as not visible instead of being read
						// through its property.
						if (catenarySwitchesForm != null)
							Signals_Basic.Properties.Settings.Default.CatenarySwitchVisible = this.CatenarySwitchesForm.Visible;
						else
							Signals_Basic.Properties.Settings.Default.CatenarySwitchVisible = false;

						if (notebook != null)
							Signals_Basic.Properties.Settings.Default.NotebookVisible = NoteBook.Visible;
						else
							Signals_Basic.Properties.Settings.Default.NotebookVisible = false;

						if (futureWorks != null)
							Signals_Basic.Properties.Settings.Default.EngineeringWorksVisible = FutureWorks.Visible;
						else
							Signals_Basic.Properties.Settings.Default.EngineeringWorksVisible = false;

						if (neighbourDispatchers != null)
							Signals_Basic.Properties.Settings.Default.NeighbourDispatchersVisible = NeighbourDispatchers.Visible;
						else
							Signals_Basic.Properties.Settings.Default.NeighbourDispatchersVisible = false;

						if (genericPanel != null)
							Signals_Basic.Properties.Settings.Default.GenericPanelVisible = GenericPanel.Visible;
						else
							Signals_Basic.Properties.Settings.Default.GenericPanelVisible = false;

						if (cheatWindow != null)
							Signals_Basic.Properties.Settings.Default.UpcomingTrainsVisible = CheatWindow.Visible;
						else
							Signals_Basic.Properties.Settings.Default.UpcomingTrainsVisible = false;

						if (tileWatches != null)
						{
							Signals_Basic.Properties.Settings.Default.PanelObserverVisible = TileWatches.Visible;
							Signals_Basic.Properties.Settings.Default.PanelObserverSize = TileWatches.Size;
							Signals_Basic.Properties.Settings.Default.PanelObserverLocation = TileWatches.Location;
							// The MDI flag records whether the observer window is currently hosted
							// inside a parent form, i.e. whether MdiParent is set.
							Signals_Basic.Properties.Settings.Default.PanelObserverMDI = TileWatches.MdiParent != null;
						}
						else
							Signals_Basic.Properties.Settings.Default.PanelObserverVisible = false;

						if (freeWatches != null)
						{
							Signals_Basic.Properties.Settings.Default.PanelFreeObserverVisible = FreeWatches.Visible;
							Signals_Basic.Properties.Settings.Default.PanelFreeObserverSize = FreeWatches.Size;
							Signals_Basic.Properties.Settings.Default.PanelFreeObserverLocation = FreeWatches.Location;
							Signals_Basic.Properties.Settings.Default.PanelFreeObserverMDI = FreeWatches.MdiParent != null;
						}
						else
							Signals_Basic.Properties.Settings.Default.PanelFreeObserverVisible = false;

						if (zoomPresetWindow != null)
						{
							Signals_Basic.Properties.Settings.Default.PanelPresetFormVisible = zoomPresetWindow.Visible;
							Signals_Basic.Properties.Settings.Default.PanelPresetFormSize = zoomPresetWindow.Size;
							Signals_Basic.Properties.Settings.Default.PanelPresetFormLocation = zoomPresetWindow.Location;
						}
						else
							Signals_Basic.Properties.Settings.Default.PanelPresetFormVisible = false;

						if (salaryViewer != null)
							Signals_Basic.Properties.Settings.Default.SalaryViewerVisible = SalaryViewer.Visible;
						else
							Signals_Basic.Properties.Settings.Default.SalaryViewerVisible = false;

						if (descriptorOverview != null)
							Signals_Basic.Properties.Settings.Default.TrainDescriptorVisible = descriptorOverview.Visible;
						else
							Signals_Basic.Properties.Settings.Default.TrainDescriptorVisible = false;

						if (movementOrders != null)
							Signals_Basic.Properties.Settings.Default.MovementOrdersVisible = MovementOrders.Visible;
						else
							Signals_Basic.Properties.Settings.Default.MovementOrdersVisible = false;

						// This test has no else branch, so when the catenary overview was never
						// opened the stored visibility from an earlier session is left unchanged.
						if (catenaryOverviewForm != null)
							Signals_Basic.Properties.Settings.Default.CatenaryOverviewVisible = CatenaryOverviewForm.Visible;

						if (punchCardWindow != null)
							Signals_Basic.Properties.Settings.Default.PunchCardWindowVisible = PunchCardWindow.Visible;
						else
							Signals_Basic.Properties.Settings.Default.PunchCardWindowVisible = false;

						if (ctaForm != null)
							Signals_Basic.Properties.Settings.Default.CTAWindowVisible = CTAForm.Visible;
						else
							Signals_Basic.Properties.Settings.Default.CTAWindowVisible = false;

						if (techForm != null)
							Signals_Basic.Properties.Settings.Default.TechnicianTalkVisible = TechForm.Visible;
						else
							Signals_Basic.Properties.Settings.Default.TechnicianTalkVisible = false;
					}
					catch { }
				}

	            // If any step in this block throws, the rest of the block is skipped silently; the
	            // fields are still nulled afterwards because those assignments sit outside the
	            // try.
	            try
	            {
	                // The notebook forwarding handler is removed before the notebook itself is
	                // disconnected and closed below.
	                sim.commSystem.OnSendToNotebook -= new OnSendItemToNotebook(hglCommForm_OnSendToNotebook);

					// Each existing tool form is disconnected before it is closed further down;
					// the closing happens only after DisconnectSim has run.
					if (catenaryOverviewForm != null)
						catenaryOverviewForm.Disconnect();

					if (catenarySwitchesForm != null)
						catenarySwitchesForm.Disconnect();

					if (neighbourDispatchers != null)
						neighbourDispatchers.Disconnect();

					if (genericPanel != null)
						genericPanel.Disconnect();

					if (cheatWindow != null)
						cheatWindow.Disconnect();

					if (movementOrders != null)
						movementOrders.Disconnect();

					if (notebook != null)
						notebook.Disconnect();

					if (descriptorOverview != null)
						descriptorOverview.Disconnect();

					if (futureWorks != null)
						futureWorks.Disconnect();

					if (salaryViewer != null)
						salaryViewer.Disconnect();

					if (punchCardWindow != null)
						punchCardWindow.Disconnect();

					if (ctaForm != null)
						ctaForm.Disconnect();

					if (techForm != null)
						techForm.Disconnect();

					// The plugin UI is closed and disposed, then the plugin is disconnected and
					// the field cleared, so a later simulation has to connect a new plugin.
					if (TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
					{
						TimeTablePlugin.UserInterface.Close();
						TimeTablePlugin.UserInterface.Dispose();
						timeTablePlugin.Disconnect();
						timeTablePlugin = null;
					}

					// DisconnectSim dereferences sim without checking it, so it can only be called
					// here, inside the sim != null block.
					DisconnectSim();

					CloseForm(catenarySwitchesForm);
					CloseForm(notebook);
					CloseForm(neighbourDispatchers);
					CloseForm(cheatWindow);
					CloseForm(genericPanel);
					CloseForm(futureWorks);
					CloseForm(zoomPresetWindow);
	                CloseForm(salaryViewer);
	                CloseForm(movementOrders);
	                CloseForm(catenaryOverviewForm);
					CloseForm(descriptorOverview);
					CloseForm(punchCardWindow);
					CloseForm(ctaForm);
					CloseForm(techForm);
					CloseForm(timeTableViewer);
					CloseForm(freeWatches);
					CloseForm(tileWatches);

					// A copy of the values is iterated so the loop stays valid even if closing a
					// meter changes ActiveSpeedometers; the dictionary is then cleared explicitly.
					foreach (Speedometer meter in new List<Speedometer>(ActiveSpeedometers.Values))
					{
						meter.Close();
						meter.Dispose();
					}
					ActiveSpeedometers.Clear();

					// The simulation's own windows are only hidden here; they are closed
					// individually after the wait form goes away.
					sim.hglLocationForm.Hide();
					sim.timePanel.Hide();
					sim.tilePanel.Hide();
					sim.groupButtonForm.Hide();
	                sim.numberEntryForm.Hide();

					if (notebook != null)
						notebook.Hide();

	                if (salaryViewer != null)
	                    SalaryViewer.Hide();

					if (futureWorks != null)
						futureWorks.Hide();

	                if (neighbourDispatchers != null)
	                    neighbourDispatchers.Hide();

					if (genericPanel != null)
						GenericPanel.Hide();

					if (cheatWindow != null)
						cheatWindow.Hide();

					if (tileWatches != null)
						TileWatches.Hide();

					if (freeWatches != null)
						FreeWatches.Hide();

					if (zoomPresetWindow != null)
						zoomPresetWindow.Hide();

					if (movementOrders != null)
						movementOrders.Hide();

					if (catenarySwitchesForm != null)
						CatenarySwitchesForm.Hide();

					if (catenaryOverviewForm != null)
						catenaryOverviewForm.Hide();

					if (descriptorOverview != null)
						descriptorOverview.Hide();

					if (punchCardWindow != null)
						punchCardWindow.Hide();

					if (ctaForm != null)
						ctaForm.Hide();

					if (techForm != null)
						techForm.Hide();

					// Each of these steps has its own try, so a failure pausing the timer or
					// closing one window does not prevent the following unload steps.
					try
					{
						sim.timer.Pause();
					}
					catch { }

					try
					{
						sim.transForm.Close();
					}
					catch { }

					try
					{
						sim.hglLocationForm.Unload();
					}
					catch { }

					// The wait text changes just before sim.Unload so the user sees which stage
					// the teardown has reached.
					wf.SetText(Loc.Get(7101, "Mopping Up Simulation..."));
					try
					{
	                    if (sim != null)
	                        sim.Unload();
					}
					catch (Exception) { }

	                // The menu and status strip return to their no-simulation state: pause, close,
	                // save, save-as and settings are disabled; new, load and run scenario are
	                // enabled; the status readouts are hidden.
	                pauseToolStripMenuItem.Enabled = false;
					closeToolStripMenuItem.Enabled = false;
					saveToolStripMenuItem.Enabled = false;
					saveAsToolStripMenuItem.Enabled = false;
					newToolStripMenuItem.Enabled = true;
					settingsToolStripMenuItem1.Enabled = false;
					loadToolStripMenuItem.Enabled = true;
					runScenarioToolStripMenuItem.Enabled = true;
					salaryLabel.Visible = false;
					speedLabel.Visible = false;
					spacer2.Visible = false;
					temperatureLabel.Visible = false;
					visibilityLabel.Visible = false;
					riseSetLabel.Visible = false;
					riseLabel.Visible = false;
					setLabel.Visible = false;
					longDateLabel.Visible = false;
					timeLabel.Visible = false;
	                routeFeedbackLabel.Text = "";
	                routeFeedbackLabel.Visible = false;
					lastSavedLabel.Visible = false;
					lastSavedToolStripLabel.Visible = false;

	                washroomBar.Visible = false;

	                MPStateLabel.Visible = false;

					// consistViewer is closed only in this list, not through CloseForm or Hide
					// above.
					if (notebook != null)
						notebook.Close();

	                if (salaryViewer != null)
	                    salaryViewer.Close();

					if (futureWorks != null)
						futureWorks.Close();

	                if (neighbourDispatchers != null)
	                    neighbourDispatchers.Close();

					if (genericPanel != null)
						genericPanel.Close();

					if (cheatWindow != null)
						cheatWindow.Close();

					if (tileWatches != null)
						TileWatches.Close();

					if (freeWatches != null)
						FreeWatches.Close();

					if (zoomPresetWindow != null)
						zoomPresetWindow.Close();

					if (movementOrders != null)
						movementOrders.Close();

					if (catenarySwitchesForm != null)
						CatenarySwitchesForm.Close();

					if (catenaryOverviewForm != null)
						CatenaryOverviewForm.Close();

					if (descriptorOverview != null)
						descriptorOverview.Close();

					if (consistViewer != null)
						consistViewer.Close();

					if (punchCardWindow != null)
						punchCardWindow.Close();

					if (ctaForm != null)
						ctaForm.Close();

					if (techForm != null)
						techForm.Close();

					if (timeTableViewer != null)
						timeTableViewer.Close();
				}
				catch { }

				// Nulling the fields makes every later "!= null" test treat the window as absent,
				// so the next simulation creates fresh tool forms.
				genericPanel = null;
				notebook = null;
	            salaryViewer = null;
				futureWorks = null;

				cheatWindow = null;
				catenarySwitchesForm = null;
				neighbourDispatchers = null;
				movementOrders = null;
				magnifierForm = null;
	            consistViewer = null;
				catenaryOverviewForm = null;
				descriptorOverview = null;
				zoomPresetWindow = null;
				tileWatches = null;
				freeWatches = null;
				punchCardWindow = null;
				ctaForm = null;
				timeTableViewer = null;
			}

			// Cleared so the briefing is shown again for the next simulation.
			BriefingShown = false;

			try
			{
				if (Logging != null)
					Logging.Disconnect();

				if (sim.Console != null)
					sim.Console.Cleanup();
			}
			catch { }
			
			// Waits at most 3000 ms on the disconnect handle. Both outcomes only clear the text,
			// so the teardown continues whether or not the server stopped within that time.
			if (result != null && !result.IsCompleted)
			{
				wf.SetText(Loc.Get(7100, "Stopping MultiPlayer Server..."));

				if (result.AsyncWaitHandle.WaitOne(3000, true))
				{
					wf.ClearText();
				}
				else
				{
					wf.ClearText();
				}
			}

			// Polls every 100 ms. iters reaches 101 after 100 sleeps and the loop breaks, so the
			// wait is capped at about 10 seconds even if the worker is still busy.
			if (saveWorker.IsBusy)
			{
				int iters = 0;
				while (saveWorker.IsBusy)
				{
					iters++;
					if (iters > 100)
						break;

					System.Threading.Thread.Sleep(100);
				}
			}

			wf.Close();

			// The load-progress handler is the last simulation event removed, after the wait form
			// is closed.
			if (sim != null)
				sim.loadUpdate -= new LoadUpdate(sim_loadUpdate);
			
			// The remaining simulation windows are closed one by one, each in its own try so that
			// one failing close does not stop the others.
			try { if (sim != null && sim.panel != null) sim.panel.Close(); }
			catch { }
			try { if (sim.groupButtonForm != null) sim.groupButtonForm.Close(); }
			catch { }
			try { if (sim.zpn801Form != null) sim.zpn801Form.Close(); }
			catch { }
			try { if (sim.numberEntryForm != null) sim.numberEntryForm.Close(); }
			catch { }
			try { if (sim.tilePanel != null) sim.tilePanel.Close(); }
			catch { }
			try { sim.transForm.Close(); }
			catch { }
			try { sim.hglLocationForm.Close(); }
			catch { }

			// From here on every "sim != null" test treats the application as having no
			// simulation.
			sim = null;

			// Disposing the image releases its resources; the control keeps the reference, so it
			// must be replaced before the bar is shown again.
			if (washroomBar.Image != null)
				washroomBar.Image.Dispose();

			// DateTime.MinValue marks "not saved yet" for the next simulation; it never equals
			// DateTime.Now, so the setter leaves saveBlinkTimeTarget unchanged.
			LastSaved = DateTime.MinValue;

			// The settings are written once, at the very end, so the tiles, presets and layout
			// recorded above are persisted together.
			Signals_Basic.Properties.Settings.Default.Save();
		}

        /// <summary>
        /// Detaches every handler that ties the simulation and its timer to this form. Method-group
        /// removal matches by target and method, like an explicit new delegate. It dereferences
        /// sim, so it must only be called while a simulation exists.
        /// </summary>
        private void DisconnectSim()
        {
            sim.failureScheduled -= sim_failureScheduled;
            sim.timer.onResume -= timer_onResume;
            sim.timer.onPause -= timer_onPause;
            sim.timer.onMultiplierChange -= timer_onMultiplierChange;
            sim.timer.onTimeChange -= timer_onTimeChange;
            sim.sunTransitionChange -= sim_sunTransitionChange;
            sim.visibilityChange -= sim_visibilityChange;
            sim.onWrittenOrderCrossing -= sim_onWrittenOrderCrossing;
            sim.onShowTimeTableViewer -= sim_OnShowTimeTableViewer;
            sim.onTimetablePluginRestartRequested -= sim_onTimetablePluginRestartRequested;
            sim.userRequestHelp -= sim_userRequestHelp;
            sim.onCrossingAttentionRequired -= sim_onCrossingAttentionRequired;
            sim.placingDangerLabelActivated -= sim_placingDangerLabelActivated;
            sim.placingDangerLabelDisabled -= sim_placingDangerLabelDisabled;
            sim.removingDangerLabelActivated -= sim_removingDangerLabelActivated;
            sim.removingDangerLabelDisabled -= sim_removingDangerLabelDisabled;
            sim.onKeyTriggerDown -= sim_onKeyTriggerDown;
            sim.onKeyTriggerUp -= sim_onKeyTriggerUp;
            sim.greasingAdded -= sim_greasingAdded;
			sim.workAdded -= sim_workAdded;
        }

        /// <summary>
        /// Restarts the timetable plugin in place, but only when the plugin and its UI exist. The
        /// UI is closed, the plugin disconnected and reconnected to the current sim with an empty
        /// string argument, then shown with the main window's icon, and its window state is
        /// recorded.
        /// </summary>
        private void sim_onTimetablePluginRestartRequested()
        {
            if (TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
            {
                TimeTablePlugin.UserInterface.Close();
                timeTablePlugin.Disconnect();
                TimeTablePlugin.Connect(this, sim, "");
                TimeTablePlugin.UserInterface.Icon = this.Icon;
                TimeTablePlugin.UserInterface.Show();
                TimeTablePlugin.UserInterface.BringToFront();

                PluginWindowState = TimeTablePlugin.UserInterface.WindowState;
            }
        }


		/// <summary>
		/// Toggles on the timer's state: a paused timer is restarted through sim.Start, otherwise
		/// sim.Pause; End disables this item when there is no simulation.
		/// </summary>
		private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (sim.timer.Paused)
			{
				sim.Start();
			}
			else
			{
				sim.Pause();
			}
		}

		private void newToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			string path = "";
			// If InitNew returns false the start screen is shown, so the user is not left without
			// a simulation or a start screen; the ref string is not read afterwards.
			if (!InitNew(false, ref path))
			{
				ShowStartScreen();
			}
		}

		private void loadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// This command opens no file itself; after the notice the user continues from the
			// start screen.
			NotifyUserDemoVersion();
			ShowStartScreen();
		}

		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			bool cancel = false;
			SaveSimulation(ref cancel);
		}

		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Only acts when a simulation exists; the cleared SavePath stays cleared on the sim
			// after the call below.
			if (sim != null)
			{
				sim.SavePath = "";
				bool cancel = false;
				SaveSimulation(ref cancel);
			}
		}

        /// <summary>
        /// Notifies the user and sets cancel to true on every call, so each caller treats the save
        /// as cancelled and nothing is written.
        /// </summary>
        private void SaveSimulation(ref bool cancel)
        {
            // save function disabled in demo version
            NotifyUserDemoVersion();
            
            cancel = true;
            return;
        }

		/// <summary>
		/// Returns the chosen path, or "" when the dialog is cancelled. An empty or missing saved
		/// folder is replaced by "sim" under GetUserDir. That folder is created with errors ignored
		/// and stored in the settings, which End writes out later.
		/// </summary>
		private string GetSaveAsPath()
		{
			string path = "";

			SaveFileDialog save = new SaveFileDialog();

			if (string.IsNullOrEmpty(Signals_Basic.Properties.Settings.Default.SavePath) ||
				!Directory.Exists(Signals_Basic.Properties.Settings.Default.SavePath))
			{
				string savePath = Path.Combine(GetUserDir(), "sim");
				try 
				{
					Directory.CreateDirectory(savePath);
				}
				catch { }
				Signals_Basic.Properties.Settings.Default.SavePath = savePath;	
			}

			save.InitialDirectory = Signals_Basic.Properties.Settings.Default.SavePath;
			// The suggested name is the current local time as four-digit year, month, day, an
			// underscore, 24-hour hour, minutes and seconds, followed by ".sim", so each second
			// gives a distinct default name.
			save.FileName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".sim";
			save.AddExtension = true;
			save.SupportMultiDottedExtensions = true;
			save.ValidateNames = true;
			save.OverwritePrompt = true;
			save.DefaultExt = "sim";
			// The filter holds two label|pattern pairs: saved simulations (*.sim) and all files
			// (*.*).
			save.Filter = Loc.Get(92, "Saved Simulations") + "|*.sim|" + " " + Loc.Get(93, "All Files") + "|*.*";
			save.Title = Loc.Get(95, "Save As");
			
			if (save.ShowDialog() == DialogResult.OK)
			{
				path = save.FileName;
			}

			return path;
		}

		// recursive function to create all folders from the bottom up
		public static void CreateDirectory(DirectoryInfo dir)
		{
			// Recursion climbs to the root first and creates missing folders on the way back down,
			// so every parent exists before its child; for C:\a\b\c the calls go c, b, a, C:\ and
			// then create a, b and c as needed.
			if (dir.Parent != null)
				CreateDirectory(dir.Parent);

			if (!dir.Exists)
				dir.Create();
		}

		#region Object Serialization Helpers
		/// <summary>
		/// The object is written as a single zip entry named "default" using BinaryFormatter;
		/// DeserializeFromFile reads only the first entry, so that entry must remain first.
		/// </summary>
		internal static void SerializeToFile(SimLoadSave obj, string filename)
		{
			IFormatter formatter = new BinaryFormatter();

			using (ZipOutputStream zos = new ZipOutputStream(filename))
			{
				zos.PutNextEntry("default");

				formatter.Serialize(zos, obj);

				zos.Flush();
				zos.Close();
			}
		}

		/// <summary>
		/// Writes the same object as XML; StreamWriter(filename) creates the file or truncates an
		/// existing one.
		/// </summary>
		internal static void SerializeToXML(SimLoadSave obj, string filename)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(SimLoadSave));
			using (TextWriter text = new StreamWriter(filename))
			{
				serializer.Serialize(text, obj);
				text.Close();
			}
		}

		/// <summary>
		/// Reads the first zip entry with BinaryFormatter, using SaveGameBinder to resolve the
		/// stored types. An archive with no entries raises InvalidDataException with an empty
		/// message. The file is opened read-only with FileShare.None, so no other handle can share
		/// it during the read.
		/// </summary>
		internal static SimLoadSave DeserializeFromFile(string filename)
		{
			IFormatter formatter = new BinaryFormatter();
			formatter.Binder = new SaveGameBinder();

			SimLoadSave gettoshet = null;

			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
			using (ZipInputStream zis = new ZipInputStream(fs))
			{
				ZipEntry entry = zis.GetNextEntry();
				if (entry != null)
				{
					// The cast throws InvalidCastException if the stored root object is not a
					// SimLoadSave.
					gettoshet = (SimLoadSave)formatter.Deserialize(zis);
				}
				else
				{
					throw new InvalidDataException("");
				}

				zis.Close();
			}

			return gettoshet;
		}

		/// <summary>
		/// The timer is paused so sim.Save takes its snapshot from a stopped clock, and it is
		/// restarted only if it was running before. RunWorkerAsync throws if saveWorker is already
		/// busy; that exception lands in the catch below and is reported as a save error.
		/// </summary>
		private void SaveSimulation(Sim sim, string filepath)
		{
			bool pause = sim.timer.Paused;
			sim.timer.Pause();

			try
			{
				SimLoadSave s = new SimLoadSave();
				sim.Save(s);

				s.fileName = filepath;
				// The file is written on the background worker, so this method returns before the
				// save is on disk; it does not update LastSaved itself.
				saveWorker.RunWorkerAsync(s);
			}
			catch (Exception ex)
			{
				// Inform the user that the simulation has not saved!
				string message = Loc.Get(2019, "Unable to Save Simulation:") + "\r\n\r\n" + ex.ToString();
				string caption = Loc.Get(2018, "Simulation Saving Error");
				MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			if (!pause)
			{
				sim.timer.Start();
			}
		}

		/// <summary>
		/// The setter stores the value and moves saveBlinkTimeTarget only when that value equals
		/// DateTime.Now at the moment of the comparison.
		/// </summary>
		public DateTime LastSaved
		{
			get { return lastSaved; }
			set 
			{ 
				lastSaved = value; 
				if (LastSaved == DateTime.Now) 
					saveBlinkTimeTarget = DateTime.Now; 
			}
		}

		private void UpdateLastSaved()
		{
			// Stamps the current time and shows it in the status label in the culture's short time
			// format.
			LastSaved = DateTime.Now;
			lastSavedLabel.Text = LastSaved.ToShortTimeString();
		}

		#endregion

		#endregion
	}
}
