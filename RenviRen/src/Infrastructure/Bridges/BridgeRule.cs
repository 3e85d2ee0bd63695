/*
 * Fixed description of when a bridge group may open: a weekday, a daily time window, a range for
 * the opening's duration, an interval between openings, and a chance. BridgeSchedule reads these
 * values when it generates events, and the constructor sets every one of them once.
 */
using System;
using Common.Helpers;

namespace RenviRen.Infrastructure.Bridges
{
    public class BridgeRule
    {
        #region Properties

        public string BridgeGroupName { get; private set; }

        public DateHelper.Day DayOfWeek { get; private set; }
        public TimeSpan StartTime { get; private set; }
        public TimeSpan EndTime { get; private set; }
        /// <summary>
        /// Duration bounds, which the scheduler adds as minutes.
        /// </summary>
        public int MinDuration { get; private set; }
        public int MaxDuration { get; private set; }
        /// <summary>
        /// Minutes between openings; zero makes the scheduler create at most one opening per
        /// window.
        /// </summary>
        public int MinInverval { get; private set; }

        /// <summary>
        /// % chance of opening in this window
        /// </summary>
        public int Chance { get; private set; }

        #endregion

        #region Constructors

        public BridgeRule(string bridgeGroupName, DateHelper.Day dayOfWeek, TimeSpan startTime, TimeSpan endTime, int minDuration, int maxDuration, int minInterval, int chance)
        {
            BridgeGroupName = bridgeGroupName;
            DayOfWeek = dayOfWeek;
            StartTime = startTime;
            EndTime = endTime;
            MinDuration = minDuration;
            MaxDuration = maxDuration;
            MinInverval = minInterval;
            Chance = chance;

        }

        #endregion
    }
}
