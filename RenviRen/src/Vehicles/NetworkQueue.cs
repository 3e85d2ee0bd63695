/*
 * Keeps an ordered list of strings used as a first-in, first-out queue whose single-item and
 * whole-queue Enqueue overloads accept each string only once. Peek and Dequeue return an empty
 * string instead of throwing when there is nothing to return, while First and the indexer setter
 * rely on a valid index.
 */
using System.Collections.Generic;
using System.Text;

namespace RenviRen.Vehicles
{
	public class NetworkQueue
	{
		#region Fields
		List<string> items;
        
		#endregion

		#region Constructors
		public NetworkQueue()
		{
			items = new List<string>();
		}
		#endregion
        
        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public int IndexOf(string item)
        {
            return items.IndexOf(item);
        }

        /// <summary>
        /// A negative index gives null, but an index at or past Count throws from the list.
        /// </summary>
        public string this[int index]
        {
            get
            {
                if (index >= 0)
                    return items[index];

                return null;
            }
            set
            {
                items[index] = value;
            }
        }

        public void Reverse()
        {
            items.Reverse();
        }

		/// <summary>
		/// On an empty queue this gives an empty string, which looks the same as a queued empty
		/// string.
		/// </summary>
		public string Peek()
		{
            string val = string.Empty;
            if (items.Count > 0)
                val = items[0];

            return val;
		}

        public string Peek(int index)
        {
            string val = string.Empty;
            if (index >= 0 && items.Count > index )
                val = items[index];

            return val;
        }



        /// <summary>
        /// Builds a new queue holding A's items followed by those of B's that A lacks; neither
        /// input is changed.
        /// </summary>
        public static NetworkQueue Merge(NetworkQueue A, NetworkQueue B)
		{
			NetworkQueue NQ = new NetworkQueue();

            NQ.Enqueue(A);
            NQ.Enqueue(B);
            
            return NQ;
		}

        /// <summary>
        /// Unlike Peek and Last, this throws on an empty queue.
        /// </summary>
        public string First 
        {
            get 
            {
                return items[0];
            }
        }

        public string Last
        {
            get
            {
                if (items.Count > 0)
                {
                    return items[items.Count - 1];
                }
                return null;
            }
        }

		public string Dequeue()
		{
            string val = string.Empty;
            if (items.Count > 0 )
            {
                val = items[0];
                items.RemoveAt(0);
            }

            return val;
		}

        public bool Contains(string item)
        {
            return items.Contains(item);
        }

		/// <summary>
		/// Duplicates are dropped, so each string appears once and keeps its first position.
		/// </summary>
		public void Enqueue(string item)
		{			
            if (items.Contains(item) == false)
                items.Add(item);
		}

		public void Enqueue(NetworkQueue queue)
		{
			foreach (string item in queue.items)
			{
                if (Contains(item) == false)
                    Enqueue(item);
			}

		}

		public override string ToString()
		{
			StringBuilder SB = new StringBuilder();
			foreach (string item in items)
			{
				SB.Append(item.ToString());
				SB.Append("  ");
			}
			return SB.ToString();
		}

        internal void Flush()
        {
            items.Clear();
        }

        public string[] ToArray()
        {
            return items.ToArray();
        }

        /// <summary>
        /// Adds all items as given, without the duplicate check the other Enqueue overloads make.
        /// </summary>
        internal void Enqueue(List<string> items)
        {
            this.items.AddRange(items);
        }
    }
}
