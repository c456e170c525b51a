/*
 * Shows an employee's sick time-off balance and records sick-time withdrawals in a CSV fetched
 * through B2StorageService at "<company>/Evrazo/Timesheetdata/tsl/<employee>.csv". The company
 * prefix comes from a local file under the common documents folder. OnNavigatedTo takes the
 * employee name from the navigation parameter, reloads the balance and fills in the company
 * display name from ci.csv. Save downloads the CSV again, checks the request against the balance
 * in the last row, appends a new row, uploads the whole text and then refreshes the balance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;

namespace Timesheet_WinUI3
{
    public class CsvDataST
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;

        public string PaidTimeOff { get; set; } = string.Empty;
        public string SickTimeOff { get; set; } = string.Empty;
        public string NewPto { get; set; } = string.Empty;
        public string NewSto { get; set; } = string.Empty;
    }



    public sealed partial class SickTimePage : Page
    {
        private List<CsvDataST> AllRecords = new List<CsvDataST>();
        public ObservableCollection<CsvDataST> todaysRecordsObservable { get; } = new ObservableCollection<CsvDataST>();
        private int lastSavedRowIndex = -1;

        public SickTimePage()
        {
            this.InitializeComponent();
            // The "f" format gives the long date and short time in the current culture.
            DateTimeNow.Text = DateTime.Now.ToString("f");
            // This call runs with EmployeeName's initial text; OnNavigatedTo calls it again once
            // the real name is set.
            LoadCsvST();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and the displayed balance updates
        /// only after the download finishes. The balance shown is the fourth field of the last
        /// non-empty line.
        /// </summary>
        public async void LoadCsvST()
        {
            var b2Service = new B2StorageService();
            var companyName = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\Timesheetlicensedata" + @"\cnamez.txt");

            string virtualPath = companyName + "/Evrazo/Timesheetdata/tsl/" + EmployeeName.Text + ".csv";
            string csvContent = await b2Service.DownloadTextAsync(virtualPath);
            if (string.IsNullOrWhiteSpace(csvContent)) return;

            // Splitting on both CRLF and LF and dropping empty entries means a trailing newline
            // adds no blank last row. For example, "a\r\nb\r\n" splits into ["a","b"].
            var lines = csvContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length > 0)
            {
                var lastValue = lines[lines.Length - 1].Split(',');
                // If the last row has fewer than four fields, SickTO keeps whatever text it
                // already had.
                if (lastValue.Length >= 4)
                {
                    SickTO.Text = lastValue[3]; // SickTimeoff
                }
            }
        }

        private void HomeMenu_ButtonClick(object sender, RoutedEventArgs e) => Frame.Navigate(typeof(MainPage), EmployeeName.Text);
        private void ManageUsersMenu_ButtonClick(object sender, RoutedEventArgs e) => Frame.Navigate(typeof(TimeOffPage), EmployeeName.Text);
        private void Timesheet_ButtonClick(object sender, RoutedEventArgs e) => Frame.Navigate(typeof(Payroll), EmployeeName.Text);
        private void ExitMenu_ButtonClick(object sender, RoutedEventArgs e) => Application.Current.Exit();
        private void RequestPTOMenu_ButtonClick(object sender, RoutedEventArgs e) => Frame.Navigate(typeof(ViewPage), EmployeeName.Text);

        private void About_ButtonClick(object sender, RoutedEventArgs e)
        {
            string url = "https://www.help-portal.example/help";
            // UseShellExecute must be true for a URL to open in the default browser rather than
            // being run as a file.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }

        protected override async void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // The other menu buttons pass EmployeeName.Text as the navigation parameter, which is
            // how the name carries from page to page.
            EmployeeName.Text = e.Parameter.ToString();
            // This call is not awaited, so the balance load and the company-name lookup below run
            // at the same time.
            LoadCsvST();

            var b2Service = new B2StorageService();
            var companyName = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\Timesheetlicensedata" + @"\cnamez.txt");

            string virtualPathCI = companyName + "/Evrazo/Timesheetdata/ci/ci.csv";
            string csvContentCI = await b2Service.DownloadTextAsync(virtualPathCI);
            CompanyName.Text = csvContentCI != null ? GetCompanyName.CompanyNameFromContent(csvContentCI) : "Company not found";
        }

        private async void Save_ButtonClick(object sender, RoutedEventArgs e)
        {
            var b2Service = new B2StorageService();
            var companyName = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\Timesheetlicensedata" + @"\cnamez.txt");

            string virtualPath = companyName + "/Evrazo/Timesheetdata/tsl/" + EmployeeName.Text + ".csv";
            string csvContent = await b2Service.DownloadTextAsync(virtualPath);

            if (string.IsNullOrWhiteSpace(csvContent))
            {
                await ShowDialog("Error", "File not found on B2 storage.");
                return;
            }

            var lines = csvContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (lines.Count > 0)
            {
                var lastValue = lines[lines.Count - 1].Split(',');
                // The user's input is parsed in the current culture, while the stored balance is
                // parsed with the invariant culture.
                if (double.TryParse(SickTime.Text, out double sickTimeValue))
                {
                    // If the stored field does not parse, sickTimeOff stays 0, so any positive
                    // request is rejected by the balance check.
                    double.TryParse(lastValue[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double sickTimeOff);

                    // This rejects NaN, infinities and negative values. A request of 0 passes.
                    if (!double.IsFinite(sickTimeValue) || sickTimeValue < 0)
                    {
                        await ShowDialog("Error", "Time-off requested must be a valid number.");
                        return;
                    }

                    // For example, with a balance of 40, a request of 8 passes and a request of 48
                    // is rejected.
                    if (sickTimeValue > sickTimeOff)
                    {
                        await ShowDialog("Error", "Time-off requested is more than Sick Time-Off Balance");
                        return;
                    }

                    if (lastValue.Length >= 4)
                    {
                        // Resizing to seven fields makes indices 4 to 6 valid. The new slots are
                        // null, and string.Join writes them as empty text.
                        if (lastValue.Length < 7)
                            Array.Resize(ref lastValue, 7);
                        // For example, 40 - 8 gives 32, which becomes the new balance in field 3.
                        double newSickTimeOff = sickTimeOff - sickTimeValue;
                        // rewrite the row
                        lastValue[3] = newSickTimeOff.ToString(CultureInfo.InvariantCulture);

                        // Fields 0 to 2 are copied unchanged from the previous last row. Field 4
                        // is reset, field 5 holds the hours taken and field 6 holds today's date.
                        lastValue[4] = "0"; // newSto
                        lastValue[5] = sickTimeValue.ToString(CultureInfo.InvariantCulture);
                        lastValue[6] = DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture);

                        string newLine = string.Join(",", lastValue);
                        // The row is appended rather than replacing the old one, so earlier rows
                        // stay as history. The new row becomes the last row, which is the one
                        // LoadCsvST reads.
                        lines.Add(newLine);

                        // Every line is rejoined with Environment.NewLine and the text ends with a
                        // newline, so the uploaded file has uniform line endings.
                        string finalcontent = string.Join(Environment.NewLine, lines) + Environment.NewLine;
                        await b2Service.UploadTextAsync(finalcontent, virtualPath);

                        await ShowDialog("Success", "Success: Time-off request approved!");
                        LoadCsvST(); // refresh
                        SickTime.Text = "0";
                    }
                }
                else
                {
                    await ShowDialog("Error", "Time-off requested must be a valid number.");
                }
            }
        }

        private async Task ShowDialog(string title, string message)
        {
            // In WinUI 3 a ContentDialog needs XamlRoot set to appear. Awaiting ShowAsync makes
            // callers continue only after the user closes the dialog.
            var dialog = new ContentDialog()
            {
                Title = title,
                Content = message,
                CloseButtonText = "OK",
                XamlRoot = this.XamlRoot
            };
            await dialog.ShowAsync();
        }
    }
}
