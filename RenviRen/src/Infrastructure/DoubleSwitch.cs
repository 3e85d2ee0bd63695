
namespace RenviRen.Infrastructure
{
    /// <summary>
    /// Double Switch
    /// is a switch formed from 2 reversed switches placed over each other
    /// </summary>
    public class DoubleSwitch
    {
        public Switch A { get; private set; }
        public Switch B { get; private set; }

        /// <summary>
        /// The parts may be given in either order, since the hash below is symmetric.
        /// </summary>
        public DoubleSwitch(Switch A, Switch B)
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
