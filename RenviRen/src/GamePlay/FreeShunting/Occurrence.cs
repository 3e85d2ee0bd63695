using System;
using Common.Helpers;
using RenviRen.Simulation;

namespace RenviRen.GamePlay.FreeShunting
{
    /// <summary>
    /// Represents an occurrence on the timeline.
    /// </summary>
    public class Occurrence
    {
        #region private fields

        private DateTime absoluteTime;

        /// <summary>
        /// time till initial occurrence
        /// </summary>
        private int relativeTimeBase;

        /// <summary>
        /// time beyond the       timeoffset  - meant to wiggle the timing of otherwise canned traffic into something different
        /// </summary>
        private int randomTime;

        private Random random;
        #endregion
        #region public properties

        public DateTime AbsoluteTime
        {
            get { return absoluteTime; }
            set { absoluteTime = value; }
        }

        private int RelativeTimeBase
        {
            get { return relativeTimeBase; }
            set { relativeTimeBase = value; }
        }

        private int RandomTime
        {
            get { return randomTime; }
            set { randomTime = value; }
        }

        /// <summary>
        /// Base offset plus the random part drawn at construction.
        /// </summary>
        public int RelativeTime
        {
            get { return relativeTimeBase + randomTime; }
        }
        #endregion

        #region ctors
        /// <summary>
        /// randomoffset is an upper bound: the random part is drawn in 0 up to randomoffset - 1. It
        /// must not be negative, since Random.Next throws when the upper bound is below the lower.
        /// </summary>
        public Occurrence(int timeoffset, int randomoffset, Random random)
        {
            this.random = random;
            RelativeTimeBase = timeoffset;
            RandomTime = randomoffset;
            ComputeRandomness(random);
        }

        /// <summary>
        /// The copy draws a fresh random part below the source's already drawn value, so repeated
        /// copying can only shrink it.
        /// </summary>
        public Occurrence(Occurrence occurrence)
        {
            this.RelativeTimeBase = occurrence.RelativeTimeBase;
            this.RandomTime = occurrence.RandomTime;
            this.random = occurrence.random;
            ComputeRandomness(random);
        }
        #endregion

        #region methods
        private void ComputeRandomness(Random random)
        {
            this.RandomTime = random.Next(0, this.RandomTime);
        }
        #endregion
        #region public methods
        /// <summary>
        /// the sim calls this to do the work warranted by the occurrnece
        /// </summary>
        public virtual void Execute()
        {
        }
        #endregion
    }

}
