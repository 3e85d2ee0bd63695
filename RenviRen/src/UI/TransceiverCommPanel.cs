/*
 * Keeps the transceiver window in step with the simulation's communication system, which pushes
 * text lines and reply choices to it through five events subscribed in the constructor. Incoming
 * and outgoing lines are inserted at the top of an owner-drawn list whose rows are tinted by a
 * rotating colour index, and each reply choice becomes a button in the lower panel. Clicking a
 * button, or a remote click routed through ClickButton, records the selection on the conversation,
 * logs the line, clears every button and advances the conversation. Every line and button is also
 * mirrored to the multiplayer layer. A one-second timer hides the window after a deadline once no
 * call needs the player.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RenviRen;
using RenviRen.Comm;
using RenviRen.Simulation;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using RenviRen.TimeTable;
using RenviRen.UI;
using System.Xml;
using Common.Helpers;
using Compositing;


namespace RenviRen.UI
{
    public partial class TransceiverCommPanel : Form
    {
        /// <summary>
        /// Size of the Colors palette; CurrentColor wraps back to 0 when set to this value or
        /// higher.
        /// </summary>
        private const int NUM_COLORS = 5;
        /// <summary>
        /// Upper bound on list rows that CullOldItems keeps.
        /// </summary>
        private const int MAX_ITEM_COUNT = 100;
        /// <summary>
        /// Width passed to StringHelper.Wrap for button captions; the unwrapped text is kept
        /// separately for logging.
        /// </summary>
        private const int BUTTON_WRAP_LENGTH = 45;

        /// <summary>
        /// Both heights are captured in the owner-draw handlers, so they stay 0 until the list has
        /// painted a header and a row, and ComputeHeight uses whatever was last drawn.
        /// </summary>
        int headerHeight = 0;
        int rowHeight = 0;

        /// <summary>
        /// Control that held focus when a splitter drag began, restored on mouse up.
        /// </summary>
        Control focused;

        private Sim simulation;
        public Sim Simulation
        {
            get { return simulation; }
            set { simulation = value; }
        }


        /// <summary>
        /// Row background palette indexed by the colour number stored in each row's Tag.
        /// </summary>
        public Color[] Colors;
        int currentColor = 0;

        /// <summary>
        /// Reads simulation.Settings, so the simulation field must already be set before this runs,
        /// as the constructor does.
        /// </summary>
        private void InitColours()
        {

            Colors = new Color[NUM_COLORS];
            // The default palette uses five distinct pastel tints, while the expert setting
            // switches to greys, assigned so that successive indices 0, 1, 2, 3, 4 get 255, 187,
            // 238, 204, 221 rather than a steady fade.
            if ((bool)simulation.Settings["CONVERSATIONCOLOREXPERT"] == false)
            {
                Colors[0] = Color.FromArgb(0xCC, 0xCD, 0xF4);
                Colors[1] = Color.FromArgb(0xBA, 0xF0, 0xAE);
                Colors[2] = Color.FromArgb(0xF1, 0xF2, 0xB6);
                Colors[3] = Color.FromArgb(0xAF, 0xEF, 0xEE);
                Colors[4] = Color.FromArgb(0xFF, 0xDA, 0xC1);
            }
            else
            {
                Colors[0] = Color.FromArgb(255, 255, 255);
                Colors[2] = Color.FromArgb(238, 238, 238);
                Colors[4] = Color.FromArgb(221, 221, 221);
                Colors[3] = Color.FromArgb(204, 204, 204);
                Colors[1] = Color.FromArgb(187, 187, 187);
            }
            // Each palette rebuild restarts the rotation at the first colour.
            CurrentColor = 0;
        }


        /// <summary>
        /// Colour index for the current conversation; for example setting 5 gives 0, so
        /// incrementing after each finished conversation cycles 0 to 4.
        /// </summary>
        public int CurrentColor
        {
            get { return currentColor; }
            set
            {
                if (value < NUM_COLORS)
                {
                    currentColor = value;
                }
                else
                {
                    currentColor = 0;
                }
            }
        }

        private string langID;
        public string Language
        {
            get { return langID; }
            set { langID = value; }
        }

        /// <summary>
        /// Communication text table loaded from the resource "communication" and handed to the comm
        /// system with the language.
        /// </summary>
        XmlDataDocument communicationStrings;


        /// <summary>
        /// Ticks once a second to drive the auto-hide countdown shown in the caption.
        /// </summary>
        Timer autoHideTimer;
        /// <summary>
        /// Caption taken after InitializeComponent so the countdown suffix can be appended and
        /// removed without losing it.
        /// </summary>
        String Title;

        /// <summary>
        /// When set, deactivating the window schedules hiding after 10 seconds instead of 60.
        /// </summary>
        public bool HideQuick;

        /// <summary>
        /// Constructor
        /// </summary>
        public TransceiverCommPanel(Sim simulation)

        {
            // Must run first so the resource-applied caption exists before Title copies it.
            InitializeComponent();

            Title = this.Text;
            autoHideTimer = new Timer();
            autoHideTimer.Interval = 1000;
            autoHideTimer.Tick += new EventHandler(autoHideTimer_Tick);
            autoHideTimer.Start();


            // No hide is scheduled until the window loses activation or a recheck finds nothing
            // pending.
            TimeToHideForm = DateTime.MaxValue;

            this.Simulation = simulation;

            InitColours();


            // Language must be set before LoadBits below, which receives it.
            this.Language = (string)simulation.Settings["LANGUAGE"];

            this.communicationStrings = new XmlDataDocument();
            this.communicationStrings.LoadXml((string)this.simulation.rmSystem.GetObject("communication"));
            this.simulation.commSystem.LoadBits(this.Language, this.communicationStrings);
            // These five subscriptions are the only route by which conversation text and reply
            // buttons reach the panel; Unload removes the same five.
            this.simulation.commSystem.buttonRequested += new ButtonRequested(commSystem_buttonRequested);
            this.simulation.commSystem.specialButtonRequested += new SpecialButtonRequested(commSystem_specialButtonRequested);
            this.simulation.commSystem.buttonRequestedWithTag += new ButtonRequestedWithTag(commSystem_buttonRequestedWithTag);
            this.simulation.commSystem.conversationBitFloated += new ConversationBitFloated(commSystem_conversationBitFloated);
            this.simulation.commSystem.conversationTerminated += new TerminateConversation(commSystem_conversationTerminated);
        }

        /// <summary>
        /// Detaches from the comm system and drops the simulation; the timer tick and
        /// RecheckAutoHideConditions test for a null simulation, so they become no-ops afterwards.
        /// </summary>
        public void Unload()
        {
            this.communicationStrings = null;
            this.simulation.commSystem.buttonRequested -= new ButtonRequested(commSystem_buttonRequested);
            this.simulation.commSystem.specialButtonRequested -= new SpecialButtonRequested(commSystem_specialButtonRequested);
            this.simulation.commSystem.buttonRequestedWithTag -= new ButtonRequestedWithTag(commSystem_buttonRequestedWithTag);
            this.simulation.commSystem.conversationBitFloated -= new ConversationBitFloated(commSystem_conversationBitFloated);
            this.simulation.commSystem.conversationTerminated -= new TerminateConversation(commSystem_conversationTerminated);
            this.simulation = null;
        }

        #region Communication Event handlers

        /// <summary>
        /// On a successful end, adds a closing line in the current conversation colour, then moves
        /// the index on so the next conversation's rows get the next palette colour.
        /// </summary>
        void commSystem_conversationTerminated(CommConversation conversation)
        {
            conversationWindow.Controls.Clear();
            
            

            if (conversation.Success)
            {
                CommEndConfirmation("===== " + simulation.Loc.Get(84) + " =====", Color.FromArgb(0xba, 0xf0, 0xae), CurrentColor);  
            }
          
            CurrentColor++;
            
        }

        /// <summary>
        /// Incoming lines are shown with a pale yellow message background and keep the current
        /// colour index.
        /// </summary>
        void commSystem_conversationBitFloated(string channel, string sender, string text)
        {


            AddConversationBit(channel, sender, text, Color.FromArgb(0xff, 0xf8, 0x8e), CurrentColor);



        }

        void commSystem_specialButtonRequested(object sender, string buttonID, int nextState, RenviRen.Comm.CommConversation conversation,int numTextBoxes)
        {
           
             AddSpecialButton(buttonID, nextState, conversation,numTextBoxes);
           
            




        }
        void commSystem_buttonRequested(object sender, string buttonID, int nextState, RenviRen.Comm.CommConversation conversation)
        {
            
            
            AddButton(buttonID, nextState, conversation);


           
        }

        void commSystem_buttonRequestedWithTag(object sender, string buttonID, int nextState, RenviRen.Comm.CommConversation conversation, object tag)
        {
            
            
            AddButtonWithTag(buttonID, nextState, conversation, tag);


         
        }

        #endregion Communication Event Handlers

        /// <summary>
        /// Delegate type matching ClearButtons.
        /// </summary>
        public delegate void ClearButtonsDelegate();

        /// <summary>
        /// Handles both local clicks and remote ones forwarded by ClickButton, which sets
        /// MultiPlayerUserName first.
        /// </summary>
        void button_Click(object sender, EventArgs e)
        {
            CommButton b = (CommButton)sender;

            b.Conversation.MultiPlayerID = b.MultiPlayerUserName;
            
            // The tag's runtime type decides which conversation selection is filled; a two-element
            // array of Consist then Track sets both train and track, while other arrays are
            // ignored.
            if (b.Tag != null)
            {
                if (b.Tag is Consist)
                {
                    b.Conversation.SelectedTrain = (Consist)b.Tag;

                    // The TRAIN macro is only updated when the conversation already defines it, so
                    // no new macro key is added here.
                    if (b.Conversation.macros.ContainsKey("TRAIN"))
                    {
                        b.Conversation.macros["TRAIN"] = b.Conversation.SelectedTrain.ID;
                    }
                }
                if (b.Tag is Track)
                {
                    b.Conversation.SelectedTrack = (Track)b.Tag;
                }

                if (b.Tag is StackHelper)
                {
                    b.Conversation.SelectedHelper = (StackHelper)b.Tag;
                }
                if (b.Tag is TimeTableItem)
                {
                    b.Conversation.SelectedTimeTableItem = (TimeTableItem)b.Tag;
                }
                if (b.Tag is string)
                {
                    b.Conversation.SelectedDestination = (string)b.Tag;
                }

                if (b.Tag is object[])
                {
                    object[] objectArray = (object[])b.Tag;
                    if (objectArray.Length == 2 && objectArray[0] is Consist && objectArray[1] is Track)
                    {
                        b.Conversation.SelectedTrack = objectArray[1] as Track;
                        b.Conversation.SelectedTrain = objectArray[0] as Consist;
                    }
                }
            }


            // The player's own line is labelled with the localized word for You and uses the
            // unwrapped caption so the log shows the full sentence.
            string eventType = simulation.Loc.Get(1, "You");
            AddConversationBit(b.Conversation.Channel, eventType, b.UnWrappedText, SystemColors.Window, CurrentColor);

            

            this.simulation.commSystem.OnCommunicationOutgoingMessage(b.Conversation, b.Conversation.Channel, eventType, b.UnWrappedText);

            // Cancels the pending nudge because the player has answered.
            simulation.commSystem.TimeToNudgeUser = DateTime.MaxValue;


            // Buttons are cleared before advancing, so any buttons requested while the
            // conversation moves to its next state are not removed by this click.
            ClearButtons();

            b.ProceedToNext();
         



        }

        /// <summary>
        /// Each request adds one button alongside the existing ones and raises the window.
        /// </summary>
        internal void AddButton(string name, int nextState, CommConversation conversation)
        {

            GetButton(name, nextState, conversation, null);

            this.BringToFront();
        }

        void AddSpecialButton(string name, int nextState, CommConversation conversation,int numTextBoxes)
        {
           
            GetSpecialButton(name, nextState, conversation, null,numTextBoxes);

            this.BringToFront();
        }

        internal void AddButtonWithTag(string buttonID, int nextState, CommConversation conversation, object tag)
        {

            GetButton(buttonID, nextState, conversation, tag);

            this.BringToFront();
        }

       

        /// <summary>
        /// Only 1 or 2 text boxes produce an operator button; any other count adds nothing but
        /// still resets the nudge and hang-up timers below.
        /// </summary>
        private void GetSpecialButton(string buttonID, int nextState, CommConversation conversation, object tag,int numTextBoxes)
        {
            if (numTextBoxes == 1)
            {
                CommOperatorButton b = new CommOperatorButton(simulation);
                b.Tag = tag;
                b.TabStop = false;
                b.CommunicationCommand = buttonID;
                b.NextState = nextState;

                b.Conversation = conversation;

                b.BackColor = System.Drawing.SystemColors.ButtonFace;
                b.Padding = new System.Windows.Forms.Padding(3);
                b.Margin = new System.Windows.Forms.Padding(0, 5, 0, 0);

                b.ButtonClick +=new CommOperatorButtonClick(specialButtonClick);

                b.MouseLeave += new EventHandler(button_MouseLeave);
                statementChooserPanel.Controls.Add(b);
                

                // Recomputed after every add so the panel's minimum size grows to include the new
                // button.
                ComputeStatementChooserSize();

                // Called at the end so we know the button has been added
                simulation.Multiplayer.SetConvoButton(buttonID, b.MultiPlayerID);
                
            }
            else if (numTextBoxes == 2)
            {
                CommOperatorButton2 b = new CommOperatorButton2(simulation);
                b.Tag = tag;
                b.TabStop = false;
                b.CommunicationCommand = buttonID;
                b.NextState = nextState;

                b.Conversation = conversation;

                b.BackColor = System.Drawing.SystemColors.ButtonFace;
                b.Padding = new System.Windows.Forms.Padding(3);
                b.Margin = new System.Windows.Forms.Padding(0, 5, 0, 0);

                b.ButtonClick += new CommOperatorButton2Click(specialButton2Click);

                b.MouseLeave += new EventHandler(button_MouseLeave);
                statementChooserPanel.Controls.Add(b);


                ComputeStatementChooserSize();

                // Called at the end so we know the button has been added
                simulation.Multiplayer.SetConvoButton(buttonID, b.MultiPlayerID);  
            
            }

            // Offering a choice schedules a nudge 30 to 60 seconds out and a possible automatic
            // hang-up 90 to 120 seconds out, using the simulation's random source.
            simulation.commSystem.TimeToNudgeUser = DateTime.Now.AddSeconds(simulation.RandomProvider.Next(30, 60));

            // Set a time after which we might hang up
            simulation.commSystem.TimeToAutoHangUp = DateTime.Now.AddSeconds(simulation.RandomProvider.Next(90, 120));


        }

        /// <summary>
        /// The single selected value becomes both the TRAIN macro and the operator destination
        /// before the line is logged and the conversation advances, in the same order as
        /// button_Click.
        /// </summary>
        private void specialButtonClick(CommOperatorButton button)
        {
            button.Conversation.MultiPlayerID = button.MultiPlayerUserName;
            
            button.Conversation.macros["TRAIN"] = button.SelectedValue;
            button.Conversation.SelectedOperatorDestination = button.SelectedValue;
           


            string eventType = simulation.Loc.Get(1, "You");
            AddConversationBit(button.Conversation.Channel, eventType, button.FinalText, SystemColors.Window, CurrentColor);

                       

            this.simulation.commSystem.OnCommunicationOutgoingMessage(button.Conversation, button.Conversation.Channel, eventType, button.FinalText);

            simulation.commSystem.TimeToNudgeUser = DateTime.MaxValue;


            ClearButtons();

            button.ProceedToNext();
        }

        /// <summary>
        /// The first box feeds the OUT macro and the second the IN macro, both trimmed of
        /// surrounding whitespace.
        /// </summary>
        private void specialButton2Click(CommOperatorButton2 button)
        {
            button.Conversation.MultiPlayerID = button.MultiPlayerUserName;

            button.Conversation.macros["IN"] = button.SelectedValue2.Trim();
            button.Conversation.macros["OUT"] = button.SelectedValue1.Trim();


            


            string eventType = simulation.Loc.Get(1, "You");
            AddConversationBit(button.Conversation.Channel, eventType, button.FinalText, SystemColors.Window, CurrentColor);



            this.simulation.commSystem.OnCommunicationOutgoingMessage(button.Conversation, button.Conversation.Channel, eventType, button.FinalText);

            simulation.commSystem.TimeToNudgeUser = DateTime.MaxValue;


            ClearButtons();

            button.ProceedToNext();
        }

        /// <summary>
        /// Builds a plain reply button that auto-sizes to its wrapped caption, registers it in the
        /// chooser panel and announces it to multiplayer by its caption and MultiPlayerID.
        /// </summary>
        private void GetButton(string buttonID, int nextState, CommConversation conversation, object tag)
        {
            CommButton b = new CommButton();
            b.Tag = tag;
            b.TabStop = false;
            b.NextState = nextState;
            b.Conversation = conversation;
            b.Padding = new System.Windows.Forms.Padding(3);
            b.Margin = new System.Windows.Forms.Padding(0, 5, 0, 0);
            b.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            b.BackColor = System.Drawing.SystemColors.ButtonFace;
            b.AutoEllipsis = false;
            b.AutoSize = true;
            b.TextAlign = ContentAlignment.MiddleLeft;
            b.Text = StringHelper.Wrap(buttonID, BUTTON_WRAP_LENGTH);
            b.UnWrappedText = buttonID;

            b.Click += new EventHandler(button_Click);
            b.MouseLeave += new EventHandler(button_MouseLeave);
            statementChooserPanel.Controls.Add(b);
            

            ComputeStatementChooserSize();


            // Called at the end so we know the button has been added


            simulation.Multiplayer.SetConvoButton(buttonID, b.MultiPlayerID);

            // Same nudge and hang-up scheduling as for operator buttons.
            simulation.commSystem.TimeToNudgeUser = DateTime.Now.AddSeconds(simulation.RandomProvider.Next(30, 60));

            // Set a time after which we might hang up
            simulation.commSystem.TimeToAutoHangUp = DateTime.Now.AddSeconds(simulation.RandomProvider.Next(90, 120));

           

        }

        /// <summary>
        /// Presses the CommButton whose MultiPlayerID matches a remote selection; the break is
        /// needed because the click clears the panel's controls, which must not be enumerated
        /// further.
        /// </summary>
        public void ClickButton(Guid id, string username)
        {
            foreach (Control ctrl in statementChooserPanel.Controls)
            {
                if (ctrl is CommButton)
                {
                    CommButton b = ctrl as CommButton;
                    if (b.MultiPlayerID == id)
                    {
                        b.MultiPlayerUserName = username;
                        this.button_Click(b, new EventArgs());
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves focus back to the panel when the pointer leaves a button, so no button keeps the
        /// focus.
        /// </summary>
        void button_MouseLeave(object sender, EventArgs e)
        {
            this.statementChooserPanel.Focus();
        }

        /// <summary>
        /// Width is the widest control plus its side margins, starting from 5; height starts at 20
        /// and adds each control's height and top margin, for example two 200 by 30 buttons with
        /// top margin 5 give 200 by 90.
        /// </summary>
        private void ComputeStatementChooserSize()
        {
        

            // Fit the size around all the buttons

            Size s = new Size(5,20);

            foreach(Control ctrl in statementChooserPanel.Controls)
            {

                if (ctrl.Width + ctrl.Margin.Left + ctrl.Margin.Right > s.Width)
                {
                    s.Width = ctrl.Width + ctrl.Margin.Left + ctrl.Margin.Right;
                }


                s.Height = s.Height + ctrl.Height + ctrl.Margin.Top;

            }
            statementChooserPanel.MinimumSize = s;
        }

        /// <summary>
        /// Disposes from the end because disposing a control removes it from its parent's
        /// collection, which would shift indices in a forward loop; the panel then returns to its 5
        /// by 5 minimum and multiplayer drops its buttons.
        /// </summary>
        internal void ClearButtons()
        {
            for (int i = statementChooserPanel.Controls.Count - 1; i >= 0; i--)
            {
                statementChooserPanel.Controls[i].Dispose();
            }
            statementChooserPanel.Controls.Clear();
            statementChooserPanel.MinimumSize = new Size(5, 5);
            ComputeHeight();

            simulation.Multiplayer.ClearConvoButtons();

        }

        /// <summary>
        /// A negative colour argument keeps the current colour; an empty text adds no row but still
        /// sets the message label, culls, resizes and sends the entry to multiplayer.
        /// </summary>
        internal void AddConversationBit(string channel, string transmit, string textStr, Color bgColor, int CurrentCol)
        {

            if (CurrentCol >= 0)
            {
                CurrentColor = CurrentCol;
            }


            if (!String.IsNullOrEmpty(textStr))
            {
                conversationWindow.SuspendLayout();

                // Columns are channel, sender and text; the Tag holds the colour index that the
                // draw handler uses for the first two cells.
                ListViewItem item = new ListViewItem(channel);
                item.Tag = CurrentColor;
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, transmit));
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, textStr));

                // Insert at top
                conversationWindow.Items.Insert(0, item);
                
                conversationWindow.ResumeLayout();
                conversationWindow.PerformLayout();
            }
                       
            commMessageWindow.BackColor = bgColor;
            commMessageWindow.Text = textStr;

            CullOldItems();

            ComputeHeight();

            // The multiplayer entry carries the resolved palette colour, not the index.
            simulation.Multiplayer.AddCommunication(new Common.Multiplayer.MPTypes.Communication(channel, transmit, textStr, Colors[CurrentColor], bgColor));
        }


        /// <summary>
        /// Inserts add one row at a time, so dropping the single oldest row at the bottom keeps the
        /// count at MAX_ITEM_COUNT.
        /// </summary>
        private void CullOldItems()
        {

           
            if (conversationWindow.Items.Count > MAX_ITEM_COUNT)
            {
                 conversationWindow.Items.RemoveAt(conversationWindow.Items.Count - 1);
            }
           
        }

        /// <summary>
        /// Only the row total is divided by DPIScale, for example header 24, 10 rows of 17 and
        /// scale 1.25 give 24 + 136 = 160.
        /// </summary>
        private void ComputeHeight()
        {
            int height = (int)Math.Ceiling(headerHeight + (conversationWindow.Items.Count * rowHeight) / simulation.DPIScale);

           
            // While rows exist the list only grows, an empty list is set to the computed height
            // plus 20, and 80 is the floor in both cases.
            if (conversationWindow.Items.Count > 0)
            {

                conversationWindow.Height = Math.Max(conversationWindow.Height, height);
            }
            else
            {
                conversationWindow.Height = height + 20;
            }

            if (conversationWindow.Height < 80)
            {
                conversationWindow.Height = 80;
            }
        
        }

        #region Communication Window Drawing Helpers

        /// <summary>
        /// Header painting is left to the default renderer; the handler exists to record the header
        /// height.
        /// </summary>
        private void conversationWindow_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            headerHeight = e.Bounds.Height;
            
        }

        /// <summary>
        /// Channel and sender cells get the conversation colour with a three-line bevel at their
        /// right edge, one lighter and two progressively darker; the message cell is drawn with
        /// default background and text.
        /// </summary>
        private void conversationWindow_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {

            rowHeight = e.Bounds.Height;
          

            if (e.ColumnIndex < 2)
            {

                Color myBackColor = Colors[(int)e.Item.Tag];
             
                FillBackGround(e.Graphics, e.Bounds, myBackColor);


                Color lightColor1 = Operations.Lighten(myBackColor, 0.2);
                Color darkColor1 = Operations.Darken(myBackColor, 0.45);
                Color darkColor2 = Operations.Darken(myBackColor, 0.75);

                DrawInterCellBorders(e.Graphics, e.Bounds, lightColor1, 1);
                DrawInterCellBorders(e.Graphics, e.Bounds, darkColor1, 2);
                DrawInterCellBorders(e.Graphics, e.Bounds, darkColor2, 3);

            

                e.DrawText();
            }
            else
            {
                e.DrawText();
                
            }


        }

        /// <summary>
        /// Draws a one-pixel vertical line offset pixels in from the right edge, spanning the full
        /// cell height.
        /// </summary>
        private void DrawInterCellBorders(Graphics g,Rectangle r,Color color,int offset)
        {

            using (Pen pen = new Pen(color))
            {
                g.DrawLine(pen, new Point(r.Width - offset + r.X, r.Y), new Point(r.Width - offset + r.X, r.Y + r.Height - 1));

            }
        }

        private void FillBackGround(Graphics g, Rectangle r,Color c)
        {

            using (SolidBrush b = new SolidBrush(c))
            {
                g.FillRectangle(b, r);

            }
         }

        #endregion

        #region Communication Window Resizing Helpers 
        /// <summary>
        /// Follows ContainsFocus down the control tree and returns the control that itself has
        /// focus, or null when nothing under the collection has it.
        /// </summary>
        private static Control getFocused(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (control.Focused == true)
                {
                    return control;
                }
                else if (control.ContainsFocus == true)
                {
                    return getFocused(control.Controls);
                }
            }
            return null;
        }

        /// <summary>
        /// Splitter drags take focus, so the focused control is remembered here and restored in
        /// splitContainer_MouseUp.
        /// </summary>
        private void splitContainer_MouseDown(object sender, MouseEventArgs e)
        {
            focused = getFocused(this.Controls);
        }

        /// <summary>
        /// Keeps the list one pixel wider than the left pane and gives the message column the
        /// remaining width, for example a 400 pixel pane with columns of 60 and 90 gives 401 and
        /// 251.
        /// </summary>
        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            conversationWindow.SuspendLayout();
            conversationWindow.Width = splitContainer1.Panel1.Width + 1;
            conversationWindow.Columns[2].Width = conversationWindow.Width - conversationWindow.Columns[0].Width - conversationWindow.Columns[1].Width;
            conversationWindow.ResumeLayout();
        }
   
        private void splitContainer_MouseUp(object sender, MouseEventArgs e)
        {
            if (focused != null)
            {

                focused.Focus();
                focused = null;
            }
            
        }

        #endregion Communication Window Resizing Helpers

        /// <summary>
        /// Right-clicking a row copies sender and message text, as "sender: text", to the notebook.
        /// </summary>
        private void conversationWindow_MouseDown(object sender, MouseEventArgs e)
        {


            ListViewHitTestInfo hti = conversationWindow.HitTest(e.X, e.Y);

            if (e.Button == MouseButtons.Right && hti.Item != null)
            {

                simulation.commSystem.ToNoteBook(hti.Item.SubItems[1].Text + ": " + hti.Item.SubItems[2].Text);
            }

        }


        private void TransceiverCommPanel_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Adds a closing row with empty channel and sender unless the completion setting
        /// suppresses it; the message label keeps its text and only changes colour, and the line is
        /// still sent to multiplayer.
        /// </summary>
        internal void CommEndConfirmation(string textStr, Color bgColor, int CurrentCol)
        {
            CurrentColor = CurrentCol;

            if ((bool)simulation.Settings["COMMUNICATIONCOMPLETEEXPERT"] == false)
            {
                conversationWindow.SuspendLayout();
                ListViewItem item = new ListViewItem("");
                item.Tag = CurrentColor;
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, ""));
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, textStr));

                // Insert at top
                conversationWindow.Items.Insert(0, item);

                conversationWindow.ResumeLayout();
                conversationWindow.PerformLayout();
            }



            commMessageWindow.BackColor = bgColor;

            CullOldItems();

            ComputeHeight();

            simulation.Multiplayer.AddCommunication(new Common.Multiplayer.MPTypes.Communication(textStr, Colors[CurrentColor], bgColor));

        }


        #region Auto Hiding

        /// <summary>
        /// Hiding is allowed only when there are no dynamic calls, no dynamic call in progress, no
        /// incoming calls, no current conversation other than a location call, and the form itself
        /// lacks focus.
        /// </summary>
        private bool CanHideTransceiverForm()
        {
            bool canHide = true;
            // Determine if a call should be hidden

            if (simulation.commSystem.HasDynamicCalls)
            {
                canHide = false;
            }

            if (simulation.commSystem.CallInProgressDynamic)
            {
                canHide = false;
            }

            if (simulation.commSystem.Incoming.Count > 0)
            {
                canHide = false;
            }

            if (simulation.commSystem.CurrentConversation != null && simulation.commSystem.CurrentConversation.IsLocationCall == false)
            {
                canHide = false;
            }

            if (this.Focused)
            {
                canHide = false;
            }
        
            return canHide;
        }

        /// <summary>
        /// Schedules hiding five seconds ahead when nothing is pending; otherwise shows the window
        /// and raises it if it was hidden.
        /// </summary>
        public void RecheckAutoHideConditions()
        {

            if (simulation != null)
            {


                if (CanHideTransceiverForm())
                {
                    // Hide the transceiver form when we are done

                    TimeToHideForm = DateTime.Now.AddSeconds(5);
                }
                else
                {
                    // Ensure the form is visible and at the front

                    if (this.Visible == false)
                    {
                        this.Show();
                        this.BringToFront();
                    }
                }
            }
        }

        /// <summary>
        /// Hide deadline checked by the timer; DateTime.MaxValue means none is scheduled.
        /// </summary>
        public DateTime TimeToHideForm {get;set;}

        /// <summary>
        /// Runs on Deactivate and starts the hide countdown only when no call still needs the
        /// player.
        /// </summary>
        private void Panel_Leave(object sender, EventArgs e)
        {


            

            if (CanHideTransceiverForm())
            {
                if (HideQuick)
                {

                    TimeToHideForm = DateTime.Now.AddSeconds(10);
                }
                else
                {
                    TimeToHideForm = DateTime.Now.AddSeconds(60);
                }

            }
         
        }


        /// <summary>
        /// Runs on Activated and cancels any pending hide while the window is in use.
        /// </summary>
        private void Panel_Enter(object sender, EventArgs e)
        {
            TimeToHideForm = DateTime.MaxValue;
        }

        /// <summary>
        /// Acts only when the auto-hide setting is on: hides once the deadline has passed,
        /// otherwise keeps pushing the deadline 10 seconds ahead while something is pending.
        /// </summary>
        void autoHideTimer_Tick(object sender, EventArgs e)
        {
            if (simulation != null)
            {
                if ((bool)(simulation.Settings["COMMUNICATIONAUTOHIDEEXPERT"]))
                {

                    if (CanHideTransceiverForm())
                    {
                        if (TimeToHideForm < DateTime.Now)
                        {
                            // Resetting the deadline stops the same expired deadline from hiding
                            // the window again after it is reshown.
                            TimeToHideForm = DateTime.MaxValue;
                            this.Hide();
                        }
                    }
                    else
                    {
                        TimeToHideForm = DateTime.Now.AddSeconds(10);
                    }

                    // Inside the last ten seconds the caption shows the whole seconds remaining,
                    // with localized words falling back to the given defaults; otherwise the plain
                    // title is restored.
                    TimeSpan ts = (TimeToHideForm - DateTime.Now);

                    if (ts.TotalSeconds < 10)
                    {
                        if (simulation != null && simulation.Loc != null)
                        {
                            string hidingIn = simulation.Loc.Get(90020, "hiding in...");
                            string seconds = simulation.Loc.Get(90016, "s");
                            this.Text = Title + String.Format("  ( {0} {1} {2} )", hidingIn, ts.Seconds, seconds);
                        }
                        else
                        {
                            this.Text = Title;
                        }

                    }
                    else
                    {
                        this.Text = Title;
                    }


                }
            }
        }


        #endregion Auto Hiding
        /// <summary>
        /// The timer is created in code rather than by the designer, so it is stopped and disposed
        /// here when the form closes.
        /// </summary>
        private void TransceiverCommPanel_FormClosed(object sender, FormClosedEventArgs e)
        {
           
            autoHideTimer.Stop();
            autoHideTimer.Dispose();

        }

      

      
       

    }
}
