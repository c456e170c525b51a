using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Timesheet_WinUI3
{
    public static class LicenseKeyValidator
    {
        private static readonly byte[] UnlockSecret = SHA256.HashData(Encoding.UTF8.GetBytes("Timesheet_WinUI3 unlock key"));

        /// <summary>
        /// Days from today to the licence's expiry, the 30-day grace included; 0 for an empty or
        /// unreadable licence text.
        /// </summary>
        public static int GetDaysRemaining(string licenseText)
        {
            string[] parts = (licenseText ?? string.Empty).Split('|');
            if (parts.Length < 2 ||
                !DateTime.TryParseExact(parts[1], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime expiry))
            {
                return 0;
            }
            return (expiry.Date - DateTime.Today).Days;
        }

        /// <summary>
        /// The unlock key for one licence text, and so for its computer and expiry: the first 20 hex
        /// digits of its HMAC-SHA256, in groups of five.
        /// </summary>
        public static string GenerateUnlockKeyWithExpiration(string licenseText)
        {
            string hex = Convert.ToHexString(HMACSHA256.HashData(UnlockSecret, Encoding.UTF8.GetBytes(licenseText)));
            return string.Join("-", hex.Substring(0, 5), hex.Substring(5, 5), hex.Substring(10, 5), hex.Substring(15, 5));
        }

        /// <summary>
        /// Throws unless unlockKey is the unlock key of the licence key in the licence file.
        /// </summary>
        public static void ValidateUnlockKey(string unlockKey, string licenseFilePath)
        {
            string licenseText = LicenseKeyDecryption.Decrypt(ManageLicense.LoadEncryptedKeyFromFile(licenseFilePath));
            if (unlockKey != GenerateUnlockKeyWithExpiration(licenseText))
            {
                throw new UnauthorizedAccessException("Invalid unlock key.");
            }
        }
    }
}
