/*
 * Shows a live status window for a running multiplayer server: connected peers with address and
 * ping, traffic totals, uptime, the join code and password, and an optional star rating. The
 * constructor hooks the server's connect and disconnect events and a one-second timer, and every
 * one of these rebuilds the peer list; the timer also refreshes traffic and uptime. Kick and ban
 * act on the single selected row through the ClientInfo kept in each item's Tag. A user close only
 * hides the form, and the Disposed handler unhooks the server events and stops the timer.
 */
using System;
using System.Windows.Forms;
using Common.Network;
using Common.Helpers;
using Common.Multiplayer;
namespace Signals_Basic.Forms
{
	public partial class MultiPlayerStatusForm : Form
	{
		Timer timer;
		public NetworkManagerServer Server { get; set; }
		BanList banList;
		string banlistname;
		MasterTransceiver multiplayer;
		public bool BanListUpdated { get; set; }
		public LocalizationAgent Loc { get; set; }

		public MultiPlayerStatusForm(NetworkManagerServer server, MasterTransceiver multiplayer, string banlistname, LocalizationAgent Loc, string ServerCode, string password)
		{
			InitializeComponent();
			this.CreateControl();
			this.CreateHandle();
			this.Loc = Loc;

			this.timer = new Timer();
			this.timer.Interval = 1000;
			this.timer.Tick += new EventHandler(timer_Tick);
			this.timer.Start();

			this.multiplayer = multiplayer;
			this.banlistname = banlistname;
            this.banList = multiplayer.BannedUsers;

			this.Server = server;
			this.Server.ClientDisconnected += new EventHandler<Common.Network.EventArgs.ClientDisconnectedEventArgs>(Server_OnClientDisconnected);
			this.Server.ClientConnected += new EventHandler<Common.Network.EventArgs.ClientConnectedEventArgs>(Server_OnClientConnected);
			// The server's event delegates hold references to this form until they are removed, so
			// the Disposed handler must unhook them.
			this.Disposed += new EventHandler(MultiPlayerStatusForm_Disposed);

			this.InitServerSettings(ServerCode, password);

			this.ComputeStats();
			this.FillUsers();
			this.DoButtonEnables();
		}

		void MultiPlayerStatusForm_Disposed(object sender, EventArgs e)
		{
			this.Server.ClientDisconnected -= new EventHandler<Common.Network.EventArgs.ClientDisconnectedEventArgs>(Server_OnClientDisconnected);
			this.Server.ClientConnected -= new EventHandler<Common.Network.EventArgs.ClientConnectedEventArgs>(Server_OnClientConnected);
			this.timer.Stop();
			this.timer.Dispose();
			this.Disposed -= new EventHandler(MultiPlayerStatusForm_Disposed);
		}

		void InitServerSettings(string ServerCode, string Password)
		{
			if (!String.IsNullOrEmpty(ServerCode))
			{
				// Strips any hyphens and re-inserts them through Hyphenate with 2, so the shown
				// code does not depend on how the caller formatted it. Copy then takes this
				// re-hyphenated text, not the raw argument.
				this.codeLabel.Text = StringHelper.Hyphenate(StringHelper.DeHyphenate(ServerCode), 2);
				this.codeLabel.Visible = true;
				this.copyCodeButton.Enabled = true;
			}
			else
			{
				this.codeLabel.Visible = false;
			}
			if (!String.IsNullOrEmpty(Password))
			{
				this.passwordLabel.Text = Password;
				this.passwordLabel.Visible = true;
				this.copyPasswordButton.Enabled = true;
			}
			else
			{
				this.passwordLabel.Visible = false;
			}
		}

		void Server_OnClientConnected(object sender, Common.Network.EventArgs.ClientConnectedEventArgs e)
		{
			this.FillUsers();
		}

		void Server_OnClientDisconnected(object sender, Common.Network.EventArgs.ClientDisconnectedEventArgs e)
		{
			this.FillUsers();
		}

		/// <summary>
		/// Runs on the UI thread once a second. It rebuilds the whole list, so ping values stay
		/// current even when nobody connects or leaves.
		/// </summary>
		void timer_Tick(object sender, EventArgs e)
		{
			this.FillUsers();
			this.ComputeStats();
		}

		private void ComputeStats()
		{
			this.sentValue.Text = this.Server.TotalBytesSended.ToBytes();
			this.receivedValue.Text = this.Server.TotalBytesReceived.ToBytes();
			// Elapsed time since the server's StartTime, formatted with four localized unit words.
			this.uptime.Text = StringHelper.ToFriendlyTime(DateTime.Now - this.Server.StartTime, Loc.Get(90013), Loc.Get(90014), Loc.Get(90015), Loc.Get(90016));
		}

		// redraw the list of users connected:
		private void FillUsers()
		{
			// try to maintain the selected row the user had selected, if they were selecting one: 
			int prevSelectedIndex = -1;
			// The selection is kept by row index, not by client. Example: rows A, B, C with B
			// selected (index 1); if A leaves, the rebuilt list is B, C and index 1 now selects C.
			if (this.peerList.SelectedIndices.Count == 1) prevSelectedIndex = this.peerList.SelectedIndices[0];

			peerList.Items.Clear();
			foreach (ClientInfo info in Server.Clients)
			{
				var item = new ListViewItem(info.Username);
				item.SubItems.Add(info.Address);
				// A zero or negative average ping is shown as "???" rather than "0".
				int pingMs = (int)info.AveragePing.TotalMilliseconds;
				string pingText = "???";
				if (pingMs > 0)
					pingText = pingMs.ToString() + " " + this.Loc.Get(90017);
				item.SubItems.Add(pingText);
				this.peerList.Items.Add(item);
				// The ClientInfo stored here is what the kick and ban buttons act on.
				item.Tag = info;
				// The item was just appended, so its index is its position in Server.Clients.
				if (this.peerList.Items.IndexOf(item) == prevSelectedIndex)
				{
					item.Selected = true;
				}
			}
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Hides rather than closes, matching FormClosing, so the same instance can be shown
			// again.
			this.Hide();
			return;
		}

		private void kickButton_Click(object sender, EventArgs e)
		{
			// The single-row check repeats the rule in DoButtonEnables, so a click cannot act on
			// zero or several rows.
			if (this.peerList.SelectedItems.Count == 1)
				((ClientInfo)this.peerList.SelectedItems[0].Tag).Kick();
		}

		private void peerList_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.DoButtonEnables();
		}

		private void DoButtonEnables()
		{
			if (this.peerList.SelectedIndices.Count == 1)
			{
				this.kickButton.Enabled = true;
				this.banButton.Enabled = true;
			}
			else
			{
				this.kickButton.Enabled = false;
				this.banButton.Enabled = false;
			}
		}

		private void banButton_Click(object sender, EventArgs e)
		{
			if (this.peerList.SelectedItems.Count == 1)
			{
				// Nothing happens unless the user confirms the localized Yes/No prompt.
				if (MessageBox.Show(this.Loc.Get(2027), this.Loc.Get(2028), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					ClientInfo info = (ClientInfo)this.peerList.SelectedItems[0].Tag;
					// The client is kicked first, then its username and address are added to the
					// ban list, and then the transceiver writes the list to the file named at
					// construction.
					info.Kick();
					this.banList.Add(info.Username, info.Address);
					multiplayer.WriteBanList(this.banlistname);
				}
			}
		}

		private void MultiPlayerStatusForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only user closes are cancelled. Other close reasons, such as application exit, close
			// the form for real and lead to disposal.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Hide();
			}
		}

		private void copyCodeButton_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(this.codeLabel.Text);
		}

		private void copyPasswordButton_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(this.passwordLabel.Text);
		}

		private void topMostCheck_CheckedChanged(object sender, EventArgs e)
		{
			if (this.topMostCheck.Checked)
			{
				this.TopMost = true;
			}
			else {
				this.TopMost = false;
			}
		}

        /// <summary>
        /// A rating of 1 to 5 shows that many stars; any other value hides the stars and their
        /// label. The info panel checks only rating &gt; 0, so a rating of 7 shows the vote and
        /// login counts with no stars. A rating of 0 or below hides everything.
        /// </summary>
        internal void SetRating(int rating, int logins, int upVotes, int downVotes)
        {
            switch (rating)
            {
                case 1:
                    this.ratingBox.Image = Properties.Resources.stars_1;
                    this.certPanel.Visible = true;
                    this.certLabel.Visible = true;
                    break;
                case 2:
                    this.ratingBox.Image = Properties.Resources.stars_2;
                    this.certPanel.Visible = true;
                    this.certLabel.Visible = true;
                    break;
                case 3:
                    this.ratingBox.Image = Properties.Resources.stars_3;
                    this.certPanel.Visible = true;
                    this.certLabel.Visible = true;
                    break;
                case 4:
                    this.ratingBox.Image = Properties.Resources.stars_4;
                    this.certPanel.Visible = true;
                    this.certLabel.Visible = true;
                    break;
                case 5:
                    this.ratingBox.Image = Properties.Resources.stars_5;
                    this.certPanel.Visible = true;
                    this.certLabel.Visible = true;
                    break;
                default:
                    this.certPanel.Visible = false;
                    this.certLabel.Visible = false;
                    break;
            }

            if (rating > 0)
            {
                this.certInfoPanel.Visible = true;
                this.upLabel.Text = upVotes.Metricize();
                this.downLabel.Text = downVotes.Metricize();
                // Login counts are capped at 99000 before Metricize formats them, so 150000 is
                // shown as 99000.
                if (logins >= 99000) logins = 99000;
                this.loginLabel.Text = logins.Metricize(StringHelper.MetricizeOptions.SuppressYards);
            }
            else
            {
                this.certInfoPanel.Visible = false;
            }
        }
	}
}
