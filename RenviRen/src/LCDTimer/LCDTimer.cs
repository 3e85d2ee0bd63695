using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenviRen;

namespace LCDTimer
{
    /// <summary>
    /// Control to draw a timer lcd.
    /// </summary>
    public class LCDTimer : UserControl
    {
        #region time portion enum

        /// <summary>
        /// Portion of time display to draw
        /// </summary>
        private enum TimePortion { HourTens, HourUnits, MinuteTens, MinuteUnits, SecondTens, SecondUnits };

        #endregion
        
        
        #region fields

        /// <summary>
        /// The time to draw
        /// </summary>
        private DateTime time;

        /// <summary>
        /// -1 never equals a digit, so the first Parse draws all six digits.
        /// </summary>
        private int hourTens = -1, hourUnits = -1, minuteTens = -1, minuteUnits = -1, secondTens = -1, secondUnits = -1;

        /// <summary>
        /// Whether the graphic must be redrawn
        /// </summary>
        private bool updateRequired;

        /// <summary>
        /// The position of each time portion on the canvas.
        /// </summary>
        private Dictionary<TimePortion, Point> bitmapLocations = new Dictionary<TimePortion, Point>();

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.PictureBox timerCanvas;

        private System.Windows.Forms.ImageList largeImages;

        private System.Windows.Forms.ImageList smallImages;


        #endregion fields


        #region properties

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public System.DateTime Time
        {
            get { return this.time; }
            set 
            { 
                this.time = value;
                // Every assignment reparses, even of the same time. The digit setters skip digits
                // that have not changed.
                this.Parse();
            }
            
        }

        /// <summary>
        /// Gets or sets the hour tens.
        /// </summary>
        /// <value>The hour tens.</value>
        private int HourTens
        {
            get { return this.hourTens; }

            set
            {
                // Only changed digits are drawn. Example: 12:34:59 to 12:35:00 redraws minute
                // units, second tens and second units; minute tens stays 3.
                if (this.hourTens != value)
                {
                    this.hourTens = value;
                    // Draws straight into the canvas image. The single Invalidate is left to
                    // Parse.
                    using (Graphics g = Graphics.FromImage(this.timerCanvas.Image))
                    {
                        DrawValue(g, TimePortion.HourTens, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the hour units.
        /// </summary>
        /// <value>The hour units.</value>
        private int HourUnits
        {
            get { return this.hourUnits; }

            set
            {
                if (this.hourUnits != value)
                {
                    this.hourUnits = value;
                    using (Graphics g = Graphics.FromImage(this.timerCanvas.Image))
                    {
                        DrawValue(g, TimePortion.HourUnits, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the minute tens.
        /// </summary>
        /// <value>The minute tens.</value>
        private int MinuteTens
        {
            get { return this.minuteTens; }

            set
            {
                if (this.minuteTens != value)
                {
                    this.minuteTens = value;
                    using (Graphics g = Graphics.FromImage(this.timerCanvas.Image))
                    {
                        DrawValue(g, TimePortion.MinuteTens, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the minute units.
        /// </summary>
        /// <value>The minute units.</value>
        private int MinuteUnits
        {
            get { return this.minuteUnits; }

            set
            {
                if (this.minuteUnits != value)
                {
                    this.minuteUnits = value;
                    using (Graphics g = Graphics.FromImage(this.timerCanvas.Image))
                    {
                        DrawValue(g, TimePortion.MinuteUnits, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the second tens.
        /// </summary>
        /// <value>The second tens.</value>
        private int SecondTens
        {
            get { return this.secondTens; }

            set
            {
                if (this.secondTens != value)
                {
                    this.secondTens = value;
                    using (Graphics g = Graphics.FromImage(this.timerCanvas.Image))
                    {
                        DrawValue(g, TimePortion.SecondTens, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the second units.
        /// </summary>
        /// <value>The second units.</value>
        private int SecondUnits
        {
            get { return this.secondUnits; }

            set
            {
                if (this.secondUnits != value)
                {
                    this.secondUnits = value;
                    using (Graphics g = Graphics.FromImage(this.timerCanvas.Image))
                    {
                        DrawValue(g, TimePortion.SecondUnits, value);
                    }
                }
            }
        }
              
        #endregion properties



        /// <summary>
        /// Initializes a new instance of the <see cref="LCDTimer"/> class.
        /// </summary>
        public LCDTimer()
        {
            this.AutoScaleMode = AutoScaleMode.None;
            this.InitializeComponent();

            // Every TimePortion needs an entry, because DrawUsingImageList looks it up by key. The
            // seconds sit lower (y 10) to line up with the smaller digit images.
            this.bitmapLocations.Add(TimePortion.HourTens, new Point(6, 3));
            this.bitmapLocations.Add(TimePortion.HourUnits, new Point(22, 3));
            this.bitmapLocations.Add(TimePortion.MinuteTens, new Point(50, 3));
            this.bitmapLocations.Add(TimePortion.MinuteUnits, new Point(67, 3));
            this.bitmapLocations.Add(TimePortion.SecondTens, new Point(93, 10));
            this.bitmapLocations.Add(TimePortion.SecondUnits, new Point(107, 10));
        }
              
        #region draw
        
        /// <summary>
        /// Draws a value for a specific time portion.
        /// </summary>
        /// <param name="g">The g.</param>
        /// <param name="portion">The portion.</param>
        /// <param name="value">The value.</param>
        private void DrawValue(Graphics g, TimePortion portion, int value)
        {
            // draw the appropriate portion
            switch (portion)
            {

                // Hours and minutes use the large digit images, seconds the small ones.
                case (TimePortion.HourTens):
                    this.DrawUsingImageList(g, value, portion, this.largeImages);
                    break;

                case (TimePortion.HourUnits):
                    this.DrawUsingImageList(g, value, portion, this.largeImages);
                    break;

                case (TimePortion.MinuteTens):
                    this.DrawUsingImageList(g, value, portion, this.largeImages);
                    break;

                case (TimePortion.MinuteUnits):
                    this.DrawUsingImageList(g, value, portion, this.largeImages);
                    break;

                case (TimePortion.SecondTens):
                    this.DrawUsingImageList(g, value, portion, this.smallImages);
                    break;

                case (TimePortion.SecondUnits):
                    this.DrawUsingImageList(g, value, portion, this.smallImages);
                    break;

                default:
                    break;
            }

            // Marks the canvas dirty so Parse invalidates once after all six digits rather than
            // six times.
            this.UpdateRequired = true;
        }
        
        /// <summary>
        /// Draws a value out of the image list.
        /// </summary>
        /// <param name="g">The graphics to draw to.</param>
        /// <param name="value">The value to draw.</param>
        /// <param name="portion">The portion of output to draw to.</param>
        /// <param name="imageList">The image list.</param>
        private void DrawUsingImageList(Graphics g, int value, TimePortion portion, System.Windows.Forms.ImageList imageList)
        {
            // draw the image out of the image list if it is available
            if (imageList.Images.Count > value)
            {
                // Only Parse supplies values, all in 0–9 (hour tens 0–2). A value at or beyond the
                // image count draws nothing.
                g.DrawImage
                    (
                        imageList.Images[value],
                        new Rectangle(this.bitmapLocations[portion], imageList.ImageSize),
                        new Rectangle(new Point(0, 0), imageList.ImageSize),
                        GraphicsUnit.Pixel
                    );
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [display contents are invalidated].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [display contents are invalidated]; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateRequired
        {
            get { return this.updateRequired; }
            set { this.updateRequired = value; }
        }

        /// <summary>
        /// Parses the time and draws the output.
        /// </summary>
        private void Parse()
        {
            //ignore the fractions of a second

            SecondUnits = Time.Second % 10;
            // Example: 09:05:47 gives hours 0 and 9, minutes 0 and 5, seconds 4 and 7.
            SecondTens = Time.Second / 10;
            MinuteUnits = Time.Minute % 10;
            MinuteTens = Time.Minute / 10;
            HourUnits = Time.Hour % 10;
            HourTens = Time.Hour / 10;

            // One repaint per time change, then the flag is cleared for the next Parse.
            if (this.UpdateRequired) {
                this.timerCanvas.Invalidate(); 
                this.UpdateRequired = false;
            }
        }

        /// <summary>
        /// Draws an blank background for the clock when it is paused
        /// </summary>
        internal void DrawBlank()
        {
            // The base image covers all six digit positions. The backing fields below are set
            // directly, so the drawing setters do not run and the display stays blank until the
            // next Time assignment.
            using (Graphics blankGraphics = Graphics.FromImage(this.timerCanvas.Image))
            {
                blankGraphics.DrawImage(RenviRen.Properties.Resources.lcd_base1, new Point(0, 0));
            }
            // DrawBlank does not go through UpdateRequired, so it invalidates here itself.
            this.timerCanvas.Invalidate();

            // also make sure that whenever clock is resumed, all digits are redrawn
            this.secondUnits = -1;
            this.secondTens = -1;
            this.minuteUnits = -1;
            this.minuteTens = -1;
            this.hourUnits = -1;
            this.hourTens = -1;
        }


        #endregion

        #region designer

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

        /// <summary>
        /// Builds the controls of the clock.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LCDTimer));
            this.timerCanvas = new System.Windows.Forms.PictureBox();
            this.largeImages = new System.Windows.Forms.ImageList(this.components);
            this.smallImages = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)this.timerCanvas).BeginInit();
            this.SuspendLayout();
            // 
            // timerCanvas
            // 
            this.timerCanvas.Image = RenviRen.Properties.Resources.lcd_base1;
            this.timerCanvas.Location = new System.Drawing.Point(0, 0);
            this.timerCanvas.Name = "timerCanvas";
            this.timerCanvas.Size = new System.Drawing.Size(124, 29);
            this.timerCanvas.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.timerCanvas.TabIndex = 0;
            this.timerCanvas.TabStop = false;
            // 
            // largeImages
            // 
            this.largeImages.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("largeImages.ImageStream");
            this.largeImages.TransparentColor = System.Drawing.Color.Transparent;
            this.largeImages.Images.SetKeyName(0, "lcd_large_0.png");
            this.largeImages.Images.SetKeyName(1, "lcd_large_1.png");
            this.largeImages.Images.SetKeyName(2, "lcd_large_2.png");
            this.largeImages.Images.SetKeyName(3, "lcd_large_3.png");
            this.largeImages.Images.SetKeyName(4, "lcd_large_4.png");
            this.largeImages.Images.SetKeyName(5, "lcd_large_5.png");
            this.largeImages.Images.SetKeyName(6, "lcd_large_6.png");
            this.largeImages.Images.SetKeyName(7, "lcd_large_7.png");
            this.largeImages.Images.SetKeyName(8, "lcd_large_8.png");
            this.largeImages.Images.SetKeyName(9, "lcd_large_9.png");
            // 
            // smallImages
            // 
            this.smallImages.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("smallImages.ImageStream");
            this.smallImages.TransparentColor = System.Drawing.Color.Transparent;
            this.smallImages.Images.SetKeyName(0, "lcd_small_0.png");
            this.smallImages.Images.SetKeyName(1, "lcd_small_1.png");
            this.smallImages.Images.SetKeyName(2, "lcd_small_2.png");
            this.smallImages.Images.SetKeyName(3, "lcd_small_3.png");
            this.smallImages.Images.SetKeyName(4, "lcd_small_4.png");
            this.smallImages.Images.SetKeyName(5, "lcd_small_5.png");
            this.smallImages.Images.SetKeyName(6, "lcd_small_6.png");
            this.smallImages.Images.SetKeyName(7, "lcd_small_7.png");
            this.smallImages.Images.SetKeyName(8, "lcd_small_8.png");
            this.smallImages.Images.SetKeyName(9, "lcd_small_9.png");
            // 
            // LCDTimer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.timerCanvas);
            this.Name = "LCDTimer";
            this.Size = new System.Drawing.Size(124, 29);
            ((System.ComponentModel.ISupportInitialize)this.timerCanvas).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion designer
    }
}
