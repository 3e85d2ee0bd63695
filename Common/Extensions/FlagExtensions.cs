using System;

namespace Common.Extensions
{
    /// <summary>Bit operations on [Flags] enumerations.</summary>
    public static class FlagExtensions
    {
        /// <summary>True when every bit of flag is set in value.</summary>
        public static bool Isset<T>(this T value, T flag) where T : struct, Enum
        {
            ulong f = Bits(flag);
            return (Bits(value) & f) == f;
        }

        /// <summary>The value with the bits of flag added.</summary>
        public static T Set<T>(this T value, T flag) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), Bits(value) | Bits(flag));
        }

        /// <summary>The value with the bits of flag cleared.</summary>
        public static T UnSet<T>(this T value, T flag) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), Bits(value) & ~Bits(flag));
        }

        private static ulong Bits<T>(T value) where T : struct, Enum
        {
            switch (Type.GetTypeCode(Enum.GetUnderlyingType(typeof(T))))
            {
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return Convert.ToUInt64(value);
                default:
                    return unchecked((ulong)Convert.ToInt64(value));
            }
        }
    }
}
