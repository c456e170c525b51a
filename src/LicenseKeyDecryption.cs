using System;
using System.Security.Cryptography;
using System.Text;

namespace Timesheet_WinUI3
{
    public static class LicenseKeyDecryption
    {
        /// <summary>
        /// The licence text of a key made by LicenseKeyGenerator. Anything else, including a key
        /// changed by one character, throws.
        /// </summary>
        public static string Decrypt(string encryptedKey)
        {
            byte[] data = Convert.FromBase64String(encryptedKey);
            int headerSize = LicenseKeyGenerator.NonceSize + LicenseKeyGenerator.TagSize;
            if (data.Length <= headerSize)
            {
                throw new CryptographicException("Not a licence key.");
            }
            byte[] plain = new byte[data.Length - headerSize];
            using var aes = new AesGcm(LicenseKeyGenerator.Key, LicenseKeyGenerator.TagSize);
            aes.Decrypt(data.AsSpan(0, LicenseKeyGenerator.NonceSize), data.AsSpan(headerSize),
                data.AsSpan(LicenseKeyGenerator.NonceSize, LicenseKeyGenerator.TagSize), plain);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
