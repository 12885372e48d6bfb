/*
 * Hashes strings. A string is encoded to bytes with the chosen encoding, hashed with an algorithm
 * picked from a table of factory functions, and written out as lowercase hexadecimal. Null or
 * empty input gives an empty string instead of a hash.
 */
namespace PRILALIO.SDK.Internal.Util
{
    using Internal.Enums;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// A set of utilities to encrypt and decrypt data
    /// </summary>
    public static class CryptUtils
    {
        private static void EncodeString(string toEncode, StringEncoding encoding, out byte[] data)
        {
            if (string.IsNullOrEmpty(toEncode))
            {
                // Null and empty strings become a zero-length array, which HashString turns into
                // an empty result.
                data = new byte[0];
                return;
            }

            switch (encoding)
            {
                case StringEncoding.ASCII:
                    data = Encoding.ASCII.GetBytes(toEncode);
                    break;
                case StringEncoding.UTF8:
                    data = Encoding.UTF8.GetBytes(toEncode);
                    break;
                case StringEncoding.UTF32:
                    data = Encoding.UTF32.GetBytes(toEncode);
                    break;
                default:
                    // Any encoding value without its own case falls back to UTF-8.
                    data = Encoding.UTF8.GetBytes(toEncode);
                    break;
            }
        }

        /// <summary>
        /// Compute a String using an HashingAlgorithm. You can chain the generated hash as a parameter, if you want to
        /// obtain a different hash
        /// </summary>
        /// <param name="toHash">the string to hash</param>
        /// <param name="algorithm">the hashing algorithm to use</param>
        /// <returns>The hashed string</returns>
        public static string HashString(string toHash, HashingAlgorithm algorithm = HashingAlgorithm.SHA256, StringEncoding encoding = StringEncoding.UTF8)
        {
            if (string.IsNullOrEmpty(toHash)) return "";

            EncodeString(toHash, encoding, out var data);

            if (data.Length == 0) return "";

            // Each call creates its own hasher from the table and disposes it afterwards, so no
            // hasher object is shared between calls. An algorithm value with no entry in the table
            // makes the lookup throw KeyNotFoundException.
            using (var hasher = algoritmToHasherFunction[algorithm].Invoke())
            {
                var hash = hasher.ComputeHash(data);
                if (hash == null || hash.Length == 0) return "";
                return HashToReadableHexString(hash);
            }
        }

        private static string HashToReadableHexString(byte[] hash)
        {
            var sBuilder = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
            {
                // Two lowercase hex digits per byte, so byte 10 becomes "0a" and a 32-byte SHA-256
                // hash becomes 64 characters.
                sBuilder.Append(hash[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }
        /// <summary>
        /// Maps each supported algorithm (MD5, SHA-256 and SHA-512) to a factory that returns a new
        /// instance.
        /// </summary>
        private static Dictionary<HashingAlgorithm, System.Func<HashAlgorithm>> algoritmToHasherFunction = new Dictionary<HashingAlgorithm, System.Func<HashAlgorithm>>()
        {
            { HashingAlgorithm.MD5, () => { return MD5.Create(); } },
            { HashingAlgorithm.SHA256, () => { return SHA256.Create(); } },
            { HashingAlgorithm.SHA512, () => { return SHA512.Create(); } }
        };
    }
}
