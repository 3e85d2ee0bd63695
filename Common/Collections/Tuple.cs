using System.Collections.Generic;

namespace Common.Collections
{
    /// <summary>A pair of values that compares by value, for use as a dictionary key.</summary>
    public class Tuple<T1, T2>
    {
        private readonly T1 first;
        private readonly T2 second;

        public Tuple(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }

        public override bool Equals(object obj)
        {
            Tuple<T1, T2> other = obj as Tuple<T1, T2>;
            return other != null && EqualityComparer<T1>.Default.Equals(first, other.first)
                && EqualityComparer<T2>.Default.Equals(second, other.second);
        }

        public override int GetHashCode()
        {
            // Equal pairs hash alike, since both sides use the same default comparers. A null
            // field hashes as 0, and an overflowing product wraps.
            return EqualityComparer<T1>.Default.GetHashCode(first) * 31 + EqualityComparer<T2>.Default.GetHashCode(second);
        }
    }
}
