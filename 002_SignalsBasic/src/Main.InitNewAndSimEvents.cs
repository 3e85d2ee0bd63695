using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

#if DEBUG_NO_EXCEPTION_CATCH
#else
using Common.Singletons;
#endif

using Common;
using Common.Drawing;
using Common.Controls;
using Common.Helpers;
using Common.Network;
using Common.Network.Packets;
using Common.Rectangles;
using Common.Wrappers;
using Common.Multiplayer;
using Common.Logic;
using Common.Script;
using Common.WindowsFirewall;
using Common.Input;
using Common.Input.Keys;

using RenviRen;
using RenviRen.Audio.FileReaders;
using RenviRen.Comm;
using RenviRen.TimeTable;
using RenviRen.Simulation;
using RenviRen.Simulation.Steps;
using RenviRen.Simulation.Scenarios;
using RenviRen.Serialization;
using RenviRen.StdObj.Plugins;
using RenviRen.Vehicles;
using RenviRen.Paths;
using RenviRen.Route;
using RenviRen.Interlocking;
using RenviRen.GamePlay;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.Flanks;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.StdObj.Achievements;
using RenviRen.StdObj.Flags;
using RenviRen.StdObj.AssetManagement;
using RenviRen.StdObj.Arduino;

using gelsenkirchen_data;
using system_de;

using Signals_Basic.Forms;
using Signals_Basic.Properties;

namespace Signals_Basic
{
	public partial class Main : Form
	{
		

		#region Dialogue - Main UI

		/// <summary>
		/// Initializes a new simulation.
		/// </summary>
		/// <param name="chooseScenario">True if the user wanted to choose a scenario before sim initialization.</param>
		/// <param name="startupPath">Path to a startup scenario to load.</param>
		/// <returns></returns>
		public bool InitNew(bool chooseScenario, ref string startupPath)
		{
			Settings.Default.SimStartCount += 1;

			ResetBreakUI();
			this.saveBlinkTimeTarget = DateTime.MaxValue;
			this.lastSavedLabel.Text = " -- ";
			this.AutoSaveTime = DateTime.MaxValue;

			this.TimeSinceUserInput = DateTime.Now;

			this.ToggleLastSavedIndicator(false);

			DateTime initDateTime = Settings.Default.StartDateTime; // By default, let's use the settings entry.  but these can be over-ruled.
			SituationScenario scenario = null; // Start with no scenario.
			bool ok = true;

			if (chooseScenario)
			{
				using (LoadScenario ld = new LoadScenario(Settings.Default.ScenarioPath, this.Loc, this.keyValidated, this))
				{
					ld.Location = ScreenHelper.CenterScreen(this, ld);

					if (ld.ShowDialog() == DialogResult.OK)
					{
						if (ld.Scenario is SituationScenario)
						{
							scenario = (SituationScenario)ld.Scenario;
						}
						else if (ld.Scenario is StartupScenario)
						{
							StartupScenario ssm = (StartupScenario)ld.Scenario;
							startupPath = ssm.ContentsPath + "\\" + ssm.SimFileName;
							ok = false; // We're going to load a sim!
						}
					}
					else
					{
						ok = false;
					}
				}
			}

			if (ok)
			{
				// If the settings are to be shown before the sim, then we want to show the config screen
				// so that we can change the settings before the game is started.
				if (Loading == false && Settings.Default.ShowSettingsBeforeSim && scenario == null)
				{
					using (SimConfig sc = new SimConfig(localization, this))
					{
						if (sc.ShowDialog() != DialogResult.OK) // No, we didn't select a path.  So let's exit this discarding the game world(s)
						{
							ok = false;
						}
					}
					this.TimeSinceUserInput = DateTime.Now;
					this.Invalidate();
				}

				if (ok)
				{
					wf = new WaitForm(this, true); // Show it as MDI manged.
					wf.Show();


					if (Loading) // If we're loading, then we need to set the initialization datetime on the sim to the sim that we're now loading.
					{          // Otherwise things get blown up.
						initDateTime = this.currentLoadSave.TimerTime;
					}
					if (scenario != null)
					{
						initDateTime = scenario.StartDateTime;
					}

					sim = new Sim(this, Gelsenkirchen.ResourceManager, System_DE.ResourceManager, initDateTime, localization);

					sim.AuxSystemData = SystemDataCache;
					sim.ThisBox = "Gelsenkirchen";
					sim.RadioOperator = Loc.Get(109, "Radio Operator");
					sim.EmergencyServices = "Unfallmeldestelle";
					sim.TempLoadData = this.currentLoadSave;
					sim.HWND = this.Handle;
					sim.FreeSpeed = this.freeSpeed;
					using (Graphics inst = this.CreateGraphics())
					{
						sim.DPIScale = 96.0f / inst.DpiX;
					}

					try
					{
						var simLogdir = Path.Combine(GetUserDir(), "logs");

						try { Directory.CreateDirectory(simLogdir); } catch { }
						this.CurrentSimLog = Path.Combine(simLogdir, LogName());


						this.Logging.Connect(this, sim, this.CurrentSimLog);
						sim.Log.Write("Logging started.");
					}
					catch
					{
						this.CurrentSimLog = String.Empty;
					}

					sim.WaitText += new Sim.OnWaitText(sim_WaitText);
					sim.IsCertifiedMultiPlayer = IsCertifiedMultiPlayer;
					sim.CertifiedExpert = this.certifiedOptions;
					sim.RouteAidEnabled = Settings.Default.RouteAidOnByDefault;
					sim.onKeyTriggerDown += new Sim.OnKeyTriggerDown(sim_onKeyTriggerDown);
					sim.onKeyTriggerUp += new Sim.OnKeyTriggerUp(sim_onKeyTriggerUp);
					sim.onTileWatchAdded += new TileWatchAdded(sim_onTileWatchAdded);

					SettingsAlt.SettingsOverride so = new SettingsAlt.SettingsOverride(Settings.Default);

					if (scenario != null)
					{
						so.Merge(scenario.Settings);
					}

					// before the scenarios came along, the loading by default overwritten all settings
					// now a scenario file can define also settings that will be preferred instead.
					// I do this just to preserve old behaviours for the old files.
					if (Loading)
					{
						so.Load(this.currentLoadSave);
					}

					sim.Settings = so;

					// Load the banlist.
					string[] cmdArgs = System.Environment.GetCommandLineArgs();

					sim.Multiplayer.LoadBanList(Path.Combine(Path.GetDirectoryName(cmdArgs[0]), Main.BAN_FILE_NAME));

					multiplayerToolStripMenuItem.Visible = false;
					panelToolStripMenuItem.Visible = true;

					sim.NoTrains = notrains;
					sim.NoStops = nostops;
					sim.SpawnConfirm = spawnconfirm;
					sim.KeyValidated = this.keyValidated;
					sim.loadUpdate += new LoadUpdate(sim_loadUpdate);
					sim.failureScheduled += new FailureScheduled(sim_failureScheduled);
					sim.timer.onResume += new OnResume(timer_onResume);
					sim.timer.onPause += new OnPause(timer_onPause);
					sim.timer.onMultiplierChange += new SpeedMultiplierChange(timer_onMultiplierChange);
					sim.timer.onTimeChange += new TimeChange(timer_onTimeChange);
					sim.sunTransitionChange += new SunTransitionChange(sim_sunTransitionChange);
					sim.visibilityChange += new VisibilityChange(sim_visibilityChange);
					sim.temperatureChange += new TemperatureChange(sim_temperatureChange);
					sim.onWrittenOrderCrossing += new WrittenOrderCrossing(sim_onWrittenOrderCrossing);
					sim.onWrittenOrderPassRedSignal += new WrittenOrderPassRedSignal(sim_onWrittenOrderPassRedSignal);
					sim.onShowTimeTableViewer += new Sim.ShowTimeTableViewer(this.sim_OnShowTimeTableViewer);
					sim.onTimetablePluginRestartRequested+= new Sim.TimetablePluginRestartRequested(this.sim_onTimetablePluginRestartRequested);
					sim.userRequestHelp += new OnUserRequestHelp(this.sim_userRequestHelp);
					sim.onCrossingAttentionRequired += new OnCrossingAttentionRequired(this.sim_onCrossingAttentionRequired);
					sim.placingDangerLabelActivated += new PlacingDangerLabelActivated(this.sim_placingDangerLabelActivated);
					sim.placingDangerLabelDisabled += new PlacingDangerLabelDisabled(this.sim_placingDangerLabelDisabled);
					sim.removingDangerLabelActivated += new RemovingDangerLabelActivated(this.sim_removingDangerLabelActivated);
					sim.removingDangerLabelDisabled += new RemovingDangerLabelDisabled(this.sim_removingDangerLabelDisabled);
					sim.placingDangerHookActivated += new PlacingDangerHookActivated(this.sim_placingDangerHookActivated);
					sim.placingDangerHookDisabled += new PlacingDangerHookDisabled(this.sim_placingDangerHookDisabled);
					sim.removingDangerHookActivated += new RemovingDangerHookActivated(this.sim_removingDangerHookActivated);
					sim.removingDangerHookDisabled += new RemovingDangerHookDisabled(this.sim_removingDangerHookDisabled);
					sim.greasingAdded += new GreasingAdded(this.sim_greasingAdded);
					sim.workAdded += new EngineeringWorkAdded(this.sim_workAdded);
					sim.onFunctionKeyPressed += new SimulationFunctionKeyPressed(sim_onFunctionKeyPressed);

					if (Loading)
					{
						sim.Loading = true;
						sim.timeTableMetaData = this.currentLoadSave.timeTableMetaData;
						sim.timeTableFileName = this.currentLoadSave.timeTableFileName;

						if ((Loading && (currentLoadSave.timeTableFileName != Sim.INTERNAL_TIMETABLE_FILENAME) && !sim.KeyValidated))
						{
							ok = false;

							String ERROR_MESSAGE = Loc.Get(2013, "Unable to Load Simulation:  A valid license key is needed to load simulations using custom timetables.");
							String ERROR_CAPTION = Loc.Get(2016, "Timetable Error");

							MessageBox.Show(ERROR_MESSAGE, ERROR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}

#if DEBUG_NO_EXCEPTION_CATCH
					if (ok)
					{
						if (scenario != null)
						{
							sim.Load(scenario);
						}
						else
						{
							sim.Load(fastdebug);
						}
					}
#else
					try
					{
						if (ok)
						{
							if (scenario != null)
							{
								sim.Load(scenario);
							}
							else
							{
								sim.Load(fastdebug);
							}
						}
					}
					catch (TimeTableException tte)
					{
						if (tte.ExceptionType == TimeTableException.Type.IncorrectTimeTable)
						{
							String ERROR_MESSAGE = Loc.Get(2014, "Unable to Load Timetable:  The required timetable is either the wrong timetable, or is an incorrect version.");
							String ERROR_CAPTION = Loc.Get(2016, "Timetable Error");

							MessageBox.Show(ERROR_MESSAGE, ERROR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);

							if (sim != null && sim.Log != null)
							{
								sim.Log.Write(ERROR_MESSAGE);
							}
							ok = false;
						}
						else if (tte.Message == "USER_CANCEL_LOAD")
						{
							ok = false;
						}
						else
						{
							String ERROR_MESSAGE = Loc.Get(2015, "Unable to Load Timetable:") + "  " + tte.Message;
							String ERROR_CAPTION = Loc.Get(2016, "Timetable Error");

							MessageBox.Show(ERROR_MESSAGE, ERROR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);

							if (sim != null && sim.Log != null)
							{
								sim.Log.Write(ERROR_MESSAGE);
							}
							ok = false;
						}
					}
					catch (Exception e)
					{
						String ERROR_MESSAGE = Loc.Get(2012, "Unable to Load Simulation:") + "  " + e.ToString();
						String ERROR_CAPTION = Loc.Get(2016, "Simulation Loading Error");

						MessageBox.Show(ERROR_MESSAGE, ERROR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);

						if (sim != null && sim.Log != null)
						{
							sim.Log.Write(ERROR_MESSAGE);
						}
						ok = false;
					}
#endif
					if (ok)
					{
						notebook = new NoteForm(sim, this);

						sim.routeList.onRouteMessage += new RouteMessage(routeList_onRouteMessage);

						sim.onCoworkerReminder += new CoworkerReminder(sim_onCoworkerReminder);

						try
						{
							TimeTablePlugin.Connect(this, sim, "");
							if (TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
								TimeTablePlugin.UserInterface.Icon = this.Icon;

							PluginWindowState = TimeTablePlugin.UserInterface.WindowState;
						}
						catch (Exception)
						{
							// No plugin, no fun :(
						}

						sim.NetworkEndPoints.Load(Settings.Default.NetworkEndpoints);

						pauseToolStripMenuItem.Enabled = true;
						closeToolStripMenuItem.Enabled = true;
						saveToolStripMenuItem.Enabled = true;
						saveAsToolStripMenuItem.Enabled = true;
						newToolStripMenuItem.Enabled = false;
						settingsToolStripMenuItem1.Enabled = false;
						loadToolStripMenuItem.Enabled = false;
						runScenarioToolStripMenuItem.Enabled = false;

						if (Loading == false)
						{
							sim.Start();
						}

						if (Loading == false)
						{
							this.FinalizeLoading();
						}
						else
						{
							BriefingShown = true;
						}

						if (Loading == false)
						{
							try
							{
								if (wf != null)
								{
									wf.Close();
									wf = null;
								}
							}
							catch
							{ }
						}
					}

					sim.WaitText -= new Sim.OnWaitText(sim_WaitText);
				}
				else
				{
					return ok;
				}
			}

			if (ok == false)
			{

				try
				{
					if (wf != null)
						wf.Close();
				}
				catch
				{ }

				wf = null;
			}

			this.TimeSinceUserInput = DateTime.Now;

			return ok;
		}

		void numberEntryForm_onToggleMDI()
		{
			if (sim.numberEntryForm.MdiParent != null)
			{
				sim.numberEntryForm.onToggleMDI -= numberEntryForm_onToggleMDI;
				sim.numberEntryForm.Unload();
				sim.numberEntryForm.Dispose();
				sim.numberEntryForm = null;
				sim.numberEntryForm = new NumberEntryForm(sim.numberEntryController);
				sim.numberEntryForm.FormBorderStyle = FormBorderStyle.Sizable;
				sim.numberEntryForm.Icon = this.Icon;
				sim.numberEntryForm.ShowIcon = true;
				sim.numberEntryForm.onToggleMDI += new OnNumberEntryToggleMDI(numberEntryForm_onToggleMDI);
				sim.numberEntryForm.Show();
			}
			else
			{
				sim.numberEntryForm.onToggleMDI -= numberEntryForm_onToggleMDI;
				sim.numberEntryForm.Unload();
				sim.numberEntryForm.Dispose();
				sim.numberEntryForm = null;
				sim.numberEntryForm = new NumberEntryForm(sim.numberEntryController);
				sim.numberEntryForm.FormBorderStyle = FormBorderStyle.SizableToolWindow;
				sim.numberEntryForm.onToggleMDI += new OnNumberEntryToggleMDI(numberEntryForm_onToggleMDI);
				sim.numberEntryForm.MdiParent = this;
				sim.numberEntryForm.Show();
			}
		}

		void sim_onTileWatchAdded(Rectangle area, bool isFreeForm)
		{
			if (isFreeForm)
			{
				this.FreeWatches.AddArea(sim.TileDisplayGrid, area);
				this.FreeWatches.Show();
				this.FreeWatches.BringToFront();
			}
			else
			{
				this.TileWatches.AddArea(sim.TileDisplayGrid, area);
				this.TileWatches.Show();
				this.TileWatches.BringToFront();
			}
		}

		void sim_onKeyTriggerUp(KeyEventArgs e)
		{
			ProcessKeyUp(e);
		}

		void sim_onKeyTriggerDown(KeyEventArgs e)
		{
			ProcessKeyDown(e);
		}

		private void sim_OnShowTimeTableViewer(string TrainID)
		{
			this.TimeTableViewer.ShowWithTrainID(TrainID);
		}

		private void sim_onCrossingAttentionRequired()
		{

		}

		private void sim_userRequestHelp()
		{
			this.ViewManualPage();
		}

		void sim_WaitText(string text)
		{
			if (wf != null && !wf.Disposing)
				wf.SetText(text);
		}

		private void sim_onFunctionKeyPressed(int fKey)
		{
			switch (fKey)
			{
				case 12:

					if (TimeTableViewer.Visible)
					{
						TimeTableViewer.Hide();
					}
					else
					{
						TimeTableViewer.ShowWithTrainID(sim.LastCalledTrainID);
						sim.LastCalledTrainID = String.Empty;
						TimeTableViewer.Show();
						TimeTableViewer.BringToFront();
					}

					break;

			}
		}

		private void sim_onWrittenOrderCrossing(CommConversation conversation, int successState, int failState, string multiPlayerID)
		{
			if (sim != null)
			{
				Boolean isTrain = false;
				if (conversation.CalledTrain != null)
				{
					isTrain = true;
				}

				RenviRen.Vehicles.Direction dir = Direction.Both;

				if (isTrain)
				{
					dir = conversation.CalledTrain.CurrentDirection;
				}
				else
				{
					dir = conversation.CalledRedCap.Direction(conversation.SelectedDestination);
				}

				NetworkManagerConnection client = null;
				if (NetworkManagerServer != null && NetworkManagerServer.IsActive && !String.IsNullOrEmpty(multiPlayerID) && NetworkManagerServer.IsClientConnected(multiPlayerID, out client))
				{
					if (isTrain)
					{
						NetworkManagerServer.SendTo(client, new WrittenOrderRequestPacket(conversation.CalledTrain.ID, "", sim.ThisBox, "",
								 sim.timer.Now, (Common.Multiplayer.MPTypes.Direction)((byte)dir), isTrain, successState, failState));
					}
					else
					{
						NetworkManagerServer.SendTo(client, new WrittenOrderRequestPacket("", "", sim.ThisBox, conversation.SelectedDestination,
								 sim.timer.Now, (Common.Multiplayer.MPTypes.Direction)((byte)dir), isTrain, successState, failState));
					}

					return;
				}


				WrittenOrderWindow.VisualType wot = WrittenOrderWindow.VisualType.Modern;
				if (Settings.Default.UseClassicCrossingWO == true)
					wot = WrittenOrderWindow.VisualType.Classic;
				using (WrittenOrderWindow wow = new WrittenOrderWindow(sim, dir, wot))
				{
					RRCrossingWrittenOrder order;

					if (isTrain)
					{
						order = new RRCrossingWrittenOrder(conversation.CalledTrain.ID, "", sim.ThisBox, sim.timer.Now);
					}
					else
					{
						order = new RRCrossingWrittenOrder(new RRCrossingWrittenOrder("", "", sim.ThisBox, sim.timer.Now));
					}

					wow.Order = order;

					if (wow.ShowDialog() == DialogResult.OK)
					{
						conversation.State = successState;
						if (isTrain)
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

		private void sim_onWrittenOrderPassRedSignal(CommConversation conversation, int successState, int failState, string multiPlayerID)
		{
			if (sim != null)
			{
				WrittenOrderGermany order = new WrittenOrderGermany(WrittenOrderGermany.OrderType.Germany, conversation.CalledTrain.ID, sim.timer.Now, sim.ThisBox, sim.RandomName.First + " " + sim.RandomName.Last, sim.RandomName.First + " " + sim.RandomName.Last);

				using (WrittenOrderWindowGermany wow = new WrittenOrderWindowGermany(order, sim))
				{
					wow.Location = ScreenHelper.CenterScreen(this, wow);

					if (wow.ShowDialog() == DialogResult.OK)
					{
						conversation.State = successState;

						String added = "";
						foreach (Signal signal in wow.Order.SignalsToPassAtRed)
						{
							if (signal != null)
							{
								conversation.CalledTrain.WOSignals.Add(signal.Description);
								if (added.Length > 0)
								{
									added += ", ";
								}
								added += signal.Description;
							}
						}

						conversation.Tag = added;
					}
					else
					{
						conversation.State = failState;
					}
				}
			}
		}

		private void routeList_onRouteMessage(string message)
		{
			this.routeFeedbackLabel.Text = message;
			this.routeFeedbackLabel.ForeColor = SystemColors.ControlText;
			this.routeFeedbackLabel.BackColor = SystemColors.Control;
		}

		private void sim_onCoworkerReminder(string text, string soundPath)
		{
			this.routeFeedbackLabel.Text = text;
			this.messageBlinkTimeTarget = DateTime.Now;

			TryPlaySound(soundPath);
		}

		private Mp3Player CoworkerSounds
		{
			get
			{
				return coworkerSounds ?? (coworkerSounds = new Mp3Player(Settings.Default.Volume));
			}
		}

		private void TryPlaySound(String soundPath)
		{
			if (File.Exists(soundPath) && !CoworkerSounds.IsBusy)
			{
				CoworkerSounds.Play(soundPath);
			}
		}

		/// <summary>
		/// Gets a new logfilename using current time and datetime
		/// </summary>
		/// <returns></returns>
		private static string LogName()
		{
			return DateTime.Now.ToString("yyyyMMddHHmm") + ".txt";
		}

		#region - Briefing

		/// <summary>
		/// Show the window with briefing text and then let the sim run.
		/// </summary>
		private void BriefPlayer()
		{
			sim.Pause();

			using (BriefingForm b = new BriefingForm(this))
			{
				b.SetText(this.ComputeBriefing());
				b.SetDateTime(this.ComputeLongDate());
				b.SetSpecialDate(this.SpecialDateString());
				b.SetSunRise(DateHelper.FormatTime(sim.SunRiseTime));
				b.SetSunSet(DateHelper.FormatTime(sim.SunSetTime));
				b.SetVisibility(visibilityLabel.Text);
				b.SetTemperature(sim.CurrentTemperature.ToString("0.0") + " °C");
				Screen myScreen = Screen.FromHandle(this.Handle);
				b.Left = Math.Abs((myScreen.WorkingArea.Width - b.Width) / 2) + myScreen.WorkingArea.Left;
				b.Top = Math.Abs((myScreen.WorkingArea.Height - b.Height) / 2) + myScreen.WorkingArea.Top;
				b.ShowDialog();
				BriefingShown = true;
			}

			this.NoteBook.Show();

			sim.Start();
		}

		private string ComputeBriefing()
		{
			String[] noteBook = this.NoteBook.GetNotes();
			StringBuilder sb = new StringBuilder();
			if (noteBook.Length > 0)
			{
				for (int i = noteBook.Length - 1; i >= 0; i--)
				{
					sb.AppendLine(noteBook[i]);
				}
			}
			else
			{
				sb.AppendLine(Loc.Get(87, "Good Day!"));
				sb.AppendLine();
				sb.AppendLine(Loc.Get(88, "I don't have any special scheduling notes for you."));
			}

			return sb.ToString();
		}


		#endregion



		private void sim_removingDangerLabelDisabled()
		{
			this.CatenarySwitchesForm.Cursor = Cursors.Default;
			if (sim.tilePanel != null)
			{
				this.TileWatches.Cursor = Cursors.Default;
				this.FreeWatches.Cursor = Cursors.Default;
			}
		}

		private void sim_removingDangerLabelActivated()
		{

			if (sim.panel != null)
			{
				this.CatenarySwitchesForm.Cursor = sim.panel.Cursor;
			}

			if (sim.tilePanel != null)
			{
				this.TileWatches.Cursor = sim.tilePanel.Cursor;
				this.FreeWatches.Cursor = sim.tilePanel.Cursor;
			}
			this.CatenarySwitchesForm.Cursor = sim.CatenaryDangerRemoveDE;
		}

		private void sim_placingDangerLabelDisabled()
		{
			this.CatenarySwitchesForm.Cursor = Cursors.Default;
			if (sim.tilePanel != null)
			{
				this.TileWatches.Cursor = Cursors.Default;
				this.FreeWatches.Cursor = Cursors.Default;
			}
		}

		private void sim_placingDangerLabelActivated()
		{
			if (sim.panel != null)
			{
				this.CatenarySwitchesForm.Cursor = sim.panel.Cursor;
			}

			if (sim.tilePanel != null)
			{
				this.TileWatches.Cursor = sim.tilePanel.Cursor;
				this.FreeWatches.Cursor = sim.tilePanel.Cursor;
			}

			this.CatenarySwitchesForm.Cursor = sim.CatenaryDangerDE;
		}

		private void sim_removingDangerHookDisabled()
		{
			if (sim.tilePanel != null)
			{
				this.TileWatches.Cursor = Cursors.Default;
				this.FreeWatches.Cursor = Cursors.Default;
			}
		}

		private void sim_removingDangerHookActivated()
		{
			if (sim.tilePanel != null)
			{
				this.TileWatches.Cursor = sim.tilePanel.Cursor;
				this.FreeWatches.Cursor = sim.tilePanel.Cursor;
			}
		}

		private void sim_placingDangerHookDisabled()
		{
			if (sim.tilePanel != null)
			{
				this.TileWatches.Cursor = Cursors.Default;
				this.FreeWatches.Cursor = Cursors.Default;
			}
		}

		private void sim_placingDangerHookActivated()
		{
			if (sim.tilePanel != null)
			{
				this.TileWatches.Cursor = sim.tilePanel.Cursor;
				this.FreeWatches.Cursor = sim.tilePanel.Cursor;
			}
		}

		void sim_visibilityChange()
		{
			this.UpdateVisibilityText();
		}
		void sim_temperatureChange()
		{
			this.UpdateTemperatureText();
		}
		void sim_sunTransitionChange()
		{
			this.UpdateDateTimeText();
		}

		#endregion
	}

}
