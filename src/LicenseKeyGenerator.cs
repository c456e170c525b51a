using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Timesheet_WinUI3
{
    /// <summary>
    /// Makes this computer's licence key: the licence text "machine name|expiry date" encrypted
    /// with AES-GCM, as Base64 of nonce, tag and cipher text.
    /// </summary>
    public static class LicenseKeyGenerator
    {
        internal const int NonceSize = 12;
        internal const int TagSize = 16;
        internal static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Timesheet_WinUI3 licence key"));

        /// <summary>
        /// The key expires the given number of days from today; the days include the 30-day grace.
        /// </summary>
        public static string GenerateEncryptedKey(int days)
        {
            string licenseText = Environment.MachineName + "|" + DateTime.Today.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            byte[] plain = Encoding.UTF8.GetBytes(licenseText);
            byte[] data = new byte[NonceSize + TagSize + plain.Length];
            RandomNumberGenerator.Fill(data.AsSpan(0, NonceSize));
            using var aes = new AesGcm(Key, TagSize);
            aes.Encrypt(data.AsSpan(0, NonceSize), plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
            return Convert.ToBase64String(data);
        }
    }
}
