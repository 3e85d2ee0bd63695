/*
 * Shows a three-panel train graph of the simulation's timetable over a movable time window and
 * lets the user scroll, zoom, select trains and open locations. The constructor loads the
 * language, the settings and three RailwayLine objects. The scroll bar value, in minutes since
 * midnight, is turned into BaseTime, and every base-time setter copies BaseTime and TimeWindow
 * into each line's StartTime and EndTime before RedrawAll paints one bitmap per panel. Toolbar
 * toggles are copied into each line's DrawSettings and stored in Settings.Default, whose
 * PropertyChanged handler reapplies them. Mouse handlers hit-test through RailwayLine and pass
 * picked locations to an owned ViewTrackOccupation form, while simulation time events drive auto
 * scrolling.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using Common.Helpers;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using RenviRen.Vehicles;
using Lines;
using LocationsClass;

namespace TimeTablePlugin
{
    public class ViewerForm : System.Windows.Forms.Form
    {
        #region Private data members
        /// <summary>
        /// Stored in the constructor before ApplySettings, which reads its clock. It is set to null
        /// on FormClosed, on the MDI toggle and in Dispose, after events are unhooked.
        /// </summary>
        private Sim Simulation = null;
        /// <summary>
        /// Hour of BaseTime, kept in step with it by every base-time setter and used to label the
        /// hour sidebar.
        /// </summary>
        private int BaseTimeHour = 0;
        /// <summary>
        /// Companion occupation window created at the end of the constructor. Location picks from
        /// mouse-down are sent to it. It is closed with this form, minimised with it when floating,
        /// and given the same MDI parent in MDI mode.
        /// </summary>
        private ViewTrackOccupation vto;
        #endregion

        #region Public data members
        /// <summary>
        /// After LoadLines this holds three lines: index 0 is the left panel, 1 the middle and 2
        /// the right. Drawing, mouse and settings code all index it by these positions, and
        /// Disconnect sets it to null.
        /// </summary>
        public List<RailwayLine> RailwayLines = new List<RailwayLine>();
        /// <summary>
        /// Backing field of Quality; write through the property so that the change is redrawn and
        /// persisted.
        /// </summary>
        public RailwayLine.DrawQuality quality;
        /// <summary>
        /// Each draw replaces this with a new bitmap the size of its panel, and that same object
        /// becomes the PictureBox image, which is disposed on the next draw. The 2000x1000 value is
        /// only used until the first draw.
        /// </summary>
        public Bitmap bmpLeft = new Bitmap(2000, 1000);
        public Bitmap bmpMiddle = new Bitmap(2000, 1000);
        public Bitmap bmpRight = new Bitmap(2000, 1000);
        /// <summary>
        /// First visible minute of the window. Each line's StartTime is set from it and its EndTime
        /// is TimeWindow minutes later. Its date always comes from the simulation clock.
        /// </summary>
        private DateTime BaseTime = DateTime.MinValue;
        /// <summary>
        /// Time under the pointer at the last left mouse-down, read from the line's coordinate
        /// mapping. It is reset to DateTime.MinValue after a location-clicking lookup.
        /// </summary>
        public DateTime ChosenTime { get; set; }
        /// <summary>
        /// Only a real change does any work. The field is updated before the setting is written, so
        /// if that write re-enters ApplySettings through Default_PropertyChanged, the nested
        /// assignment finds an equal value and stops.
        /// </summary>
        public RailwayLine.DrawQuality Quality
        {
            get { return quality; }
            set
            {
                if (quality != value)
                {
                    quality = value;
                    RedrawAll();
                    Settings.Default.DrawQuality = (int)quality;
                }
            }
        }
        public LocalizationAgent Loc { get; set; }
        /// <summary>
        /// Ticket of the selected train, or empty when nothing is selected. It is passed to
        /// DrawTrains on every draw and used by F12 to open the train's timetable.
        /// </summary>
        public string CurrentActiveTrain = "";
        #endregion

        #region Cursor items
        /// <summary>
        /// Both cursors are built from plugin resources with the hotspot at 0,0. CURSOR_TRAIN is
        /// shown over a train or line, and CURSOR_VTO over a location that can be clicked.
        /// </summary>
        private Cursor CURSOR_TRAIN;
        private Cursor CURSOR_VTO;
        /// <summary>
        /// Shows BaseTime beside the scroll bar while it is dragged; it is hidden by the scroll
        /// timer and when the pointer leaves the bar.
        /// </summary>
        private ToolTip tip = new ToolTip();
        #endregion

        #region UI items
        /// <summary>
        /// Visible span in minutes. ApplySettings and the scale buttons clamp it to 20..120,
        /// changing it in steps of 10, while timeNow picks 30, 45, 60, 90 or 120 from the form
        /// height.
        /// </summary>
        private int TimeWindow = Settings.Default.TimeScale;
        #endregion

        #region Item Changed List
        public List<TimeTableItem> CurrentTrains = new List<TimeTableItem>();
        public Location CurrentLocation = new Location();
        #endregion

        #region Refresh items
        private System.Windows.Forms.Timer ScrollTimer;
        /// <summary>
        /// DateTime.MaxValue means no scroll is in progress. Each scroll or wheel step stamps the
        /// current time, IsScrolling stays true for FASTDRAW_THRESHOLD seconds afterwards, and
        /// ScrollTimer_Tick resets this to MaxValue when it does the full-quality redraw.
        /// </summary>
        private DateTime TimeLastScrolled = DateTime.MaxValue;
        /// <summary>
        /// Seconds of quiet after the last scroll step before full-quality drawing returns.
        /// </summary>
        private double FASTDRAW_THRESHOLD = 0.4;
        #endregion

        #region Line items
        /// <summary>
        /// Maps the line names shown in the drop-downs and stored in the panel settings to the
        /// names passed to RailwayLine.LoadLocations. Stored names are checked against these keys
        /// in SetIfNoDefault, and the drop-down and print lists are built from the keys.
        /// </summary>
        Dictionary<string, string> AvailableLocations = new Dictionary<string, string>()
        {
            {"KKE-KBR", "KKE_KBR"},
            {"KKS-KBR", "KKS_KBR"},
            {"KKS-KERF", "KKS_KERF"},
            {"KKE-KERF", "KKE_KERF"},
        };
        #endregion

        #region Constructor
        /// <summary>
        /// The order of the steps matters. Loc must exist before SetLanguageItems and ApplySettings
        /// read it, and controls must exist before they are set. Simulation must be stored before
        /// ApplySettings reads its clock. The lines must be loaded before SetNewBaseTime sets their
        /// windows and before the occupation form is initialised with them. RedrawAll calls made
        /// here do nothing while the form is still hidden.
        /// </summary>
        public ViewerForm(Form parent, Sim simulation)
        {
            // Set the localisation items
            LoadLanguage();

            // Instantiate components
            InitializeComponent();

            // Setup the main Ui components
            if (Settings.Default.IsMDIWindow)
            {
                // An MDI child gets the tool-window border; a floating form gets a normal sizable
                // border.
                this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            }
            else
            {
                this.FormBorderStyle = FormBorderStyle.Sizable;
            }

            // Setup cursors
            LoadCustomCursors();

            // Set the tooltip text for all the buttons on the form
            SetLanguageItems();

            // Store simulation and setup the view
            Simulation = simulation;
            ApplySettings(parent);

            // Set the current (and base) time.
            BaseTime = new DateTime(Simulation.timer.Now.Year, Simulation.timer.Now.Month, Simulation.timer.Now.Day,
                                   Simulation.timer.Now.Hour, 0, 0);
            // This is a provisional base at the start of the current simulated hour, so the
            // sidebar and ChosenTime have values until SetNewBaseTime below moves the window to
            // three minutes before now.
            BaseTimeHour = BaseTime.Hour;
            FillHourBar(BaseTimeHour);
            ChosenTime = BaseTime;

            // Begin the refresh tracking timer
            ScrollTimer = new System.Windows.Forms.Timer();
            // The timer polls every 800 ms, so a full-quality redraw comes between about 0.4 and
            // 1.2 seconds after the last scroll step.
            ScrollTimer.Interval = 800;
            ScrollTimer.Tick += new EventHandler(ScrollTimer_Tick);
            ScrollTimer.Start();

            // Connect events
            Connect();

            // Load Lines
            LoadLines();

            // Set the base vars
            SetNewBaseTime(Simulation.timer.Now.AddMinutes(-3));

            timeScaleLabel.Text = TimeWindow.ToString();

            hoverText.Text = "";
            hoverText.Visible = false;

            // Subscribed only after the lines exist, because the handler calls SetSettings, which
            // indexes RailwayLines. It is removed in Disconnect, and in FormClosing when the close
            // goes ahead.
            Settings.Default.PropertyChanged += new PropertyChangedEventHandler(Default_PropertyChanged);

            // Create the track occupation viewer form
            vto = new ViewTrackOccupation(this, Simulation, Loc, this);
            vto.Icon = this.Icon;
            vto.Init(RailwayLines);
            if (Settings.Default.IsMDIWindow)
            {
                vto.MdiParent = this.MdiParent;
            }
            vto.Shown += new EventHandler(vto_Shown);
            if (!Settings.Default.IsMDIWindow)
            {
                // A floating viewer is kept above other windows.
                TopMost = true;
            }
        }

        void vto_Shown(object sender, EventArgs e)
        {
            // Copies this form's icon onto the occupation form again once that form has been
            // shown.
            vto.Icon = this.Icon;
        }
        #endregion

        #region Scrolling management
        /// <summary>
        /// Ends a scroll burst. Once FASTDRAW_THRESHOLD seconds have passed since the last step, it
        /// clears the marker so IsScrolling turns false, hides the time tooltip and redraws at the
        /// chosen quality. The MaxValue test comes first because adding seconds to
        /// DateTime.MaxValue would throw.
        /// </summary>
        void ScrollTimer_Tick(object sender, EventArgs e)
        {
            // Detect if we have been scrolling
            if (TimeLastScrolled != DateTime.MaxValue &&
                TimeLastScrolled.AddSeconds(FASTDRAW_THRESHOLD) <= DateTime.Now)
            {
                TimeLastScrolled = DateTime.MaxValue;
                tip.Hide(scrollBar);
                RedrawAll();
            }
        }
        #endregion

        #region Component Event Handlers

        /// <summary>
        /// RecomputeBaseTime redraws before TimeLastScrolled is stamped below. So the first step of
        /// a burst is drawn at full quality, and later steps within FASTDRAW_THRESHOLD seconds are
        /// drawn at low quality.
        /// </summary>
        private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            // Recompute the basetime
            RecomputeBaseTime();

            // Get the location of the current tab
            int y0 = scrollBar.Top;
            int y1 = scrollBar.Top + scrollBar.Height;
            // Get the horizontal offset, so that the tooltip appears beside the scroll bar
            int xOffset = scrollBar.Right - scrollBar.Left;                 
            // Calculate the ratio of the draggable tab relative to total scroll bar size
            float multiplier = (y1 - y0) / 1440f;            
            multiplier = multiplier * scrollBar.Value;
            // Calculate the tooltip location
            Point toolTipLocation = new Point(xOffset, (int)(Math.Round(multiplier)));

            // Show the tooltip formatted
            tip.ToolTipTitle = "";
            tip.Show(BaseTime.ToString("HH:mm"), scrollBar, toolTipLocation);
            // Track scrolling
            TimeLastScrolled = DateTime.Now;
        }
        /// <summary>
        /// Runs on any settings change, including the writes this form makes itself. It reapplies
        /// the toolbar state from settings, copies it into all three lines, and redraws once the
        /// simulation has a schedule.
        /// </summary>
        void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplySettings(this.MdiParent);
            SetSettings(0); SetSettings(1); SetSettings(2);
            if (Simulation.schedule != null)
            {
                RedrawAll();
            }
        }
        #endregion

        #region Screen setup/State items
        private void LoadCustomCursors()
        {
            // The hotspot of each cursor is the top-left corner of its image.
            CURSOR_TRAIN = CustomCursors.CreateCursor(PluginResources.cursor_train, 0, 0);
            CURSOR_VTO = CustomCursors.CreateCursor(PluginResources.cursor_vto, 0, 0);
        }
        /// <summary>
        /// Brings the window mode, button images, tooltips, toggle states, draw quality and time
        /// window into line with Settings.Default. It leaves the lines' DrawSettings alone;
        /// SetSettings copies those from the buttons afterwards. The Quality assignment redraws
        /// only when the stored quality differs from the current one.
        /// </summary>
        void ApplySettings(Form parent)
        {
            if (Settings.Default.IsMDIWindow)
            {
                this.MdiParent = parent;
            }

            if (Settings.Default.IsMDIWindow)
            {
                mdiToggle.Image = PluginResources.app_mdi;
                mdiToggle.ToolTipText = Loc.Get(1004, "Break out of MDI");
            }
            else
            {
                mdiToggle.Image = PluginResources.app_nonmdi;
                mdiToggle.ToolTipText = Loc.Get(1003, "Add to MDI");
            }

            if (Settings.Default.NormalTimeDirection)
            {
                toggleTimeDirectionButton.Image = PluginResources.arrow_up;
                toggleTimeDirectionButton.ToolTipText = Loc.Get(1020, "Time increases upwards");               
            }
            else
            {
                toggleTimeDirectionButton.Image = PluginResources.arrow_down;
                toggleTimeDirectionButton.ToolTipText = Loc.Get(1019, "Time increases downwards");              
            }

            // Casts the stored integer back to the enum; the Quality setter stores it as an int.
            Quality = (RailwayLine.DrawQuality)Settings.Default.DrawQuality;

            showDelaysButton.Checked = Settings.Default.Delays;
            showFreightButton.Checked = Settings.Default.Freight;
            showDieselButton.Checked = Settings.Default.Diesel;
            allowLocationClickingButton.Checked = Settings.Default.LocationClicking;
            showExtraButton.Checked = Settings.Default.Extra;
            showTrainsWO.Checked = Settings.Default.WithWO;
            showStationConflictsButton.Checked = Settings.Default.StationConflicts;
            showEngWorksButton.Checked = Settings.Default.EngWorks;
            showEngTrainsButton.Checked = Settings.Default.EngTrains;
            toggleJumpTo.Checked = Settings.Default.UseTimetableHotkey;
            // Auto time is shown by the button's background image rather than a check state.
            if (Settings.Default.AutoTime)
            {
                autoTimeButton.BackgroundImage = PluginResources.autoscroll_bg;
                autoTimeButton.BackgroundImageLayout = ImageLayout.Stretch;
            }
            else
            {
                autoTimeButton.BackgroundImage = null;
            }
            autoTimeButton.Text = Simulation.timer.Now.ToString("HH:mm");

            // Stored scales outside 20..120 are clamped. For example, 150 becomes 120 and disables
            // the increase button, while 10 becomes 20 and disables the decrease button.
            TimeWindow = Settings.Default.TimeScale;
            if (TimeWindow <= 20)
            {
                TimeWindow = 20;
                timeScaleDown.Enabled = false;
            }
            if (TimeWindow >= 120)
            {
                TimeWindow = 120;
                timeScaleUp.Enabled = false;
            }
        }
        /// <summary>
        /// Each Loc.Get call pairs a numeric text id with the English text used as fallback; the
        /// print tooltip is set directly without a lookup.
        /// </summary>
        private void SetLanguageItems()
        {
            // Draw Visuals
            drawQualityButton.ToolTipText = Loc.Get(1005, "Change Draw Quality");
            lowQualityToolStripMenuItem.Text = Loc.Get(1000, "Low (faster)");
            normalQualityToolStripMenuItem.Text = Loc.Get(1001, "Normal");
            highQualityToolStripMenuItem.Text = Loc.Get(1002, "High (slower)");

            printButton.ToolTipText = "Print current timetable";

            showDelaysButton.ToolTipText = Loc.Get(1006, "Show train delays");
            showFreightButton.ToolTipText = Loc.Get(1007, "Indicate freight trains");
            showDieselButton.ToolTipText = Loc.Get(1008, "Indicate non-electric trains");
            allowLocationClickingButton.ToolTipText = Loc.Get(1009, "Show current and upcoming trains");
            showExtraButton.ToolTipText = Loc.Get(1010, "Show extra (unscheduled) trains");
            showTrainsWO.ToolTipText = Loc.Get(1011, "Show trains with written orders");
            showStationConflictsButton.ToolTipText = Loc.Get(1012, "Show station conflicts");
            showEngWorksButton.ToolTipText = Loc.Get(1013, "Show engineering works");
            showEngTrainsButton.ToolTipText = Loc.Get(1014, "Indicate engineering trains");

            autoTimeButton.ToolTipText = Loc.Get(1030, "Toggle auto scrolling");
            allowLocationClickingButton.ToolTipText = Loc.Get(1031, "Toggle location clicking");

            toggleJumpTo.ToolTipText = Loc.Get(1021, "Toggle 'jump to timetable viewer' using F12");

            // Time Entries
            timeScaleLabel.ToolTipText = Loc.Get(1017, "Time window size (in minutes)");
            timeScaleUp.ToolTipText = Loc.Get(1015, "Increase size of time window");
            timeScaleDown.ToolTipText = Loc.Get(1016, "Decrease size of time window");

            timeNow.ToolTipText = Loc.Get(1018, "Reset time window to current time");         
        }
        private void LoadLanguage()
        {
            // The UI culture's two-letter language code selects the localisation table. Any
            // language other than en, nl or de falls back to "en"; for example, fr-FR gives "en".
            string cultureIso = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            if (cultureIso != "en" && cultureIso != "nl" && cultureIso != "de")
            {
                cultureIso = "en";
            }
            Loc = new LocalizationAgent(PluginResources.language, cultureIso);
        }
        #endregion

        #region Window events
        /// <summary>
        /// The wheel direction is reversed when NormalTimeDirection is off. Each notch moves the
        /// scroll value 5 minutes when the window is over 40 minutes and 1 minute otherwise, for
        /// example 600 becomes 605, which is 10:05. A step that would reach Maximum or Minimum is
        /// skipped. TimeLastScrolled is set before RecomputeBaseTime, so every wheel redraw is low
        /// quality until the timer catches up.
        /// </summary>
        private void ViewerForm_MouseWheel(object sender, MouseEventArgs e)
        {
            int direction = e.Delta;
            if (!Settings.Default.NormalTimeDirection)
            {
                direction = -direction;
            }

            if (direction > 0)
            {
                if (TimeWindow > 40)
                {
                    if (scrollBar.Value + 5 < scrollBar.Maximum)
                    {
                        scrollBar.Value = scrollBar.Value + 5;
                    }
                }
                else
                {
                    if (scrollBar.Value + 1 < scrollBar.Maximum)
                    {
                        scrollBar.Value = scrollBar.Value + 1;
                    }
                }
            }
            else
            {
                if (TimeWindow > 40)
                {
                    if (scrollBar.Value - 5 > scrollBar.Minimum)
                    {
                        scrollBar.Value = scrollBar.Value - 5;
                    }
                }
                else
                {
                    if (scrollBar.Value - 1 > scrollBar.Minimum)
                    {
                        scrollBar.Value = scrollBar.Value - 1;
                    }
                }
            }
            TimeLastScrolled = DateTime.Now;
            RecomputeBaseTime();
        }
        #endregion

        /// <summary>
        /// Stored panel names are first replaced by defaults when missing or unknown, so the
        /// AvailableLocations lookups below always find their keys; the corrected names are written
        /// back to settings. The panels load left, middle, right into indexes 0, 1, 2. Each then
        /// gets the toolbar draw settings, the drop-down captions are set, and every location gets
        /// a back-reference to its line.
        /// </summary>
        private void LoadLines()
        {
            Settings.Default.LeftPanel = SetIfNoDefault(Settings.Default.LeftPanel, "KKE-KBR");
            Settings.Default.MiddlePanel = SetIfNoDefault(Settings.Default.MiddlePanel, "KKS-KBR");
            Settings.Default.RightPanel = SetIfNoDefault(Settings.Default.RightPanel, "KKS-KERF");

            RailwayLines.Add(LoadALocation(AvailableLocations[Settings.Default.LeftPanel]));
            RailwayLines.Add(LoadALocation(AvailableLocations[Settings.Default.MiddlePanel]));
            RailwayLines.Add(LoadALocation(AvailableLocations[Settings.Default.RightPanel]));

            SetSettings(0);
            SetSettings(1);
            SetSettings(2);

            SetCurrentButtons();

            foreach (RailwayLine line in RailwayLines)
            {
                foreach (Location l in line.TimeTableLocations)
                {
                    l.refToLine = line;
                }
            }
        }

        /// <summary>
        /// Returns currentValue only when it is a key of AvailableLocations. A null, empty or
        /// unknown name gives defaultValue, so a stored name that is no longer listed falls back to
        /// the default.
        /// </summary>
        private string SetIfNoDefault(string currentValue, string defaultValue)
        {
            string retVal = currentValue;
            if (string.IsNullOrEmpty(currentValue) || !AvailableLocations.ContainsKey(currentValue))
            {
                retVal = defaultValue;
            }
            return retVal;
        }

        /// <summary>
        /// Builds and loads a line from the given name. Its initial window runs from 15 minutes
        /// before the current simulated time to 120 minutes after that start, and holds until a
        /// base-time setter overwrites it with BaseTime and TimeWindow.
        /// </summary>
        private RailwayLine LoadALocation(string fileName)
        {
            RailwayLine line = new RailwayLine();
            line.LoadLocations(fileName, Simulation);
            line.StartTime = Simulation.timer.Now.Subtract(new TimeSpan(0, 15, 0));
            line.EndTime = line.StartTime.AddMinutes(120);
            return line;
        }

        public void RedrawAll()
        {
            // Check if we are visible, we cannot draw if we are not visible (lots of problems reported with closed plugins still drawing).
            if (this.Visible)
            {
                // The panels are drawn left, middle, right; each replaces its panel's bitmap.
                DrawTrainsLeft();
                DrawTrainsMiddle();
                DrawTrainsRight();
            }
        }

        #region Time manipulation
        /// <summary>
        /// Fill out the time bar at the side of the screen with hour data. Button text is set based on the 'time' data offered
        /// </summary>
        /// <param name="hour">The time value in hours (24 hr clock) to use as centerpoint</param>
        public void FillHourBar(int hour)
        {
            // The buttons show hour-2 to hour+2, wrapped into 0..23, with time2 holding the hour
            // given. For example, hour 1 gives 23, 0, 1, 2, 3.
            this.time0.Text = ConvertToHourStr(hour - 2);
            this.time1.Text = ConvertToHourStr(hour - 1);
            this.time2.Text = ConvertToHourStr(hour);
            this.time3.Text = ConvertToHourStr(hour + 1);
            this.time4.Text = ConvertToHourStr(hour + 2);
        }
        /// <summary>
        /// Accept changes to the hour being displayed in the 0 (top) position on the sidebar
        /// </summary>
        /// <param name="hourString">A string value in hours on 24 hr clock</param>
        public void SetNewBaseTime(string hourString)
        {
            // Parses a sidebar caption, which ConvertToHourStr keeps in 0..23; a value of 24 or
            // more only beeps. The window starts at minute 0 of that hour on the simulation's
            // current date, and the scroll bar is moved to match, so hour 14 gives value 840.
            int hour = Convert.ToInt16(hourString);
            if (hour < 24)
            {
                // Set the base time
                BaseTime = new DateTime(Simulation.timer.Now.Year, Simulation.timer.Now.Month, Simulation.timer.Now.Day,
                                        hour, 0, 0);
                BaseTimeHour = BaseTime.Hour;
                FillHourBar(BaseTimeHour);

                // Set the lines visible area
                foreach (RailwayLine rl in RailwayLines)
                {
                    rl.StartTime = BaseTime;
                    rl.EndTime = rl.StartTime.AddMinutes(TimeWindow);
                }
                this.scrollBar.Value = Convert.ToInt32(BaseTime.TimeOfDay.TotalMinutes);
                RedrawAll();
            }
            else
            {
                Simulation.soundManager.Play("genericbeep");
            }
        }
        /// <summary>
        /// Accept a date/time to for the display window. Changes both the base time, and the vertical scroll bar. Used for mouse wheel events.
        /// </summary>
        /// <param name="time"></param>
        public void SetNewBaseTime(DateTime time)
        {
            // Only the hour and minute of time are kept: the date comes from the simulation clock
            // and seconds are dropped. For example, 10:17:45 gives 10:17:00 on the simulated day
            // and scroll value 617.
            BaseTime = new DateTime(Simulation.timer.Now.Year, Simulation.timer.Now.Month, Simulation.timer.Now.Day,
                                    time.Hour, time.Minute, 0);
            BaseTimeHour = BaseTime.Hour;
            // Set the time bar
            FillHourBar(BaseTimeHour);
            // Track the time
            this.timeScaleLabel.Text = TimeWindow.ToString();

            // Set the lines visible area
            foreach (RailwayLine rl in RailwayLines)
            {
                rl.StartTime = BaseTime;
                rl.EndTime = rl.StartTime.AddMinutes(TimeWindow);
            }
            // Setting Value from code raises no Scroll event, so this does not loop back into
            // RecomputeBaseTime.
            this.scrollBar.Value = Convert.ToInt32(BaseTime.TimeOfDay.TotalMinutes);
            RedrawAll();
        }
        /// <summary>
        /// Accept changes to the overall time window visible to the managers of the 3 railway lines.
        /// </summary>
        public void SetNewTimeWindow()
        {
            // Keeps BaseTime and only moves each line's end to TimeWindow minutes later. For
            // example, a 10:00 base with a 60-minute window shows 10:00 to 11:00.
            foreach (RailwayLine rl in RailwayLines)
            {
                rl.StartTime = BaseTime;
                rl.EndTime = rl.StartTime.AddMinutes(TimeWindow);
            }
            RedrawAll();
            timeScaleLabel.Text = TimeWindow.ToString();
        }
        /// <summary>
        /// Take a time value and conver ti to a string representation formatted for the sidebar of the display form.
        /// </summary>
        private string ConvertToHourStr(int hour)
        {
            string retVal = "";
            // Wraps by one day in either direction: -2 becomes 22 and 25 becomes 1. Only a single
            // wrap is applied, which covers the -2..25 range that FillHourBar can pass.
            if (hour < 0)
            {
                hour = 24 + hour;
            }
            if (hour >= 24)
            {
                hour = hour - 24;
            }
            retVal = Convert.ToString(hour);
            return retVal;
        }
        #endregion

        #region Handling drawing
        /// <summary>
        /// Renders the middle line into a new bitmap the size of PanelForMiddle. The Count check
        /// lets resize events that fire before LoadLines just show a blank image. While scrolling,
        /// only the line is forced to low quality, so the next normal draw restores the form's
        /// Quality. ConfigSize comes first so that DrawBase and DrawTrains use the new width. The
        /// old image is disposed before the new one is assigned.
        /// </summary>
        private void DrawTrainsMiddle()
        {
            Size sz = PanelForMiddle.Size;
            Bitmap bmp = new Bitmap(sz.Width, sz.Height);
            bmpMiddle = bmp;
            if (RailwayLines.Count != 0)
            {
                RailwayLines[1].Quality = this.Quality;
                if (IsScrolling)
                {
                    RailwayLines[1].Quality = RailwayLine.DrawQuality.Low;
                }
                RailwayLines[1].ConfigSize(bmpMiddle.Width);
                RailwayLines[1].DrawBase(bmpMiddle, Simulation.timer.Now, Simulation, IsScrolling);
                RailwayLines[1].DrawTrains(bmpMiddle, Simulation, CurrentActiveTrain, IsScrolling);
            }
            if (pMiddle.Image != null)
            {
                pMiddle.Image.Dispose();
            }
            pMiddle.Image = bmpMiddle;
        }
        private void DrawTrainsLeft()
        {
            Size sz = PanelForLeft.Size;
            Bitmap bmp = new Bitmap(sz.Width, sz.Height);
            bmpLeft = bmp;
            if (RailwayLines.Count != 0)
            {
                RailwayLines[0].Quality = this.Quality;
                if (IsScrolling)
                {
                    RailwayLines[0].Quality = RailwayLine.DrawQuality.Low;
                }
                RailwayLines[0].ConfigSize(bmpLeft.Width);
                RailwayLines[0].DrawBase(bmpLeft, Simulation.timer.Now, Simulation, IsScrolling);
                RailwayLines[0].DrawTrains(bmpLeft, Simulation, CurrentActiveTrain, IsScrolling);
            }
            if (pLeft.Image != null)
            {
                pLeft.Image.Dispose();
            }
            pLeft.Image = bmpLeft;
        }
        private void DrawTrainsRight()
        {
            Size sz = PanelForRight.Size;
            Bitmap bmp = new Bitmap(sz.Width, sz.Height);
            bmpRight = bmp;
            if (RailwayLines.Count != 0)
            {
                RailwayLines[2].Quality = this.Quality;
                if (IsScrolling)
                {
                    RailwayLines[2].Quality = RailwayLine.DrawQuality.Low;
                }
                RailwayLines[2].ConfigSize(bmpRight.Width);
                RailwayLines[2].DrawBase(bmpRight, Simulation.timer.Now, Simulation, IsScrolling);
                RailwayLines[2].DrawTrains(bmpRight, Simulation, CurrentActiveTrain, IsScrolling);
            }
            if (pRight.Image != null)
            {
                pRight.Image.Dispose();
            }
            pRight.Image = bmpRight;
        }
        #endregion

        /// <summary>
        /// True within FASTDRAW_THRESHOLD seconds of the last scroll or wheel step. The strict &gt;
        /// here pairs with the &lt;= in ScrollTimer_Tick, so once a step is recorded exactly one of
        /// the two tests holds.
        /// </summary>
        private bool IsScrolling
        {
            get
            {
                bool retVal = false;
                if (TimeLastScrolled != DateTime.MaxValue &&
                    TimeLastScrolled.AddSeconds(FASTDRAW_THRESHOLD) > DateTime.Now)
                {
                    retVal = true;
                }
                return retVal;
            }
        }
        #region Event handling
        /// <summary>
        /// Called once from the constructor; Disconnect removes the same handlers.
        /// </summary>
        private void Connect()
        {
            // Wire the generic form events
            this.MouseWheel += new MouseEventHandler(ViewerForm_MouseWheel);

            // Wire the Simulation events
            Simulation.onSimTimeChange += new OnSimTimeChange(Simulation_onSimTimeChange);
            Simulation.timer.onNewDay += new OnNewDay(timer_onNewDay);
        }
        /// <summary>
        /// Removing handlers with new delegate instances works because delegates compare equal by
        /// target and method. Failures are swallowed so that teardown goes on even if the
        /// simulation has already shut down. This can run more than once: from FormClosed, the MDI
        /// toggle and Dispose.
        /// </summary>
        private void Disconnect()
        {
            try // to prevent issues when simulation has closed down
            {
                // Unwire the generic form events
                this.MouseWheel -= new MouseEventHandler(ViewerForm_MouseWheel);

                // Unwire the Simulation events
                if (Simulation != null)
                {
                    Simulation.onSimTimeChange -= new OnSimTimeChange(Simulation_onSimTimeChange);
                    Simulation.timer.onNewDay -= new OnNewDay(timer_onNewDay);
                }
                Settings.Default.PropertyChanged -= new PropertyChangedEventHandler(Default_PropertyChanged);
            }
            catch { ; }

            // Clearing post checks
            RailwayLines = null;
        }
        /// <summary>
        /// The caption shows the simulated time on every event. The heavier work runs only when the
        /// simulated second is 1, so at most once per simulated minute: with auto time on, the
        /// window moves to start 5 minutes before now, the auto-time caption is refreshed and all
        /// panels are redrawn.
        /// </summary>
        void Simulation_onSimTimeChange(object sender, TimeChangeEventArgs e)
        {
            this.Text = e.Now.ToString("HH:mm:ss");

            if (e.Now.Second == 1) // autoupdate
            {
                if (Settings.Default.AutoTime)
                {
                    SetNewBaseTime(Simulation.timer.Now.AddMinutes(-5));
                }
                autoTimeButton.Text = Simulation.timer.Now.ToString("HH:mm");
                RedrawAll();
            }
        }
        void timer_onNewDay(object sender)
        {
            // On a new simulated day with auto time on, the window is realigned to the current
            // time; SetNewBaseTime takes the new date from the simulation clock.
            if (Settings.Default.AutoTime)
            {
                SetNewBaseTime(Simulation.timer.Now.AddMinutes(0));
            }
        }
        /// <summary>
        /// A close by the user only hides the form, keeping it and its event hookups for reuse. Any
        /// other close reason goes ahead and drops the settings handler. Settings are saved in both
        /// cases.
        /// </summary>
        private void ViewerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            if (!e.Cancel)
            {
                Settings.Default.PropertyChanged -= new PropertyChangedEventHandler(Default_PropertyChanged);
            }
            Settings.Default.Save();
        }
        private void ViewerForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs only for closes that were not cancelled. It tears down events and the
            // occupation form, ignoring exceptions so that the close still completes.
            try
            {
                Disconnect();
                vto.Close();
                vto = null;
                Simulation = null;
            }
            catch { ; }
        }
        private void ViewerForm_Load(object sender, EventArgs e)
        {
        }
        #endregion
        #region Panel events
        private void pLeft_Resize(object sender, EventArgs e)
        {
            // pLeft auto-sizes to its image, so assigning an image of a new size resizes it and
            // raises this again; an image of the same size does not.
            DrawTrainsLeft();
        }
        private void pMiddle_Resize(object sender, EventArgs e)
        {
            DrawTrainsMiddle();
        }
        private void splitContainer1_Panel1_SizeChanged(object sender, EventArgs e)
        {
            DrawTrainsLeft();
        }
        private void splitContainer1_Panel2_SizeChanged(object sender, EventArgs e)
        {
            // The second half of splitContainer1 holds the container with the middle and right
            // panels, so both are redrawn.
            DrawTrainsMiddle();
            DrawTrainsRight();
        }
        private void pRight_Resize(object sender, EventArgs e)
        {
            DrawTrainsRight();
        }
        private void PanelForRight_SizeChanged(object sender, EventArgs e)
        {
            DrawTrainsRight();
        }
        private void PanelForMiddle_SizeChanged(object sender, EventArgs e)
        {
            DrawTrainsMiddle();
        }
        private void PanelForLeft_SizeChanged(object sender, EventArgs e)
        {
            DrawTrainsLeft();
        }
        #endregion
        #region Picture Events
        private void pLeft_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(0, pLeft, e);
        }
        private void pMiddle_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(1, pMiddle, e);
        }
        private void pRight_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(2, pRight, e);
        }

        /// <summary>
        /// Sets the cursor and hover text for a pointer over the panel at index. With Ctrl held,
        /// only locations count. Otherwise a train or line hit below MarginTop wins, then a
        /// location in the top band above MarginTop, then a location anywhere when location
        /// clicking is on. A line hit fills trains for the hover list; a direct train hit leaves
        /// trains null and shows no list.
        /// </summary>
        private void DoMouseMove(int index, PictureBox pbox, MouseEventArgs e)
        {
            string ticket = RailwayLine.isHitWithTrain(e.Location, RailwayLines[index]);
            string[] trains = null;
            string location = string.Empty;

            if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                // IsLocation also returns the name of a virtual location while returning false, so
                // its name is shown here with the default cursor.
                if (IsLocation(RailwayLines[index], e.Location, (Bitmap)pbox.Image, ref location))
                {
                    pbox.Cursor = CURSOR_VTO;
                }
                else
                {
                    pbox.Cursor = Cursors.Default;
                }
            }
            else
            {
                // Check to see if we are above a train
                if (string.IsNullOrEmpty(ticket))
                {
                    // The line hit test is only tried when no train was hit directly; hover passes
                    // false here where ClickWithMouse passes true.
                    ticket = RailwayLine.isHitWithLine(e.Location, RailwayLines[index], false, out trains);
                }
                if (!string.IsNullOrEmpty(ticket) && e.Y > RailwayLines[index].MarginTop)
                {
                    pbox.Cursor = CURSOR_TRAIN;
                    if (trains != null)
                    {
                        location = ToHoverText(trains);
                    }
                }
                // Check if we are on a toppanel for location clicking
                else if (e.Y < RailwayLines[index].MarginTop && IsLocation(RailwayLines[index], e.Location, (Bitmap)pbox.Image, ref location))
                {
                    // MarginTop partitions the top panel (Where location clicking happens) from the bottom panel (Where train clicking happens)
                    pbox.Cursor = CURSOR_VTO;
                }
                else if (RailwayLines[index].DrawSettings.AllowLocationClicking &&
                    IsLocation(RailwayLines[index], e.Location, (Bitmap)pbox.Image, ref location))
                {
                    pbox.Cursor = CURSOR_VTO;
                }
                else
                {
                    pbox.Cursor = Cursors.Default;
                }
            }
            // Check if we are in a location - showing tooltips

            if (!string.IsNullOrEmpty(location))
            {
                hoverText.Text = location;
                hoverText.Visible = true;
            }
            else
            {
                hoverText.Visible = false;
            }
        }

        /// <summary>
        /// Joins the names with two spaces and no trailing separator; for example, {"A","B","C"}
        /// gives "A  B  C". An empty array gives an empty string, which hides the label.
        /// </summary>
        private string ToHoverText(string[] items)
        {
            string output = "";
            for (int i = 0; i < items.Length; i++)
            {
                output += items[i];
                if (i < items.Length - 1)
                {
                    output += "  ";
                }
            }
            return output;
        }

        /// <summary>
        /// Selects the train under p, trying a direct train hit first and then a line hit. A hit
        /// becomes CurrentActiveTrain, opens its timetable viewer when MustShowTimeTable is set
        /// (double click), and redraws. A miss clears an existing selection and redraws only if
        /// something was selected. Returns true only on a hit.
        /// </summary>
        private bool ClickWithMouse(Point p, RailwayLine r, bool MustShowTimeTable)
        {
            bool retVal = false;
            string ticket = RailwayLine.isHitWithTrain(p, r);
            if (string.IsNullOrEmpty(ticket))
            {
                string[] trains;
                ticket = RailwayLine.isHitWithLine(p, r, true, out trains);
            }
            if (!string.IsNullOrEmpty(ticket))
            {
                if (MustShowTimeTable)
                {
                    Simulation.ShowTimeTableViewerNow(ticket);
                }
                CurrentActiveTrain = ticket;
                RedrawAll();
                retVal = true;
            }
            else
            {
                // Nothing selected
                if (!string.IsNullOrEmpty(CurrentActiveTrain))
                {
                    CurrentActiveTrain = string.Empty;
                    RedrawAll();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds one line per platform stop, each ending in a newline. It uses the running consist
        /// with this train id when there is one, and otherwise the day's schedule after sorting
        /// that item's stops. It returns an empty string when neither source knows the id.
        /// </summary>
        string FillTextWithStops(string find)
        {
            string retVal = string.Empty;
            // First try with the list of dynamic trains.
            Consist con = Simulation.consistList.WithTrainID(find);
            if (con != null)
            {
                foreach (RenviRen.Infrastructure.Platforms.PlatformItem pi in con.PlatformStops)
                {
                    retVal += pi.ToToolTip() + "\n";
                }
            }
            else
            {
                // If not found, search the whole day.
                TimeTableItem ttItem = Simulation.schedule.FindInReference(find);
                if (ttItem != null)
                {
                    TimeTableItem.SortPlatformStops(ttItem.PlatformStops);
                    foreach (RenviRen.Infrastructure.Platforms.PlatformItem pi in ttItem.PlatformStops)
                    {
                        retVal += pi.ToToolTip() + "\n";
                    }
                }
            }
            return retVal;
        }

        private void pLeft_MouseDown(object sender, MouseEventArgs e)
        {
            // Only left clicks are handled. The panel's current bitmap is passed along so that
            // location labels can be measured on it.
            if (e.Button == MouseButtons.Left)
            {
                MouseDownEventHandler(e, 0, ref bmpLeft, pLeft);
            }
        }
        private void pMiddle_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                MouseDownEventHandler(e, 1, ref bmpMiddle, pMiddle);
            }
        }
        private void pRight_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                MouseDownEventHandler(e, 2, ref bmpRight, pRight);
            }
        }

        private void MouseDownEventHandler(MouseEventArgs e, int index, ref Bitmap bmp, PictureBox pBox)
        {
            // A click in the diagram gives the form the keyboard, as the engine's panel canvases
            // do, so F12 and the wheel reach this form's handlers.
            this.Focus();
            // ChosenTime is read from the click height first so that both branches below can use
            // it. Ctrl+click opens the occupation view for the location under the pointer, over
            // the five minutes up to ChosenTime. A plain click first tries to select a train, and
            // a location acts only when no train is hit. In the top band it shows the location
            // from 5 minutes before the current simulated time. Below the band, when the middle
            // line's DrawSettings allow location clicking, it shows the window ending at
            // ChosenTime and then clears ChosenTime.
            this.ChosenTime = RailwayLines[index].FindTimeFromCoordinate(pBox.Size, e.Y);

            if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                RailwayLine r = RailwayLines[index];
                SetCurrentLocation(r, e.Location, bmp);
                if (CurrentLocation != null)
                {
                    vto.ShowLocationChosenTime(CurrentLocation, ChosenTime.AddMinutes(-5), ChosenTime);
                }
            }
            else
            {
                bool clickTheTrain = ClickWithMouse(e.Location, RailwayLines[index], false);
                RailwayLine r = RailwayLines[index];
                SetCurrentLocation(r, e.Location, bmp);

                if (!clickTheTrain && CurrentLocation != null)
                {
                    if (e.Location.Y < RailwayLines[index].MarginTop)
                    {
                        vto.ShowLocation(CurrentLocation, Simulation.timer.Now.AddMinutes(-5));
                    }
                    else if (RailwayLines[1].DrawSettings.AllowLocationClicking)
                    {
                        vto.ShowLocationChosenTime(CurrentLocation, ChosenTime.AddMinutes(-5), ChosenTime);
                        ChosenTime = DateTime.MinValue;
                    }
                    vto.TopMost = true;
                }
            }
        }

        /// <summary>
        /// Finds the first location whose abbreviation, measured in 12 pt generic sans serif on
        /// bmp, spans the pointer's x; y is ignored. For example, x 100 with a 40 px wide label
        /// gives a half width of 20, so pointer x 81..119 hits. A virtual location still stops the
        /// search but leaves CurrentLocation null, and so does no match.
        /// </summary>
        public void SetCurrentLocation(RailwayLine RailLine, Point sc, Bitmap bmp)
        {
            CurrentLocation = null;
            // Check for a station
            foreach (Location l in RailLine.TimeTableLocations)
            {
                SizeF size = new SizeF();
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    size = g.MeasureString(l.Abbrev, new Font(FontFamily.GenericSansSerif, 12));
                    int halfWidth = (int)size.Width / 2;
                    if (l.x - halfWidth < sc.X && l.x + halfWidth > sc.X)
                    {
                        // Found - Check if we are allowed to call this one.
                        if (l.StationType != StationType.Virtual)
                        {
                            // 	Not circulation
                            CurrentLocation = l;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same horizontal test as SetCurrentLocation. The matched name is written to
        /// hoveredLocation whether or not the location is virtual, but true is returned only for a
        /// non-virtual one. With no match, the ref value is left as passed in.
        /// </summary>
        public bool IsLocation(RailwayLine RailLine, Point sc, Bitmap bmp, ref string hoveredLocation)
        {
            bool retVal = false;
            // Check for a station
            foreach (Location l in RailLine.TimeTableLocations)
            {
                SizeF size = new SizeF();
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    size = g.MeasureString(l.Abbrev, new Font(FontFamily.GenericSansSerif, 12));
                    int halfWidth = (int)size.Width / 2;
                    if (l.x - halfWidth < sc.X && l.x + halfWidth > sc.X)
                    {
                        // Found - Check if we are allowed to call this one.
                        if (l.StationType != StationType.Virtual)
                        {
                            // 	Not circulation
                            retVal = true;
                            hoveredLocation = l.Name;
                        }
                        else
                        {
                            retVal = false;
                            hoveredLocation = l.Name;
                        }
                        break;
                    }
                }
            }
            return retVal;
        }
        #endregion
        #region Double Click Events
        private void pLeft_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A right double click jumps the window to 5 minutes before now. A left double click
            // selects the train under the pointer and opens its timetable viewer. The other two
            // panels do the same with their own line index.
            if (e.Button == MouseButtons.Right)
            {
                SetNewBaseTime(Simulation.timer.Now.AddMinutes(-5));
            }
            else if (e.Button == MouseButtons.Left)
            {
                ClickWithMouse(e.Location, RailwayLines[0], true);
            }
        }
        private void pMiddle_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                SetNewBaseTime(Simulation.timer.Now.AddMinutes(-5));
            }
            else if (e.Button == MouseButtons.Left)
            {
                ClickWithMouse(e.Location, RailwayLines[1], true);
            }
        }
        private void pRight_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                SetNewBaseTime(Simulation.timer.Now.AddMinutes(-5));
            }
            else if (e.Button == MouseButtons.Left)
            {
                ClickWithMouse(e.Location, RailwayLines[2], true);
            }
        }
        #endregion

        #region UI handling
        /// <summary>
        /// The new mode is saved first. Then this form releases its events and its occupation
        /// window, and asks the simulation to restart the plugin, which builds the viewer in the
        /// new mode. Simulation is cleared last because the restart call still needs it.
        /// </summary>
        private void mdiToggle_Click(object sender, EventArgs e)
        {
            Settings.Default.IsMDIWindow = !Settings.Default.IsMDIWindow;
            Settings.Default.Save();
            
            // Close down the time table view form
            Disconnect();
            vto.Close();
            vto = null;

            // Shut down the plugin
            Simulation.RestartTimetablePlugin();
            Simulation = null;
        }

        private void lowQualityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Quality setter redraws and stores the choice; choosing the current level does
            // nothing.
            Quality = RailwayLine.DrawQuality.Low;
        }

        private void normalQualityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Quality = RailwayLine.DrawQuality.Normal;
        }

        private void highQualityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Quality = RailwayLine.DrawQuality.High;
        }

        #region Drop Down Event Handling
        private void leftItemsDropDown_DropDownOpening(object sender, EventArgs e)
        {
            // The item list is rebuilt every time the drop-down opens, so the check mark follows
            // the line currently shown in that panel.
            FillDropDownLocations(0, leftItemsDropDown, DropDownLeftItemClick);
        }

        private void middleItemsDropDown_DropDownOpening(object sender, EventArgs e)
        {
            FillDropDownLocations(1, middleItemsDropDown, DropDownMiddleItemClick);
        }

        private void rightItemsDropDown_DropDownOpening(object sender, EventArgs e)
        {
            FillDropDownLocations(2, rightItemsDropDown, DropDownRightItemClick);
        }

        private void DropDownLeftItemClick(object sender, EventArgs e)
        {
            SetNewLocation(sender as ToolStripDropDownItem, 0);
        }

        private void DropDownMiddleItemClick(object sender, EventArgs e)
        {
            SetNewLocation(sender as ToolStripDropDownItem, 1);
        }

        private void DropDownRightItemClick(object sender, EventArgs e)
        {
            SetNewLocation(sender as ToolStripDropDownItem, 2);
        }

        /// <summary>
        /// item.Text is always an AvailableLocations key, because FillDropDownLocations builds the
        /// items from those keys. The chosen panel gets a freshly loaded line and all three panel
        /// names are stored from FriendlyName. The toolbar draw settings are then copied into the
        /// new line and the captions updated, and RecomputeBaseTime sets its window and redraws.
        /// </summary>
        private void SetNewLocation(ToolStripDropDownItem item, int index)
        {
            if (item != null)
            {
                RailwayLines[index] = LoadALocation(AvailableLocations[item.Text]);
                Settings.Default.LeftPanel = RailwayLines[0].FriendlyName;
                Settings.Default.MiddlePanel = RailwayLines[1].FriendlyName;
                Settings.Default.RightPanel = RailwayLines[2].FriendlyName;
                SetSettings(index);
                SetCurrentButtons();
                RecomputeBaseTime();
            }
        }
        #endregion

        /// <summary>
        /// Copies every toolbar toggle, plus the stored time direction, into one line's
        /// DrawSettings. It is called for each newly loaded line and after every settings change.
        /// </summary>
        private void SetSettings(int index)
        {
            SetDelays(index);
            SetFreight(index);
            SetDiesel(index);
            SetCurrentUpcoming(index);
            SetExtra(index);
            SetWithWO(index);
            SetEngTrains(index);
            SetEngWorks(index);
            SetStationConflicts(index);
            SetTimeDirection(index, Settings.Default.NormalTimeDirection);
            SetAutoTime(index);
        }

        private void SetCurrentButtons()
        {
            // Drop-down captions show each panel's FriendlyName, which FillDropDownLocations
            // compares with the keys to place the check mark.
            leftItemsDropDown.Text = RailwayLines[0].FriendlyName;
            middleItemsDropDown.Text = RailwayLines[1].FriendlyName;
            rightItemsDropDown.Text = RailwayLines[2].FriendlyName;
        }

        /// <summary>
        /// Accepts the current time position of the scroll bar and uses this to reset the BaseTime. Will then update the sidebar, railwayline start/stop times
        /// and then redraw the timetable.
        /// </summary>
        private void RecomputeBaseTime()
        {
            // Splits the minutes-since-midnight value into hour and minute: 615 gives 10 and 15,
            // so BaseTime becomes 10:15 on the simulation's date. SetNewBaseTime then updates the
            // sidebar, the line windows and the scroll bar, and redraws.
            double newHour = Math.Truncate(scrollBar.Value / 60.0);
            double newMin = Math.Round(scrollBar.Value - (newHour * 60));
            BaseTime = new DateTime(Simulation.timer.Now.Year, Simulation.timer.Now.Month, Simulation.timer.Now.Day,
                                    (int)newHour, (int)newMin, 0);
            SetNewBaseTime(BaseTime);
        }

        /// <summary>
        /// Loads the available locations to the relevent drop down box for choosing a new location.
        /// </summary>        
        private void FillDropDownLocations(int index, ToolStripDropDownButton button, EventHandler eventHandler)
        {
            // Clear out a drop and load the new settings
            button.DropDownItems.Clear();
            // Each key becomes a menu item wired to this panel's click handler, and the item whose
            // key equals the panel's FriendlyName is checked.
            foreach (KeyValuePair<string, string> kvp in AvailableLocations)
            {
                button.DropDownItems.Add(kvp.Key, null, eventHandler);
                if (RailwayLines[index].FriendlyName == kvp.Key)
                {
                    ToolStripMenuItem item = button.DropDownItems[button.DropDownItems.Count - 1] as ToolStripMenuItem;
                    if (item != null)
                    {
                        item.Checked = true;
                    }
                }
            }
        }
        #endregion

        #region Scroll bar events
        private void vScrollBar1_MouseLeave(object sender, EventArgs e)
        {
            // Hides the drag tooltip as soon as the pointer leaves the bar.
            tip.Hide(scrollBar);
        }
        #endregion

        /// <summary>
        /// Each of these helpers copies one toolbar state into one line's DrawSettings. The click
        /// handlers below apply it to all three lines and store the value.
        /// </summary>
        private void SetDelays(int index)
        {
            RailwayLines[index].DrawSettings.Delays = showDelaysButton.Checked;
        }

        private void SetFreight(int index)
        {
            RailwayLines[index].DrawSettings.Freight = showFreightButton.Checked;
        }

        private void SetDiesel(int index)
        {
            RailwayLines[index].DrawSettings.Diesel = showDieselButton.Checked;
        }

        private void SetCurrentUpcoming(int index)
        {
            RailwayLines[index].DrawSettings.AllowLocationClicking = allowLocationClickingButton.Checked;
        }

        private void SetExtra(int index)
        {
            RailwayLines[index].DrawSettings.Extra = showExtraButton.Checked;
        }

        private void SetWithWO(int index)
        {
            RailwayLines[index].DrawSettings.WithWO = showTrainsWO.Checked;
        }

        private void SetEngTrains(int index)
        {
            RailwayLines[index].DrawSettings.EngTrains = showEngTrainsButton.Checked;
        }

        private void SetAutoTime(int index)
        {
            RailwayLines[index].DrawSettings.AutoTime = autoTimeButton.Checked;
        }

        private void SetEngWorks(int index)
        {
            RailwayLines[index].DrawSettings.EngWorks = showEngWorksButton.Checked;
        }

        private void SetStationConflicts(int index)
        {
            RailwayLines[index].DrawSettings.StationConflicts = showStationConflictsButton.Checked;
        }

        private void SetTimeDirection(int index, bool normal)
        {
            RailwayLines[index].DrawSettings.NormalTimeDirection = normal;
        }
        
        #region Draw Settings
        /// <summary>
        /// CheckOnClick has already flipped Checked when Click fires, so the new state is read
        /// here. No redraw happens in this handler; any redraw comes through
        /// Default_PropertyChanged when the settings write raises it.
        /// </summary>
        private void showDelaysButton_Click(object sender, EventArgs e)
        {
            SetDelays(0);
            SetDelays(1);
            SetDelays(2);
            Settings.Default.Delays = showDelaysButton.Checked;
        }

        private void showFreightButton_Click(object sender, EventArgs e)
        {
            SetFreight(0);
            SetFreight(1);
            SetFreight(2);
            Settings.Default.Freight = showFreightButton.Checked;
        }

        private void showDieselButton_Click(object sender, EventArgs e)
        {
            SetDiesel(0);
            SetDiesel(1);
            SetDiesel(2);
            Settings.Default.Diesel = showDieselButton.Checked;
        }

        private void showCurrentUpcoming_Click(object sender, EventArgs e)
        {
            SetCurrentUpcoming(0);
            SetCurrentUpcoming(1);
            SetCurrentUpcoming(2);
            Settings.Default.LocationClicking = allowLocationClickingButton.Checked;
        }

        private void showExtraButton_Click(object sender, EventArgs e)
        {
            SetExtra(0);
            SetExtra(1);
            SetExtra(2);
            Settings.Default.Extra = showExtraButton.Checked;
        }

        private void showTrainsWO_Click(object sender, EventArgs e)
        {
            SetWithWO(0);
            SetWithWO(1);
            SetWithWO(2);
            Settings.Default.WithWO = showTrainsWO.Checked;
        }

        private void showStationConflictsButton_Click(object sender, EventArgs e)
        {
            SetStationConflicts(0);
            SetStationConflicts(1);
            SetStationConflicts(2);
            Settings.Default.StationConflicts = showStationConflictsButton.Checked;
        }

        private void showEngWorksButton_Click(object sender, EventArgs e)
        {
            SetEngWorks(0);
            SetEngWorks(1);
            SetEngWorks(2);
            Settings.Default.EngWorks = showEngWorksButton.Checked;
        }

        private void showEngTrainsButton_Click(object sender, EventArgs e)
        {
            SetEngTrains(0);
            SetEngTrains(1);
            SetEngTrains(2);
            Settings.Default.EngTrains = showEngTrainsButton.Checked;
        }
        #endregion
        #region Time setting
        private void timeScaleUp_Click(object sender, EventArgs e)
        {
            // Widens the window by 10 minutes, up to 120. For example, 115 gives 125, which is
            // clamped to 120 and disables this button. The decrease button is re-enabled, the
            // value is stored, and every line's end time is moved.
            TimeWindow += 10;
            if (TimeWindow >= 120)
            {
                TimeWindow = 120;
                timeScaleUp.Enabled = false;
            }
            timeScaleDown.Enabled = true;
            Settings.Default.TimeScale = TimeWindow;
            SetNewTimeWindow();
        }
        private void timeScaleDown_Click(object sender, EventArgs e)
        {
            // Narrows the window by 10 minutes, down to 20. For example, 25 gives 15, which is
            // clamped to 20 and disables this button. The increase button is re-enabled, the value
            // is stored, and every line's end time is moved.
            TimeWindow -= 10;
            if (TimeWindow <= 20)
            {
                TimeWindow = 20;
                timeScaleDown.Enabled = false;
            }
            timeScaleUp.Enabled = true;
            Settings.Default.TimeScale = TimeWindow;
            SetNewTimeWindow();
        }
        private void time0_Click(object sender, EventArgs e)
        {
            // Each hour button passes its own caption, an hour in 0..23, to
            // SetNewBaseTime(string).
            SetNewBaseTime(time0.Text);
        }
        private void time1_Click(object sender, EventArgs e)
        {
            SetNewBaseTime(time1.Text);
        }
        private void time2_Click(object sender, EventArgs e)
        {
            SetNewBaseTime(time2.Text);
        }
        private void time3_Click(object sender, EventArgs e)
        {
            SetNewBaseTime(time3.Text);
        }
        private void time4_Click(object sender, EventArgs e)
        {
            SetNewBaseTime(time4.Text);
        }
        private void timeNow_Click(object sender, EventArgs e)
        {
            // Picks a window to suit the form height: a height of 700 falls in the over-600 band
            // and gives 60 minutes. The window then starts 3 minutes before the current simulated
            // time. The chosen width is not stored in settings.
            if (this.Height > 1000)
            {
                TimeWindow = 120;
            }
            else if (this.Height > 800)
            {
                TimeWindow = 90;
            }
            else if (this.Height > 600)
            {
                TimeWindow = 60;
            }
            else if (this.Height > 400)
            {
                TimeWindow = 45;
            }
            else
            {
                TimeWindow = 30;
            }
            SetNewBaseTime(Simulation.timer.Now.AddMinutes(-3));
        }
        #endregion
        #region Right view controls
        private void toggleTimeDirectionButton_Click(object sender, EventArgs e)
        {
            Settings.Default.NormalTimeDirection = !Settings.Default.NormalTimeDirection;
            if (Settings.Default.NormalTimeDirection)
            {
                toggleTimeDirectionButton.Image = PluginResources.arrow_up;
                toggleTimeDirectionButton.ToolTipText = Loc.Get(1020, "Time increases upwards");
            }
            else
            {
                toggleTimeDirectionButton.Image = PluginResources.arrow_down;
                toggleTimeDirectionButton.ToolTipText = Loc.Get(1019, "Time increases downwards");
            }
            // DoEvents processes pending messages so that the new button icon can paint before the
            // slower redraw below.
            Application.DoEvents();
            SetTimeDirection(0, Settings.Default.NormalTimeDirection);
            SetTimeDirection(1, Settings.Default.NormalTimeDirection);
            SetTimeDirection(2, Settings.Default.NormalTimeDirection);
            RedrawAll();
        }

        private void toggleJumpTo_Click(object sender, EventArgs e)
        {
            // This button is not CheckOnClick, so its check state is set from the flipped setting.
            Settings.Default.UseTimetableHotkey = !Settings.Default.UseTimetableHotkey;
            toggleJumpTo.Checked = Settings.Default.UseTimetableHotkey;
        }
        #endregion
        #region On-Screen Key press handling

        private void ViewerForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so the form sees keys before its controls. F12 opens the selected
            // train's timetable only when the hotkey is enabled and a train is selected. Any other
            // key, or F12 otherwise, is passed to the simulation only when the form floats outside
            // the MDI parent.
            if (e.KeyCode == Keys.F12 && Settings.Default.UseTimetableHotkey &&
                !string.IsNullOrEmpty(CurrentActiveTrain))
            {
                Simulation.ShowTimeTableViewerNow(CurrentActiveTrain);
            }
            else if (!Settings.Default.IsMDIWindow)
            {
                Simulation.TriggerKeyDown(e);
            }
        }
        #endregion

        private void printButton_Click(object sender, EventArgs e)
        {
            // The user picks any available line, and a new copy of it is loaded, so the panels'
            // own line objects are not used. It prints with the page range fixed at 0..23 and no
            // page or selection choice, using the left panel's DrawSettings object. Cancelling
            // either dialog prints nothing.
            RailwayLine LineToPrint = null;
            string[] items = new string[AvailableLocations.Count];
            AvailableLocations.Keys.CopyTo(items, 0);
            
            using (PrintRailwayLineForm dlg = new PrintRailwayLineForm(items))
            {
                dlg.Location = ScreenHelper.CenterScreen(this, dlg);
                if( dlg.ShowDialog() == DialogResult.OK  && AvailableLocations.ContainsKey(dlg.SelectedItem) ) 
                {
                    LineToPrint = LoadALocation(AvailableLocations[dlg.SelectedItem]);
                }
            }

            if (LineToPrint != null)
            {
                using (PrintDialog printDialog = new PrintDialog())
                {
                    printDialog.UseEXDialog = true;
                    printDialog.AllowSomePages = false;
                    printDialog.AllowSelection = false;
                    printDialog.AllowPrintToFile = true;
                    printDialog.PrinterSettings.FromPage = 0;
                    printDialog.PrinterSettings.ToPage = 23;
                    printDialog.PrinterSettings.MinimumPage = 0;
                    printDialog.PrinterSettings.MaximumPage = 23;
                    printDialog.PrinterSettings.PrintRange = PrintRange.AllPages;

                    if (printDialog.ShowDialog() == DialogResult.OK)
                    {
                        LineToPrint.DrawSettings = RailwayLines[0].DrawSettings;
                        LineToPrint.Print(printDialog.PrinterSettings);
                    }
                }
            }
        }

        private void autoTimeButton_Click(object sender, EventArgs e)
        {
            // The setting is flipped here, not by the button itself. Turning auto time on moves
            // the window to start 5 minutes before now and shows the background image. Either way,
            // the caption shows the current simulated time and all panels are redrawn.
            SetAutoTime(0);
            SetAutoTime(1);
            SetAutoTime(2);
            Settings.Default.AutoTime = !Settings.Default.AutoTime;
            if (Settings.Default.AutoTime)
            {
                // Realign it to exactly current time
                SetNewBaseTime(Simulation.timer.Now.AddMinutes(-5));
                autoTimeButton.BackgroundImage = PluginResources.autoscroll_bg;
                autoTimeButton.BackgroundImageLayout = ImageLayout.Stretch;
            }
            else
            {
                autoTimeButton.BackgroundImage = null;
            }
            autoTimeButton.Text = Simulation.timer.Now.ToString("HH:mm");
            RedrawAll();
        }

        private void ViewerForm_Shown(object sender, EventArgs e)
        {
            // First draw once the form is visible; RedrawAll calls made before this point did
            // nothing.
            RedrawAll();
        }

        #region Toolstrip Events
        private void drawQualityButton_DropDownOpening(object sender, EventArgs e)
        {
            // The item for the current Quality gets its highlighted image variant, and the other
            // two get their plain images.
            switch (Quality)
            {
                case RailwayLine.DrawQuality.Low:
                    lowQualityToolStripMenuItem.Image = PluginResources.low_a;
                    normalQualityToolStripMenuItem.Image = PluginResources.normal;
                    highQualityToolStripMenuItem.Image = PluginResources.high;
                    break;
                case RailwayLine.DrawQuality.Normal:
                    lowQualityToolStripMenuItem.Image = PluginResources.low;
                    normalQualityToolStripMenuItem.Image = PluginResources.normal_a;
                    highQualityToolStripMenuItem.Image = PluginResources.high;
                    break;
                case RailwayLine.DrawQuality.High:
                    lowQualityToolStripMenuItem.Image = PluginResources.low;
                    normalQualityToolStripMenuItem.Image = PluginResources.normal;
                    highQualityToolStripMenuItem.Image = PluginResources.high_a;
                    break;
            }
        }
        #endregion

        private void ViewerForm_Resize(object sender, EventArgs e)
        {
            // When a floating form is minimised, the occupation window is minimised with it; an
            // MDI child leaves it alone.
            if (this.WindowState == FormWindowState.Minimized && !this.IsMdiChild)
            {
                vto.WindowState = FormWindowState.Minimized;
            }
        }

        private void ViewerForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Key releases go to the simulation only while floating, matching KeyDown.
            if (!Settings.Default.IsMDIWindow)
            {
                Simulation.TriggerKeyUp(e);
            }
        }

        #region Designer
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// After the container's components are disposed, this repeats the teardown done in
        /// FormClosed. Exceptions from a second Disconnect or from a simulation that has already
        /// closed are ignored, so the base dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            try // to prevent issues when simulation has closed down
            {
                Disconnect();
                vto.Close();
                Simulation = null;
            }
            catch { ; }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a toolbar on top, and below it a panel holding the hour sidebar, the
        /// vertical time scroll bar and nested split containers for the left, middle and right
        /// picture boxes. The scroll bar spans 0..1440 minutes with steps of 10 and 120 and starts
        /// at 480. The picture boxes auto-size to their images, and KeyPreview routes keys to the
        /// form first.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewerForm));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.PanelForLeft = new System.Windows.Forms.Panel();
            this.pLeft = new System.Windows.Forms.PictureBox();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.PanelForMiddle = new System.Windows.Forms.Panel();
            this.pMiddle = new System.Windows.Forms.PictureBox();
            this.PanelForRight = new System.Windows.Forms.Panel();
            this.pRight = new System.Windows.Forms.PictureBox();
            this.scrollBar = new System.Windows.Forms.VScrollBar();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.mdiToggle = new System.Windows.Forms.ToolStripButton();
            this.drawQualityButton = new System.Windows.Forms.ToolStripSplitButton();
            this.lowQualityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.normalQualityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.highQualityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.showDelaysButton = new System.Windows.Forms.ToolStripButton();
            this.showFreightButton = new System.Windows.Forms.ToolStripButton();
            this.showDieselButton = new System.Windows.Forms.ToolStripButton();
            this.allowLocationClickingButton = new System.Windows.Forms.ToolStripButton();
            this.showExtraButton = new System.Windows.Forms.ToolStripButton();
            this.showTrainsWO = new System.Windows.Forms.ToolStripButton();
            this.showStationConflictsButton = new System.Windows.Forms.ToolStripButton();
            this.showEngWorksButton = new System.Windows.Forms.ToolStripButton();
            this.showEngTrainsButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.timeScaleLabel = new System.Windows.Forms.ToolStripLabel();
            this.timeScaleUp = new System.Windows.Forms.ToolStripButton();
            this.timeScaleDown = new System.Windows.Forms.ToolStripButton();
            this.autoTimeButton = new System.Windows.Forms.ToolStripButton();
            this.toggleTimeDirectionButton = new System.Windows.Forms.ToolStripButton();
            this.toggleJumpTo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.leftItemsDropDown = new System.Windows.Forms.ToolStripDropDownButton();
            this.middleItemsDropDown = new System.Windows.Forms.ToolStripDropDownButton();
            this.rightItemsDropDown = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.hoverText = new System.Windows.Forms.ToolStripLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.sideBar = new System.Windows.Forms.ToolStrip();
            this.timeNow = new System.Windows.Forms.ToolStripButton();
            this.time0 = new System.Windows.Forms.ToolStripButton();
            this.time1 = new System.Windows.Forms.ToolStripButton();
            this.time2 = new System.Windows.Forms.ToolStripButton();
            this.time3 = new System.Windows.Forms.ToolStripButton();
            this.time4 = new System.Windows.Forms.ToolStripButton();
            this.temp = new System.Windows.Forms.ToolStripButton();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.PanelForLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pLeft)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.PanelForMiddle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pMiddle)).BeginInit();
            this.PanelForRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pRight)).BeginInit();
            this.toolStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            this.sideBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.splitContainer1.Location = new System.Drawing.Point(62, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.PanelForLeft);
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(860, 260);
            this.splitContainer1.SplitterDistance = 167;
            this.splitContainer1.TabIndex = 24;
            // 
            // PanelForLeft
            // 
            this.PanelForLeft.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.PanelForLeft.Controls.Add(this.pLeft);
            this.PanelForLeft.Location = new System.Drawing.Point(0, 0);
            this.PanelForLeft.Name = "PanelForLeft";
            this.PanelForLeft.Size = new System.Drawing.Size(165, 260);
            this.PanelForLeft.TabIndex = 0;
            this.PanelForLeft.SizeChanged += new System.EventHandler(this.PanelForLeft_SizeChanged);
            // 
            // pLeft
            // 
            this.pLeft.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pLeft.BackColor = System.Drawing.Color.Black;
            this.pLeft.Location = new System.Drawing.Point(0, 0);
            this.pLeft.Name = "pLeft";
            this.pLeft.Size = new System.Drawing.Size(207, 581);
            this.pLeft.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pLeft.TabIndex = 22;
            this.pLeft.TabStop = false;
            this.pLeft.MouseMove += new MouseEventHandler(this.pLeft_MouseMove);
            this.pLeft.MouseDoubleClick += new MouseEventHandler(this.pLeft_MouseDoubleClick);
            this.pLeft.MouseDown += new MouseEventHandler(this.pLeft_MouseDown);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.PanelForMiddle);
            this.splitContainer2.Panel2.Controls.Add(this.PanelForRight);
            this.splitContainer2.Size = new System.Drawing.Size(689, 260);
            this.splitContainer2.SplitterDistance = 501;
            this.splitContainer2.TabIndex = 0;
            // 
            // PanelForMiddle
            // 
            this.PanelForMiddle.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.PanelForMiddle.Controls.Add(this.pMiddle);
            this.PanelForMiddle.Location = new System.Drawing.Point(0, 0);
            this.PanelForMiddle.Name = "PanelForMiddle";
            this.PanelForMiddle.Size = new System.Drawing.Size(498, 260);
            this.PanelForMiddle.TabIndex = 0;
            this.PanelForMiddle.SizeChanged += new System.EventHandler(this.PanelForMiddle_SizeChanged);
            // 
            // pMiddle
            // 
            this.pMiddle.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pMiddle.BackColor = System.Drawing.Color.Black;
            this.pMiddle.Location = new System.Drawing.Point(0, 0);
            this.pMiddle.Name = "pMiddle";
            this.pMiddle.Size = new System.Drawing.Size(524, 612);
            this.pMiddle.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pMiddle.TabIndex = 23;
            this.pMiddle.TabStop = false;
            this.pMiddle.MouseMove += new MouseEventHandler(this.pMiddle_MouseMove);
            this.pMiddle.MouseDoubleClick += new MouseEventHandler(this.pMiddle_MouseDoubleClick);
            this.pMiddle.MouseDown += new MouseEventHandler(this.pMiddle_MouseDown);
            // 
            // PanelForRight
            // 
            this.PanelForRight.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.PanelForRight.Controls.Add(this.pRight);
            this.PanelForRight.Location = new System.Drawing.Point(0, 0);
            this.PanelForRight.Name = "PanelForRight";
            this.PanelForRight.Size = new System.Drawing.Size(184, 260);
            this.PanelForRight.TabIndex = 0;
            this.PanelForRight.SizeChanged += new System.EventHandler(this.PanelForRight_SizeChanged);
            // 
            // pRight
            // 
            this.pRight.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pRight.BackColor = System.Drawing.Color.Black;
            this.pRight.Location = new System.Drawing.Point(0, 0);
            this.pRight.Name = "pRight";
            this.pRight.Size = new System.Drawing.Size(248, 622);
            this.pRight.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pRight.TabIndex = 24;
            this.pRight.TabStop = false;
            this.pRight.MouseMove += new MouseEventHandler(this.pRight_MouseMove);
            this.pRight.MouseDoubleClick += new MouseEventHandler(this.pRight_MouseDoubleClick);
            this.pRight.MouseDown += new MouseEventHandler(this.pRight_MouseDown);
            // 
            // scrollBar
            // 
            this.scrollBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.scrollBar.LargeChange = 120;
            this.scrollBar.Location = new System.Drawing.Point(33, 0);
            this.scrollBar.Maximum = 1440;
            this.scrollBar.Name = "scrollBar";
            this.scrollBar.Size = new System.Drawing.Size(26, 260);
            this.scrollBar.SmallChange = 10;
            this.scrollBar.TabIndex = 25;
            this.scrollBar.Value = 480;
            this.scrollBar.Scroll += new ScrollEventHandler(this.vScrollBar1_Scroll);
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new ToolStripItem[] {
            this.mdiToggle,
            this.drawQualityButton,
            this.printButton,
            this.toolStripSeparator1,
            this.showDelaysButton,
            this.showFreightButton,
            this.showDieselButton,
            this.allowLocationClickingButton,
            this.showExtraButton,
            this.showTrainsWO,
            this.showStationConflictsButton,
            this.showEngWorksButton,
            this.showEngTrainsButton,
            this.toolStripSeparator2,
            this.timeScaleLabel,
            this.timeScaleUp,
            this.timeScaleDown,
            this.autoTimeButton,
            this.toggleTimeDirectionButton,
            this.toggleJumpTo,
            this.toolStripSeparator3,
            this.leftItemsDropDown,
            this.middleItemsDropDown,
            this.rightItemsDropDown,
            this.toolStripSeparator4,
            this.hoverText});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.RenderMode = ToolStripRenderMode.System;
            this.toolStrip.Size = new System.Drawing.Size(922, 25);
            this.toolStrip.TabIndex = 29;
            this.toolStrip.Text = "toolStrip";
            // 
            // mdiToggle
            // 
            this.mdiToggle.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mdiToggle.Image = PluginResources.app_nonmdi;
            this.mdiToggle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mdiToggle.Name = "mdiToggle";
            this.mdiToggle.Size = new System.Drawing.Size(23, 22);
            this.mdiToggle.Click += new System.EventHandler(this.mdiToggle_Click);
            // 
            // drawQualityButton
            // 
            this.drawQualityButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.drawQualityButton.DropDownItems.AddRange(new ToolStripItem[] {
            this.lowQualityToolStripMenuItem,
            this.normalQualityToolStripMenuItem,
            this.highQualityToolStripMenuItem});
            this.drawQualityButton.Image = PluginResources.paintbrush;
            this.drawQualityButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.drawQualityButton.Name = "drawQualityButton";
            this.drawQualityButton.Size = new System.Drawing.Size(32, 22);
            this.drawQualityButton.DropDownOpening += new System.EventHandler(this.drawQualityButton_DropDownOpening);
            // 
            // lowQualityToolStripMenuItem
            // 
            this.lowQualityToolStripMenuItem.Image = PluginResources.low;
            this.lowQualityToolStripMenuItem.Name = "lowQualityToolStripMenuItem";
            this.lowQualityToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.lowQualityToolStripMenuItem.Text = "Low";
            this.lowQualityToolStripMenuItem.Click += new System.EventHandler(this.lowQualityToolStripMenuItem_Click);
            // 
            // normalQualityToolStripMenuItem
            // 
            this.normalQualityToolStripMenuItem.Image = PluginResources.normal;
            this.normalQualityToolStripMenuItem.Name = "normalQualityToolStripMenuItem";
            this.normalQualityToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.normalQualityToolStripMenuItem.Text = "Normal";
            this.normalQualityToolStripMenuItem.Click += new System.EventHandler(this.normalQualityToolStripMenuItem_Click);
            // 
            // highQualityToolStripMenuItem
            // 
            this.highQualityToolStripMenuItem.Image = PluginResources.high;
            this.highQualityToolStripMenuItem.Name = "highQualityToolStripMenuItem";
            this.highQualityToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.highQualityToolStripMenuItem.Text = "High";
            this.highQualityToolStripMenuItem.Click += new System.EventHandler(this.highQualityToolStripMenuItem_Click);
            // 
            // printButton
            // 
            this.printButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.printButton.Image = PluginResources.printer;
            this.printButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.printButton.Name = "printButton";
            this.printButton.Size = new System.Drawing.Size(23, 22);
            this.printButton.Click += new System.EventHandler(this.printButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // showDelaysButton
            // 
            this.showDelaysButton.CheckOnClick = true;
            this.showDelaysButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.showDelaysButton.Image = PluginResources.time;
            this.showDelaysButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showDelaysButton.Name = "showDelaysButton";
            this.showDelaysButton.Size = new System.Drawing.Size(23, 22);
            this.showDelaysButton.Text = "toolStripButton1";
            this.showDelaysButton.Click += new System.EventHandler(this.showDelaysButton_Click);
            // 
            // showFreightButton
            // 
            this.showFreightButton.CheckOnClick = true;
            this.showFreightButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.showFreightButton.Image = PluginResources.package;
            this.showFreightButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showFreightButton.Name = "showFreightButton";
            this.showFreightButton.Size = new System.Drawing.Size(23, 22);
            this.showFreightButton.Text = "toolStripButton1";
            this.showFreightButton.Click += new System.EventHandler(this.showFreightButton_Click);
            // 
            // showDieselButton
            // 
            this.showDieselButton.CheckOnClick = true;
            this.showDieselButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.showDieselButton.Image = PluginResources.endOfCatenary1;
            this.showDieselButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showDieselButton.Name = "showDieselButton";
            this.showDieselButton.Size = new System.Drawing.Size(23, 22);
            this.showDieselButton.Text = "toolStripButton1";
            this.showDieselButton.Click += new System.EventHandler(this.showDieselButton_Click);
            // 
            // allowLocationClickingButton
            // 
            this.allowLocationClickingButton.CheckOnClick = true;
            this.allowLocationClickingButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.allowLocationClickingButton.Image = PluginResources.table;
            this.allowLocationClickingButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.allowLocationClickingButton.Name = "allowLocationClickingButton";
            this.allowLocationClickingButton.Size = new System.Drawing.Size(23, 22);
            this.allowLocationClickingButton.Text = "toolStripButton1";
            this.allowLocationClickingButton.Click += new System.EventHandler(this.showCurrentUpcoming_Click);
            // 
            // showExtraButton
            // 
            this.showExtraButton.CheckOnClick = true;
            this.showExtraButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.showExtraButton.Image = PluginResources.page_white_add;
            this.showExtraButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showExtraButton.Name = "showExtraButton";
            this.showExtraButton.Size = new System.Drawing.Size(23, 22);
            this.showExtraButton.Text = "toolStripButton1";
            this.showExtraButton.Click += new System.EventHandler(this.showExtraButton_Click);
            // 
            // showTrainsWO
            // 
            this.showTrainsWO.CheckOnClick = true;
            this.showTrainsWO.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.showTrainsWO.Image = PluginResources.script;
            this.showTrainsWO.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showTrainsWO.Name = "showTrainsWO";
            this.showTrainsWO.Size = new System.Drawing.Size(23, 22);
            this.showTrainsWO.Text = "toolStripButton1";
            this.showTrainsWO.Click += new System.EventHandler(this.showTrainsWO_Click);
            // 
            // showStationConflictsButton
            // 
            this.showStationConflictsButton.CheckOnClick = true;
            this.showStationConflictsButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.showStationConflictsButton.Image = PluginResources.stationConflict;
            this.showStationConflictsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showStationConflictsButton.Name = "showStationConflictsButton";
            this.showStationConflictsButton.Size = new System.Drawing.Size(23, 22);
            this.showStationConflictsButton.Text = "toolStripButton1";
            this.showStationConflictsButton.Click += new System.EventHandler(this.showStationConflictsButton_Click);
            // 
            // showEngWorksButton
            // 
            this.showEngWorksButton.CheckOnClick = true;
            this.showEngWorksButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.showEngWorksButton.Image = PluginResources.engWorks;
            this.showEngWorksButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showEngWorksButton.Name = "showEngWorksButton";
            this.showEngWorksButton.Size = new System.Drawing.Size(23, 22);
            this.showEngWorksButton.Text = "toolStripButton1";
            this.showEngWorksButton.Click += new System.EventHandler(this.showEngWorksButton_Click);
            // 
            // showEngTrainsButton
            // 
            this.showEngTrainsButton.CheckOnClick = true;
            this.showEngTrainsButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.showEngTrainsButton.Image = PluginResources.engTrains1;
            this.showEngTrainsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showEngTrainsButton.Name = "showEngTrainsButton";
            this.showEngTrainsButton.Size = new System.Drawing.Size(23, 22);
            this.showEngTrainsButton.Text = "toolStripButton1";
            this.showEngTrainsButton.Click += new System.EventHandler(this.showEngTrainsButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // timeScaleLabel
            // 
            this.timeScaleLabel.AutoSize = false;
            this.timeScaleLabel.Name = "timeScaleLabel";
            this.timeScaleLabel.Size = new System.Drawing.Size(30, 22);
            this.timeScaleLabel.Text = "XXX";
            this.timeScaleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // timeScaleUp
            // 
            this.timeScaleUp.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.timeScaleUp.Image = PluginResources.control_add_blue;
            this.timeScaleUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.timeScaleUp.Name = "timeScaleUp";
            this.timeScaleUp.Size = new System.Drawing.Size(23, 22);
            this.timeScaleUp.Click += new System.EventHandler(this.timeScaleUp_Click);
            // 
            // timeScaleDown
            // 
            this.timeScaleDown.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.timeScaleDown.Image = PluginResources.control_remove_blue;
            this.timeScaleDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.timeScaleDown.Name = "timeScaleDown";
            this.timeScaleDown.Size = new System.Drawing.Size(23, 22);
            this.timeScaleDown.Click += new System.EventHandler(this.timeScaleDown_Click);
            // 
            // autoTimeButton
            // 
            this.autoTimeButton.AutoSize = false;
            this.autoTimeButton.BackColor = System.Drawing.Color.Transparent;
            this.autoTimeButton.BackgroundImageLayout = ImageLayout.Stretch;
            this.autoTimeButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.autoTimeButton.Image = ((System.Drawing.Image)(resources.GetObject("autoTimeButton.Image")));
            this.autoTimeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.autoTimeButton.Name = "autoTimeButton";
            this.autoTimeButton.Size = new System.Drawing.Size(39, 22);
            this.autoTimeButton.Text = "--:--";
            this.autoTimeButton.ToolTipText = "--:--";
            this.autoTimeButton.Click += new System.EventHandler(this.autoTimeButton_Click);
            // 
            // toggleTimeDirectionButton
            // 
            this.toggleTimeDirectionButton.AutoToolTip = false;
            this.toggleTimeDirectionButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toggleTimeDirectionButton.Image = PluginResources.arrow_up;
            this.toggleTimeDirectionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toggleTimeDirectionButton.Name = "toggleTimeDirectionButton";
            this.toggleTimeDirectionButton.Size = new System.Drawing.Size(23, 22);
            this.toggleTimeDirectionButton.Click += new System.EventHandler(this.toggleTimeDirectionButton_Click);
            // 
            // toggleJumpTo
            // 
            this.toggleJumpTo.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toggleJumpTo.Image = PluginResources.jump_to_ttviewer;
            this.toggleJumpTo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toggleJumpTo.Name = "toggleJumpTo";
            this.toggleJumpTo.Size = new System.Drawing.Size(23, 22);
            this.toggleJumpTo.Click += new System.EventHandler(this.toggleJumpTo_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // leftItemsDropDown
            // 
            this.leftItemsDropDown.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.leftItemsDropDown.Image = ((System.Drawing.Image)(resources.GetObject("leftItemsDropDown.Image")));
            this.leftItemsDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.leftItemsDropDown.Name = "leftItemsDropDown";
            this.leftItemsDropDown.Size = new System.Drawing.Size(44, 22);
            this.leftItemsDropDown.Text = "[left]";
            this.leftItemsDropDown.DropDownOpening += new System.EventHandler(this.leftItemsDropDown_DropDownOpening);
            // 
            // middleItemsDropDown
            // 
            this.middleItemsDropDown.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.middleItemsDropDown.Image = ((System.Drawing.Image)(resources.GetObject("middleItemsDropDown.Image")));
            this.middleItemsDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.middleItemsDropDown.Name = "middleItemsDropDown";
            this.middleItemsDropDown.Size = new System.Drawing.Size(58, 22);
            this.middleItemsDropDown.Text = "[middle]";
            this.middleItemsDropDown.DropDownOpening += new System.EventHandler(this.middleItemsDropDown_DropDownOpening);
            // 
            // rightItemsDropDown
            // 
            this.rightItemsDropDown.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.rightItemsDropDown.Image = ((System.Drawing.Image)(resources.GetObject("rightItemsDropDown.Image")));
            this.rightItemsDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.rightItemsDropDown.Name = "rightItemsDropDown";
            this.rightItemsDropDown.Size = new System.Drawing.Size(50, 22);
            this.rightItemsDropDown.Text = "[right]";
            this.rightItemsDropDown.DropDownOpening += new System.EventHandler(this.rightItemsDropDown_DropDownOpening);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // hoverText
            // 
            this.hoverText.BackColor = System.Drawing.Color.PaleGreen;
            this.hoverText.Name = "hoverText";
            this.hoverText.Size = new System.Drawing.Size(66, 22);
            this.hoverText.Text = "[hover text]";
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.Controls.Add(this.sideBar);
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Controls.Add(this.scrollBar);
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(922, 260);
            this.panel1.TabIndex = 30;
            // 
            // sideBar
            // 
            this.sideBar.Dock = DockStyle.Left;
            this.sideBar.GripMargin = new Padding(0);
            this.sideBar.GripStyle = ToolStripGripStyle.Hidden;
            this.sideBar.Items.AddRange(new ToolStripItem[] {
            this.timeNow,
            this.time0,
            this.time1,
            this.time2,
            this.time3,
            this.time4});
            this.sideBar.Location = new System.Drawing.Point(0, 0);
            this.sideBar.Name = "sideBar";
            this.sideBar.RenderMode = ToolStripRenderMode.System;
            this.sideBar.Size = new System.Drawing.Size(33, 260);
            this.sideBar.TabIndex = 26;
            this.sideBar.Text = "toolStrip1";
            // 
            // timeNow
            // 
            this.timeNow.AutoSize = false;
            this.timeNow.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.timeNow.Image = PluginResources.resettime;
            this.timeNow.ImageScaling = ToolStripItemImageScaling.None;
            this.timeNow.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.timeNow.Name = "timeNow";
            this.timeNow.Size = new System.Drawing.Size(32, 32);
            this.timeNow.Text = "Now";
            this.timeNow.ToolTipText = "Resets time window to current time";
            this.timeNow.Click += new System.EventHandler(this.timeNow_Click);
            // 
            // time0
            // 
            this.time0.AutoSize = false;
            this.time0.BackColor = System.Drawing.SystemColors.Control;
            this.time0.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.time0.Image = ((System.Drawing.Image)(resources.GetObject("time0.Image")));
            this.time0.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.time0.Name = "time0";
            this.time0.Size = new System.Drawing.Size(32, 32);
            this.time0.Text = "0";
            this.time0.Click += new System.EventHandler(this.time0_Click);
            // 
            // time1
            // 
            this.time1.AutoSize = false;
            this.time1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.time1.Image = ((System.Drawing.Image)(resources.GetObject("time1.Image")));
            this.time1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.time1.Name = "time1";
            this.time1.Size = new System.Drawing.Size(32, 32);
            this.time1.Text = "1";
            this.time1.Click += new System.EventHandler(this.time1_Click);
            // 
            // time2
            // 
            this.time2.AutoSize = false;
            this.time2.BackColor = System.Drawing.SystemColors.Control;
            this.time2.Checked = true;
            this.time2.CheckState = CheckState.Checked;
            this.time2.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.time2.Image = ((System.Drawing.Image)(resources.GetObject("time2.Image")));
            this.time2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.time2.Name = "time2";
            this.time2.Size = new System.Drawing.Size(32, 32);
            this.time2.Text = "2";
            this.time2.Click += new System.EventHandler(this.time2_Click);
            // 
            // time3
            // 
            this.time3.AutoSize = false;
            this.time3.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.time3.Image = ((System.Drawing.Image)(resources.GetObject("time3.Image")));
            this.time3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.time3.Name = "time3";
            this.time3.Size = new System.Drawing.Size(32, 32);
            this.time3.Text = "3";
            this.time3.Click += new System.EventHandler(this.time3_Click);
            // 
            // time4
            // 
            this.time4.AutoSize = false;
            this.time4.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.time4.Image = ((System.Drawing.Image)(resources.GetObject("time4.Image")));
            this.time4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.time4.Name = "time4";
            this.time4.Size = new System.Drawing.Size(32, 32);
            this.time4.Text = "4";
            this.time4.Click += new System.EventHandler(this.time4_Click);
            // 
            // temp
            // 
            this.temp.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.temp.Image = ((System.Drawing.Image)(resources.GetObject("temp.Image")));
            this.temp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.temp.Name = "temp";
            this.temp.Size = new System.Drawing.Size(23, 22);
            this.temp.Text = "toolStripButton1";
            // 
            // ViewerForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(922, 284);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(400, 310);
            this.Name = "ViewerForm";
            this.Text = "VPT Scherm";
            this.Load += new System.EventHandler(this.ViewerForm_Load);
            this.Shown += new System.EventHandler(this.ViewerForm_Shown);
            this.FormClosed += new FormClosedEventHandler(this.ViewerForm_FormClosed);
            this.KeyUp += new KeyEventHandler(this.ViewerForm_KeyUp);
            this.FormClosing += new FormClosingEventHandler(this.ViewerForm_FormClosing);
            this.Resize += new System.EventHandler(this.ViewerForm_Resize);
            this.KeyDown += new KeyEventHandler(this.ViewerForm_KeyDown);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.PanelForLeft.ResumeLayout(false);
            this.PanelForLeft.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pLeft)).EndInit();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.PanelForMiddle.ResumeLayout(false);
            this.PanelForMiddle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pMiddle)).EndInit();
            this.PanelForRight.ResumeLayout(false);
            this.PanelForRight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pRight)).EndInit();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.sideBar.ResumeLayout(false);
            this.sideBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// pLeft, pMiddle and pRight show the bitmaps for RailwayLines 0, 1 and 2. Each sits in its
        /// own panel, whose size sets the size of the bitmap drawn for it.
        /// </summary>
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel PanelForLeft;
        private System.Windows.Forms.PictureBox pLeft;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.Panel PanelForMiddle;
        private System.Windows.Forms.PictureBox pMiddle;
        private System.Windows.Forms.Panel PanelForRight;
        private System.Windows.Forms.PictureBox pRight;
        /// <summary>
        /// Its Value is the base time in minutes since midnight. Dragging it reaches
        /// RecomputeBaseTime; assignments from code do not.
        /// </summary>
        private System.Windows.Forms.VScrollBar scrollBar;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton mdiToggle;
        private System.Windows.Forms.ToolStripSplitButton drawQualityButton;
        private System.Windows.Forms.ToolStripDropDownButton leftItemsDropDown;
        private System.Windows.Forms.ToolStripDropDownButton middleItemsDropDown;
        private System.Windows.Forms.ToolStripDropDownButton rightItemsDropDown;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripButton showDelaysButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton showFreightButton;
        private System.Windows.Forms.ToolStripButton showDieselButton;
        private System.Windows.Forms.ToolStripButton allowLocationClickingButton;
        private System.Windows.Forms.ToolStripButton showExtraButton;
        private System.Windows.Forms.ToolStripButton showTrainsWO;
        private System.Windows.Forms.ToolStripButton showStationConflictsButton;
        private System.Windows.Forms.ToolStripButton showEngWorksButton;
        private System.Windows.Forms.ToolStripButton showEngTrainsButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton temp;
        private System.Windows.Forms.ToolStripMenuItem lowQualityToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem normalQualityToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem highQualityToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton timeScaleUp;
        private System.Windows.Forms.ToolStripButton timeScaleDown;
        private System.Windows.Forms.ToolStripLabel timeScaleLabel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStrip sideBar;
        /// <summary>
        /// The captions of these hour buttons come from FillHourBar and are read back when a button
        /// is clicked.
        /// </summary>
        private System.Windows.Forms.ToolStripButton time0;
        private System.Windows.Forms.ToolStripButton time1;
        private System.Windows.Forms.ToolStripButton time2;
        private System.Windows.Forms.ToolStripButton time3;
        private System.Windows.Forms.ToolStripButton time4;
        private System.Windows.Forms.ToolStripButton timeNow;
        private System.Windows.Forms.ToolStripButton toggleTimeDirectionButton;
        private System.Windows.Forms.ToolStripButton toggleJumpTo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel hoverText;
        private System.Windows.Forms.ToolStripButton printButton;
        private System.Windows.Forms.ToolStripButton autoTimeButton;
        #endregion
    }
}
