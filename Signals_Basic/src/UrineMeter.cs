using System;
using System.Drawing;
using Common.UI;

namespace Signals_Basic
{
    /// <summary>
    /// The break meter: it fills with the time played, and once the time of a full meter has
    /// passed it calls for a break; a break empties it.
    /// </summary>
    public class UrineMeter
    {
        public delegate void UrineMeterToiletTime();
        public delegate void UrineMeterReset();

        public event UrineMeterToiletTime onToiletTime;
        public event UrineMeterReset onReset;

        private readonly int width;
        private readonly int height;
        private readonly TimeSpan fullTime;
        private TimeSpan level = TimeSpan.Zero;

        public UrineMeter(int width, int height, TimeSpan fullTime, Color colorA, Color colorB, Color colorC)
        {
            this.width = width;
            this.height = height;
            this.fullTime = fullTime;
            ColorA = colorA;
            ColorB = colorB;
            ColorC = colorC;
        }

        public Color ColorA { get; set; }
        public Color ColorB { get; set; }
        public Color ColorC { get; set; }

        public bool IsFull
        {
            get { return level >= fullTime; }
        }

        /// <summary>
        /// Adds played time; the break is called once, when the meter becomes full.
        /// </summary>
        public void Add(TimeSpan time)
        {
            bool wasFull = IsFull;
            level += time;
            if (!wasFull && IsFull && onToiletTime != null)
            {
                onToiletTime();
            }
        }

        public void Reset()
        {
            level = TimeSpan.Zero;
            if (onReset != null)
            {
                onReset();
            }
        }

        /// <summary>
        /// A new bitmap of the bar, filled as far as the meter is; the caller disposes it.
        /// </summary>
        public Image GetImage()
        {
            ColorProgressBar bar = new ColorProgressBar(width, height, ColorA, ColorB, ColorC);
            bar.Percent = fullTime.Ticks > 0 ? 100.0 * level.Ticks / fullTime.Ticks : 100;
            return bar.Image;
        }
    }
}
