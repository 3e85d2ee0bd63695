/*
 * Ends, saves and loads simulations for the main window, and drives shutdown when the window
 * closes. End disconnects, hides and closes the tool windows and, when RememberWorkspace is set,
 * records panel, communication and tool-window layout. It then unloads the simulation and waits
 * briefly for a multiplayer disconnect and a running background save. Saving runs
 * SaveSimulation(ref cancel), which checks for a scenario, CanSave, a busy worker and whether a
 * path exists, then SaveSimulation(sim, path), which snapshots the sim into a SimLoadSave for
 * saveWorker. LoadExisting goes the other way: it reads the file through DeserializeFromFile,
 * builds a fresh simulation with InitNew, calls sim.Load and then FinalizeLoading.
 * Main_FormClosing pauses the simulation, offers to save, calls End and writes the settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;

using ISGF;
using Shared;
using Graphics;
using Common;
using Common.Input;
using Common.Network.Authentication.MultiPlayer;
using Common.Network.Messages.System;
using Common.Network.MultiPlayer;
using Common.Script;
using Signalling;
using RenviRen;
using RenviRen.Comm;
using RenviRen.Locations;
using RenviRen.MultiPlayer;
using RenviRen.Places;
using RenviRen.Plugins;
using RenviRen.Scenario;
using RenviRen.Serialization;
using Signals_Basic.Forms;
using Signals_Basic.Properties;


namespace Signals_Basic
{
    public partial class Main : Form
    {
		/// <summary>
		/// Responds to a simulation end event by destroying the current simulation
		/// </summary>
		private void End()
		{
            // The wait form is created before anything else so the stage texts set further down
            // appear while this method blocks the UI thread.
            wf = new WaitForm(this, false);
            wf.Show();
            // Only set when a multiplayer server is active; later it decides whether to wait for
            // the server to stop.
            IAsyncResult disconnectResult = null;

			if (sim != null)
			{
                multiplayerToolStripMenuItem.Visible = false;
				// These three handlers are removed up front so the simulation cannot call back
				// into this form during the teardown below.
				sim.onCoworkerReminder -= new RenviRen.Simulation.CoworkerReminder(sim_onCoworkerReminder);
				sim.temperatureChange -= new RenviRen.Simulation.TemperatureChange(sim_temperatureChange);
				sim.onFunctionKeyPressed -= new RenviRen.Simulation.SimulationFunctionKeyPressed(sim_onFunctionKeyPressed);

				// Close multiplayer connection, if active
				if (NetworkManagerServer != null && sim != null)
				{
					// The disconnect runs asynchronously; its IAsyncResult is awaited, for at most
					// three seconds, after the windows are gone.
					disconnectResult = DisconnectMultiplayer();
				}

				// Record window settings
				if (Settings.Default.RememberWorkspace)
				{
					// One empty catch covers every read in this block: if one throws, for example
					// a window that does not exist, the settings after it keep their earlier
					// values.
					try
					{
						// Reads the main panel and the communication form directly from sim; they
						// are closed only at the end of End, so they still exist here.
						Settings.Default.PanelLocation = sim.panel.Location;
						Settings.Default.PanelSize = sim.panel.Size;
						Settings.Default.CommFormLocation = sim.hglCommForm.Location;
						Settings.Default.LocationCommLocation = sim.hglLocationForm.Location;
						Settings.Default.TimeFormLocation = sim.timePanel.Location;
						Settings.Default.TransFormSize = sim.transForm.Size;
						Settings.Default.TransFormLocation = sim.transForm.Location;
						Settings.Default.TransFormSplitter = sim.transForm.splitContainer1.SplitterDistance;

						// Tool windows are tested through their backing fields, so a window never
						// opened in this session is stored as not visible rather than created
						// through its property.
						if (catenarySwitchesForm != null)
							Settings.Default.CatenarySwitchVisible = this.CatenarySwitchesForm.Visible;
						else
							Settings.Default.CatenarySwitchVisible = false;

						if (notebook != null)
							Settings.Default.NotebookVisible = this.NoteBook.Visible;
						else
							Settings.Default.NotebookVisible = false;

						if (futureWorks != null)
							Settings.Default.EngineeringWorksVisible = this.FutureWorks.Visible;
						else
							Settings.Default.EngineeringWorksVisible = false;

						if (cheatWindow != null)
							Settings.Default.UpcomingTrainsVisible = this.CheatWindow.Visible;
						else
							Settings.Default.UpcomingTrainsVisible = false;


						// The crossing window's visibility follows the same rule as the others:
						// false when it was never opened.
						if (crossingWindow != null)
							Settings.Default.CrossingWindowVisible = this.CrossingWindow.Visible;
						else
							Settings.Default.CrossingWindowVisible = false;

						if (magnifierForm != null)
						{
							Settings.Default.MagnifierVisible = this.MagnifierForm.Visible;
						}
						else
						{
							Settings.Default.MagnifierVisible = false;
						}

						if (salaryViewer != null)
						{
							Settings.Default.SalaryViewerVisible = this.SalaryViewer.Visible;
						}
						else
						{
							Settings.Default.SalaryViewerVisible = false;
						}

						if (rrcBoxes != null)
						{
							Settings.Default.RRCBoxesVisible = this.RRCBoxes.Visible;
						}
						else
						{
							Settings.Default.RRCBoxesVisible = false;
						}

						if (descriptorOverview != null)
						{
							Settings.Default.TrainDescriptorVisible = this.descriptorOverview.Visible;
						}
						else
						{
							Settings.Default.TrainDescriptorVisible = false;
						}

						if (movementOrders != null)
						{
							Settings.Default.MovementOrdersVisible = this.MovementOrders.Visible;
						}
						else
						{
							Settings.Default.MovementOrdersVisible = false;
						}

						// There is no else branch here, so the stored catenary overview visibility
						// from an earlier session survives when the form was never opened.
						if (catenaryOverviewForm != null)
						{
							Settings.Default.CatenaryOverviewVisible = this.CatenaryOverviewForm.Visible;
						}

						// The magnification is saved separately from visibility and only when the
						// magnifier exists; otherwise the previous value is kept.
						if (magnifierForm != null)
						{
							Settings.Default.MagnifierMagnification = MagnifierForm.Magnification;
						}

						if (punchCardWindow != null)
						{
							Settings.Default.PunchCardWindowVisible = PunchCardWindow.Visible;
						}
						else
						{
							Settings.Default.PunchCardWindowVisible = false;
						}

						if (ctaForm != null)
						{
							Settings.Default.CTAWindowVisible = CTAForm.Visible;
						}
						else
						{
							Settings.Default.CTAWindowVisible = false;
						}

						if (techForm != null)
						{
							Settings.Default.TechnicianTalkVisible = TechForm.Visible;
						}
						else
						{
							Settings.Default.TechnicianTalkVisible = false;
						}
					}
					catch
					{
					}
				}

				// An exception anywhere in this block skips the rest of it silently; the fields
				// are still cleared afterwards because those assignments sit outside the try.
				try
				{

                    // The notebook forwarding handler is removed from the communication form
                    // before the notebook is disconnected and closed.
                    sim.hglCommForm.OnSendToNotebook -= new OnSendItemToNotebook(hglCommForm_OnSendToNotebook);
					// Disconnect tool forms
					if (catenaryOverviewForm != null)
					{
						// Each tool form is disconnected from the simulation first; the actual
						// closing happens after DisconnectSim.
						catenaryOverviewForm.Disconnect();
					}

					if (catenarySwitchesForm != null)
					{
						catenarySwitchesForm.Disconnect();
					}

					if (cheatWindow != null)
					{
						cheatWindow.Disconnect();
					}

					if (crossingWindow != null)
					{
						crossingWindow.Disconnect();
					}

					if (magnifierForm != null)
					{
						magnifierForm.Disconnect();
					}

					if (movementOrders != null)
					{
						movementOrders.Disconnect();
					}

					if (notebook != null)
					{
						notebook.Disconnect();
					}


					if (descriptorOverview != null)
					{
						descriptorOverview.Disconnect();
					}

					if (futureWorks != null)
					{
						futureWorks.Disconnect();
					}

					if (salaryViewer != null)
					{
						salaryViewer.Disconnect();
					}

					if (punchCardWindow != null)
					{
						punchCardWindow.Disconnect();
					}

					if (ctaForm != null)
					{
						ctaForm.Disconnect();
					}

					if (techForm != null)
					{
						techForm.Disconnect();
					}

					// Stop timetable form
					if (TimeTablePlugin != null
						&& TimeTablePlugin.UserInterface != null)
					{
						// The plugin UI is closed and disposed and the plugin disconnected;
						// clearing the field means the next simulation must connect a new plugin.
						TimeTablePlugin.UserInterface.Close();
						TimeTablePlugin.UserInterface.Dispose();

						timeTablePlugin.Disconnect();
						timeTablePlugin = null;
					}

					// DisconnectSim dereferences sim without a check, so it is only called here
					// inside the sim != null block.
					DisconnectSim();

					// Unload other things
					// forms that are owned by the SimulationEngine are unloaded by it (panel, panel2, timePanel)
					CloseForm(catenarySwitchesForm);
					// CloseForm is applied to each tool form field, including those the user never
					// opened, whose fields are null.
					CloseForm(notebook);
					CloseForm(cheatWindow);
					CloseForm(futureWorks);
					CloseForm(magnifierForm);
					CloseForm(salaryViewer);
					CloseForm(rrcBoxes);
					CloseForm(movementOrders);
					CloseForm(catenaryOverviewForm);
					CloseForm(descriptorOverview);
					CloseForm(punchCardWindow);
					CloseForm(ctaForm);
					CloseForm(techForm);
					CloseForm(crossingWindow);
					CloseForm(timeTableViewer);

					// The meters are copied to an array before closing so the loop stays valid
					// even if closing one changes ActiveSpeedometers; the dictionary is emptied
					// afterwards.
					Speedometer[] speedometers = new Speedometer[ActiveSpeedometers.Count];
					ActiveSpeedometers.Values.CopyTo(speedometers, 0);
					foreach (Speedometer speedometer in speedometers)
					{
						speedometer.Close();
						speedometer.Dispose();
					}
					ActiveSpeedometers.Clear();

					// Hide these forms so that they don't break the glass because they're still being painted
					sim.panel.Hide();
					sim.hglCommForm.Hide();
					sim.hglLocationForm.Hide();
					sim.timePanel.Hide();
					if (notebook != null) notebook.Hide();
					if (salaryViewer != null) SalaryViewer.Hide();
					if (rrcBoxes != null) rrcBoxes.Hide();
					if (futureWorks != null) futureWorks.Hide();
					if (cheatWindow != null) cheatWindow.Hide();
					if (movementOrders != null) movementOrders.Hide();
					if (magnifierForm != null) magnifierForm.Hide();
					if (crossingWindow != null) crossingWindow.Hide();
					if (catenarySwitchesForm != null) catenarySwitchesForm.Hide();
					if (catenaryOverviewForm != null) catenaryOverviewForm.Hide();
					if (descriptorOverview != null) descriptorOverview.Hide();
					if (punchCardWindow != null) punchCardWindow.Hide();
					if (ctaForm != null) ctaForm.Hide();
					if (techForm != null) techForm.Hide();

					// Pausing stops further timer ticks; each step from here has its own try so
					// one failure does not block the next.
					try
					{
						sim.timer.Pause();
					}
					catch
					{
					}


					try
					{
						sim.transForm.Close();
					}
					catch
					{
					}

					try
					{
						// The communication and location forms are unloaded here; they are closed
						// only after the wait form is gone.
						sim.hglCommForm.Unload();
					}
					catch
					{
					}

					try
					{
						sim.hglLocationForm.Unload();
					}
					catch
					{
					}

                    // The text changes just before sim.Unload so the wait form shows the current
                    // stage.
                    wf.SetText(Loc.Get((uint)7101, "Mopping Up Simulation..."));

					try
					{
						if (sim != null) sim.Unload();
					}
					catch (Exception)
					{ }


					// The menus and status strip revert to their no-simulation state: session
					// commands are disabled, new, load and run scenario are enabled, and the
					// status readouts are hidden.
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
					routeFeedbackLabel.Text = "";
					routeFeedbackLabel.Visible = false;
					lastSavedLabel.Visible = false;
					lastSavedToolStripLabel.Visible = false;
					washroomBar.Visible = false;
					MPStateLabel.Visible = false;

					// These Close calls follow CloseForm and Hide on the same forms; consistViewer
					// is closed only here.
					if (notebook != null) notebook.Close();
					if (salaryViewer != null) salaryViewer.Close();
					if (rrcBoxes != null) rrcBoxes.Close();
					if (futureWorks != null) futureWorks.Close();
					if (cheatWindow != null) cheatWindow.Close();
					if (movementOrders != null) movementOrders.Close();
					if (magnifierForm != null) magnifierForm.Close();
					if (crossingWindow != null) crossingWindow.Close();
					if (catenarySwitchesForm != null) catenarySwitchesForm.Close();
					if (catenaryOverviewForm != null) catenaryOverviewForm.Close();
					if (descriptorOverview != null) descriptorOverview.Close();
					if (consistViewer != null) consistViewer.Close();
					if (punchCardWindow != null) punchCardWindow.Close();
					if (ctaForm != null) ctaForm.Close();
					if (techForm != null) techForm.Close();
					if (timeTableViewer != null) timeTableViewer.Close();
				}
				catch
				{
				}

				// Clearing the fields makes every "!= null" test treat these windows as absent, so
				// a new simulation starts with fresh tool forms.
				notebook = null;
				salaryViewer = null;
				futureWorks = null;
				cheatWindow = null;
				catenarySwitchesForm = null;
				movementOrders = null;
				magnifierForm = null;
				consistViewer = null;
				catenaryOverviewForm = null;
				descriptorOverview = null;
				rrcBoxes = null;
				punchCardWindow = null;
				ctaForm = null;
				crossingWindow = null;
				timeTableViewer = null;
			}

			// Reset so the briefing is shown again for the next simulation.
			BriefingShown = false;

			try
			{
				// The test uses the field and the call uses the property; both steps share one
				// empty catch, so a failing logger disconnect also skips the console cleanup.
				if (logging != null) Logging.Disconnect();
				if (sim!=null && sim.Console!=null) sim.Console.Cleanup();
			}
			catch
			{
			}

			// Wait for server to stop
			if (disconnectResult!=null && !disconnectResult.IsCompleted)
			{
                wf.SetText(Loc.Get((uint)7100, "Stopping MultiPlayer Server..."));
				// Waits at most 3000 ms. Both branches only clear the text, so the teardown goes
				// on whether or not the server stopped within that time.
				if (disconnectResult.AsyncWaitHandle.WaitOne(3000, true))
				{
                    wf.ClearText();
				}
				else
				{
                    wf.ClearText();
				}
			}

			if (saveWorker.IsBusy)
			{
				int i = 0;

				// i reaches 101 after 100 sleeps of 100 ms, which caps the wait at about 10
				// seconds even if the save worker is still running.
				while (saveWorker.IsBusy)
				{
					i += 1;
					if (i > 100) break; // 10 seconds maximum wait time
					Thread.Sleep(100);
				}
			}
			wf.Close();

			// unhook event
			if (sim != null)
				sim.loadUpdate -= new RenviRen.Simulation.LoadUpdate(sim_loadUpdate);
			// Each close is wrapped on its own so that a failure in one does not stop the others.
			try { sim.panel.Close(); }
			catch { }

			try { sim.transForm.Close(); }
			catch { }

			try { sim.hglLocationForm.Close(); }
			catch { }

			try { sim.hglCommForm.Close(); }
			catch { }

			// Close the simulation engine when done.
			sim = null;

            // Disposing the image releases its resources; the control keeps the reference, so it
            // must be given a new image before the bar is shown again.
            if (washroomBar.Image != null) washroomBar.Image.Dispose();

			// Set LastSaved as no saves have been made since connection to the new simulation.
			LastSaved = DateTime.MinValue;
		}

		/// <summary>
		/// Close the simulation engine if it 
		/// has already been opened before disconnecting.
		/// </summary>
		private void DisconnectSim()
		{
			// Unhook events.
			sim.failureScheduled -= new RenviRen.Simulation.FailureScheduled(sim_failureScheduled);
			// Each removal builds a new delegate for the same method; delegate equality compares
			// target and method, so it detaches the handler attached earlier.
			sim.timer.onResume -= new Common.Helpers.OnResume(timer_onResume);
			sim.timer.onPause -= new Common.Helpers.OnPause(timer_onPause);
			sim.timer.onMultiplierChange -= new Common.Helpers.SpeedMultiplierChange(timer_onMultiplierChange);
			sim.timer.onTimeChange -= new Common.Helpers.TimeChange(timer_onTimeChange);
			sim.sunTransitionChange -= new RenviRen.Simulation.SunTransitionChange(sim_sunTransitionChange);
			sim.visibilityChange -= new RenviRen.Simulation.VisibilityChange(sim_visibilityChange);
			sim.onWrittenOrderCrossing -= new RenviRen.Simulation.WrittenOrderCrossing(sim_onWrittenOrderCrossing);
			sim.onShowTimeTableViewer -= new RenviRen.Simulation.Sim.ShowTimeTableViewer(sim_OnShowTimeTableViewer);
			sim.onTimetablePluginRestartRequested -=
				new RenviRen.Simulation.Sim.TimetablePluginRestartRequested(sim_onTimetablePluginRestartRequested);
			sim.userRequestHelp -= new RenviRen.Simulation.OnUserRequestHelp(sim_userRequestHelp);
			sim.onCrossingAttentionRequired -= new RenviRen.Simulation.OnCrossingAttentionRequired(sim_onCrossingAttentionRequired);

			sim.placingDangerLabelActivated -= new RenviRen.Simulation.PlacingDangerLabelActivated(sim_placingDangerLabelActivated);
			sim.placingDangerLabelDisabled -= new RenviRen.Simulation.PlacingDangerLabelDisabled(sim_placingDangerLabelDisabled);
			sim.removingDangerLabelActivated -= new RenviRen.Simulation.RemovingDangerLabelActivated(sim_removingDangerLabelActivated);
			sim.removingDangerLabelDisabled -= new RenviRen.Simulation.RemovingDangerLabelDisabled(sim_removingDangerLabelDisabled);

			sim.onKeyTriggerDown -= new RenviRen.Simulation.Sim.OnKeyTriggerDown(sim_onKeyTriggerDown);
			sim.onKeyTriggerUp -= new RenviRen.Simulation.Sim.OnKeyTriggerUp(sim_onKeyTriggerUp);
			sim.greasingAdded -= new RenviRen.Simulation.GreasingAdded(sim_greasingAdded);
			sim.workAdded -= new RenviRen.Simulation.EngineeringWorkAdded(this.sim_workAdded);
		}

		private void sim_onTimetablePluginRestartRequested()
		{
			// Runs only when the plugin and its UI exist. The UI is closed and the plugin
			// disconnected, then reconnected to the current sim with an empty string argument and
			// shown in front with the main icon. Its window state is recorded afterwards.
			if (TimeTablePlugin != null
				&& TimeTablePlugin.UserInterface != null)
			{
				TimeTablePlugin.UserInterface.Close();

				timeTablePlugin.Disconnect();

				TimeTablePlugin.Connect(this, sim, "");
				TimeTablePlugin.UserInterface.Icon = this.Icon;
				TimeTablePlugin.UserInterface.Show();
				TimeTablePlugin.UserInterface.BringToFront();
				this.PluginWindowState = TimeTablePlugin.UserInterface.WindowState;
			}
		}

		private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Toggles on the timer state; End disables this menu item when no simulation exists.
			if (sim.timer.Paused)
				sim.Start();
			else
				sim.Pause();
		}

		/// <summary>
		/// Creates a new simulation.
		/// </summary>
		private void newToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string MultiMessage = "";

			// When InitNew returns false the start screen is shown again; the string passed by
			// reference is not used afterwards.
			if (!InitNew(false, ref MultiMessage))
				ShowStartScreen();
		}


		/// <summary>
		/// Loads a saved simulation from file.
		/// </summary>
		private void loadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// No file is opened here; after the notice the user continues from the start screen.
			NotifyUserDemoVersion();
			ShowStartScreen();
		}

		/// <summary>
		/// Saves a simulation to file.
		/// </summary>
		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			bool cancel = false;

			// The cancel result is ignored here; only Main_FormClosing uses it.
			SaveSimulation(ref cancel);
		}

		/// <summary>
		/// Saves a simulation to a new file.
		/// </summary>
		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (sim != null)
			{
				// Set Save path to none which will force a new save path.
				sim.SavePath = "";

				bool cancel = false;

				SaveSimulation(ref cancel);
			}
		}

		private void SaveSimulation(ref bool cancel)
		{
			// Only free runs are saved: with no simulation, or with a scenario loaded, nothing is
			// written and cancel is set to true.
			if (sim != null && sim.Scenario == null)
			{
                string filePath;

				// A busy worker is handled like CanSave being false. If Save is pressed twice
				// before the first background write finishes, the second press shows the "cannot
				// be saved" message.
				if (sim.CanSave && !saveWorker.IsBusy)
				{
					// Stop save blink. 
					saveBlinkTimer.Stop();

					// The first save asks for a path. An empty result means the dialog was
					// cancelled, so SavePath is left unchanged and cancel becomes true.
					if (!sim.PreviouslySaved)
					{
						filePath = GetSaveAsPath();
						if (!String.IsNullOrEmpty(filePath))
						{
							// allow save to proceed.
							sim.SavePath = filePath;
							// Save the simulation.
							SaveSimulation(sim, sim.SavePath);
						}
						else
						{
							cancel = true;
						}
					}
					else
					{
						// Save the simulation.
						SaveSimulation(sim, sim.SavePath);
					}

					// Restart blink timer.
					saveBlinkTimer.Start();

					// On this path cancel stays false even though the write is still running on
					// saveWorker; false means the save was started, not finished.
					return;
				}

				// The timer is paused while the message box is open and restarted only if it was
				// running before.
				bool originallyPaused = sim.timer.Paused;
				sim.timer.Pause();

				string message = Loc.Get((uint)2006,   "The simulation cannot be saved in its current state.");
				string caption = Loc.Get((uint)2007, "Cannot Save Simulation");

				// Tell the user why it can't be saved
				DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.OK,
					MessageBoxIcon.Asterisk);

				if (result == DialogResult.OK)
				{
					// Only start timer if it was paused before
					if (!originallyPaused)
						sim.timer.Start();
				}

				cancel = true;
			}
			else
			{
				// cancel is set to true here too, so a caller that aborts on cancel stops when
				// there is nothing that can be saved.
				cancel = true;
			}
		}

		/// <summary>
		/// Return the full path for a save as dialog box where in which to save the simulation.
		/// </summary>
		private string GetSaveAsPath()
		{
			// Returns the chosen path, or "" when the dialog is cancelled. An empty or missing
			// save folder is replaced by "sim" under GetUserDir. That folder is created with
			// errors ignored and stored in the settings.
			string filePath = "";

			SaveFileDialog savesim = new SaveFileDialog();
			if (String.IsNullOrEmpty(Settings.Default.SavePath) || !Directory.Exists(Settings.Default.SavePath))
			{
				string saveDir = Path.Combine(GetUserDir(), "sim");
				try
				{
					Directory.CreateDirectory(saveDir);
				}
				catch { }
				Settings.Default.SavePath = saveDir;
			}

			savesim.InitialDirectory = Settings.Default.SavePath;
			// The default name is the current local time as year, month, day, underscore, 24-hour
			// hour, minutes and seconds plus ".sim", unique per second.
			savesim.FileName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".sim";
			savesim.AddExtension = true;
			savesim.SupportMultiDottedExtensions = true;
			savesim.ValidateNames = true;
			savesim.OverwritePrompt = true;
			savesim.DefaultExt = "sim";
			// Two label|pattern filter pairs: saved simulations (*.sim) and all files (*.*).
			savesim.Filter = Loc.Get((uint)92, "Saved Simulations") + "|*.sim| " + Loc.Get((uint)93, "All Files") + "|*.*";
			savesim.Title = Loc.Get((uint)95, "Save As");

			if (savesim.ShowDialog() == DialogResult.OK)
				filePath = savesim.FileName;

			return filePath;
		}

		/// <summary>
		/// Creates a directory from the root if it doesn't already exist.
		/// </summary>
		/// <param name="dir">A DirectoryInfo representing the directory to create.</param>
		public static void CreateDirectory(DirectoryInfo dir)
		{
			// The recursion reaches the root first and creates missing folders on the way back;
			// for C:\a\b the calls go b, a, C:\, then a and b are created if absent.
			if (dir.Parent != null)
				CreateDirectory(dir.Parent);

			if (!dir.Exists)
				dir.Create();
		}

		/// <summary>
		/// Writes the object as one zip entry named "default" with BinaryFormatter; the reader
		/// takes only the first entry, so it must be the first.
		/// </summary>
		internal static void SerializeToFile(SimLoadSave obj, string filename)
		{
			IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

		    using (var fs = new Ionic.Zip.ZipOutputStream(filename))
		    {
		        fs.PutNextEntry("default");
		        formatter.Serialize(fs, obj);
                fs.Flush();
                fs.Close();
		    }
		}

		/// <summary>
		/// XML variant of the same data; StreamWriter(filename) creates the file or truncates an
		/// existing one.
		/// </summary>
		internal static void SerializeToXML(SimLoadSave obj, string filename)
		{
			System.Xml.Serialization.XmlSerializer xmlFormatter
				= new System.Xml.Serialization.XmlSerializer(typeof(SimLoadSave));

			using (TextWriter writeFileStream = new StreamWriter(filename))
			{
				xmlFormatter.Serialize(writeFileStream, obj);
				writeFileStream.Close();
			}
		}

		/// <summary>
		/// Returns an object that represents a simulation defined in
		/// the specified file.
		/// </summary>
		/// <param name="filename">The full file path representing the simulation file</param>
		/// <returns>SimLoadSave</returns>
		internal static SimLoadSave DeserializeFromFile(string filename)
		{
			IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			// SaveGameBinder resolves the types named in the stream during deserialization.
			formatter.Binder = new SaveGameBinder();
			SimLoadSave ss = null;

			// Read-only access with FileShare.None keeps any other handle from opening the file
			// while it is read.
			using (FileStream originalFileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
			{
                using (Ionic.Zip.ZipInputStream fs = new Ionic.Zip.ZipInputStream(originalFileStream))
				{
				    // Only the first entry is read. An empty archive throws InvalidDataException
				    // with an empty message, which LoadExisting reports as "not a valid saved
				    // simulation".
				    var entry = fs.GetNextEntry();

				    if (entry != null)
				    {
				        ss = (SimLoadSave) formatter.Deserialize(fs);
				    }
				    else
				    {
				        throw new InvalidDataException("");
				    }

                    fs.Close();
				}
			}


			return ss;
		}

		/// <summary>
		/// Saves the game in its current state to the specified path.
		/// </summary>
		/// <param name="filepath">The full path of the game file.</param>
        /// <param name="sim">The simulation to save</param>
		private void SaveSimulation(RenviRen.Simulation.Sim sim, string filepath)
		{
			// The snapshot is taken with the clock stopped; the original paused state decides
			// whether the timer restarts afterwards.
			bool originallyPaused = sim.timer.Paused;
			sim.timer.Pause();

			try
			{
				SimLoadSave save = new SimLoadSave();
				sim.Save(save);
				save.fileName = filepath;

				// Writing continues on the background worker after this returns; RunWorkerAsync
				// throws if the worker is busy, which SaveSimulation(ref cancel) checks before
				// calling here.
				saveWorker.RunWorkerAsync(save);
			}
			catch (Exception e)
			{
                // The message includes e.ToString(), so the user sees the exception type and stack
                // trace, not just its message.
                string message = Loc.Get((uint)2019,   "Unable to Save Simulation:") + "\r\n\r\n" + e.ToString();


				string caption = Loc.Get((uint)2018, "Simulation Saving Error"); 

				// Tell the user why it can't be saved
				MessageBox.Show(message, caption, MessageBoxButtons.OK,
					MessageBoxIcon.Hand);
			}
			if (!originallyPaused)
				sim.timer.Start();
		}

		/// <summary>
		/// The setter moves saveBlinkTimeTarget only when the stored value equals DateTime.Now at
		/// the moment of the comparison; DateTime.MinValue from End never does.
		/// </summary>
		public DateTime LastSaved
		{
			get
			{
				return lastSaved;
			}

			set
			{
				lastSaved = value;

				// If action is the last save then time shows up in blink.
				if (LastSaved == DateTime.Now)
					saveBlinkTimeTarget = DateTime.Now;

			}
		}

		private void UpdateLastSaved()
		{
			// Stamps now and shows it in the culture's short time format.
			LastSaved = DateTime.Now;
			lastSavedLabel.Text = LastSaved.ToShortTimeString();
		}

        /// <summary>
        /// Returns true only when the file was deserialized, InitNew succeeded and sim.Load did not
        /// throw. An empty path opens a file dialog first. Loading is set while a load is attempted
        /// and is false on every exit.
        /// </summary>
        internal bool LoadExisting(string simFilePath)
		{
			var filename = simFilePath;

            // The break meter is reset before any file is chosen, so it is reset even when the
            // dialog is cancelled.
            ResetUI();

			bool loaded = true;

            // With no path given, the dialog starts in the saved folder if it exists, otherwise in
            // the user's Personal folder.
            if (String.IsNullOrEmpty(filename))
            {
                string userDir =
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                OpenFileDialog openSim = new OpenFileDialog();

                openSim.Title = Loc.Get((uint)94, "Load");
                openSim.CheckFileExists = true;
                openSim.DefaultExt = "sim";

                if (String.IsNullOrEmpty(Settings.Default.SavePath) || !Directory.Exists(Settings.Default.SavePath))
                {
                    openSim.InitialDirectory = userDir;
                }
                else
                {
                    openSim.InitialDirectory = Settings.Default.SavePath;
                }

                openSim.Filter = Loc.Get((uint)92, "Saved Simulations") + "|*.sim| " + Loc.Get((uint)93, "All Files") + "|*.*";

                // If the dialog is cancelled, this branch does not set Loading, and filename stays
                // empty.
                if (openSim.ShowDialog() == DialogResult.OK)
                {
                    filename = openSim.FileName;
                    Loading = true;
                }
            }
            else
            {
                Loading = true;
            }


			if (Loading)
			{
				// Load from file
				bool errorLoading = false;

					// Failures are sorted by type. InvalidDataException means an archive with no
					// entry, and IOException means the file could not be opened. Any other
					// exception is classified by its InnerException as a version mismatch, invalid
					// data or a generic error.
					try
                    {
                        currentLoadSave = DeserializeFromFile(filename);
					}
                catch (InvalidDataException)
                {
					// The wait form is closed before the message box; the IsDisposed test skips a
					// form that has already been disposed.
					if (wf != null && !wf.IsDisposed)
					{
						wf.Close();
					}
                    errorLoading = true;

                    string message = Loc.Get((uint)2008, "Unable to Load Simulation:  File does not appear to be a valid saved simulation");

                    string caption = Loc.Get((uint)2017, "Simulation Loading Error"); ; 

                    // Tell the user why the file couldn't be loaded
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                catch (IOException ioe)
                {
					if (wf != null && !wf.IsDisposed)
					{
						wf.Close();
					}
                    errorLoading = true;
                    string message = 


						Loc.Get((uint)2009, "Unable to Load Simulation:  File cannot be opened.  Details:") + "\r\n\r\n" + ioe.Message;


                    string caption = Loc.Get((uint)2017, "Simulation Loading Error"); 

                    // Tell the user why the file couldn't be loaded
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                catch (Exception e)
                {
					if (wf != null && !wf.IsDisposed)
					{
						wf.Close();
					}
                    errorLoading = true;

					// Only the inner exception decides which message is shown; the outer message
					// is added to the invalid-data and generic texts.
					if (e.InnerException is SimLoadSaveIncorrectVersionException)
					{
                        string message = Loc.Get((uint)2010, "Unable to Load Simulation:  Saved simulation is from an older version or different signalling panel.");

                        string caption = Loc.Get((uint)2017, "Simulation Loading Error"); 

						// Tell the user why the file couldn't be loaded
						MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);

					}
					else if (e.InnerException is SimLoadSaveInvalidDataException)
					{
						if (wf != null && !wf.IsDisposed)
						{
							wf.Close();
						}
                        string message = 
							Loc.Get((uint)2011, "Unable to Load Simulation:  File is invalid or corrupt.  Details:") + "\r\n\r\n" +
							e.Message;

                        string caption = Loc.Get((uint)2017, "Simulation Loading Error"); 

						// Tell the user why the file couldn't be loaded
						MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						if (wf != null && !wf.IsDisposed)
						{
							wf.Close();
						}
                        string message = Loc.Get((uint)2012, "Unable to Load Simulation:") + "  " + e.Message;


                        string caption = Loc.Get((uint)2017, "Simulation Loading Error"); 

						// Tell the user why the file couldn't be loaded
						MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
                }

                // Building and loading the simulation is attempted only after the file was read
                // successfully.
                if (!errorLoading)
                {
                    try
                    {
						string MultiMessage = "";

						// InitNew creates the new simulation; false is treated as a load failure
						// without a message from this method.
						errorLoading = !InitNew(false, ref MultiMessage);

                        if (!errorLoading)
                        {
							// WaitText is hooked before sim.Load so progress text raised during
							// loading reaches sim_WaitText.
							sim.WaitText += new RenviRen.Simulation.Sim.OnWaitText(sim_WaitText);

                            // Load in the simulation.

							sim.Load(currentLoadSave);

                        }
                    }
					catch (Exception e)
                    {
						if (wf != null && !wf.IsDisposed)
						{
							wf.Close();
						}
                        errorLoading = true;

						// Errors from InitNew or sim.Load get the invalid-data message when the
						// inner exception says so, and the generic message otherwise.
						if (e.InnerException is SimLoadSaveInvalidDataException)
						{
                            string message = 
								Loc.Get((uint)2011, "Unable to Load Simulation:  File is invalid or corrupt.  Details:") + "\r\n\r\n" +
								e.Message;
                            
							string caption = Loc.Get((uint)2017, "Simulation Loading Error");

							// Tell the user why the file couldn't be loaded
							MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						else
						{
                            string message = Loc.Get((uint)2012, "Unable to Load Simulation:") + "  " + e.Message;

                            string caption = Loc.Get((uint)2017, "Simulation Loading Error"); 

                            // Tell the user why the file couldn't be loaded
							MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
                    }
                }



                // FinalizeLoading runs only on full success; any failure clears Loading and makes
                // the method return false.
                if (!errorLoading)
                {
                    FinalizeLoading();
                }
                else
                {
                    Loading = false;
                    loaded = false;
                }

				// The wait form may already have been closed by an error branch; exceptions here
				// are ignored and the field is cleared.
				try
				{
					wf.Close();
					wf = null;
				}
				catch { }
			}

			else
			{
				loaded = false;
			}

			// Cleared on every path, including a cancelled dialog, so no load is left marked as in
			// progress.
			Loading = false;
			return loaded;
		}

        private void ResetUI()
        {
            // Resets the meter and reapplies its three colours from the settings, so colour
            // changes take effect for the next simulation.
            urineMeter.Reset();
            urineMeter.ColorA = Settings.Default.BreakBarColorA;
            urineMeter.ColorB = Settings.Default.BreakBarColorB;
            urineMeter.ColorC = Settings.Default.BreakBarColorC;
        }

		private void flankingToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

        private void flankDesigner_Disposed(object sender, EventArgs e)
		{
			// Runs when the flank designer window is disposed and clears the flanking mode; it
			// assumes a simulation still exists.
			sim.flanking = false;
		}

		/// <summary>
		/// Ends the simulation on form close.
		/// </summary>
		private void Main_FormClosing(object sender, FormClosingEventArgs e)
		{
			bool originally_paused = false;

			// See if game is paused - originally_paused flags the state
			// before closing. e.Cancel tells whether close is legal.
			e.Cancel = false;
			// The simulation is paused before the save prompt so it does not advance while the
			// user decides.
			if (sim != null)
			{
				originally_paused = sim.timer.Paused;

				sim.timer.Pause();
			}

			if (sim != null)
			{
				if (!e.Cancel)
				{
					bool cancel = e.Cancel;
					// QuerySaveBeforeEnd may set cancel and returns whether a save was requested;
					// if saving then reports cancel, the close is aborted.
					bool query = QuerySaveBeforeEnd(ref cancel);
					e.Cancel = cancel;

					if (!cancel)
					{
						if (query)
						{
							SaveSimulation(ref cancel); e.Cancel = cancel;
						}
					}

					// The simulation is torn down only when the close goes ahead; otherwise the
					// timer restarts if it was running before the prompt.
					if (!e.Cancel)
					{
						End();
					}
					else if (!originally_paused)
					{
						sim.timer.Start();
					}
				}
				else if (!originally_paused)
				{
					sim.timer.Start();
				}
			}

			// Window bounds are stored only when the close proceeds and the window is not
			// minimized, because a minimized form reports off-screen coordinates.
			if (!e.Cancel && Settings.Default.RememberWorkspace
				&& this.WindowState != FormWindowState.Minimized)
			{
				Settings.Default.MainFormLocation = Location;
				Settings.Default.MainFormSize = Size;
				Settings.Default.MainFormState = WindowState;
			}
			// Settings are written on every close attempt, including a cancelled one.
			Settings.Default.Save();
		}

		private void spawnToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Opens the spawn window for the current simulation without blocking this form.
			RenviRen.Scenario.SpawnConsist sc = new SpawnConsist(sim);
			sc.Show();
		}

        private void simulationToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // The viewer gets an array copy of the consist list as it is at the moment of the
            // click.
            DebugViewer viewer = new DebugViewer(sim.consistList.ToArray(), "Consists");
            viewer.Show();

        }
	}
}
