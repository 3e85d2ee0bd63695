/*
 * Shows a small dialog that requests a URL's text when the form loads, and enables OK only after
 * the trimmed answer passes IsValidIP. The WebClient's completion handler sets the status text for
 * a cancelled, failed or unusable answer, or stores the address in IPAddress. Closing the form
 * cancels a request that is still running, and Dispose releases the client. A caller that gets
 * DialogResult.OK can read IPAddress; in every other case it stays null.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Common.Helpers;

namespace Common.Multiplayer.Forms
{
    /// <summary>
    /// Asks the address service (the URL given) for the address this machine is seen from and, once
    /// it answers with a valid address, lets the host take it with OK; the caller then reads IPAddress.
    /// </summary>
    public class IPHelpForm : Form
    {
        private readonly string queryUrl;
        /// <summary>
        /// The form owns this client and disposes it together with the form.
        /// </summary>
        private readonly WebClient client = new WebClient();
        private readonly Label statusLabel;
        private readonly Button ok;

        public string IPAddress { get; private set; }

        public IPHelpForm(Icon icon, string queryUrl)
        {
            this.queryUrl = queryUrl;

            Text = "Query IP address";
            if (icon != null) Icon = icon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // With a manual start position, the caller must set Location before showing the form.
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(300, 90);

            statusLabel = new Label();
            statusLabel.Text = "Querying your IP address, please wait...";
            statusLabel.Location = new Point(10, 12);
            statusLabel.Size = new Size(280, 36);

            ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            // OK stays disabled until a valid address has arrived, so OK can't be accepted without
            // one.
            ok.Enabled = false;
            ok.Location = new Point(134, 58);

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(215, 58);

            Controls.Add(statusLabel);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            client.DownloadStringCompleted += client_DownloadStringCompleted;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                // The request starts only once the form loads. An invalid URL throws from the Uri
                // constructor and is shown as an error instead of escaping OnLoad.
                client.DownloadStringAsync(new Uri(queryUrl));
            }
            catch (Exception ex)
            {
                statusLabel.Text = "Error: " + ex.Message;
            }
        }

        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The answer can arrive after the form has been closed and disposed; its controls must
            // not be touched then.
            if (IsDisposed) return;

            if (e.Cancelled)
            {
                statusLabel.Text = "IP Query Cancelled!";
            }
            else if (e.Error != null)
            {
                statusLabel.Text = "Error: " + e.Error.Message;
            }
            else if (string.IsNullOrEmpty(e.Result) || !e.Result.Trim().IsValidIP())
            {
                statusLabel.Text = "The server did not answer with an IP address.";
            }
            else
            {
                // The trimmed text is stored, the same text that passed the IsValidIP check.
                IPAddress = e.Result.Trim();
                statusLabel.Text = "Your IP address is " + IPAddress;
                ok.Enabled = true;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Cancelling a running request makes its completion report Cancelled, so no answer is
            // handled as a real result after the close.
            if (client.IsBusy) client.CancelAsync();
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) client.Dispose();
            base.Dispose(disposing);
        }
    }
}
