using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.Vehicles;
using Common.Helpers;

namespace RenviRen.UI.HengeloComm_Gray
{
    /// <summary>
    /// The view class for communications panel based on a photo of a real Hengelo panel.
    /// </summary>
    public class HglLocationPanel : Form
    {

        #region asset reference

        /// <summary>
        /// A copy of the background photo that never gets drawn on. DrawSingleButtonDE copies the
        /// matching rectangle from it to wipe a button's old image before drawing the new one.
        /// </summary>
        Bitmap BASE = new Bitmap(global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.cpz_background);

        #endregion


        #region fields

        /// <summary>
        /// The model.
        /// </summary>
        internal HglLocationModel model;

        /// <summary>
        /// The button font
        /// </summary>
        Font BUTTON_FONT;

        /// <summary>
        /// The simulation
        /// </summary>
        RenviRen.Simulation.Sim simulation;

        /// <summary>
        /// Timer for hiding the form - private because it interacts directly with the form and displays form text
        /// </summary>
        Timer autoHideTimer;

        /// <summary>
        /// The 'regular' title of this form - used to display countdown.
        /// </summary>
        private string Title;

        /// <summary>
        /// Whether the form should hide after the short delay.
        /// </summary>
        public bool HideQuick;

        /// <summary>
        /// Whether the mouse button is held down on the canvas.
        /// </summary>
        private bool mouseIsDown;

        /// <summary>
        /// The bounds of the most recently pressed button.
        /// </summary>
        private Rectangle recentPress = Rectangle.Empty;

        /// <summary>
        /// The designer components.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The picture box the panel is drawn on.
        /// </summary>
        private PictureBox canvas;

        #endregion fields

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HglLocationPanel"/> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        public HglLocationPanel(RenviRen.Simulation.Sim simulation)
        {

            //windows
            this.InitializeComponent();

            //set the background picture of the panel
            canvas.Image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.cpz_background;

            // set the button font (the size of DPI scaling affects the positions so is dealt with during online drawing)
            BUTTON_FONT = new Font(FontFamily.GenericSansSerif, 7f * simulation.DPIScale);

            // Captured after InitializeComponent, before mouse moves write button names into Text.
            // The countdown is appended to this value rather than to whatever Text holds at the
            // time.
            Title = this.Text;

            this.simulation = simulation;

            // Created here, not in the designer, so it is not in components. Unload or FormClosed
            // has to dispose it.
            autoHideTimer = new Timer();
            // The countdown in the title is shown in whole seconds, so a one-second check is
            // enough.
            autoHideTimer.Interval = 1000; // check every sec if the form should be hidden
            autoHideTimer.Tick += autoHideTimer_Tick;
            autoHideTimer.Start();

            // A DateTime left at its default is already in the past, so the first tick would hide
            // the form at once.
            TimeToHideForm = DateTime.MaxValue; // prevent hiding at time 0

            //Create the model
            model = new HglLocationModel(this, simulation.commSystem);
            // Must come after the model exists, because the buttons to draw come from
            // model.buttons.
            this.DrawButtons();

            // until other stuff works, lights have to be turned off
            model.RedLight = false;
            model.WhiteLight = false;
        }


        #endregion constructors

        #region de-construction


        /// <summary>
        /// Disconnects the model and stops the auto-hide timer.
        /// </summary>
        public void Unload()
        {
            this.model.Disconnect();
            // The handler is removed before disposal so that no tick already queued runs against a
            // disconnected model.
            this.autoHideTimer.Tick -= autoHideTimer_Tick;
            this.autoHideTimer.Dispose();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region multiplayer

        /// <summary>
        /// Get this form's current state.
        /// </summary>
        public Common.Multiplayer.MPTypes.CommSystemLocationUpdate GetState()
        {
            return this.model.GetState();
        }

        /// <summary>
        /// A multi-player game only - kludged by copying lines from mouse-up method
        /// </summary>
        /// <param name="command">The button command.</param>
        /// <param name="multiPlayerClick">Whether the press came from a remote player.</param>
        /// <param name="multiPlayerUsername">The remote player's user name.</param>
        public void Press(string command, bool multiPlayerClick, string multiPlayerUsername)
        {
            // A remote press has no mouse-up to follow it, so it is released straight away, with
            // the same flag the local release uses.
            this.model.Press(command, multiPlayerClick, multiPlayerUsername);
            this.model.Release(command, true); //still needed when multiplayer
        }

        #endregion multiplayer

        #region properties

        /// <summary>
        /// Gets or sets a value indicating whether the mouse button is down.
        /// </summary>
        public bool MouseIsDown
        {
            get { return this.mouseIsDown; }
            set { this.mouseIsDown = value; }
        }

        /// <summary>
        /// Gets or sets the bounds of the most recently pressed button.
        /// </summary>
        public Rectangle RecentPress
        {
            get { return this.recentPress; }
            set { this.recentPress = value; }
        }

        #endregion properties

        #region view methods

        /// <summary>
        /// Draws the text label and a background for a button.
        /// </summary>
        private void DrawButtons()
        {

            // get a graphics object for the background
            using (Graphics g = Graphics.FromImage(canvas.Image))
            {
                // Labels are drawn once onto the canvas image here. ButtonChanged only redraws the
                // button images, so these labels stay as drawn.
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                // iterate through the buttons, drawing each
                Dictionary<string, LocationButton>.Enumerator e = this.model.buttons.GetEnumerator();
                while (e.MoveNext())
                {
                    // The label goes first. Each button image then overwrites its own rectangle,
                    // restored from BASE.
                    DrawLabel(e.Current.Value, g);
                    DrawSingleButtonDE(e.Current.Value, g);
                }
                
            }

            // Drawing into canvas.Image does not repaint the PictureBox. Invalidate makes the
            // change visible.
            canvas.Invalidate();
        }

        /// <summary>
        /// Draws the label of a button.
        /// </summary>
        /// <param name="locationButton">The location button.</param>
        /// <param name="g">The g.</param>
        private void DrawLabel(LocationButton locationButton, Graphics g)
        {
            // Measure the string to draw.
            SizeF textSize = g.MeasureString(locationButton.text, BUTTON_FONT);

            // Create point to start drawing centred text from
            PointF drawPoint = new PointF((locationButton.bounds.Width - textSize.Width) / 2F + locationButton.bounds.X, locationButton.bounds.Bottom - 2);

            // Draw string to screen.
            g.DrawString(locationButton.text, BUTTON_FONT, Brushes.Black, drawPoint);
        }

        /// <summary>
        /// Draws a single button.
        /// </summary>
        /// <param name="locationButton">The location button.</param>
        /// <param name="g">A graphics on which to draw the button.</param>
        private void DrawSingleButtonDE(LocationButton locationButton, Graphics g)
        {

            // Get the location of the button from the model.
            Point location = locationButton.bounds.Location;

            // Create rectangle to draw from.
            Rectangle destination = new Rectangle(location, HglLocationModel.BUTTON_SZ);

            // Fill the spot on the background with the background color of the panel.
            g.DrawImage(BASE, destination, destination, GraphicsUnit.Pixel);

            // Pressed is tested before lit in the switch below, so a button that is both shows the
            // pressed image.
            bool press = (locationButton.state & ButtonState.Pressed) == ButtonState.Pressed;
            bool lit = (locationButton.state & ButtonState.Lit) == ButtonState.Lit;

            Bitmap image = null;
            // Any colour not listed, including values added later, falls through to the white
            // images.
            switch (locationButton.color)
            {
                case ButtonColors.Red:
                    if (press) image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.red_down;
                    else if (lit) image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.red_on;
                    else image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.red;
                    break;
                case ButtonColors.Blue:
                      if (press) image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.blue_down;
                    else if (lit) image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.blue_on;
                    else image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.blue;
                    break;
                case ButtonColors.Green:
                    if (press) image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.green_down;
                    else if (lit) image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.green_on;
                    else image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.green;
                    break;
                case ButtonColors.Yellow:
                    if (press) image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.yellow_down;
                    else if (lit) image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.yellow_on;
                    else image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.yellow;
                    break;
                default:
                   if (press) image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.white_down;
                    else if (lit) image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.white_on;
                    else image = global::RenviRen.UI.HengeloComm.Resources_CPZ_DE.white;
                    break;
            }

            // Draw the image from the collection on to the panel.
            g.DrawImage(image, destination);
        }

        private void DrawSingleButton(LocationButton locationButton, Graphics g)
        {
        }

        #endregion

        #region mouse events


        private void canvas_MouseDown(object sender, MouseEventArgs e)
        {
            this.MouseIsDown = true;
            // Press records RecentPress, which lets a later drag out of the button release it.
            this.Press(e.Location);
        }

        private void canvas_MouseLeave(object sender, EventArgs e)
        {
            // Only the flag is cleared here; no release is sent to the model.
            this.MouseIsDown = false;
        }

        private void canvas_MouseUp(object sender, MouseEventArgs e)
        {
            this.MouseIsDown = false;
            // If the pointer is not over any button, nothing is released and RecentPress keeps its
            // bounds.
            this.Release(e.Location);
        }

        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {

            // While the button is held, dragging out of the pressed button's bounds releases it,
            // even before mouse-up.
            if (this.MouseIsDown)
            {

                // if the cursor is on a pressed buttn then nothing will happen
                if (this.RecentPress.IsEmpty == false)
                {
                    // if the cursor leaves the pressed button's bounds then the button is released
                    this.CheckIfLeftButton(e.Location);
                }
            }

            // This overwrites the countdown text. With auto-hide on, the next timer tick writes it
            // back.
            string buttonText;
            if (GetButtonName(e.Location, out buttonText))
            {
                // the name of the button under the cursor is shown in the title
                this.Text = buttonText;
            }
            else
            {
                this.Text = " ";
            }

        }

        private bool GetButtonName(Point point, out string text)
        {
            // Starts empty so that a point over no button returns false.
            text = string.Empty;

            Dictionary<string, LocationButton>.Enumerator en = this.model.buttons.GetEnumerator();
            while (en.MoveNext())
            {
                // The first button in dictionary order whose bounds contain the point wins.
                if (en.Current.Value.bounds.Contains(point))
                {

                    text = en.Current.Value.GetLocalised(simulation.Loc.Language);
                    break;
                }
            }

            // Multi-line labels become one line for the title, e.g. "AB\r\nCD" becomes "AB CD".
            text = text.Replace("\r\n", " ");
            text = text.Replace("  ", " ");

            // False when no button is under the point, or when its name is empty.
            return (!string.IsNullOrEmpty(text));
        }

        #endregion

        #region button operations

        private void CheckIfLeftButton(Point point)
        {
            Rectangle rectangle = RecentPress;
            // The top-left corner lies inside its own rectangle, because Rectangle.Contains
            // includes the left and top edges. Release therefore finds the same button, unless one
            // earlier in the dictionary also covers that point.
            if (rectangle.Contains(point) == false) this.Release(this.RecentPress.Location);
        }

        /// <summary>
        /// Checks for which button was pressed and passes this to the model.
        /// </summary>
        /// <param name="point">The point.</param>
        private void Press(Point point)
        {
            // Iterate throught the button collection.
            Dictionary<string, LocationButton>.Enumerator en = this.model.buttons.GetEnumerator();
            // The first button in dictionary order that contains the point is pressed, and only
            // that one.
            while (en.MoveNext())
            {
                // If the mouse is over the button.
                if (en.Current.Value.bounds.Contains(point))
                {
                    // Pass the command for this button from the model.
                    RecentPress = en.Current.Value.bounds;
                    // A local press carries false and an empty user name, unlike the remote path
                    // through Press(string, bool, string).
                    model.Press(en.Current.Key, false, "");
                    // Don't iterate through the rest of the collection.
                    break;
                }
            }
        }

        /// <summary>
        /// Determines whether the specified point is on a button.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>
        ///   <c>true</c> if the point is on a button; otherwise, <c>false</c>.
        /// </returns>
        private bool IsHitPoint(Point point)
        {
            // Iterate thorugh the buttons.
            Dictionary<string, LocationButton>.Enumerator en = this.model.buttons.GetEnumerator();
            bool returnResult = false;
            while (en.MoveNext())
            {
                // If the mous is over a button.
                if (en.Current.Value.bounds.Contains(point))
                {
                    returnResult = true;
                    break;
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Releases the button at a specfied point.
        /// </summary>
        /// <param name="point">The point.</param>
        private void Release(Point point)
        {
            // Iterate throught the buttons
            Dictionary<string, LocationButton>.Enumerator en = this.model.buttons.GetEnumerator();
            // Stays false when the point is over no button.
            bool commandSent = false;
            while (en.MoveNext())
            {
                // If the mouse is over the button
                if (en.Current.Value.bounds.Contains(point))
                {
                    // Release the button in the model.
                    model.Release(en.Current.Key, true);
                    commandSent = true;
                    // Don't iterate through the rest of the collection.
                    break;
                }
            }

            // RecentPress is cleared only after a real release, so the drag-out check keeps
            // working until one happens.
            if (commandSent == true) this.RecentPress = Rectangle.Empty;
        }

        #endregion

        #region view - model comms

        /// <summary>
        /// Updates a button in the view copmonent of the system.
        /// </summary>
        /// <param name="locationButton">The button to update.</param>
        internal void ButtonChanged(LocationButton locationButton)
        {
            // Create a graphics object for the canvas
            using (Graphics g = Graphics.FromImage(this.canvas.Image))
            {
                // Called by the model whenever a button's state changes. Only that button's
                // rectangle is redrawn.
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                // Redraw the button in its new state.
                DrawSingleButtonDE(locationButton, g);
            }

            // Tell the system to update the drawing on the panel.
            this.canvas.Invalidate();
        }

        #endregion

        #region keypresses

        /// <summary>
        /// Handles the KeyPress event of the HglLocationPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyPressEventArgs"/> instance containing the event data.</param>
        private void HglLocationPanel_KeyPress(object sender, KeyPressEventArgs e)
        {
           
        }

        /// <summary>
        /// A Multi-player game only - Determines which train to use for the match to handleoff sent by a remote player
        /// </summary>
        /// <param name="button">The button.</param>
        /// <param name="train">The train.</param>
        public void HandleMultiplayerTrainChoice(string button, Consist train)
        {
            // The remote choice is applied only when no incoming dynamic trains are queued for
            // that button.
            bool have_train_tp = this.model.CommSystem.DynamicIncoming[button].Count > 0;
            if (!have_train_tp) this.model.ProcessPortoPress(button, train);

        }

        #endregion

        #region hide form


        /// <summary>
        /// Gets or sets the time at which the form will be hidden.
        /// </summary>
        public DateTime TimeToHideForm { get; set; }

        /// <summary>
        /// The main loop form hiding mechanism - make sure call/train is finished before hiding the CPZ
        /// setting up this mechanism - all other elements depend of this mechanisms working correctly 
        /// </summary>
        private void HglLocationPanel_Leave(object sender, EventArgs e)
        {
            // The deadline is only set when hiding is allowed now. The timer still re-checks
            // CanHideCPZ before it hides. Example: leaving at 12:00:00 hides at 12:01:00, or at
            // 12:00:10 with HideQuick.
            if (this.CanHideCPZ())
            {
                // hide after 60 seconds of inactivity (or 10 seconds when quick hiding is selected) - player can reset timer by entering the form again
                if (this.HideQuick)
                    this.TimeToHideForm = DateTime.Now.AddSeconds(10);
                else
                    this.TimeToHideForm = DateTime.Now.AddSeconds(60);
            }
        } 


        /// <summary>
        /// Determines if the Cpz window can be hidden
        /// -- no dynamic call in progress/waiting - standard call could be in progress, but will need player to select the send
        /// -- no focus on the Cpz form
        /// </summary>
        private bool CanHideCPZ()
        {
            // Any one of the three conditions below blocks hiding.
            bool returnvalue = true;  // assume hide is possible

            // Dynamic call in progress or waiting so keep the cpz form open
            if (this.simulation.commSystem.HasDynamicCalls) returnvalue = false;
            if (this.simulation.commSystem.CallInProgressDynamic) returnvalue = false;
            // A focused form never hides, even with no dynamic calls.
            if (this.Focused) returnvalue = false;
                return returnvalue;
        }

        /// <summary>
        /// when the form gets focus, make sure the form cannot hide
        /// </summary>
        private void HglLocationPanel_Enter(object sender, EventArgs e)
        {
            // MaxValue keeps the deadline from ever passing until the next Leave sets a real one.
            this.TimeToHideForm = DateTime.MaxValue; // prevent hiding
            this.HideQuick = false;    // normal 60 seconds delay before hiding starts
        }

        /// <summary>
        /// when new dynamic call starts, note cpz could be hidden, so we have to recheck when mouse leaves
        /// </summary>
        public void RecheckAutoHideConditions()
        {
            // Five seconds of grace when nothing needs the panel.
            if (CanHideCPZ())
                TimeToHideForm = DateTime.Now.AddSeconds(5);
            else
            { // show the CPZ window as it is needed for the command
                // Shown only when hidden, so a visible panel is not brought forward again.
                if (!this.Visible)
                {
                    this.Show();
                    this.BringToFront();
                }
            }
        }


        /// <summary>
        /// This timer will check if form needs to be hidden and display a counter about this event
        /// While counter runs, player has the opportunity to reset the timer by entering the HglLocationPanel expert form
        /// Timer is called every second 
        /// </summary>
        private void autoHideTimer_Tick(object sender, EventArgs e)
        {
            // The setting must hold a boxed bool, or the unboxing throws. With it off, the form
            // never auto-hides and the title is left alone.
            if ((bool)simulation.Settings["COMMUNICATIONAUTOHIDEEXPERT"])
            {
                if (CanHideCPZ())
                { // all criteria met, should hide soon
                    // Reached only while CanHideCPZ holds. A MaxValue deadline never passes.
                    if (TimeToHideForm < DateTime.Now)
                    { // countdown reached 0 so hide
                        // Reset before Hide so the following ticks do not hide again. The next
                        // Leave sets a fresh deadline.
                        this.TimeToHideForm = DateTime.MaxValue;    // prevent firing this event again
                        // The next Leave uses the normal 60-second delay.
                        this.HideQuick = false;
                        this.Hide();
                    }
                }
                else // can not hide, so reset counter
                    this.TimeToHideForm = DateTime.Now.AddSeconds(+10);


                // with autohide, you count down on the title of the hglLocation form
                TimeSpan TimeLeft = this.TimeToHideForm - DateTime.Now;
                // Example: a deadline 7.4 s away gives TotalSeconds 7.4 and Seconds 7, so the
                // title reads Title plus "( hiding in... 7 s )". A MaxValue deadline shows the
                // plain Title.
                if (TimeLeft.TotalSeconds < 10)
                {
                    string HidingText = "";
                    // Before Loc is set, both text parts stay empty and only the number is shown.
                    if (this.simulation.Loc != null)    // make sure not during startup
                        HidingText = simulation.Loc.Get(90020, "hiding in...");
                    string SecondsUnit = "";
                    if (this.simulation.Loc != null)   // make sure not during startup
                        SecondsUnit = simulation.Loc.Get(90016, "s");
                    this.Text = Title + String.Format("  ( {0} {1} {2} )", HidingText, TimeLeft.Seconds, SecondsUnit);
                }
                else
                    this.Text = Title;

            }

        }  // end timertick

        private void HglLocationPanel_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stopped and disposed here too, for a close that happens without Unload.
            autoHideTimer.Stop();
            autoHideTimer.Dispose();
        }

        #endregion hide form

        #region designer

        /// <summary>
        /// Builds the controls of the form.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HglLocationPanel));
            this.canvas = new PictureBox();
            ((ISupportInitialize)this.canvas).BeginInit();
            this.SuspendLayout();
            // 
            // canvas
            // 
            this.canvas.Image = (Image)resources.GetObject("canvas.Image");
            this.canvas.Location = new Point(0, 0);
            this.canvas.Name = "canvas";
            this.canvas.Size = new Size(553, 197);
            this.canvas.SizeMode = PictureBoxSizeMode.AutoSize;
            this.canvas.TabIndex = 0;
            this.canvas.TabStop = false;
            this.canvas.MouseLeave += new EventHandler(this.canvas_MouseLeave);
            this.canvas.MouseMove += new MouseEventHandler(this.canvas_MouseMove);
            this.canvas.MouseDown += new MouseEventHandler(this.canvas_MouseDown);
            this.canvas.MouseUp += new MouseEventHandler(this.canvas_MouseUp);
            // 
            // HglLocationPanel
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(550, 197);
            this.ControlBox = false;
            this.Controls.Add(this.canvas);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MinimizeBox = false;
            this.Name = "HglLocationPanel";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = " ";
            this.Activated += new EventHandler(this.HglLocationPanel_Enter);
            this.FormClosed += new FormClosedEventHandler(this.HglLocationPanel_FormClosed);
            this.Deactivate += new EventHandler(this.HglLocationPanel_Leave);
            this.KeyPress += new KeyPressEventHandler(this.HglLocationPanel_KeyPress);
            ((ISupportInitialize)this.canvas).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion designer

    }
}
