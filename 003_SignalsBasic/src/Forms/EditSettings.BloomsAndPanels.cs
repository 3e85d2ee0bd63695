/*
 * Backs the settings dialog: each control handler copies its value into Settings.Default, and the
 * Init methods fill the controls from those settings. Three flags (loading,
 * bypassTimetableSettings and ByPassDateUpdate) quiet the handlers while an Init method assigns
 * control values, so setup doesn't write partial or unchanged values back. The settings tree hides
 * every panel before a selection changes and then shows the panel whose node name matches.
 * Handlers change Settings.Default as the user edits. button1_Click commits the network list,
 * saves and reloads the settings, relocalizes the main and start forms when the language changed,
 * and closes the form; cancelButton_Click only closes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Signals_Basic.Properties;
using Common.Wrappers;
using Common.Helpers;
using Common.Widgets;
using Common.Extensions;
using System.IO;
using System.Reflection;
using System.Globalization;
using RenviRen.UI.Enhancements;
using RenviRen.Simulation;

namespace Signals_Basic.Forms
{
    public partial class EditSettings : Form
    {
        #region
        /// <summary>
        /// Each bloom check box maps to one BloomDrawFlags member. The handlers skip work while
        /// loading, so filling the boxes from settings doesn't rewrite the mask.
        /// </summary>
        private void bloomSignalButtonCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.INTERLOCK);
        }

        private void bloomStopThruCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.STOP_OR_THROUGH);
        }

        private void bloomAnnButtonCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.ANNOUNCE);
        }

        private void bloomPlatformButtonCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.BLOCK);
        }

        private void bloomResetButtonCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.RESET);
        }

        private void bloomSwitchOccCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.SWITCH);
        }

        private void bloomSignalLightCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.SIGNAL_LIGHT);
        }

        private void bloomABSCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.ABS_MANUAL_TRACK_CONTROL);
        }

        private void bloomGLockCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            SetUnset(sender as CheckBox, BloomDrawFlags.GLOCK);
        }
        /// <summary>
        /// Reads the whole BloomLevel mask, sets or clears only this box's flag, and writes the
        /// full mask back as ulong, so flags owned by other boxes survive. For example, if RESET is
        /// already set, checking the announce box stores a mask holding both RESET and ANNOUNCE.
        /// </summary>
        private void SetUnset(CheckBox box, BloomDrawFlags value)
        {
            BloomDrawFlags val = (BloomDrawFlags)Settings.Default.BloomLevel;
            if (box.Checked)
                val = val.Set(value);
            else
                val = val.UnSet(value);
            Settings.Default.BloomLevel = (ulong)val;
        }

        /// <summary>
        /// Same read-modify-write as the bloom overload, but on the SoundKillExpert mask. The
        /// overload is chosen by the type of the flag passed in.
        /// </summary>
        private void SetUnset(CheckBox box, Sim.SoundOptionFlags value)
        {
            Sim.SoundOptionFlags val = (Sim.SoundOptionFlags)Settings.Default.SoundKillExpert;
            if (box.Checked)
                val = val.Set(value);
            else
                val = val.UnSet(value);
            Settings.Default.SoundKillExpert = (ulong)val;
        }
        #endregion

        /// <summary>
        /// Stored straight as a bool. It is skipped while loading, so the initial assignment isn't
        /// echoed back.
        /// </summary>
        private void yardMasterExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.MovementOrderYardMasterExpert = yardMasterExpertCheck.Checked;
        }

        private void ctaWindowEnabledCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            Settings.Default.CTAWindowEnabled = ctaWindowEnabledCheck.Checked;
        }

        private void DirectXDiag_Click(object sender, EventArgs e)
        {
        }

        private void settingsTree_MouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Hides all thirteen panels before the selection changes. settingsTree_AfterSelect then
        /// shows at most one, so a node whose name matches none leaves the panel area empty.
        /// </summary>
        private void settingsTree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            simulationPanel.Visible = false;
            delaysPanel.Visible = false;
            occurrencesPanel.Visible = false;
            languagePanel.Visible = false;
            soundPanel.Visible = false;
            startTimePanel.Visible = false;
            savingAndLoadingPanel.Visible = false;
            scenarioPanel.Visible = false;
            expertOptionsPanel.Visible = false;
            workspacePanel.Visible = false;
            updatePanel.Visible = false;
            networkPanel.Visible = false;
            breakPanel.Visible = false;
        }
        private void settingsTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Matches on node Name, not Text, so the tree's node names must stay in step with
            // these literals. The language panel answers to two names.
            if (e.Node.Name == "simulationNode")
                simulationPanel.Visible = true;
            if (e.Node.Name == "languageNode" || e.Node.Name == "spracheNode")
                languagePanel.Visible = true;
            if (e.Node.Name == "soundNode")
                soundPanel.Visible = true;
            if (e.Node.Name == "delaysNode")
                delaysPanel.Visible = true;
            if (e.Node.Name == "startDateAndTimeNode")
                startTimePanel.Visible = true;
            if (e.Node.Name == "savingNode")
                savingAndLoadingPanel.Visible = true;
            if (e.Node.Name == "occurrencesNode")
                occurrencesPanel.Visible = true;
            if (e.Node.Name == "scenarioNode")
                scenarioPanel.Visible = true;
            if (e.Node.Name == "expertNode")
                expertOptionsPanel.Visible = true;
            if (e.Node.Name == "workspaceNode")
                workspacePanel.Visible = true;
            if (e.Node.Name == "updateNode")
                updatePanel.Visible = true;
            if (e.Node.Name == "networkNode")
                networkPanel.Visible = true;
            if (e.Node.Name == "breakNode")
                breakPanel.Visible = true;
        }

        /// <summary>
        /// Closes without calling Save. Values the handlers already wrote into Settings.Default are
        /// not reverted here.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Network endpoints live only in the list view until this point, so they must be
            // committed before Save or they are lost. Reload then re-reads the stored values.
            CommitNetworkEndPoints();
            Settings.Default.Save();
            Settings.Default.Reload();
            // initialLanguage and currentLanguage are combo indexes set by InitLanguage and
            // languageCombo_SelectedIndexChanged. They differ only when the user picked another
            // language.
            if (initialLanguage != currentLanguage)
            {
                parent.localization = new LocalizationAgent(Resources.language, Settings.Default.Language);
                var languageCollector = new LanguageCollector();
                int index;
                var languages = languageCollector.GetLanguages(LanguageCollector.LanguageNameDisplay.LocalNameOnly, out index);
                CultureInfo ci = null;
                // Looks for the CultureInfo whose IETF tag equals the stored code ("en", "nl" or
                // "de"). If none matches, ci is still null when handed to
                // ChangeCurrentThreadUICulture.
                for (int i = 0; i < languages.Length; i++)
                {
                    if (Settings.Default.Language == languages[i].CultureInfo.IetfLanguageTag)
                    {
                        ci = languages[i].CultureInfo;
                        break;
                    }
                }
                LanguageManager.Instance.ChangeCurrentThreadUICulture(ci);
                LanguageManager.Instance.ChangeLanguage(parent);
                // The start form is relocalized only when it exists.
                if (parent.startForm != null)
                    LanguageManager.Instance.ChangeLanguage(parent.startForm);
                Main.RssCache.Reset();
            }
            if (MainSizePosChanged)
            {
                parent.Location = Screen.PrimaryScreen.WorkingArea.Location;
                parent.Size = Screen.PrimaryScreen.WorkingArea.Size;
                parent.WindowState = FormWindowState.Maximized;
            }
            Close();
        }
        /// <summary>
        /// Flattens the network list into one string with ';' between every field and also between
        /// rows, taking three fields per row in subitem order. Rows (a,b,c) and (d,e,f) give
        /// "a;b;c;d;e;f", so a reader must split on ';' and take the fields in threes. Each row
        /// needs at least three subitems, or the SubItems indexer throws.
        /// </summary>
        private void CommitNetworkEndPoints()
        {
            StringBuilder settingsBuilder = new StringBuilder();
            foreach (ListViewItem item in networkList.Items)
            {
                // The separator goes before each row except the first, so no leading or trailing
                // ';' appears. An empty list stores an empty string.
                if (settingsBuilder.Length > 0) settingsBuilder.Append(";");
                settingsBuilder.Append(item.SubItems[0].Text);
                settingsBuilder.Append(";");
                settingsBuilder.Append(item.SubItems[1].Text);
                settingsBuilder.Append(";");
                settingsBuilder.Append(item.SubItems[2].Text);
            }
            Settings.Default.NetworkEndpoints = settingsBuilder.ToString();
        }

        void InitSimulationPanel()
        {
            // bypassTimetableSettings is held while filling, so the check box assignment below
            // doesn't write UseDefaultTimeTable back through its handler.
            bypassTimetableSettings = true;
            timeTableGroupBox.Visible = parent.keyValidated;
            // Without a validated key the timetable group is hidden and the settings check box is
            // moved down by TOOL_WRAP_LENGTH.
            if (parent.keyValidated == false)
            {
                simulationShowSettingsCheckBox.Top += TOOL_WRAP_LENGTH;
            }
            // The check box means "ask for a timetable", the inverse of UseDefaultTimeTable.
            timetableAskWhileLoadingSimulation.Checked = !Settings.Default.UseDefaultTimeTable;
            timetableLocationBox.Enabled = !Settings.Default.UseDefaultTimeTable;
            timetableBrowse.Enabled = !Settings.Default.UseDefaultTimeTable;
            simulationShowSettingsCheckBox.Checked = Settings.Default.ShowSettingsBeforeSim;
            // TimeTablePath has three cases. A rooted path is shown only if its directory exists.
            // A relative path is resolved under the user directory and created if missing. An
            // empty path leaves the box empty. Each assignment to the box text runs
            // timetableLocationBox_TextChanged, which stores the shown text back. So a stored
            // "timetables" becomes the user directory joined with "timetables", and a rooted path
            // that doesn't exist is stored as empty.
            if (!String.IsNullOrEmpty(Settings.Default.TimeTablePath) && Path.IsPathRooted(Settings.Default.TimeTablePath))
            {
                if (System.IO.Directory.Exists(Settings.Default.TimeTablePath))
                {
                    timetableLocationBox.Text = Settings.Default.TimeTablePath;
                }
                else
                {
                    timetableLocationBox.Text = String.Empty;
                }
            }
            else if (!String.IsNullOrEmpty(Settings.Default.TimeTablePath) && !Path.IsPathRooted(Settings.Default.TimeTablePath))
            {
                timetableLocationBox.Text = Path.Combine(Main.GetUserDir(), Settings.Default.TimeTablePath);
                if (!System.IO.Directory.Exists(timetableLocationBox.Text))
                {
                    //We will make the user's required directory if they need them to be directories.
                    try
                    {
                        // Creation failures are swallowed. The timetable path controls below then
                        // stay disabled, because the directory test fails.
                        System.IO.Directory.CreateDirectory(timetableLocationBox.Text);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                timetableLocationBox.Text = String.Empty;
            }
            // The preferred-timetable controls need both an existing directory and the ask mode.
            timeTablePathBox.Enabled = System.IO.Directory.Exists(timetableLocationBox.Text) && !Settings.Default.UseDefaultTimeTable;
            timeTablePathBrowse.Enabled = System.IO.Directory.Exists(timetableLocationBox.Text) && !Settings.Default.UseDefaultTimeTable;
            timeTablePathBox.Text = Settings.Default.PreferredTimeTable;
            bypassTimetableSettings = false;
        }

        /// <summary>
        /// This also runs when InitSimulationPanel sets the box, so the enabled states are
        /// refreshed then. The setting is written only when bypassTimetableSettings is clear.
        /// </summary>
        private void timetableAskWhileLoadingSimulation_CheckedChanged(object sender, EventArgs e)
        {
            timetableLocationBox.Enabled = timetableAskWhileLoadingSimulation.Checked;
            timetableBrowse.Enabled = timetableAskWhileLoadingSimulation.Checked;
            if (!bypassTimetableSettings)
            {
                Settings.Default.UseDefaultTimeTable = !timetableAskWhileLoadingSimulation.Checked;
            }
            timeTablePathBox.Enabled = System.IO.Directory.Exists(timetableLocationBox.Text) && timetableAskWhileLoadingSimulation.Checked;
            timeTablePathBrowse.Enabled = System.IO.Directory.Exists(timetableLocationBox.Text) && timetableAskWhileLoadingSimulation.Checked;
        }

        /// <summary>
        /// There is no loading guard, so every text change is stored at once, including those made
        /// by InitSimulationPanel and timetableBrowse_Click.
        /// </summary>
        private void timetableLocationBox_TextChanged(object sender, EventArgs e)
        {
            Settings.Default.TimeTablePath = timetableLocationBox.Text;
            timeTablePathBox.Enabled = System.IO.Directory.Exists(timetableLocationBox.Text) && !Settings.Default.UseDefaultTimeTable;
            timeTablePathBrowse.Enabled = System.IO.Directory.Exists(timetableLocationBox.Text) && !Settings.Default.UseDefaultTimeTable;
        }

        private void timetableBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = Loc.Get(66u, "Choose Timetable Directory");
            dlg.RootFolder = Environment.SpecialFolder.MyComputer;
            dlg.ShowNewFolderButton = true;
            // The text is set only on OK, and setting it stores the path through the TextChanged
            // handler.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                timetableLocationBox.Text = dlg.SelectedPath;
            }
        }

        private void simulationShowSettingsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Settings.Default.ShowSettingsBeforeSim = simulationShowSettingsCheckBox.Checked;
        }

        private void browseSaveLocation_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "Choose Saved Simulation Directory";
            // The user's sim folder is created first so the dialog can open on it. Creation errors
            // are ignored and the dialog still opens.
            string savedSimLocation = Path.Combine(Main.GetUserDir(), "sim");
            try
            {
                System.IO.Directory.CreateDirectory(savedSimLocation);
            }
            catch
            {
            }
            dlg.ShowNewFolderButton = true;
            dlg.SelectedPath = savedSimLocation;
            dlg.ShowNewFolderButton = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                savelocationBox.Text = dlg.SelectedPath;
            }
        }

        private void savelocationBox_TextChanged(object sender, EventArgs e)
        {
            // Every change is written to SavePath, including the one made by InitSavingAndLoading.
            Settings.Default.SavePath = savelocationBox.Text;
        }

        void InitSavingAndLoading()
        {
            // Falls back to the sim folder under the user directory when SavePath is empty or
            // points to a missing directory. The fallback is stored even if creating it failed.
            if (String.IsNullOrEmpty(Settings.Default.SavePath) || !Directory.Exists(Settings.Default.SavePath))
            {
                string savedSimLocation = Path.Combine(Main.GetUserDir(), "sim");
                try
                {
                    System.IO.Directory.CreateDirectory(savedSimLocation);
                }
                catch
                {
                }
                Settings.Default.SavePath = savedSimLocation;
            }
            savelocationBox.Text = Settings.Default.SavePath;
            autosaveCheck.Checked = Settings.Default.Autosave;
            // Clamps the stored interval into the up-down's range before assigning it, because
            // NumericUpDown.Value throws on out-of-range values. With a range of 1 to 60, a stored
            // 0 becomes Max(0,1)=1 and a stored 90 becomes Min(90,60)=60. The clamped value is
            // also written back to the setting.
            Settings.Default.AutosaveInterval = (int)Math.Min(Math.Max(Settings.Default.AutosaveInterval, autosaveUpDown.Minimum), autosaveUpDown.Maximum);
            autosaveUpDown.Value = Settings.Default.AutosaveInterval;
        }

        void InitIrregularities()
        {
            // Each stored level goes straight into its bar. A changed value fires the bar's
            // ValueChanged handler, which writes the same value back.
            engineeringWorksBar.Value = Settings.Default.EngineeringWorks;
            stationDwellingBar.Value = Settings.Default.StationDwelling;
            irregularitiesBar.Value = Settings.Default.Irregularities;
            switchGreasingBar.Value = Settings.Default.SwitchGreasing;
            weatherBar.Value = Settings.Default.PoorWeather;
            extraTrainsBar.Value = Settings.Default.ExtraTrains;
        }
        private void engineeringWorksBar_ValueChanged(object sender, EventArgs e)
        {
            Settings.Default.EngineeringWorks = engineeringWorksBar.Value;
        }

        private void switchGreasingBar_ValueChanged(object sender, EventArgs e)
        {
            Settings.Default.SwitchGreasing = switchGreasingBar.Value;
        }

        private void stationDwellingBar_ValueChanged(object sender, EventArgs e)
        {
            Settings.Default.StationDwelling = stationDwellingBar.Value;
        }

        private void irregularitiesBar_ValueChanged(object sender, EventArgs e)
        {
            Settings.Default.Irregularities = irregularitiesBar.Value;
        }

        private void weatherBar_ValueChanged(object sender, EventArgs e)
        {
            Settings.Default.PoorWeather = weatherBar.Value;
        }

        private void extraTrainsBar_ValueChanged(object sender, EventArgs e)
        {
            Settings.Default.ExtraTrains = extraTrainsBar.Value;
        }

        void InitScenarios()
        {
            scenarioBox.Text = Settings.Default.ScenarioPath;
        }

        void InitLanguage()
        {
            languageCombo.Items.Clear();
            // The order in which items are added fixes the index mapping (English 0, Dutch 1,
            // German 2), which must match the switch in languageCombo_SelectedIndexChanged.
            languageCombo.Items.Add("English");
            languageCombo.Items.Add("Nederlands");
            languageCombo.Items.Add("Deutsch");
            if (Settings.Default.Language == "en")
            {
                // currentLanguage is set before SelectedIndex, so the change event that
                // SelectedIndex raises sees no difference and writes nothing. A stored code other
                // than en, nl or de leaves both indexes at their earlier values and selects no
                // item.
                initialLanguage = 0;
                currentLanguage = 0;
                languageCombo.SelectedIndex = 0;
            }
            if (Settings.Default.Language == "nl")
            {
                initialLanguage = 1;
                currentLanguage = 1;
                languageCombo.SelectedIndex = 1;
            }
            if (Settings.Default.Language == "de")
            {
                initialLanguage = 2;
                currentLanguage = 2;
                languageCombo.SelectedIndex = 2;
            }
        }

        private void languageCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a real change writes the code and moves currentLanguage. initialLanguage stays
            // as loaded, so button1_Click can tell whether to relocalize.
            if (currentLanguage != languageCombo.SelectedIndex)
            {
                switch (languageCombo.SelectedIndex)
                {
                    //English 0, Dutch 1, German 2
                    case 0:
                        Settings.Default.Language = "en";
                        currentLanguage = 0;
                        break;
                    case 1:
                        Settings.Default.Language = "nl";
                        currentLanguage = 1;
                        break;
                    case 2:
                        Settings.Default.Language = "de";
                        currentLanguage = 2;
                        break;
                }
            }
        }

        void InitDelays()
        {
            // The chance bar takes its stored value unchanged. Delay scale and announce threshold
            // pass through MathHelper.Clip, with bounds 2 and 12 and bounds 2 and 60, before
            // reaching their controls.
            chanceDelaysBar.Value = Settings.Default.Delays;
            delaySeverity.Value = MathHelper.Clip((int)Settings.Default.DelayScale, 2, 12);
            announceThresholdValue.Value = MathHelper.Clip(Settings.Default.DelayAnnounceThreshold, 2, 60);
        }

        private void chanceDelaysBar_ValueChanged(object sender, EventArgs e)
        {
            Settings.Default.Delays = chanceDelaysBar.Value;
        }

        private void delaySeverity_ValueChanged(object sender, EventArgs e)
        {
            Settings.Default.DelayScale = delaySeverity.Value;
        }

        private void announceThresholdValue_ValueChanged(object sender, EventArgs e)
        {
            Settings.Default.DelayAnnounceThreshold = (int)announceThresholdValue.Value;
        }

        void InitDate()
        {
            // ByPassDateUpdate keeps the calendar and up-down handlers from storing half-set
            // values, such as the new hour with the old minute. The single UpdateTime call at the
            // end stores the combined value.
            ByPassDateUpdate = true;
            dateTimeCalendar.SelectionStart = Settings.Default.StartDateTime;
            dateTimeCalendar.SelectionEnd = Settings.Default.StartDateTime;
            hourUpDown.Value = Settings.Default.StartDateTime.Hour;
            minuteUpDown.Value = Settings.Default.StartDateTime.Minute;
            ByPassDateUpdate = false;
            UpdateTime();
        }

        private void dateTimeCalendar_DateChanged(object sender, DateRangeEventArgs e)
        {
            UpdateTime();
        }

        /// <summary>
        /// Rebuilds the start time from the calendar's date at midnight plus the up-down minutes
        /// and hours, so seconds are dropped. Hour 7 and minute 45 give that date at 07:45.
        /// </summary>
        void UpdateTime()
        {
            if (!ByPassDateUpdate)
            {
                DateTime dt = dateTimeCalendar.SelectionStart.Date;
                dt = dt.AddMinutes((double)minuteUpDown.Value);
                dt = dt.AddHours((double)hourUpDown.Value);
                Settings.Default.StartDateTime = dt;
            }
        }

        private void hourUpDown_ValueChanged(object sender, EventArgs e)
        {
            UpdateTime();
        }

        private void minuteUpDown_ValueChanged(object sender, EventArgs e)
        {
            UpdateTime();
        }

        void InitDevice(Guid device)
        {
        }

        void InitSound()
        {
            // loading is held for the whole setup, so handlers that check it don't echo values
            // back.
            loading = true;
            sounds = new SoundManager(this.Handle);
            // The bell resource is copied into a temporary file and registered under "Sample", the
            // name test_Click plays.
            byte[] bel = new byte[Resources.bell.Length];
            Resources.bell.Read(bel, 0, (int)Resources.bell.Length);
            Common.Helpers.MemoryStream soundStream = new Common.Helpers.MemoryStream(bel);
            tempSoundPath = TempFile.WriteFile(soundStream);
            sounds.AddFile("Sample", tempSoundPath);

            var soundDeviceDict = SoundManager.EnumerateDevices();
            detectedDevices = new List<EnumeratedSoundDevice>();
            foreach (KeyValuePair<string, Guid> kvp in soundDeviceDict)
            {
                // EnumeratedSoundDevice is a value type: its fields are filled on an unassigned
                // local before it is added. List positions follow the combo's item order.
                EnumeratedSoundDevice dev;
                dev.name = kvp.Key;
                dev.id = kvp.Value;
                detectedDevices.Add(dev);
                soundDevices.Items.Add(dev.name);
            }
            if (soundDevices.Items.Count > 0)
            {
                // An unparsable stored SoundDevice leaves the empty Guid. When no detected id
                // matches, no item is selected.
                Guid device = new Guid();
                try
                {
                    device = new Guid(Settings.Default.SoundDevice);
                }
                catch
                {
                }
                foreach (EnumeratedSoundDevice esd in detectedDevices)
                {
                    if (esd.id == device)
                    {
                        // Selection goes by name, so when two devices share a name IndexOf
                        // resolves to the first.
                        if (soundDevices.Items.Contains(esd.name))
                        {
                            soundDevices.SelectedIndex = soundDevices.Items.IndexOf(esd.name);
                        }
                        else
                        {
                            soundDevices.SelectedIndex = 0;
                        }
                        break;
                    }
                }
            }
            else
            {
                // With no devices a placeholder item is shown and sounds is cleared, so the mute,
                // volume and test handlers skip the manager.
                soundDevices.Items.Add(" -- Sound Devices Not Found -- ");
                sounds = null;
            }
            // If these change the controls, the muteBox and volumeBar handlers fire. Those
            // handlers have no loading guard, so they push the values to the sound manager.
            muteBox.Checked = !Settings.Default.Sounds;
            volumeBar.Value = Settings.Default.Volume;

            //Show sound diagnostics
            AppDomain currentDomain = AppDomain.CurrentDomain;
            Assembly[] assems = currentDomain.GetAssemblies();
            DXSoundInfo.Text = "";
            bool dx9 = false, dsound = false;
            // Only assemblies already loaded in the domain are checked, matched by manifest module
            // name. dx9 marks the core DirectX assembly; dsound is set by either the DirectSound
            // or the AudioVideoPlayback assembly.
            foreach (Assembly a in assems)
            {
                if (a.ManifestModule.Name == "Microsoft.DirectX.dll")
                {
                    DXSoundInfo.Text += a.FullName + "\r\n";
                    dx9 = true;
                }
                if (a.ManifestModule.Name == "Microsoft.DirectX.DirectSound.dll")
                {
                    DXSoundInfo.Text += a.FullName + "\r\n";
                    dsound = true;
                }
                if (a.ManifestModule.Name == "Microsoft.DirectX.AudioVideoPlayback.dll")
                {
                    DXSoundInfo.Text += a.FullName + "\r\n";
                    dsound = true;
                }
            }
            // The error line is appended unless both flags were set.
            if (!dx9 || !dsound)
                DXSoundInfo.Text += "\r\n\r\n" + Loc.Get(2051, "There was an error loading sound functionality.");
            loading = false;
        }

        private void muteBox_CheckedChanged(object sender, EventArgs e)
        {
            Settings.Default.Sounds = !muteBox.Checked;
            if (sounds != null)
                sounds.Mute = !Settings.Default.Sounds;
        }

        private void volumeBar_ValueChanged(object sender, EventArgs e)
        {
            Settings.Default.Volume = volumeBar.Value;
            if (sounds != null)
                sounds.Volume = Settings.Default.Volume;
        }

        private void test_Click(object sender, EventArgs e)
        {
            if (sounds != null)
                sounds.Play("Sample");
        }

        private void autosaveCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Only the setting write is guarded. The up-down's enabled state follows the box even
            // while loading.
            if (!loading)
            {
                Settings.Default.Autosave = autosaveCheck.Checked;
            }
            autosaveUpDown.Enabled = autosaveCheck.Checked;
        }

        private void autosaveUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (!loading)
            {
                Settings.Default.AutosaveInterval = (int)autosaveUpDown.Value;
            }
        }

        private void askForSaveBeforeEndSaveCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
        }

        void InitUpdates()
        {
            loading = true;
            // The handler is attached after the initial Checked assignment, so that assignment
            // isn't written back; loading guards it as well.
            updateCheckbox.Checked = Settings.Default.ShowUpdates;
            updateCheckbox.CheckedChanged += new EventHandler(updateCheckbox_CheckedChanged);
            loading = false;
        }

        private void updateCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (!loading)
                Settings.Default.ShowUpdates = updateCheckbox.Checked;
        }

        void InitWorkspace()
        {
            loading = true;
            // Same pattern as InitUpdates. The reset notice and icon start hidden and are shown
            // only by worksSpaceReset_Click.
            rememberWorkSpaceCheck.Checked = Settings.Default.RememberWorkspace;
            rememberWorkSpaceCheck.CheckedChanged += new EventHandler(rememberWorkSpaceCheck_CheckedChanged);
            resetNotification.Visible = false;
            workspaceResetIcon.Visible = false;
            loading = false;
            UpdateTime();
        }

        private void rememberWorkSpaceCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (!loading)
            {
                Settings.Default.RememberWorkspace = rememberWorkSpaceCheck.Checked;
            }
        }

        private void worksSpaceReset_Click(object sender, EventArgs e)
        {
            // Shows the notice after ResetWorkSpace returns. Nothing here hides it again until
            // InitWorkspace runs.
            ResetWorkSpace();
            resetNotification.Visible = true;
            workspaceResetIcon.Visible = true;
        }
    }
}
