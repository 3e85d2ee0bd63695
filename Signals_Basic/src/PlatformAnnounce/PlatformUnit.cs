/*
 * A WinForms control that shows a platform clock made of four digit boxes, a drawn sign with the
 * track title and number, and a scroller for the target platform code. Assigning Track subscribes
 * to the track's time and target-code events, which then feed Time and Index. Time drives the
 * digit boxes unless ShowBlank is set. Scroller ticks are written back to
 * Track.CurrentPlatformCode. Start and Unload read Track, so a track must be assigned before
 * either is called.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.Infrastructure;
using Common.Helpers;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Signals_Basic.PlatformAnnounce
{
    #region Platform Unit

    public class PlatformUnit : UserControl
    {
        /// <summary>
        /// Fill colour of the sign that SetTitle draws; the next colour is used for its border and
        /// text.
        /// </summary>
        Color SIGN_BACKGROUND = Color.FromArgb(217, 218, 209);
        Color SIGN_FOREGROUND = Color.FromArgb(40, 40, 40);

        #region Members

        private System.ComponentModel.IContainer components;

        private PlatformBox hoursTens;
        private PlatformBox hoursUnits;
        private PlatformBox minutesTens;
        private PlatformBox minutesUnits;
        private PictureBox platformSign;
        private PlatformScroller platformScroller;

        /// <summary>
        /// MinValue marks "no time"; SetTime and ConfigureTime treat MinValue and MaxValue alike
        /// and send every box to target 0.
        /// </summary>
        private DateTime time = DateTime.MinValue;
        private RenviRen.Infrastructure.Track track;
        #endregion

        #region Initialize

        //! Default constructor.
        /*!
         * Sets up the platform unit.
         */
        public PlatformUnit()
        {
            // Automatic scaling is turned off so the fixed pixel positions set in
            // InitializeComponent are used as given.
            this.AutoScaleMode = AutoScaleMode.None;

            InitializeComponent();

            // Each box gets its own Bitmap copy of the resource, which Unload later disposes;
            // hours use the large digit strip and minutes the small one.
            hoursTens.Image = new Bitmap(Signals_Basic.Properties.Resources.platform_box_large_numbers);
            hoursUnits.Image = new Bitmap(Signals_Basic.Properties.Resources.platform_box_large_numbers);
            minutesTens.Image = new Bitmap(Signals_Basic.Properties.Resources.platform_box_small_numbers);
            minutesUnits.Image = new Bitmap(Signals_Basic.Properties.Resources.platform_box_small_numbers);

            // Same section count as the digit boxes: section 0 is blank and sections 1 to 10 hold
            // digits 0 to 9.
            platformScroller.TotalSections = 11;
            platformScroller.onScrollTick += new OnScrollTick(platformScroller_onScrollTick);
        }
        #endregion

        #region Events

        //! Disposes of passed in components.
        /*!
         * \param disposing Set to true to dispose of components.
         */
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlatformUnit));
            this.platformSign = new System.Windows.Forms.PictureBox();
            this.platformScroller = new Signals_Basic.PlatformAnnounce.PlatformScroller();
            this.minutesUnits = new Signals_Basic.PlatformAnnounce.PlatformBox();
            this.minutesTens = new Signals_Basic.PlatformAnnounce.PlatformBox();
            this.hoursUnits = new Signals_Basic.PlatformAnnounce.PlatformBox();
            this.hoursTens = new Signals_Basic.PlatformAnnounce.PlatformBox();
            ((System.ComponentModel.ISupportInitialize)(this.platformSign)).BeginInit();
            this.SuspendLayout();
            // 
            // platformSign
            // 
            this.platformSign.BackColor = System.Drawing.Color.White;
            this.platformSign.Location = new System.Drawing.Point(82, 104);
            this.platformSign.Name = "platformSign";
            this.platformSign.Size = new System.Drawing.Size(103, 103);
            this.platformSign.TabIndex = 4;
            this.platformSign.TabStop = false;
            // 
            // platformScroller
            // 
            this.platformScroller.BackColor = System.Drawing.Color.White;
            this.platformScroller.Description = "";
            this.platformScroller.Image = null;
            this.platformScroller.Location = new System.Drawing.Point(254, 54);
            this.platformScroller.Name = "platformScroller";
            this.platformScroller.PreviousIndex = 0F;
            this.platformScroller.Size = new System.Drawing.Size(214, 142);
            this.platformScroller.TabIndex = 5;
            this.platformScroller.Target = 0;
            this.platformScroller.Timer = null;
            this.platformScroller.TotalSections = 0;
            // 
            // minutesUnits
            // 
            this.minutesUnits.BackColor = System.Drawing.Color.White;
            this.minutesUnits.Image = ((System.Drawing.Image)(resources.GetObject("minutesUnits.Image")));
            this.minutesUnits.Location = new System.Drawing.Point(170, 54);
            this.minutesUnits.Name = "minutesUnits";
            this.minutesUnits.Size = new System.Drawing.Size(25, 40);
            this.minutesUnits.Speed = 20;
            this.minutesUnits.TabIndex = 3;
            this.minutesUnits.Target = 10;
            this.minutesUnits.TotalSections = 11;
            // 
            // minutesTens
            // 
            this.minutesTens.BackColor = System.Drawing.Color.White;
            this.minutesTens.Image = null;
            this.minutesTens.Location = new System.Drawing.Point(137, 54);
            this.minutesTens.Name = "minutesTens";
            this.minutesTens.Size = new System.Drawing.Size(25, 40);
            this.minutesTens.Speed = 20;
            this.minutesTens.TabIndex = 2;
            this.minutesTens.Target = 10;
            this.minutesTens.TotalSections = 11;
            // 
            // hoursUnits
            // 
            this.hoursUnits.BackColor = System.Drawing.Color.White;
            this.hoursUnits.Image = ((System.Drawing.Image)(resources.GetObject("hoursUnits.Image")));
            this.hoursUnits.Location = new System.Drawing.Point(104, 54);
            this.hoursUnits.Name = "hoursUnits";
            this.hoursUnits.Size = new System.Drawing.Size(25, 40);
            this.hoursUnits.Speed = 20;
            this.hoursUnits.TabIndex = 1;
            this.hoursUnits.Target = 10;
            this.hoursUnits.TotalSections = 11;
            // 
            // hoursTens
            // 
            this.hoursTens.BackColor = System.Drawing.Color.White;
            this.hoursTens.Image = ((System.Drawing.Image)(resources.GetObject("hoursTens.Image")));
            this.hoursTens.Location = new System.Drawing.Point(71, 54);
            this.hoursTens.Name = "hoursTens";
            this.hoursTens.Size = new System.Drawing.Size(25, 40);
            this.hoursTens.Speed = 20;
            this.hoursTens.TabIndex = 0;
            this.hoursTens.Target = 10;
            this.hoursTens.TotalSections = 11;
            // 
            // PlatformUnit
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = global::Signals_Basic.Properties.Resources.unit;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.platformScroller);
            this.Controls.Add(this.platformSign);
            this.Controls.Add(this.minutesUnits);
            this.Controls.Add(this.minutesTens);
            this.Controls.Add(this.hoursUnits);
            this.Controls.Add(this.hoursTens);
            this.DoubleBuffered = true;
            this.Name = "PlatformUnit";
            this.Size = new System.Drawing.Size(550, 250);
            ((System.ComponentModel.ISupportInitialize)(this.platformSign)).EndInit();
            this.ResumeLayout(false);

        }

        #region Public Properties

        //! Time to display on the unit.
        /*!
         * The DateTime stores the hour, minute and second in the correct format
         * to display on the unit.
         */
        public DateTime Time
        {
            // While ShowBlank is true the new time is only stored; it is shown once ShowBlank is
            // cleared, which calls SetTime.
            get { return time; }
            set
            {
                time = value;
                if (!ShowBlank) SetTime();
            }
        }

        //! Relevant track the unit is current tuned to.
        /*!
         * Each unit is visually represented as a platform. The track stores
         * information about the selected platform.
         */
        public RenviRen.Infrastructure.Track Track
        {
            get { return track; }
            set
            {
                // Handlers are removed from the old track only when both the old and the new value
                // are non-null; delegate removal matches by target and method, so new delegate
                // instances still detach.
                if (track != null && value != null)
                {
                    track.onPlatformTimeChange -= new OnPlatformTimeChange(track_onPlatformTimeChange);
                    track.onPlatformTargetIndexTimeChange -= new OnPlatformTargetIndexChange(track_onPlatformTargetIndexTimeChange);
                }

                track = value;

                if (track != null)
                {
                    // The field is assigned directly and ConfigureTime is used, so the digits jump
                    // straight to the track's time instead of only receiving targets.
                    time = track.PlatformTime;
                    if (!ShowBlank) ConfigureTime(time);
                    platformScroller.Description = track.Description;
                    // The scroller starts at the track's current target platform code.
                    platformScroller.Configure(track.TargetPlatformCode);

                    track.onPlatformTimeChange += new OnPlatformTimeChange(track_onPlatformTimeChange);
                    track.onPlatformTargetIndexTimeChange += new OnPlatformTargetIndexChange(track_onPlatformTargetIndexTimeChange);
                }
            }
        }

        /// <summary>
        /// Fired by the track when its target code changes; the code becomes the scroller's new
        /// target through Index.
        /// </summary>
        void track_onPlatformTargetIndexTimeChange(RenviRen.Infrastructure.Track track)
        {
            Index = track.TargetPlatformCode;
        }

        /// <summary>
        /// Goes through the Time setter, so ShowBlank is still respected.
        /// </summary>
        void track_onPlatformTimeChange(RenviRen.Infrastructure.Track track)
        {
            Time = track.PlatformTime;
        }
        #endregion

        #region Display Time Methods

        //! Sets the units to display time.
        /*!
         * If the Time or the Platform Time are correctly synchronized,
         * this should display the current time of day.
         */
        private void SetTime()
        {
            // Each digit gets target digit + 1 because target 0 is blank, e.g. 14:37 gives targets
            // 2, 5, 4 and 8. Only targets are set, so the boxes move there on their own.
            if (time != DateTime.MinValue
                && time != DateTime.MaxValue)
            {
                hoursTens.Target = (time.Hour / 10) + 1;
                hoursUnits.Target = (time.Hour % 10) + 1;
                minutesTens.Target = (time.Minute / 10) + 1;
                minutesUnits.Target = (time.Minute % 10) + 1;
            }
            else
            {
                hoursTens.Target = 0;
                hoursUnits.Target = 0;
                minutesTens.Target = 0;
                minutesUnits.Target = 0;
            }
        }

        //! Sets each unit to display time.
        /*!
         * Sets the targets of the hours and minutes units and configures them immediately.
         * \param time The time to configure the clock.
         */
        public void ConfigureTime(DateTime time)
        {
            // Same mapping as SetTime, but each box is also configured at its target at once.
            if (time != DateTime.MinValue
                && time != DateTime.MaxValue)
            {
                hoursTens.Target = (time.Hour / 10) + 1;
                hoursUnits.Target = (time.Hour % 10) + 1;
                minutesTens.Target = (time.Minute / 10) + 1;
                minutesUnits.Target = (time.Minute % 10) + 1;

                hoursTens.Configure(hoursTens.Target);
                hoursUnits.Configure(hoursUnits.Target);
                minutesTens.Configure(minutesTens.Target);
                minutesUnits.Configure(minutesUnits.Target);
            }
            else
            {
                hoursTens.Target = 0;
                hoursUnits.Target = 0;
                minutesTens.Target = 0;
                minutesUnits.Target = 0;

                hoursTens.Configure(hoursTens.Target);
                hoursUnits.Configure(hoursUnits.Target);
                minutesTens.Configure(minutesTens.Target);
                minutesUnits.Configure(minutesUnits.Target);
            }
        }


        //! Configure the clock to display as blank (no valid destination for this platform tracked).
        private bool showBlank = false;
        /// <summary>
        /// True sends all four boxes to the blank target 0; false shows the stored time again
        /// through SetTime.
        /// </summary>
        public bool ShowBlank
        {
            get
            {
                return showBlank;
            }
            set
            {
                showBlank = value;

                if (showBlank)
                {
                    hoursTens.Target = 0;
                    hoursUnits.Target = 0;
                    minutesTens.Target = 0;
                    minutesUnits.Target = 0;
                }
                else
                    SetTime();
            }
        }
        #endregion



        /// <summary>
        /// Dereferences track with no null check, so a Track must have been assigned. The boxes are
        /// unloaded before their images are disposed, and the scroller loses its timer.
        /// </summary>
        public void Unload()
        {
            track.onPlatformTimeChange -= new OnPlatformTimeChange(track_onPlatformTimeChange);
            track.onPlatformTargetIndexTimeChange -= new OnPlatformTargetIndexChange(track_onPlatformTargetIndexTimeChange);
            platformScroller.onScrollTick -= new OnScrollTick(platformScroller_onScrollTick);

            hoursTens.Unload();
            hoursUnits.Unload();
            minutesTens.Unload();
            minutesUnits.Unload();

            hoursTens.Image.Dispose();
            hoursUnits.Image.Dispose();
            minutesTens.Image.Dispose();
            minutesUnits.Image.Dispose();

            platformScroller.Timer = null;
        }

        /// <summary>
        /// Reports each scroller step back to the track; a tick with no Track assigned would throw.
        /// </summary>
        void platformScroller_onScrollTick(PlatformScroller scroller, int index)
        {
            Track.CurrentPlatformCode = index;
        }



        /// <summary>
        /// Starts the four digit boxes and hands the scroller the simulation's timer, so Track must
        /// be set first.
        /// </summary>
        public void Start()
        {
            hoursTens.Start();
            hoursUnits.Start();
            minutesTens.Start();
            minutesUnits.Start();

            platformScroller.Timer = Track.simulation.timer;
        }

        /// <summary>
        /// Pauses only the digit boxes; the scroller keeps its timer.
        /// </summary>
        public void Pause()
        {
            hoursTens.Pause();
            hoursUnits.Pause();
            minutesTens.Pause();
            minutesUnits.Pause();
        }

        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        public string TrackNumber { get; set; }

        public Image PlatformScrollerImage
        {
            get
            {
                return platformScroller.Image;
            }
            set
            {
                platformScroller.Image = value;
            }
        }

        /// <summary>
        /// Maps straight onto the scroller's target.
        /// </summary>
        public int Index
        {
            get
            {
                return platformScroller.Target;
            }
            set
            {
                platformScroller.Target = value;
            }
        }

        /// <summary>
        /// Draws the title and platform number onto a new bitmap the size of the sign; any earlier
        /// image is disposed first.
        /// </summary>
        public void SetTitle(string trackTitle, string number)
        {
            if (platformSign.Image != null) platformSign.Image.Dispose();
            platformSign.Image = new Bitmap(platformSign.Width, platformSign.Height);
            using (Graphics g = Graphics.FromImage(platformSign.Image))
            {
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;


                g.Clear(SIGN_BACKGROUND);

                // Font sizes are multiplied by 96 / DpiX, e.g. at 120 DPI the scale is 0.8 and the
                // 44 pt number font becomes 35.2 pt.
                float scale = 1f;
                using (var gfx = CreateGraphics())
                {
                    scale = 96f / gfx.DpiX;
                }

                using (Font font1 = new Font(FontFamily.GenericSansSerif, 14 * scale, FontStyle.Bold))
                using (Font font2 = new Font(FontFamily.GenericSansSerif, 44 * scale, FontStyle.Bold))
                using (Font font3 = new Font(FontFamily.GenericSansSerif, 18 * scale, FontStyle.Bold))
                using (SolidBrush brush = new SolidBrush(SIGN_FOREGROUND))
                using (Pen pen = new Pen(SIGN_FOREGROUND, 2.2f))
                {
                    // The border is inset 8 pixels on every side of the sign.
                    g.DrawRoundRectangle(pen, 8, 8, platformSign.Width - 16, platformSign.Height - 16, 10);

                    // Measure strings.
                    SizeF size = g.MeasureString(trackTitle, font1);

                    // Draws the rounded background and the Track title.
                    g.DrawString(trackTitle,
                        font1, brush,
                        new PointF((float)(platformSign.Width - size.Width) / 2, 14));

                    // The number is split at the returned index, e.g. an index of 2 for "12a"
                    // gives "12" in the large font and "a" in the small font. Substring throws
                    // unless the index lies between 0 and number.Length.
                    int firstAlphaChar = StringHelper.FirstIndexOfAlpha(number);

                    string trackBig = number.Substring(0, firstAlphaChar);
                    string trackSmall = number.Substring(firstAlphaChar, number.Length - firstAlphaChar);

                    SizeF bigv = g.MeasureString(trackBig, font2);
                    SizeF smallv = g.MeasureString(trackSmall, font3);

                    // The pair is centred by its combined measured width. When there is a suffix,
                    // the large part moves 8 pixels right and the suffix starts 8 pixels left of
                    // the large part's measured end; e.g. with a sign 103 wide, parts 50 and 20
                    // wide give x = 16.5, the large text at 24.5 and the suffix at 58.5.
                    float x = (platformSign.Width - (bigv.Width + smallv.Width)) / 2;
                    float margin = 0;
                    if (smallv.Width > 0) margin = 8;

                    g.DrawString(trackBig,
                        font2, brush,
                        new PointF(x + margin, platformSign.Height - bigv.Height + 2));
                    g.DrawString(trackSmall,
                        font3, brush,
                        new PointF((x + (bigv.Width - margin)), platformSign.Height - bigv.Height + 5));
                }
            }
        }

        /// <summary>
        /// Moves the scroller's current position to p through ConfigureCurrent, rather than setting
        /// its target.
        /// </summary>
        internal void SetPosition(int p)
        {
            platformScroller.ConfigureCurrent(p);
        }
    }
    #endregion
}
