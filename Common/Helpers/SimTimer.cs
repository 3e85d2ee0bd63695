using System;
using System.Threading;

namespace Common.Helpers
{
    public delegate void SimTimerTick(object sender, EventArgs e);
    public delegate void TimeChange(object sender, TimeChangeEventArgs e);
    public delegate void OnNewMinute(object sender);
    public delegate void OnNewDay(object sender);
    public delegate void OnPause(object sender);
    public delegate void OnResume(object sender);
    public delegate void SpeedMultiplierChange(object sender, double multiplier, double previous);

    public class TimeChangeEventArgs : EventArgs
    {
        public TimeChangeEventArgs(DateTime now)
        {
            Now = now;
        }

        public DateTime Now { get; private set; }
    }

    /// <summary>
    /// The clock of a simulation. Every tick advances simulated time by BaseInterval milliseconds;
    /// the speed multiplier shortens or lengthens the real time between ticks, so 2x ticks twice as
    /// often. Ticks are raised on the synchronization context the timer was created on (the UI
    /// thread of a form), or on a pool thread when there is none.
    /// </summary>
    public class SimTimer : IDisposable
    {
        private readonly System.Threading.Timer timer;
        private readonly SynchronizationContext context;
        private readonly object sync = new object();
        private double speedMultiplier;
        private DateTime now;
        private DateTime startTime;
        private int tickPending;
        private bool disposed;
        private bool pausedSilently;

        public event SimTimerTick OnTick;
        public event TimeChange onTimeChange;
        public event OnNewMinute onNewMinute;
        public event OnNewDay onNewDay;
        public event OnPause onPause;
        public event OnResume onResume;
        public event SpeedMultiplierChange onMultiplierChange;

        public SimTimer(DateTime start, int baseInterval, double speedMultiplier)
        {
            if (baseInterval <= 0) throw new ArgumentOutOfRangeException("baseInterval");
            BaseInterval = baseInterval;
            this.speedMultiplier = speedMultiplier;
            StartTime = start;
            Paused = true;
            context = SynchronizationContext.Current;
            timer = new System.Threading.Timer(Elapsed);
        }

        /// <summary>Simulated milliseconds per tick.</summary>
        public int BaseInterval { get; private set; }

        public DateTime Now
        {
            get { lock (sync) return now; }
        }

        /// <summary>Where the simulated time began; setting it puts the clock there.</summary>
        public DateTime StartTime
        {
            get { lock (sync) return startTime; }
            set
            {
                lock (sync)
                {
                    startTime = value;
                    now = value;
                }
            }
        }

        public bool Paused { get; private set; }

        public double SpeedMultiplier
        {
            get { return speedMultiplier; }
            set
            {
                if (value <= 0) throw new ArgumentOutOfRangeException("value", "The speed multiplier must be positive.");
                double previous = speedMultiplier;
                speedMultiplier = value;
                if (!Paused) Schedule();
                if (previous != value && onMultiplierChange != null) onMultiplierChange(this, value, previous);
            }
        }

        /// <summary>
        /// Starts or resumes the clock; a resume is announced through onResume, except after
        /// PauseNoNotify: a stop nobody was told of ends without notice too.
        /// </summary>
        public void Start()
        {
            if (!Paused) return;
            Paused = false;
            Schedule();
            if (!pausedSilently && onResume != null) onResume(this);
            pausedSilently = false;
        }

        /// <summary>Stops the clock and announces it through onPause.</summary>
        public void Pause()
        {
            if (Paused) return;
            PauseNoNotify();
            pausedSilently = false;
            if (onPause != null) onPause(this);
        }

        /// <summary>Stops the clock without raising onPause (nor onResume when it starts again).</summary>
        public void PauseNoNotify()
        {
            if (!Paused) pausedSilently = true;
            Paused = true;
            if (!disposed) timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>Jumps the clock to the given time and raises the time events once.</summary>
        public void Sync(DateTime time)
        {
            DateTime previous;
            lock (sync)
            {
                previous = now;
                now = time;
            }
            RaiseTimeEvents(previous, time);
        }

        public void Dispose()
        {
            disposed = true;
            Paused = true;
            timer.Dispose();
        }

        private void Schedule()
        {
            if (disposed) return;
            int period = Math.Max(1, (int)Math.Round(BaseInterval / speedMultiplier));
            timer.Change(period, period);
        }

        private void Elapsed(object state)
        {
            // A tick still waiting on the UI thread absorbs the next one, so a busy UI thread
            // slows the simulation instead of piling up ticks.
            if (Interlocked.Exchange(ref tickPending, 1) == 1) return;
            if (context != null)
            {
                context.Post(_ => Tick(), null);
            }
            else
            {
                Tick();
            }
        }

        private void Tick()
        {
            try
            {
                if (Paused || disposed) return;
                DateTime previous, current;
                lock (sync)
                {
                    previous = now;
                    now = now.AddMilliseconds(BaseInterval);
                    current = now;
                }
                if (OnTick != null) OnTick(this, EventArgs.Empty);
                RaiseTimeEvents(previous, current);
            }
            finally
            {
                Interlocked.Exchange(ref tickPending, 0);
            }
        }

        private void RaiseTimeEvents(DateTime previous, DateTime current)
        {
            if (onTimeChange != null) onTimeChange(this, new TimeChangeEventArgs(current));
            if (current.Date != previous.Date && onNewDay != null) onNewDay(this);
            if (new DateTime(current.Year, current.Month, current.Day, current.Hour, current.Minute, 0)
                != new DateTime(previous.Year, previous.Month, previous.Day, previous.Hour, previous.Minute, 0)
                && onNewMinute != null)
            {
                onNewMinute(this);
            }
        }
    }
}
