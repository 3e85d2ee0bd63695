using System;
using System.Collections;
using System.Collections.Generic;

namespace Common.Helpers
{
    /// <summary>
    /// A ring of items with a current one. Dequeue takes the current item out, and its successor
    /// (wrapping to the first) becomes current.
    /// </summary>
    public class CircularQueue<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> items = new List<T>();
        private int current;

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>The current item; null when the queue is empty.</summary>
        public T Current
        {
            get { return items.Count == 0 ? null : items[current]; }
        }

        /// <summary>True when there is another item to move to.</summary>
        public bool HasNext
        {
            get { return items.Count > 1; }
        }

        /// <summary>Moves to the following item, wrapping to the first.</summary>
        public void Next()
        {
            if (items.Count > 0) current = (current + 1) % items.Count;
        }

        /// <summary>Moves to the preceding item, wrapping to the last.</summary>
        public void Previous()
        {
            if (items.Count > 0) current = (current - 1 + items.Count) % items.Count;
        }

        public void Enqueue(T item)
        {
            items.Add(item);
        }

        public T Dequeue()
        {
            if (items.Count == 0) throw new InvalidOperationException("The queue is empty.");
            T item = items[current];
            items.RemoveAt(current);
            if (current >= items.Count) current = 0;
            return item;
        }

        public void SetCurrent(int index)
        {
            if (index < 0 || index >= items.Count) throw new ArgumentOutOfRangeException("index");
            current = index;
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        /// <summary>Sorts the items; the current item stays current.</summary>
        public void Sort(Comparison<T> comparison)
        {
            T was = Current;
            items.Sort(comparison);
            current = was == null ? 0 : items.IndexOf(was);
        }

        public void Clear()
        {
            items.Clear();
            current = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
