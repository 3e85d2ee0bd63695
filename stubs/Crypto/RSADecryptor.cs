// Stand-in for the author's Common.Crypto.RSADecryptor, because the key that opens the licence
// files isn't part of the project: a licence can't be read here, so every key file is refused
// (the program runs unkeyed, plan.md decision 7).
using System;
using System.Security.Cryptography;

namespace Common.Crypto
{
    public class RSADecryptor
    {
        /// <summary>
        /// Always refuses: throws, as a key file that doesn't decrypt does.
        /// </summary>
        public string GetLicenseFromString(string keyData)
        {
            throw new CryptographicException("Licence keys can't be read in this build.");
        }
    }
}
