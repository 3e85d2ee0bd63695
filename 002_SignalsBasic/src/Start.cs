/*
 * This start screen dialog's action buttons each store a StartDialogResult in Result and close the
 * form, and the caller acts on that choice. While open, it shows a news feed and an optional
 * software-update panel. On the first showing in the process it also plays startup music with its
 * licence text. The feed is taken from Main.RssCache when cached; otherwise it comes from a
 * language-specific URL, and received data is written back to that cache for later start screens.
 * The form subscribes to the parent's updateAvailable event in its constructor and unsubscribes in
 * FormClosed, so the parent stops calling into a closed form.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace Signals_Basic
{
    public class Start : System.Windows.Forms.Form
    {
        /// <summary>
        /// This is the choice the caller reads from Result after closing. Cancel also comes from
        /// the Escape key, because the cancel button is the form's CancelButton.
        /// </summary>
        public enum StartDialogResult
        {
            StartNew,
            LoadExisting,
            StartScenario,
            EditSettings,
            Cancel,
            Exit
        }

        /// <summary>
        /// The count is static, so it covers constructions across all Start instances in the
        /// process; music plays only when it reaches 1.
        /// </summary>
        static int ShowCount = 0;
        StartDialogResult result;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList loadIms;
        private System.Windows.Forms.ImageList newIms;
        private System.Windows.Forms.TextBox pubDateBox;
        private System.Windows.Forms.TextBox descBox;
        private System.Windows.Forms.Label publishedLabel;
        private System.Windows.Forms.Label label1;
        private Common.Widgets.BorderPanel rssPanel;
        private System.Windows.Forms.Button browserView;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ImageList settingsIms;
        private System.Windows.Forms.Button newButton;
        private System.Windows.Forms.Button loadButton;
        private System.Windows.Forms.Button settingsButton;
        private System.Windows.Forms.Button scenarioButton;
        private System.Windows.Forms.Button cancel;
        private System.Windows.Forms.Button quitButton;
        private Common.Widgets.BorderPanel borderPanel1;
        private Common.Widgets.BorderPanel borderPanel2;
        private System.Windows.Forms.Panel updatePanel;
        private System.Windows.Forms.CheckBox updateNotificationCheck;
        private System.Windows.Forms.Button downloadUpdate;
        private System.Windows.Forms.Label cannotLoadText;
        private System.Windows.Forms.PictureBox cannotLoadImage;
        private System.Windows.Forms.Button manualButton;
        private System.Windows.Forms.Label manualReminderLabel;
        private System.Windows.Forms.Panel manualReminderPanel;
        private System.Windows.Forms.Label demoLabel;
        private System.Windows.Forms.Label musicLicenseLabel;

        /// <summary>
        /// This flag is set while the constructor assigns the check box, so
        /// updateNotificationCheck_CheckedChanged ignores that programmatic change and shows no
        /// message.
        /// </summary>
        private bool checkLock;

        Main parent;
        RssFeedList.RssFeedList fl;

        public StartDialogResult Result
        {
            get { return result; }
            set { result = value; }
        }

        public Start(Main parent)
        {
            InitializeComponent();

            this.parent = parent;

            // This must come after InitializeComponent, which sets BackgroundImage to null.
            BackgroundImage = Signals_Basic.Properties.ResourcesGelsenkirchen.startscreen_gelsenkirchen;

            demoLabel.Visible = true;
            demoLabel.Location = new System.Drawing.Point(500, 28);


            checkLock = true;
            // The box means "hide updates", so it shows the inverse of ShowUpdates.
            updateNotificationCheck.Checked = !Properties.Settings.Default.ShowUpdates;
            checkLock = false;

            // From a count of 6 on, the reminder text is hidden and its yellow panel made
            // transparent; the manual button inside the panel stays visible.
            if (Properties.Settings.Default.AppStartCount > 5)
            {
                manualReminderPanel.BackColor = Color.Transparent;
                manualReminderLabel.Visible = false;
            }

            // The panel needs all three: a newer version reported by the parent, notifications
            // enabled, and Update.exe next to the executable.
            if (parent.newerVersionAvailable && Signals_Basic.Properties.Settings.Default.ShowUpdates && UpdateToolExists())
                updatePanel.Visible = true;
            else
                updatePanel.Visible = false;

            // This lets the panel appear if the parent learns of an update while this form is
            // open.
            parent.updateAvailable += new UpdateAvailable(UpdateExists);

            this.fl = new RssFeedList.RssFeedList();
            this.fl.Parent = this.rssPanel;
            this.fl.BackColor = this.rssPanel.BackColor;
            this.fl.BorderStyle = BorderStyle.None;
            this.fl.Top = 1;
            this.fl.Left = 1;
            // The list sits 1 pixel inside each edge so rssPanel's 1-pixel border stays visible;
            // for example, a 300 by 200 panel gets a 298 by 198 list at (1, 1).
            this.fl.Height = this.rssPanel.Height - 2;
            this.fl.Width = this.rssPanel.Width - 2;

            this.fl.OnSelectRssItem += new RssFeedList.OnRssItemSelect(fl_OnSelectRssItem);
            this.fl.onReceivedFeedData += new RssFeedList.RssFeedList.OnReceivedFeedData(fl_onReceivedFeedData);

            // A cached feed is shown directly. Otherwise the URL is picked by language, and any
            // language other than "nl" or "de" gets the English feed.
            if (Main.RssCache.IsCached)
            {
                this.fl.ConnectRss(Main.RssCache.Feed, Main.RssCache.Channel);
            }
            else if (Properties.Settings.Default.Language == "nl")
            {
                this.fl.URL = Properties.Settings.Default.RSSFeedNL;
            }
            else if (Properties.Settings.Default.Language == "de")
            {
                this.fl.URL = Properties.Settings.Default.RSSFeedDE;
            }
            else
            {
                this.fl.URL = Properties.Settings.Default.RSSFeedEN;
            }

            ShowCount++;

            if (ShowCount == 1 && Main.StartupMusicDefined)
            {
                musicLicenseLabel.Text = Main.StartupMusicLicense;
                musicLicenseLabel.Visible = true;
                Main.PlayStartUpMusic();
            }
            else
            {
                musicLicenseLabel.Visible = false;
            }

            this.BringToFront();
        }

        /// <summary>
        /// The background image is stretched over the whole client area at any size rather than
        /// tiled. Without an image, default painting is used.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs p)
        {
            if (this.BackgroundImage != null)
            {
                p.Graphics.InterpolationMode = InterpolationMode.Low;
                p.Graphics.DrawImage(this.BackgroundImage, 0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
            }
            else
            {
                base.OnPaintBackground(p);
            }
        }

        void fl_onReceivedFeedData()
        {
            // Stores the downloaded channel and feed so the next Start form can call ConnectRss
            // instead of fetching again.
            Main.RssCache.Cache(fl.Channel, fl.Feed);
        }

        void fl_OnSelectRssItem(object sender, EventArgs e)
        {
            descBox.Text = fl.selectedDescription;
            pubDateBox.Text = fl.selectedDate.ToLongDateString() + " " + fl.selectedDate.ToShortTimeString();
        }

        private void LoadSim_OnButtonDown(object sender, EventArgs e)
        {
            this.Result = StartDialogResult.LoadExisting;
            this.Close();
        }

        private void newSim_OnButtonUp(object sender, EventArgs e)
        {
            this.Result = StartDialogResult.StartNew;
            this.Close();
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            this.Result = StartDialogResult.Cancel;
            this.Close();
        }

        private void browserView_Click(object sender, EventArgs e)
        {
            fl.TriggerSelected();
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {
            this.Result = StartDialogResult.EditSettings;
            this.Close();
        }

        private void Start_Shown(object sender, EventArgs e)
        {
            this.BringToFront();
        }

        private void scenarioButton_Click(object sender, EventArgs e)
        {
            this.Result = StartDialogResult.StartScenario;
            this.Close();
        }

        private void quitButton_Click(object sender, EventArgs e)
        {
            this.Result = StartDialogResult.Exit;
            this.Close();
        }

        private void Start_Activated(object sender, EventArgs e)
        {
            // Raises the parent window each time this dialog is activated; Start_Shown separately
            // brings the dialog itself forward.
            parent.BringToFront();
        }

        static bool UpdateToolExists()
        {
            // Looks in the directory of the running executable, taken from the first command-line
            // argument, not in the current working directory.
            string currentPath = System.IO.Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            return System.IO.File.Exists(System.IO.Path.Combine(currentPath, "Update.exe"));
        }

        /// <summary>
        /// Rechecks the constructor's three conditions and routes the result through
        /// UpdatePanelVisible, which handles calls from a thread other than the panel's.
        /// </summary>
        void UpdateExists()
        {
            if (parent.newerVersionAvailable && Signals_Basic.Properties.Settings.Default.ShowUpdates && UpdateToolExists())
                UpdatePanelVisible(true);
            else
                UpdatePanelVisible(false);
        }

        private delegate void UpdatePanelVisibleCallBack(bool showUpdatePanel);

        private void UpdatePanelVisible(bool showUpdatePanel)
        {
            // From another thread, it re-invokes itself synchronously on the thread that created
            // the panel, since controls may only be changed there.
            if (this.updatePanel.InvokeRequired)
            {
                UpdatePanelVisibleCallBack d = new UpdatePanelVisibleCallBack(UpdatePanelVisible);
                this.Invoke(d, new object[] { showUpdatePanel });
            }
            else
            {
                updatePanel.Visible = showUpdatePanel;
            }
        }

        private void updatePanel_Paint(object sender, PaintEventArgs e)
        {
            // Width and height are reduced by 1 so the outline's right and bottom edges fall
            // inside the panel.
            Rectangle r = new Rectangle(0, 0, updatePanel.Width - 1, updatePanel.Height - 1);
            // Both gradient colours have alpha 100, so whatever lies underneath shows through the
            // fill.
            Brush b = new LinearGradientBrush(
                r,
                Color.FromArgb(100, 250, 250, 250),
                Color.FromArgb(100, 222, 222, 222),
                LinearGradientMode.Vertical);
            e.Graphics.FillRectangle(b, r);
            e.Graphics.DrawRectangle(
                SystemPens.ControlDark,
                new Rectangle(Point.Empty, new Size(updatePanel.Width - 1, updatePanel.Height - 1)));
        }

        private void updateNotificationCheck_CheckedChanged(object sender, EventArgs e)
        {
            // This runs only for user changes, and the notice appears on every toggle in either
            // direction before the setting is saved.
            if (!checkLock)
            {
				string uNotificationMessage = "You have chosen to hide software update notifications.  To resume these notifications, see the 'Updates' section of the program settings.";

                var dr = MessageBox.Show(
                    parent.localization.Get(2021, uNotificationMessage),
                    parent.localization.Get(2022, "Update Notifications Are Off"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                if (dr == DialogResult.OK)
                {
                    // The setting is saved at once, and the panel's visibility is recomputed so it
                    // reacts without reopening the form.
                    Properties.Settings.Default.ShowUpdates = !updateNotificationCheck.Checked;
                    Properties.Settings.Default.Save();
                    if (parent.newerVersionAvailable && Signals_Basic.Properties.Settings.Default.ShowUpdates && UpdateToolExists())
                        updatePanel.Visible = true;
                    else
                        updatePanel.Visible = false;
                }
            }
        }

        private void downloadUpdate_Click(object sender, EventArgs e)
        {
            // Sets the parent's PerformUpdate flag before closing with the Exit result, so the
            // caller sees both together.
            parent.PerformUpdate = true;
            Result = StartDialogResult.Exit;
            Close();
        }

        private void Start_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Startup music is stopped on every close, even when this instance did not start it.
            Main.StopStartUpMusic();
            // Removing a new delegate for the same method and target detaches the one added in the
            // constructor.
            parent.updateAvailable -= new UpdateAvailable(UpdateExists);
        }

        private void manualButton_Click(object sender, EventArgs e)
        {
            parent.ViewManualPage();
        }

        private void Start_KeyDown(object sender, KeyEventArgs e)
        {
            var kd = e.KeyData;
            // F1 arrives here even when a child control has focus, because KeyPreview is set in
            // InitializeComponent.
            if (kd == Keys.F1)
                { parent.ViewManualPage(); }
        }

        private void label3_Click(object sender, EventArgs e)
        {

        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the controls from the form's resources. Enter triggers newButton through
        /// AcceptButton, and Escape triggers cancel through CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Start));
            this.loadIms = new System.Windows.Forms.ImageList(this.components);
            this.newIms = new System.Windows.Forms.ImageList(this.components);
            this.publishedLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.browserView = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.settingsIms = new System.Windows.Forms.ImageList(this.components);
            this.newButton = new System.Windows.Forms.Button();
            this.loadButton = new System.Windows.Forms.Button();
            this.settingsButton = new System.Windows.Forms.Button();
            this.scenarioButton = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.quitButton = new System.Windows.Forms.Button();
            this.updatePanel = new System.Windows.Forms.Panel();
            this.updateNotificationCheck = new System.Windows.Forms.CheckBox();
            this.downloadUpdate = new System.Windows.Forms.Button();
            this.cannotLoadText = new System.Windows.Forms.Label();
            this.cannotLoadImage = new System.Windows.Forms.PictureBox();
            this.manualButton = new System.Windows.Forms.Button();
            this.manualReminderLabel = new System.Windows.Forms.Label();
            this.manualReminderPanel = new System.Windows.Forms.Panel();
            this.borderPanel2 = new Common.Widgets.BorderPanel();
            this.descBox = new System.Windows.Forms.TextBox();
            this.borderPanel1 = new Common.Widgets.BorderPanel();
            this.pubDateBox = new System.Windows.Forms.TextBox();
            this.rssPanel = new Common.Widgets.BorderPanel();
            this.demoLabel = new System.Windows.Forms.Label();
            this.musicLicenseLabel = new System.Windows.Forms.Label();
            this.updatePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cannotLoadImage)).BeginInit();
            this.manualReminderPanel.SuspendLayout();
            this.borderPanel2.SuspendLayout();
            this.borderPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // loadIms
            // 
            this.loadIms.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("loadIms.ImageStream")));
            this.loadIms.TransparentColor = System.Drawing.Color.Transparent;
            this.loadIms.Images.SetKeyName(0, "folder2_u_sm.png");
            this.loadIms.Images.SetKeyName(1, "folder2_d_sm.png");
            this.loadIms.Images.SetKeyName(2, "folder2_h_sm.png");
            // 
            // newIms
            // 
            this.newIms.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("newIms.ImageStream")));
            this.newIms.TransparentColor = System.Drawing.Color.Transparent;
            this.newIms.Images.SetKeyName(0, "box2_u_sm.png");
            this.newIms.Images.SetKeyName(1, "box2_d_sm.png");
            this.newIms.Images.SetKeyName(2, "box2_h_sm.png");
            // 
            // publishedLabel
            // 
            this.publishedLabel.AccessibleDescription = null;
            this.publishedLabel.AccessibleName = null;
            resources.ApplyResources(this.publishedLabel, "publishedLabel");
            this.publishedLabel.BackColor = System.Drawing.Color.Transparent;
            this.publishedLabel.ForeColor = System.Drawing.Color.Black;
            this.publishedLabel.Name = "publishedLabel";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Name = "label1";
            // 
            // browserView
            // 
            this.browserView.AccessibleDescription = null;
            this.browserView.AccessibleName = null;
            resources.ApplyResources(this.browserView, "browserView");
            this.browserView.BackgroundImage = null;
            this.browserView.Name = "browserView";
            this.browserView.UseVisualStyleBackColor = true;
            this.browserView.Click += new System.EventHandler(this.browserView_Click);
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Name = "label2";
            // 
            // settingsIms
            // 
            this.settingsIms.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("settingsIms.ImageStream")));
            this.settingsIms.TransparentColor = System.Drawing.Color.Transparent;
            this.settingsIms.Images.SetKeyName(0, "gear_u_sm.png");
            this.settingsIms.Images.SetKeyName(1, "gear_d_sm.png");
            this.settingsIms.Images.SetKeyName(2, "gear_h_sm.png");
            // 
            // newButton
            // 
            this.newButton.AccessibleDescription = null;
            this.newButton.AccessibleName = null;
            resources.ApplyResources(this.newButton, "newButton");
            this.newButton.BackgroundImage = null;
            this.newButton.Name = "newButton";
            this.newButton.UseVisualStyleBackColor = true;
            this.newButton.Click += new System.EventHandler(this.newSim_OnButtonUp);
            // 
            // loadButton
            // 
            this.loadButton.AccessibleDescription = null;
            this.loadButton.AccessibleName = null;
            resources.ApplyResources(this.loadButton, "loadButton");
            this.loadButton.BackgroundImage = null;
            this.loadButton.Name = "loadButton";
            this.loadButton.UseVisualStyleBackColor = true;
            this.loadButton.Click += new System.EventHandler(this.LoadSim_OnButtonDown);
            // 
            // settingsButton
            // 
            this.settingsButton.AccessibleDescription = null;
            this.settingsButton.AccessibleName = null;
            resources.ApplyResources(this.settingsButton, "settingsButton");
            this.settingsButton.BackgroundImage = null;
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.UseVisualStyleBackColor = true;
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // scenarioButton
            // 
            this.scenarioButton.AccessibleDescription = null;
            this.scenarioButton.AccessibleName = null;
            resources.ApplyResources(this.scenarioButton, "scenarioButton");
            this.scenarioButton.BackgroundImage = null;
            this.scenarioButton.Name = "scenarioButton";
            this.scenarioButton.UseVisualStyleBackColor = true;
            this.scenarioButton.Click += new System.EventHandler(this.scenarioButton_Click);
            // 
            // cancel
            // 
            this.cancel.AccessibleDescription = null;
            this.cancel.AccessibleName = null;
            resources.ApplyResources(this.cancel, "cancel");
            this.cancel.BackgroundImage = null;
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Name = "cancel";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // quitButton
            // 
            this.quitButton.AccessibleDescription = null;
            this.quitButton.AccessibleName = null;
            resources.ApplyResources(this.quitButton, "quitButton");
            this.quitButton.BackgroundImage = null;
            this.quitButton.Name = "quitButton";
            this.quitButton.UseVisualStyleBackColor = true;
            this.quitButton.Click += new System.EventHandler(this.quitButton_Click);
            // 
            // updatePanel
            // 
            this.updatePanel.AccessibleDescription = null;
            this.updatePanel.AccessibleName = null;
            resources.ApplyResources(this.updatePanel, "updatePanel");
            this.updatePanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.updatePanel.BackgroundImage = null;
            this.updatePanel.Controls.Add(this.updateNotificationCheck);
            this.updatePanel.Controls.Add(this.downloadUpdate);
            this.updatePanel.Controls.Add(this.cannotLoadText);
            this.updatePanel.Controls.Add(this.cannotLoadImage);
            this.updatePanel.Font = null;
            this.updatePanel.Name = "updatePanel";
            this.updatePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.updatePanel_Paint);
            // 
            // updateNotificationCheck
            // 
            this.updateNotificationCheck.AccessibleDescription = null;
            this.updateNotificationCheck.AccessibleName = null;
            resources.ApplyResources(this.updateNotificationCheck, "updateNotificationCheck");
            this.updateNotificationCheck.BackColor = System.Drawing.Color.Transparent;
            this.updateNotificationCheck.BackgroundImage = null;
            this.updateNotificationCheck.Name = "updateNotificationCheck";
            this.updateNotificationCheck.UseVisualStyleBackColor = false;
            this.updateNotificationCheck.CheckedChanged += new System.EventHandler(this.updateNotificationCheck_CheckedChanged);
            // 
            // downloadUpdate
            // 
            this.downloadUpdate.AccessibleDescription = null;
            this.downloadUpdate.AccessibleName = null;
            resources.ApplyResources(this.downloadUpdate, "downloadUpdate");
            this.downloadUpdate.BackgroundImage = null;
            this.downloadUpdate.Name = "downloadUpdate";
            this.downloadUpdate.UseVisualStyleBackColor = true;
            this.downloadUpdate.Click += new System.EventHandler(this.downloadUpdate_Click);
            // 
            // cannotLoadText
            // 
            this.cannotLoadText.AccessibleDescription = null;
            this.cannotLoadText.AccessibleName = null;
            resources.ApplyResources(this.cannotLoadText, "cannotLoadText");
            this.cannotLoadText.BackColor = System.Drawing.Color.Transparent;
            this.cannotLoadText.Name = "cannotLoadText";
            // 
            // cannotLoadImage
            // 
            this.cannotLoadImage.AccessibleDescription = null;
            this.cannotLoadImage.AccessibleName = null;
            resources.ApplyResources(this.cannotLoadImage, "cannotLoadImage");
            this.cannotLoadImage.BackColor = System.Drawing.Color.Transparent;
            this.cannotLoadImage.BackgroundImage = null;
            this.cannotLoadImage.Font = null;
            this.cannotLoadImage.Image = global::Signals_Basic.Properties.Resources.star;
            this.cannotLoadImage.ImageLocation = null;
            this.cannotLoadImage.Name = "cannotLoadImage";
            this.cannotLoadImage.TabStop = false;
            // 
            // manualButton
            // 
            this.manualButton.AccessibleDescription = null;
            this.manualButton.AccessibleName = null;
            resources.ApplyResources(this.manualButton, "manualButton");
            this.manualButton.BackgroundImage = null;
            this.manualButton.Name = "manualButton";
            this.manualButton.UseVisualStyleBackColor = true;
            this.manualButton.Click += new System.EventHandler(this.manualButton_Click);
            // 
            // manualReminderLabel
            // 
            this.manualReminderLabel.AccessibleDescription = null;
            this.manualReminderLabel.AccessibleName = null;
            resources.ApplyResources(this.manualReminderLabel, "manualReminderLabel");
            this.manualReminderLabel.BackColor = System.Drawing.Color.Transparent;
            this.manualReminderLabel.Name = "manualReminderLabel";
            // 
            // manualReminderPanel
            // 
            this.manualReminderPanel.AccessibleDescription = null;
            this.manualReminderPanel.AccessibleName = null;
            resources.ApplyResources(this.manualReminderPanel, "manualReminderPanel");
            this.manualReminderPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(200)))));
            this.manualReminderPanel.BackgroundImage = null;
            this.manualReminderPanel.Controls.Add(this.manualReminderLabel);
            this.manualReminderPanel.Controls.Add(this.manualButton);
            this.manualReminderPanel.Font = null;
            this.manualReminderPanel.Name = "manualReminderPanel";
            this.manualReminderPanel.TabStop = true;
            // 
            // borderPanel2
            // 
            this.borderPanel2.AccessibleDescription = null;
            this.borderPanel2.AccessibleName = null;
            resources.ApplyResources(this.borderPanel2, "borderPanel2");
            this.borderPanel2.BackColor = System.Drawing.Color.White;
            this.borderPanel2.BackgroundImage = null;
            this.borderPanel2.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.borderPanel2.BorderWidth = 1;
            this.borderPanel2.Controls.Add(this.descBox);
            this.borderPanel2.Font = null;
            this.borderPanel2.Name = "borderPanel2";
            // 
            // descBox
            // 
            this.descBox.AccessibleDescription = null;
            this.descBox.AccessibleName = null;
            resources.ApplyResources(this.descBox, "descBox");
            this.descBox.BackColor = System.Drawing.Color.White;
            this.descBox.BackgroundImage = null;
            this.descBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.descBox.Name = "descBox";
            this.descBox.ReadOnly = true;
            this.descBox.TabStop = false;
            // 
            // borderPanel1
            // 
            this.borderPanel1.AccessibleDescription = null;
            this.borderPanel1.AccessibleName = null;
            resources.ApplyResources(this.borderPanel1, "borderPanel1");
            this.borderPanel1.BackColor = System.Drawing.Color.White;
            this.borderPanel1.BackgroundImage = null;
            this.borderPanel1.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.borderPanel1.BorderWidth = 1;
            this.borderPanel1.Controls.Add(this.pubDateBox);
            this.borderPanel1.Font = null;
            this.borderPanel1.Name = "borderPanel1";
            // 
            // pubDateBox
            // 
            this.pubDateBox.AccessibleDescription = null;
            this.pubDateBox.AccessibleName = null;
            resources.ApplyResources(this.pubDateBox, "pubDateBox");
            this.pubDateBox.BackColor = System.Drawing.Color.White;
            this.pubDateBox.BackgroundImage = null;
            this.pubDateBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.pubDateBox.Name = "pubDateBox";
            this.pubDateBox.ReadOnly = true;
            this.pubDateBox.TabStop = false;
            // 
            // rssPanel
            // 
            this.rssPanel.AccessibleDescription = null;
            this.rssPanel.AccessibleName = null;
            resources.ApplyResources(this.rssPanel, "rssPanel");
            this.rssPanel.BackColor = System.Drawing.Color.White;
            this.rssPanel.BackgroundImage = null;
            this.rssPanel.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.rssPanel.BorderWidth = 1;
            this.rssPanel.Name = "rssPanel";
            // 
            // demoLabel
            // 
            this.demoLabel.AccessibleDescription = null;
            this.demoLabel.AccessibleName = null;
            resources.ApplyResources(this.demoLabel, "demoLabel");
            this.demoLabel.BackColor = System.Drawing.Color.Transparent;
            this.demoLabel.ForeColor = System.Drawing.Color.Red;
            this.demoLabel.Name = "demoLabel";
            // 
            // musicLicenseLabel
            // 
            this.musicLicenseLabel.AccessibleDescription = null;
            this.musicLicenseLabel.AccessibleName = null;
            resources.ApplyResources(this.musicLicenseLabel, "musicLicenseLabel");
            this.musicLicenseLabel.BackColor = System.Drawing.Color.Transparent;
            this.musicLicenseLabel.ForeColor = System.Drawing.Color.DimGray;
            this.musicLicenseLabel.Name = "musicLicenseLabel";
            // 
            // Start
            // 
            this.AcceptButton = this.newButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.CancelButton = this.cancel;
            this.ControlBox = false;
            this.Controls.Add(this.musicLicenseLabel);
            this.Controls.Add(this.demoLabel);
            this.Controls.Add(this.manualReminderPanel);
            this.Controls.Add(this.updatePanel);
            this.Controls.Add(this.borderPanel2);
            this.Controls.Add(this.borderPanel1);
            this.Controls.Add(this.quitButton);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.scenarioButton);
            this.Controls.Add(this.settingsButton);
            this.Controls.Add(this.loadButton);
            this.Controls.Add(this.newButton);
            this.Controls.Add(this.rssPanel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.browserView);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.publishedLabel);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = null;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Start";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.Start_Shown);
            this.Activated += new System.EventHandler(this.Start_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Start_FormClosed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Start_KeyDown);
            this.updatePanel.ResumeLayout(false);
            this.updatePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cannotLoadImage)).EndInit();
            this.manualReminderPanel.ResumeLayout(false);
            this.manualReminderPanel.PerformLayout();
            this.borderPanel2.ResumeLayout(false);
            this.borderPanel2.PerformLayout();
            this.borderPanel1.ResumeLayout(false);
            this.borderPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
} 
