/*
 * Tests license keys end to end: generation, storage in a file, decryption, ownership checks and
 * day counts. A key made by LicenseKeyGenerator for a number of days is written to a temporary
 * file and read back with ManageLicense. ValidateLicenseOwnership accepts it and gives back the
 * license text, and that text yields the days remaining. Unlock keys are built from decrypted
 * license text and checked against the license file path.
 */
using System;
using System.IO;
using Xunit;

namespace Timesheet_WinUI3.Tests
{
    /// <summary>
    /// Keys come only from the program's own generator, as the trial button makes them, and unlock
    /// keys only from GenerateUnlockKeyWithExpiration, as ManageLicense makes them.
    /// </summary>
    public class LicenseTests
    {
        /// <summary>
        /// Each call makes a fresh temporary subdirectory, so no two tests share a license file.
        /// </summary>
        private static string WriteLicenseFile(string key)
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("license").FullName, "sls.txt");
            File.WriteAllText(path, key);
            return path;
        }

        [Fact]
        public void TrialKeyInTheLicenseFileIsThisComputersWith121Days()
        {
            string path = WriteLicenseFile(LicenseKeyGenerator.GenerateEncryptedKey(121));

            Assert.True(LicenseRecoveryHelper.ValidateLicenseOwnership(ManageLicense.LoadEncryptedKeyFromFile(path), out string licenseText));
            Assert.Equal(121, LicenseKeyValidator.GetDaysRemaining(licenseText));
        }

        [Fact]
        public void KeyPastItsExpiryHasNoDaysLeft()
        {
            // A negative day count still makes a key that passes the ownership check, but its days
            // remaining are zero or fewer.
            Assert.True(LicenseRecoveryHelper.ValidateLicenseOwnership(LicenseKeyGenerator.GenerateEncryptedKey(-3), out string licenseText));
            Assert.True(LicenseKeyValidator.GetDaysRemaining(licenseText) <= 0);
        }

        [Fact]
        public void ChangedOrForeignKeyFailsTheOwnershipCheck()
        {
            string key = LicenseKeyGenerator.GenerateEncryptedKey(121);
            int middle = key.Length / 2;
            // Replaces the middle character with 'A', or with 'B' if it already is 'A', so the key
            // always differs in exactly one place.
            string changed = key.Substring(0, middle) + (key[middle] == 'A' ? 'B' : 'A') + key.Substring(middle + 1);

            foreach (string candidate in new[] { changed, "not a licence key", "QUJD", string.Empty })
            {
                Assert.False(LicenseRecoveryHelper.ValidateLicenseOwnership(candidate, out string licenseText));
                // A failed check leaves the out text empty, and empty text counts as zero days.
                Assert.Equal(string.Empty, licenseText);
                Assert.Equal(0, LicenseKeyValidator.GetDaysRemaining(licenseText));
            }
        }

        [Fact]
        public void OnlyTheLicencesOwnUnlockKeyPasses()
        {
            string path = WriteLicenseFile(LicenseKeyGenerator.GenerateEncryptedKey(121));
            string unlockKey = LicenseKeyValidator.GenerateUnlockKeyWithExpiration(
                LicenseKeyDecryption.Decrypt(ManageLicense.LoadEncryptedKeyFromFile(path)));
            string otherLicencesUnlockKey = LicenseKeyValidator.GenerateUnlockKeyWithExpiration(
                LicenseKeyDecryption.Decrypt(LicenseKeyGenerator.GenerateEncryptedKey(397)));

            // No assertion: the test passes here only if no exception is thrown.
            LicenseKeyValidator.ValidateUnlockKey(unlockKey, path);
            // An unlock key made from another license, here a 397-day one, must be refused for
            // this file.
            Assert.ThrowsAny<Exception>(() => LicenseKeyValidator.ValidateUnlockKey(otherLicencesUnlockKey, path));
            Assert.ThrowsAny<Exception>(() => LicenseKeyValidator.ValidateUnlockKey("00000-00000-00000-00000", path));
        }
    }
}
