using System.Drawing;

namespace Common.Helpers
{
    public static class BoundingBox
    {
        /// <summary>The smallest rectangle holding both; an empty rectangle counts as nothing.</summary>
        public static Rectangle Bounds(Rectangle a, Rectangle b)
        {
            if (a.IsEmpty) return b;
            if (b.IsEmpty) return a;
            return Rectangle.Union(a, b);
        }

        /// <summary>The smallest rectangle holding both; an empty rectangle counts as nothing.</summary>
        public static RectangleF Bounds(RectangleF a, RectangleF b)
        {
            if (a.IsEmpty) return b;
            if (b.IsEmpty) return a;
            return RectangleF.Union(a, b);
        }

        /// <summary>The smallest rectangle holding all the points.</summary>
        public static Rectangle Bounds(Point[] points)
        {
            if (points == null || points.Length == 0) return Rectangle.Empty;
            int left = points[0].X, top = points[0].Y, right = left, bottom = top;
            foreach (Point p in points)
            {
                if (p.X < left) left = p.X;
                if (p.X > right) right = p.X;
                if (p.Y < top) top = p.Y;
                if (p.Y > bottom) bottom = p.Y;
            }
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>The smallest rectangle holding all the points.</summary>
        public static RectangleF Bounds(PointF[] points)
        {
            if (points == null || points.Length == 0) return RectangleF.Empty;
            float left = points[0].X, top = points[0].Y, right = left, bottom = top;
            foreach (PointF p in points)
            {
                if (p.X < left) left = p.X;
                if (p.X > right) right = p.X;
                if (p.Y < top) top = p.Y;
                if (p.Y > bottom) bottom = p.Y;
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }
    }
}
