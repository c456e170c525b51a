/*
 * Gates sign-in behind a license for this computer, and checks or creates user profiles kept as
 * CSV text in remote storage. The license file in the shared documents folder is checked when the
 * page loads and again on each login attempt. A missing, invalid or fully expired license stops
 * the flow, and the missing and expired cases also navigate to ManageLicense. Login downloads the
 * user's profile CSV from a path that starts with the locally stored company name and verifies the
 * hash in its last row. Registration writes that profile and an empty timesheet CSV, then fills
 * the login boxes.
 */
using Amazon.S3.Model;
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System;
using Windows.UI.Popups;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;


// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace Timesheet_WinUI3
{
    public sealed partial class LoginPage : Page
    {
        public LoginPage()
        {
            // The named controls such as StatusTextBlock exist only after InitializeComponent has
            // loaded the XAML, so it has to come first.
            this.InitializeComponent();
            StatusTextBlock.Text = "Please enter your username and password to login.";
        }

        /// <summary>
        /// Returns the text before the first comma of the file's first line, or the whole line if
        /// it has no comma; a missing or empty file yields an empty string instead.
        /// </summary>
        private static string LoadEncryptedKeyFromFile(string csvFilePath)
        {
            if (!File.Exists(csvFilePath))
            {
                Console.WriteLine("Error: License key file does not exist.");
                return string.Empty;
            }
            string[] lines = File.ReadAllLines(csvFilePath);
            if (lines.Length == 0)
            {
                return string.Empty;
            }
            var firstPair = lines[0].Split(',');
            return firstPair[0]; // the encrypted key part
        }
        
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Page_Loaded shows ContentDialogs, which need the page's XamlRoot, and that is
            // available once the page is loaded, so the license check is deferred to that event.
            this.Loaded += Page_Loaded;
        }

        private void PasswordBox_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Enter submits by calling the login handler directly; its sender and event arguments
            // are never read there.
            if (e.Key == VirtualKey.Enter)
            {
                // Trigger your login button click handler
                LoginButton_Click(LoginButton, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Runs the same license gate as LoginButton_Click, but on success it only clears the
        /// credential boxes.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Combine a few strings and assign the combined assignment to filepath string
            string stemp = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            // Yields the shared documents folder plus Timesheetlicensedata, the same folder that
            // LoginButton_Click and RegisterButton_Click build for the license and company-name
            // files.
            string tsFolderPath = string.Concat(stemp + "\\Timesheetlicensedata"); // just app data folder name
            string licenseKeyFilePath = tsFolderPath + "\\sls.txt";

            // With no license file there is nothing to validate, so the user is told and sent to
            // ManageLicense, and the return skips the code for a page that is being left.
            if (!File.Exists(licenseKeyFilePath))
            {
                await ShowDialog("License Key Required", "Please activate the software license for this computer in the next page before you login. License activation should be done by your company Admin.");

                // Navigate to License page
                this.Frame.Navigate(typeof(ManageLicense));
                return;
            }

            int iDaysRemaining;
            bool isValid = CheckLicense(licenseKeyFilePath, out iDaysRemaining);
            if (!isValid)
            {
                await ShowDialog("Invalid License Key", "License key is not valid for this computer. Please contact your Admin.");
                return;
            }

            // Values from 1 to 29 show the grace dialog and then fall through; for example, 12
            // reports a 12-day grace period. Zero or less navigates to ManageLicense, and 30 or
            // more passes with no dialog.
            if ((iDaysRemaining < 30) && (iDaysRemaining > 0))
            {
                
                await ShowDialog(
                    "Expired License Key", "The software license for this computer has expired. You have a grace period of " +
                    iDaysRemaining.ToString() + " days to purchase a new license. Contact your company Admin or go to www.timesheet-licensing.example");
            }
            else if (iDaysRemaining <= 0)
            {
                await ShowDialog("Expired License Key", "The software license for this computer has expired and your 30-day grace period is over." +
                                                        " Please activate your new license in the next page before you login. License activation should be done by your company Admin.");

                // Navigate to License page
                this.Frame.Navigate(typeof(ManageLicense));
                return;
            }

            // Reached only when the license passed or is within grace, so each load that gets this
            // far starts with empty credentials.
            UsernameTextBox.Text = "";
            PasswordBox.Password = "";
        }

        // Show New User controls  // Hide login action control
        private void NewUserButton_Click(object sender, RoutedEventArgs e)
        {
            // Make visible new user group controls
            NewUsernameTextBox.Visibility = Visibility.Visible;
            // Reveals the registration inputs and hides the button that opened them; nothing in
            // this class hides them again.
            NewPasswordBox.Visibility = Visibility.Visible;
            RegisterButton.Visibility = Visibility.Visible;

            // Hide login action control
            NewUserButton.Visibility = Visibility.Collapsed;

            // Focus the username textbox so the user can type immediately
            NewUsernameTextBox.Focus(FocusState.Programmatic);
        }
        /// <summary>
        /// Validates the stored key through LicenseRecoveryHelper and then derives the days from
        /// the decrypted key whatever the result, so daysRemaining is set even for an invalid key;
        /// both callers return before using it in that case.
        /// </summary>
        private static bool CheckLicense(string licenseFilePath, out int daysRemaining)
        {
            string encryptedKey = LoadEncryptedKeyFromFile(licenseFilePath);
            string decryptedKey = String.Empty;
            bool isValid = LicenseRecoveryHelper.ValidateLicenseOwnership(encryptedKey, out decryptedKey);
            daysRemaining = LicenseKeyValidator.GetDaysRemaining(decryptedKey);
            return isValid;
        }
    
        /// <summary>
        /// Repeats the Page_Loaded license gate before every attempt, so a license that lapses
        /// while the page stays open still blocks login.
        /// </summary>
        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Get the folder path
            string stemp = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            string tsFolderPath = stemp + "\\Timesheetlicensedata";

            string licenseKeyFilePath = tsFolderPath + "\\sls.txt"; // just app data folder name

            if (!File.Exists(licenseKeyFilePath))
            {
                await ShowDialog("License Key Required", "Please activate the software license for this computer in the next page before you login. License activation should be done by your company Admin.");

                // Navigate to License page
                this.Frame.Navigate(typeof(ManageLicense));
                return;
            }

            int iDaysRemaining;
            bool isValid = CheckLicense(licenseKeyFilePath, out iDaysRemaining);
            if (!isValid)
            {
                await ShowDialog("Invalid License Key", "License key is not valid for this computer. Please contact your Admin.");
                return;
            }

            if ((iDaysRemaining < 30) && (iDaysRemaining > 0))
            {
                
                await ShowDialog(
                    "Expired License Key", "The software license for this computer has expired. You have a grace period of " +
                    iDaysRemaining.ToString() + " days to purchase a new license. Contact your company Admin or go to www.timesheet-licensing.example.");
            }
            else if (iDaysRemaining <= 0)
            {
                await ShowDialog("Expired License Key", "The software license for this computer has expired and your 30-day grace period is over." +
                                                        " Please activate your new license in the next page before you login. License activation should be done by your company Admin.");

                // Navigate to License page
                this.Frame.Navigate(typeof(ManageLicense));
                return;
            }

            

            // Only the username is trimmed; the password is checked exactly as typed, spaces
            // included.
            string username = UsernameTextBox.Text.Trim();
            string password = PasswordBox.Password;

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                StatusTextBlock.Text = "Please enter both username and password.";
                return;
            }

            B2StorageService b2Service = new B2StorageService();
            // The company-name file's content is used untrimmed as the first path segment, so
            // content X and user bob give X/.../tsl/bob.csv, the same path RegisterButton_Click
            // writes to.
            string cNameFilePath = tsFolderPath + "\\cnamez.txt";

            // Build the virtual path for B2
            string virtualPath =
                $"{GetCompanyNameLocal.CompanyNameFromFile(cNameFilePath)}/Evrazo/Timesheetdata/tsl/{username}.csv";

            string csvData;
            try
            {
                // A failed download shows the exception message and ends the attempt, while an
                // empty or whitespace-only result is treated below as an unregistered user.
                csvData = await b2Service.DownloadTextAsync(virtualPath);
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = "Error: " + ex.Message;
                return;
            }

            if (string.IsNullOrWhiteSpace(csvData))
            {
                StatusTextBlock.Text = "User profile not found. Please register.";
                return;
            }

            // Blank lines are dropped and only the last remaining line is read, which is the row
            // RegisterButton_Click appends. For a header followed by bob,<hash>,0,0,0,0,<date>,
            // the fields are bob and <hash> first.
            string[] lines = csvData.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] profileFields = lines[lines.Length -1].Split(',');
            
            // The length test comes first so that a row with fewer than two fields fails before
            // the index reads. The username must then match ignoring case, and
            // PasswordHasher.Verify must accept the typed password against the stored hash.
            if (profileFields.Length >= 2 &&
                username.Equals(profileFields[0], StringComparison.OrdinalIgnoreCase) &&
                PasswordHasher.Verify(password, profileFields[1]))
            {
                // MainPage receives the trimmed username in the casing the user typed, not the
                // casing stored in the profile.
                StatusTextBlock.Text = "Login successful!";
                // Next steps after login
                Frame.Navigate(typeof(MainPage), UsernameTextBox.Text.Trim());
            }
            else
            {
                StatusTextBlock.Text = "Invalid username or password.";
            }
            
        }
        
        /// <summary>
        /// Creates the profile CSV under tsl and an empty timesheet CSV under ts, refusing a name
        /// already present in the downloaded profile.
        /// </summary>
        private async void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            string newUsername = NewUsernameTextBox.Text.Trim();
            string newPassword = NewPasswordBox.Password;

            // Get the folder path
            string stemp = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            string tsFolderPath = stemp + "\\Timesheetlicensedata";
            string cNameFilePath = tsFolderPath + "\\cnamez.txt";

            // default values
            string paidTimeoff = "0";
            string sickTimeoff = "0";
            // InvariantCulture keeps the date's separators as slashes whatever the machine's
            // regional settings, and the defaults fill the row in the same column order as the
            // header written below.
            string Datet = DateTime.Now.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            string NewPto = "0";
            string NewSto = "0"; 

            // Simple validations
            if (string.IsNullOrEmpty(newUsername) ||
                string.IsNullOrEmpty(newPassword))
            {
                StatusTextBlock.Text = "Please complete all required information to register."; // Please complete all required information
                return;
            }

            // 1) Download or create the file
            B2StorageService b2Service = new B2StorageService();
            string cName = GetCompanyNameLocal.CompanyNameFromFile(cNameFilePath);
            string fileName = newUsername + ".csv";
            string virtualPathTsl =
                $"{cName}/Evrazo/Timesheetdata/tsl/{fileName}";
            // The profile and the timesheet files share the user's file name, in the sibling
            // folders tsl and ts.
            string virtualPathTs =
                $"{cName}/Evrazo/Timesheetdata/ts/{fileName}";

            try
            {
                // Check if user exists by trying to download
                string existingData = await b2Service.DownloadTextAsync(virtualPathTsl);
                // A missing or empty download leaves hasExistingData false, which later decides
                // whether a header is written.
                bool hasExistingData = !string.IsNullOrEmpty(existingData);
                if (hasExistingData)
                {
                    // Parse lines to see if a row has the same username
                    bool userExists = existingData.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                        .Skip(1)
                        .Select(line => line.Split(','))
                        .Any(parts => parts.Length >= 2
                                      && newUsername.Equals(parts[0], StringComparison.OrdinalIgnoreCase));
                    // The scan above skips the first line as the header and compares first fields
                    // ignoring case, as login does, so a name differing only in case counts as
                    // taken.
                    if (userExists)
                    {
                        StatusTextBlock.Text = "Name already exists. Login above or register another name.";
                        return;
                    }
                }

                // Append the new user data row
                string newRow = $"{newUsername},{PasswordHasher.Hash(newPassword)},{paidTimeoff},{sickTimeoff},{NewPto},{NewSto},{Datet}";

                // Build final CSV content
                // If existing data was empty, we create a fresh CSV with a header
                System.Text.StringBuilder csvBuilder = new System.Text.StringBuilder();
                // A new file starts with the header. Otherwise the existing text is kept after
                // trimming its ends, so the appended row follows without a blank line; for
                // example, a header, a row and a trailing newline become header, old row, new row.
                if (!hasExistingData)
                {
                    // new file => write header
                    csvBuilder.AppendLine("Username,Password,paidTimeoff,sickTimeoff,NewPto,NewSto,Datet");
                }
                else
                {
                    // If existing data is not empty, preserve it and then append the new row
                    csvBuilder.AppendLine(existingData.Trim());
                }
                // line for last entry of new emp
                csvBuilder.AppendLine(newRow);
                // The whole rebuilt text is uploaded to the profile path; an exception here jumps
                // to the catch, so the timesheet file is created only after this upload succeeds.
                await b2Service.UploadTextAsync(csvBuilder.ToString(), virtualPathTsl);
                // 2) Create ts file
                string tsHeaderRow = "TimeIn,TimeOut,TimeWorked\n";
                // The timesheet starts with only the header line, whose columns TimeIn, TimeOut
                // and TimeWorked match the CsvDataLD and CsvDataMP properties.
                await b2Service.UploadTextAsync(tsHeaderRow, virtualPathTs);


                // The new credentials are copied into the login boxes before the registration
                // boxes are cleared, because they are read straight from them, so the focused
                // LoginButton then signs in as the new user.
                StatusTextBlock.Text = "Registration successful!";

                // Fill login boxes and Focus on Login button
                UsernameTextBox.Text = NewUsernameTextBox.Text;
                PasswordBox.Password = NewPasswordBox.Password;
                NewUsernameTextBox.Text = "";
                NewPasswordBox.Password = "";
                LoginButton.Focus(FocusState.Programmatic);
            }
            catch (Exception ex)
            {
                // Download, hashing and both uploads all report here; if the timesheet upload
                // fails after the profile upload, the profile row is already stored.
                StatusTextBlock.Text = "Error: " + ex.Message;
            }
        }

        // This is for the popup Dialog
        private async Task ShowDialog(string title, string message)
        {
            // Create the dialog
            var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog()
            {
                Title = title,
                Content = message,
                CloseButtonText = "OK",
                XamlRoot = this.XamlRoot, // Set XamlRoot to the current page's XamlRoot
                Style = (Style)Resources["CustomStyleKey"] // Apply the custom AlertDialog style
            };

            // Await dialog result
            await dialog.ShowAsync();
        }
    }
}
