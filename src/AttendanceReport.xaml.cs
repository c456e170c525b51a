/*
 * Builds a PDF attendance report for one employee over a chosen date range and lets the user move
 * to other pages. On arrival the page takes the employee name from the navigation parameter, reads
 * the company name from a local file and uses it as the top-level folder for remote storage paths.
 * The generate handler downloads the employee's CSV, keeps the rows whose dates fall inside the
 * range, sorts them, renders them to a fixed local PDF and opens that file through the shell.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using LicenseType = QuestPDF.Infrastructure.LicenseType;
using System.Globalization;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Threading.Tasks;
using QuestPDF.Infrastructure;
using Windows.UI.Notifications;
using Windows.Storage;
using QuestPDF.Fluent;
using System.IO;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage.Pickers;
using WinRT.Interop;
using Windows.System.Threading;
using Windows.Security.Cryptography.Core;

namespace Timesheet_WinUI3
{
    public sealed partial class AttendanceReport : Page
    {
        public AttendanceReport()
        {
            this.InitializeComponent();
            // The QuestPDF license is set in the constructor so it is in place before any later
            // GeneratePdf call on this page.
            QuestPDF.Settings.License = LicenseType.Community;
        }
        public static async Task<List<ReportRecord>> LoadCsvFromB2Async(B2StorageService b2Service, string virtualPath)
        {
            string csv = await b2Service.DownloadTextAsync(virtualPath);
            // A null or empty download gives an empty list, which the caller reports as no
            // matching records.
            if (string.IsNullOrEmpty(csv)) return new List<ReportRecord>();

            // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles CRLF and LF endings,
            // because the empty piece between '\r' and '\n' is dropped. Skip(1) drops the header
            // row.
            return csv.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                      .Skip(1)
                      .Select(line =>
                      {
                          // Fields are split on every comma, so values must not contain commas.
                          // ElementAtOrDefault gives null for a missing column, but ParseExact
                          // throws FormatException on any first column that does not match the
                          // pattern exactly. For example, "09:15 AM" parses but "9:15 AM" does
                          // not, because "hh" needs two digits.
                          var parts = line.Split(',');
                          return new ReportRecord
                          {
                              Date = DateTime.ParseExact(parts[0], "M/d/yyyy hh:mm tt", CultureInfo.InvariantCulture),
                              TimeIn = parts.ElementAtOrDefault(0),
                              TimeOut = parts.ElementAtOrDefault(1),
                              TimeWorked = parts.ElementAtOrDefault(2)
                          };
                      }).ToList();
        }

        private void HomeMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Each menu handler passes the employee name as the navigation parameter so it travels
            // to the next page.
            this.Frame.Navigate(typeof(MainPage), EmployeeName.Text);
        }
        private void ManageUsersMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(TimeOffPage), EmployeeName.Text);
        }
        private void Timesheet_ButtonClick(object sender, RoutedEventArgs e)
        {
            this.Frame.Navigate(typeof(Payroll), EmployeeName.Text);
        }
        private void ExitMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Exit();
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
            string url = "https://www.support.example/help";
            // UseShellExecute must be true for a URL to open in the default browser, since .NET
            // Core would otherwise try to run it as an executable.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Every navigation to this page must pass a non-null parameter, because ToString on
            // null throws here.
            EmployeeName.Text = e.Parameter.ToString();
            string companyName = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\Timesheetlicensedata" + @"\cnamez.txt");
            B2StorageService b2Service = new B2StorageService();
            string virtualPath = companyName + "/Evrazo/Timesheetdata/ci/ci.csv";
            string csvContent = await b2Service.DownloadTextAsync(virtualPath);
            CompanyName.Text = csvContent != null
                ? GetCompanyName.CompanyNameFromContent(csvContent)
                : "Company not found";
        }
        private async void OnGenerateReportClick(object sender, RoutedEventArgs e)
        {
            // Both calendars need a selection, and only the first selected date of each is used.
            if (StartCalendar.SelectedDates.Count == 0 || EndCalendar.SelectedDates.Count == 0)
            {
                await ShowDialog("Date Selection Required", "Please select both a start and end date.");
                return;
            }

            DateTime startDate = StartCalendar.SelectedDates[0].Date;
            DateTime endDate = EndCalendar.SelectedDates[0].Date;

            sdate.Text = startDate.ToString("MM-dd-yyyy");
            edate.Text = endDate.ToString("MM-dd-yyyy");

            
            var b2Service = new B2StorageService();
            string programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments); // public location
            string licenseFolder = programDataPath + @"\Timesheetlicensedata";
            string companyName = GetCompanyNameLocal.CompanyNameFromFile(licenseFolder + @"\cnamez.txt");
            string virtualPath = companyName + "/Evrazo/Timesheetdata/ts/" + EmployeeName.Text + ".csv";
            // Filtering compares only the date parts, and both ends are inclusive. For example,
            // choosing the same start and end day keeps every record from that day at any time. If
            // the end is before the start, nothing matches and the dialog below is shown.
            var records = (await LoadCsvFromB2Async(b2Service, virtualPath))
                .Where(r => r.Date.Date >= startDate.Date && r.Date.Date <= endDate.Date)
                .OrderBy(r => r.Date)
                .ToList();

            if (!records.Any())
            {
                await ShowDialog("No Records", "No records match the selected date range.");
                return;
            }

            // Each run writes to the same file and replaces the previous report.
            var saveFilePath = licenseFolder + @"\attendanceReport.pdf";

            new ReportDocument(records, EmployeeName.Text, startDate, endDate)
              .GeneratePdf(saveFilePath);

            // The path becomes a file URI so the shell opens it with the app registered for PDF.
            var fileUri = new Uri(saveFilePath).AbsoluteUri;

            // Open it in default PDF viewer
            Process.Start(new ProcessStartInfo
            {
                FileName = fileUri,
                UseShellExecute = true
            });
        }


        private async Task<string> PickSaveLocationAsync()
        {
            if (App.MainWindowInstance == null)
            {
                throw new InvalidOperationException("MainWindowInstance is not initialized.");
            }

            var picker = new FileSavePicker();
            IntPtr hwnd = WindowNative.GetWindowHandle(App.MainWindowInstance);
            // In a desktop WinUI 3 app the picker has to be tied to the window handle before
            // PickSaveFileAsync can show it.
            InitializeWithWindow.Initialize(picker, hwnd);
            picker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
            picker.FileTypeChoices.Add("PDF File", new List<string> { ".pdf" });
            picker.SuggestedFileName = "FilteredReport";
            StorageFile file = await picker.PickSaveFileAsync();

            // This returns null when the user cancels the picker.
            return file?.Path;
        }
        async Task ShowDialog(string title, string content)
        {
            // WinUI 3 needs XamlRoot set before a ContentDialog can be shown. Callers await this
            // method, so they return only after the dialog is closed.
            var dialog = new ContentDialog
            {
                Title = title,
                Content = content,
                CloseButtonText = "OK",
                XamlRoot = this.XamlRoot
            };

            await dialog.ShowAsync();
        }
    }
}
