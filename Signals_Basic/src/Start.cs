/*
 * A start-up dialog for the main window: each choice button stores a StartDialogResult and closes
 * the form, so the caller reads Result once the dialog has closed to decide what to do next.
 * Alongside the buttons it hosts an RSS feed list, fed from Main's shared RssCache when that holds
 * data, or else from a URL chosen by language, and every newly received feed is written back to
 * that cache. An update panel is shown or hidden by one three-part test, re-run whenever the
 * parent raises updateAvailable; the form subscribes in its constructor and unsubscribes in
 * FormClosed.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using Signals_Basic.Properties;

namespace Signals_Basic
{
    /// <summary>
    /// Summary description for Start.
    /// </summary>
    public class Start : System.Windows.Forms.Form
    {
        /// <summary>
        /// Button selected by user in the Start dialog.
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
        /// Starts as Exit, so a close that runs through none of the button handlers reports Exit.
        /// </summary>
        private StartDialogResult result = StartDialogResult.Exit;

        /// <summary>
        /// Retrieves the results from this dialog box.
        /// </summary>
        public StartDialogResult Result
        {
            get
            {
                return result;
            }
            set
            {
                result = value;
            }
        }

        /// <summary>
        /// True only while the constructor sets the checkbox in code, so
        /// updateNotificationCheck_CheckedChanged neither shows its message box nor saves settings
        /// during construction.
        /// </summary>
        private bool checkLock;
        private Main parent;
        /// <summary>
        /// Created in code rather than by the designer, and placed inside rssPanel by the
        /// constructor.
        /// </summary>
        private RssFeedList.RssFeedList fl;

        /// <summary>
        /// Required designer variable.
        /// </summary>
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
        private Panel updatePanel;
        private CheckBox updateNotificationCheck;
        private Button downloadUpdate;
        private Label cannotLoadText;
        private PictureBox cannotLoadImage;
        private Button manualButton;
        private Label manualReminderLabel;
        private Panel manualReminderPanel;
        private Label demoLabel;


        /// <summary>
        /// Constructor
        /// </summary>
        public Start(Main parent)
        {

            InitializeComponent();

            this.parent = parent;

                BackgroundImage = ResourcesBraunschweig.startscreen_braunschweig;
                demoLabel.Visible = true;
            


            // The checkbox means "hide updates", so it holds the inverse of ShowUpdates.
            checkLock = true;
            updateNotificationCheck.Checked = (!Settings.Default.ShowUpdates);
            checkLock = false;

            // The reminder is only dimmed after more than five starts: a count of 6 hides the
            // label and clears the panel color, a count of 5 leaves both as designed; manualButton
            // stays visible either way.
            if (Settings.Default.AppStartCount > 5)
            {
                manualReminderPanel.BackColor = Color.Transparent;
                manualReminderLabel.Visible = false;
            }

            // All three conditions must hold; the same test is repeated in UpdateExists and in the
            // checkbox handler, so a change to it belongs in all three places.
            if (parent.newerVersionAvailable && Settings.Default.ShowUpdates && UpdateToolExists())
            {
                updatePanel.Visible = true;
            }
            else
            {
                updatePanel.Visible = false;
            }
            // Removed again in Start_FormClosed; a new delegate for the same target and method
            // compares equal, so that removal detaches this handler.
            parent.updateAvailable += new UpdateAvailable(UpdateExists);

            #region Construct RSS Feed List
            fl = new RssFeedList.RssFeedList();
            fl.Parent = rssPanel;
            fl.BackColor = rssPanel.BackColor;
            fl.BorderStyle = BorderStyle.None;
            // Insets the list by one pixel on every side so it sits inside rssPanel's one-pixel
            // border; a 200-pixel-high panel gives a 198-pixel-high list starting at y = 1.
            fl.Top = 1;
            fl.Left = 1;
            fl.Height = rssPanel.Height - 2;
            fl.Width = rssPanel.Width - 2;
            fl.OnSelectRssItem += new RssFeedList.OnRssItemSelect(fl_OnSelectRssItem);
            fl.onReceivedFeedData += new RssFeedList.RssFeedList.OnReceivedFeedData(fl_onReceivedFeedData);
            // A cached feed is handed straight to the list; otherwise only the URL is set, and any
            // language other than "nl" or "de", including an empty one, uses the English feed.
            if (Main.RssCache.IsCached)
            {
                fl.ConnectRss(Main.RssCache.Feed, Main.RssCache.Channel);
            }
            else
            {
                if (Settings.Default.Language == "nl")
                {
                    fl.URL = Settings.Default.RSSFeedNL;
                }
                else if (Settings.Default.Language == "de")
                {
                    fl.URL = Settings.Default.RSSFeedDE;
                }
                else
                {
                    fl.URL = Settings.Default.RSSFeedEN;
                }
            }
            #endregion


            BringToFront();

        }

        /// <summary>
        /// Stretches the background image over the whole client area instead of the base drawing;
        /// with no image the base behavior is kept.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs p)
        {
            if (this.BackgroundImage != null)
            {
                p.Graphics.InterpolationMode = InterpolationMode.Low;
                p.Graphics.DrawImage(this.BackgroundImage, 0, 0,
                    ClientRectangle.Width, ClientRectangle.Height);
            }
            else
            {
                base.OnPaintBackground(p);
            }
        }

        /// <summary>
        /// Each time the list reports received data, channel and feed are cached, so any Start form
        /// built afterwards takes the cached branch in the constructor.
        /// </summary>
        void fl_onReceivedFeedData()
        {
            Main.RssCache.Cache(fl.Channel, fl.Feed);
        }

		/// <summary>
		/// Shows the selected item's description and its date as a long date followed by a short
		/// time.
		/// </summary>
		void fl_OnSelectRssItem(object sender, System.EventArgs e)
		{
			descBox.Text = fl.selectedDescription;
			pubDateBox.Text = fl.selectedDate.ToLongDateString() + " " +
                fl.selectedDate.ToShortTimeString();
		}
		private void LoadSim_OnButtonDown (System.Object sender, System.EventArgs e)
        {
            Result = StartDialogResult.LoadExisting;
            Close();
        }
		private void newSim_OnButtonUp (System.Object sender, System.EventArgs e)
        {
            Result = StartDialogResult.StartNew;
            Close();
		}
		private void cancel_Click(object sender, System.EventArgs e)
		{
            Result = StartDialogResult.Cancel;
            Close();
        }

        private void browserView_Click(object sender, System.EventArgs e)
        {
            fl.TriggerSelected();
        }

        private void settingsButton_Click(object sender, System.EventArgs e)
        {
            Result = StartDialogResult.EditSettings;
            Close();
        }

        private void Start_Shown(object sender, System.EventArgs e)
        {
            this.BringToFront();
        }

        private void scenarioButton_Click(object sender, System.EventArgs e)
        {
            Result = StartDialogResult.StartScenario;
            Close();
        }

        private void quitButton_Click(object sender, System.EventArgs e)
        {
            Result = StartDialogResult.Exit;
            Close();
        }

        /// <summary>
        /// Each activation of this dialog also raises the parent window.
        /// </summary>
        private void Start_Activated(object sender, System.EventArgs e)
        {
            parent.BringToFront();
        }

        private static bool UpdateToolExists()
        {
            // The first command-line argument is the program's path; Update.exe must sit in that
            // same directory.
            string exepath = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            return File.Exists(Path.Combine(exepath, "Update.exe"));
        }

        /// <summary>
        /// Handler for the parent's updateAvailable event; it re-runs the constructor's visibility
        /// test and goes through UpdatePanelVisible, which copes with being called off the UI
        /// thread.
        /// </summary>
        private void UpdateExists()
        {

            if (parent.newerVersionAvailable && Settings.Default.ShowUpdates && UpdateToolExists())
            {
                UpdatePanelVisible(true);

            }
            else
            {
                UpdatePanelVisible(false);
            }

        }

        private delegate void UpdatePanelVisibleCallBack(bool showUpdatePanel);

        private void UpdatePanelVisible(bool showUpdatePanel)
        {
            // When called from a thread other than the one that owns the panel, the method
            // re-calls itself through Invoke, which blocks until the UI thread has set Visible.
            if (updatePanel.InvokeRequired)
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
            // Width and height are reduced by one so the one-pixel outline drawn below lands
            // inside the panel; the gradient fill is semi-transparent (alpha 100).
            Rectangle box = new Rectangle(0, 0, updatePanel.Width - 1, updatePanel.Height - 1);
            Brush fill = new LinearGradientBrush(box, Color.FromArgb(100, 250, 250, 250),
                Color.FromArgb(100, 222, 222, 222), LinearGradientMode.Vertical);
            e.Graphics.FillRectangle(fill, box);
            e.Graphics.DrawRectangle(SystemPens.ControlDark,
                new Rectangle(Point.Empty, new Size(updatePanel.Width - 1, updatePanel.Height - 1)));
        }

        private void updateNotificationCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Runs only for user changes; the setting is saved only when the message box returns
            // OK, and the panel's visibility is then re-evaluated with the new ShowUpdates value.
            if (!checkLock)
            {
                string detail = "You have chosen to hide software update notifications.  To " +
                    "resume these notifications, see the 'Updates' section of the program settings.";
    
                if (MessageBox.Show(
                    parent.localization.Get(2021, detail),
                    parent.localization.Get(2022, "Update Notifications Are Off"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
                {

                    // A checked box turns ShowUpdates off, and Save persists it for later starts.
                    Settings.Default.ShowUpdates = (!updateNotificationCheck.Checked);
                    Settings.Default.Save();

                    if (parent.newerVersionAvailable && Settings.Default.ShowUpdates && UpdateToolExists())
                    {
                        updatePanel.Visible = true;
                    }
                    else
                    {
                        updatePanel.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the parent's PerformUpdate flag and closes with Exit.
        /// </summary>
        private void downloadUpdate_Click(object sender, EventArgs e)
        {
            parent.PerformUpdate = true;
            Result = StartDialogResult.Exit;
            Close();
        }

        private void Start_FormClosed(object sender, FormClosedEventArgs e)
        {
            parent.updateAvailable -= new UpdateAvailable(UpdateExists);
        }

        private void manualButton_Click(object sender, EventArgs e)
        {
            parent.ViewManualPage();
        }

        /// <summary>
        /// KeyPreview is enabled in InitializeComponent, so F1 reaches this handler even while a
        /// child control has focus.
        /// </summary>
        private void Start_KeyDown(object sender, KeyEventArgs e)
        {
            Keys code = e.KeyData;
            if (code == Keys.F1)
            {
                parent.ViewManualPage();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer's components container owns the image lists, so disposing it releases
            // them.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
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
            resources.ApplyResources(this.publishedLabel, "publishedLabel");
            this.publishedLabel.BackColor = System.Drawing.Color.Transparent;
            this.publishedLabel.ForeColor = System.Drawing.Color.Black;
            this.publishedLabel.Name = "publishedLabel";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Name = "label1";
            // 
            // browserView
            // 
            resources.ApplyResources(this.browserView, "browserView");
            this.browserView.Name = "browserView";
            this.browserView.UseVisualStyleBackColor = true;
            this.browserView.Click += new System.EventHandler(this.browserView_Click);
            // 
            // label2
            // 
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
            resources.ApplyResources(this.newButton, "newButton");
            this.newButton.Name = "newButton";
            this.newButton.UseVisualStyleBackColor = true;
            this.newButton.Click += new System.EventHandler(this.newSim_OnButtonUp);
            // 
            // loadButton
            // 
            resources.ApplyResources(this.loadButton, "loadButton");
            this.loadButton.Name = "loadButton";
            this.loadButton.UseVisualStyleBackColor = true;
            this.loadButton.Click += new System.EventHandler(this.LoadSim_OnButtonDown);
            // 
            // settingsButton
            // 
            resources.ApplyResources(this.settingsButton, "settingsButton");
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.UseVisualStyleBackColor = true;
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // scenarioButton
            // 
            resources.ApplyResources(this.scenarioButton, "scenarioButton");
            this.scenarioButton.Name = "scenarioButton";
            this.scenarioButton.UseVisualStyleBackColor = true;
            this.scenarioButton.Click += new System.EventHandler(this.scenarioButton_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancel, "cancel");
            this.cancel.Name = "cancel";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // quitButton
            // 
            resources.ApplyResources(this.quitButton, "quitButton");
            this.quitButton.Name = "quitButton";
            this.quitButton.UseVisualStyleBackColor = true;
            this.quitButton.Click += new System.EventHandler(this.quitButton_Click);
            // 
            // updatePanel
            // 
            resources.ApplyResources(this.updatePanel, "updatePanel");
            this.updatePanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.updatePanel.Controls.Add(this.updateNotificationCheck);
            this.updatePanel.Controls.Add(this.downloadUpdate);
            this.updatePanel.Controls.Add(this.cannotLoadText);
            this.updatePanel.Controls.Add(this.cannotLoadImage);
            this.updatePanel.Name = "updatePanel";
            this.updatePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.updatePanel_Paint);
            // 
            // updateNotificationCheck
            // 
            resources.ApplyResources(this.updateNotificationCheck, "updateNotificationCheck");
            this.updateNotificationCheck.BackColor = System.Drawing.Color.Transparent;
            this.updateNotificationCheck.Name = "updateNotificationCheck";
            this.updateNotificationCheck.UseVisualStyleBackColor = false;
            this.updateNotificationCheck.CheckedChanged += new System.EventHandler(this.updateNotificationCheck_CheckedChanged);
            // 
            // downloadUpdate
            // 
            resources.ApplyResources(this.downloadUpdate, "downloadUpdate");
            this.downloadUpdate.Name = "downloadUpdate";
            this.downloadUpdate.UseVisualStyleBackColor = true;
            this.downloadUpdate.Click += new System.EventHandler(this.downloadUpdate_Click);
            // 
            // cannotLoadText
            // 
            resources.ApplyResources(this.cannotLoadText, "cannotLoadText");
            this.cannotLoadText.BackColor = System.Drawing.Color.Transparent;
            this.cannotLoadText.Name = "cannotLoadText";
            // 
            // cannotLoadImage
            // 
            this.cannotLoadImage.BackColor = System.Drawing.Color.Transparent;
            this.cannotLoadImage.Image = global::Signals_Basic.Properties.Resources.star;
            resources.ApplyResources(this.cannotLoadImage, "cannotLoadImage");
            this.cannotLoadImage.Name = "cannotLoadImage";
            this.cannotLoadImage.TabStop = false;
            // 
            // manualButton
            // 
            resources.ApplyResources(this.manualButton, "manualButton");
            this.manualButton.Name = "manualButton";
            this.manualButton.UseVisualStyleBackColor = true;
            this.manualButton.Click += new System.EventHandler(this.manualButton_Click);
            // 
            // manualReminderLabel
            // 
            this.manualReminderLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.manualReminderLabel, "manualReminderLabel");
            this.manualReminderLabel.Name = "manualReminderLabel";
            // 
            // manualReminderPanel
            // 
            this.manualReminderPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(200)))));
            this.manualReminderPanel.Controls.Add(this.manualReminderLabel);
            this.manualReminderPanel.Controls.Add(this.manualButton);
            resources.ApplyResources(this.manualReminderPanel, "manualReminderPanel");
            this.manualReminderPanel.Name = "manualReminderPanel";
            this.manualReminderPanel.TabStop = true;
            // 
            // borderPanel2
            // 
            this.borderPanel2.BackColor = System.Drawing.Color.White;
            this.borderPanel2.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.borderPanel2.BorderWidth = 1;
            this.borderPanel2.Controls.Add(this.descBox);
            resources.ApplyResources(this.borderPanel2, "borderPanel2");
            this.borderPanel2.Name = "borderPanel2";
            // 
            // descBox
            // 
            this.descBox.BackColor = System.Drawing.Color.White;
            this.descBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.descBox, "descBox");
            this.descBox.Name = "descBox";
            this.descBox.ReadOnly = true;
            this.descBox.TabStop = false;
            // 
            // borderPanel1
            // 
            this.borderPanel1.BackColor = System.Drawing.Color.White;
            this.borderPanel1.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.borderPanel1.BorderWidth = 1;
            this.borderPanel1.Controls.Add(this.pubDateBox);
            resources.ApplyResources(this.borderPanel1, "borderPanel1");
            this.borderPanel1.Name = "borderPanel1";
            // 
            // pubDateBox
            // 
            this.pubDateBox.BackColor = System.Drawing.Color.White;
            this.pubDateBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.pubDateBox, "pubDateBox");
            this.pubDateBox.Name = "pubDateBox";
            this.pubDateBox.ReadOnly = true;
            this.pubDateBox.TabStop = false;
            // 
            // rssPanel
            // 
            this.rssPanel.BackColor = System.Drawing.Color.White;
            this.rssPanel.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.rssPanel.BorderWidth = 1;
            resources.ApplyResources(this.rssPanel, "rssPanel");
            this.rssPanel.Name = "rssPanel";
            // 
            // demoLabel
            // 
            resources.ApplyResources(this.demoLabel, "demoLabel");
            this.demoLabel.BackColor = System.Drawing.Color.Transparent;
            this.demoLabel.ForeColor = System.Drawing.Color.Red;
            this.demoLabel.Name = "demoLabel";
            // 
            // Start
            // 
            this.AcceptButton = this.newButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.ControlBox = false;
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
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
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
