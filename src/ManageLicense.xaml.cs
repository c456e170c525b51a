/*
 * Code-behind for a licensing page that either starts a free trial or re-activates an existing
 * license from a license key and unlock key the user types in. The radio-button handler chooses
 * which inputs are shown, and the consent checkbox turns the save button on or off.
 * SaveButton_Click first downloads ci.csv from cloud storage under a company-specific path, then
 * runs the branch for whichever radio button is checked. Each branch writes key files to the
 * Documents and Desktop folders, uploads records to cloud storage, sends an email, shows a dialog
 * and navigates to LicenseActivated. The two small record classes at the end are not used by the
 * page.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Timesheet_WinUI3
{
    public sealed partial class ManageLicense
    {
        /// <summary>
        /// The save button starts disabled and is only enabled by ConsentCheckBox_Checked, so no
        /// activation can run before the user agrees.
        /// </summary>
        public ManageLicense()
        {
            InitializeComponent();
            saveButton.IsEnabled = false;
        }


        /// <summary>
        /// Shared by both radio buttons and tells them apart by their Tag strings "new" and "old".
        /// Each Tag must be set, or ToString throws a NullReferenceException.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {

            if (sender is RadioButton radioButton)
            {
                // Trial mode hides lbGrid, lbxGrid, ubGrid and ubxGrid, because a trial needs no
                // entered keys.
                if (radioButton.Tag.ToString() == "new"){ 
                StatusMsg.Text = "Click - I agree - to display the - Start Free trial - button, then click the button to activate a new 3-month trial license";
                saveButton.Visibility = Visibility.Visible;
                saveButton.Content = "Start Free trial";
                lbGrid.Visibility = Visibility.Collapsed;
                lbxGrid.Visibility = Visibility.Collapsed;
                ubGrid.Visibility = Visibility.Collapsed;
                ubxGrid.Visibility = Visibility.Collapsed;
                }

                // Activation mode shows the four grids again so licenseBox and unlockBox can be
                // filled in.
                if (radioButton.Tag.ToString() == "old")
                {
                    StatusMsg.Text = "Enter your License and Unlock-Key information, click - I agree - to display the - Activate - button, then click the button to activate.";
                    lbGrid.Visibility = Visibility.Visible;
                    lbxGrid.Visibility = Visibility.Visible;
                    ubGrid.Visibility = Visibility.Visible;
                    ubxGrid.Visibility = Visibility.Visible;
                    saveButton.Visibility = Visibility.Visible;
                    saveButton.Content = "Activate";

                }
            }


        }
        /// <summary>
        /// Returns the first comma-separated field of the first line, so a file holding "abc,def"
        /// gives "abc". A missing file makes File.ReadAllLines throw, and the callers' catch blocks
        /// handle that.
        /// </summary>
        public static string LoadEncryptedKeyFromFile(string keyFile)
        {

            string[] fileLines = File.ReadAllLines(keyFile);
            if (fileLines.Length == 0)
            {
                return string.Empty; // Return empty if file is empty
            }

            string[] values = fileLines[0].Split(','); // Assuming the encrypted key is on the first line
            string encryptedKeyValue = values[0]; // Extract the encrypted key value
            return encryptedKeyValue;
        }
        /// <summary>
        /// Both branches need ciContent, so the download happens before either branch runs. The
        /// button is disabled first so a second click cannot start another run while the awaits are
        /// pending.
        /// </summary>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {

            saveButton.IsEnabled = false;
            ZipProgress.Visibility = Visibility.Visible;
            ZipProgress.IsActive = true;
            // Define the target folder (Documents) and file paths
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The local folder is built by string concatenation with a backslash, while the file
            // paths inside it use Path.Combine.
            string multifoldr = appDataFolder + @"\" + "Timesheetlicensedata";
            string sdFolderPath = appDataFolder + @"\" + "System Data";
            string licenseFilePath = Path.Combine(multifoldr, "sls.txt");
            string cnFn = Path.Combine(multifoldr, "cnamez.txt");
            string sdFilePath = Path.Combine(sdFolderPath, "Sysdata.ocp");
            // The company name becomes the first segment of the cloud paths. For example, "Acme"
            // gives "Acme/Evrazo/Timesheetdata/ci/ci.csv".
            string companyName = GetCompanyNameLocal.CompanyNameFromFile(cnFn);
            string desktopFilePath = Path.Combine(desktopFolder, "TimesheetLicense.txt");
            string machineName = Environment.MachineName;
            // Forward slashes are used because these are object names in cloud storage, not
            // Windows paths.
            string basePath = companyName + "/Evrazo/Timesheetdata/ci";
            string ciPath = basePath + "/ci.csv";
            string cnVirtualPath = basePath + "/cn.csv";
            string unVirtualPath = basePath + "/un.csv";
            B2StorageService b2 = new B2StorageService();
            string ciContent = await b2.DownloadTextAsync(ciPath);
            // A null download is treated as failure, and the handler returns after the dialog
            // without checking either radio button.
            if (ciContent == null)
            {
                await ShowDialog("Error", "Could not download ci.csv from cloud storage.");
                return;
            }
            string key = "";

            if (newL.IsChecked == true)
            {
                // Either marker is enough to refuse a second trial. The trial branch writes both
                // files below, so the check blocks any later run on this machine.
                if (File.Exists(licenseFilePath) || File.Exists(sdFilePath))
                {
                    ZipProgress.IsActive = false;
                    ZipProgress.Visibility = Visibility.Collapsed;
                    await ShowDialog("Option not available", "You already obtained a license for this device. This option is no longer available");
                    return;
                }
                try
                {

                    // LicenseKeyGenerator takes a number, and the renewal branch passes a day
                    // count to it.
                    key = LicenseKeyGenerator.GenerateEncryptedKey(121);

                    // Uploads the machine name to cn.csv under the company path.
                    await b2.UploadTextAsync(machineName, cnVirtualPath);

                    // Create the required directories

                    Directory.CreateDirectory(sdFolderPath);

                    //write the key to Documents
                    File.WriteAllText(licenseFilePath, key);


                    //write the key to Desktop
                    File.WriteAllText(desktopFilePath, "License key for " + machineName + " = " + key);

                    // The sysdata file is written only so the existence check above finds it
                    // later.
                    File.WriteAllText(sdFilePath, "System data: lbmioawdutxxhg");

                    // The key is read back from the file just written instead of using the
                    // variable. The decrypted value feeds both the unlock key and the upload.
                    var decryptedKey = LicenseKeyDecryption.Decrypt(LoadEncryptedKeyFromFile(licenseFilePath));
                    var unlockKey = LicenseKeyValidator.GenerateUnlockKeyWithExpiration(decryptedKey);

                    // The summary built next is the last non-empty line of ci.csv after the
                    // header. "h\nrowA\nrowB\n" gives "rowB", and a file holding only the header
                    // gives "".
                    await b2.UploadTextAsync($"Unlock----{unlockKey}    Decrypt---{decryptedKey} for computer---{machineName}", unVirtualPath);

                    // Send Email

                    string summary = ciContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                        .Skip(1)
                        .LastOrDefault()?.Trim() ?? "";

                    //send email
                    await Sendmail.SendEmailAsync("licensing@vendor.example",
                             machineName,
                             key + "----- Business information is ------- " + summary + "   Key is --  " + unlockKey);

                    ZipProgress.IsActive = false;
                    ZipProgress.Visibility = Visibility.Collapsed;

                    // Redirect User
                    await ShowDialog("Success - Free trial activated", "The software license for this computer is successfully saved on your Desktop as TimesheetLicense.txt. You may move this file to a secure location of your choice as you will need it to renew your license when the current license expires.");
                   // Passes the new key to LicenseActivated as the navigation parameter.
                   Frame.Navigate(typeof(LicenseActivated), key.ToString());

                }
                catch (Exception ex)
                {
                    // Any failure in the trial steps stops the spinner and reports ex.Message.
                    // Files or uploads written before the failure are not undone.
                    ZipProgress.IsActive = false;
                    ZipProgress.Visibility = Visibility.Collapsed;
                    await ShowDialog("Error", "An error occurred: " + ex.Message);
                }
            }


            //Second option
            //****************************************

            if (oldL.IsChecked == true)
            {
                try
                {
                    // If either box is empty, the handler returns with no message.
                    if (string.IsNullOrEmpty(licenseBox.Text) ||
                        string.IsNullOrEmpty(unlockBox.Text))
                    {

                        // The button and spinner are left as SaveButton_Click set them at its
                        // start.
                        return;

                    }
                    else
                    {
                        //Write the key to Documents

                        File.WriteAllText(licenseFilePath, licenseBox.Text);
                        // The entered license is written to disk first because
                        // LoadEncryptedKeyFromFile and ValidateUnlockKey both read it from
                        // licenseFilePath rather than from the text box.
                        var decryptedKey = LicenseKeyDecryption.Decrypt(LoadEncryptedKeyFromFile(licenseFilePath));
                        var unlockKey = LicenseKeyValidator.GenerateUnlockKeyWithExpiration(decryptedKey);
                        // Computed before validation, and used below to decide the lifetime of the
                        // replacement key.
                        var daysRemaining = LicenseKeyValidator.GetDaysRemaining(decryptedKey);

                        try //validating unlock key
                        {
                            // Any exception from ValidateUnlockKey is treated as an invalid unlock
                            // key.
                            LicenseKeyValidator.ValidateUnlockKey(unlockBox.Text, licenseFilePath);
                        }
                        catch (Exception)
                        {//not valid unlock key
                            ZipProgress.IsActive = false;
                            ZipProgress.Visibility = Visibility.Collapsed;

                            await ShowDialog("Error validating unlock key", "Invalid unlock key. Please check and try again.");
                            return;
                        }


                        // If more than 30 days remain, the remaining count is kept; for example,
                        // 45 remaining gives a key built from 45. A count of 30 or fewer, such as
                        // 20, gives a key built from 397.
                        if (daysRemaining > 30)

                            key = LicenseKeyGenerator.GenerateEncryptedKey(daysRemaining); //new key has same number of days as previous license

                        else key = LicenseKeyGenerator.GenerateEncryptedKey(397); // new license with expiration
                        // The replacement key overwrites the entered license in Documents. The
                        // Desktop copy gets the bare key, without the "License key for" prefix
                        // used in the trial branch.
                        File.WriteAllText(licenseFilePath, key);

                        // write the new key to Desktop
                        File.WriteAllText(desktopFilePath, key);

                        await b2.UploadTextAsync(machineName, cnVirtualPath);

                        // Unlike the trial branch, this upload does not include the machine name.
                        await b2.UploadTextAsync("Unlock----" + unlockKey + "    Decrypt---" + decryptedKey, unVirtualPath);

                        // Send Email
                        string summary = ciContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                            .Skip(1)
                            .LastOrDefault()?.Trim() ?? "";

                        //send email
                            await Sendmail.SendEmailAsync("licensing@vendor.example", 
                             machineName,
                             key + "----- Business information is ------- " + summary + "   Key is --  " + unlockKey);

                        ZipProgress.IsActive = false;
                        ZipProgress.Visibility = Visibility.Collapsed;

                        // Redirect User to activation page

                        await ShowDialog("Success", "The software license for this computer is successfully saved on your Desktop as TimesheetLicense.txt. You may move this file to a secure location of your choice as you will need it to renew your license when the current license expires.");
                        Frame.Navigate(typeof(LicenseActivated), key.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures from file writes, decryption, uploads or email. The inner
                    // unlock-key check has its own message.
                    ZipProgress.IsActive = false;
                    ZipProgress.Visibility = Visibility.Collapsed;
                    await ShowDialog("Error", "An error occurred: " + ex.Message);
                }
            }


        }




        /// <summary>
        /// This handler and the next one keep the save button's enabled state in step with the
        /// consent checkbox.
        /// </summary>
        private void ConsentCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            saveButton.IsEnabled = true;
        }

        private void ConsentCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            saveButton.IsEnabled = false;
        }


        /// <summary>
        /// XamlRoot must be set for a ContentDialog in WinUI 3. The callers await this method, so
        /// dialogs open one at a time, and navigation happens only after OK is pressed.
        /// </summary>
        private async Task ShowDialog(string title, string message)
        {
            // Define the ContentDialog
            ContentDialog dialog = new ContentDialog
            {
                Title = title,
                Content = message,
                CloseButtonText = "OK",
                XamlRoot = this.XamlRoot,  // Ensure that XamlRoot is set (important for WinUI3)
                Style = (Microsoft.UI.Xaml.Style)this.Resources["CustomStyleKey"]
            };
            // Show the dialog
            await dialog.ShowAsync();

        }



    }
    /// <summary>
    /// Holds one clock-in record; TimeOut is nullable for a record that has no clock-out.
    /// </summary>
    public class CsvRecordMPR
    {
        public DateTime TimeIn { get; set; }
        public DateTime? TimeOut { get; set; }
        /// <summary>
        /// Declared required, so any object initializer that creates this type must set it.
        /// </summary>
        public required double TimeWorked { get; set; }
    }
    /// <summary>
    /// Holds time-off values for a single date.
    /// </summary>
    public class CsvTimeOffMPR
    {
        public double NewPto { get; set; }
        public double NewSto { get; set; }
        public DateTime Datet { get; set; }
    }


}
