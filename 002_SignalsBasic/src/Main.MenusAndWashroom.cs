/*
 * Handles the main window's menu, status-strip, keyboard and closing events for the simulator,
 * plus the washroom break feature. Most menu handlers check that a simulation (sim) is loaded,
 * then show and raise a window, or show the same localized notice when none is loaded.
 * saveBlinkTimer_Tick drives two independent 200 ms blink sequences, one for the last-saved labels
 * and one for the route feedback label, and also starts autosave. For breaks, peepeeTimer_Tick
 * feeds elapsed time into urineMeter and redraws washroomBar. The meter's toilet-time event, or a
 * click on the bar, calls ToiletTime, which uses UserIsOnABreak to keep the meter counting while
 * the break pauses the simulation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Signals_Basic.Properties;
using System.IO;
using Helpers;
using Signals_Basic.Forms;
using IrrKlang;
using Helpers.DebugAndLogging;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Reflection;
using System.ServiceModel;
using Common.Controls;
using Common.DotNetZip;
using System.Net.NetworkInformation;
using RenviRen;
using RenviRen.Vehicles;
using Common.Network.Announcements;
using Installation.Update;
using Gelsenkirchen_Demo.combo_box.backend.helpers;
using RenviRen.ScenarioHandling;
using RenviRen.Helpers;
using Common.Helpers;
using gelsenkirchen_data.Scripts;
using Common.Compositing;
using System.ServiceProcess;

namespace Signals_Basic
{
    public partial class Main : Form
    {


        #region Forms workings
        
        #region Misc
       

        
        // Shows a Volume control form and sets the volume
        void volumeLabel_Click(object sender, EventArgs e)
        {
            EditVolume();
        }

        /// <summary>
        /// Opens the modal volume dialog, saves the chosen value to the settings, and then pushes
        /// it to each sound output. Any exception thrown along the way is swallowed, so a failure
        /// leaves the volume as it was.
        /// </summary>
        void EditVolume()
        {
            try
            {
                // The dialog starts at the stored volume, and its Vol value is read back only
                // after ShowDialog returns.
                using (Volume v = new Volume(Settings.Default.Volume))
                {
                    // necessary for the size of the titlebar for proper relative positioning 
                    int vrb = SystemInformation.VerticalResizeBorderThickness;
                    // The caption height and border widths turn the status strip's client-relative
                    // Top into screen coordinates. This places the dialog's bottom edge on the top
                    // of the status strip, just inside the window's left border.
                    int cap = SystemInformation.CaptionHeight;
                    int hrb = SystemInformation.HorizontalResizeBorderThickness;

                    v.Location = new Point(Left + vrb + 1, Top + cap + (int)statusStrip1.Top - v.ClientSize.Height + hrb - 1);
                    
                    v.ShowDialog();
                    // The setting is saved even if no simulation is running, so the value applies
                    // the next time one starts.
                    Settings.Default.Volume = v.Vol;                    
                    settingsSaver.Save();
                }

                // The sound manager, the mp3 player and the coworker sounds are updated only while
                // a simulation exists. Without one, only the stored setting changes.
                if (sim == null) { return; }                    
                {
                    sim.soundManager.Volume = Settings.Default.Volume;
                    
                    mp3Player.Volume = Settings.Default.Volume;

                    CoworkerSounds.Volume = Settings.Default.Volume;
                }
            }
            catch (Exception) { }
        }              

        /// <summary>
        /// Save and Save As are enabled only when the simulation reports it can save and no
        /// background save is running. This keeps a second save from starting while saveWorker is
        /// busy. With no simulation, both items keep their previous state.
        /// </summary>
        private void simulationToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            if (sim == null) { return; }

            if (sim.CanSave && !this.saveWorker.IsBusy)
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

        private void commSystemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugViewer d = new DebugViewer(sim.commSystem, "Comm System");
            d.Show();
        }


        /// <summary>
        /// Each blink sequence advances only once its target time has passed. It sets a new target
        /// 200 ms ahead and flips the indicator until its count reaches the limit. It then resets
        /// the count and parks the target at DateTime.MaxValue, where it stays idle. Example for
        /// the save sequence: blink 1 gives 1 % 2 != 0, so the indicator is off. Blink 2 turns it
        /// on, blink 3 turns it off, and so on.
        /// </summary>
        private void saveBlinkTimer_Tick(object sender, EventArgs e)
        {
            if (sim == null) { return; }

            // DateTime.MaxValue is never earlier than Now, so a parked sequence does nothing here.
            if (this.saveBlinkTimeTarget < DateTime.Now)
            {
                if (this.currentSaveBlinks < numSaveBlinks)
                {
                    
                    this.currentSaveBlinks++;
                    this.saveBlinkTimeTarget = DateTime.Now.AddMilliseconds(200);
                    this.ToggleLastSavedIndicator(this.currentSaveBlinks % 2 == 0);
                }
                else
                {
                    this.currentSaveBlinks = 0;                    
                    this.saveBlinkTimeTarget = DateTime.MaxValue;
                    this.ToggleLastSavedIndicator(false);
                }

            }

            // The message blink uses the same scheme with its own counter and target, so both can
            // run at once without interfering.
            if (this.messageBlinkTimeTarget < DateTime.Now)
            {
                if (this.currentMessageBlinks < numMessageBlinks)
                {
                    this.currentMessageBlinks++;
                    this.messageBlinkTimeTarget = DateTime.Now.AddMilliseconds(200);
                    this.ToggleMessageIndicator(this.currentMessageBlinks % 2 == 0);
                }
                else
                {
                    this.currentMessageBlinks = 0;                    
                    this.messageBlinkTimeTarget = DateTime.MaxValue;
                    this.ToggleMessageIndicator(false);
                }

            }
            // autosave section
            if (Settings.Default.Autosave && AutoSaveTime < DateTime.Now && sim.CanSave && !this.saveWorker.IsBusy)
            {
                // saveAsNew is passed by reference as false, so the autosave goes through the
                // normal Save path and not Save As.
                bool saveAsNew = false;
                SaveSimulation(ref saveAsNew);
            }

        }

        /// <summary>
        /// Highlights both last-saved labels with the inverted system control colors, or restores
        /// the normal colors. The plain label copies the tool strip label's colors, so the two
        /// always match.
        /// </summary>
        private void ToggleLastSavedIndicator(bool indicateOn)
        {
            if (indicateOn)
            {
                this.lastSavedToolStripLabel.ForeColor = Compositing.Operations.Inverted(SystemColors.ControlText);
                this.lastSavedToolStripLabel.BackColor = Compositing.Operations.Inverted(SystemColors.Control);
                this.lastSavedLabel.ForeColor = lastSavedToolStripLabel.ForeColor;
                this.lastSavedLabel.BackColor = lastSavedToolStripLabel.BackColor;

            }
            else
            {
                this.lastSavedToolStripLabel.ForeColor = SystemColors.ControlText;
                this.lastSavedToolStripLabel.BackColor = SystemColors.Control;
                this.lastSavedLabel.ForeColor = lastSavedToolStripLabel.ForeColor;
                this.lastSavedLabel.BackColor = lastSavedToolStripLabel.BackColor;
            }
        }

        /// <summary>
        /// Swaps the route feedback label between yellow-on-black and black-on-yellow. Calling it
        /// alternately from the blink timer makes the label flash.
        /// </summary>
        private void ToggleMessageIndicator(bool indicateOn)
        {
            if (indicateOn)
            {
                this.routeFeedbackLabel.ForeColor = Color.Yellow;
                this.routeFeedbackLabel.BackColor = Color.Black;
            }
            else
            {
                this.routeFeedbackLabel.ForeColor = Color.Black;
                this.routeFeedbackLabel.BackColor = Color.Yellow;
            }
        }

        /// <summary>
        /// Works like ToggleMessageIndicator on the same label, but uses red in place of yellow.
        /// </summary>
        private void TogglePauseIndicater(bool indicateOn)
        {
            if (indicateOn)
            {
                this.routeFeedbackLabel.ForeColor = Color.Red;
                this.routeFeedbackLabel.BackColor = Color.Black;
            }
            else
            {
                this.routeFeedbackLabel.ForeColor = Color.Black;
                this.routeFeedbackLabel.BackColor = Color.Red;
            }
        }

               

        private void prototypeVectorLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds the Help menu each time it opens. The About text is localized string 97 with
        /// the PROGRAMNAME macro replaced by the product name from the executable's file version
        /// info.
        /// </summary>
        private void helpToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            string name = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            this.aboutToolStripMenuItem.Text = Loc.Get(97, Common.Helpers.StringHelper.Macro("PROGRAMNAME", name));

            // The license key item is always hidden here, so the update item is shown only when
            // the key has been validated. This code can hide the splitter but never shows it
            // again.
            this.enterLicenseKeyToolStripMenuItem.Visible = false;
            this.checkForUpdatesToolStripMenuItem.Visible = keyValidated;

            if(!(this.checkForUpdatesToolStripMenuItem.Visible || this.enterLicenseKeyToolStripMenuItem.Visible)) 
            { this.splitter2.Visible = false; }

            // The simulation log item appears only when a log path is set and the file exists on
            // disk. This matches what viewSimLogToolStripMenuItem_Click needs in order to copy the
            // log.
            if (!string.IsNullOrEmpty(this.CurrentSimLog) && File.Exists(this.CurrentSimLog)) { this.viewSimLogToolStripMenuItem.Visible = true; }
            else { this.viewSimLogToolStripMenuItem.Visible = false; }
        }



        
        /// <summary>
        /// Verifies whether the file has its integrity by comparing its size.
        /// </summary>
        private static bool FileItegrity(string path, long size)
        {
            FileInfo fi = new FileInfo(path);
            bool thisIsOk = false;
            try
            {
                if (fi.Exists && fi.Length >= size)
                {
                    thisIsOk = true;
                }
            }
            catch { }
            return thisIsOk;
        }

        

        #region Fake open / close / repair


        private void prototypeSpeecGaugeToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }


        #region Route Features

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

        #endregion

        #endregion

        #region Outside Of Demo Assets

        private void crossingControlsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        #region Train Descriptor Overview

        private void trainDescriptorOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Like the other window handlers, this shows and raises the existing form only while a
            // simulation is loaded. Otherwise it shows localized strings 60 and 62 as an
            // information box.
            if (this.sim != null)
            {
                DescriptorOverview.Show();
                DescriptorOverview.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        #endregion

        private void rRCrossingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugViewer d = new DebugViewer(sim.crossings.ToArray(), "RR Crossings");
            d.Show();
        }

        private void freeShuntingTestingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Design.FreeShuntTest test = new Signals_Basic.Design.FreeShuntTest(this.sim);
            test.Show();
        }
       
        #endregion

        #endregion

        #region Platform Announcements

        #region Update workings

        /// <summary>
        /// Starts Update.exe from the directory of the running executable, using the arguments
        /// "silent resume". Element 0 of the command line arguments is the program path. If the
        /// process cannot be started, the error is ignored and nothing else happens.
        /// </summary>
        internal static void InitiateUpdateSequence()
        {
            string[] mainArgs = Environment.GetCommandLineArgs();
            try
            {
                string exeDir = Path.GetDirectoryName(mainArgs[0]);
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo(Path.Combine(exeDir, "Update.exe"), "silent resume");
                p.Start();
            }
            catch { }
        }

        #endregion

        #region Brakes

        #endregion

       

        #region Toolstrip Events

        private void rRCrossingViewerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RRCrossingViewer viewer = new RRCrossingViewer(sim);
            viewer.Show();
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BeginOpUpdate();
        }

        #region Old stuff

        private void toolStripMenuItem15_Click(object sender, EventArgs e)
        {
            sim.PlatformAnnounce("001");
        }

        #endregion


        /// <summary>
        /// While a simulation is loaded, a mouse activation or parent-notify message resumes the
        /// simulation if it paused itself. Clicking into the window therefore continues the
        /// session. The message is always passed on to the base handler afterwards.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            if (this.sim != null)
            {
                if (m.Msg == WM_MOUSEACTIVATE || m.Msg == WM_PARENTNOTIFY)
                {
                    this.ResumeFromSelfPause();
                }
            }
            base.WndProc(ref m);
        }

        
        /// <summary>
        /// Decides which keys go to the simulation before normal dialog key handling. Arrow keys
        /// are always offered to it. Any other key is offered only when Ctrl or Alt is held, so
        /// plain typing still reaches the controls. When the simulation handles the key, base
        /// processing is skipped.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            bool rval = false;
            bool shift = (keyData & Keys.Shift) != 0;
            bool control = (keyData & Keys.Control) != 0;
            bool alt = (keyData & Keys.Alt) != 0;
            // Masking with KeyCode removes the modifier bits. For example, Ctrl+Left becomes Left,
            // with control set to true.
            Keys key = keyData & Keys.KeyCode;
            bool handled = false;

            switch (key)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    if (this.HandleCommandKey(key, shift, control, alt))
                    {
                        handled = true;
                    }
                    break;
                default:
                    if (control || alt)
                    {
                        if (this.HandleCommandKey(key, shift, control, alt))
                        {
                            handled = true;
                        }
                    }
                    break;
            }
            
            if (!handled)
            {
                rval = base.ProcessDialogKey(keyData);
            }
            
            return rval;
        }

        /// <summary>
        /// Returns true only if a simulation exists and its own HandleCommandKey accepts the key.
        /// With no simulation, every key falls through to the base handler.
        /// </summary>
        bool HandleCommandKey(Keys key, bool shift, bool control, bool alt)
        {
            bool rval = false;
            if (this.sim != null)
            {
                if (this.sim.HandleCommandKey(key, shift, control, alt)) { rval = true; }
            }
            return rval;
        }

       
        private void viewNetworkLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The network console form is reused, not recreated, and nothing happens if it was
            // never created.
            if (this.networkConsoleForm != null) { this.networkConsoleForm.Show(); }
        }

        #region old TDX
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
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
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
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void rRCrossingsToolStripMenuItem1_Click(object sender, EventArgs e)
        {

        }

        private void catenaryControlsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // The CATENARYEXPERT entry of the simulation settings is cast straight to bool.
                // The catenary switches form opens only when that expert option is on, and
                // otherwise a localized notice appears.
                if ((bool)sim.Settings["CATENARYEXPERT"])
                {
                    this.CatenarySwitchesForm.Show();
                    this.CatenarySwitchesForm.BringToFront();
                }
                else
                { MessageBox.Show(localization.Get(2002, "Catenary Connectors are only available if the Expert Option is activated."), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }                
            }
            else { MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }
        }

        #endregion

        #region Change
        private void conversationsToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                this.sim.transForm.Show();
                this.sim.transForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void communicationsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                this.sim.hglLocationForm.Show();
                this.sim.hglLocationForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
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
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

        }
        #endregion

        /// <summary>
        /// Created the first time it is read, so callers never get null. Each consist maps to at
        /// most one open speedometer window.
        /// </summary>
        public Dictionary<Consist, Speedometer> ActiveSpeedometers
        {
            get
            {
                if (this.activeSpeedometers == null) { this.activeSpeedometers = new Dictionary<Consist, Speedometer>(); }
                return this.activeSpeedometers;
            }
        }

        private void speedometersToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// When a speedometer closes, its entry is disposed and removed under the train it showed.
        /// A later choice of the same train then builds a new window instead of reusing a closed
        /// one.
        /// </summary>
        private void speedo_FormClosed(object sender, FormClosedEventArgs e)
        {
            Speedometer s = sender as Speedometer;
            if (s != null)
            {
                if (this.ActiveSpeedometers.ContainsKey(s.ShownTrain))
                {
                    Consist c = s.ShownTrain;
                    this.ActiveSpeedometers[c].Dispose();
                    this.ActiveSpeedometers.Remove(c);
                }
            }
        }

        private void chooseTrainToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The submenu is rebuilt on every opening. It is cleared, the Choose Train item is put
        /// back first, and then one item is added per open speedometer. Each item stores its
        /// speedometer in Tag so item_Click can bring it forward.
        /// </summary>
        private void speedometersToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem ti;
            
            this.speedometersToolStripMenuItem.DropDownItems.Clear();
            this.speedometersToolStripMenuItem.DropDownItems.Add(this.chooseTrainToolStripMenuItem);
            
            // show speedometers
            foreach (Speedometer s in this.ActiveSpeedometers.Values)
            {
                ti = new ToolStripMenuItem(s.Text);
                ti.Click += new EventHandler(item_Click);
                ti.Tag = s;
                this.speedometersToolStripMenuItem.DropDownItems.Add(ti);
            }
            
        }

        /// <summary>
        /// Uses the Tag set when the submenu was built. Items whose Tag is not a Speedometer are
        /// ignored.
        /// </summary>
        private void item_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsi = sender as ToolStripMenuItem;
            if (tsi != null)
            {
                if (tsi.Tag is Speedometer)
                {
                    Speedometer s = tsi.Tag as Speedometer;
                    if (s != null)
                    {
                        s.Show();
                        s.BringToFront();
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick a train from the simulation's consists. A new speedometer opens as an
        /// MDI child only if that train has none yet. Choosing a train that already has one just
        /// shows and raises the existing window, which keeps one window per consist.
        /// </summary>
        private void chooseTrainToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                TrainSelectorForm selector = new TrainSelectorForm(this.sim.consistList.ToArray());
                if (selector.ShowDialog() == DialogResult.OK)
                {
                    if (!this.ActiveSpeedometers.ContainsKey(selector.SelectedTrain))
                    {
                        Speedometer s = new Speedometer(this.sim, selector.SelectedTrain);
                        s.MdiParent = this;
                        // Registering the close handler keeps ActiveSpeedometers in step with the
                        // windows that are actually open.
                        s.FormClosed += new FormClosedEventHandler(speedo_FormClosed);
                        s.Show();
                        this.ActiveSpeedometers.Add(selector.SelectedTrain, s);
                    }
                    else
                    {
                        this.ActiveSpeedometers[selector.SelectedTrain].Show();
                        this.ActiveSpeedometers[selector.SelectedTrain].BringToFront();
                    }
                }
                // The selector is disposed whether the user confirmed or cancelled.
                selector.Dispose();
            }
            else
            {
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        #endregion

        private void crossingOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void cTAUnitsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                // The CTA window opens only when the CTAWindowEnabled user setting is on, and
                // otherwise a localized notice appears.
                if (Properties.Settings.Default.CTAWindowEnabled)
                {
                    this.CTAForm.Show();
                    this.CTAForm.BringToFront();
                }
                else
                {
                    MessageBox.Show(localization.Get(2042, "CTA Units are only available if the Expert Option is activated."), "", 
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else { MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }
        }

        #endregion

        #region Form Events

        /// <summary>
        /// Releases resources owned by the main window when it closes. Deleting the toilet sound
        /// file and disposing the version object are each wrapped so that an error there does not
        /// stop the later disposals.
        /// </summary>
        private void Main_FormClosed(object sender, FormClosedEventArgs e)
        {

            if (this.networkConsoleForm != null && !this.networkConsoleForm.IsDisposed)
            {
                this.networkConsoleForm.Dispose();
            }
            
            #region Remove junk
            try
            {
                File.Delete(this.toiletSoundPath);
            } catch{}
            #endregion            

            if (this.version != null) { try {  this.version.Dispose(); } catch {} }
            this.mp3Player.Dispose();
            if (this.coworkerSounds != null) { this.coworkerSounds.Dispose(); }
            if (this.serverCentral != null) { this.serverCentral.Dispose(); }


        }
      
        #endregion

        #region Multiplayer

        /// <summary>
        /// Sets the multiplayer items to one of three states. With no simulation, all are disabled.
        /// With an active server session, only End, Status and Chat are enabled. Otherwise only
        /// Begin is enabled, so a session cannot be started twice or ended when none is running.
        /// </summary>
        private void multiplayerToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            if (this.sim == null)
            {
                this.beginToolStripMenuItem.Enabled = false;
                endToolStripMenuItem.Enabled = false;
                this.statusToolStripMenuItem.Enabled = false;
                this.chatToolStripMenuItem.Enabled = false;
            }
            else if (this.NetworkManagerServer != null && this.NetworkManagerServer.IsActive)
            {
                this.beginToolStripMenuItem.Enabled = false;
                endToolStripMenuItem.Enabled = true;
                this.statusToolStripMenuItem.Enabled = true;
                this.chatToolStripMenuItem.Enabled = true;
            }
            else
            {
                this.beginToolStripMenuItem.Enabled = true;
                endToolStripMenuItem.Enabled = false;
                this.statusToolStripMenuItem.Enabled = false;
                this.chatToolStripMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Disconnects only when both a network manager and a simulation exist. Otherwise the click
        /// does nothing.
        /// </summary>
        private void endToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.NetworkManagerServer != null && this.sim != null)
            {
                this.DisconnectMultiplayer();
            }
        }

        private void chatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.chatWindow.Show();
            this.chatWindow.BringToFront();
        }

        #endregion

        /// <summary>
        /// Adds one timer interval of elapsed time to the washroom meter and redraws the bar. This
        /// runs only while breaks are enabled, and only while the simulation runs or the user is on
        /// a break. The Interval is in milliseconds and a TimeSpan tick is 100 ns, so 1000 ms ×
        /// 10,000 gives 10,000,000 ticks, which is one second.
        /// </summary>
        private void peepeeTimer_Tick(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                if (Settings.Default.BreaksEnable)
                {
                    if (!this.sim.timer.Paused || this.UserIsOnABreak)
                    {
                        TimeSpan t = new TimeSpan(peepeeTimer.Interval * 10000L);

                        urineMeter.Add(t);

                        // The previous bar image is disposed before it is replaced, so a new
                        // bitmap on every tick does not pile up undisposed images.
                        if (this.washroomBar.Image != null) { this.washroomBar.Image.Dispose(); }
                        this.washroomBar.Image = urineMeter.GetImage();
                    }
                }
            }
        }

        /// <summary>
        /// Event when the washroom bar has been used, and toilet time is fully reset.
        /// </summary>
        private void urineMeter_onReset()
        {
            if (this.sim != null)
            {
                // update the washroom bar to reflect toilet time reset
                if (this.washroomBar.Image != null) { this.washroomBar.Image.Dispose(); }
                this.washroomBar.Image = urineMeter.GetImage();
                this.washroomBar.Invalidate();
            }
        }

        /// <summary>
        /// Called when the meter signals that it is time for a break. It redraws the bar first so
        /// the full state is visible, then starts the break through ToiletTime.
        /// </summary>
        private void urineMeter_onToiletTime()
        {
            if (this.washroomBar.Image != null) { this.washroomBar.Image.Dispose(); }
            this.washroomBar.Image = urineMeter.GetImage();
            this.washroomBar.Invalidate();

            this.ToiletTime();
        }

        private void washroomBar_Click(object sender, EventArgs e)
        {
            this.ToiletTime();
        }

        /// <summary>
        /// Set only for the length of a break. It lets peepeeTimer_Tick keep adding time while the
        /// simulation timer is paused.
        /// </summary>
        bool UserIsOnABreak 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Runs a break only when a simulation exists and is not already paused. With
        /// BreaksPauseSim, the simulation pauses during a message box. Without it, the simulation
        /// keeps running at normal speed while a timed break dialog counts down, and the dialog
        /// result decides the outcome.
        /// </summary>
        void ToiletTime()
        {
            if (this.sim != null)
            {
                if (!this.sim.timer.Paused)
                {
                    if (Settings.Default.BreaksPauseSim)
                    {
                        // The pause and the break flag are set before the modal message. The flag
                        // is cleared and the timer restarted after the message closes.
                        this.sim.Pause();
                        UserIsOnABreak = true;
                        if (MessageBox.Show(Loc.Get(2026), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk)
                            == DialogResult.OK)
                        {
                            if (Settings.Default.BreaksPlaySound)
                            {
                                try { this.mp3Player.Play(this.toiletSoundPath); }
                                catch { }
                            }
                            // The meter resets only when the message returns OK, and the optional
                            // sound is played first. Errors from playing the sound are ignored.
                            this.urineMeter.Reset();
                        }
                        UserIsOnABreak = false;
                        this.sim.timer.Start();
                    }
                    else
                    {
                        UserIsOnABreak = true;
                        // The meter timer stops during a timed break so that the break itself does
                        // not fill the meter. The simulation speed is forced to 1.0 so that break
                        // time runs as real time.
                        this.peepeeTimer.Stop();
                        this.sim.timer.SpeedMultiplier = 1.0;

                        // BreaksLength is in minutes: 60 s × 10,000,000 ticks per second gives
                        // 600,000,000 ticks per minute. For example, a length of 5 gives
                        // 3,000,000,000 ticks, which is five minutes.
                        long ticks = (long)(Settings.Default.BreaksLength * 600000000.0);
                        using (BreakTimerForm timePlay = new BreakTimerForm(new TimeSpan(ticks), urineMeter.IsFull))
                        {
                            // put the timer in the screen-center
                            Screen s = Screen.FromRectangle(this.Bounds);
                            // Centers the dialog vertically and horizontally on the screen that
                            // holds the main window. Half the size difference is added to the
                            // working area's top-left corner.
                            timePlay.Top = Math.Abs(timePlay.Height - s.Bounds.Height) / 2 + s.WorkingArea.Top;
                            timePlay.Left = Math.Abs(timePlay.Width - s.Bounds.Width) / 2 + s.WorkingArea.Left;
                            timePlay.TopMost = true;

                            // Abort and Cancel both report an accident to the simulation and reset
                            // the meter, and Abort also shows the toilet paper form. OK only
                            // resets the meter. Any other result leaves the meter as it was.
                            switch (timePlay.ShowDialog())
                            {
                                case DialogResult.Abort:    // used to toggle real-time accident
                                    this.sim.DispatcherHasBathroomAccident();
                                    this.urineMeter.Reset();
                                    using (ToiletPaperForm p = new ToiletPaperForm())
                                        p.ShowDialog();
                                    break;

                                case DialogResult.Cancel:   // used to toggle random train-time accident
                                    this.sim.DispatcherHasBathroomAccident();
                                    this.urineMeter.Reset();
                                    break;

                                case DialogResult.OK:       // done sueccfully
                                    this.urineMeter.Reset();
                                    break;
                            }
                        }
                        // The meter timer restarts and the break flag clears however the dialog
                        // ended.
                        this.peepeeTimer.Start();
                        UserIsOnABreak = false;
                    }
                }
            }
        }
        

        private void callRedCapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Calls the red cap only if one is registered under that name in the current
            // simulation. Otherwise the click is ignored.
            if (this.sim != null && this.sim.RedCaps.Exists("Hengelo"))
            {
                this.sim.RedCaps["Hengelo"].Call();
            }
        }

        private void MPStateLabel_Click(object sender, EventArgs e)
        {
            this.ShowMultiPlayerStatus();
        }

        private void salaryLabel_Click(object sender, EventArgs e)
        {
            this.ShowSalaryWindow();
        }

        /// <summary>
        /// Users without administrator rights are warned and asked Yes/No. Yes still opens the key
        /// dialog, and No leaves without doing anything. Administrators go straight to the dialog.
        /// </summary>
        private void enterLicenseKeyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                DialogResult d = MessageBox.Show(Loc.Get(2052)
                    + "\r\n\r\n" + Loc.Get(2053),
                    Loc.Get(2054), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                if (d == DialogResult.Yes)
                {                        
                    BeginKeyInsertion();
                }
                else { return; }
            }
            else
            {
                this.BeginKeyInsertion();
            }
        }

        

        /// <summary>
        /// Starts the key insertion sequence window.
        /// </summary>
        void BeginKeyInsertion()
        {
            // Passes this window to the key dialog, centers the dialog on it, and disposes it
            // after the modal session.
            using (InsertLicenseKeyForm form = new InsertLicenseKeyForm(this))
            {
                form.Location = ScreenHelper.CenterScreen(this, form);                
                form.ShowDialog();
            }
        }

        private void settingsToolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            this.ShowSettings(false);
        }



        /// <summary>
        /// Rebuilds the View menu's visibility each time it opens. Several items are always hidden.
        /// The speedometers item shows only in training mode. The neighbouring dispatchers item
        /// shows only when at least one neighbour exists. The catenary overview shows only with
        /// more than one catenary group.
        /// </summary>
        private void viewToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            bool hasSD40 = false;

            this.magnifierToolStripMenuItem.Visible = false;

            this.genericPanelToolStripMenuItem.Visible = false;
            this.bridgeScheduleToolStripItem.Visible = false;
            this.crossingOverviewToolStripMenuItem.Visible = false;
            this.trainDescriptorOverviewToolStripMenuItem.Visible = false;

            
            if (this.sim != null && this.sim.TrainingMode) { hasSD40 = true; }  // just Instructor for now

            // This code can show the timetable plugin item but never hides it again.
            if (this.sim != null && this.TimeTablePlugin.UserInterface != null)
            {
                this.timetablePluginToolStripMenuItem.Visible = true;
            }

            this.speedometersToolStripMenuItem.Visible = hasSD40;

            if (this.sim != null && this.sim.Neighbours != null && this.sim.Neighbours.Count > 0)
            {
                this.neighbouringDispatchersToolStripMenuItem.Visible = true;
            }
            else
            {
                this.neighbouringDispatchersToolStripMenuItem.Visible = false;
            }

            if (this.sim == null)
            {
                this.catenaryOverviewToolStripMenuItem.Visible = false;
            }
            else if (this.sim.catenaryGroups.Count > 1)
            {
                this.catenaryOverviewToolStripMenuItem.Visible = true;
            }
            else
            {
                this.catenaryOverviewToolStripMenuItem.Visible = false;
            }

            this.cTAUnitsToolStripMenuItem.Visible = false;
            this.numberEntryToolStripMenuItem.Visible = true;
        }

        private void timeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim == null) { MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); return; }
            sim.timePanel.Show();
            sim.timePanel.BringToFront();
        }

        private void timetablePluginToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null && this.TimeTablePlugin != null && this.TimeTablePlugin.UserInterface != null)
            {
                this.TimeTablePlugin.UserInterface.Show();
                this.TimeTablePlugin.UserInterface.BringToFront();
            }
        }

        /// <summary>
        /// Returns a per-product folder under the user's Documents folder and creates it if it is
        /// missing. If creation fails, the path is still returned, so callers must not assume the
        /// folder exists.
        /// </summary>
        public static string GetUserDir()
        {
            string p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Beldanor");
            
            string path = Path.Combine(p, Application.ProductName);
            try
            {
                if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
            }
            catch { }
            return path;
        }

        private void resetWindowsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.OrganizeWindowsSafeModeGermanLayout();
        }

        private void telerailToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private FormWindowState PluginWindowState
        {
            get;
            set;
        }

        /// <summary>
        /// Minimizes the timetable plugin window together with the main window when it is a
        /// separate top-level form. The plugin's previous window state is kept in PluginWindowState
        /// first. MDI children are skipped because they minimize with their parent.
        /// </summary>
        private void Main_Resize(object sender, EventArgs e)
        {
            // minimize the plugin form as well when minimizing the main window
            if (this.WindowState == FormWindowState.Minimized && this.TimeTablePlugin != null && this.TimeTablePlugin.UserInterface != null)
            {
                if (!this.TimeTablePlugin.UserInterface.IsMdiChild)
                {
                    this.PluginWindowState = this.TimeTablePlugin.UserInterface.WindowState;
                    this.TimeTablePlugin.UserInterface.WindowState = FormWindowState.Minimized;
                }
            }
        }

        private void Main_MdiChildActivate(object sender, EventArgs e)
        {
        }

        private void timetableViewerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                this.TimeTableViewer.Show();
                this.TimeTableViewer.BringToFront();
            }
            else
            {
                MessageBox.Show(Loc.Get(2003, "This menu item is available when the simulation is running."), "",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Opens a copy of the simulation log, not the live file. The copy goes to the temp folder
        /// with a .txt extension so the shell opens it with the associated text viewer. For
        /// example, a random name "ab12cd34.efg" loses its last three characters and becomes
        /// "ab12cd34.txt".
        /// </summary>
        private void viewSimLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string rndFileName = System.IO.Path.GetRandomFileName();
            rndFileName = rndFileName.Remove(rndFileName.Length - 3) + "txt";
            string tmpCPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), rndFileName);
            bool copied = false;
            try
            {
                System.IO.File.Copy(this.CurrentSimLog, tmpCPath);
                copied = true;
            }
            catch (Exception)
            { /* file didn't open - don't worry about that */ }

            // Nothing is opened if the copy failed, for example because the log was missing or
            // locked.
            if (copied)
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = tmpCPath;
                    p.Start();
                }
        }

        #region Security

        private void ShowCurrentUser()
        {
            MessageBox.Show(string.Format("You are working with Username : {0}", WindowsIdentity.GetCurrent().Name),
                "Logon Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }


        #endregion

        private void trainPrintoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the updates dialog after the same administrator check used for license keys.
        /// Non-administrators may still continue by answering Yes, and No cancels.
        /// </summary>
        internal void BeginOpUpdate()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {

                DialogResult d = MessageBox.Show(Loc.Get(2052)
                    + "\r\n\r\n" + Loc.Get(2053),
                    Loc.Get(2054), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                if (d == DialogResult.Yes)
                {
                    using (OpUpdates s = new OpUpdates(this))
                    {
                        s.ShowDialog();
                    }
                }
                else { return; }
            }
            else
            {
                using (OpUpdates s = new OpUpdates(this))
                {
                    s.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Opens a new route verifier window for the current simulation on each click. Without a
        /// simulation, nothing happens.
        /// </summary>
        private void routeStuffToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                Design.RouteVerifierForm form = new Signals_Basic.Design.RouteVerifierForm(this.sim);
                form.Show();
            }
        }       

        #endregion
    }


}
