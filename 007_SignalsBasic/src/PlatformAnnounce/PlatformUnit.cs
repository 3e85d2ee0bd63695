/*
 * Shows one platform's departure board as a Windows Forms control, with four digit boxes for hours
 * and minutes, a scrolling strip aimed at the track's platform code, and a drawn sign showing a
 * title and platform number. Assigning Track copies its time and platform code into the boxes and
 * scroller, then subscribes to the track's change events, which later update Time and Index. The
 * scroller reports each tick back into the track's CurrentPlatformCode, and Start takes the
 * simulation timer from Track, so Track must be set before either runs. Unload detaches those
 * handlers and disposes the digit images the constructor created.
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
    public class PlatformUnit : GenericPlatformUnit
    {


        /// <summary>
        /// Track whose events drive this control; its handlers are attached in the Track setter and
        /// removed in Unload.
        /// </summary>
        private Track track;
        /// <summary>
        /// When true, all four digit boxes are held at target 0 and time changes are stored but not
        /// shown.
        /// </summary>
        private bool showBlank;
        /// <summary>
        /// MinValue or MaxValue means no time, which SetTime and ConfigureTime turn into target 0
        /// on every box.
        /// </summary>
        protected DateTime time = DateTime.MinValue;

        private System.ComponentModel.IContainer components;
        private PlatformBox hoursTens;
        private PlatformBox hoursUnits;
        private PlatformBox minutesTens;
        private PlatformBox minutesUnits;
        private PictureBox platformSign;
        private PlatformScroller platformScroller;

        public DateTime Time
        {
            get { return time; }
            // While blanked, a new time is only stored; clearing ShowBlank later shows it through
            // SetTime.
            set { time = value; if (!ShowBlank) SetTime(); }
        }

        public override Track Track
        {
            get { return track; }
            // The old track's handlers are removed before the new ones are added, so assigning the
            // same track again leaves one subscription per event rather than two. First values go
            // through ConfigureTime and Configure, while later changes arrive through the
            // handlers.
            set
            {
                if (track != null && value != null)
                {
                    this.track.onPlatformTimeChange -= new OnPlatformTimeChange(track_onPlatformTimeChange);
                    this.track.onPlatformTargetIndexTimeChange -= new OnPlatformTargetIndexChange(track_onPlatformTargetIndexTimeChange);
                }

                track = value;

                if (track != null)
                {

                    // Writes the field rather than Time, so SetTime does not also run;
                    // ConfigureTime handles the display when not blanked.
                    this.time = track.PlatformTime;
                    if (!ShowBlank) ConfigureTime(track.PlatformTime);

                    this.platformScroller.Description = this.track.Description;

                    this.platformScroller.Configure(track.TargetPlatformCode);

                    this.track.onPlatformTimeChange += new OnPlatformTimeChange(track_onPlatformTimeChange);
                    this.track.onPlatformTargetIndexTimeChange += new OnPlatformTargetIndexChange(track_onPlatformTargetIndexTimeChange);
                }
            }
        }

        /// <summary>
        /// Raised when the track's target platform code changes; the code becomes the scroller's
        /// new target through Index.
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
        /// Maps each digit d to target d + 1, leaving target 0 for the blank state; for 14:37 the
        /// boxes get 2, 5, 4 and 8. Only the targets change here, unlike ConfigureTime.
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
        /// Same digit mapping as SetTime, but each target is also passed to its box's Configure, as
        /// done when a track is first assigned. The parameter shadows the field, so the stored time
        /// is not changed here.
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

        public bool ShowBlank
        {
            get { return showBlank; }
            // Blanking sets all four targets to 0 without touching the stored time, so turning it
            // off restores the current time through SetTime.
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
        /// Designer layout runs first. The box images are then replaced with new Bitmap copies of
        /// the resources so each box holds its own image, which Unload disposes, and the scroller's
        /// TotalSections of 11 replaces the designer's 0.
        /// </summary>
        public PlatformUnit()
        {

            this.AutoScaleMode = AutoScaleMode.None;
            InitializeComponent();

            this.hoursTens.Image = new Bitmap(Properties.Resources.platform_box_large_numbers);
            this.hoursUnits.Image = new Bitmap(Properties.Resources.platform_box_large_numbers);
            this.minutesTens.Image = new Bitmap(Properties.Resources.platform_box_small_numbers);
            this.minutesUnits.Image = new Bitmap(Properties.Resources.platform_box_small_numbers);

            this.platformScroller.TotalSections = 11;

            // Each scroll tick writes its index back to the track, so this handler needs Track to
            // be set.
            this.platformScroller.onScrollTick += new OnScrollTick(platformScroller_onScrollTick);
        }

        /// <summary>
        /// Reverses the Track setter and constructor: detaches both track handlers and the scroll
        /// handler, unloads the boxes, disposes the four images made in the constructor and clears
        /// the scroller's timer.
        /// </summary>
        public override void Unload()
        {

            this.track.onPlatformTimeChange -= new OnPlatformTimeChange(track_onPlatformTimeChange);
            this.track.onPlatformTargetIndexTimeChange -= new OnPlatformTargetIndexChange(track_onPlatformTargetIndexTimeChange);

            this.platformScroller.onScrollTick -= new OnScrollTick(platformScroller_onScrollTick);

            this.hoursTens.Unload();
            this.hoursUnits.Unload();
            this.minutesTens.Unload();
            this.minutesUnits.Unload();
            this.hoursTens.Image.Dispose();
            this.hoursUnits.Image.Dispose();
            this.minutesTens.Image.Dispose();
            this.minutesUnits.Image.Dispose();
            this.platformScroller.Timer = null;
        }

        private void platformScroller_onScrollTick(PlatformScroller scroller, int index)
        {
            this.Track.CurrentPlatformCode = index;
        }

        /// <summary>
        /// The boxes start directly, while the scroller gets the simulation's timer through Track,
        /// so Track must be assigned first; Pause leaves the scroller's timer in place.
        /// </summary>
        public override void Start()
        {
            this.hoursTens.Start();
            this.hoursUnits.Start();
            this.minutesTens.Start();
            this.minutesUnits.Start();
            this.platformScroller.Timer = this.Track.simulation.timer;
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

        /// <summary>
        /// Maps to the scroller's Target, the code it moves toward; SetPosition sets its current
        /// position instead.
        /// </summary>
        public override int Index
        {
            get { return this.platformScroller.Target; }
            set { this.platformScroller.Target = value; }
        }

        /// <summary>
        /// Redraws the sign into a new bitmap the size of the picture box, disposing the previous
        /// one first. It draws a rounded border inset 8 pixels, the title centred at y 14, and the
        /// platform number split at its first letter into a large numeric part and a smaller
        /// suffix.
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

                // Scales point sizes by 96 over the screen DPI, so at 120 DPI the factor is 0.8
                // and the 14 point title becomes 11.2.
                float dpi = 1.0f;
                using (Graphics dpiX = this.CreateGraphics())
                {
                    dpi = 96 / dpiX.DpiX;
                }

                using (Font titleFont = new Font(FontFamily.GenericSansSerif, 14 * dpi, FontStyle.Bold))
                {
                    using (Font platformFont = new Font(FontFamily.GenericSansSerif, 44 * dpi, FontStyle.Bold))
                    {
                        using (Font platformCharFont = new Font(FontFamily.GenericSansSerif, 18 * dpi, FontStyle.Bold))
                        {
                            using (SolidBrush backBrush = new SolidBrush(SIGN_FOREGROUND))
                            {
                                using (Pen borderPen = new Pen(SIGN_FOREGROUND, 2.2f))
                                {
                                    g.DrawRoundRectangle(borderPen, 8, 8, platformSign.Width - 16, platformSign.Height - 16, 10);

                                    SizeF titleSize = g.MeasureString(trackTitle, titleFont);
                                    g.DrawString(trackTitle, titleFont, backBrush, new PointF((platformSign.Width - titleSize.Width) / 2, 14));

                                    // With a split index of 1, "3a" gives "3" in the large font
                                    // and "a" in the small one.
                                    int firstIndexOfAlpha = StringHelper.FirstIndexOfAlpha(number);

                                    string platformNumber = number.Substring(0, firstIndexOfAlpha);
                                    string platformChar = number.Substring(firstIndexOfAlpha, number.Length - firstIndexOfAlpha);

                                    SizeF number1Size = g.MeasureString(platformNumber, platformFont);
                                    SizeF number2Size = g.MeasureString(platformChar, platformCharFont);

                                    // Centres the combined width of both parts; when the suffix
                                    // has width, the number moves right 8 and the suffix left 8,
                                    // which closes the gap between them.
                                    float xOffset = ((platformSign.Width - (number1Size.Width + number2Size.Width)) / 2);
                                    float xMove = 0;

                                    if (number2Size.Width > 0)
                                        xMove = 8;

                                    // Both parts are placed up from the bottom edge using the
                                    // number's height, with the suffix 3 pixels lower than the
                                    // number.
                                    g.DrawString(platformNumber, platformFont, backBrush, new PointF(xOffset + xMove, platformSign.Height - number1Size.Height + 2));
                                    g.DrawString(platformChar, platformCharFont, backBrush, new PointF(xOffset + number1Size.Width - xMove, platformSign.Height - number1Size.Height + 5));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the scroller's current position through ConfigureCurrent, unlike Index, which sets
        /// its target.
        /// </summary>
        public override void SetPosition(int p)
        {
            this.platformScroller.ConfigureCurrent(p);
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
        /// Designer layout: the four 25 by 40 digit boxes sit in a row from x 71 at y 54, each with
        /// 11 sections and target 10; the constructor then replaces their images and the scroller's
        /// section count.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlatformUnit));
            this.platformSign = new PictureBox();
            this.platformScroller = new PlatformScroller();
            this.minutesUnits = new PlatformBox();
            this.minutesTens = new PlatformBox();
            this.hoursUnits = new PlatformBox();
            this.hoursTens = new PlatformBox();
            ((System.ComponentModel.ISupportInitialize)(this.platformSign)).BeginInit();
            this.SuspendLayout();
            // 
            // platformSign
            // 
            this.platformSign.BackColor = Color.White;
            this.platformSign.Location = new Point(82, 104);
            this.platformSign.Name = "platformSign";
            this.platformSign.Size = new Size(103, 103);
            this.platformSign.TabIndex = 4;
            this.platformSign.TabStop = false;
            // 
            // platformScroller
            // 
            this.platformScroller.BackColor = Color.White;
            this.platformScroller.Description = "";
            this.platformScroller.Image = null;
            this.platformScroller.Location = new Point(254, 54);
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
            this.minutesUnits.Location = new Point(170, 54);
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
            this.minutesTens.Location = new Point(137, 54);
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
            this.hoursUnits.Location = new Point(104, 54);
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
            this.hoursTens.Location = new Point(71, 54);
            this.hoursTens.Name = "hoursTens";
            this.hoursTens.Size = new Size(25, 40);
            this.hoursTens.Speed = 20;
            this.hoursTens.TabIndex = 0;
            this.hoursTens.Target = 10;
            this.hoursTens.TotalSections = 11;
            // 
            // PlatformUnit
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackgroundImage = Properties.Resources.unit;
            this.BackgroundImageLayout = ImageLayout.None;
            this.Controls.Add(this.platformScroller);
            this.Controls.Add(this.platformSign);
            this.Controls.Add(this.minutesUnits);
            this.Controls.Add(this.minutesTens);
            this.Controls.Add(this.hoursUnits);
            this.Controls.Add(this.hoursTens);
            this.DoubleBuffered = true;
            this.Name = "PlatformUnit";
            this.Size = new Size(550, 250);
            ((System.ComponentModel.ISupportInitialize)(this.platformSign)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
