using System.Drawing;

namespace Common.Helpers
{
    /// <summary>The straight line through two points: Value(x) gives its y at x.</summary>
    public class Linearity
    {
        private readonly double slope;
        private readonly double offset;

        public Linearity(PointF a, PointF b)
        {
            slope = (double)(b.Y - a.Y) / (b.X - a.X);
            offset = a.Y - slope * a.X;
        }

        public double Value(double x)
        {
            return slope * x + offset;
        }
    }
}
