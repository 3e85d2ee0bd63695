using System.Collections.Generic;
using System.Threading;

namespace Common.Threading
{
    /// <summary>
    /// A FIFO queue shared between threads. Every operation takes the queue's lock; a caller can
    /// also hold the lock over several operations with Lock/Unlock (the lock is re-entrant).
    /// </summary>
    public class ThreadSafeQueue<T>
    {
        private readonly LinkedList<T> items = new LinkedList<T>();
        private readonly object sync = new object();

        /// <summary>True when no other thread holds the lock at this moment.</summary>
        public bool CanLock
        {
            get
            {
                if (!Monitor.TryEnter(sync)) return false;
                Monitor.Exit(sync);
                return true;
            }
        }

        public void Lock()
        {
            Monitor.Enter(sync);
        }

        public void Unlock()
        {
            Monitor.Exit(sync);
        }

        public int Count
        {
            get { lock (sync) return items.Count; }
        }

        public void Enqueue(T item)
        {
            lock (sync) items.AddLast(item);
        }

        /// <summary>Removes one queued item wherever it stands.</summary>
        public bool Drop(T item)
        {
            lock (sync) return items.Remove(item);
        }

        /// <summary>A snapshot of the queue, oldest first.</summary>
        public T[] ToArray()
        {
            lock (sync)
            {
                T[] result = new T[items.Count];
                items.CopyTo(result, 0);
                return result;
            }
        }
    }
}
