using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Text;
using Common.Extensions;
using Common.Wrappers;
using Common.Widgets;
using Common.Helpers;
using System.Globalization;
using RenviRen.UI.Enhancements;
using RenviRen.Simulation;

namespace Signals_Basic.Forms
{
    public partial class EditSettings : Form
    {
        #region Declarations

        /// <summary>
        /// Bloom board signal lights (off signals)
        /// </summary>
        void bloomSignalLightCheck_CheckedChanged(object sender, EventArgs e) { if (!loading) SetUnset(sender as CheckBox, BloomDrawFlags.VCVLSignal); }
        /// <summary>
        /// Bloom ABS braking shoes
        /// </summary>
        void bloomABSCheck_CheckedChanged(object sender, EventArgs e) { if (!loading) SetUnset(sender as CheckBox, BloomDrawFlags.Section); }
        /// <summary>
        /// Bloom Geographical Lock indicators
        /// </summary>
        void bloomGLockCheck_CheckedChanged(object sender, EventArgs e) { if (!loading) SetUnset(sender as CheckBox, BloomDrawFlags.GLock); }

        /// <summary>
        /// Changes only the one bloom flag and leaves every other bit of the stored BloomLevel mask
        /// as it was. The enum is cast to ulong because that is the type the setting is stored as.
        /// </summary>
        void SetUnset(CheckBox box, BloomDrawFlags value)
        {
            BloomDrawFlags current = (BloomDrawFlags)Properties.Settings.Default.BloomLevel;
            if (box.Checked) current = current.Set(value);
            else             current = current.UnSet(value);

            Properties.Settings.Default.BloomLevel = (ulong)current;
        }
        /// <summary>
        /// Set/Unset Kill sound options
        /// </summary>
        void SetUnset(CheckBox box, Sim.SoundOptionFlags value)
        {
            Sim.SoundOptionFlags current = (Sim.SoundOptionFlags)Properties.Settings.Default.SoundKillExpert;
            if (box.Checked) current = current.Set(value);
            else             current = current.UnSet(value);

            Properties.Settings.Default.SoundKillExpert = (int)current;
        }
        /// <summary>
        /// Checkbox toggled for advanced yard master control
        /// </summary>
        /// <param name="sender">Object to invoke event</param>
        /// <param name="e">Empty parameters</param>
        private void yardMasterExpertCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (!loading) Properties.Settings.Default.MovementOrderYardMasterExpert = yardMasterExpertCheck.Checked;
        }
        /// <summary>
        /// Checkbox toggled to enable CTA Window
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void ctaWindowEnabledCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (!loading) Properties.Settings.Default.CTAWindowEnabled = ctaWindowEnabledCheck.Checked;
        }
        /// <summary>
        /// Handler for the DirectX diagnostics button
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void DirectXDiag_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Clicks on the settings tree
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void settingsTree_MouseClick(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Hide panels before selection
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Cancelation args, unused</param>
        private void settingsTree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Every panel is hidden before the new node is selected, so AfterSelect only has to
            // show one. A panel added to the tree must be listed here and in AfterSelect.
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
        /// <summary>
        /// Set panels after selection
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void settingsTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A node whose Name matches none of these tests leaves all panels hidden.
            if (e.Node.Name == "simulationNode")
                simulationPanel.Visible = true;
            // Either of these two node names opens the language panel.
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
        /// Cancel settings
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Save is never called on this path. Values the handlers already wrote into
            // Properties.Settings.Default stay in memory, but this method does not persist them.
            Close();
        }
        /// <summary>
        /// Save settings
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Empty parameters</param>
        private void button1_Click(object sender, EventArgs e)
        {
            // Must run before Save, because the endpoints only reach Properties.Settings.Default
            // here and not in any list handler.
            CommitNetworkEndPoints();

            Properties.Settings.Default.Save();
            // Make sure all other threads have the new settings
            Properties.Settings.Default.Reload();

            #region Main form changes

            // Compares combo indices, not language codes, so it only works while InitLanguage and
            // languageCombo_SelectedIndexChanged keep the same index-to-code mapping.
            if (initialLanguage != currentLanguage)
            {
                parent.localization = new LocalizationAgent(Properties.Resources.language, Properties.Settings.Default.Language);

                LanguageCollector lc = new LanguageCollector();
                int activeIndex = 0;
                CultureInfoDisplayItem[] cultures = lc.GetLanguages(
                        LanguageCollector.LanguageNameDisplay.NativeNameOnly, out activeIndex
                    );

                // Stays null when no listed culture's IetfLanguageTag equals the stored language
                // code.
                CultureInfo cult = null;
                for (int i = 0; i < cultures.Length; i++)
                {
                    if (Properties.Settings.Default.Language == cultures[i].CultureInfo.IetfLanguageTag)
                    {
                        cult = cultures[i].CultureInfo;
                        break;
                    }
                }

                LanguageManager.Instance.ChangeCurrentThreadUICulture(cult);
                LanguageManager.Instance.ChangeLanguage(parent);
                if (this.parent.startForm != null) LanguageManager.Instance.ChangeLanguage(parent.startForm);
                
                Main.RssCache.Reset();
            }

            // Runs on every save, not only when the language changed.
            Application.CurrentCulture = LanguageManager.Instance.CurrentCulture;

            if (MainSizePosChanged)
            {
                // Moves the main form onto the primary screen's working area and maximizes it.
                parent.Location = Screen.PrimaryScreen.WorkingArea.Location;
                parent.Size = Screen.PrimaryScreen.WorkingArea.Size;
                parent.WindowState = FormWindowState.Maximized;
            }

            parent.SetIconAndTitle();

            #endregion

            Close();
        }
        /// <summary>
        /// Stores network endpoints inside of settings
        /// </summary>
        void CommitNetworkEndPoints()
        {
            // Writes a flat ';'-separated list with three fields per item. For example, items
            // (a,b,c) and (d,e,f) give "a;b;c;d;e;f", and an empty list gives an empty string. A
            // field that itself contains ';' breaks the three-per-item grouping.
            StringBuilder builder = new StringBuilder();
            foreach (ListViewItem item in networkList.Items)
            {
                if (builder.Length > 0)
                    builder.Append(";");
                // Each item needs at least three sub-items, or indexing SubItems[2] throws.
                builder.Append(item.SubItems[0].Text);
                builder.Append(";");
                builder.Append(item.SubItems[1].Text);
                builder.Append(";");
                builder.Append(item.SubItems[2].Text);
            }

            Properties.Settings.Default.NetworkEndpoints = builder.ToString();
        }
        #endregion

        /// <summary>
        /// Initialization of timetable elements
        /// </summary>
        private void InitSimulationPanel()
        {
            // Stops timetableAskWhileLoadingSimulation_CheckedChanged from writing
            // UseDefaultTimeTable back while the controls are being filled.
            bypassTimetableSettings = true;
            // Figure out if the user has a license or not
            //  Users without licensed versions can still toggle the options to 
            //  ask to show settings prior to a simulation, but cannot pick a location
            //  of a timetable file xml file
            timeTableGroupBox.Visible = this.parent.keyValidated;
            // Without a validated key the timetable group is hidden, so the checkbox below it is
            // moved by TOOL_WRAP_LENGTH.
            if (!this.parent.keyValidated)
                simulationShowSettingsCheckBox.Top += TOOL_WRAP_LENGTH;

            // The checkbox is the inverse of UseDefaultTimeTable: checked means the default
            // timetable is not used.
            timetableAskWhileLoadingSimulation.Checked = !Properties.Settings.Default.UseDefaultTimeTable;
            timetableLocationBox.Enabled = !Properties.Settings.Default.UseDefaultTimeTable;
            timetableBrowse.Enabled = !Properties.Settings.Default.UseDefaultTimeTable;
            simulationShowSettingsCheckBox.Checked = Properties.Settings.Default.ShowSettingsBeforeSim;

            if (!string.IsNullOrEmpty(Properties.Settings.Default.TimeTablePath) && Path.IsPathRooted(Properties.Settings.Default.TimeTablePath))
            {     
                // A rooted path is only shown if the folder exists. Otherwise the box is emptied,
                // and TextChanged then stores the empty string as TimeTablePath.
                if (Directory.Exists(Properties.Settings.Default.TimeTablePath))
                    timetableLocationBox.Text = Properties.Settings.Default.TimeTablePath;
                else
                    timetableLocationBox.Text = string.Empty;
            }
            else if (!string.IsNullOrEmpty(Properties.Settings.Default.TimeTablePath) && !Path.IsPathRooted(Properties.Settings.Default.TimeTablePath))
            {
                // A relative path is resolved against the user directory. Setting Text fires
                // timetableLocationBox_TextChanged, which stores the combined absolute path back
                // into TimeTablePath, so "tt" becomes "<userDir>\tt".
                timetableLocationBox.Text = Path.Combine(Main.GetUserDir(), Properties.Settings.Default.TimeTablePath);
                if (!Directory.Exists(timetableLocationBox.Text))
                {
                    try
                    {
                        // Creation failures are ignored. The path fields below then stay disabled,
                        // because the folder does not exist.
                        Directory.CreateDirectory(timetableLocationBox.Text);
                    }
                    catch { }
                }
            }
            else
                timetableLocationBox.Text = string.Empty;

            // The timetable path fields are only usable when the location folder exists and the
            // default timetable is not in use.
            timeTablePathBox.Enabled = Directory.Exists(timetableLocationBox.Text) && !Properties.Settings.Default.UseDefaultTimeTable;
            timeTablePathBrowse.Enabled = Directory.Exists(timetableLocationBox.Text) && !Properties.Settings.Default.UseDefaultTimeTable;

            timeTablePathBox.Text = Properties.Settings.Default.PreferredTimeTable;

            bypassTimetableSettings = false;
        }
        /// <summary>
        /// Checkbox toggle to set preferences for asking to load timetable
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void timetableAskWhileLoadingSimulation_CheckedChanged(object sender, EventArgs e)
        {
            // The enabled state always follows the checkbox. The setting is only written outside
            // InitSimulationPanel.
            timetableLocationBox.Enabled = timetableAskWhileLoadingSimulation.Checked;
            timetableBrowse.Enabled = timetableAskWhileLoadingSimulation.Checked;
            if (!bypassTimetableSettings)
                Properties.Settings.Default.UseDefaultTimeTable = !timetableAskWhileLoadingSimulation.Checked;

            timeTablePathBox.Enabled = Directory.Exists(timetableLocationBox.Text) && timetableAskWhileLoadingSimulation.Checked;
            timeTablePathBrowse.Enabled = Directory.Exists(timetableLocationBox.Text) && timetableAskWhileLoadingSimulation.Checked;

        }
        /// <summary>
        /// Textbox changed for timetable location
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void timetableLocationBox_TextChanged(object sender, EventArgs e)
        {
            // Every edit, including each keystroke and the assignments made during init, is
            // written straight to TimeTablePath.
            Properties.Settings.Default.TimeTablePath = timetableLocationBox.Text;
            timeTablePathBox.Enabled = Directory.Exists(timetableLocationBox.Text) && !Properties.Settings.Default.UseDefaultTimeTable;
            timeTablePathBrowse.Enabled = Directory.Exists(timetableLocationBox.Text) && !Properties.Settings.Default.UseDefaultTimeTable;
        }
        /// <summary>
        /// Open a File Dialog to set the timetable location
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void timetableBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            fd.Description = Loc.Get(66, "Choose Timetable Directory");
            fd.RootFolder = Environment.SpecialFolder.MyComputer;
            fd.ShowNewFolderButton = true;

            if (fd.ShowDialog() == DialogResult.OK)
            {
                timetableLocationBox.Text = fd.SelectedPath;
            }
        }
        /// <summary>
        /// Simulation panel setting change
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void simulationShowSettingsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.ShowSettingsBeforeSim = simulationShowSettingsCheckBox.Checked;
        }
        /// <summary>
        /// Open a file dialog to set the save location
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void browseSaveLocation_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            fd.Description = "Choose Saved Simulation Directory";

            // Guarantee path exists
            string path = Path.Combine(Main.GetUserDir(), "sim");
            try
            {
                // The folder is created first so SelectedPath points at an existing folder.
                // Failure is ignored and the dialog still opens.
                Directory.CreateDirectory(path);
            }
            catch { }

            fd.ShowNewFolderButton = true;
            fd.SelectedPath = path;
            fd.ShowNewFolderButton = true;

            if (fd.ShowDialog() == DialogResult.OK)
            {
                savelocationBox.Text = fd.SelectedPath;
            }
        }
        /// <summary>
        /// Textbox to set save location
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void savelocationBox_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.SavePath = savelocationBox.Text;
        }
        /// <summary>
        /// Initialization of save load box
        /// </summary>
        private void InitSavingAndLoading()
        {
            // A missing or empty save path is replaced by "<userDir>\sim". That path is stored
            // even if creating the folder failed.
            if (string.IsNullOrEmpty(Properties.Settings.Default.SavePath) || !Directory.Exists(Properties.Settings.Default.SavePath))
            {
                string path = Path.Combine(Main.GetUserDir(), "sim");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch { }

                Properties.Settings.Default.SavePath = path;
            }

            // Setting Text fires savelocationBox_TextChanged, which writes the same value to
            // SavePath again.
            savelocationBox.Text = Properties.Settings.Default.SavePath;

            autosaveCheck.Checked = Properties.Settings.Default.Autosave;
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
            // the stored interval is clamped first and the clamped value is kept. For example,
            // with a range of 1..60 a stored 0 becomes 1 and a stored 90 becomes 60.
            Properties.Settings.Default.AutosaveInterval = (int)Math.Min(Math.Max(Properties.Settings.Default.AutosaveInterval, autosaveUpDown.Minimum), autosaveUpDown.Maximum);
            autosaveUpDown.Value = Properties.Settings.Default.AutosaveInterval;
        }
        /// <summary>
        /// Backing method for autosave checkbox
        /// </summary>
        /// <param name="sender">Invoking Object</param>
        /// <param name="e">Empty parameters</param>
        private void autosaveCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (!loading)
                Properties.Settings.Default.Autosave = autosaveCheck.Checked;

            // The interval box follows the checkbox even while loading; only the setting write is
            // guarded.
            autosaveUpDown.Enabled = autosaveCheck.Checked;
        }
        /// <summary>
        /// Backing method for autosaveUpDown event
        /// </summary>
        /// <param name="sender">Invoking Object</param>
        /// <param name="e">Empty parameters</param>
        private void autosaveUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (!loading)
                Properties.Settings.Default.AutosaveInterval = (int)autosaveUpDown.Value;
        }

        private void askForSaveBeforeEndSaveCheck_CheckedChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Initialization for irregularities options
        /// </summary>
        private void InitIrregularities()
        {
            // TrackBar.Value throws ArgumentOutOfRangeException when outside Minimum..Maximum, and
            // these stored values are not clamped. Each assignment that changes a bar's value
            // fires its ValueChanged handler, which writes the same value back.
            engineeringWorksBar.Value = Properties.Settings.Default.EngineeringWorks;
            stationDwellingBar.Value = Properties.Settings.Default.StationDwelling;
            irregularitiesBar.Value = Properties.Settings.Default.Irregularities;
            switchGreasingBar.Value = Properties.Settings.Default.SwitchGreasing;
            weatherBar.Value = Properties.Settings.Default.PoorWeather;
            extraTrainsBar.Value = Properties.Settings.Default.ExtraTrains;
        }
        /// <summary>
        /// Trackbar value changed for engineering works
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void engineeringWorksBar_ValueChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.EngineeringWorks = engineeringWorksBar.Value;
        }
        /// <summary>
        /// Trackbar value changed for switch greasing
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void switchGreasingBar_ValueChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.SwitchGreasing = switchGreasingBar.Value;
        }
        /// <summary>
        /// Trackbar value changed for Station Dwell
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void stationDwellingBar_ValueChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.StationDwelling = stationDwellingBar.Value;
        }
        /// <summary>
        /// Trackbar value changed for track irregularities
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void irregularitiesBar_ValueChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.Irregularities = irregularitiesBar.Value;
        }
        /// <summary>
        /// Trackbar value changed for weather
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void weatherBar_ValueChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.PoorWeather = weatherBar.Value;
        }
        /// <summary>
        /// Trackbar value changed for extra trains
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void extraTrainsBar_ValueChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.ExtraTrains = extraTrainsBar.Value;
        }
        /// <summary>
        /// Initialization of scenarios
        /// </summary>
        private void InitScenarios()
        {
            scenarioBox.Text = Properties.Settings.Default.ScenarioPath;
        }

        /// <summary>
        /// Initialization of the language box
        /// </summary>
        private void InitLanguage()
        {
            // The item order here must match the indices used in
            // languageCombo_SelectedIndexChanged: 0 "en", 1 "nl", 2 "de".
            languageCombo.Items.Clear();
            languageCombo.Items.Add("English");
            languageCombo.Items.Add("Nederlands");
            languageCombo.Items.Add("Deutsch");

            // currentLanguage is set before SelectedIndex, so the SelectedIndexChanged raised by
            // that assignment returns early. Any other stored code leaves both indices unchanged
            // and nothing selected.
            if (Properties.Settings.Default.Language == "en")
            {
                initialLanguage = 0;
                currentLanguage = 0;
                languageCombo.SelectedIndex = 0;
            }
            if (Properties.Settings.Default.Language == "nl")
            {
                initialLanguage = 1;
                currentLanguage = 1;
                languageCombo.SelectedIndex = 1;
            }
            if (Properties.Settings.Default.Language == "de")
            {
                initialLanguage = 2;
                currentLanguage = 2;
                languageCombo.SelectedIndex = 2;
            }
        }
        /// <summary>
        /// Language selection changed
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void languageCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns when the index is unchanged. This also swallows the event raised while
            // InitLanguage selects the stored language.
            if (currentLanguage == languageCombo.SelectedIndex) return;
            switch (languageCombo.SelectedIndex)
            {
                case 0:
                    Properties.Settings.Default.Language = "en";
                    currentLanguage = 0;
                    break;
                case 1:
                    Properties.Settings.Default.Language = "nl";
                    currentLanguage = 1;
                    break;
                case 2:
                    Properties.Settings.Default.Language = "de";
                    currentLanguage = 2;
                    break;
            }
        }
        /// <summary>
        /// Iniitalization for delays
        /// </summary>
        private void InitDelays()
        {
            chanceDelaysBar.Value = Properties.Settings.Default.Delays;
            // Stored values go through MathHelper.Clip with bounds 2..12 and 2..60 before reaching
            // the controls. If the result differs from the control's current value, the
            // ValueChanged handler writes it back to the setting.
            delaySeverity.Value = MathHelper.Clip((int)Properties.Settings.Default.DelayScale, 2, 12);
            announceThresholdValue.Value = (decimal)MathHelper.Clip((int)Properties.Settings.Default.DelayAnnounceThreshold, 2, 60);
        }
        /// <summary>
        /// Trackbar change value for delays
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void chanceDelaysBar_ValueChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.Delays = chanceDelaysBar.Value;
        }
        private void delaySeverity_ValueChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.DelayScale = delaySeverity.Value;
        }
        private void announceThresholdValue_ValueChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.DelayAnnounceThreshold = (int)announceThresholdValue.Value;
        }

        /// <summary>
        /// Initialization of date box
        /// </summary>
        private void InitDate()
        {
            // Suppresses UpdateTime while each control is set one at a time, so no half-updated
            // date and time is written. The single UpdateTime call afterwards stores the combined
            // value.
            ByPassDateUpdate = true;
            this.dateTimeCalendar.SelectionStart = Properties.Settings.Default.StartDateTime;
            this.dateTimeCalendar.SelectionEnd = Properties.Settings.Default.StartDateTime;
            this.hourUpDown.Value = Properties.Settings.Default.StartDateTime.Hour;
            this.minuteUpDown.Value = Properties.Settings.Default.StartDateTime.Minute;
            ByPassDateUpdate = false;
            UpdateTime();
        }
        /// <summary>
        /// Datetime changed
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Event arguments to determine new date</param>
        private void dateTimeCalendar_DateChanged(object sender, DateRangeEventArgs e)
        {
            UpdateTime();
        }
        /// <summary>
        /// Time needs to be changed
        /// </summary>
        void UpdateTime()
        {
            if (ByPassDateUpdate) return;

            // Starts from midnight of the selected day. Hour 14 and minute 30 give 14:30 that day,
            // and any seconds in the stored StartDateTime are dropped.
            DateTime dt = dateTimeCalendar.SelectionStart.Date;
            dt = dt.AddMinutes((double)this.minuteUpDown.Value);
            dt = dt.AddHours((double)this.hourUpDown.Value);
            Properties.Settings.Default.StartDateTime = dt;
        }
        /// <summary>
        /// Hour changed
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void hourUpDown_ValueChanged(object sender, EventArgs e)
        {
            UpdateTime();
        }
        /// <summary>
        /// Minute changed
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void minuteUpDown_ValueChanged(object sender, EventArgs e)
        {
            UpdateTime();
        }

        private void InitDevice(Guid device)
        {
        }
        /// <summary>
        /// Initialization of sound box
        /// </summary>
        private void InitSound()
        {
            // Keeps the guarded handlers from writing settings while the sound controls are
            // filled.
            loading = true;
            sounds = new SoundManager(Handle);

            // The embedded bell sound is copied to a temporary file so SoundManager can load it by
            // path under the name "Sample", which test_Click plays.
            byte[] soundBuff = new byte[Properties.Resources.bell.Length];
            Properties.Resources.bell.Read(soundBuff, 0, (int)Properties.Resources.bell.Length);

            System.IO.MemoryStream ms = new System.IO.MemoryStream(soundBuff);
            tempSoundPath = TempFile.WriteFile(ms);
            sounds.AddFile("Sample", tempSoundPath);

            Dictionary<string, Guid> devices = SoundManager.EnumerateDevices();
            detectedDevices = new List<EnumeratedSoundDevice>();
            // Fields are assigned without construction, so EnumeratedSoundDevice is a struct. Each
            // Add stores a copy, which is why one local can be reused.
            EnumeratedSoundDevice esd;
            foreach (var dev in devices)
            {
                esd.name = dev.Key;
                esd.id = dev.Value;
                detectedDevices.Add(esd);
                soundDevices.Items.Add(esd.name);
            }

            if (soundDevices.Items.Count > 0)
            {
                // Stays Guid.Empty when the stored SoundDevice string is not a valid Guid. If no
                // detected id equals it, no device is selected.
                Guid dev = new Guid();

                try
                {
                    dev = new Guid(Properties.Settings.Default.SoundDevice);
                }
                catch
                {
                } // Empty for a reason, its not required to be correct

                foreach (EnumeratedSoundDevice esdv in detectedDevices)
                {

                    if (esdv.id == dev)
                    {
                        if (soundDevices.Items.Contains(esdv.name))
                        {
                            // Looks up the device by name, so with duplicate names the first
                            // matching entry is selected.
                            soundDevices.SelectedIndex = soundDevices.Items.IndexOf(esdv.name);
                            break;
                        }
                        else
                        {
                            soundDevices.SelectedIndex = 0;
                            break;
                        }

                    }
                }
            }
            // Could not find devices 
            //  Possible cause is a lack of DirectX install package
            else
            {
                soundDevices.Items.Add(" -- Sound Devices Not Found -- ");
                // With sounds null, the mute, volume and test handlers skip every call to
                // SoundManager.
                sounds = null;
            }

            muteBox.Checked = !Properties.Settings.Default.Sounds;
            // Mute and volume have no loading guard, so these assignments write the same values
            // back. Once sounds exists they also push those values into it.
            volumeBar.Value = Properties.Settings.Default.Volume;

            var assembs = AppDomain.CurrentDomain.GetAssemblies();
            DXSoundInfo.Text = "";
            // Only assemblies already loaded into the AppDomain are checked. gotAvPb is set by
            // either DirectSound or AudioVideoPlayback, so the error text appears unless
            // Microsoft.DirectX.dll and at least one of those two are loaded.
            bool gotDir = false, gotAvPb = false;
            foreach (System.Reflection.Assembly assemb in assembs)
            {

                if (assemb.ManifestModule.Name == "Microsoft.DirectX.dll")
                {
                    DXSoundInfo.Text += assemb.FullName + "\r\n";
                    gotDir = true;
                }
                if (assemb.ManifestModule.Name == "Microsoft.DirectX.DirectSound.dll")
                {
                    DXSoundInfo.Text += assemb.FullName + "\r\n";
                    gotAvPb = true;
                }
                if (assemb.ManifestModule.Name == "Microsoft.DirectX.AudioVideoPlayback.dll")
                {
                    DXSoundInfo.Text += assemb.FullName + "\r\n";
                    gotAvPb = true;
                }
            }
            if (!(gotDir && gotAvPb))
            {
                DXSoundInfo.Text += "\r\n\r\n" + Loc.Get(2051, "There was an error loading sound functionality.");
            }

            loading = false;
        }
        /// <summary>
        /// Mute sounds while in the sims
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void muteBox_CheckedChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.Sounds = !muteBox.Checked;
            if (sounds != null)
                sounds.Mute = !Properties.Settings.Default.Sounds;
        }
        /// <summary>
        /// Volume bar change
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void volumeBar_ValueChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.Volume = volumeBar.Value;
            if (sounds != null)
                sounds.Volume = Properties.Settings.Default.Volume;
        }
        /// <summary>
        /// Play test sound
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        private void test_Click(object sender, EventArgs e)
        {
            if (sounds != null)
                sounds.Play("Sample");
        }

        /// <summary>
        /// Initialize Updates panel
        /// </summary>
        private void InitUpdates()
        {
            loading = true;
            updateCheckbox.Checked = Properties.Settings.Default.ShowUpdates;
            // The handler is attached after Checked is assigned, so the initial assignment cannot
            // raise it. Calling InitUpdates again would attach it a second time.
            updateCheckbox.CheckedChanged += new EventHandler(updateCheckbox_CheckedChanged);
            loading = false;
        }
        /// <summary>
        /// Update checkbox value changed
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        void updateCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (!loading) Properties.Settings.Default.ShowUpdates = updateCheckbox.Checked;
        }
        /// <summary>
        /// Initalization for workspace panel
        /// </summary>
        private void InitWorkspace()
        {
            loading = true;
            rememberWorkSpaceCheck.Checked = Properties.Settings.Default.RememberWorkspace;
            // Attached after the initial assignment for the same reason, and it is attached again
            // on every call.
            rememberWorkSpaceCheck.CheckedChanged += new EventHandler(rememberWorkSpaceCheck_CheckedChanged);
            resetNotification.Visible = false;
            workspaceResetIcon.Visible = false;
            loading = false;
            // Rewrites StartDateTime from the current calendar and time controls.
            UpdateTime();
        }
        /// <summary>
        /// Workspace changed
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        void rememberWorkSpaceCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (!loading) Properties.Settings.Default.RememberWorkspace = rememberWorkSpaceCheck.Checked;
        }
        /// <summary>
        /// Reset workspace to default
        /// </summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Empty parameters</param>
        void worksSpaceReset_Click(object sender, EventArgs e)
        {
            ResetWorkSpace();
            // The reset notice stays visible until the next InitWorkspace hides it.
            resetNotification.Visible = true;
            workspaceResetIcon.Visible = true;
        }
    }
}
