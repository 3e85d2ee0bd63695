/*
 * Shows a larger platform board with the same four digit boxes, platform code scroller and drawn
 * sign as the smaller unit, plus a second scroller for the train type. Assigning Track loads the
 * time, platform code and target train type, then subscribes to four track events, so later time,
 * platform and train type changes flow into Time, Index and TrainType. Each scroller's tick writes
 * its index back to the track's CurrentPlatformCode or CurrentPlatformTrainType, and Start hands
 * both scrollers the simulation timer taken from Track. Unload removes these subscriptions and
 * disposes the digit images built in the constructor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using RenviRen.Infrastructure;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Common.Helpers;

namespace Signals_Basic.PlatformAnnounce
{
    public class PlatformUnitLarge  : GenericPlatformUnit
    {


        private Track track;
        /// <summary>
        /// When true, the digit boxes are held at target 0 and incoming times are stored without
        /// being shown.
        /// </summary>
        private bool showBlank;
        /// <summary>
        /// MinValue or MaxValue stands for no time and is drawn as target 0 on all four boxes.
        /// </summary>
        private DateTime time = DateTime.MinValue;

        private System.ComponentModel.IContainer components;
        private PlatformBox hoursTens;
        private PlatformBox hoursUnits;
        private PlatformBox minutesTens;
        private PlatformBox minutesUnits;
        private PictureBox platformSign;
        private PlatformScroller platformScroller;
        private PlatformScroller platformScroller1;
        /// <summary>
        /// Second scroller, driven by the track's train type in the same way platformScroller is
        /// driven by its platform code.
        /// </summary>
        private PlatformScroller trainTypeplatformScroller;

        public DateTime Time
        {
            get { return time; }
            // A time set while blanked is kept in the field and shown once ShowBlank is cleared.
            set { time = value; if (!ShowBlank) SetTime(); }
        }

        public override Track Track
        {
            get { return track; }
            // Handlers for all four events are removed before being added again, so reassigning
            // the same track does not double them. Initial values go straight to ConfigureTime and
            // each scroller's Configure; after that, only the event handlers move the display.
            set
            {
                if (track != null && value != null)
                {
                    this.track.onPlatformTimeChange -= new OnPlatformTimeChange(track_onPlatformTimeChange);
                    this.track.onPlatformTargetIndexTimeChange -= new OnPlatformTargetIndexChange(track_onPlatformTargetIndexTimeChange);
                    this.track.onPlatformTargetTrainTypeChange -= new OnPlatformTargetTrainTypeChange(track_onPlatformTargetTrainTypeChange);
                    this.track.onPlatformTrainTypeChange -= new OnPlatformTrainTypeChange(track_onPlatformTrainTypeChange);
                }

                track = value;

                if (track != null)
                {

                    // Sets the field directly so SetTime does not run in addition to
                    // ConfigureTime.
                    this.time = track.PlatformTime;
                    if (!ShowBlank) ConfigureTime(track.PlatformTime);

                    this.platformScroller.Description = this.track.Description;

                    this.platformScroller.Configure(track.TargetPlatformCode);
                    // The train type scroller starts at the track's target train type, just as the
                    // platform scroller starts at its target code.
                    this.trainTypeplatformScroller.Configure(track.TargetTrainType);
                    
                    this.track.onPlatformTimeChange += new OnPlatformTimeChange(track_onPlatformTimeChange);
                    this.track.onPlatformTargetIndexTimeChange += new OnPlatformTargetIndexChange(track_onPlatformTargetIndexTimeChange);
                    this.track.onPlatformTargetTrainTypeChange += new OnPlatformTargetTrainTypeChange(track_onPlatformTargetTrainTypeChange);
                    this.track.onPlatformTrainTypeChange += new OnPlatformTrainTypeChange(track_onPlatformTrainTypeChange);
                }
            }
        }

        private void track_onPlatformTrainTypeChange(Track track)
        {
            
        }

        /// <summary>
        /// A change in the target train type becomes the train type scroller's new target through
        /// TrainType.
        /// </summary>
        private void track_onPlatformTargetTrainTypeChange(Track track)
        {
            this.TrainType = track.TargetTrainType;
        }

        /// <summary>
        /// A change in the target platform code becomes the platform scroller's target through
        /// Index.
        /// </summary>
        private void track_onPlatformTargetIndexTimeChange(Track track)
        {
            this.Index = track.TargetPlatformCode;
        }

        private void track_onPlatformTimeChange(Track track)
        {
            this.Time = track.PlatformTime;
        }

        /// <summary>
        /// Digit d becomes target d + 1, so 0 stays free for blank; 09:05 gives 1, 10, 1 and 6.
        /// Only targets are set, while ConfigureTime also calls Configure.
        /// </summary>
        private void SetTime()
        {
            if (time != DateTime.MinValue && time != DateTime.MaxValue)
            {
                this.hoursTens.Target = time.Hour / 10 + 1;
                this.hoursUnits.Target = time.Hour % 10 + 1;
                this.minutesTens.Target = time.Minute / 10 + 1;
                this.minutesUnits.Target = time.Minute % 10 + 1;
            }
            else
            {
                this.hoursTens.Target = 0;
                this.hoursUnits.Target = 0;
                this.minutesTens.Target = 0;
                this.minutesUnits.Target = 0;
            }
        }

        /// <summary>
        /// Uses the SetTime mapping and then passes each target to Configure, as the Track setter
        /// does on assignment. The parameter hides the field of the same name, which stays
        /// unchanged.
        /// </summary>
        public void ConfigureTime(DateTime time)
        {
            if (time != DateTime.MinValue && time != DateTime.MaxValue)
            {
                this.hoursTens.Target = time.Hour / 10 + 1;
                this.hoursUnits.Target = time.Hour % 10 + 1;
                this.minutesTens.Target = time.Minute / 10 + 1;
                this.minutesUnits.Target = time.Minute % 10 + 1;

                this.hoursTens.Configure(this.hoursTens.Target);
                this.hoursUnits.Configure(this.hoursUnits.Target);
                this.minutesTens.Configure(this.minutesTens.Target);
                this.minutesUnits.Configure(this.minutesUnits.Target);
            }
            else
            {
                this.hoursTens.Target = 0;
                this.hoursUnits.Target = 0;
                this.minutesTens.Target = 0;
                this.minutesUnits.Target = 0;

                this.hoursTens.Configure(this.hoursTens.Target);
                this.hoursUnits.Configure(this.hoursUnits.Target);
                this.minutesTens.Configure(this.minutesTens.Target);
                this.minutesUnits.Configure(this.minutesUnits.Target);
            }
        }

        /// <summary>
        /// Overrides the base property. Turning it on zeroes every target, and turning it off
        /// redraws the stored time through SetTime.
        /// </summary>
        public override bool ShowBlank
        {
            get { return showBlank; }
            set
            {
                showBlank = value;
                if (showBlank)
                {
                    this.hoursTens.Target = 0;
                    this.hoursUnits.Target = 0;
                    this.minutesTens.Target = 0;
                    this.minutesUnits.Target = 0;
                }
                else
                    SetTime();
            }
        }

        /// <summary>
        /// After the designer layout, each box receives its own Bitmap copy of the digit images for
        /// Unload to dispose. The platform scroller gets 11 sections and the train type scroller
        /// 10, replacing the designer's 0.
        /// </summary>
        public PlatformUnitLarge()
        {

            this.AutoScaleMode = AutoScaleMode.None;
            InitializeComponent();

            this.hoursTens.Image = new Bitmap(Properties.Resources.platform_box_large_numbers);
            this.hoursUnits.Image = new Bitmap(Properties.Resources.platform_box_large_numbers);
            this.minutesTens.Image = new Bitmap(Properties.Resources.platform_box_small_numbers);
            this.minutesUnits.Image = new Bitmap(Properties.Resources.platform_box_small_numbers);

            this.platformScroller.TotalSections = 11;

            // Both tick handlers write into Track, so a track must be assigned before the
            // scrollers tick.
            this.platformScroller.onScrollTick += new OnScrollTick(platformScroller_onScrollTick);
            this.trainTypeplatformScroller.onScrollTick += new OnScrollTick(trainTypeplatformScroller_onScrollTick);

            this.trainTypeplatformScroller.TotalSections = 10;
        }

        /// <summary>
        /// Undoes the four track subscriptions and both scroll subscriptions, unloads the boxes,
        /// disposes the images from the constructor, and detaches both scrollers from the timer.
        /// </summary>
        public override void Unload()
        {

            this.track.onPlatformTimeChange -= new OnPlatformTimeChange(track_onPlatformTimeChange);
            this.track.onPlatformTargetIndexTimeChange -= new OnPlatformTargetIndexChange(track_onPlatformTargetIndexTimeChange);
            this.track.onPlatformTargetTrainTypeChange -= new OnPlatformTargetTrainTypeChange(track_onPlatformTargetTrainTypeChange);
            this.track.onPlatformTrainTypeChange -= new OnPlatformTrainTypeChange(track_onPlatformTrainTypeChange);

            this.platformScroller.onScrollTick -= new OnScrollTick(platformScroller_onScrollTick);
            this.trainTypeplatformScroller.onScrollTick -= new OnScrollTick(trainTypeplatformScroller_onScrollTick);

            this.hoursTens.Unload();
            this.hoursUnits.Unload();
            this.minutesTens.Unload();
            this.minutesUnits.Unload();
            this.hoursTens.Image.Dispose();
            this.hoursUnits.Image.Dispose();
            this.minutesTens.Image.Dispose();
            this.minutesUnits.Image.Dispose();
            this.platformScroller.Timer = null;
            this.trainTypeplatformScroller.Timer = null;
        }

        /// <summary>
        /// Writes the train type scroller's index back to the track as its current train type.
        /// </summary>
        private void trainTypeplatformScroller_onScrollTick(PlatformScroller scroller, int index)
        {
            this.Track.CurrentPlatformTrainType = index;
        }

        /// <summary>
        /// Writes the platform scroller's index back to the track as its current platform code.
        /// </summary>
        private void platformScroller_onScrollTick(PlatformScroller scroller, int index)
        {
            this.Track.CurrentPlatformCode = index;
        }

        /// <summary>
        /// Both scrollers share the simulation timer reached through Track, so Start needs Track
        /// set; Pause stops only the four boxes.
        /// </summary>
        public override void Start()
        {
            this.hoursTens.Start();
            this.hoursUnits.Start();
            this.minutesTens.Start();
            this.minutesUnits.Start();
            this.platformScroller.Timer = this.Track.simulation.timer;
            this.trainTypeplatformScroller.Timer = this.Track.simulation.timer;
        }

        public override void Pause()
        {
            this.hoursTens.Pause();
            this.hoursUnits.Pause();
            this.minutesTens.Pause();
            this.minutesUnits.Pause();
        }

        public override Image PlatformScrollerImage
        {
            get { return this.platformScroller.Image; }
            set { this.platformScroller.Image = value; }
        }

        public override System.Drawing.Image TrainTypePlatformScrollerImage
        {
            get { return this.trainTypeplatformScroller.Image; }
            set { this.trainTypeplatformScroller.Image = value; }
        }

        /// <summary>
        /// Maps to the train type scroller's target; SetTrainTypePosition sets its current position
        /// instead.
        /// </summary>
        public override int TrainType
        {
            get { return this.trainTypeplatformScroller.Target; }
            set { this.trainTypeplatformScroller.Target = value; }
        }

        public override int Index
        {
            get { return this.platformScroller.Target; }
            set { this.platformScroller.Target = value; }
        }

        /// <summary>
        /// Draws the sign as in the smaller unit, but with larger fonts of 22, 60 and 24 points, a
        /// fourth 18 point font for long suffixes, and a 12 pixel pull between number and suffix.
        /// </summary>
        public override void SetTitle(string trackTitle, string number)
        {
            if (this.platformSign.Image != null)
                this.platformSign.Image.Dispose();

            this.platformSign.Image = new Bitmap(platformSign.Width, platformSign.Height);
            using (Graphics g = Graphics.FromImage(this.platformSign.Image))
            {
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                g.Clear(SIGN_BACKGROUND);

                float dpi = 1.0f;
                // At 144 DPI the factor is 96 / 144 ≈ 0.667, so the 60 point number becomes about
                // 40 points.
                using (Graphics dpiX = this.CreateGraphics())
                {
                    dpi = 96 / dpiX.DpiX;
                }

                using (Font titleFont = new Font(FontFamily.GenericSansSerif, 22 * dpi, FontStyle.Bold))
                {
                    using (Font platformFont = new Font(FontFamily.GenericSansSerif, 60 * dpi, FontStyle.Bold))
                    {
                        using (Font platformCharFont = new Font(FontFamily.GenericSansSerif, 24 * dpi, FontStyle.Bold))
                        {
                            using (Font container = new Font(FontFamily.GenericSansSerif, 18 * dpi, FontStyle.Bold))
                            {
                                using (SolidBrush backBrush = new SolidBrush(SIGN_FOREGROUND))
                                {
                                    using (Pen borderPen = new Pen(SIGN_FOREGROUND, 2.2f))
                                    {
                                        g.DrawRoundRectangle(borderPen, 8, 8, platformSign.Width - 16, platformSign.Height - 16, 10);

                                        SizeF titleSize = g.MeasureString(trackTitle, titleFont);
                                        g.DrawString(trackTitle, titleFont, backBrush, new PointF((platformSign.Width - titleSize.Width) / 2, 14));

                                        // The number is split at the index this call returns: an
                                        // index of 2 turns "12b" into "12" and "b".
                                        int firstIndexOfAlpha = StringHelper.FirstIndexOfAlpha(number);

                                        string platformNumber = number.Substring(0, firstIndexOfAlpha);
                                        string platformChar = number.Substring(firstIndexOfAlpha, number.Length - firstIndexOfAlpha);

                                        Font customFontToUse = platformCharFont;

                                        // A suffix longer than two characters drops from the 24
                                        // point font to the 18 point one, so "abc" uses the
                                        // smaller font while "ab" does not.
                                        if (platformChar.Length > 2)
                                            customFontToUse = container;

                                        SizeF number1Size = g.MeasureString(platformNumber, platformFont);
                                        SizeF number2Size = g.MeasureString(platformChar, customFontToUse);

                                        // Centres both parts together; a suffix with width moves
                                        // the number right 12 and the suffix left 12.
                                        float xOffset = ((platformSign.Width - (number1Size.Width + number2Size.Width)) / 2);
                                        float xMove = 0;

                                        if (number2Size.Width > 0)
                                            xMove = 12;

                                        // Both parts are positioned from the bottom by the
                                        // number's height, the suffix 3 pixels lower than the
                                        // number.
                                        g.DrawString(platformNumber, platformFont, backBrush, new PointF(xOffset + xMove, platformSign.Height - number1Size.Height + 2));
                                        g.DrawString(platformChar, customFontToUse, backBrush, new PointF(xOffset + number1Size.Width - xMove, platformSign.Height - number1Size.Height + 5));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void SetPosition(int p)
        {
            this.platformScroller.ConfigureCurrent(p);
        }

        /// <summary>
        /// Sets the train type scroller's current position, parallel to SetPosition for the
        /// platform scroller.
        /// </summary>
        internal override void SetTrainTypePosition(int value)
        {
            this.trainTypeplatformScroller.ConfigureCurrent(value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the digit boxes sit from x 35 at y 25 with 11 sections and target 10.
        /// Two scrollers share location (206, 21), and because trainTypeplatformScroller is added
        /// first it sits in front in the z-order.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlatformUnitLarge));
            this.platformSign = new PictureBox();
            this.platformScroller = new PlatformScroller();
            this.minutesUnits = new PlatformBox();
            this.minutesTens = new PlatformBox();
            this.hoursUnits = new PlatformBox();
            this.hoursTens = new PlatformBox();
            this.platformScroller1 = new PlatformScroller();
            this.trainTypeplatformScroller = new PlatformScroller();
            ((System.ComponentModel.ISupportInitialize)(this.platformSign)).BeginInit();
            this.SuspendLayout();
            // 
            // platformSign
            // 
            this.platformSign.BackColor = Color.White;
            this.platformSign.Location = new Point(20, 88);
            this.platformSign.Name = "platformSign";
            this.platformSign.Size = new Size(154, 154);
            this.platformSign.TabIndex = 4;
            this.platformSign.TabStop = false;
            // 
            // platformScroller
            // 
            this.platformScroller.BackColor = Color.White;
            this.platformScroller.Description = "";
            this.platformScroller.Image = null;
            this.platformScroller.Location = new Point(206, 100);
            this.platformScroller.Name = "platformScroller";
            this.platformScroller.PreviousIndex = 0F;
            this.platformScroller.Size = new Size(214, 142);
            this.platformScroller.TabIndex = 5;
            this.platformScroller.Target = 0;
            this.platformScroller.Timer = null;
            this.platformScroller.TotalSections = 0;
            // 
            // minutesUnits
            // 
            this.minutesUnits.BackColor = Color.White;
            this.minutesUnits.Image = ((Image)(resources.GetObject("minutesUnits.Image")));
            this.minutesUnits.Location = new Point(134, 25);
            this.minutesUnits.Name = "minutesUnits";
            this.minutesUnits.Size = new Size(25, 40);
            this.minutesUnits.Speed = 20;
            this.minutesUnits.TabIndex = 3;
            this.minutesUnits.Target = 10;
            this.minutesUnits.TotalSections = 11;
            // 
            // minutesTens
            // 
            this.minutesTens.BackColor = Color.White;
            this.minutesTens.Image = null;
            this.minutesTens.Location = new Point(101, 25);
            this.minutesTens.Name = "minutesTens";
            this.minutesTens.Size = new Size(25, 40);
            this.minutesTens.Speed = 20;
            this.minutesTens.TabIndex = 2;
            this.minutesTens.Target = 10;
            this.minutesTens.TotalSections = 11;
            // 
            // hoursUnits
            // 
            this.hoursUnits.BackColor = Color.White;
            this.hoursUnits.Image = ((Image)(resources.GetObject("hoursUnits.Image")));
            this.hoursUnits.Location = new Point(68, 25);
            this.hoursUnits.Name = "hoursUnits";
            this.hoursUnits.Size = new Size(25, 40);
            this.hoursUnits.Speed = 20;
            this.hoursUnits.TabIndex = 1;
            this.hoursUnits.Target = 10;
            this.hoursUnits.TotalSections = 11;
            // 
            // hoursTens
            // 
            this.hoursTens.BackColor = Color.White;
            this.hoursTens.Image = ((Image)(resources.GetObject("hoursTens.Image")));
            this.hoursTens.Location = new Point(35, 25);
            this.hoursTens.Name = "hoursTens";
            this.hoursTens.Size = new Size(25, 40);
            this.hoursTens.Speed = 20;
            this.hoursTens.TabIndex = 0;
            this.hoursTens.Target = 10;
            this.hoursTens.TotalSections = 11;
            // 
            // platformScroller1
            // 
            this.platformScroller1.BackColor = Color.White;
            this.platformScroller1.Description = "";
            this.platformScroller1.Image = null;
            this.platformScroller1.Location = new Point(206, 21);
            this.platformScroller1.Name = "platformScroller1";
            this.platformScroller1.PreviousIndex = 0F;
            this.platformScroller1.Size = new Size(214, 44);
            this.platformScroller1.TabIndex = 6;
            this.platformScroller1.Target = 0;
            this.platformScroller1.Timer = null;
            this.platformScroller1.TotalSections = 0;
            // 
            // trainTypeplatformScroller
            // 
            this.trainTypeplatformScroller.BackColor = Color.White;
            this.trainTypeplatformScroller.Description = "";
            this.trainTypeplatformScroller.Image = null;
            this.trainTypeplatformScroller.Location = new Point(206, 21);
            this.trainTypeplatformScroller.Name = "trainTypeplatformScroller";
            this.trainTypeplatformScroller.PreviousIndex = 0F;
            this.trainTypeplatformScroller.Size = new Size(214, 50);
            this.trainTypeplatformScroller.TabIndex = 7;
            this.trainTypeplatformScroller.Target = 0;
            this.trainTypeplatformScroller.Timer = null;
            this.trainTypeplatformScroller.TotalSections = 0;
            // 
            // PlatformUnitLarge
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackgroundImage = Properties.Resources.unit_large;
            this.BackgroundImageLayout = ImageLayout.None;
            this.Controls.Add(this.trainTypeplatformScroller);
            this.Controls.Add(this.platformScroller1);
            this.Controls.Add(this.platformScroller);
            this.Controls.Add(this.platformSign);
            this.Controls.Add(this.minutesUnits);
            this.Controls.Add(this.minutesTens);
            this.Controls.Add(this.hoursUnits);
            this.Controls.Add(this.hoursTens);
            this.DoubleBuffered = true;
            this.Name = "PlatformUnitLarge";
            this.Size = new Size(438, 260);
            ((System.ComponentModel.ISupportInitialize)(this.platformSign)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
