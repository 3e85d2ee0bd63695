/*
 * Mutable value type grouping a float point, a Consist and a Track.
 */
using RenviRen.Infrastructure;
using System.Drawing;

namespace RenviRen.Vehicles;

public struct CollisionItem
    {
        public PointF p;
        public Consist consist;
        public Track track;
    }
