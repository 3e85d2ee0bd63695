using System;

namespace Common.Helpers
{
    /// <summary>
    /// Sunrise and sunset by the NOAA approximation: latitude north and longitude east positive,
    /// in decimal degrees; the time zone offset in hours from UTC. The result is the local time on
    /// the given date; in polar day or night the time is noon or midnight.
    /// </summary>
    public static class SunRiseSet
    {
        public static DateTime SunRiseTime(DateTime date, double latitude, double longitude, double timeZoneOffset)
        {
            return Transit(date, latitude, longitude, timeZoneOffset, true);
        }

        public static DateTime SunSetTime(DateTime date, double latitude, double longitude, double timeZoneOffset)
        {
            return Transit(date, latitude, longitude, timeZoneOffset, false);
        }

        private static DateTime Transit(DateTime date, double latitude, double longitude, double timeZoneOffset, bool rise)
        {
            double gamma = 2 * Math.PI / 365 * (date.DayOfYear - 1);
            double equationOfTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(gamma) - 0.032077 * Math.Sin(gamma)
                - 0.014615 * Math.Cos(2 * gamma) - 0.040849 * Math.Sin(2 * gamma));
            double declination = 0.006918 - 0.399912 * Math.Cos(gamma) + 0.070257 * Math.Sin(gamma)
                - 0.006758 * Math.Cos(2 * gamma) + 0.000907 * Math.Sin(2 * gamma)
                - 0.002697 * Math.Cos(3 * gamma) + 0.00148 * Math.Sin(3 * gamma);
            double lat = latitude * Math.PI / 180;
            // The sun's centre 0.833 degrees below the horizon (refraction and the sun's radius).
            double cosHourAngle = Math.Cos(90.833 * Math.PI / 180) / (Math.Cos(lat) * Math.Cos(declination))
                - Math.Tan(lat) * Math.Tan(declination);
            double hourAngle = Math.Acos(Math.Max(-1, Math.Min(1, cosHourAngle))) * 180 / Math.PI;
            double minutesUtc = 720 - 4 * (longitude + (rise ? hourAngle : -hourAngle)) - equationOfTime;
            return date.Date.AddMinutes(minutesUtc + timeZoneOffset * 60);
        }
    }
}
