/*
 * Dialog that collects multiplayer server settings and builds a server code from an IP address and
 * a port before it lets the user start. Each of the three tabs finds the address in its own way.
 * Central queries WANQueryURL asynchronously and then sends hello to the central server. Local
 * uses the machine's single IPv4 address. Expert uses an address picked in IPHelpForm and the
 * typed port. Each path sets ServerCode and enables connectButton when it succeeds. Switching tabs
 * resets all three. Connect copies the controls into the public properties, records the port and
 * closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;
using Common.Multiplayer.Forms;
using Common.Multiplayer;

using Signals_Basic.MultiPlayer;
using System.Net;
using Common.Network;
using Common.Network.Query;

namespace Signals_Basic.Forms
{
    public partial class MPServerForm : Form
    {

        /// <summary>
        /// The caller reads these after the dialog closes with OK. Most are copied from the
        /// controls in connectButton_Click. Port is set in the constructor and updated only when
        /// the port box holds a valid port.
        /// </summary>
        public int MaxClients { get; set; }
        public bool Compression { get; set; }
        public bool Chatting { get; set; }
        public bool ChattingPopUp { get; set; }
        public string Password { get; set; }
        public ushort Port { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Holds the code with its hyphens removed, while the labels show the hyphenated form. Null
        /// or empty means no usable code yet, and AllValid then keeps connect disabled.
        /// </summary>
        public string ServerCode { get; set; }
        public string ServerName { get; set; }

        /// <summary>
        /// Set only when connecting from tab index 0. RunAsCertified also needs certifiedCheck
        /// ticked, and that box is visible only for certified users.
        /// </summary>
        public bool PublishToCentral { get; set; }
        public bool RunAsCertified { get; set; }

        private String FormattedServerCode { get; set; }

        private UInt16 CurrentPort { get; set; }

        /// <summary>
        /// One WebClient serves both central steps. Its single completed handler tells the two
        /// replies apart by their content.
        /// </summary>
        private System.Net.WebClient client;
        
        /// <summary>
        /// Public address from the first central reply. It is kept so the code can be built once
        /// the central server answers OK, and InitCentral clears it.
        /// </summary>
        private String RecentIPAddressFound = "";

        /// <summary>
        /// Recently used ports, loaded from the RecentPorts setting. They feed the port box's
        /// autocomplete and are written back on connect.
        /// </summary>
        private RecentText recentPorts;

        public MPServerForm(string username, string servername, ushort port, string password, int maxClients, bool compression, bool chatting, bool chattingPopUp, bool isCertified)
        {
            InitializeComponent();

            recentPorts = new RecentText(Properties.Settings.Default.RecentPorts);

            if (isCertified) {
                certifiedCheck.Visible = true;
            } else {
                certifiedCheck.Visible = false;
            }

            // An empty name falls back to GetDefaultName. A supplied name is still passed through
            // the same sanitizer that typing uses.
            if (string.IsNullOrEmpty(username))
            {
                userNameBox.Text = GetDefaultName();
            }
            else
            {
                userNameBox.Text = CleanName(username);
            }

            // For example, a default name of "user" gives "SERVER_user".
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
                chattingCheck.Checked = true;

            if (chattingPopUp)
                chatPopUpCheck.Checked = true;

            // Values outside the up-down's range are ignored and the designer value is kept. The
            // maximum is 16, so a maxClients of 20 leaves the control unchanged.
            if ((maxClients >= Decimal.ToInt32(maxPlayersUpDown.Minimum)) &&
                (maxClients <= Decimal.ToInt32(maxPlayersUpDown.Maximum)))
            {
                maxPlayersUpDown.Value = (decimal)maxClients;
            }

            // Port must be set before InitExpert, which copies it into serverPortBox. That
            // assignment raises serverPortBox_TextChanged, which re-parses the port and runs
            // CheckEnables.
            Port = port;

            AutoCompleteStringCollection portCompleteColl = new AutoCompleteStringCollection();

            portCompleteColl.AddRange(this.recentPorts.Text.ToArray());

            this.serverPortBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.serverPortBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.serverPortBox.AutoCompleteCustomSource = portCompleteColl;

            // The handler is attached once here and reused for every central request.
            client = new WebClient();
            client.DownloadStringCompleted += client_DownloadStringCompleted;

            // Each Init method clears ServerCode and disables connectButton, so the dialog opens
            // with connect disabled until one setup path succeeds.
            InitExpert();

            InitLocal();

            InitCentral();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            
            // Only the central tab sets the publish flags; the other tabs leave them false.
            if (tabs.SelectedIndex == 0) { // Central
                PublishToCentral = true;
                if (certifiedCheck.Checked) {
                    RunAsCertified = true;
                }
            }
            
            MaxClients = (int)maxPlayersUpDown.Value;

            ServerName = this.serverNameBox.Text;

            Chatting = chattingCheck.Checked;

            ChattingPopUp = chatPopUpCheck.Checked;

            Password = serverPasswordBox.Text;

            Username = this.userNameBox.Text;

            // Adds the port to the recent list and stores the serialized list in the setting, so
            // it appears in autocomplete next time.
            this.recentPorts.Add(Port.ToString());

            Properties.Settings.Default.RecentPorts = this.recentPorts.AsSerialized();

            DialogResult = DialogResult.OK;
            Close();
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens IPHelpForm with the WAN query URL. On OK it shows the chosen address and builds a
        /// code from it and the port box text.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            

            Icon embIcon = null;

            using (IPHelpForm frm = new IPHelpForm(embIcon, Properties.Settings.Default.WANQueryURL))
            {
                // Centres the help form over this dialog. For example, Left 100 with widths 600
                // and 400 gives x = (600 - 400) / 2 + 100 = 200.
                frm.Location = new Point(
                    ((this.Width - frm.Width) / 2) + this.Left,
                    ((this.Height - frm.Height) / 2) + this.Top);

                if (frm.ShowDialog() == DialogResult.OK)
                {
                    this.currIPLabel.Text = frm.IPAddress;
                    this.currIPLabel.Visible = true;
                    this.copyClipboard.Enabled = true;

                   

                    String trialCode = "";

                    // Success shows the code and turns the start panel green. Failure clears the
                    // code and its controls and disables connect.
                    if (MPUtils.TryGenerateServerCode(frm.IPAddress, serverPortBox.Text, out trialCode))  
                    {
                        ServerCode = trialCode.DeHyphenate();
                        codeLabel.Text = trialCode;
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

                return;

            }
        }

        private void copyClipboard_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(currIPLabel.Text);
        }

        private void groupBox2_Enter(object sender, EventArgs e)
        {

        }

        // Helpers

        static String CleanName(String toClean)
        {
            return StringHelper.SanitizeUsername(toClean);
        }

        static String GetDefaultName()
        {
            String userName = "";

            if (! string.IsNullOrEmpty(Main.RegisteredName))
            {
                userName = Main.RegisteredName;
            }
            else
            {

                System.Security.Principal.WindowsIdentity user = System.Security.Principal.WindowsIdentity.GetCurrent();
                if (user.Name.IndexOf("\\") >= 0)
                {
                    userName = user.Name.Substring(user.Name.IndexOf("\\") + 1);
                }
                else
                {
                    userName = user.Name;
                }
            }
            

            userName = CleanName(userName);

            return userName;
        }
        
        /// <summary>
        /// Sanitizes the name as it is typed. The handler unhooks itself while it assigns Text,
        /// because that assignment would raise TextChanged again and recurse. The caret goes back
        /// to its old place, or to the end if cleaning shortened the text: a caret at 8 with a
        /// cleaned length of 5 ends at 5.
        /// </summary>
        private void userNameBox_TextChanged(object sender, EventArgs e)
        {
            int oldCursor = userNameBox.SelectionStart;

            this.userNameBox.TextChanged -= new EventHandler(this.userNameBox_TextChanged);
            this.userNameBox.Text = CleanName(this.userNameBox.Text);

            if (oldCursor <= userNameBox.Text.Length)
            {
                userNameBox.SelectionStart = oldCursor;
            } 
            else
            {
                userNameBox.SelectionStart = userNameBox.Text.Length;
            }


            this.userNameBox.TextChanged += new EventHandler(this.userNameBox_TextChanged);

            CheckEnables();
        }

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
        /// Every check runs, and any one failure makes the result false. The user name, server name
        /// and a valid port per MPUtils.ValidPort are all required, and so is a generated
        /// ServerCode.
        /// </summary>
        private bool AllValid()
        {

            bool isValid = true;

            if (string.IsNullOrEmpty(this.userNameBox.Text))
            {
                isValid = false;
            }

            if (string.IsNullOrEmpty(this.serverNameBox.Text))
            {
                isValid = false;
            }

            if (! MPUtils.ValidPort(this.serverPortBox.Text))
            {
                isValid = false;
            }

            if (string.IsNullOrEmpty(ServerCode))
            {
                isValid = false;
            }

            return isValid;
        }

        private void serverNameBox_TextChanged(object sender, EventArgs e)
        {
            CheckEnables();
        }

        /// <summary>
        /// Rebuilds the code from the address shown in currIPLabel and the new port text. Port
        /// changes only when the text is a valid port, so invalid input keeps the previous value.
        /// </summary>
        private void serverPortBox_TextChanged(object sender, EventArgs e)
        {
            String trialCode = "";

            if (MPUtils.TryGenerateServerCode(this.currIPLabel.Text, serverPortBox.Text, out trialCode)) 
                {
                    ServerCode = trialCode.DeHyphenate();
                    codeLabel.Text = trialCode;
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

                if (MPUtils.ValidPort(this.serverPortBox.Text))
                {
                    this.Port = ushort.Parse(this.serverPortBox.Text);
                }

            CheckEnables();
           
        }

        private void codeLabel_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Any tab switch resets all three tabs. A code made on the previous tab is discarded, and
        /// setup must be repeated on the new one.
        /// </summary>
        private void tabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            InitCentral();
            InitExpert();
            InitLocal();
        }

        private void localCopyButton_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(localcodeLabel.Text);
        }

        private void InitCentral() {
            pleaseWaitLabel.Visible = false;
            feedbackLabel.Visible = false;
            feedbackLabel.Text = "";
            setupDispatcherCentral.Enabled = true;
            proceedLabel.Visible = false;
            connectButton.Enabled = false;
            this.RecentIPAddressFound = "";
            this.certifiedCheck.Checked = false;
            this.greenStartIndicatorPanel.BackColor = Color.Transparent;
            this.ServerCode = null;
        }

        /// <summary>
        /// Does nothing while a request is in progress. Otherwise it starts the first central step,
        /// an asynchronous query for the public address, and disables the setup button until the
        /// reply arrives.
        /// </summary>
        private void setupDispatcherCentral_Click(object sender, EventArgs e)
        {
            if (! client.IsBusy) {
                setupDispatcherCentral.Enabled = false;
                this.pleaseWaitLabel.Visible = true;
                feedbackLabel.Visible = false;
                connectButton.Enabled = false;
                this.greenStartIndicatorPanel.BackColor = Color.Transparent;
                this.proceedLabel.Visible = false;

                client.DownloadStringAsync(new Uri(Properties.Settings.Default.WANQueryURL));
            }
        }

        /// <summary>
        /// Handles both central replies. Errors, cancellation and empty replies show a message and
        /// stop. A valid IP is the first step: it is stored and the hello request is sent on the
        /// same client. "OK" is the second step: the code is built from the stored IP. Any other
        /// text only re-enables the setup button.
        /// </summary>
        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            setupDispatcherCentral.Enabled = true;

            if (e.Error != null) {
                feedbackLabel.Text = "Error: " + e.Error.Message;
                pleaseWaitLabel.Visible = false;
                feedbackLabel.Visible = true;
                return;
            }

            if (e.Cancelled) {
                feedbackLabel.Text = "IP Query Cancelled!";
                pleaseWaitLabel.Visible = false;
                feedbackLabel.Visible = true;
                return;

            }

            if (String.IsNullOrEmpty(e.Result)) {
                feedbackLabel.Text = "Empty Server Response!";
                pleaseWaitLabel.Visible = false;
                feedbackLabel.Visible = true;
                return;
            }

            // The reply is trimmed before it is checked, so whitespace around it from the server
            // does not matter.
            if (e.Result.Trim().IsValidIP()) {
                this.RecentIPAddressFound = e.Result.Trim();

                client.DownloadStringAsync(
                    new Uri(Properties.Settings.Default.MPCentralServerURL + "/update.php?cmd=hello"));

            }
            else if (e.Result.Trim() == "OK") // Result from dispatcher registration
            {
                feedbackLabel.Visible = true;
                pleaseWaitLabel.Visible = false;

                String trialCode = "";

                // Uses the Port property rather than the port box text.
                if (MPUtils.TryGenerateServerCode(this.RecentIPAddressFound, Port.ToString(), out trialCode)) {
                    ServerCode = trialCode.DeHyphenate();
                    greenStartIndicatorPanel.BackColor = Color.LightGreen;
                    connectButton.Enabled = true;
                    proceedLabel.Visible = true;
                }
                else {
                    ServerCode = "";
                    greenStartIndicatorPanel.BackColor = Color.Transparent;
                    connectButton.Enabled = false;
                    proceedLabel.Visible = false;
                }

            }

        }

        /// <summary>
        /// Sets the port box from Port and hides the address, the code and their copy buttons until
        /// an address is chosen again.
        /// </summary>
        private void InitExpert() {
            serverPortBox.Text = Port.ToString();
            currIPLabel.Text = String.Empty;
            codeLabel.Text = String.Empty;
            currIPLabel.Visible = false;
            codeLabel.Visible = false;
            copyCode.Enabled = false;
            copyClipboard.Enabled = false;
            connectButton.Enabled = false;
            this.greenStartIndicatorPanel.BackColor = Color.Transparent;
            this.ServerCode = null;
        }

        private void copyCode_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(this.codeLabel.Text);
        }

        private void InitLocal()
        {
            this.localCopyButton.Enabled = false;
            this.localcodeLabel.Text = "";
            this.localcodeLabel.Visible = false;
            this.localErrorLabel.Visible = false;
            connectButton.Enabled = false;
            this.greenStartIndicatorPanel.BackColor = Color.Transparent;
            this.ServerCode = null;
        }

        /// <summary>
        /// Needs exactly one IPv4 address from IPInfo.GetIPv4Addresses(false). With zero or
        /// several, it shows localErrorLabel and leaves the current code unchanged. With one, it
        /// builds the code from that address and Port.
        /// </summary>
        private void setupLocalButton_Click(object sender, EventArgs e)
        {
            List<IPAddress> ipAddressList = IPInfo.GetIPv4Addresses(false);
            if (ipAddressList.Count != 1) {
                this.localErrorLabel.Visible = true;
                return;
            }

            this.localErrorLabel.Visible = false;

            String trialCode = "";

            if (MPUtils.TryGenerateServerCode( ipAddressList[0].ToString(), Port.ToString(), out trialCode)) {
                ServerCode = trialCode.DeHyphenate();
                localCopyButton.Enabled = true;
                localcodeLabel.Text = trialCode;
                localcodeLabel.Visible = true;
                greenStartIndicatorPanel.BackColor = Color.LightGreen;
                connectButton.Enabled = true;
            }
            else {
                ServerCode = "";
                this.localCopyButton.Enabled = false;
                this.localcodeLabel.Text = "";
                this.localcodeLabel.Visible = false;
                greenStartIndicatorPanel.BackColor = Color.Transparent;
                connectButton.Enabled = false;
            }
        }
    }
}
