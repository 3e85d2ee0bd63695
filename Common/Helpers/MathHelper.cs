using System;
using System.Drawing;

namespace Common.Helpers
{
    public static class MathHelper
    {
        /// <summary>The value held between min and max.</summary>
        public static T Clip<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }

        public static float EuclideanDistance(PointF a, PointF b)
        {
            float dx = a.X - b.X, dy = a.Y - b.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>The distance from p to the nearest point of the segment a-b.</summary>
        public static double DistanceToLineSegment(PointF a, PointF b, PointF p)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double lengthSquared = dx * dx + dy * dy;
            // A zero-length segment makes t 0, so the distance is the one to point a.
            double t = lengthSquared == 0 ? 0 : ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared;
            // Holding t to 0..1 keeps the nearest point on the segment rather than on the endless
            // line.
            t = Math.Max(0, Math.Min(1, t));
            double nx = a.X + t * dx - p.X, ny = a.Y + t * dy - p.Y;
            return Math.Sqrt(nx * nx + ny * ny);
        }
    }
}
