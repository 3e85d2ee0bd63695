using System;

namespace Common.Wrappers
{
    /// <summary>
    /// An int as an object of its own, for key paths (object[]) where a number must stay apart
    /// from the strings beside it; it compares and prints as its value.
    /// </summary>
    public class Int
    {
        public Int(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }

        public override bool Equals(object obj)
        {
            Int other = obj as Int;
            return other != null && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public override string ToString()
        {
            return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
