using System;
using System.Security.Cryptography;
using System.Text;

namespace Timesheet_WinUI3
{
    /// <summary>
    /// The password field of tsl/{user}.csv holds "PBKDF2$salt$hash" (base64, so no comma), never
    /// the password itself.
    /// </summary>
    public static class PasswordHasher
    {
        private const string Prefix = "PBKDF2$";
        private const int Iterations = 100000;

        public static string Hash(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            return Prefix + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(Derive(password, salt));
        }

        /// <summary>
        /// What a save writes: the stored hash when the password box still shows it, else the hash
        /// of what was typed.
        /// </summary>
        public static string ForStorage(string typed, string stored)
        {
            return typed == stored && stored.StartsWith(Prefix, StringComparison.Ordinal) ? stored : Hash(typed);
        }

        /// <summary>
        /// True when the password matches the stored field. A field written before passwords were
        /// hashed holds the password itself and is compared as it is.
        /// </summary>
        public static bool Verify(string password, string stored)
        {
            if (!stored.StartsWith(Prefix, StringComparison.Ordinal))
                return password == stored;

            string[] parts = stored.Split('$');
            if (parts.Length != 3)
                return false;
            try
            {
                return CryptographicOperations.FixedTimeEquals(Derive(password, Convert.FromBase64String(parts[1])), Convert.FromBase64String(parts[2]));
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static byte[] Derive(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, 32);
        }
    }
}
