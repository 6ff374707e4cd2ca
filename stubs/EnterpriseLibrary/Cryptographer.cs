// Stand-in for Microsoft.Practices.EnterpriseLibrary.Security.Cryptography.Cryptographer
// (Enterprise Library, not served): salted hashes with the hash algorithm the instance names.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Practices.EnterpriseLibrary.Security.Cryptography
{
    /// <summary>
    /// hashInstance is used directly as an algorithm name for CryptoConfig, first as given and then
    /// with the System.Security.Cryptography prefix, and no configuration is read; Enterprise
    /// Library instead looks the name up as a hash provider instance in its configuration. A name
    /// that matches no hash algorithm makes CreateAlgorithm throw ArgumentException.
    /// </summary>
    public static class Cryptographer
    {
        private const int SaltLength = 16;

        /// <summary>
        /// Hashes the text with the algorithm named by hashInstance (e.g. "SHA1Managed") and a new
        /// random salt; the result is Base64 of salt followed by hash.
        /// </summary>
        public static string CreateHash(string hashInstance, string plaintext)
        {
            byte[] salt = new byte[SaltLength];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            return Convert.ToBase64String(Hash(hashInstance, salt, plaintext));
        }

        /// <summary>
        /// Hashes the text with the salt stored in hashedText and compares the results.
        /// </summary>
        public static bool CompareHash(string hashInstance, string plaintext, string hashedText)
        {
            byte[] stored;
            try
            {
                stored = Convert.FromBase64String(hashedText ?? "");
            }
            catch (FormatException)
            {
                return false;
            }
            if (stored.Length <= SaltLength)
            {
                return false;
            }
            byte[] salt = new byte[SaltLength];
            Array.Copy(stored, salt, SaltLength);
            byte[] computed = Hash(hashInstance, salt, plaintext);
            if (computed.Length != stored.Length)
            {
                return false;
            }
            int difference = 0;
            for (int i = 0; i < computed.Length; i++)
            {
                difference |= computed[i] ^ stored[i];
            }
            return difference == 0;
        }

        private static byte[] Hash(string hashInstance, byte[] salt, string plaintext)
        {
            using (HashAlgorithm algorithm = CreateAlgorithm(hashInstance))
            {
                byte[] text = Encoding.Unicode.GetBytes(plaintext ?? "");
                byte[] input = new byte[salt.Length + text.Length];
                Array.Copy(salt, input, salt.Length);
                Array.Copy(text, 0, input, salt.Length, text.Length);
                byte[] hash = algorithm.ComputeHash(input);
                byte[] result = new byte[salt.Length + hash.Length];
                Array.Copy(salt, result, salt.Length);
                Array.Copy(hash, 0, result, salt.Length, hash.Length);
                return result;
            }
        }

        private static HashAlgorithm CreateAlgorithm(string hashInstance)
        {
            var algorithm = (CryptoConfig.CreateFromName(hashInstance ?? "")
                ?? CryptoConfig.CreateFromName("System.Security.Cryptography." + hashInstance)) as HashAlgorithm;
            if (algorithm == null)
            {
                throw new ArgumentException("No hash algorithm is named " + hashInstance, nameof(hashInstance));
            }
            return algorithm;
        }
    }
}
