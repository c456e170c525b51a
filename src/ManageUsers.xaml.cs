/*
 * Lets an administrator pick a user by name and open one of three management pages for that user.
 * Each of the three button handlers runs the same check. It reads the company name from a local
 * file and downloads that user's CSV from storage under a company-prefixed path. It accepts the
 * name only if the file's last non-empty line begins with it. On success the handler navigates to
 * its own page, passing the trimmed username along; otherwise the status text reports why.
 */
using System;
using System.Net.Http;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.System;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Windows.Graphics;
using Windows.Storage;
using System.Text.Json;

namespace Timesheet_WinUI3
{
    public sealed partial class ManageUsers : Page
    {
        public ManageUsers()
        {
            InitializeComponent();
            StatusTextBlock.Text = "Please enter the name of the user you wish to manage.";
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Focus is set in Loaded rather than here because the text box can only take focus
            // once the page is in the live visual tree.
            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus the TextBox after the page is loaded
            UsernameTextBox.Focus(FocusState.Programmatic);
        }
        /// <summary>
        /// Checks the entered name against the user's stored CSV and, if it matches, opens
        /// ManagePayroll for that user.
        /// </summary>
        private async void ManagePayrollButton_Click(object sender, RoutedEventArgs e)
        {
            // Trimming means " bob " and "bob" build the same storage path and compare equal
            // below.
            var username = UsernameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(username))
            {
                StatusTextBlock.Text = "Please enter the name of the user you wish to manage.";
                return;
            }

            // The company name prefixes the storage path, so users are looked up per company; the
            // file sits in the shared Documents folder common to all Windows accounts.
            var companyname = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) +
            "\\Timesheetlicensedata" + "\\cnamez.txt");

            // For company C and user bob this builds C/Evrazo/Timesheetdata/tsl/bob.csv.
            string url = $"{companyname}/Evrazo/Timesheetdata/tsl/{username}.csv";

            var b2Service = new B2StorageService();
            string csvContent = await b2Service.DownloadTextAsync(url);

            // Empty or whitespace-only content counts as a missing profile; past this check at
            // least one non-empty line survives the split below, so indexing the last line stays
            // in range.
            if (string.IsNullOrWhiteSpace(csvContent))
            {
                StatusTextBlock.Text = "User profile not found.";
                return;
            }

            var lines = csvContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Only the last line is checked: with content "bob,8\nbob,7.5" the columns are
            // ["bob","7.5"], and input "BOB" matches because the comparison ignores case.
            var columns = lines[lines.Length - 1].Split(',');

            // At least two columns are required, so a last line holding only the name is rejected.
            if (columns.Length >= 2 && username.Equals(columns[0], System.StringComparison.OrdinalIgnoreCase))
            {
                StatusTextBlock.Text = "Login successful!";
                // The username becomes the navigation parameter for the target page to read.
                Frame.Navigate(typeof(ManagePayroll), username);
            }
            else
            {
                StatusTextBlock.Text = "Invalid username.";
            }
        }


        /// <summary>
        /// Same lookup and last-line check as the payroll handler, but success opens LoginAdmin
        /// instead.
        /// </summary>
        private async void ManageTimeOffButton_Click(object sender, RoutedEventArgs e)
        {
            var username = UsernameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(username))
            {
                StatusTextBlock.Text = "Please enter the name of the user you wish to manage.";
               
                return;
            }

            var companyname = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) +
            "\\Timesheetlicensedata" + "\\cnamez.txt");

            string url = $"{companyname}/Evrazo/Timesheetdata/tsl/{username}.csv";

            var b2Service = new B2StorageService();
            string csvContent = await b2Service.DownloadTextAsync(url);

            if (string.IsNullOrWhiteSpace(csvContent))
            {
                StatusTextBlock.Text = "User profile not found.";
                
                return;
            }

            var lines = csvContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            var columns = lines[lines.Length - 1].Split(',');

            if (columns.Length >= 2 && username.Equals(columns[0], System.StringComparison.OrdinalIgnoreCase))
            {
                StatusTextBlock.Text = "Login successful!";
                Frame.Navigate(typeof(LoginAdmin), username);
            }
            else
            {
                StatusTextBlock.Text = "Invalid username.";
            }
        }

        /// <summary>
        /// Same lookup and check again; success opens EditClockInOut for the user.
        /// </summary>
        private async void EditClockButton_Click(object sender, RoutedEventArgs e)
        {
            var username = UsernameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(username))
            {
                StatusTextBlock.Text = "Please enter the name of the user you wish to manage.";
               
                return;
            }

            var companyname = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) +
            "\\Timesheetlicensedata" + "\\cnamez.txt");

            string url = $"{companyname}/Evrazo/Timesheetdata/tsl/{username}.csv";

            var b2Service = new B2StorageService();
            string csvContent = await b2Service.DownloadTextAsync(url);

            if (string.IsNullOrWhiteSpace(csvContent))
            {
                StatusTextBlock.Text = "User profile not found.";
                return;
            }

            var lines = csvContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            var columns = lines[lines.Length - 1].Split(',');

            if (columns.Length >= 2 && username.Equals(columns[0], System.StringComparison.OrdinalIgnoreCase))
            {
                StatusTextBlock.Text = "Login successful!";
                Frame.Navigate(typeof(EditClockInOut), username);
            }
            else
            {
                StatusTextBlock.Text = "Invalid username.";
            }
        }

    }
}
