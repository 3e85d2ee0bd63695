using System;

namespace Common.Helpers
{
    /// <summary>
    /// The air temperature over the day from each month's lowest and highest value: the lowest
    /// at 05:00, the highest at 15:00, following a cosine in between.
    /// </summary>
    public class Temperature
    {
        private readonly double[] low = new double[12];
        private readonly double[] high = new double[12];

        public void SetMonthlyTemp(int month, int lowest, int highest)
        {
            if (month < 1 || month > 12) throw new ArgumentOutOfRangeException("month");
            low[month - 1] = Math.Min(lowest, highest);
            high[month - 1] = Math.Max(lowest, highest);
        }

        public double GetCurrentTemp(DateTime time)
        {
            double min = low[time.Month - 1], max = high[time.Month - 1];
            double hour = time.TimeOfDay.TotalHours;
            // Rising from 05:00 to 15:00 (10 hours), falling from 15:00 to 05:00 (14 hours).
            double phase = hour >= 5 && hour < 15 ? (hour - 5) / 10 : ((hour - 15 + 24) % 24) / 14 + 1;
            return min + (max - min) * (1 - Math.Cos(phase * Math.PI)) / 2;
        }
    }
}
