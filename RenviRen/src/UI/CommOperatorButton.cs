using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;
using RenviRen.Comm;
using RenviRen.Simulation;

namespace RenviRen.UI
{
    /// <summary>
    /// A conversation reply that the player completes with typed values: one text box per value
    /// and a button with the reply. The reply names its values by macro (TRAIN, or OUT and IN);
    /// FinalText is the reply with the typed values in their place. Pressing the button raises
    /// ButtonClick; ProceedToNext then moves the conversation on, as with a CommButton.
    /// </summary>
    public abstract class CommOperatorButtonBase : FlowLayoutPanel
    {
        private readonly Guid multiPlayerID = Guid.NewGuid();
        private readonly string[] macroNames;
        private readonly TextBox[] boxes;
        private readonly Button button = new Button();
        private string communicationCommand;
        protected readonly Sim simulation;

        protected CommOperatorButtonBase(Sim simulation, params string[] macroNames)
        {
            this.simulation = simulation;
            this.macroNames = macroNames;
            AutoSize = true;
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            boxes = new TextBox[macroNames.Length];
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i] = new TextBox();
                boxes[i].Width = 120;
                Controls.Add(boxes[i]);
            }
            button.AutoSize = true;
            button.TextAlign = ContentAlignment.MiddleLeft;
            button.Click += delegate { OnButtonClick(); };
            button.MouseLeave += delegate { OnMouseLeave(EventArgs.Empty); };
            Controls.Add(button);
        }

        public Guid MultiPlayerID { get { return multiPlayerID; } }
        public string MultiPlayerUserName { get; set; }
        public CommConversation Conversation { get; set; }
        public int NextState { get; set; }

        public string CommunicationCommand
        {
            get { return communicationCommand; }
            set
            {
                communicationCommand = value;
                button.Text = value;
            }
        }

        protected string Value(int index)
        {
            return boxes[index].Text;
        }

        /// <summary>
        /// The reply with each macro name replaced by the value typed for it.
        /// </summary>
        public string FinalText
        {
            get
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                for (int i = 0; i < macroNames.Length; i++)
                {
                    values[macroNames[i]] = Value(i).Trim();
                }
                return StringHelper.MacroReplace(CommunicationCommand, values);
            }
        }

        protected abstract void OnButtonClick();

        /// <summary>
        /// Requires Conversation to be set.
        /// </summary>
        public void ProceedToNext()
        {
            Conversation.State = NextState;
        }
    }

    /// <summary>
    /// A reply with one typed value, the train (macro TRAIN).
    /// </summary>
    public class CommOperatorButton : CommOperatorButtonBase
    {
        public event CommOperatorButtonClick ButtonClick;

        public CommOperatorButton(Sim simulation) : base(simulation, "TRAIN")
        {
        }

        public string SelectedValue { get { return Value(0); } }

        protected override void OnButtonClick()
        {
            if (ButtonClick != null) ButtonClick(this);
        }
    }

    /// <summary>
    /// A reply with two typed values: the first box fills OUT, the second IN.
    /// </summary>
    public class CommOperatorButton2 : CommOperatorButtonBase
    {
        public event CommOperatorButton2Click ButtonClick;

        public CommOperatorButton2(Sim simulation) : base(simulation, "OUT", "IN")
        {
        }

        public string SelectedValue1 { get { return Value(0); } }
        public string SelectedValue2 { get { return Value(1); } }

        protected override void OnButtonClick()
        {
            if (ButtonClick != null) ButtonClick(this);
        }
    }
}
