using System;
using System.Security.Cryptography;
using System.Text;

namespace Melnetra.Utils
{
    public static class Security
    {
        /// <summary>
        /// HashAlgorithms that can be used by internal methods
        /// </summary>
        public enum HashAlgorithms { MD5, SHA1, SHA256, SHA512 }

        /// <summary>
        /// Compute a hash on a string
        /// </summary>
        /// <param name="toHash">The string to hash</param>
        /// <param name="algorithm">The algorithm to use</param>
        /// <returns>The hash in lower case hex string format</returns>
        public static string ComputeHash(String toHash, HashAlgorithms algorithm = HashAlgorithms.MD5)
        {
            // Output is lowercase hex, whereas ComputeHashHmac returns uppercase. Compare
            // case-insensitively when mixing the two.
            return StringUtils.BytesToHexString(ComputeHash(StringUtils.StringToBytes(toHash), algorithm)).ToLower();
        }

        /// <summary>
        /// Compute a has on a byte array
        /// </summary>
        /// <param name="toHash">The byte array to hash</param>
        /// <param name="algorithm">The algorithm to use</param>
        /// <returns>The hash as a byte array</returns>
        public static byte[] ComputeHash(byte[] toHash, HashAlgorithms algorithm = HashAlgorithms.MD5)
        {
            // Any value other than SHA1, SHA256 or SHA512 falls back to MD5.
            HashAlgorithm hashAlgorithm;
            switch (algorithm)
            {
                case HashAlgorithms.SHA1: hashAlgorithm = new SHA1Managed(); break;
                case HashAlgorithms.SHA256: hashAlgorithm = new SHA256Managed(); break;
                case HashAlgorithms.SHA512: hashAlgorithm = new SHA512Managed(); break;
                default: hashAlgorithm = new MD5CryptoServiceProvider(); break;
            }

            return hashAlgorithm.ComputeHash(toHash);
        }

        /// <summary>
        /// Create a keyed hash
        /// </summary>
        /// <param name="toHash">The data to hash</param>
        /// <param name="key">The key to base the hash on</param>
        /// <param name="algorithm">The algorithm to use</param>
        /// <returns></returns>
        public static byte[] ComputeHashHmacRaw(string toHash, string key, HashAlgorithms algorithm = HashAlgorithms.MD5)
        {
            // Both the data and the key are UTF-8 encoded before hashing.
            var input = Encoding.UTF8.GetBytes(toHash);
            var keyStr = Encoding.UTF8.GetBytes(key);
            HMAC hmac;
            switch (algorithm)
            {
                case HashAlgorithms.SHA1: hmac = new HMACSHA1(); break;
                case HashAlgorithms.SHA256: hmac = new HMACSHA256();  break;
                case HashAlgorithms.SHA512: hmac = new HMACSHA512(); break;
                default: hmac = new HMACMD5(); break;
            }
            hmac.Key = keyStr;
            return hmac.ComputeHash(input);
        }

        /// <summary>
        /// Create a keyed hash
        /// </summary>
        /// <param name="toHash">The data to have</param>
        /// <param name="key">The key to base the hash on</param>
        /// <param name="algorithm">The algorithm to use</param>
        /// <returns></returns>
        public static string ComputeHashHmac(string toHash, string key, HashAlgorithms algorithm = HashAlgorithms.MD5)
        {
            byte[] hashBytes = ComputeHashHmacRaw(toHash, key, algorithm);

            StringBuilder sb = new StringBuilder();
            for (int i = 0, len = hashBytes.Length; i < len; i++)
            {
                // "X2" gives two uppercase hex digits per byte, so 10 becomes "0A".
                sb.Append(hashBytes[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Generate a new unique hash
        /// </summary>
        /// <param name="algorithm">The algorithm to base the hasth on</param>
        /// <returns>A unique hash</returns>
        public static string GetUniqueHash(HashAlgorithms algorithm = HashAlgorithms.MD5)
        {
            // Hashes the text of a fresh GUID. The default MD5 yields 32 hex characters.
            return ComputeHash(Guid.NewGuid().ToString(), algorithm);
        }

        /// <summary>
        /// Salt and hash a string. The salt + hash will be inserted into the string unobtrusively - that is, inserted at str.Length from the end so 
        /// the 'str' will still be obscured, but at a glance nothing else has changed in the string.
        /// </summary>
        /// <param name="str">The string to hash</param>
        /// <param name="algorithm">The algorithm to use</param>
        /// <param name="saltLength">The salt length - if too long passwords that are long, but contain few different characters, will share a lot of common
        /// characters between them - effectively VERY salty.</param>
        /// <returns>The hashed and salted version of the string</returns>
        public static string HashAndSaltString(string str, HashAlgorithms algorithm = HashAlgorithms.SHA256, int saltLength = 32)
        {
            // The salt is saltLength random lowercase hex characters; the default 32 hold 128 bits.
            var salt = RandomNumberGenerator.GetHexString(saltLength, true);
            var hash = ComputeStretchedHash(str, salt, algorithm);
            // The insert point depends on the input length, so str must be no longer than the
            // hash, which is 64 hex characters for SHA256. With SHA256, an 8-character str and a
            // 32-character salt, the salt goes in at 56 and the result has 96 characters.
            return hash.Insert(hash.Length - str.Length, salt);
        }

        /// <summary>
        /// PBKDF2 of str with the salt, giving as many bytes as the algorithm's hash, in lowercase hex. MD5, which
        /// PBKDF2 does not take, derives with SHA256.
        /// </summary>
        private static string ComputeStretchedHash(string str, string salt, HashAlgorithms algorithm)
        {
            HashAlgorithmName name = algorithm == HashAlgorithms.MD5 ? HashAlgorithmName.SHA256 : new HashAlgorithmName(algorithm.ToString());
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(StringUtils.StringToBytes(str), StringUtils.StringToBytes(salt), 600000, name, ComputeHash(new byte[0], algorithm).Length);
            return StringUtils.BytesToHexString(hash).ToLower();
        }

        /// <summary>
        /// Verify a string (typically a password, but anything can be done) was hashed with the specified hash.
        /// 
        /// Will fail if the length isn't the same as the previous string - which isn't an issue for passwords
        /// but could be in some other cases.
        /// </summary>
        /// <param name="str">The string being verified</param>
        /// <param name="hash">The hash to verify against or the string</param>
        /// <param name="algorithm">The algorithm to use</param>
        /// <param name="saltLength">The length of the salt</param>
        /// <returns></returns>
        public static bool VerifySaltedHash(string str, string hash, HashAlgorithms algorithm = HashAlgorithms.SHA256, int saltLength = 32)
        {
            // Algorithm and saltLength must match the values used when hashing. For a 96-character
            // hash, an 8-character str and salt 32, the salt starts at 56.
            int saltPos = hash.Length - saltLength - str.Length;
            string salt = hash.Substring(saltPos, saltLength);
            hash = hash.Remove(saltPos, saltLength);            

            var newHash = ComputeStretchedHash(str, salt, algorithm);

            // The comparison is ordinal and case-sensitive. It works because ComputeStretchedHash
            // always returns lowercase.
            return string.Equals(newHash, hash);
        }

    }
}
