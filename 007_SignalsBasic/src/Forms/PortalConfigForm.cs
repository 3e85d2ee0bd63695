/*
 * Shows a modal dialog where the user sets up a portal connection, either beginning one or joining
 * one, and records the chosen server codes in a PortalProperties object. Dialog first calls
 * Configure, which removes the tab pages that do not apply to the requested ConfigType, and then
 * shows the form modally. On the expert tabs, a 'Query IP' button opens IPHelpForm, combines the
 * returned address with the port box into a server code, and stores that code as LocalServerCode.
 * The join tab's text box also fills TargetServerCodes. Any change to the selected tab clears both
 * codes, and CheckButtonEnables enables Start only when the codes needed by the current expert tab
 * parse.
 */
using Signals_Basic.Portals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;
using Common.Multiplayer;
using Common.Multiplayer.Forms;
using Signals_Basic.MultiPlayer;
using Signals_Basic.Properties;
using Common.Network.Simplification;

namespace Signals_Basic.Forms
{
    /// <summary>
    /// Holds one PortalProperties instance for the life of the form, so a caller can read the codes
    /// after Dialog returns true.
    /// </summary>
    public class PortalConfigForm : Form
    {
        #region Private data
        /// <summary>
        /// Derived portal properties
        /// </summary>
        private PortalProperties portalProperties;
        #endregion

        #region Construction and deletion
        /// <summary>
        /// Constructor
        /// </summary>
        public PortalConfigForm()
        {
            // Creates the tabs, pages and buttons and wires every event handler, so it must run
            // before Configure removes any page.
            InitializeComponent();
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Access to derived portal properties
        /// </summary>
        public PortalProperties PortalProperties
        {
            get
            {
                // Created lazily on first access, so handlers and callers never see null and all
                // of them share the same instance.
                if (portalProperties == null)
                {
                    portalProperties = new PortalProperties();
                }
                return portalProperties;
            }
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Public version of ShowDialog
        /// </summary>
        /// <param name="type">Type of configure to display</param>
        /// <returns>True if OK to proceed</returns>
        internal bool Dialog(ConfigType type)
        {
            // Any result other than Cancel counts as proceed; closing the window with its close
            // box also yields Cancel, so that path returns false.
            bool config = false;
            // Pages are removed before ShowDialog, so the user never sees tabs from the other
            // mode.
            this.Configure(type);
            if (this.ShowDialog() != DialogResult.Cancel)
            {
                config = true;
            }
            return config;
        }
        #endregion

        #region Configuration
        /// <summary>
        /// Configure according to type requested
        /// </summary>
        /// <param name="type">The requested type</param>
        private void Configure(ConfigType type)
        {
            // Tabs are added in the order begin, join, begin expert, join expert; Initiate keeps
            // the two begin pages and Join keeps the two join pages.
            switch (type)
            {
                case ConfigType.Initiate:
                    {
                        this.tabs.TabPages.Remove(this.joinExpertTab);
                        this.tabs.TabPages.Remove(this.joinNormalTab);
                        break;
                    }
                case ConfigType.Join:
                    {
                        this.tabs.TabPages.Remove(this.beginTab);
                        this.tabs.TabPages.Remove(this.expertTab);
                        break;
                    }
            }
            // Evaluates whichever page is now selected, so Start is disabled at opening unless
            // that page is an expert tab whose code already parses.
            this.CheckButtonEnables();
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Handler for 'Cancel'
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Sets the result that makes Dialog return false.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }


        /// <summary>
        /// Handler for 'Connect'
        /// </summary>
        private void connectButton_Click(object sender, EventArgs e)
        {
            // Sets the result that makes Dialog return true; the button is only enabled once
            // CheckButtonEnables or a query has accepted the codes.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }


        /// <summary>
        /// Handler for 'Query IP'
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // The using block disposes the helper form once its modal session ends, whatever the
            // outcome.
            using (IPHelpForm helpForm = new IPHelpForm(
                Main.GetIcon(),
                Settings.Default.WANQueryURL))
            {
                // Centres the helper over this form; for example, Left 100, Width 777 and helper
                // Width 300 give x = (777 - 300) / 2 + 100 = 238 + 100 = 338, using integer
                // division.
                helpForm.Location = new Point(
                    (this.Width - helpForm.Width) / 2 + this.Left,
                    (this.Height - helpForm.Height) / 2 + this.Top);
                if (helpForm.ShowDialog() == DialogResult.OK)
                {
                    this.currIPLabel.Text = helpForm.IPAddress;
                    this.currIPLabel.Visible = true;
                    this.copyClipboard.Enabled = true;
                    string hostCode = "";
                    // The port is passed as raw text, so a bad port makes generation fail and
                    // takes the else branch.
                    if (MPUtils.TryGenerateServerCode(helpForm.IPAddress, serverPortBox.Text, ref hostCode))
                    {
                        // The label shows the hyphenated code, but the stored copy is
                        // de-hyphenated, the same form that serverCode_TextChanged validates and
                        // stores.
                        this.PortalProperties.LocalServerCode = StringHelper.DeHyphenate(hostCode);
                        this.codeLabel.Text = hostCode;
                        this.codeLabel.Visible = true;
                        this.copyCode.Enabled = true;
                    }
                    else
                    {
                        // Clearing the code makes IsBeginExpertValid fail, so the following
                        // CheckButtonEnables disables Start.
                        this.PortalProperties.LocalServerCode = string.Empty;
                        this.codeLabel.Text = string.Empty;
                        this.codeLabel.Visible = false;
                        this.copyCode.Enabled = false;
                    }
                    // Runs only after a successful query; a cancelled helper leaves the labels and
                    // codes unchanged.
                    this.CheckButtonEnables();
                }
            }

        }


        /// <summary>
        /// Handler for 'Copy IP to Clipboard'
        /// </summary>
        private void copyClipboard_Click(object sender, EventArgs e)
        {
            // Enabled only after a successful query, so it copies the queried address rather than
            // the designer placeholder.
            Clipboard.SetText(this.currIPLabel.Text);
        }


        /// <summary>
        /// Handler for 'Copy Code to Clipboard'
        /// </summary>
        private void copyCode_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(this.codeLabel.Text);
        }


        /// <summary>
        /// Handler for 'Query IP Join'
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            // Same flow as the begin-tab query, but it uses the join-tab port box and labels.
            using (IPHelpForm helpForm = new IPHelpForm(
                Main.GetIcon(),
                Settings.Default.WANQueryURL))
            {
                helpForm.Location = new Point(
                    (this.Width - helpForm.Width) / 2 + this.Left,
                    (this.Height - helpForm.Height) / 2 + this.Top);
                if (helpForm.ShowDialog() == DialogResult.OK)
                {
                    this.currIPJoinLabel.Text = helpForm.IPAddress;
                    this.currIPJoinLabel.Visible = true;
                    this.copyClipboardJoin.Enabled = true;
                    string hostCode = "";
                    if (MPUtils.TryGenerateServerCode(helpForm.IPAddress, serverPortJoinBox.Text, ref hostCode))
                    {
                        // The join tab also stores the local code, because IsJoinExpertValid
                        // requires both the local code and a target code.
                        this.PortalProperties.LocalServerCode = StringHelper.DeHyphenate(hostCode);
                        this.codeJoinLabel.Text = hostCode;
                        this.codeJoinLabel.Visible = true;
                        this.copyCodeJoin.Enabled = true;
                        // Start is enabled here only when the typed target code is valid as well;
                        // if it is not, the button state is left as it was.
                        if (this.IsJoinExpertValid())
                        {
                            this.greenStartIndicatorPanel.BackColor = Color.LightGreen;
                            this.connectButton.Enabled = true;

                        }
                    }
                    else
                    {
                        // A failed code generation disables Start directly instead of calling
                        // CheckButtonEnables.
                        this.PortalProperties.LocalServerCode = string.Empty;
                        this.codeJoinLabel.Text = string.Empty;
                        this.codeJoinLabel.Visible = false;
                        this.copyCodeJoin.Enabled = false;
                        this.greenStartIndicatorPanel.BackColor = Color.Transparent;
                        this.connectButton.Enabled = false;

                    }
                }
            }

        }


        /// <summary>
        /// Handler for change of the ServerCode text box
        /// </summary>
        private void serverCode_TextChanged(object sender, EventArgs e)
        {
            // Hyphens are stripped first, so a code can be typed with or without the separators
            // shown in the hint label.
            string serverCodeText = StringHelper.DeHyphenate(this.serverCode.Text);
            if (this.ServerCodeValid(serverCodeText))
            {
                this.serverCode.BackColor = Color.LightGreen;
                // Clearing before adding keeps at most one target code, so repeated keystrokes
                // never build up stale entries.
                this.PortalProperties.TargetServerCodes.Clear();
                this.PortalProperties.TargetServerCodes.Add(serverCodeText);
            }
            else
            {
                // Yellow marks text that does not parse, and the emptied list makes
                // IsJoinExpertValid fail.
                this.serverCode.BackColor = Color.Yellow;
                this.PortalProperties.TargetServerCodes.Clear();
            }
            this.CheckButtonEnables();
        }


        /// <summary>
        /// Check whether the join expert is valid
        /// </summary>
        /// <returns>True if OK</returns>
        private bool IsJoinExpertValid()
        {
            bool valid = true;
            if (!this.IsBeginExpertValid())
            {
                valid = false;
            }

            // Count is tested first, so the short-circuit guarantees index 0 exists before it is
            // read.
            if (this.PortalProperties.TargetServerCodes.Count < 1
                || !this.ServerCodeValid(this.PortalProperties.TargetServerCodes[0]))
            {
                valid = false;
            }
            return valid;
        }


        /// <summary>
        /// Check whether the begin expert is valid
        /// </summary>
        /// <returns>True if OK</returns>
        private bool IsBeginExpertValid()
        {
            bool valid = true;
            // An empty LocalServerCode, as set after a tab change or a failed query, fails here.
            if (!this.ServerCodeValid(this.PortalProperties.LocalServerCode))
            {
                valid = false;
            }

            return valid;
        }


        /// <summary>
        /// Handler for 'Copy IP To Clipboard' on Join page
        /// </summary>
        private void copyClipboardJoin_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(this.currIPJoinLabel.Text);
        }


        /// <summary>
        /// Handler for 'Copy Code To Clipboard' on Join page
        /// </summary>
        private void copyCodeJoin_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(this.codeJoinLabel.Text);
        }


        /// <summary>
        /// Test validity of a server code
        /// </summary>
        /// <param name="code">The code</param>
        /// <returns>True if OK</returns>
        private bool ServerCodeValid(string code)
        {
            bool valid = false;
            System.Net.IPAddress ip = null;
            ushort port = 0;
            // The empty check runs before the parse; the parsed address and port are discarded,
            // because only whether parsing succeeds matters.
            if (!string.IsNullOrEmpty(code)
                && ConnectNumber.TryParseShort(code, ref ip, ref port))
            {
                valid = true;
            }
            return valid;
        }


        /// <summary>
        /// Display has changed tabs
        /// </summary>
        private void tabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Zap the server code
            this.PortalProperties.LocalServerCode = string.Empty;
            // Both codes are discarded so that codes gathered on one tab cannot enable Start on
            // another; the user must query or type again.
            this.PortalProperties.TargetServerCodes.Clear();
            this.CheckButtonEnables();
        }


        /// <summary>
        /// Enable the start button according to the validity of the selected tab
        /// </summary>
        private void CheckButtonEnables()
        {
            bool valid = false;
            // Only the two expert tabs can make the form valid; on the plain begin and join tabs,
            // Start always stays disabled.
            if (this.tabs.SelectedTab == this.joinExpertTab)
            {
                if (this.IsJoinExpertValid())
                {
                    valid = true;
                }
            }
            else if (this.tabs.SelectedTab == this.expertTab)
            {
                if (this.IsBeginExpertValid())
                {
                    valid = true;
                }
            }

            // The panel behind Start turns green exactly when the button is enabled, giving a
            // visible ready signal.
            if (valid)
            {
                this.greenStartIndicatorPanel.BackColor = Color.LightGreen;
                this.connectButton.Enabled = true;
            }
            else
            {
                this.greenStartIndicatorPanel.BackColor = Color.Transparent;
                this.connectButton.Enabled = false;
            }
        }

        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only when called through Dispose rather
            // than from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.tabs = new System.Windows.Forms.TabControl();
            this.beginTab = new System.Windows.Forms.TabPage();
            this.proceedLabel = new System.Windows.Forms.Label();
            this.pleaseWaitLabel = new System.Windows.Forms.Label();
            this.feedbackLabel = new System.Windows.Forms.Label();
            this.setupLineOperations = new System.Windows.Forms.Button();
            this.joinNormalTab = new System.Windows.Forms.TabPage();
            this.expertTab = new System.Windows.Forms.TabPage();
            this.label11 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.copyCode = new System.Windows.Forms.Button();
            this.serverPortBox = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.codeLabel = new System.Windows.Forms.Label();
            this.currIPLabel = new System.Windows.Forms.Label();
            this.copyClipboard = new System.Windows.Forms.Button();
            this.joinExpertTab = new System.Windows.Forms.TabPage();
            this.greenStartIndicatorPanel = new System.Windows.Forms.Panel();
            this.connectButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label14 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.serverCode = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.copyCodeJoin = new System.Windows.Forms.Button();
            this.serverPortJoinBox = new System.Windows.Forms.TextBox();
            this.button3 = new System.Windows.Forms.Button();
            this.codeJoinLabel = new System.Windows.Forms.Label();
            this.currIPJoinLabel = new System.Windows.Forms.Label();
            this.copyClipboardJoin = new System.Windows.Forms.Button();
            this.tabs.SuspendLayout();
            this.beginTab.SuspendLayout();
            this.expertTab.SuspendLayout();
            this.joinExpertTab.SuspendLayout();
            this.greenStartIndicatorPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabs
            // 
            this.tabs.Controls.Add(this.beginTab);
            this.tabs.Controls.Add(this.joinNormalTab);
            this.tabs.Controls.Add(this.expertTab);
            this.tabs.Controls.Add(this.joinExpertTab);
            this.tabs.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.tabs.Location = new System.Drawing.Point(12, 12);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(754, 500);
            this.tabs.TabIndex = 45;
            this.tabs.SelectedIndexChanged += new System.EventHandler(this.tabs_SelectedIndexChanged);
            // 
            // beginTab
            // 
            this.beginTab.Controls.Add(this.proceedLabel);
            this.beginTab.Controls.Add(this.pleaseWaitLabel);
            this.beginTab.Controls.Add(this.feedbackLabel);
            this.beginTab.Controls.Add(this.setupLineOperations);
            this.beginTab.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.beginTab.Location = new System.Drawing.Point(4, 22);
            this.beginTab.Name = "beginTab";
            this.beginTab.Padding = new System.Windows.Forms.Padding(3);
            this.beginTab.Size = new System.Drawing.Size(746, 474);
            this.beginTab.TabIndex = 0;
            this.beginTab.Text = "Begin Line Operations     ";
            this.beginTab.UseVisualStyleBackColor = true;
            // 
            // proceedLabel
            // 
            this.proceedLabel.AutoSize = true;
            this.proceedLabel.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold);
            this.proceedLabel.ForeColor = System.Drawing.Color.Green;
            this.proceedLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.proceedLabel.Location = new System.Drawing.Point(120, 160);
            this.proceedLabel.Name = "proceedLabel";
            this.proceedLabel.Size = new System.Drawing.Size(176, 23);
            this.proceedLabel.TabIndex = 4;
            this.proceedLabel.Text = "OK... Press \'Start\'";
            this.proceedLabel.Visible = false;
            // 
            // pleaseWaitLabel
            // 
            this.pleaseWaitLabel.AutoSize = true;
            this.pleaseWaitLabel.Font = new System.Drawing.Font("Tahoma", 12F);
            this.pleaseWaitLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pleaseWaitLabel.Location = new System.Drawing.Point(120, 132);
            this.pleaseWaitLabel.Name = "pleaseWaitLabel";
            this.pleaseWaitLabel.Size = new System.Drawing.Size(119, 19);
            this.pleaseWaitLabel.TabIndex = 3;
            this.pleaseWaitLabel.Text = "Please Wait . . .";
            this.pleaseWaitLabel.Visible = false;
            // 
            // feedbackLabel
            // 
            this.feedbackLabel.Font = new System.Drawing.Font("Tahoma", 12F);
            this.feedbackLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.feedbackLabel.Location = new System.Drawing.Point(16, 206);
            this.feedbackLabel.Name = "feedbackLabel";
            this.feedbackLabel.Size = new System.Drawing.Size(458, 67);
            this.feedbackLabel.TabIndex = 2;
            this.feedbackLabel.Text = "[Fill with feedback from central server]";
            this.feedbackLabel.Visible = false;
            // 
            // setupLineOperations
            // 
            this.setupLineOperations.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.setupLineOperations.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.setupLineOperations.Location = new System.Drawing.Point(118, 80);
            this.setupLineOperations.Name = "setupLineOperations";
            this.setupLineOperations.Size = new System.Drawing.Size(260, 49);
            this.setupLineOperations.TabIndex = 1;
            this.setupLineOperations.Text = "Setup Line Operations";
            this.setupLineOperations.UseVisualStyleBackColor = true;
            // 
            // joinNormalTab
            // 
            this.joinNormalTab.Location = new System.Drawing.Point(4, 22);
            this.joinNormalTab.Name = "joinNormalTab";
            this.joinNormalTab.Padding = new System.Windows.Forms.Padding(3);
            this.joinNormalTab.Size = new System.Drawing.Size(746, 474);
            this.joinNormalTab.TabIndex = 3;
            this.joinNormalTab.Text = "Join Line Operations";
            this.joinNormalTab.UseVisualStyleBackColor = true;
            // 
            // expertTab
            // 
            this.expertTab.Controls.Add(this.label11);
            this.expertTab.Controls.Add(this.label15);
            this.expertTab.Controls.Add(this.label5);
            this.expertTab.Controls.Add(this.copyCode);
            this.expertTab.Controls.Add(this.serverPortBox);
            this.expertTab.Controls.Add(this.button1);
            this.expertTab.Controls.Add(this.codeLabel);
            this.expertTab.Controls.Add(this.currIPLabel);
            this.expertTab.Controls.Add(this.copyClipboard);
            this.expertTab.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.expertTab.Location = new System.Drawing.Point(4, 22);
            this.expertTab.Name = "expertTab";
            this.expertTab.Padding = new System.Windows.Forms.Padding(3);
            this.expertTab.Size = new System.Drawing.Size(746, 474);
            this.expertTab.TabIndex = 2;
            this.expertTab.Text = "Begin (Expert)   ";
            this.expertTab.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.label11.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label11.Location = new System.Drawing.Point(33, 19);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(151, 19);
            this.label11.TabIndex = 43;
            this.label11.Text = "IP Address / Port";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.label15.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label15.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label15.Location = new System.Drawing.Point(33, 207);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(108, 19);
            this.label15.TabIndex = 42;
            this.label15.Text = "Server Code";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label5.Location = new System.Drawing.Point(58, 57);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(31, 16);
            this.label5.TabIndex = 16;
            this.label5.Text = "Port";
            // 
            // copyCode
            // 
            this.copyCode.Enabled = false;
            this.copyCode.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.copyCode.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.copyCode.Location = new System.Drawing.Point(61, 243);
            this.copyCode.Name = "copyCode";
            this.copyCode.Size = new System.Drawing.Size(141, 23);
            this.copyCode.TabIndex = 40;
            this.copyCode.Text = "Copy Code To Clipboard";
            this.copyCode.UseVisualStyleBackColor = true;
            this.copyCode.Click += new System.EventHandler(this.copyCode_Click);
            // 
            // serverPortBox
            // 
            this.serverPortBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.serverPortBox.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.serverPortBox.Location = new System.Drawing.Point(61, 75);
            this.serverPortBox.Name = "serverPortBox";
            this.serverPortBox.Size = new System.Drawing.Size(68, 23);
            this.serverPortBox.TabIndex = 3;
            this.serverPortBox.Text = "55386";
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.button1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button1.Location = new System.Drawing.Point(61, 121);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(141, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Query IP Address";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // codeLabel
            // 
            this.codeLabel.Font = new System.Drawing.Font("Tahoma", 14.25F);
            this.codeLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.codeLabel.Location = new System.Drawing.Point(239, 243);
            this.codeLabel.Name = "codeLabel";
            this.codeLabel.Size = new System.Drawing.Size(173, 23);
            this.codeLabel.TabIndex = 38;
            this.codeLabel.Text = "AB-CD-EF-GH-KL";
            // 
            // currIPLabel
            // 
            this.currIPLabel.AutoSize = true;
            this.currIPLabel.Font = new System.Drawing.Font("Tahoma", 14.25F);
            this.currIPLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.currIPLabel.Location = new System.Drawing.Point(239, 137);
            this.currIPLabel.Name = "currIPLabel";
            this.currIPLabel.Size = new System.Drawing.Size(148, 23);
            this.currIPLabel.TabIndex = 26;
            this.currIPLabel.Text = "255.255.255.255";
            // 
            // copyClipboard
            // 
            this.copyClipboard.Enabled = false;
            this.copyClipboard.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.copyClipboard.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.copyClipboard.Location = new System.Drawing.Point(61, 150);
            this.copyClipboard.Name = "copyClipboard";
            this.copyClipboard.Size = new System.Drawing.Size(141, 23);
            this.copyClipboard.TabIndex = 2;
            this.copyClipboard.Text = "Copy To Clipboard";
            this.copyClipboard.UseVisualStyleBackColor = true;
            this.copyClipboard.Click += new System.EventHandler(this.copyClipboard_Click);
            // 
            // joinExpertTab
            // 
            this.joinExpertTab.Controls.Add(this.label1);
            this.joinExpertTab.Controls.Add(this.label2);
            this.joinExpertTab.Controls.Add(this.label3);
            this.joinExpertTab.Controls.Add(this.copyCodeJoin);
            this.joinExpertTab.Controls.Add(this.serverPortJoinBox);
            this.joinExpertTab.Controls.Add(this.button3);
            this.joinExpertTab.Controls.Add(this.codeJoinLabel);
            this.joinExpertTab.Controls.Add(this.currIPJoinLabel);
            this.joinExpertTab.Controls.Add(this.copyClipboardJoin);
            this.joinExpertTab.Controls.Add(this.label14);
            this.joinExpertTab.Controls.Add(this.label12);
            this.joinExpertTab.Controls.Add(this.label13);
            this.joinExpertTab.Controls.Add(this.serverCode);
            this.joinExpertTab.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.joinExpertTab.Location = new System.Drawing.Point(4, 22);
            this.joinExpertTab.Name = "joinExpertTab";
            this.joinExpertTab.Padding = new System.Windows.Forms.Padding(3);
            this.joinExpertTab.Size = new System.Drawing.Size(746, 474);
            this.joinExpertTab.TabIndex = 1;
            this.joinExpertTab.Text = "Join (Expert)";
            this.joinExpertTab.UseVisualStyleBackColor = true;
            // 
            // greenStartIndicatorPanel
            // 
            this.greenStartIndicatorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.greenStartIndicatorPanel.BackColor = System.Drawing.Color.Transparent;
            this.greenStartIndicatorPanel.Controls.Add(this.connectButton);
            this.greenStartIndicatorPanel.Location = new System.Drawing.Point(644, 554);
            this.greenStartIndicatorPanel.Name = "greenStartIndicatorPanel";
            this.greenStartIndicatorPanel.Size = new System.Drawing.Size(121, 42);
            this.greenStartIndicatorPanel.TabIndex = 47;
            // 
            // connectButton
            // 
            this.connectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.connectButton.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold);
            this.connectButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.connectButton.Location = new System.Drawing.Point(8, 8);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(105, 28);
            this.connectButton.TabIndex = 9;
            this.connectButton.Text = "Start !";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.cancelButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cancelButton.Location = new System.Drawing.Point(536, 562);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(88, 28);
            this.cancelButton.TabIndex = 46;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold);
            this.label14.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label14.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label14.Location = new System.Drawing.Point(27, 343);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(152, 16);
            this.label14.TabIndex = 46;
            this.label14.Text = "I Want To Connect To:";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.BackColor = System.Drawing.Color.Transparent;
            this.label12.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.label12.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label12.Location = new System.Drawing.Point(142, 370);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(108, 16);
            this.label12.TabIndex = 45;
            this.label12.Text = "XX-XX-XX-XX-XX";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.label13.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label13.Location = new System.Drawing.Point(27, 370);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(79, 16);
            this.label13.TabIndex = 44;
            this.label13.Text = "Server Code";
            // 
            // serverCode
            // 
            this.serverCode.BackColor = System.Drawing.Color.Yellow;
            this.serverCode.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.serverCode.Location = new System.Drawing.Point(30, 389);
            this.serverCode.Name = "serverCode";
            this.serverCode.Size = new System.Drawing.Size(220, 23);
            this.serverCode.TabIndex = 43;
            this.serverCode.TextChanged += new System.EventHandler(this.serverCode_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(27, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(146, 16);
            this.label1.TabIndex = 55;
            this.label1.Text = "My IP Address / Port";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(27, 216);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 16);
            this.label2.TabIndex = 54;
            this.label2.Text = "Server Code";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(52, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(31, 16);
            this.label3.TabIndex = 50;
            this.label3.Text = "Port";
            // 
            // copyCodeJoin
            // 
            this.copyCodeJoin.Enabled = false;
            this.copyCodeJoin.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.copyCodeJoin.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.copyCodeJoin.Location = new System.Drawing.Point(55, 246);
            this.copyCodeJoin.Name = "copyCodeJoin";
            this.copyCodeJoin.Size = new System.Drawing.Size(141, 23);
            this.copyCodeJoin.TabIndex = 53;
            this.copyCodeJoin.Text = "Copy Code To Clipboard";
            this.copyCodeJoin.UseVisualStyleBackColor = true;
            this.copyCodeJoin.Click += new System.EventHandler(this.copyCodeJoin_Click);
            // 
            // serverPortJoinBox
            // 
            this.serverPortJoinBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.serverPortJoinBox.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.serverPortJoinBox.Location = new System.Drawing.Point(55, 78);
            this.serverPortJoinBox.Name = "serverPortJoinBox";
            this.serverPortJoinBox.Size = new System.Drawing.Size(68, 23);
            this.serverPortJoinBox.TabIndex = 49;
            this.serverPortJoinBox.Text = "55386";
            // 
            // button3
            // 
            this.button3.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.button3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button3.Location = new System.Drawing.Point(55, 124);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(141, 23);
            this.button3.TabIndex = 47;
            this.button3.Text = "Query IP Address";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // codeJoinLabel
            // 
            this.codeJoinLabel.Font = new System.Drawing.Font("Tahoma", 14.25F);
            this.codeJoinLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.codeJoinLabel.Location = new System.Drawing.Point(233, 246);
            this.codeJoinLabel.Name = "codeJoinLabel";
            this.codeJoinLabel.Size = new System.Drawing.Size(173, 23);
            this.codeJoinLabel.TabIndex = 52;
            this.codeJoinLabel.Text = "AB-CD-EF-GH-KL";
            // 
            // currIPJoinLabel
            // 
            this.currIPJoinLabel.AutoSize = true;
            this.currIPJoinLabel.Font = new System.Drawing.Font("Tahoma", 14.25F);
            this.currIPJoinLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.currIPJoinLabel.Location = new System.Drawing.Point(233, 140);
            this.currIPJoinLabel.Name = "currIPJoinLabel";
            this.currIPJoinLabel.Size = new System.Drawing.Size(148, 23);
            this.currIPJoinLabel.TabIndex = 51;
            this.currIPJoinLabel.Text = "255.255.255.255";
            // 
            // copyClipboardJoin
            // 
            this.copyClipboardJoin.Enabled = false;
            this.copyClipboardJoin.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.copyClipboardJoin.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.copyClipboardJoin.Location = new System.Drawing.Point(55, 153);
            this.copyClipboardJoin.Name = "copyClipboardJoin";
            this.copyClipboardJoin.Size = new System.Drawing.Size(141, 23);
            this.copyClipboardJoin.TabIndex = 48;
            this.copyClipboardJoin.Text = "Copy To Clipboard";
            this.copyClipboardJoin.UseVisualStyleBackColor = true;
            this.copyClipboardJoin.Click += new System.EventHandler(this.copyClipboardJoin_Click);
            // 
            // PortalConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(777, 608);
            this.Controls.Add(this.greenStartIndicatorPanel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.tabs);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PortalConfigForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.tabs.ResumeLayout(false);
            this.beginTab.ResumeLayout(false);
            this.beginTab.PerformLayout();
            this.expertTab.ResumeLayout(false);
            this.expertTab.PerformLayout();
            this.joinExpertTab.ResumeLayout(false);
            this.joinExpertTab.PerformLayout();
            this.greenStartIndicatorPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// These fields are assigned in InitializeComponent; Configure and the handlers rely on the
        /// four TabPage fields to match the pages held by the tabs control.
        /// </summary>
        private System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.TabPage beginTab;
        private System.Windows.Forms.Label proceedLabel;
        private System.Windows.Forms.Label pleaseWaitLabel;
        private System.Windows.Forms.Label feedbackLabel;
        private System.Windows.Forms.Button setupLineOperations;
        private System.Windows.Forms.TabPage joinExpertTab;
        private System.Windows.Forms.TabPage expertTab;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button copyCode;
        private System.Windows.Forms.TextBox serverPortBox;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label codeLabel;
        private System.Windows.Forms.Label currIPLabel;
        private System.Windows.Forms.Button copyClipboard;
        private System.Windows.Forms.Panel greenStartIndicatorPanel;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TabPage joinNormalTab;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox serverCode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button copyCodeJoin;
        private System.Windows.Forms.TextBox serverPortJoinBox;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Label codeJoinLabel;
        private System.Windows.Forms.Label currIPJoinLabel;
        private System.Windows.Forms.Button copyClipboardJoin;

        /// <summary>
        /// Enumeration of the different types of configure
        /// </summary>
        public enum ConfigType
        {
            /// <summary>
            /// Initiate form with begin facilities only
            /// </summary>
            Initiate,
            /// <summary>
            /// Initiate form with join facilities only
            /// </summary>
            Join
        }
    }

}
