using System;
using System.Collections.Generic;

namespace Common.Collections
{
    /// <summary>Items that each become due at a time of their own.</summary>
    public class TodoList<T>
    {
        private Dictionary<T, DateTime> items = new Dictionary<T, DateTime>();

        public void Add(T item, DateTime due)
        {
            items[item] = due;
        }

        public bool Contains(Predicate<T> match)
        {
            foreach (T item in items.Keys)
            {
                if (match(item)) return true;
            }
            return false;
        }

        public bool HasReadyItems(DateTime now)
        {
            foreach (DateTime due in items.Values)
            {
                if (due <= now) return true;
            }
            return false;
        }

        /// <summary>Removes and returns the item that became due first; default when none is due.</summary>
        public T RemoveOne(DateTime now)
        {
            bool found = false;
            T first = default(T);
            DateTime firstDue = DateTime.MaxValue;
            foreach (KeyValuePair<T, DateTime> pair in items)
            {
                if (pair.Value <= now && (!found || pair.Value < firstDue))
                {
                    found = true;
                    first = pair.Key;
                    firstDue = pair.Value;
                }
            }
            if (found) items.Remove(first);
            return first;
        }

        /// <summary>Puts every item off by the delay.</summary>
        public void AddDelay(TimeSpan delay)
        {
            foreach (T item in new List<T>(items.Keys))
            {
                items[item] = items[item] + delay;
            }
        }

        /// <summary>The items with their due times, for saving.</summary>
        public Dictionary<T, DateTime> GetItems()
        {
            return new Dictionary<T, DateTime>(items);
        }

        public void SetItems(IDictionary<T, DateTime> saved)
        {
            items = saved == null ? new Dictionary<T, DateTime>() : new Dictionary<T, DateTime>(saved);
        }
    }
}
