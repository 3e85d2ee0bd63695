using System.Drawing;

namespace Common.Helpers
{
    /// <summary>
    /// Checks of stored values: a setting that was never saved holds its type's empty value,
    /// which is not Valid. Also usable as extension methods: setting.Valid().
    /// </summary>
    public static class Is
    {
        public static bool Valid(this Point point)
        {
            return !point.IsEmpty;
        }

        public static bool Valid(this Size size)
        {
            return size.Width > 0 && size.Height > 0;
        }

        public static bool Valid(this int value)
        {
            return value > 0;
        }

        public static bool Valid(this float value)
        {
            return value > 0 && !float.IsInfinity(value) && !float.IsNaN(value);
        }

        public static bool Even(int value)
        {
            return value % 2 == 0;
        }
    }
}
