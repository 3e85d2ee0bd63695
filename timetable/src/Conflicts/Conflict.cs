using System;

namespace Conflicts
{
    /// <summary>
    /// A time span in which a location is in conflict, drawn as a bar down its column.
    /// </summary>
    public class Conflict
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
