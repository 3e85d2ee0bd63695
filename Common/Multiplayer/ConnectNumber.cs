using System;
using System.Net;

namespace Common.Multiplayer
{
    /// <summary>
    /// The code players exchange to join a game: the server's IPv4 address and port as one
    /// decimal number (15 digits) followed by a check digit.
    /// </summary>
    public static class ConnectNumber
    {
        private const int Digits = 15;

        public static string CreateShort(IPAddress address, ushort port)
        {
            byte[] ip = address.GetAddressBytes();
            if (ip.Length != 4)
                throw new ArgumentException("Only IPv4 addresses have a connect number.", "address");
            ulong value = ((ulong)ip[0] << 40) | ((ulong)ip[1] << 32) | ((ulong)ip[2] << 24) | ((ulong)ip[3] << 16) | port;
            string digits = value.ToString().PadLeft(Digits, '0');
            return digits + CheckDigit(digits);
        }

        public static bool IsValidShort(string code)
        {
            IPAddress address = null;
            ushort port = 0;
            return TryParseShort(code, ref address, ref port);
        }

        /// <summary>
        /// Reads the address and port back from a code; false when it is not one.
        /// </summary>
        public static bool TryParseShort(string code, ref IPAddress address, ref ushort port)
        {
            if (code == null || code.Length != Digits + 1)
                return false;
            foreach (char c in code)
                if (c < '0' || c > '9')
                    return false;
            string digits = code.Substring(0, Digits);
            if (CheckDigit(digits) != code[Digits])
                return false;
            ulong value = ulong.Parse(digits);
            if (value >> 48 != 0)
                return false;
            address = new IPAddress(new byte[] { (byte)(value >> 40), (byte)(value >> 32), (byte)(value >> 24), (byte)(value >> 16) });
            port = (ushort)value;
            return true;
        }

        /// <summary>
        /// The Luhn check digit of a string of digits.
        /// </summary>
        private static char CheckDigit(string digits)
        {
            int sum = 0;
            bool twice = true;
            for (int i = digits.Length - 1; i >= 0; i--)
            {
                int d = digits[i] - '0';
                if (twice)
                {
                    d *= 2;
                    if (d > 9)
                        d -= 9;
                }
                sum += d;
                twice = !twice;
            }
            return (char)('0' + (10 - sum % 10) % 10);
        }
    }
}
