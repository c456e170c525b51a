/*
 * Loads one employee's timesheet from the bucket, shows each shift in the list, and writes one
 * corrected shift back. The key is built from the company folder named in the local cnamez.txt and
 * the employee name, so OnNavigatedTo must set EmployeeName.Text before LoadShifts runs. A save
 * changes one entry of the lines list, uploads the whole list as the new file, then reloads it so
 * the list and the file match again. The company's display name comes separately, from ci/ci.csv.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Timesheet_WinUI3
{
    /// <summary>
    /// The Admin's correction of one user's shifts in ts/{user}.csv.
    /// </summary>
    public sealed partial class EditClockInOut : Page
    {
        /// <summary>
        /// Parsing and writing both use this pattern with the invariant culture, so stored times
        /// look like 3/9/2026 08:30 AM with a two-digit hour.
        /// </summary>
        private const string TimeFormat = "M/d/yyyy hh:mm tt";

        /// <summary>
        /// The file's non-empty lines, header at 0; the shift at list position i is line i + 1.
        /// </summary>
        private List<string> lines = new List<string>();

        public EditClockInOut()
        {
            this.InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // TimesheetPath reads this text, so it has to be set before LoadShifts.
            EmployeeName.Text = e.Parameter.ToString();
            await LoadShifts();

            var s3service = new B2StorageService();
            // The folder path is joined by plain concatenation, which gives the same cnamez.txt
            // that App checks at launch.
            string licensedir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + Path.Combine("\\Timesheetlicensedata", "cnamez.txt");
            string myfilepath = GetCompanyNameLocal.CompanyNameFromFile(licensedir) + "/Evrazo/Timesheetdata/ci/ci.csv";
            var fileText = await s3service.DownloadTextAsync(myfilepath);
            // DownloadTextAsync returns null when ci.csv is absent, so the label shows the
            // fallback text instead.
            CompanyName.Text = fileText != null
                ? GetCompanyName.CompanyNameFromContent(fileText)
                : "Company not found";
        }

        private string TimesheetPath()
        {
            string licensedir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + Path.Combine("\\Timesheetlicensedata", "cnamez.txt");
            return GetCompanyNameLocal.CompanyNameFromFile(licensedir) + "/Evrazo/Timesheetdata/ts/" + EmployeeName.Text + ".csv";
        }

        private async Task LoadShifts()
        {
            var s3service = new B2StorageService();
            var fileText = await s3service.DownloadTextAsync(TimesheetPath());
            // Both CRLF and LF endings are split. Blank lines and a trailing newline are dropped,
            // so a save writes the file back without them. A missing file gives an empty list and
            // no shifts.
            lines = (fileText ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            var records = new List<CsvRecord>();
            // Skip(1) drops the header, so list item i always belongs to lines[i + 1].
            // SaveButton_Click relies on this.
            foreach (var line in lines.Skip(1))
            {
                var p = line.Split(',');
                // A time in that does not parse stays DateTime.MinValue. The line is still added,
                // which keeps list positions in step with lines.
                DateTime.TryParseExact(p[0], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime tIn);
                DateTime? tOut = null;
                // An open shift, with one field or an unreadable time out, gets a null TimeOut.
                if (p.Length > 1 && DateTime.TryParseExact(p[1], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime tOutParsed))
                {
                    tOut = tOutParsed;
                }
                double tWorked = 0;
                // Missing or unreadable hours show as 0.
                if (p.Length > 2)
                {
                    double.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out tWorked);
                }
                records.Add(new CsvRecord
                {
                    TimeIn = tIn,
                    TimeOut = tOut,
                    TimeWorked = tWorked
                });
            }
            lview.ItemsSource = records;
        }

        private void Lview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lview.SelectedItem is CsvRecord record)
            {
                TimeInTextBox.Text = record.TimeIn.ToString(TimeFormat, CultureInfo.InvariantCulture);
                // An open shift leaves the box empty, and the save refuses it until a time out is
                // typed.
                TimeOutTextBox.Text = record.TimeOut?.ToString(TimeFormat, CultureInfo.InvariantCulture) ?? string.Empty;
            }
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is picked, which gives row 0, and the check rejects
            // it.
            int row = lview.SelectedIndex + 1;
            if (row < 1 || row >= lines.Count)
            {
                await ShowDialog("Error", "Please pick the shift to edit.");
                return;
            }

            if (!DateTime.TryParseExact(TimeInTextBox.Text.Trim(), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime timeIn) ||
                !DateTime.TryParseExact(TimeOutTextBox.Text.Trim(), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime timeOut))
            {
                await ShowDialog("Error", "Enter both times as M/d/yyyy hh:mm AM or PM, for example 3/9/2026 08:30 AM.");
                return;
            }
            if (timeOut < timeIn)
            {
                await ShowDialog("Error", "Time out can't be before time in.");
                return;
            }

            // Hours as MainPage's clock-out counts them: whole hours plus the minutes as a
            // two-place fraction, seconds dropped.
            TimeSpan worked = timeOut - timeIn;
            // For example, 08:30 AM to 05:10 PM is 8 h 40 min: 8 + Math.Round(0.666…, 2) = 8.67.
            // Days * 24 covers shifts longer than a day.
            double hours = worked.Days * 24 + worked.Hours + Math.Round(worked.Minutes / 60d, 2);
            // The line is rebuilt from the parsed values only, so any field after the third in the
            // old line is lost.
            lines[row] = timeIn.ToString(TimeFormat, CultureInfo.InvariantCulture) + "," +
                         timeOut.ToString(TimeFormat, CultureInfo.InvariantCulture) + "," +
                         hours.ToString("0.00", CultureInfo.InvariantCulture);

            var s3service = new B2StorageService();
            // The object is replaced by the loaded lines with one line changed. Lines are joined
            // with LF, so a CRLF file comes back with LF endings.
            await s3service.UploadTextAsync(string.Join("\n", lines) + "\n", TimesheetPath());
            // Reloading rebuilds both lines and the list from the stored file.
            await LoadShifts();
            await ShowDialog("Success", "Saved Successfully.");
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            Frame.GoBack();
        }

        private async Task ShowDialog(string title, string message)
        {
            // WinUI 3 needs XamlRoot on a ContentDialog to know which window it belongs to.
            // Without it, ShowAsync throws.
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
