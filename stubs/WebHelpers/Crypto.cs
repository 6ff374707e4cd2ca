// Stand-in for System.Web.Helpers.Crypto (ASP.NET Web Pages, not served): PBKDF2 password hashes.
// A hash is Base64 of a zero format byte, a 16-byte salt and a 32-byte HMAC-SHA1 subkey
// (1000 iterations): 68 characters.
using System;
using System.Security.Cryptography;

namespace System.Web.Helpers
{
    public static class Crypto
    {
        private const int SaltLength = 16;
        private const int SubkeyLength = 32;
        private const int Iterations = 1000;

        public static string HashPassword(string password)
        {
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            using (var deriveBytes = new Rfc2898DeriveBytes(password, SaltLength, Iterations))
            {
                byte[] result = new byte[1 + SaltLength + SubkeyLength];
                Array.Copy(deriveBytes.Salt, 0, result, 1, SaltLength);
                Array.Copy(deriveBytes.GetBytes(SubkeyLength), 0, result, 1 + SaltLength, SubkeyLength);
                return Convert.ToBase64String(result);
            }
        }

        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            if (hashedPassword == null)
            {
                throw new ArgumentNullException(nameof(hashedPassword));
            }
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            byte[] stored;
            // Text that is not Base64 gives false in this stub. System.Web.Helpers.Crypto instead
            // lets the FormatException from Convert.FromBase64String reach the caller.
            try
            {
                stored = Convert.FromBase64String(hashedPassword);
            }
            catch (FormatException)
            {
                return false;
            }
            if (stored.Length != 1 + SaltLength + SubkeyLength || stored[0] != 0)
            {
                return false;
            }
            byte[] salt = new byte[SaltLength];
            Array.Copy(stored, 1, salt, 0, SaltLength);
            byte[] subkey;
            using (var deriveBytes = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                subkey = deriveBytes.GetBytes(SubkeyLength);
            }
            int difference = 0;
            for (int i = 0; i < SubkeyLength; i++)
            {
                difference |= subkey[i] ^ stored[1 + SaltLength + i];
            }
            return difference == 0;
        }
    }
}
