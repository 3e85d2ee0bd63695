using System.Collections.Generic;

namespace Common.Collections
{
    /// <summary>A set of items with Add and Contains.</summary>
    public class SimpleSet<T>
    {
        private readonly HashSet<T> items = new HashSet<T>();

        public void Add(T item)
        {
            items.Add(item);
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }
    }
}
