using System.Collections.Generic;

namespace RenviRen.Infrastructure.Platforms
{
    /// <summary>
    /// The stops of a train, in the order it makes them.
    /// </summary>
    public class PlatformItemList : List<PlatformItem>
    {
        public PlatformItemList()
        {
        }

        public PlatformItemList(IEnumerable<PlatformItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// The last stop, or null when there is none.
        /// </summary>
        public PlatformItem Last
        {
            get { return Count > 0 ? this[Count - 1] : null; }
        }
    }
}
