using System;
using System.Collections;
using System.Collections.Generic;
using Common.Helpers;

namespace RenviRen.UI.HengeloComm
{
    /// <summary>
    /// A first-in first-out queue of calls that also remembers, in simulation time, when it was
    /// last active: when a call was queued with EnqueueRecordTime or the wait was restarted with
    /// UpdateTime. PriorityEnqueue puts a call at the head instead of the tail.
    /// </summary>
    public class CommQueue<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly SimTimer timer;

        public CommQueue(SimTimer timer)
        {
            this.timer = timer;
            LastActive = timer.Now;
        }

        public DateTime LastActive { get; private set; }

        public int Count { get { return items.Count; } }

        public void Enqueue(T item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Queues the item and restarts the activity time.
        /// </summary>
        public void EnqueueRecordTime(T item)
        {
            Enqueue(item);
            UpdateTime();
        }

        public void PriorityEnqueue(T item)
        {
            items.Insert(0, item);
        }

        public T Dequeue()
        {
            if (items.Count == 0) throw new InvalidOperationException("Queue empty.");
            T item = items[0];
            items.RemoveAt(0);
            return item;
        }

        public T Peek()
        {
            if (items.Count == 0) throw new InvalidOperationException("Queue empty.");
            return items[0];
        }

        public void UpdateTime()
        {
            LastActive = timer.Now;
        }

        public bool Contains(Predicate<T> match)
        {
            return items.Exists(match);
        }

        public void Clear()
        {
            items.Clear();
        }

        public T[] ToArray()
        {
            return items.ToArray();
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
