using System.Collections.Generic;
using System.Drawing;
using RenviRen.Vehicles;

namespace TimeTablePlugin
{
    /// <summary>
    /// One drawn train on the train graph, holding its plotted path, direction, delay and the
    /// platform stops drawn for it.
    /// </summary>
    public class DrawnTrains
    {
        public string TrainID { get; set; }
        public Direction Direction { get; set; }
        public RectangleF Rect { get; set; }
        public RenviRen.Infrastructure.Platforms.PlatformItemList PlatformStopsDrawn { get; set; }
        public RenviRen.Infrastructure.Platforms.PlatformItemList PlatformStopsDelayed { get; set; }
        public int CurrentDelay { get; set; }
        public TrainVisualType VisualType { get; set; }
        public List<Point> Points { get; set; }
        public List<ttPoint> TimeTablePoints { get; set; }
        /// <summary>
        /// True if this train exists in the simulation, false if it is simply coming from another station
        /// </summary>
        public bool IsRealTrain { get; set; }

        /// <summary>
        /// What this train is going over in
        /// </summary>
        public string GoingOverIn { get; set; }

        /// <summary>
        /// Final plotted point of the path. Throws if Points is null or empty, so only read it
        /// after at least one point has been added.
        /// </summary>
        public Point Last { get { return Points[Points.Count - 1]; } }
    }
}
