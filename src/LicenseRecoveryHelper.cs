using System;

namespace Timesheet_WinUI3
{
    public static class LicenseRecoveryHelper
    {
        /// <summary>
        /// True, with the licence text, when the key decrypts and names this computer; false, with
        /// an empty text, otherwise.
        /// </summary>
        public static bool ValidateLicenseOwnership(string encryptedKey, out string licenseText)
        {
            licenseText = string.Empty;
            string decrypted;
            try
            {
                decrypted = LicenseKeyDecryption.Decrypt(encryptedKey);
            }
            catch (Exception)
            {
                return false;
            }
            if (decrypted.Split('|')[0] != Environment.MachineName)
            {
                return false;
            }
            licenseText = decrypted;
            return true;
        }
    }
}
