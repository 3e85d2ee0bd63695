using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen;
using Common.Helpers;

namespace RenviRen.UI
{
    /// <summary>
    /// Window showing the simulation time on an LCD clock.
    /// </summary>
    public class LCDTime : System.Windows.Forms.Form
    {


        /// <summary>
        /// Created in the constructor rather than the designer, so components does not own it.
        /// Unload disposes it.
        /// </summary>
        private System.Windows.Forms.Timer BlinkTimer;
        /// <summary>
        /// The simulation.
        /// </summary>
        private Sim simulation;

        /// <summary>
        /// Toggles on every tick while paused. True means the next tick draws the digits blank.
        /// </summary>
        private bool blink;

        private System.ComponentModel.IContainer components;

        private global::LCDTimer.LCDTimer lcdTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="LCDTime"/> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        public LCDTime(RenviRen.Simulation.Sim simulation)
        {
            this.InitializeComponent();

            this.BlinkTimer = new System.Windows.Forms.Timer();
            // One blank-and-show cycle takes 2 × 800 ms = 1.6 s.
            this.BlinkTimer.Interval = 800;
            this.BlinkTimer.Tick += new System.EventHandler(BlinkTimer_Tick);
            this.BlinkTimer.Start();

            this.simulation = simulation;
            // The simulation timer holds these handlers, so Unload must remove them or this form
            // stays referenced.
            this.simulation.timer.OnTick += new SimTimerTick(timer_OnTick);
            this.simulation.timer.onPause += new OnPause(timer_onPause);
            this.simulation.timer.onResume += new OnResume(timer_onResume);
            // Shows the current time at once rather than waiting for the first simulation tick.
            this.lcdTimer.Time = simulation.timer.Now;

        }

        protected override void OnPaintBackground(PaintEventArgs p)
        {
            if (this.BackgroundImage != null)
            {
                // The face plate is stretched to the client size. Low interpolation keeps this
                // cheap on each repaint.
                p.Graphics.InterpolationMode = InterpolationMode.Low;
                p.Graphics.DrawImage(this.BackgroundImage, 0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
            }
            else
            {
                base.OnPaintBackground(p);
            }
        } 

        #region Blink

        /// <summary>
        /// Blinks the clock while the simulation is paused.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void BlinkTimer_Tick(object sender, EventArgs e)
        {
            // Only blinks while paused. When running, timer_OnTick keeps the digits current.
            if (this.simulation.timer.Paused)
            {
                if (this.blink) this.lcdTimer.DrawBlank();
                else this.lcdTimer.Time = this.simulation.timer.Now;
                this.blink = !this.blink;
            }
        }

        #endregion Blink

        #region pause

        /// <summary>
        /// Shows the current time when the simulation resumes.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        private void timer_onResume(object sender)
        {
            // If the last blink blanked the display, DrawBlank reset every digit to -1, so this
            // redraws all six.
            this.lcdTimer.Time = this.simulation.timer.Now;
        }

        /// <summary>
        /// Updates the clock when the simulation pauses.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        private void timer_onPause(object sender)
        {
            // The LCD timer is informed of the new time so it can be displayed immediatly after the resume of the simulation
            if (this.blink) this.lcdTimer.DrawBlank();
            else this.lcdTimer.Time = this.simulation.timer.Now;
        }

        #endregion

        #region sim timer events

        /// <summary>
        /// Shows the current simulation time.
        /// </summary>
        private void timer_OnTick(object sender, EventArgs e)
        {
            // Only digits that changed are redrawn, via the LCDTimer setters.
            this.lcdTimer.Time = this.simulation.timer.Now;
        }
        
        /// <summary>
        /// Unloads this instance.
        /// </summary>
        public void Unload()
        {
            try
            {            
                this.simulation.timer.OnTick -= new SimTimerTick(timer_OnTick);
                this.simulation.timer.OnTick -= new SimTimerTick(timer_OnTick);
                this.simulation.timer.onPause -= new OnPause(timer_onPause);
                this.simulation.timer.onResume -= new OnResume(timer_onResume);

                this.BlinkTimer.Tick -= new System.EventHandler(BlinkTimer_Tick);
                    BlinkTimer.Dispose();
                this.simulation = null;
            }
            catch  // cleanup crashed because dispose is operated on objects by other dispose !!

            {
            }


        } 


        #endregion sim timer events

        #region form actions

        /// <summary>
        /// Handles the FormClosing event of the LCDTime control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
        private void LCDTime_FormClosing(object sender, FormClosingEventArgs e)
	    {
            // if the window close is initiated by the user then cance the close and just hide.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Only a user close is turned into a hide, which keeps the window and its
                // subscriptions for reuse. Closes for other reasons go ahead.
                e.Cancel = true;
                this.Hide();
            }
            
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

        #region designer

        /// <summary>
        /// Builds the controls of the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.lcdTimer = new global::LCDTimer.LCDTimer();
            this.SuspendLayout();
            // 
            // lcdTimer
            // 
            this.lcdTimer.Location = new System.Drawing.Point(38, 84);
            this.lcdTimer.Name = "lcdTimer";
            this.lcdTimer.Size = new System.Drawing.Size(124, 29);
            this.lcdTimer.TabIndex = 0;
            this.lcdTimer.Time = new System.DateTime(2009, 4, 20, 23, 40, 21, 531);
            this.lcdTimer.UpdateRequired = false;
            // 
            // LCDTime
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = global::RenviRen.Properties.Resources.lcd_face_plate;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(199, 196);
            this.Controls.Add(this.lcdTimer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "LCDTime";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = " ";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LCDTime_FormClosing);
            this.ResumeLayout(false);
        }

        #endregion designer
 
    }
}
