using System;
using System.Collections.Generic;
using System.Drawing;

namespace RenviRen.UI.Enhancements
{
    /// <summary>
    /// A table of screen rectangles and the panel objects they belong to, keyed by rectangle:
    /// finds the object under a point, the rectangle of an object, and the objects whose
    /// rectangles overlap. Where rectangles overlap, the one added first is hit.
    /// </summary>
    public class HitPointHT
    {
        private readonly List<KeyValuePair<Rectangle, object>> items = new List<KeyValuePair<Rectangle, object>>();

        public HitPointHT()
        {
        }

        /// <summary>
        /// Registers obj under rect. Returns true when rect is registered already; the first
        /// entry then stays and obj is not added.
        /// </summary>
        public bool Add(Rectangle rect, object obj)
        {
            if (items.Exists(item => item.Key == rect))
                return true;
            items.Add(new KeyValuePair<Rectangle, object>(rect, obj));
            return false;
        }

        public void Remove(object obj)
        {
            items.RemoveAll(item => Equals(item.Value, obj));
        }

        public bool Contains(object obj)
        {
            return items.Exists(item => Equals(item.Value, obj));
        }

        public bool IsHitPoint(Point p)
        {
            return items.Exists(item => item.Key.Contains(p));
        }

        /// <summary>
        /// The object under p, or null.
        /// </summary>
        public object ObjectAt(Point p)
        {
            foreach (KeyValuePair<Rectangle, object> item in items)
            {
                if (item.Key.Contains(p))
                    return item.Value;
            }
            return null;
        }

        /// <summary>
        /// The rectangle of obj, or Rectangle.Empty when it is not registered.
        /// </summary>
        public Rectangle ObjectRect(object obj)
        {
            foreach (KeyValuePair<Rectangle, object> item in items)
            {
                if (Equals(item.Value, obj))
                    return item.Key;
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Fills intersections with the objects whose rectangles overlap the rectangle of obj,
        /// obj itself included. Returns whether there are any.
        /// </summary>
        public bool Intersections(object obj, ref List<object> intersections)
        {
            if (!Contains(obj))
            {
                intersections = new List<object>();
                return false;
            }
            return RectIntersections(ObjectRect(obj), ref intersections);
        }

        /// <summary>
        /// Fills intersections (always a new list) with the objects whose rectangles overlap rect.
        /// Returns whether there are any.
        /// </summary>
        public bool RectIntersections(Rectangle rect, ref List<object> intersections)
        {
            intersections = new List<object>();
            foreach (KeyValuePair<Rectangle, object> item in items)
            {
                if (item.Key.IntersectsWith(rect))
                    intersections.Add(item.Value);
            }
            return intersections.Count > 0;
        }

        /// <summary>
        /// The rectangles of every object that is not of type t (nor derived from it).
        /// </summary>
        public List<Rectangle> Exclude(Type t)
        {
            List<Rectangle> result = new List<Rectangle>();
            foreach (KeyValuePair<Rectangle, object> item in items)
            {
                if (item.Value == null || !t.IsInstanceOfType(item.Value))
                    result.Add(item.Key);
            }
            return result;
        }
    }
}
