using System.Text;

namespace Common.Helpers
{
    public static class Base32
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>RFC 4648 base32 text of the bytes, padded with '=' to a multiple of 8 characters.</summary>
        public static string ToBase32String(byte[] data)
        {
            StringBuilder result = new StringBuilder((data.Length + 4) / 5 * 8);
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    result.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0) result.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            while (result.Length % 8 != 0) result.Append('=');
            return result.ToString();
        }
    }
}
