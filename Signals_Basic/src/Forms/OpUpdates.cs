/*
 * Drives the optional-update dialog: a web query for available updates, a download queue and a
 * chain of silent installer runs, each shown on its own panel. The constructor reads the IDs of
 * past installs and starts the query. The query result is parsed into foundUpdates and filtered,
 * and the checked updates move through three lists in turn: SelectedUpdates while downloading,
 * toInstallUpdates while waiting to install, and installedUpdates once run. Download and installer
 * completion handlers each start the next item, so only one download or one installer runs at a
 * time. Closing by the user is refused while either is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using Signals_Basic.update;

namespace Signals_Basic.Forms {
    public class OpUpdates : Form
    {
        private IContainer components;
        private Panel checkingPanel;
        private Label checkingLabel;
        private Button cancelButton;
        private Panel noUpdates;
        private Label noUpdatesLabel;
        private Button button1;
        private Panel updatesAvailable;
        private Button goButton;
        private ScrollableControl updatesPanel;
        private Button button2;
        private Panel waitPanel;
        private ProgressBar smallProgressBar;
        private Label smallUpdateLabel;
        private ProgressBar largeProgressBar;
        private Label label1;
        private Panel installComplete;
        private Label label2;
        private Button button3;
        private Label ruler;
        private Label label3;
        private Label label4;
        private Label label5;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;

        WebClient updateChecker;
        WebClient updateDownloader;
        /// <summary>
        /// Every item parsed from the query response, before filtering.
        /// </summary>
        List<OptionalUpdate> foundUpdates;
        /// <summary>
        /// Downloaded installers waiting to run; the head item is the one currently installing.
        /// </summary>
        List<OptionalUpdate> toInstallUpdates;
        /// <summary>
        /// IDs read from installed.txt plus the ID of each installer started in this session;
        /// written back once the install chain ends.
        /// </summary>
        List<string> installedUpdates;
        /// <summary>
        /// Set while an installer process runs; InstallUpdates will not start another, and
        /// OpUpdates_FormClosing refuses user closing.
        /// </summary>
        bool isInstalling;
        bool isDownloading;
        Process installer;
        Main mainForm;
        /// <summary>
        /// Count of checked updates fixed when installing starts; the progress math divides by
        /// twice this value, so it is non-zero whenever GetUpdates computes progress.
        /// </summary>
        int totalInstalls;
        bool complete;

        /// <summary>
        /// Polls every 100 ms and closes the form once complete is true.
        /// </summary>
        Timer quitTimer = new Timer();
        /// <summary>
        /// The main form's key data is appended to this to form the query.
        /// </summary>
        string updateURL = "http://www.updates.example/testupd/optional_updates.php?id=";
        /// <summary>
        /// Checked updates still to download; the head item is the one downloading.
        /// </summary>
        List<OptionalUpdate> SelectedUpdates = new List<OptionalUpdate>();
        string appDirectory = "";
        string settingsDirectory = "";

        /// <summary>
        /// Constructor.
        /// </summary>
        public OpUpdates(Main mainForm)
        {
            // Controls must exist before InitForm moves and hides them.
            InitializeComponent();

            this.mainForm = mainForm;

            foundUpdates = new List<OptionalUpdate>();
            installedUpdates = new List<string>();
            toInstallUpdates = new List<OptionalUpdate>();

            updateChecker = new WebClient();
            updateChecker.DownloadDataCompleted += new DownloadDataCompletedEventHandler(updateChecker_DownloadDataCompleted);

            updateDownloader = new WebClient();
            updateDownloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(updateDownloader_DownloadProgressChanged);
            updateDownloader.DownloadFileCompleted += new AsyncCompletedEventHandler(updateDownloader_DownloadFileCompleted);

            quitTimer.Interval = 100;
            quitTimer.Enabled = true;
            quitTimer.Tick += new EventHandler(quitTimer_Tick);

            appDirectory = Application.StartupPath;

            // Centres the dialog on the screen that holds the main form, using the screen's full
            // bounds.
            InitForm();
            Screen scr = Screen.FromControl(mainForm);
            this.Location = new System.Drawing.Point((scr.Bounds.Width - Width) / 2, (scr.Bounds.Height - Height) / 2);

            ShowInitial();
            // Must run before QueryUpdates: the filter reads installedUpdates, and
            // settingsDirectory set here is the base for the download folder.
            GetInstalledUpdates();

            QueryUpdates();
            
        }

        void quitTimer_Tick(object sender, EventArgs e) {
            if (complete == true) {
                this.Close();
            }
        }

        #region private bits


        /// <summary>
        /// Loads one update ID per "\r\n"-separated line from installed.txt in the user directory's
        /// "updates" folder, creating the folder if needed. Leaves settingsDirectory at the user
        /// directory itself, which GetUpdates relies on.
        /// </summary>
        void GetInstalledUpdates()
        {
            settingsDirectory = Main.GetUserDir();
            string upFolder = Path.Combine(settingsDirectory, "updates");
            string updatedFile = Path.Combine(upFolder, "installed.txt");
            if (!Directory.Exists(upFolder))
            {
                Directory.CreateDirectory(upFolder);
            }

            if (File.Exists(updatedFile))
            {
                string ins = File.ReadAllText(updatedFile);
                string[] del = { "\r\n" };
                string[] installed = ins.Split(del, StringSplitOptions.None);

                installedUpdates.AddRange(installed);
            }

        }

        /// <summary>
        /// Writes installedUpdates back to installed.txt, one ID per line. It overwrites
        /// settingsDirectory with the "updates" subfolder, and it is called only after all
        /// downloads have finished.
        /// </summary>
        void UpdateInstalledUpdates()
        {
            settingsDirectory = Path.Combine(Main.GetUserDir(), "updates");
            if (Directory.Exists(settingsDirectory))
            {
                Directory.CreateDirectory(settingsDirectory);
            }
            string updatedFile = Path.Combine(settingsDirectory, "installed.txt");

            File.WriteAllLines(updatedFile, installedUpdates.ToArray());
        }

        /// <summary>
        /// Stacks all five state panels at the top-left corner, hidden, and sizes the client area
        /// to the checking panel. Each Show method then reveals one panel.
        /// </summary>
        private void InitForm()
        {
            checkingPanel.Visible = false;
            noUpdates.Visible = false;
            updatesAvailable.Visible = false;
            waitPanel.Visible = false;
            installComplete.Visible = false;

            checkingPanel.Top = 0;
            checkingPanel.Left = 0;

            noUpdates.Top = 0;
            noUpdates.Left = 0;

            updatesAvailable.Top = 0;
            updatesAvailable.Left = 0;

            waitPanel.Top = 0;
            waitPanel.Left = 0;

            installComplete.Top = 0;
            installComplete.Left = 0;

            updatesAvailable.Visible = false;

            ClientSize = new System.Drawing.Size(checkingPanel.Width, checkingPanel.Height);
        }

        private void ShowInitial()
        {
            checkingPanel.Visible = true;
        }

        private void ShowNoUpdates()
        {
            checkingPanel.Visible = false;
            noUpdates.Visible = true;
        }

        /// <summary>
        /// Can be reached from an installer's Exited event, which runs off the UI thread, so the
        /// call is re-posted to the UI thread before any control is touched.
        /// </summary>
        private void ShowComplete()
        {
            if (this.InvokeRequired)
            {
                // avoid cross-threading issue.
                this.BeginInvoke((MethodInvoker)delegate
               {
                   ShowComplete();
               });
                return;
            }
            installComplete.Dock = DockStyle.Fill;
            waitPanel.Visible = false;
            installComplete.Visible = true;
        }

        /// <summary>
        /// Adds one row control per update, stacked from the top with alternating background
        /// colours. For three rows 60 pixels high, the rows sit at 0, 60 and 120 and height ends at
        /// 180. Scrolling is sized to a 900-pixel-wide area.
        /// </summary>
        private void ShowUpdates(List<OptionalUpdate> updateList)
        {
            checkingPanel.Visible = false;
            updatesAvailable.Visible = true;
            updatesAvailable.Dock = DockStyle.Fill;

            int height = 0;
            int cnt = 0;

            foreach (OptionalUpdate opUp in updateList)
            {
                OpUpdateControl ctrl = new OpUpdateControl(opUp, mainForm.Loc);
                ctrl.Top = height;
                if (cnt % 2 == 0)
                {
                    ctrl.BackColor = System.Drawing.SystemColors.ControlLightLight;
                }
                else
                {
                    ctrl.BackColor = System.Drawing.SystemColors.ControlLight;
                }
                ctrl.updateSlectionChanged += new UpdateSelectionChanged(ctrl_updateSlectionChanged);
                updatesPanel.Controls.Add(ctrl);
                height += ctrl.Height;
                cnt++;
            }
            updatesPanel.AutoScrollMinSize = new System.Drawing.Size(900, height);

            // The maximum window height is the rows' total height plus the panel's space outside
            // the list, the frame and the caption. With more than one row, the rows and that extra
            // space are scaled by 0.9; with one row the full height is used.
            if (updateList.Count > 1)
            {
                this.MaximumSize = new System.Drawing.Size(480 + SystemInformation.VerticalScrollBarWidth +
                    SystemInformation.FrameBorderSize.Width * 2, (int)((height + (this.updatesAvailable.Height - this.updatesPanel.Size.Height)) * 0.9) + SystemInformation.FrameBorderSize.Height +
                    SystemInformation.CaptionHeight - 1);
            } else {
                this.MaximumSize = new System.Drawing.Size(480 + SystemInformation.VerticalScrollBarWidth + 
                    SystemInformation.FrameBorderSize.Width * 2, height + (this.updatesAvailable.Height - this.updatesPanel.Size.Height) + SystemInformation.FrameBorderSize.Height + 
                    SystemInformation.CaptionHeight - 1);
            }
        }

        void ctrl_updateSlectionChanged()
        {
            CheckGoButtonEnable();
        }

        /// <summary>
        /// The Go button is enabled if any row is marked for install, and disabled when none are or
        /// the list is empty.
        /// </summary>
        private void CheckGoButtonEnable()
        {
            bool enabled = false;
            for (int i = 0; i < updatesPanel.Controls.Count; i++)
            {
                OpUpdateControl ctrl = updatesPanel.Controls[i] as OpUpdateControl;
                if (ctrl != null)
                {
                    if (ctrl.UpdateData.Install)
                    {
                        enabled = true;
                        break;
                    }
                }
            }
            goButton.Enabled = enabled;
        }


        private void QueryUpdates()
        {
            string checkURL = updateURL + mainForm.keyData;
            updateChecker.DownloadDataAsync(new Uri(checkURL));
        }

        /// <summary>
        /// Any download error, cancellation or unvalidated key leads to the no-updates panel, the
        /// same as an empty filtered list.
        /// </summary>
        void updateChecker_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if ((e.Error == null) && (e.Cancelled == false) && (mainForm.keyValidated == true))
            {
                ParseUpdates(System.Text.Encoding.UTF8.GetString(e.Result));
                List<OptionalUpdate> filteredUpdates = FilterUpdates();
                if (filteredUpdates.Count > 0)
                {
                    ShowUpdates(filteredUpdates);
                }
                else
                {
                    ShowNoUpdates();
                }
            }
            else
            {
                ShowNoUpdates();
            }
        }


        private List<OptionalUpdate> FilterUpdates()
        {
            Version currVersion = new Version(Application.ProductVersion);
            List<OptionalUpdate> filteredList = foundUpdates.FindAll(delegate(OptionalUpdate opUp)
            {
                bool shouldList = true;

                if (opUp.Language != mainForm.Loc.Language)
                {
                    shouldList = false;
                }

                if (installedUpdates.Contains(opUp.ID))
                {
                    shouldList = false;
                }

                if (!(String.IsNullOrEmpty(opUp.Product)))
                {
                    if (opUp.Product != Application.ProductName)
                    {
                        shouldList = false;
                    }
                }

                if (opUp.Version != null)
                {
                    if (currVersion >= opUp.Version)
                    {
                        shouldList = false;
                    }
                }

                return shouldList;

            });
            return filteredList;
        }


        /// <summary>
        /// External entity resolution is turned off before loading. Any exception, such as
        /// malformed XML or an item lacking a required attribute, ends parsing; items already added
        /// stay in foundUpdates.
        /// </summary>
        private void ParseUpdates(string updatesXML)
        {
            XmlDataDocument d = new XmlDataDocument();
            d.XmlResolver = null;

            try
            {
                d.LoadXml(updatesXML);
                XmlNodeList items = d.GetElementsByTagName("item");

                foreach (XmlNode itm in items)
                {
                    ParseIndividualItem(itm);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The id, lang, name, address, date and type attributes are read without checks, so a
        /// missing one throws and ends the whole parse in ParseUpdates.
        /// </summary>
        private void ParseIndividualItem(XmlNode updateItem)
        {
            OptionalUpdate opUp = new OptionalUpdate();
            opUp.ID = updateItem.Attributes["id"].Value;
            opUp.Description = updateItem.InnerText.Trim();
            opUp.Language = updateItem.Attributes["lang"].Value;
            opUp.Name = updateItem.Attributes["name"].Value;
            opUp.Address = updateItem.Attributes["address"].Value;

            XmlElement elem = updateItem as XmlElement;
            // An unparsable version leaves Version null, which FilterUpdates treats as matching
            // any running version.
            if (elem.HasAttribute("version"))
            {
                try
                {
                    opUp.Version = new Version(updateItem.Attributes["version"].Value);
                }
                catch
                {
                    opUp.Version = null;
                }
            }

            if (elem.HasAttribute("product"))
            {
                opUp.Product = updateItem.Attributes["product"].Value;
            }
            else
            {
                opUp.Product = String.Empty;
            }

            DateTime pd = DateTime.Now;
            // An unparsable date falls back to the current time.
            if (DateTime.TryParse(updateItem.Attributes["date"].Value, out pd))
            {
                opUp.Published = pd;
            }
            else
            {
                opUp.Published = DateTime.Now;
            }


            string type = updateItem.Attributes["type"].Value;
            try
            {
                // The type is matched case-insensitively; an unknown name becomes Other.
                opUp.Type = (OptionalUpdate.UpdateType)Enum.Parse(typeof(OptionalUpdate.UpdateType), type, true);
            }
            catch
            {
                opUp.Type = OptionalUpdate.UpdateType.Other;
            }

            foundUpdates.Add(opUp);
        }

        #endregion

        #region events

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            this.Close();
        }
        private void button2_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Collects the checked rows into SelectedUpdates, fixes totalInstalls, and starts the
        /// download chain.
        /// </summary>
        private void goButton_Click(object sender, EventArgs e)
        {
            /* Here, we include the progress bar and start the downloads etc. */
            updatesAvailable.Visible = false;
            waitPanel.Visible = true;


            for (int i = 0; i < updatesPanel.Controls.Count; i++)
            {
                OpUpdateControl ctrl = updatesPanel.Controls[i] as OpUpdateControl;
                if (ctrl != null)
                {
                    if (ctrl.UpdateData.Install)
                    {
                        SelectedUpdates.Add(ctrl.UpdateData);
                    }
                }
            }

            totalInstalls = SelectedUpdates.Count;

            UpdateSmallProgressLabelDownloading(1, totalInstalls);
            GetUpdates();
        }

        /// <summary>
        /// Gives a label such as "Downloading 2 of 3"; a current value of zero or less clears the
        /// label.
        /// </summary>
        private void UpdateSmallProgressLabelDownloading(int current, int total)
        {
            if (current > 0)
            {
                smallUpdateLabel.Text = "Downloading " + current + " of " + total;
            }
            else
            {
                smallUpdateLabel.Text = "";
            }
        }

        /// <summary>
        /// Re-posts to the UI thread when called off it. The value must lie within the bar's
        /// Minimum and Maximum, or ProgressBar throws.
        /// </summary>
        private void UpdateLargeProgressBar(int percent)
        {
            if (this.InvokeRequired)
            {
                // avoid cross-threading issue.
                this.BeginInvoke((MethodInvoker)delegate
                {
                    UpdateLargeProgressBar(percent);
                });
                return;

            }
            largeProgressBar.Value = percent; 
        }

        /// <summary>
        /// Only user-initiated closes are blocked; the form's own Close calls go through while work
        /// runs.
        /// </summary>
        private void OpUpdates_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (isInstalling || isDownloading)
                {
                    e.Cancel = true;
                }
            }
        }
        #endregion
        #region downloader

        /// <summary>
        /// Starts the download of the head of SelectedUpdates unless a download is already running.
        /// Once the queue is empty, it hands over to InstallUpdates. The update object is passed as
        /// user state so the completion handler can tell which item finished.
        /// </summary>
        private void GetUpdates()
        {
            if ((SelectedUpdates.Count > 0) && !updateDownloader.IsBusy)
            {
                string targetDir = Path.Combine(settingsDirectory, "updates");
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }

                // With three updates and one already done, Count is 2: the label reads
                // "Downloading 2 of 3" and the bar shows (3-2)*100/6 = 16. Downloads fill the
                // first half of the bar.
                UpdateSmallProgressLabelDownloading(totalInstalls - SelectedUpdates.Count + 1, totalInstalls);
                double fvp = ((totalInstalls - SelectedUpdates.Count) * 100d / (totalInstalls * 2d));
                UpdateLargeProgressBar((int)fvp);

                // The local file name is the last segment of the update's address, saved in the
                // user directory's "updates" folder.
                string temppath = Path.Combine(targetDir, Path.GetFileName(SelectedUpdates[0].Address));
                isDownloading = true;
                updateDownloader.DownloadFileAsync(new Uri(SelectedUpdates[0].Address), temppath, SelectedUpdates[0]);
                SelectedUpdates[0].TempPath = temppath;
            }
            else
            {
                if (SelectedUpdates.Count == 0)
                {
                    // We finished downloading. Lets start installing them...
                    InstallUpdates();
                }
            }
        }

        /// <summary>
        /// Installs fill the second half of the bar. With three updates and three queued, the bar
        /// shows (3+3-3+1)*100/6 = 66; with one left it reaches 100. An empty queue goes straight
        /// to the completion panel.
        /// </summary>
        private void InstallUpdates()
        {
            if ((toInstallUpdates.Count > 0) && (!isInstalling))
            {
                double fvp = ((totalInstalls + totalInstalls-toInstallUpdates.Count + 1) * 100d / (totalInstalls * 2d));
                UpdateLargeProgressBar((int)fvp);
                RunInstaller(toInstallUpdates[0]);
            }
            else if (toInstallUpdates.Count == 0)
            {
                ShowComplete();
            }

        }

        /// <summary>
        /// Disposes the previous process and detaches its handler before starting the next one, so
        /// a single Exited subscription is live.
        /// </summary>
        private void RunInstaller(OptionalUpdate update)
        {
            isInstalling = true;
            if (installer != null)
            {
                installer.Exited -= installer_Exited;
                installer.Dispose();
            }
            installer = new Process();
            installer.StartInfo.FileName = update.TempPath;
            // Arguments start empty on a new Process, so the final line is "/S /D=<directory>".
            installer.StartInfo.Arguments += "/S";
            installer.StartInfo.Arguments += " /D=" + InstallDir(update.Type);
            installer.EnableRaisingEvents = true;
            installer.Exited += new EventHandler(installer_Exited);

            installer.Start();

            // The ID is recorded as soon as the process starts, whatever its exit code.
            installedUpdates.Add(update.ID);

        }

        /// <summary>
        /// Scenario updates go to the scenario path setting, with a relative path resolved against
        /// the application directory. Timetable updates use the timetable setting as stored. The
        /// other types use the application directory.
        /// </summary>
        private string InstallDir(OptionalUpdate.UpdateType updateType)
        {

            string path = appDirectory;
            switch (updateType)
            {
                case (OptionalUpdate.UpdateType.Manual):
                    path = appDirectory;
                    break;
                case (OptionalUpdate.UpdateType.Scenario):
                    string sp = Properties.Settings.Default.ScenarioPath;
                    if (Path.IsPathRooted(sp))
                    {
                        path = sp;
                    }
                    else
                    {
                        path = Path.Combine(appDirectory, sp);
                    }
                    break;
                case (OptionalUpdate.UpdateType.Instruction):
                    path = appDirectory;
                    break;
                case (OptionalUpdate.UpdateType.Timetable):
                    path = Properties.Settings.Default.TimeTablePath;
                    break;
                case (OptionalUpdate.UpdateType.Other):
                    path = appDirectory;
                    break;
            }
            return path;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It deletes and dequeues the finished installer, then
        /// either starts the next one or saves the installed IDs and shows the completion panel.
        /// </summary>
        void installer_Exited(object sender, EventArgs e)
        {
            Console.WriteLine("Process exited.");
            if (toInstallUpdates.Count > 0)
            {
                RemoveInstaller(toInstallUpdates[0]);
                toInstallUpdates.RemoveAt(0);
            }
            isInstalling = false;
            if (toInstallUpdates.Count > 0)
            {
                InstallUpdates();
            }
            else
            {
                UpdateInstalledUpdates();
                ShowComplete();
            }
        }

        /// <summary>
        /// Deletion failures are ignored, so a locked installer file is left on disk.
        /// </summary>
        private void RemoveInstaller(OptionalUpdate optionalUpdate)
        {
            if (File.Exists(optionalUpdate.TempPath))
            {
                try
                {
                    File.Delete(optionalUpdate.TempPath);
                }
                catch (Exception)
                {
                }
            }
        }

        void updateDownloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            smallProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Removes the finished item from the download queue. It is queued for install only on
        /// success; a failed or cancelled download has its file deleted. GetUpdates then starts the
        /// next download or begins installing.
        /// </summary>
        void updateDownloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            isDownloading = false;
            SelectedUpdates.Remove(e.UserState as OptionalUpdate);
            if ((e.Error == null) && (e.Cancelled == false))
            {
                toInstallUpdates.Add(e.UserState as OptionalUpdate);
            }
            else
            {
                RemoveInstaller(e.UserState as OptionalUpdate);
            }
            GetUpdates();

        }
        #endregion

        #region disposals

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Every state panel is added to the form here. Layout, text and sizes come from the form's
        /// resources, which is why InitForm repositions the panels afterward.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OpUpdates));
            this.checkingPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkingLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.noUpdates = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.noUpdatesLabel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.updatesAvailable = new System.Windows.Forms.Panel();
            this.ruler = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.goButton = new System.Windows.Forms.Button();
            this.updatesPanel = new System.Windows.Forms.ScrollableControl();
            this.waitPanel = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.smallUpdateLabel = new System.Windows.Forms.Label();
            this.largeProgressBar = new System.Windows.Forms.ProgressBar();
            this.smallProgressBar = new System.Windows.Forms.ProgressBar();
            this.installComplete = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.button3 = new System.Windows.Forms.Button();
            this.checkingPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.noUpdates.SuspendLayout();
            this.panel2.SuspendLayout();
            this.updatesAvailable.SuspendLayout();
            this.waitPanel.SuspendLayout();
            this.installComplete.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkingPanel
            // 
            this.checkingPanel.AccessibleDescription = null;
            this.checkingPanel.AccessibleName = null;
            resources.ApplyResources(this.checkingPanel, "checkingPanel");
            this.checkingPanel.BackgroundImage = null;
            this.checkingPanel.Controls.Add(this.panel1);
            this.checkingPanel.Controls.Add(this.label3);
            this.checkingPanel.Controls.Add(this.cancelButton);
            this.checkingPanel.Font = null;
            this.checkingPanel.Name = "checkingPanel";
            // 
            // panel1
            // 
            this.panel1.AccessibleDescription = null;
            this.panel1.AccessibleName = null;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.BackgroundImage = null;
            this.panel1.Controls.Add(this.checkingLabel);
            this.panel1.Font = null;
            this.panel1.Name = "panel1";
            // 
            // checkingLabel
            // 
            this.checkingLabel.AccessibleDescription = null;
            this.checkingLabel.AccessibleName = null;
            resources.ApplyResources(this.checkingLabel, "checkingLabel");
            this.checkingLabel.Name = "checkingLabel";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // cancelButton
            // 
            this.cancelButton.AccessibleDescription = null;
            this.cancelButton.AccessibleName = null;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.BackgroundImage = null;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // noUpdates
            // 
            this.noUpdates.AccessibleDescription = null;
            this.noUpdates.AccessibleName = null;
            resources.ApplyResources(this.noUpdates, "noUpdates");
            this.noUpdates.BackgroundImage = null;
            this.noUpdates.Controls.Add(this.panel2);
            this.noUpdates.Controls.Add(this.label4);
            this.noUpdates.Controls.Add(this.button1);
            this.noUpdates.Font = null;
            this.noUpdates.Name = "noUpdates";
            // 
            // panel2
            // 
            this.panel2.AccessibleDescription = null;
            this.panel2.AccessibleName = null;
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.SystemColors.Window;
            this.panel2.BackgroundImage = null;
            this.panel2.Controls.Add(this.noUpdatesLabel);
            this.panel2.Font = null;
            this.panel2.Name = "panel2";
            // 
            // noUpdatesLabel
            // 
            this.noUpdatesLabel.AccessibleDescription = null;
            this.noUpdatesLabel.AccessibleName = null;
            resources.ApplyResources(this.noUpdatesLabel, "noUpdatesLabel");
            this.noUpdatesLabel.Name = "noUpdatesLabel";
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label4.Font = null;
            this.label4.Name = "label4";
            // 
            // button1
            // 
            this.button1.AccessibleDescription = null;
            this.button1.AccessibleName = null;
            resources.ApplyResources(this.button1, "button1");
            this.button1.BackgroundImage = null;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // updatesAvailable
            // 
            this.updatesAvailable.AccessibleDescription = null;
            this.updatesAvailable.AccessibleName = null;
            resources.ApplyResources(this.updatesAvailable, "updatesAvailable");
            this.updatesAvailable.BackgroundImage = null;
            this.updatesAvailable.Controls.Add(this.ruler);
            this.updatesAvailable.Controls.Add(this.button2);
            this.updatesAvailable.Controls.Add(this.goButton);
            this.updatesAvailable.Controls.Add(this.updatesPanel);
            this.updatesAvailable.Font = null;
            this.updatesAvailable.Name = "updatesAvailable";
            this.updatesAvailable.Paint += new System.Windows.Forms.PaintEventHandler(this.updatesAvailable_Paint);
            // 
            // ruler
            // 
            this.ruler.AccessibleDescription = null;
            this.ruler.AccessibleName = null;
            resources.ApplyResources(this.ruler, "ruler");
            this.ruler.BackColor = System.Drawing.Color.Transparent;
            this.ruler.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ruler.Font = null;
            this.ruler.Name = "ruler";
            // 
            // button2
            // 
            this.button2.AccessibleDescription = null;
            this.button2.AccessibleName = null;
            resources.ApplyResources(this.button2, "button2");
            this.button2.BackgroundImage = null;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // goButton
            // 
            this.goButton.AccessibleDescription = null;
            this.goButton.AccessibleName = null;
            resources.ApplyResources(this.goButton, "goButton");
            this.goButton.BackgroundImage = null;
            this.goButton.Name = "goButton";
            this.goButton.UseVisualStyleBackColor = true;
            this.goButton.Click += new System.EventHandler(this.goButton_Click);
            // 
            // updatesPanel
            // 
            this.updatesPanel.AccessibleDescription = null;
            this.updatesPanel.AccessibleName = null;
            resources.ApplyResources(this.updatesPanel, "updatesPanel");
            this.updatesPanel.BackColor = System.Drawing.SystemColors.Window;
            this.updatesPanel.BackgroundImage = null;
            this.updatesPanel.Font = null;
            this.updatesPanel.Name = "updatesPanel";
            // 
            // waitPanel
            // 
            this.waitPanel.AccessibleDescription = null;
            this.waitPanel.AccessibleName = null;
            resources.ApplyResources(this.waitPanel, "waitPanel");
            this.waitPanel.BackgroundImage = null;
            this.waitPanel.Controls.Add(this.label1);
            this.waitPanel.Controls.Add(this.smallUpdateLabel);
            this.waitPanel.Controls.Add(this.largeProgressBar);
            this.waitPanel.Controls.Add(this.smallProgressBar);
            this.waitPanel.Font = null;
            this.waitPanel.Name = "waitPanel";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // smallUpdateLabel
            // 
            this.smallUpdateLabel.AccessibleDescription = null;
            this.smallUpdateLabel.AccessibleName = null;
            resources.ApplyResources(this.smallUpdateLabel, "smallUpdateLabel");
            this.smallUpdateLabel.Font = null;
            this.smallUpdateLabel.Name = "smallUpdateLabel";
            // 
            // largeProgressBar
            // 
            this.largeProgressBar.AccessibleDescription = null;
            this.largeProgressBar.AccessibleName = null;
            resources.ApplyResources(this.largeProgressBar, "largeProgressBar");
            this.largeProgressBar.BackgroundImage = null;
            this.largeProgressBar.Font = null;
            this.largeProgressBar.Name = "largeProgressBar";
            // 
            // smallProgressBar
            // 
            this.smallProgressBar.AccessibleDescription = null;
            this.smallProgressBar.AccessibleName = null;
            resources.ApplyResources(this.smallProgressBar, "smallProgressBar");
            this.smallProgressBar.BackgroundImage = null;
            this.smallProgressBar.Font = null;
            this.smallProgressBar.Name = "smallProgressBar";
            // 
            // installComplete
            // 
            this.installComplete.AccessibleDescription = null;
            this.installComplete.AccessibleName = null;
            resources.ApplyResources(this.installComplete, "installComplete");
            this.installComplete.BackgroundImage = null;
            this.installComplete.Controls.Add(this.panel3);
            this.installComplete.Controls.Add(this.label5);
            this.installComplete.Controls.Add(this.button3);
            this.installComplete.Font = null;
            this.installComplete.Name = "installComplete";
            // 
            // panel3
            // 
            this.panel3.AccessibleDescription = null;
            this.panel3.AccessibleName = null;
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.BackColor = System.Drawing.SystemColors.Window;
            this.panel3.BackgroundImage = null;
            this.panel3.Controls.Add(this.label2);
            this.panel3.Font = null;
            this.panel3.Name = "panel3";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label5
            // 
            this.label5.AccessibleDescription = null;
            this.label5.AccessibleName = null;
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label5.Font = null;
            this.label5.Name = "label5";
            // 
            // button3
            // 
            this.button3.AccessibleDescription = null;
            this.button3.AccessibleName = null;
            resources.ApplyResources(this.button3, "button3");
            this.button3.BackgroundImage = null;
            this.button3.Name = "button3";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // OpUpdates
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.ControlBox = false;
            this.Controls.Add(this.updatesAvailable);
            this.Controls.Add(this.installComplete);
            this.Controls.Add(this.waitPanel);
            this.Controls.Add(this.noUpdates);
            this.Controls.Add(this.checkingPanel);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "OpUpdates";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OpUpdates_FormClosing);
            this.checkingPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.noUpdates.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.updatesAvailable.ResumeLayout(false);
            this.waitPanel.ResumeLayout(false);
            this.waitPanel.PerformLayout();
            this.installComplete.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Closes the completion panel without setting DialogResult.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void updatesAvailable_Paint(object sender, PaintEventArgs e)
        {

        }

    }
}
