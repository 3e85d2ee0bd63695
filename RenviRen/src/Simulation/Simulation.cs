/*
 * Part of the simulation core: it builds the simulated clock and hooks its tick, minute, day,
 * time-change, pause and resume events, then derives daylight, temperature and weather from
 * resource data as simulated time moves. Each simulated minute the class compares the current
 * light and frost with the player's signal dimmer and switch heater settings and deducts salary
 * for mismatches. It also updates bridge schedules and ends the session with a demo page after a
 * time limit. Neighbouring dispatchers reach the player through comm conversations whose results
 * feed back into track reservations. The visibility, sun-transition and temperature events are
 * raised through backing delegates by UpdateWeather, timer_onNewDay and UpdateTemperature.
 */
using System;
using System.Text;
using System.Data;
using System.Resources;
using System.IO;
using System.Drawing;
using System.Globalization;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Forms;
using RenviRen.GamePlay;
using RenviRen.Plugins;
using RenviRen.Comm;
using Common.Wrappers;
using Common.Debug;
using Common.Parsing;
using Common.Helpers;
using RenviRen.Interlocking;
using RenviRen.Vehicles;
using RenviRen.Pathing;

using InfrastructureSwitch = RenviRen.Infrastructure.Switch;
using RenviRen.Infrastructure;
using RenviRen.UI.Buttons;
using RenviRen.Infrastructure.Bridges;
using RenviRen.UI;

namespace RenviRen.Simulation
{
    public partial class Sim
    {
        /// <summary>
        /// Event raised when exclusivity of at least one visibility group changes
        /// </summary>
        public event VisibilityChange visibilityChange
        {
            // Subscribers are stored in ib, which UpdateWeather invokes after it assigns new
            // visibility values to every group.
            add { this.ib += value; }
            remove { this.ib -= value; }
        }

        public event SunTransitionChange sunTransitionChange
        {
            // Stored in ic and raised by timer_onNewDay only after sunrise and sunset have been
            // recomputed, so handlers read the new day's times.
            add { this.ic += value; }
            remove { this.ic -= value; }
        }
        /// <summary>
        /// Event raised when temperature changes
        /// </summary>
        public event TemperatureChange temperatureChange
        {
            // Stored in ie and raised by UpdateTemperature after CurrentTemperature and the next
            // update time are set.
            add { this.ie += value; }
            remove { this.ie -= value; }
        }

        protected void UpdateLoadValue(double value)
        {
            // The null check lets the load value be reported when no listener is attached.
            if (this.loadUpdate != null)
            {
                this.loadUpdate(value);
            }
        }

        public LocalizationAgent Loc
        {
            get { return loc; }
            set { loc = value; }
        }

        public Sim(Form Parent, ResourceManager rmPanel, ResourceManager rmSystem, DateTime startDateTime, LocalizationAgent localization)
        {
            Log = new Log(this);
            // Clears the static simulation reference on the switch type before the rest of this
            // instance is set up.
            InfrastructureSwitch.simulation = null;
            this.Loc = localization;
            this.rmPanel = rmPanel;
            this.rmSystem = rmSystem;
            this.parent = Parent;

            imgCache = new Dictionary<string, Bitmap>();
            toDelete = new List<string>();
            delayedDelegates = new List<DelayedDelegate>();
            // The timer must exist before ComputeSunTransitions, because that method computes from
            // timer.Now.
            timer = new SimTimer(startDateTime, 250, 1);
            timer.OnTick += timer_OnTick;
            timer.onNewDay += timer_onNewDay;
            timer.onNewMinute += timer_onNewMinute;
            timer.onTimeChange += timer_onTimeChange;

            timer.onPause += timer_onPause;
            timer.onResume += timer_onResume;

            // A Windows Forms timer with a 50 ms interval; it is only created and wired here, not
            // started.
            hiResTimer = new Timer();
            hiResTimer.Interval = 50;
            hiResTimer.Tick += hiResTimer_Tick;

            ComputeSunTransitions();

            salary = new Salary(this);
            PlatformAnnouncer = new Mp3Player(POORVISIBILITYMAXAT100);
            TrainErrorNumber = new IncrementalNumber(0, 0, 9999);
            InitSevenSegDispay();
            InitSmallSevenSegDislay();
        }

        private void InitSmallSevenSegDislay()
        {
            // The display layout is read as bytes and decoded as UTF-8; if the resource is absent
            // the small display stays unset.
            byte[] ss = (byte[])rmSystem.GetObject("SevenSegmentDisplaySmall");
            if (ss != null)
            {
                string sevenSegResource = Encoding.UTF8.GetString(ss);
                SevenSegmentDisplaySmall = new SevenSeg(sevenSegResource, new PointF(-100.5f, -81f));
            }
        }
        private void InitSevenSegDispay()
        {
            // Same pattern as the small display, at a different offset; a missing resource leaves
            // SevenSegmentDisplay unset.
            byte[] ss = (byte[])rmSystem.GetObject("SevenSegmentDisplay");
            if (ss != null)
            {
                string sevenSegResource = Encoding.UTF8.GetString(ss);
                SevenSegmentDisplay = new SevenSeg(sevenSegResource, new PointF(-125f, -76f));
            }
        }

        private void LoadTemperature()
        {
            temperature = new Temperature();
            // Each parsed row must hold at least three integer fields; a short row or a
            // non-numeric field makes the indexing or Convert.ToInt32 throw.
            List<List<string>> fields = Parser.ParseCommaSeparatedResource((string)this.rmPanel.GetObject("temperature"));
            foreach (List<string> mon in fields)
            {
                temperature.SetMonthlyTemp(Convert.ToInt32(mon[0]), Convert.ToInt32(mon[1]), Convert.ToInt32(mon[2]));
            }
            // Sets an initial CurrentTemperature and schedules the next change, so the value is
            // valid right after loading.
            UpdateTemperature();
        }

        private string ForDeletion(string path)
        {
            // Records the path in toDelete and returns it unchanged, so a call can wrap a path
            // inline where it is used.
            toDelete.Add(path);
            return path;
        }

        private void timer_onTimeChange(object sender, TimeChangeEventArgs e)
        {
            OnSimTimeChange(e);
        }

        #region properties
        public DebugConsole Console
        {
            get
            {
                return this.console;
            }
            set
            {
                this.console = value;
                // The debug flag follows the console: assigning null turns debugging off.
                this.debug = this.console != null;
            }
        }

        /// <summary>
        /// The simulator window title bar.
        /// </summary>
        public string TitleBar
        {
            get
            {
                // Reads and writes the panel's Text, so panel must be assigned before this
                // property is used.
                return this.panel.Text;
            }
            set
            {
                this.panel.Text = value;
            }
        }

        public DateTime SunSetTime
        {
            get { return sunsetTime; }
            set { sunsetTime = value; }
        }

        public DateTime SunRiseTime
        {
            get { return sunriseTime; }
            set { sunriseTime = value; }
        }

        public List<SignalDimmer> SignalDimmers
        {
            get { return signalDimmers; }
            set { signalDimmers = value; }
        }

        public List<SwitchHeater> SwitchHeaters
        {
            get { return switchHeaters; }
            set { switchHeaters = value; }
        }

        private void timer_onNewMinute(object sender)
        {
            // Each check can deduct salary once per simulated minute for as long as the mismatch
            // lasts, so the penalties add up over time.
            if (BrightOutside() && AnyDimmersSetTo(SignalDimmer.Position.Low))
            {
                salary.Update(Salary.SalaryValues.SignalsTooDark);
            }

            if (DarkOutside() && AnyDimmersSetTo(SignalDimmer.Position.High))
            {
                salary.Update(Salary.SalaryValues.SignalsTooBright);
            }

            if (IsFreezing && AnySwitchHeatersSetTo(SwitchHeater.Position.Low))
            {
                salary.Update(Salary.SalaryValues.SwitchHeatersOff);
            }

            if (Bridges.Count > 0)
            {
                // Bridge scheduling runs only when the layout has at least one bridge.
                BridgeSchedule.Update();
            }


            TimeSpan length;
            length = timer.Now - timer.StartTime;
            int NUMBEROFMINUTES = 20;
            // The limit of 20 is replaced by NUMBEROFCHARACTERS, so the session ends once elapsed
            // simulated time since StartTime exceeds that many minutes.
            NUMBEROFMINUTES = NUMBEROFCHARACTERS;
            if (length.TotalMinutes > NUMBEROFMINUTES)
            {
                string reden = "Einde demoversie \r\nEnd of Demo \r\nEnde Demoversion";
                string details = "Demo";
                this.SevereEnd.ShowDemoPage = true;
                EndSevere(details, "OK", reden);
            }
        }

        private bool AnySwitchHeatersSetTo(SwitchHeater.Position position)
        {
            bool result = false;
            foreach (SwitchHeater switchHeater in SwitchHeaters)
            {
                if (switchHeater.State == position)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true on the first dimmer in the given position, false if none match or the list
        /// is empty.
        /// </summary>
        private bool AnyDimmersSetTo(SignalDimmer.Position position)
        {
            bool result = false;
            foreach (SignalDimmer dimmer in SignalDimmers)
            {
                if (dimmer.State == position)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Compares only time of day in minutes, so the date parts of the stored sunrise and sunset
        /// do not matter. With sunrise 07:00 (420) and sunset 19:00 (1140), it is bright strictly
        /// between 420 plus the buffer and 1140 minus the buffer.
        /// </summary>
        private bool BrightOutside()
        {
            bool result = false;

            TimeSpan now = timer.Now.TimeOfDay;
            TimeSpan sunRise = SunRiseTime.TimeOfDay;
            TimeSpan sunSet = SunSetTime.TimeOfDay;

            double sunRiseMinutesWithBuffer = sunRise.TotalMinutes + SUN_TRANSITION_BUFFER;
            double sunSetMinutesWithBuffer = sunSet.TotalMinutes - SUN_TRANSITION_BUFFER;

            if (now.TotalMinutes > sunRiseMinutesWithBuffer && now.TotalMinutes < sunSetMinutesWithBuffer)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The buffer widens the day here, so in the minutes around sunrise and sunset neither
        /// BrightOutside nor DarkOutside is true and no dimmer penalty applies.
        /// </summary>
        private bool DarkOutside()
        {
            bool result = false;

            TimeSpan now = timer.Now.TimeOfDay;
            TimeSpan sunRise = SunRiseTime.TimeOfDay;
            TimeSpan sunSet = SunSetTime.TimeOfDay;

            double sunRiseMinutesWithBuffer = sunRise.TotalMinutes - SUN_TRANSITION_BUFFER;
            double sunSetMinutesWithBuffer = sunSet.TotalMinutes + SUN_TRANSITION_BUFFER;

            if (now.TotalMinutes < sunRiseMinutesWithBuffer || now.TotalMinutes > sunSetMinutesWithBuffer)
            {
                result = true;
            }

            return result;
        }

        public bool IsDayTime
        {
            get
            {
                // Unlike BrightOutside and DarkOutside, this compares full date-times, with no
                // buffer around the transitions.
                return timer.Now > SunRiseTime && timer.Now < SunSetTime;
            }
        }

        public bool IsFreezing
        {
            get
            {
                // Frost is assumed at or below 2 degrees, so heaters left Low at exactly 2 already
                // cost salary each minute.
                return CurrentTemperature <= 2;
            }
        }

        private void timer_onNewDay(object sender)
        {
            // The transitions are computed for the date of timer.Now, so they are refreshed once
            // per simulated day here.
            ComputeSunTransitions();

            if (ic != null)
            {
                ic();
            }
        }

        /// <summary>
        /// Compute sunset and sunrise for today
        /// </summary>
        private void ComputeSunTransitions()
        {
            // The coordinates are given as separate degrees and minutes strings and parsed with
            // the invariant culture, so a decimal point is expected whatever the local settings.
            double latitude = Convert.ToDouble(this.rmPanel.GetString("LatitudeDegrees"), CultureInfo.InvariantCulture);
            double longitude = Convert.ToDouble(this.rmPanel.GetString("LongitudeDegrees"), CultureInfo.InvariantCulture);
            double latitude2 = Convert.ToDouble(this.rmPanel.GetString("LatitudeMinutes"), CultureInfo.InvariantCulture);
            double longitude2 = Convert.ToDouble(this.rmPanel.GetString("LongitudeMinutes"), CultureInfo.InvariantCulture);
            double timeZoneOffset = Convert.ToDouble(this.rmPanel.GetString("LocalOffset"), CultureInfo.InvariantCulture);

            if (IsDuringDST)
            {
                // A non-empty DSTOffset that parses as a float replaces LocalOffset; an empty or
                // unparsable value leaves the standard offset in place.
                string offsetStr = this.rmPanel.GetString("DSTOffset");
                if (!string.IsNullOrEmpty(offsetStr))
                {
                    double tmp = 0;
                    if (double.TryParse(offsetStr, NumberStyles.Float, CultureInfo.InvariantCulture, out tmp))
                    {
                        timeZoneOffset = tmp;
                    }
                }
            }

            this.SunRiseTime = SunRiseSet.SunRiseTime(this.timer.Now, DegreesMinutesToDecimal(latitude, latitude2), DegreesMinutesToDecimal(longitude, longitude2), timeZoneOffset);

            this.SunSetTime = SunRiseSet.SunSetTime(this.timer.Now, DegreesMinutesToDecimal(latitude, latitude2), DegreesMinutesToDecimal(longitude, longitude2), timeZoneOffset);
        }

        public bool IsDuringDST
        {
            get
            {
                return false;
            }
        }

        public bool Once
        {
            get { return once; }
            set { once = value; }
        }

        private static double DegreesMinutesToDecimal(double degrees, double minutes)
        {
            // Converts degrees plus arc minutes to decimal degrees: 52 degrees 30 minutes gives 52
            // + 30/60 = 52.5.
            return degrees + (minutes / 60.0);
        }

        public double CurrentTemperature
        {
            get { return currentTemperature; }
            set { currentTemperature = value; }
        }

        public List<Route> AutoRoutes
        {
            get
            {
                // The list is created lazily on first read, so callers never see null.
                if (autoRoutes == null)
                {
                    autoRoutes = new List<Route>();
                }
                return autoRoutes;
            }
        }

        public SHA1 Hasher
        {
            get
            {
                // A single SHA1 instance is created on first use and reused for each later hash.
                if (hasher == null)
                {
                    hasher = SHA1.Create();
                }

                return hasher;
            }
        }

        private string ComputeHash(Point point, params object[] params_)
        {
            // The key is the point's text followed by each parameter's ToString, hashed as UTF-8
            // with SHA1 and returned as Base64; a null parameter makes ToString throw.
            StringBuilder builder = new StringBuilder(point.ToString());
            foreach (object obj2 in params_)
            {
                builder.Append(obj2.ToString());
            }
            byte[] bytes = Encoding.UTF8.GetBytes(builder.ToString());
            return Convert.ToBase64String(this.Hasher.ComputeHash(bytes, 0, bytes.Length), Base64FormattingOptions.None);
        }

        #endregion

        #region events

        private bool NoOpposingAutoRoutes(Route route)
        {
            //okay, bit of a hack, but I need the signal group for checking an exclusive route
            Signal otherStartSignal = null;

            // The first selector holding the start signal, as a normal or auto signal, decides the
            // pairing. For a normal start signal its first auto signal is taken as the opposing
            // start, and for an auto start signal its first normal signal.
            foreach (VCVLSmallSignalSelector vs in this.vcvlSmallSignalSelectors)
            {
                // A matching selector must have at least one signal in the opposite list, or the
                // index 0 read throws.
                if (vs.Signals.Contains(route.StartSignal))
                {
                    otherStartSignal = vs.AutoSignals[0];
                    break;
                }
                if (vs.AutoSignals.Contains(route.StartSignal))
                {
                    otherStartSignal = vs.Signals[0];
                    break;
                }
            }
            Route otherRoute = null;
            if (otherStartSignal != null)
            {
                // Only the first route in routeList that starts at the opposing signal is checked.
                foreach (Route r in this.routeList)
                {
                    if (r.StartSignal == otherStartSignal)
                    {
                        otherRoute = r;
                        break;
                    }
                }
            }
            bool result = true;
            // The opposing route blocks this one while its RevokeTarget is at or after the
            // wall-clock DateTime.Now; with no pairing or no such route the result stays true.
            if (otherRoute != null && otherRoute.RevokeTarget >= DateTime.Now)
            {
                result = false;
            }

            return result;
        }

        private bool AutoRouteSelected(Route route)
        {
            bool result = false;
            foreach (VCVLSmallSignalSelector vs in this.vcvlSmallSignalSelectors)
            {
                // True as soon as any selector's ActiveList holds the route's start signal.
                if (vs.ActiveList.Contains(route.StartSignal))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private void UpdateTemperature()
        {
            // The monthly value for the current date is offset by a random amount divided by 100,
            // so the reading varies in hundredths of a degree.
            CurrentTemperature = temperature.GetCurrentTemp(this.timer.Now) + (double)RandomProvider.Next(-100, POORVISIBILITYMAXAT100) / 100;
            //new temp check over 30 ~ 90 mins
            nextTemperatureUpdate = this.timer.Now.AddMinutes(randomProvider.Next(30, 90));
            if (ie != null)
            {
                ie();
            }
        }

        private void NeighbourCallsDispatcherArrivingWrongLine(Consist consist)
        {
            // The neighbour's name is taken from the description of the last track the consist
            // occupies.
            string neighbour = NeighbourName(consist.On.Last.Description);
            string dispatcherTitle = Loc.Get(0, "Dispatcher") + " " + StringHelper.TitleCase(neighbour);
            CommConversation cc = new CommConversation(this, CommConversation.ConversationType.NeighbourNotifiesArrivingWrongLine, dispatcherTitle, dispatcherTitle, this);
            // These macros fill the train, track, neighbour and box names into the conversation's
            // text.
            cc.macros = new Dictionary<string, string>();
            cc.macros.Add("TRAIN", consist.ID);
            cc.macros.Add("TRACK", consist.On.Last.FriendlyName);
            cc.macros.Add("NEIGHBOUR", StringHelper.TitleCase(neighbour));
            cc.macros.Add("THISBOX", ThisBox);
            cc.Tag = consist;

            // The consist travels as the conversation's Tag and comes back as tag in the result
            // handler.
            cc.OnResultSenderTag += wrongLineConsistArrives;
            cc.Call(StringHelper.TitleCase(neighbour), CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
        }

        private void wrongLineConsistArrives(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            Consist consist = tag as Consist;
            if (result == CommConversation.CommResult.Ack)
            {
                // An acknowledged call clears the wrong-line reservation on the consist's target
                // track.
                consist.WrongLineTargetTrack.WrongLineReserved = null;
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                // An indeterminate answer places the call again with a new conversation; any other
                // result leaves the reservation as it is.
                NeighbourCallsDispatcherArrivingWrongLine(consist);
            }
        }

        internal void NeighbourCallsDispatcherArrivingTrain(Consist consist, string dispatcherTitle, string neighbour)
        {
            string title = Loc.Get(0, "Dispatcher") + " " + dispatcherTitle;
            CommConversation cc = new CommConversation(this, CommConversation.ConversationType.NeighbourNotifiesArrivingTrain, title, title, this);
            cc.macros = new Dictionary<string, string>();
            cc.macros.Add("TRAIN", consist.ID);
            cc.macros.Add("TRACK", consist.On.Last.FriendlyName);
            cc.macros.Add("NEIGHBOUR", dispatcherTitle);
            cc.macros.Add("THISBOX", ThisBox);
            cc.Tag = consist;

            cc.OnResultSenderTag += ArrivingTrainResult;
            cc.Call(neighbour, CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
        }

        private void ArrivingTrainResult(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            //not caring about the response
        }

        private void DoScenarioIrregularities()
        {
            for (int i = 0; i < this.trackIrregularities.Count; i++)
            {
                // An irregularity starts only when it is not yet running, its start time has
                // passed and its end time has not; the track is then occupied once.
                if (!(this.trackIrregularities[i].inProgress || (this.trackIrregularities[i].startTime >= this.timer.Now) || (this.trackIrregularities[i].endTime <= this.timer.Now)))
                {
                    this.trackIrregularities[i].inProgress = true;
                    this.trackIrregularities[i].track.Occupy();
                }
                // Ending uses a strict comparison, so when endTime equals now neither branch runs
                // and the track is freed on a later call.
                if ((this.trackIrregularities[i].endTime < this.timer.Now) && this.trackIrregularities[i].inProgress)
                {
                    this.trackIrregularities[i].inProgress = false;
                    this.trackIrregularities[i].track.Deoccupy();
                }
            }
            foreach (SwitchIrregularity irregularity in this.switchOOCIrregularities)
            {
            }
        }

        internal void consist_onStopOrStart(Consist train)
        {
            if (onConsistSpeedChange != null)
            {
                onConsistSpeedChange(train);
            }
        }

        public DateTime WeatherUpdate
        {
            get { return weatherUpdate; }
            set { weatherUpdate = value; }
        }

        private void UpdateWeather()
        {
            // Runs only once the scheduled time has passed; the next change is then set 600 to
            // 1200 seconds of simulated time ahead.
            if (WeatherUpdate < timer.Now)
            {
                WeatherUpdate = timer.Now.AddSeconds(RandomProvider.Next(600, 1200));
                //random weather changes

                int prWeather = (int)Settings["POORWEATHER"];
                // Visibility bounds fall as POORWEATHER rises: at 0 both are 2000, at 50 they are
                // about 1012 to 1050, and at 100 they are 25 to 100.
                double max = -1900d * prWeather / 100d + 2000;
                double min = -1975d * prWeather / 100d + 2000;

                for (int i = 0; i < visibilityGroups.Count; i++)
                {
                    // min and max are truncated to integers before scaling by 1000, then the
                    // random integer is divided by 1000 to give a visibility with three decimals.
                    visibilityGroups[i].Visibility = RandomProvider.Next((int)min * 1000, (int)max * 1000) / 1000.0f;
                }

                if (ib != null)
                {
                    ib();
                }
            }
        }

        private void ScheduleFailure()
        {
            // The next failure is set 300 to 900 simulated seconds ahead, and listeners get the
            // chosen time.
            NextFailureTime = timer.Now.AddSeconds(RandomProvider.Next(300, 900));
            if (failureScheduled != null)
            {
                failureScheduled(NextFailureTime);
            }
        }

        internal virtual void Despawn(Consist consist)
        {
            // Raises iq with the consist when it has a subscriber; being virtual, a subclass can
            // change this.
            if (this.iq != null)
            {
                iq(consist);
            }
        }
        #endregion

        #region public methods

        public void Start()
        {
            this.timer.Start();

            // Only on the first start is the blink phase reset and its first toggle set 800 ms
            // ahead; after a pause the existing blinkTarget is kept.
            if (blinkTarget == DateTime.MinValue)
            {
                flop = false;
                blinkTarget = this.timer.Now + TimeSpan.FromMilliseconds(800);
            }
        }

        public void Pause()
        {
            this.timer.Pause();
        }

        #endregion
    }
}
