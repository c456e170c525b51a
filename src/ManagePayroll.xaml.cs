/*
 * Shows one employee's payroll hours for a chosen date range. On navigation the page takes the
 * employee name from the navigation parameter, starts downloading that employee's timesheet CSV
 * and time-off CSV from remote storage into in-memory lists, and then fills in the company name.
 * The two loaders are not awaited, so each list fills whenever its download finishes. Selecting
 * two or more calendar dates filters both lists to the range, sums hours worked and paid and sick
 * time off, and shows the combined payroll total.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Timesheet_WinUI3
{
    public sealed partial class ManagePayroll : Page
    {
        /// <summary>
        /// Totals from the most recent calendar selection, recomputed on every qualifying change.
        /// </summary>
        private double totalTW = 0;
        /// <summary>
        /// Every parsed timesheet row for the employee; calendar filtering reads from here.
        /// </summary>
        private readonly List<CsvRecordMPR> AllRecordsMP = new();
        private readonly List<CsvRecordMPR> FilteredRecordsMP = new();

        /// <summary>
        /// Every parsed time-off row, filtered by its single date rather than a time span.
        /// </summary>
        private readonly List<CsvTimeOffMPR> AllRecordsTOMP = new();
        private double pto = 0;
        private double sto = 0;
        private double TTO = 0;
        private readonly List<CsvTimeOffMPR> FilteredRecordsTOMP = new();
        private double TPH = 0;

        public ManagePayroll()
        {
            this.InitializeComponent();
        }
        protected override async void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // This must run before both loaders because they build their download paths from
            // EmployeeName.Text.
            EmployeeName.Text = e.Parameter.ToString();
            LoadCsvP();
            LoadTimeoffs();
            var s3service = new B2StorageService();
            // Path.Combine yields "\Timesheetlicensedata\cnamez.txt", and its leading backslash
            // supplies the separator, since the result is joined to the documents folder with +
            // and not with Path.Combine.
            string licensedir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + Path.Combine("\\Timesheetlicensedata", "cnamez.txt");
            // The storage key is the company name read from the local file, followed by a fixed
            // folder path.
            string myfilepath = GetCompanyNameLocal.CompanyNameFromFile(licensedir) +
            "/Evrazo/Timesheetdata/ci/ci.csv";
            var fileText = await s3service.DownloadTextAsync(myfilepath);
            // Only a null download shows the fallback text, so an empty string is still passed to
            // CompanyNameFromContent.
            CompanyName.Text = fileText != null
                ? GetCompanyName.CompanyNameFromContent(fileText)
                : ("Company not found");
        }

        private async void LoadTimeoffs()
        {
            var s3service = new B2StorageService();
            string licensedir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + Path.Combine("\\Timesheetlicensedata", "cnamez.txt");
            string myfilepath = GetCompanyNameLocal.CompanyNameFromFile(licensedir) +
            "/Evrazo/Timesheetdata/tsl/" +
            EmployeeName.Text +
            ".csv";
            var fileText = await s3service.DownloadTextAsync(myfilepath);
            // Returning here skips Clear, so an empty or whitespace download leaves any earlier
            // records in place.
            if (string.IsNullOrWhiteSpace(fileText)) return;

            // RemoveEmptyEntries drops blank lines, including a trailing newline at the end of the
            // file.
            var lines = fileText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            AllRecordsTOMP.Clear();
            // Skip(1) drops the header row. Column 4 holds paid hours and column 5 sick hours, and
            // an unreadable value counts as 0. Column 6 is the date, and a row that is shorter or
            // whose date is not M/d/yyyy is skipped.
            foreach (var line in lines.Skip(1))
            {
                var p = line.Split(',');
                if (p.Length < 7 || !DateTime.TryParseExact(p[6], "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime datet)) continue;
                // For example, the fields "4.5" and "x" give 4.5 paid and 0 sick hours.
                _ = double.TryParse(p[4], NumberStyles.Float, CultureInfo.InvariantCulture, out double paidHours);
                _ = double.TryParse(p[5], NumberStyles.Float, CultureInfo.InvariantCulture, out double sickHours);
                AllRecordsTOMP.Add(new CsvTimeOffMPR
                {
                    NewPto = paidHours,
                    NewSto = sickHours,
                    Datet = datet
                });
            }
        }
        private async void LoadCsvP()
        {
            var s3service = new B2StorageService();
            string licensedir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + Path.Combine("\\Timesheetlicensedata", "cnamez.txt");
            string myfilepath = GetCompanyNameLocal.CompanyNameFromFile(licensedir) +
            "/Evrazo/Timesheetdata/ts/" +
            EmployeeName.Text +
            ".csv";
            var fileText = await s3service.DownloadTextAsync(myfilepath);
            if (string.IsNullOrWhiteSpace(fileText)) return;

            var lines = fileText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            AllRecordsMP.Clear();
            foreach (var line in lines.Skip(1))
            {
                var p = line.Split(',');
                // Rows with fewer than two fields, or whose first field fails to parse as a time,
                // are dropped without notice.
                if (p.Length < 2) continue;

                // The "hh:mm tt" format needs a two-digit hour and an AM/PM marker, so a value
                // such as "9:05 AM" fails and the whole row is skipped.
                if (DateTime.TryParseExact(p[0], "M/d/yyyy hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime tIn))
                {
                    DateTime? tOut = null;
                    // An unreadable time-out keeps the row with a null TimeOut instead of
                    // rejecting it.
                    if (DateTime.TryParseExact(p[1], "M/d/yyyy hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var tOutParsed))
                    {
                        tOut = tOutParsed;
                    }

                    // A missing or unreadable hours field counts as 0.
                    _ = double.TryParse(p.Length > 2 ? p[2] : null, NumberStyles.Float, CultureInfo.InvariantCulture, out double tWorked);

                    AllRecordsMP.Add(new CsvRecordMPR
                    {
                        TimeIn = tIn,
                        TimeOut = tOut,
                        TimeWorked = tWorked
                    });
                }
            }
        }

        private void MyCalendarView_SelectedDatesChanged(CalendarView sender, CalendarViewSelectedDatesChangedEventArgs args)
        {
            // Min and Max over all selected dates set the range, so selecting three dates spans
            // from the earliest to the latest. With only one date selected, nothing updates.
            if (sender.SelectedDates.Count >= 2)
            {
                var startDate = sender.SelectedDates.Min().DateTime;
                var endDate = sender.SelectedDates.Max().DateTime;

                StartDateTextBlock.Text = $"Start Date: {startDate:MM-dd-yyyy}";
                EndDateTextBlock.Text = $"End Date: {endDate:MM-dd-yyyy}";

                if (startDate > endDate)
                {
                    CalculatedTimeWorked.Text = "Invalid date range!";
                    return;
                }

                // Both ends are inclusive and compared by date only. Filtering uses TimeIn, so a
                // shift that crosses midnight counts on the day it began.
                var filteredRecordsMP = AllRecordsMP
                    .Where(r => r.TimeIn.Date >= startDate.Date && r.TimeIn.Date <= endDate.Date)
                    .ToList();
                lview.ItemsSource = filteredRecordsMP;

                // For example, rows of 8 and 7.5 hours display as "15.50 hours".
                totalTW = filteredRecordsMP.Sum(r => r.TimeWorked);

                TotalTimeWorked.Text = "Total Time Worked for the selected period: ";
                CalculatedTimeWorked.Text = totalTW.ToString("0.00") + " hours";

                var filteredRecordsTOMP = AllRecordsTOMP
                    .Where(r => r.Datet.Date >= startDate.Date && r.Datet.Date <= endDate.Date)
                    .ToList();

                pto = filteredRecordsTOMP.Sum(r => r.NewPto);
                sto = filteredRecordsTOMP.Sum(r => r.NewSto);
                TTO = pto + sto;

                // For example, 15.5 hours worked plus 4 paid and 2 sick hours gives a payroll
                // total of 21.50.
                TPH = totalTW + TTO;

                // pto and sto use the default ToString, with current culture and no fixed
                // decimals, unlike the "0.00" totals.
                PTOrequest.Text = "Paid Time Off: " + pto.ToString() + " hours";
                STOrequest.Text = "Sick Time Off: " + sto.ToString() + " hours";
                PayrollTotal.Text = "Total Payroll hours: " + TPH.ToString("0.00") + " hours";
            }
        }

        private void OtherUsersButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the previous page on the frame's back stack.
            Frame.GoBack();
        }

        private async Task ShowDialog(string title, string message)
        {
            // A ContentDialog in WinUI 3 needs a XamlRoot, so the page's own root is set here for
            // the dialog to show in this window.
            ContentDialog dialog = new()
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
