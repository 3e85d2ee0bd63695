/*
 * Collects the settings for hosting a multiplayer server and hands them back to the caller through
 * public properties once the dialog closes with OK. Each of the three tabs has its own way of
 * producing a server code from an IP address and the port: a web query plus a central-server
 * handshake, the single local IPv4 address, or an IP the user looks up by hand. Every path that
 * succeeds stores the code in ServerCode, turns the panel around the connect button green and
 * enables that button. Switching tabs runs all three Init methods, which discard any code already
 * made and disable connect again, so a code never carries over between tabs.
 */
using System;

using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using System.Net;

using Common;
using Common.Helpers;
using Common.Multiplayer;
using Common.Multiplayer.Forms;

using Signals_Basic.Properties;

namespace Signals_Basic.Forms
{
    public class MPServerForm : Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Designer container; Dispose releases it together with the form.
        /// </summary>
        private IContainer components;
        private Label label4;
        private TextBox serverPasswordBox;
        private Label label5;
        private Label label1;
        private Button cancelButton;
        private Button connectButton;
        private Label label2;
        private TextBox userNameBox;
        private Label label3;
        private Label label6;
        private NumericUpDown maxPlayersUpDown;
        private Label currIPLabel;
        private Button button1;
        private Button copyClipboard;
        private Label label9;
        private Label label7;
        private CheckBox chattingCheck;
        private CheckBox chatPopUpCheck;
        private TextBox serverPortBox;
        private TextBox serverNameBox;
        private Label label13;
        private Label codeLabel;
        private Button copyCode;
        private Label label15;
        private TabControl tabs;
        private TabPage centralTab;
        private TabPage localTab;
        private TabPage expertTab;
        private Label feedbackLabel;
        private Button setupDispatcherCentral;
        private Label label8;
        private Button localCopyButton;
        private Label localcodeLabel;
        private Button setupLocalButton;
        private Panel greenStartIndicatorPanel;
        private Label label12;
        private Label pleaseWaitLabel;
        private Label label11;
        private Label localErrorLabel;
        private Label proceedLabel;
        private CheckBox certifiedCheck;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, and ApplyResources supplies most of their text and layout. The port
        /// box, code label and IP lookup controls sit on the expert tab, while connectButton sits
        /// inside greenStartIndicatorPanel, whose back colour serves as the ready indicator. The
        /// player count spinner is capped at 16.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MPServerForm));
            this.label4 = new Label();
            this.serverPasswordBox = new TextBox();
            this.label5 = new Label();
            this.label1 = new Label();
            this.cancelButton = new Button();
            this.connectButton = new Button();
            this.label2 = new Label();
            this.userNameBox = new TextBox();
            this.label3 = new Label();
            this.copyClipboard = new Button();
            this.currIPLabel = new Label();
            this.button1 = new Button();
            this.label6 = new Label();
            this.maxPlayersUpDown = new NumericUpDown();
            this.label9 = new Label();
            this.label7 = new Label();
            this.chattingCheck = new CheckBox();
            this.chatPopUpCheck = new CheckBox();
            this.serverPortBox = new TextBox();
            this.serverNameBox = new TextBox();
            this.label13 = new Label();
            this.codeLabel = new Label();
            this.copyCode = new Button();
            this.label15 = new Label();
            this.tabs = new TabControl();
            this.centralTab = new TabPage();
            this.certifiedCheck = new CheckBox();
            this.proceedLabel = new Label();
            this.pleaseWaitLabel = new Label();
            this.feedbackLabel = new Label();
            this.setupDispatcherCentral = new Button();
            this.localTab = new TabPage();
            this.localErrorLabel = new Label();
            this.label8 = new Label();
            this.localCopyButton = new Button();
            this.localcodeLabel = new Label();
            this.setupLocalButton = new Button();
            this.expertTab = new TabPage();
            this.label11 = new Label();
            this.greenStartIndicatorPanel = new Panel();
            this.label12 = new Label();
            ((ISupportInitialize)(this.maxPlayersUpDown)).BeginInit();
            this.tabs.SuspendLayout();
            this.centralTab.SuspendLayout();
            this.localTab.SuspendLayout();
            this.expertTab.SuspendLayout();
            this.greenStartIndicatorPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // serverPasswordBox
            // 
            this.serverPasswordBox.AccessibleDescription = null;
            this.serverPasswordBox.AccessibleName = null;
            resources.ApplyResources(this.serverPasswordBox, "serverPasswordBox");
            this.serverPasswordBox.BackgroundImage = null;
            this.serverPasswordBox.Name = "serverPasswordBox";
            // 
            // label5
            // 
            this.label5.AccessibleDescription = null;
            this.label5.AccessibleName = null;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = SystemColors.ControlDark;
            this.label1.Name = "label1";
            this.label1.Click += new EventHandler(this.label1_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.AccessibleDescription = null;
            this.cancelButton.AccessibleName = null;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.BackgroundImage = null;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // connectButton
            // 
            this.connectButton.AccessibleDescription = null;
            this.connectButton.AccessibleName = null;
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.BackgroundImage = null;
            this.connectButton.Name = "connectButton";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new EventHandler(this.connectButton_Click);
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // userNameBox
            // 
            this.userNameBox.AccessibleDescription = null;
            this.userNameBox.AccessibleName = null;
            resources.ApplyResources(this.userNameBox, "userNameBox");
            this.userNameBox.BackgroundImage = null;
            this.userNameBox.Name = "userNameBox";
            this.userNameBox.TextChanged += new EventHandler(this.userNameBox_TextChanged);
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = SystemColors.ControlDark;
            this.label3.Name = "label3";
            // 
            // copyClipboard
            // 
            this.copyClipboard.AccessibleDescription = null;
            this.copyClipboard.AccessibleName = null;
            resources.ApplyResources(this.copyClipboard, "copyClipboard");
            this.copyClipboard.BackgroundImage = null;
            this.copyClipboard.Name = "copyClipboard";
            this.copyClipboard.UseVisualStyleBackColor = true;
            this.copyClipboard.Click += new EventHandler(this.copyClipboard_Click);
            // 
            // currIPLabel
            // 
            this.currIPLabel.AccessibleDescription = null;
            this.currIPLabel.AccessibleName = null;
            resources.ApplyResources(this.currIPLabel, "currIPLabel");
            this.currIPLabel.Name = "currIPLabel";
            // 
            // button1
            // 
            this.button1.AccessibleDescription = null;
            this.button1.AccessibleName = null;
            resources.ApplyResources(this.button1, "button1");
            this.button1.BackgroundImage = null;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // label6
            // 
            this.label6.AccessibleDescription = null;
            this.label6.AccessibleName = null;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // maxPlayersUpDown
            // 
            this.maxPlayersUpDown.AccessibleDescription = null;
            this.maxPlayersUpDown.AccessibleName = null;
            resources.ApplyResources(this.maxPlayersUpDown, "maxPlayersUpDown");
            this.maxPlayersUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.maxPlayersUpDown.Name = "maxPlayersUpDown";
            // 
            // label9
            // 
            this.label9.AccessibleDescription = null;
            this.label9.AccessibleName = null;
            resources.ApplyResources(this.label9, "label9");
            this.label9.ForeColor = SystemColors.HotTrack;
            this.label9.Name = "label9";
            // 
            // label7
            // 
            this.label7.AccessibleDescription = null;
            this.label7.AccessibleName = null;
            resources.ApplyResources(this.label7, "label7");
            this.label7.ForeColor = SystemColors.HotTrack;
            this.label7.Name = "label7";
            // 
            // chattingCheck
            // 
            this.chattingCheck.AccessibleDescription = null;
            this.chattingCheck.AccessibleName = null;
            resources.ApplyResources(this.chattingCheck, "chattingCheck");
            this.chattingCheck.BackgroundImage = null;
            this.chattingCheck.Name = "chattingCheck";
            this.chattingCheck.UseVisualStyleBackColor = true;
            // 
            // chatPopUpCheck
            // 
            this.chatPopUpCheck.AccessibleDescription = null;
            this.chatPopUpCheck.AccessibleName = null;
            resources.ApplyResources(this.chatPopUpCheck, "chatPopUpCheck");
            this.chatPopUpCheck.BackgroundImage = null;
            this.chatPopUpCheck.Name = "chatPopUpCheck";
            this.chatPopUpCheck.UseVisualStyleBackColor = true;
            // 
            // serverPortBox
            // 
            this.serverPortBox.AccessibleDescription = null;
            this.serverPortBox.AccessibleName = null;
            resources.ApplyResources(this.serverPortBox, "serverPortBox");
            this.serverPortBox.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.serverPortBox.BackgroundImage = null;
            this.serverPortBox.Name = "serverPortBox";
            this.serverPortBox.TextChanged += new EventHandler(this.serverPortBox_TextChanged);
            // 
            // serverNameBox
            // 
            this.serverNameBox.AccessibleDescription = null;
            this.serverNameBox.AccessibleName = null;
            resources.ApplyResources(this.serverNameBox, "serverNameBox");
            this.serverNameBox.BackgroundImage = null;
            this.serverNameBox.Name = "serverNameBox";
            this.serverNameBox.TextChanged += new EventHandler(this.serverNameBox_TextChanged);
            // 
            // label13
            // 
            this.label13.AccessibleDescription = null;
            this.label13.AccessibleName = null;
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // codeLabel
            // 
            this.codeLabel.AccessibleDescription = null;
            this.codeLabel.AccessibleName = null;
            resources.ApplyResources(this.codeLabel, "codeLabel");
            this.codeLabel.Name = "codeLabel";
            this.codeLabel.TextChanged += new EventHandler(this.codeLabel_TextChanged);
            // 
            // copyCode
            // 
            this.copyCode.AccessibleDescription = null;
            this.copyCode.AccessibleName = null;
            resources.ApplyResources(this.copyCode, "copyCode");
            this.copyCode.BackgroundImage = null;
            this.copyCode.Name = "copyCode";
            this.copyCode.UseVisualStyleBackColor = true;
            this.copyCode.Click += new EventHandler(this.copyCode_Click);
            // 
            // label15
            // 
            this.label15.AccessibleDescription = null;
            this.label15.AccessibleName = null;
            resources.ApplyResources(this.label15, "label15");
            this.label15.ForeColor = SystemColors.HotTrack;
            this.label15.Name = "label15";
            // 
            // tabs
            // 
            this.tabs.AccessibleDescription = null;
            this.tabs.AccessibleName = null;
            resources.ApplyResources(this.tabs, "tabs");
            this.tabs.BackgroundImage = null;
            this.tabs.Controls.Add(this.centralTab);
            this.tabs.Controls.Add(this.localTab);
            this.tabs.Controls.Add(this.expertTab);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.SelectedIndexChanged += new EventHandler(this.tabs_SelectedIndexChanged);
            // 
            // centralTab
            // 
            this.centralTab.AccessibleDescription = null;
            this.centralTab.AccessibleName = null;
            resources.ApplyResources(this.centralTab, "centralTab");
            this.centralTab.BackgroundImage = null;
            this.centralTab.Controls.Add(this.certifiedCheck);
            this.centralTab.Controls.Add(this.proceedLabel);
            this.centralTab.Controls.Add(this.pleaseWaitLabel);
            this.centralTab.Controls.Add(this.feedbackLabel);
            this.centralTab.Controls.Add(this.setupDispatcherCentral);
            this.centralTab.Name = "centralTab";
            this.centralTab.UseVisualStyleBackColor = true;
            // 
            // certifiedCheck
            // 
            this.certifiedCheck.AccessibleDescription = null;
            this.certifiedCheck.AccessibleName = null;
            resources.ApplyResources(this.certifiedCheck, "certifiedCheck");
            this.certifiedCheck.BackgroundImage = null;
            this.certifiedCheck.Name = "certifiedCheck";
            this.certifiedCheck.UseVisualStyleBackColor = true;
            // 
            // proceedLabel
            // 
            this.proceedLabel.AccessibleDescription = null;
            this.proceedLabel.AccessibleName = null;
            resources.ApplyResources(this.proceedLabel, "proceedLabel");
            this.proceedLabel.ForeColor = Color.Green;
            this.proceedLabel.Name = "proceedLabel";
            // 
            // pleaseWaitLabel
            // 
            this.pleaseWaitLabel.AccessibleDescription = null;
            this.pleaseWaitLabel.AccessibleName = null;
            resources.ApplyResources(this.pleaseWaitLabel, "pleaseWaitLabel");
            this.pleaseWaitLabel.Name = "pleaseWaitLabel";
            // 
            // feedbackLabel
            // 
            this.feedbackLabel.AccessibleDescription = null;
            this.feedbackLabel.AccessibleName = null;
            resources.ApplyResources(this.feedbackLabel, "feedbackLabel");
            this.feedbackLabel.Name = "feedbackLabel";
            // 
            // setupDispatcherCentral
            // 
            this.setupDispatcherCentral.AccessibleDescription = null;
            this.setupDispatcherCentral.AccessibleName = null;
            resources.ApplyResources(this.setupDispatcherCentral, "setupDispatcherCentral");
            this.setupDispatcherCentral.BackgroundImage = null;
            this.setupDispatcherCentral.Name = "setupDispatcherCentral";
            this.setupDispatcherCentral.UseVisualStyleBackColor = true;
            this.setupDispatcherCentral.Click += new EventHandler(this.setupDispatcherCentral_Click);
            // 
            // localTab
            // 
            this.localTab.AccessibleDescription = null;
            this.localTab.AccessibleName = null;
            resources.ApplyResources(this.localTab, "localTab");
            this.localTab.BackgroundImage = null;
            this.localTab.Controls.Add(this.localErrorLabel);
            this.localTab.Controls.Add(this.label8);
            this.localTab.Controls.Add(this.localCopyButton);
            this.localTab.Controls.Add(this.localcodeLabel);
            this.localTab.Controls.Add(this.setupLocalButton);
            this.localTab.Name = "localTab";
            this.localTab.UseVisualStyleBackColor = true;
            // 
            // localErrorLabel
            // 
            this.localErrorLabel.AccessibleDescription = null;
            this.localErrorLabel.AccessibleName = null;
            resources.ApplyResources(this.localErrorLabel, "localErrorLabel");
            this.localErrorLabel.Name = "localErrorLabel";
            // 
            // label8
            // 
            this.label8.AccessibleDescription = null;
            this.label8.AccessibleName = null;
            resources.ApplyResources(this.label8, "label8");
            this.label8.ForeColor = SystemColors.HotTrack;
            this.label8.Name = "label8";
            // 
            // localCopyButton
            // 
            this.localCopyButton.AccessibleDescription = null;
            this.localCopyButton.AccessibleName = null;
            resources.ApplyResources(this.localCopyButton, "localCopyButton");
            this.localCopyButton.BackgroundImage = null;
            this.localCopyButton.Name = "localCopyButton";
            this.localCopyButton.UseVisualStyleBackColor = true;
            this.localCopyButton.Click += new EventHandler(this.localCopyButton_Click);
            // 
            // localcodeLabel
            // 
            this.localcodeLabel.AccessibleDescription = null;
            this.localcodeLabel.AccessibleName = null;
            resources.ApplyResources(this.localcodeLabel, "localcodeLabel");
            this.localcodeLabel.Name = "localcodeLabel";
            // 
            // setupLocalButton
            // 
            this.setupLocalButton.AccessibleDescription = null;
            this.setupLocalButton.AccessibleName = null;
            resources.ApplyResources(this.setupLocalButton, "setupLocalButton");
            this.setupLocalButton.BackgroundImage = null;
            this.setupLocalButton.Name = "setupLocalButton";
            this.setupLocalButton.UseVisualStyleBackColor = true;
            this.setupLocalButton.Click += new EventHandler(this.setupLocalButton_Click);
            // 
            // expertTab
            // 
            this.expertTab.AccessibleDescription = null;
            this.expertTab.AccessibleName = null;
            resources.ApplyResources(this.expertTab, "expertTab");
            this.expertTab.BackgroundImage = null;
            this.expertTab.Controls.Add(this.label11);
            this.expertTab.Controls.Add(this.label15);
            this.expertTab.Controls.Add(this.label5);
            this.expertTab.Controls.Add(this.copyCode);
            this.expertTab.Controls.Add(this.serverPortBox);
            this.expertTab.Controls.Add(this.button1);
            this.expertTab.Controls.Add(this.codeLabel);
            this.expertTab.Controls.Add(this.currIPLabel);
            this.expertTab.Controls.Add(this.copyClipboard);
            this.expertTab.Name = "expertTab";
            this.expertTab.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            this.label11.AccessibleDescription = null;
            this.label11.AccessibleName = null;
            resources.ApplyResources(this.label11, "label11");
            this.label11.ForeColor = SystemColors.HotTrack;
            this.label11.Name = "label11";
            // 
            // greenStartIndicatorPanel
            // 
            this.greenStartIndicatorPanel.AccessibleDescription = null;
            this.greenStartIndicatorPanel.AccessibleName = null;
            resources.ApplyResources(this.greenStartIndicatorPanel, "greenStartIndicatorPanel");
            this.greenStartIndicatorPanel.BackColor = Color.Transparent;
            this.greenStartIndicatorPanel.BackgroundImage = null;
            this.greenStartIndicatorPanel.Controls.Add(this.connectButton);
            this.greenStartIndicatorPanel.Font = null;
            this.greenStartIndicatorPanel.Name = "greenStartIndicatorPanel";
            // 
            // label12
            // 
            this.label12.AccessibleDescription = null;
            this.label12.AccessibleName = null;
            resources.ApplyResources(this.label12, "label12");
            this.label12.ForeColor = SystemColors.ControlDark;
            this.label12.Name = "label12";
            // 
            // MPServerForm
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.label12);
            this.Controls.Add(this.greenStartIndicatorPanel);
            this.Controls.Add(this.serverNameBox);
            this.Controls.Add(this.tabs);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.userNameBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.serverPasswordBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.chattingCheck);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.maxPlayersUpDown);
            this.Controls.Add(this.chatPopUpCheck);
            this.Controls.Add(this.label6);
            this.Font = null;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MPServerForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)(this.maxPlayersUpDown)).EndInit();
            this.tabs.ResumeLayout(false);
            this.centralTab.ResumeLayout(false);
            this.centralTab.PerformLayout();
            this.localTab.ResumeLayout(false);
            this.localTab.PerformLayout();
            this.expertTab.ResumeLayout(false);
            this.expertTab.PerformLayout();
            this.greenStartIndicatorPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Results the caller reads once ShowDialog returns OK. connectButton_Click copies most of
        /// them from the controls, but Port is only updated by the constructor and by
        /// serverPortBox_TextChanged when the port text is valid.
        /// </summary>
        public int MaxClients { get; set; }
        public bool Compression { get; set; }
        public bool Chatting { get; set; }
        public bool ChattingPopUp { get; set; }
        public string Password { get; set; }
        public ushort Port { get; set; }
        public string Username { get; set; }
        public string ServerCode { get; set; }
        public string ServerName { get; set; }

        /// <summary>
        /// Set to true only when connecting from the first (central) tab; RunAsCertified also needs
        /// certifiedCheck to be ticked.
        /// </summary>
        public bool PublishToCentral { get; set; }
        public bool RunAsCertified { get; set; }

        #endregion

        /// <summary>
        /// Port history loaded from settings; it feeds the port box suggestions and is written back
        /// on connect.
        /// </summary>
        private RecentText recentPorts;

        /// <summary>
        /// IP address returned by the first web query, kept until the central server answers "OK"
        /// so the code can be built from it.
        /// </summary>
        private string RecentIPAddressFound = "";

        /// <summary>
        /// Fills the controls from the given values and falls back to defaults where a value is
        /// empty. The WebClient must exist before InitCentral and before any click on
        /// setupDispatcherCentral, because both the handler and the completion callback use it.
        /// </summary>
        public MPServerForm(string username,string servername, ushort port,string password, int maxClients, bool compression, bool chatting, bool chattingPopUp, bool isCertified)
        {
            InitializeComponent();

            recentPorts = new RecentText(Settings.Default.RecentPorts);

            // The certified option is only offered when the caller says the user is certified.
            if (isCertified)
            {
                certifiedCheck.Visible = true;
            }
            else
            {
                certifiedCheck.Visible = false;
            }

            if (string.IsNullOrEmpty(username))
            {
                userNameBox.Text = GetDefaultName();
            }
            else
            {
                // A supplied username is still cleaned, so characters it would reject never reach
                // the box.
                userNameBox.Text = CleanName(username);
            }

            if (string.IsNullOrEmpty(servername))
            {
                serverNameBox.Text = "SERVER_" + GetDefaultName();
            }
            else
            {
                serverNameBox.Text = servername;
            }

            if (string.IsNullOrEmpty(password))
            {
                serverPasswordBox.Text = string.Empty;
            }
            else
            {
                serverPasswordBox.Text = password;
            }

            if (chatting)
            {
                chattingCheck.Checked = true;
            }

            if (chattingPopUp)
            {
                chatPopUpCheck.Checked = true;
            }

            // An out-of-range maxClients is ignored and the spinner keeps its designer value, so
            // setting Value cannot throw.
            if (maxClients >= (int)maxPlayersUpDown.Minimum && maxClients <= (int)maxPlayersUpDown.Maximum)
            {
                maxPlayersUpDown.Value = maxClients;
            }

            // Port is assigned before InitExpert, which writes it into the port box.
            Port = port;

            AutoCompleteStringCollection portSuggestions = new AutoCompleteStringCollection();
            // Previously used ports become the autocomplete list for the port box.
            portSuggestions.AddRange(recentPorts.Text.ToArray<string>());
            this.serverPortBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.serverPortBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.serverPortBox.AutoCompleteCustomSource = portSuggestions;

            client = new WebClient();
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);

            // All three tabs start out reset, which leaves connect disabled and ServerCode null.
            InitExpert();
            InitLocal();
            InitCentral();
        }

        /// <summary>
        /// Resets the expert tab. Writing the port box raises serverPortBox_TextChanged, so
        /// ServerCode is cleared again at the end to undo anything that handler built.
        /// </summary>
        private void InitExpert()
        {
            serverPortBox.Text = Port.ToString();
            currIPLabel.Text = string.Empty;
            codeLabel.Text = string.Empty;
            currIPLabel.Visible = false;
            codeLabel.Visible = false;
            copyCode.Enabled = false;
            copyClipboard.Enabled = false;

            connectButton.Enabled = false;
            greenStartIndicatorPanel.BackColor = Color.Transparent;
            ServerCode = null;
        }

        private void copyCode_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(this.codeLabel.Text);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private string FormattedServerCode { get; set; }

        private ushort CurrentPort { get; set; }

        /// <summary>
        /// Copies the control values into the result properties, adds the current port to the
        /// recent list and stored settings, then closes with OK.
        /// </summary>
        private void connectButton_Click(object sender, EventArgs e)
        {
            if (tabs.SelectedIndex == 0)
            {
                PublishToCentral = true;

                if (certifiedCheck.Checked)
                {
                    RunAsCertified = true;
                }
            }

            MaxClients = (int)maxPlayersUpDown.Value;
            ServerName = serverNameBox.Text;
            Chatting = chattingCheck.Checked;
            ChattingPopUp = chatPopUpCheck.Checked;
            Password = serverPasswordBox.Text;
            Username = userNameBox.Text;

            recentPorts.Add(Port.ToString());
            Settings.Default.RecentPorts = recentPorts.AsSerialized();

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        #region Network IP Query

        /// <summary>
        /// Opens the IP help dialog centred over this form. On OK it shows the IP and tries to
        /// build a code from that IP and the current port text; connect is enabled only if the code
        /// is built.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // The current icon in use....
            Icon _icon = null;

            // Determine the route connected to reminds us which route is being played (which implies the icon!)
            _icon = ResourcesBraunschweig.braunschweig;

            // Disposed when the block ends, after its IPAddress has been read.
            using (IPHelpForm ipFormerease = new IPHelpForm(_icon, Settings.Default.WANQueryURL))
            {
                ipFormerease.Location = new Point((this.Width - ipFormerease.Width) / 2 + this.Left, (this.Height - ipFormerease.Height) / 2 + this.Top);

                if (ipFormerease.ShowDialog() == DialogResult.OK)
                {
                    currIPLabel.Text = ipFormerease.IPAddress;
                    currIPLabel.Visible = true;
                    copyClipboard.Enabled = true;

                    string code = "";
                    if (TryGenerateServerCode(ipFormerease.IPAddress, serverPortBox.Text, out code))
                    {
                        // ServerCode keeps the code without hyphens, while the label shows the
                        // hyphenated form.
                        ServerCode = code.DeHyphenate();
                        codeLabel.Text = code;
                        codeLabel.Visible = true;
                        copyCode.Enabled = true;

                        greenStartIndicatorPanel.BackColor = Color.LightGreen;
                        connectButton.Enabled = true;
                    }
                    else
                    {
                        ServerCode = string.Empty;
                        codeLabel.Text = string.Empty;
                        codeLabel.Visible = false;
                        copyCode.Enabled = false;

                        greenStartIndicatorPanel.BackColor = Color.Transparent;
                        connectButton.Enabled = false;

                    }
                }
            }
        }

        private void copyClipboard_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(this.currIPLabel.Text);
        }

        private void groupBox2_Enter(object sender, EventArgs e)
        {

        }

        #endregion

        #region User/Server/Port Input Validation

        /// <summary>
        /// All username cleaning goes through SanitizeUsername.
        /// </summary>
        private static string CleanName(string toClean)
        {
            return toClean.SanitizeUsername();
        }

        /// <summary>
        /// Uses the registered name when there is one, otherwise the Windows account name with any
        /// domain prefix removed, so "DOMAIN\alice" becomes "alice". The result is cleaned either
        /// way.
        /// </summary>
        private static string GetDefaultName()
        {
            string _res = "";
            if (!string.IsNullOrEmpty(Main.RegisteredName))
            {
                _res = Main.RegisteredName;
            }
            else
            {
                System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                if (identity.Name.IndexOf("\\") >= 0)
                {
                    _res = identity.Name.Substring(identity.Name.IndexOf("\\") + 1);
                }
                else
                {
                    _res = identity.Name;
                }
            }

            // Fix up name if needed
            _res = CleanName(_res);
            return _res;
        }

        /// <summary>
        /// Cleans the text as the user types and keeps the caret in place.
        /// </summary>
        private void userNameBox_TextChanged(object sender, EventArgs e)
        {
            // Only allow allowable characters in user names.
            int origCaret = userNameBox.SelectionStart;
            // The handler is unsubscribed while Text is set, so the assignment does not call this
            // handler again and recurse.
            userNameBox.TextChanged -= userNameBox_TextChanged;
            userNameBox.Text = CleanName(userNameBox.Text);
            // When cleaning shortens the text past the caret, the caret goes to the end instead.
            // For example, a caret at 7 with a cleaned length of 5 ends up at 5.
            if (origCaret <= userNameBox.Text.Length)
            {
                userNameBox.SelectionStart = origCaret;
            }
            else
            {
                userNameBox.SelectionStart = userNameBox.Text.Length;
            }
            userNameBox.TextChanged += userNameBox_TextChanged;

            CheckEnables();
        }

        /// <summary>
        /// Accepts only a whole number from 1024 to 65535. "8080" passes; "80" fails the range
        /// check, and "70000" fails ushort.TryParse.
        /// </summary>
        private static bool ValidPort(string port)
        {
            bool _res = false;

            ushort _port = 0;
            if (!string.IsNullOrEmpty(port) && ushort.TryParse(port, out _port) && (_port >= 1024) && (_port <= 65535))
            {
                _res = true;
            }
            return _res;
        }

        /// <summary>
        /// Connect is enabled only when AllValid holds. This check also covers ServerCode, so it
        /// can never enable connect before a code exists.
        /// </summary>
        private void CheckEnables()
        {
            if (AllValid())
            {
                connectButton.Enabled = true;
            }
            else
            {
                connectButton.Enabled = false;
            }
        }

        /// <summary>
        /// Checks every condition instead of stopping at the first failure; each failure just sets
        /// the result to false.
        /// </summary>
        private bool AllValid()
        {
            bool _res = true;

            if (string.IsNullOrEmpty(userNameBox.Text))
            {
                _res = false;
            }

            if (string.IsNullOrEmpty(serverNameBox.Text))
            {
                _res = false;
            }

            if (!ValidPort(serverPortBox.Text))
            {
                _res = false;
            }

            if (string.IsNullOrEmpty(ServerCode))
            {
                _res = false;
            }

            return _res;
        }

        private void serverNameBox_TextChanged(object sender, EventArgs e)
        {
            CheckEnables();
        }

        /// <summary>
        /// The code is rebuilt on every port edit from the IP shown on the expert tab, so it always
        /// matches the port text. Port itself only changes when the text is a valid port, so
        /// invalid input leaves the last good value.
        /// </summary>
        private void serverPortBox_TextChanged(object sender, EventArgs e)
        {
            string code = "";
            if (TryGenerateServerCode(currIPLabel.Text, serverPortBox.Text, out code))
            {
                ServerCode = code.DeHyphenate();
                codeLabel.Text = code;
                codeLabel.Visible = true;
                copyCode.Enabled = true;
            }
            else
            {
                ServerCode = string.Empty;
                codeLabel.Text = string.Empty;
                codeLabel.Visible = false;
                copyCode.Enabled = false;
            }

            if (ValidPort(serverPortBox.Text))
            {
                Port = ushort.Parse(serverPortBox.Text);
            }

            CheckEnables();
        }

        private void codeLabel_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a code only when the port passes ValidPort and the address passes IsValidIP. The
        /// output is hyphenated in groups of 2 for display; on failure code is null and the result
        /// is false.
        /// </summary>
        private bool TryGenerateServerCode(string ipaddr, string portText, out string code)
        {
            bool _result = false;

            if (ValidPort(portText) && ipaddr.IsValidIP())
            {
                code = ConnectNumber.CreateShort(IPAddress.Parse(ipaddr), ushort.Parse(portText)).Hyphenate(2);
                _result = true;
            }
            else
            {
                code = null;
            }
            return _result;
        }

        /// <summary>
        /// A code is valid only if it is non-empty and ConnectNumber.IsValidShort accepts its
        /// unhyphenated form.
        /// </summary>
        private static bool ServerCodeIsValid(string code)
        {
            bool _result = true;

            if (string.IsNullOrEmpty(code))
            {
                _result = false;
            }

            if (!ConnectNumber.IsValidShort(code.DeHyphenate()))
            {
                _result = false;
            }

            return _result;
        }
        #endregion

        /// <summary>
        /// Any tab change resets every tab. InitLocal runs last, so ServerCode ends up null and
        /// connect ends up disabled.
        /// </summary>
        private void tabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            InitCentral();
            InitExpert();
            InitLocal();
        }

        private void localCopyButton_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(this.localcodeLabel.Text);
        }

        /// <summary>
        /// Resets the central tab, including the IP from the first query and the certified tick, so
        /// a later handshake cannot reuse an old address.
        /// </summary>
        private void InitCentral()
        {
            pleaseWaitLabel.Visible = false;
            feedbackLabel.Visible = false;
            feedbackLabel.Text = "";
            setupDispatcherCentral.Enabled = true;
            proceedLabel.Visible = false;
            connectButton.Enabled = false;
            RecentIPAddressFound = "";

            certifiedCheck.Checked = false;

            greenStartIndicatorPanel.BackColor = Color.Transparent;
            ServerCode = null;
        }

        /// <summary>
        /// Starts the two-step central setup. A WebClient runs one request at a time, so clicks
        /// made while it is busy are ignored.
        /// </summary>
        private void setupDispatcherCentral_Click(object sender, EventArgs e)
        {
            if (client.IsBusy)
            {
                // Do Nothing
            }
            else
            {
                setupDispatcherCentral.Enabled = false;
                pleaseWaitLabel.Visible = true;
                feedbackLabel.Visible = false;

                connectButton.Enabled = false;
                greenStartIndicatorPanel.BackColor = Color.Transparent;
                proceedLabel.Visible = false;

                // This first request is expected to return the public IP as plain text;
                // client_DownloadStringCompleted handles the reply.
                client.DownloadStringAsync(new Uri(Settings.Default.WANQueryURL));
            }
        }

        WebClient client;

        /// <summary>
        /// Handles both requests in the central setup. Errors, cancellation and empty replies are
        /// shown in feedbackLabel. The reply is tested as an IP before it is compared with "OK": an
        /// IP reply is stored and starts the hello request to the central server, and an "OK" reply
        /// then builds the code from the stored IP and Port.
        /// </summary>
        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Runs on every completion, including between the two requests.
            setupDispatcherCentral.Enabled = true;

            if (e.Error != null)
            {
                feedbackLabel.Text = "Error: " + e.Error.Message;
                pleaseWaitLabel.Visible = false;
                feedbackLabel.Visible = true;
            }
            else if (e.Cancelled == true)
            {
                feedbackLabel.Text = "IP Query Cancelled!";
                this.pleaseWaitLabel.Visible = false;
                feedbackLabel.Visible = true;
            }
            else if (string.IsNullOrEmpty(e.Result))
            {
                feedbackLabel.Text = "Empty Server Response!";
                pleaseWaitLabel.Visible = false;
                feedbackLabel.Visible = true;
            }
            else if (e.Result.Trim().IsValidIP())
            {
                RecentIPAddressFound = e.Result.Trim();

                client.DownloadStringAsync(new Uri(Settings.Default.MPCentralServerURL + "/update.php?cmd=hello"));
            }
            else if (e.Result.Trim() == "OK")
            {
                feedbackLabel.Visible = true;
                pleaseWaitLabel.Visible = false;

                // Set up the server code....
                string code = "";
                // The port comes from the Port property, not from the port box on the expert tab.
                if (TryGenerateServerCode(RecentIPAddressFound, Port.ToString(), out code))
                {
                    ServerCode = code.DeHyphenate();

                    greenStartIndicatorPanel.BackColor = Color.LightGreen;
                    connectButton.Enabled = true;
                    proceedLabel.Visible = true;
                }
                else
                {
                    ServerCode = "";
                    greenStartIndicatorPanel.BackColor = Color.Transparent;
                    connectButton.Enabled = false;
                    proceedLabel.Visible = false;
                }
            }
        }

        /// <summary>
        /// Resets the local tab and clears any code made there.
        /// </summary>
        private void InitLocal()
        {
            localCopyButton.Enabled = false;
            localcodeLabel.Text = "";
            localcodeLabel.Visible = false;
            localErrorLabel.Visible = false;
            connectButton.Enabled = false;

            greenStartIndicatorPanel.BackColor = Color.Transparent;
            ServerCode = null;
        }

        /// <summary>
        /// Needs exactly one IPv4 address from GetIPv4Addresses(false). With none or with several
        /// it shows the error label and returns, leaving ServerCode and connect as they were.
        /// </summary>
        private void setupLocalButton_Click(object sender, EventArgs e)
        {
            var ips = IPInfo.GetIPv4Addresses(false);
            if (!(ips.Count == 1))
            {
                localErrorLabel.Visible = true;
                return;
            }
            else
            {
                localErrorLabel.Visible = false;
            }

            string code = "";
            // Builds the code from that single address and the current Port; this enables connect
            // and shows the code with its copy button.
            if (TryGenerateServerCode(ips[0].ToString(), Port.ToString(), out code))
            {
                ServerCode = code.DeHyphenate();
                
                localCopyButton.Enabled = true;
                localcodeLabel.Text = code;
                localcodeLabel.Visible = true;

                greenStartIndicatorPanel.BackColor = Color.LightGreen;
                
                connectButton.Enabled = true;
            }
            else
            {
                ServerCode = "";
                
                localCopyButton.Enabled = false;
                localcodeLabel.Text = "";
                localcodeLabel.Visible = false;
                
                greenStartIndicatorPanel.BackColor = Color.Transparent;
                
                connectButton.Enabled = false;
            }
        }
    }
}
