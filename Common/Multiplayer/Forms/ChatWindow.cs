/*
 * Builds a tool window whose read-only rich text box shows the conversation and whose bottom panel
 * holds the input line and a Send button. Enter or Send trims the typed line, clears the box and
 * raises onSendMessage with the text. AddText can be called from any thread because it re-posts
 * itself to the UI thread. A close by the user is turned into Hide, so the conversation stays in
 * the box while the window is hidden.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common.Multiplayer.Forms
{
    /// <summary>
    /// The multiplayer chat: the conversation above, a line to type below. Enter (or Send) hands
    /// the line to onSendMessage; closing only hides the window.
    /// </summary>
    public class ChatWindow : Form
    {
        public delegate void OnSendMessge(string text);

        public event OnSendMessge onSendMessage;

        private readonly RichTextBox chatBox;
        public TextBox sendBox;
        private readonly Button sendButton;

        public ChatWindow(Icon icon)
        {
            Text = "Chat";
            Icon = icon;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ClientSize = new Size(360, 260);

            chatBox = new RichTextBox();
            chatBox.ReadOnly = true;
            chatBox.Dock = DockStyle.Fill;
            chatBox.BackColor = SystemColors.Window;

            Panel bottom = new Panel();
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 26;

            sendBox = new TextBox();
            sendBox.Dock = DockStyle.Fill;
            sendBox.KeyDown += sendBox_KeyDown;

            sendButton = new Button();
            sendButton.Text = "Send";
            sendButton.Dock = DockStyle.Right;
            sendButton.Click += (s, e) => SendLine();

            // Docking is laid out from the last added control back, so the bottom panel takes its
            // strip first and the chat box fills the rest; inside the panel, the button takes the
            // right edge and the text box fills what remains.
            bottom.Controls.Add(sendBox);
            bottom.Controls.Add(sendButton);
            Controls.Add(chatBox);
            Controls.Add(bottom);
        }

        private void sendBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Suppressing the key press keeps the single-line box from handling Enter itself
                // (for example, with a beep).
                e.SuppressKeyPress = true;
                SendLine();
            }
        }

        private void SendLine()
        {
            string text = sendBox.Text.Trim();
            // Lines that are empty or only whitespace are dropped without raising the event.
            if (text.Length == 0)
                return;
            // The box is cleared before the handler runs, so the handler gets the text only
            // through its argument.
            sendBox.Clear();
            if (onSendMessage != null)
                onSendMessage(text);
        }

        /// <summary>
        /// Adds a line; an empty user marks a message of the system, shown in grey.
        /// </summary>
        public void AddText(string user, string text)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the call on the UI thread and returns at once, without
                // waiting for the text to be added.
                BeginInvoke(new Action<string, string>(AddText), user, text);
                return;
            }
            // Putting the caret at the end makes the following SelectionColor settings apply to
            // the appended text.
            chatBox.SelectionStart = chatBox.TextLength;
            if (String.IsNullOrEmpty(user))
            {
                chatBox.SelectionColor = Color.Gray;
                chatBox.AppendText(text + Environment.NewLine);
            }
            else
            {
                chatBox.SelectionColor = Color.Navy;
                chatBox.AppendText(user + ": ");
                // Only the name is navy; the colour is reset so the message itself is drawn in the
                // box's normal text colour.
                chatBox.SelectionColor = chatBox.ForeColor;
                chatBox.AppendText(text + Environment.NewLine);
            }
            chatBox.ScrollToCaret();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close by the user is cancelled and turned into Hide; other close reasons let
            // the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
