using System;
using System.Collections.Generic;
using System.Globalization;

namespace Common.Helpers
{
    /// <summary>
    /// Days and time formats of the simulation. A special date (a holiday) registered with
    /// AddSpecialDate counts as the day it is registered with, e.g. Easter Monday as a Sunday.
    /// </summary>
    public static class DateHelper
    {
        /// <summary>The days of the week, numbered as System.DayOfWeek (Sunday = 0).</summary>
        public enum Day
        {
            Monday = 1,
            Tuesday = 2,
            Wednesday = 3,
            Thursday = 4,
            Friday = 5,
            Saturday = 6,
            Sunday = 0
        }

        private static readonly Dictionary<DateTime, Day> specialDates = new Dictionary<DateTime, Day>();

        public static void AddSpecialDate(DateTime date, Day day)
        {
            lock (specialDates) specialDates[date.Date] = day;
        }

        /// <summary>The day the date runs as: its registered day when it is special, else its weekday.</summary>
        public static Day GetDayOfWeek(DateTime date)
        {
            Day day;
            lock (specialDates)
            {
                if (specialDates.TryGetValue(date.Date, out day)) return day;
            }
            return (Day)date.DayOfWeek;
        }

        public static bool IsWeekend(DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
        }

        /// <summary>True for a registered special date.</summary>
        public static bool IsHoliday(DateTime date)
        {
            lock (specialDates) return specialDates.ContainsKey(date.Date);
        }

        /// <summary>"14:05".</summary>
        public static string FormatTime(DateTime time)
        {
            return time.ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>"14:05:30".</summary>
        public static string FormatTimeLong(DateTime time)
        {
            return time.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>"13-12-2026".</summary>
        public static string FormatDate(DateTime date)
        {
            return date.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>The date written out in the user's language, e.g. "Sunday, 13 December 2026".</summary>
        public static string FormatDateLong(DateTime date)
        {
            return date.ToString("D", CultureInfo.CurrentCulture);
        }

        /// <summary>"13-12-2026 14:05".</summary>
        public static string Format(DateTime time)
        {
            return FormatDate(time) + " " + FormatTime(time);
        }

        /// <summary>Adds minutes, stopping at DateTime.MinValue/MaxValue instead of throwing.</summary>
        public static DateTime AddMinutesSafe(this DateTime time, double minutes)
        {
            double room = minutes >= 0 ? (DateTime.MaxValue - time).TotalMinutes : (time - DateTime.MinValue).TotalMinutes;
            if (Math.Abs(minutes) >= room) return minutes >= 0 ? DateTime.MaxValue : DateTime.MinValue;
            return time.AddMinutes(minutes);
        }
    }
}
