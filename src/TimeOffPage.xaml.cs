/*
 * Shows one employee's time-off balances and history, which are read from a per-employee CSV in
 * remote storage, and lets the user "Admin" append a new balance row. On navigation the page reads
 * a company name from a local text file and uses it as the root of every storage path. It loads
 * the newest CSV row into the edit boxes, loads all dated rows into the list, then fetches a
 * company-info CSV for the header. Saving downloads the CSV again, copies its last row with edited
 * columns, appends that copy, uploads the whole file and reloads both views. The remaining
 * handlers navigate to other pages, passing the employee name along, or open external resources
 * through the shell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Timesheet_WinUI3
{
    public sealed partial class TimeOffPage : Page
    {
        public ObservableCollection<UserProfile> UserProfiles { get; } = new ObservableCollection<UserProfile>();

        /// <summary>
        /// AllRecords: Stores all records loaded from the employee's time-off file
        /// </summary>
        private List<UserProfile> AllRecords = new List<UserProfile>();

        /// <summary>
        /// Records shown in the list
        /// </summary>
        private ObservableCollection<UserProfile> todaysRecordsObservable = new ObservableCollection<UserProfile>();

        public ObservableCollection<UserProfile> Items { get; set; } = new ObservableCollection<UserProfile>();

        public TimeOffPage()
        {
            this.InitializeComponent();
        }

        private void HomeMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            // The employee name travels as the navigation parameter, so each target page receives
            // the current user the same way this page does in OnNavigatedTo.
            Frame.Navigate(typeof(MainPage), EmployeeName.Text);
        }

        private void Timesheet_ButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(Payroll), EmployeeName.Text);
        }

        private void ExitMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            Microsoft.UI.Xaml.Application.Current.Exit();
        }

        private void RequestSTOMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(SickTimePage), EmployeeName.Text);
        }

        private void RequestPTOMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(ViewPage), EmployeeName.Text);
        }

        private void About_ButtonClick(object sender, RoutedEventArgs e)
        {
                var helpUrl = "https://www.torralin.com/help";
                // UseShellExecute lets the operating system pick its default handler for the link,
                // which here is normally the browser.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(helpUrl)
                {
                    UseShellExecute = true
                });
     
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // The company name read from the local license folder prefixes every storage path on
            // this page, so all lookups depend on that file.
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
            string licenseFolder = Path.Combine(folder, "Timesheetlicensedata");
            string cnameFile = Path.Combine(licenseFolder, "cnamez.txt");

            string companyName = GetCompanyNameLocal.CompanyNameFromFile(cnameFile);

            // This must come before the loads below, because both build their CSV path from
            // EmployeeName.Text.
            EmployeeName.Text = e.Parameter.ToString();
            await LoadUserProfiles();

            // LoadTodaysRecords is async void and is not awaited, so it returns at its first await
            // and the company-info download below starts without waiting for the list to fill.
            LoadTodaysRecords();

            // Get Company Name
            var storage = new B2StorageService();
            string virtualPath = companyName + "/Evrazo/Timesheetdata/ci/ci.csv";


            string? csvContent = await storage.DownloadTextAsync(virtualPath);
            // A missing download (null) shows "Company not found" instead of parsing.
            CompanyName.Text = csvContent != null ? GetCompanyName.CompanyNameFromContent(csvContent) : "Company not found";
        }

        /// <summary>
        /// Despite its name it fills the list with every data row that parses, not only rows dated
        /// today, and it replaces AllRecords and the list's contents on each call.
        /// </summary>
        public async void LoadTodaysRecords()
        {
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
            string licenseFolder = Path.Combine(folder, "Timesheetlicensedata");
            string cnameFile = Path.Combine(licenseFolder, "cnamez.txt");

            string companyName = GetCompanyNameLocal.CompanyNameFromFile(cnameFile);


            var storage = new B2StorageService();
            // The same path is built in LoadUserProfiles and SaveChanges: one CSV per employee,
            // named after EmployeeName.Text.
            string virtualPath = companyName + "/Evrazo/Timesheetdata/tsl/" + EmployeeName.Text + ".csv";
            string? csv = await storage.DownloadTextAsync(virtualPath);
            if (string.IsNullOrWhiteSpace(csv))
                return;

            // Blank lines are dropped, and both CRLF and LF endings are accepted, matching the
            // Environment.NewLine joins written by SaveChanges.
            var lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            AllRecords.Clear();

            // Skip header row
            foreach (var line in lines.Skip(1))
            {
                // Fields are split on every comma with no quote handling, so the column indexes
                // below assume that no field contains a comma.
                var columns = line.Split(',');

                // Rows with fewer than seven columns, or with a column 6 that does not parse as
                // M/d/yyyy, are skipped silently.
                if (columns.Length >= 7 &&
                    DateTime.TryParseExact(columns[6], "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate))
                {
                    // A number that fails to parse leaves the value at 0 rather than dropping the
                    // row.
                    double.TryParse(columns[4], NumberStyles.Float, CultureInfo.InvariantCulture, out double newPto);
                    double.TryParse(columns[5], NumberStyles.Float, CultureInfo.InvariantCulture, out double newSto);
                    double.TryParse(columns[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double paidTimeoff);
                    double.TryParse(columns[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double sickTimeoff);

                    AllRecords.Add(new UserProfile()
                    {
                        NewPto = newPto,
                        NewSto = newSto,
                        PaidTimeoff = paidTimeoff,
                        SickTimeoff = sickTimeoff,
                        Datet = parsedDate.ToString("M/d/yyyy")
                    });
                }

            }

            // Clear and repopulate the ObservableCollection
            todaysRecordsObservable.Clear();
            foreach (var item in AllRecords)
                todaysRecordsObservable.Add(item);

            // Re-setting ItemsSource on every call is harmless, since it is always the same
            // collection.
            lview.ItemsSource = todaysRecordsObservable;
        }

        /// <summary>
        /// Fills the edit boxes from the newest row: column 2 paid time off, column 3 sick time off
        /// and column 1 the stored password field.
        /// </summary>
        private async Task LoadUserProfiles()
        {
            // Use the file path
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
            string licenseFolder = Path.Combine(folder, "Timesheetlicensedata");
            string cnameFile = Path.Combine(licenseFolder, "cnamez.txt");

            string companyName = GetCompanyNameLocal.CompanyNameFromFile(cnameFile);


            var storage = new B2StorageService();
            string virtualPath = companyName + "/Evrazo/Timesheetdata/tsl/" + EmployeeName.Text + ".csv";
            string? csv = await storage.DownloadTextAsync(virtualPath);
            if (string.IsNullOrWhiteSpace(csv))
                return;

            var rows = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Skip the header row if there are multiple rows
            if (rows.Length > 1)
            {
                // Get the *last* row
                var values = rows[rows.Length - 1].Split(',');

                if (values.Length >= 4)
                {
                    PaidTimeOffTextBox.Text = values[2];
                    SickTimeOffTextBox.Text = values[3];
                    PasswordBox.Text = values[1];
                }
            }
        }
        /// <summary>
        /// Returns false without uploading when the file is empty or its last row has fewer than
        /// seven columns, and any exception from storage reaches the caller.
        /// </summary>
        private async Task<bool> SaveChanges()
        {

            // Use the file path
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
            string licenseFolder = Path.Combine(folder, "Timesheetlicensedata");
            string cnameFile = Path.Combine(licenseFolder, "cnamez.txt");

            var storage = new B2StorageService();
            string companyName = GetCompanyNameLocal.CompanyNameFromFile(cnameFile);
            string virtualPath = companyName + "/Evrazo/Timesheetdata/tsl/" + EmployeeName.Text + ".csv";


            string? csv = await storage.DownloadTextAsync(virtualPath);
            if (string.IsNullOrWhiteSpace(csv))
                return false;

            var rows = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (rows.Count == 0)
                return false;

            // The last row is treated as the current state, and the new row is built from a copy
            // of it so that column 0 and any extra columns carry over.
            var lastRow = rows[rows.Count - 1].Split(',');


            if (lastRow.Length < 7)
                return false;

            lastRow[2] = PaidTimeOffTextBox.Text;
            lastRow[3] = SickTimeOffTextBox.Text;
            // Column 1 becomes whatever PasswordHasher.ForStorage returns for the text box value
            // and the previous stored value.
            lastRow[1] = PasswordHasher.ForStorage(PasswordBox.Text, lastRow[1]);
            // The new-PTO and new-STO columns are reset to 0 on each saved row. For example, boxes
            // of 32 and 16 produce a row with 32,16,0,0 in columns 2 to 5 and today's date in
            // column 6.
            lastRow[4] = "0";
            lastRow[5] = "0";
            lastRow[6] = DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture);

            string updatedLastRow = string.Join(",", lastRow);
            // The row is appended, not replaced, so the file keeps a full history, and
            // LoadUserProfiles picks up the appended row because it reads the last line.
            rows.Add(updatedLastRow);

            // The trailing newline makes the next append start on its own line.
            string updatedCsv = string.Join(Environment.NewLine, rows) + Environment.NewLine;

            await storage.UploadTextAsync(updatedCsv, virtualPath);

            // The views are reloaded from storage rather than from local state, so they show the
            // state after upload.
            await LoadUserProfiles();
            LoadTodaysRecords();
            return true;
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the exact, case-sensitive name "Admin" may save.
            if (EmployeeName.Text == "Admin")
            { 
                bool saved;
                // Any exception during save is reported as a plain failure instead of escaping
                // this async void handler.
                try { saved = await SaveChanges(); } catch (Exception) { saved = false; }

                // The dialog task is discarded, so the handler finishes without waiting for the
                // user to close it.
                _ = ShowDialog(saved ? "Success" : "Error", saved ? "Saved Successfully." : "The changes could not be saved. Please try again.");
            }
            else
            {
                _ = ShowDialog("Access Denied", "Only Admin can save changes.");
            }

            
        }

        private async Task ShowDialog(string title, string message)
        {
            var dialog = new ContentDialog
            {
                Title = title,
                Content = message,
                CloseButtonText = "OK",
                XamlRoot = this.XamlRoot
            };
            await dialog.ShowAsync();

        }

        private void LButton_Click(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(ViewLicenses), EmployeeName.Text);
        }

        

        private void AttendanceButton_Click(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(AttendanceReport), EmployeeName.Text);
        }

        private void RenLicButton_Click(object sender, RoutedEventArgs e)
        {
            // Same exact-name check as saving, but here a failed check only shows a dialog and
            // navigation is skipped.
            if (EmployeeName.Text == "Admin")
            {
                Frame.Navigate(typeof(ManageLicense), EmployeeName.Text);
            }
            else
            {
                 _ = ShowDialog("Access Denied", "Only Admin can renew computer licenses.");
            }
        }

        private void CInfoButton_Click(object sender, RoutedEventArgs e)
        {
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
            string path = Path.Combine(folder, "Timesheetlicensedata", "companyInfo.pdf");

            // Convert to proper file URI
            string pdfUri = new System.Uri(path).AbsoluteUri;

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = pdfUri,
                UseShellExecute = true
            });
        }

        private void AdminButton_Click(object sender, RoutedEventArgs e)
        {
            if (EmployeeName.Text == "Admin")
            {
                // Unlike the other navigations, no parameter is passed here.
                Frame.Navigate(typeof(ManageUsers));
            }
            else
            {
                _ = ShowDialog("Access Denied", "You do not have acces to this resource.");
            }
        }

        private void ShowPassword_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles the password box between collapsed and visible and sets its own
            // label to match the next action.
            if (PasswordBox.Visibility == Visibility.Collapsed)
            {
                PasswordBox.Visibility = Visibility.Visible;
                ShowPassword.Content = "Hide Password";
            }
            else
            {
                PasswordBox.Visibility = Visibility.Collapsed;
                ShowPassword.Content = "Edit Password";
            }
        }
    }
}
