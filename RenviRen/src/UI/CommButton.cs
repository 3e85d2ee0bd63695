/*
 * A Windows Forms button that stands for one option in a communication conversation. It carries
 * the conversation, the display text before wrapping and the conversation state to move to, and
 * ProceedToNext applies that state.
 */
using System;
using System.Windows.Forms;

using RenviRen.Simulation;
using RenviRen.Comm;


namespace RenviRen.UI
{
    public class CommButton : Button
    {
        /// <summary>
        /// Starts as Guid.Empty, but the constructor replaces it with a new GUID and there is no
        /// setter, so each button keeps its own ID for its lifetime.
        /// </summary>
        private Guid multiPlayerID = Guid.Empty;

        public Guid MultiPlayerID
        {
            get { return multiPlayerID; }
        }

        private string multiPlayerUserName;
        public string MultiPlayerUserName
        {
            get { return multiPlayerUserName; }
            set { multiPlayerUserName = value; }
        }
        private int next;
        private CommConversation conversation;

        public CommConversation Conversation
        {
            get { return conversation; }
            set { conversation = value; }
        }
        private string unWrappedText;

        public string UnWrappedText
        {
            get { return unWrappedText; }
            set { unWrappedText = value; }
        }

        public int NextState
        {
            get { return next; }
            set { next = value; }
        }

        public CommButton()
        {
            multiPlayerID = System.Guid.NewGuid();
        }

        /// <summary>
        /// Conversation must be set first. This writes NextState, which is zero unless assigned,
        /// into the conversation's State.
        /// </summary>
        public void ProceedToNext()
        {
            conversation.State = NextState;
        }
    }
}
