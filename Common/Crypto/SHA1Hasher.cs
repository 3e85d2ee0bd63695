using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Crypto
{
    /// <summary>
    /// Salted SHA-1 digests, so that a password isn't sent as it was typed.
    /// </summary>
    public static class SHA1Hasher
    {
        /// <summary>
        /// The SHA-1 of salt followed by text (UTF-8), as 40 lower-case hex digits.
        /// </summary>
        public static string Hash(string salt, string text)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] digest = sha.ComputeHash(Encoding.UTF8.GetBytes((salt ?? "") + (text ?? "")));
                StringBuilder hex = new StringBuilder(digest.Length * 2);
                foreach (byte b in digest)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
