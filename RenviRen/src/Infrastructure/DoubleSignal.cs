
namespace RenviRen.Infrastructure
{
    /// <summary>
    /// Double Signal
    /// is a signal formed from 2 reversed signals placed over each other
    /// </summary>
    public class DoubleSignal
    {
        public Signal A { get; private set; }
        public Signal B { get; private set; }

        /// <summary>
        /// The parts may be given in either order, since the hash below is symmetric.
        /// </summary>
        public DoubleSignal(Signal A, Signal B)
        {
            this.A = A;
            this.B = B;
        }

        /// <summary>
        /// XOR makes (A, B) and (B, A) hash alike; Equals is not overridden, so lookups still match
        /// only the same instance.
        /// </summary>
        public override int GetHashCode()
        {
            return A.GetHashCode() ^ B.GetHashCode();
        }
    }
}
