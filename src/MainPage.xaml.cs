/*
 * Runs an employee clock-in and clock-out page backed by a per-employee CSV timesheet in cloud
 * storage, under a folder prefix read from a local file. OnNavigatedTo takes the employee name
 * from the navigation parameter. It then has LoadCsv parse the CSV into AllRecords,
 * LoadTodaysRecords show today's rows, and LoadDataMP set the clock labels from the last row.
 * Clocking in appends a row with only a time-in, and clocking out rewrites the row at
 * lastSavedRowIndex with a time-out and hours; both then reload the list. The texts of the
 * ClockedIn and ClockedOut labels double as the clock state that the button handlers check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Timesheet_WinUI3
{
    public sealed partial class MainPage : Page
    {
        private List<CsvDataLD> FilteredRecords = new List<CsvDataLD>();
        /// <summary>
        /// Every parsed row of the employee's CSV except the header, cleared and refilled by each
        /// LoadCsv call; the today view and the calendar filter both query it.
        /// </summary>
        private List<CsvDataLD> AllRecords = new List<CsvDataLD>();
        /// <summary>
        /// Cleared and refilled in place rather than replaced, so the bound list sees changes
        /// through collection notifications.
        /// </summary>
        private ObservableCollection<CsvDataLD> todaysRecordsObservable = new ObservableCollection<CsvDataLD>();

        public ObservableCollection<CsvDataLD> Items { get; set; } = new ObservableCollection<CsvDataLD>();

        /// <summary>
        /// Index of the row ClockOut will complete, counted over non-empty lines with the header at
        /// 0; -1 means no row is known yet.
        /// </summary>
        private int lastSavedRowIndex = -1;

        public MainPage()
        {
            InitializeComponent();
            // Captured once at construction, in the current culture's full date and short time
            // pattern.
            DateTimeNow.Text = DateTime.Now.ToString("f");
        }

        /// <summary>
        /// Builds the object path from the folder prefix, the timesheet folder and the employee
        /// name, then downloads and parses it. A download that throws shows a dialog and leaves
        /// AllRecords untouched.
        /// </summary>
        public async Task LoadCsv()
        {
            B2StorageService storage = new B2StorageService();
            string licenseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Timesheetlicensedata");
            string path = GetCompanyNameLocal.CompanyNameFromFile(Path.Combine(licenseFolder, "cnamez.txt")) + "/Evrazo/Timesheetdata/ts/" + EmployeeName.Text + ".csv";

            string fileContent;
            try
            {
                fileContent = await storage.DownloadTextAsync(path);
            }
            catch
            {
                await ShowDialog("File Not Found", "The employee record could not be found in cloud storage.");
                return;
            }

            // A blank file, or one holding only the header, leaves AllRecords empty.
            if (string.IsNullOrWhiteSpace(fileContent) || fileContent.Trim() == "TimeIn,TimeOut,TimeWorked")
            {
                AllRecords.Clear();
                return;
            }

            AllRecords.Clear();
            // Splits on CRLF or LF and skips the first non-empty line, the header. Times must
            // match M/d/yyyy hh:mm tt in the invariant culture, the format the clock handlers
            // write.
            foreach (string line in fileContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1))
            {
                string[] fields = line.Split(',');
                if (fields.Length >= 1)
                {
                    DateTime timeIn = DateTime.ParseExact(fields[0], "M/d/yyyy hh:mm tt", CultureInfo.InvariantCulture);
                    // An empty TimeOut field marks a clock-in that is still open; such rows get a
                    // null TimeOut.
                    if (!string.IsNullOrWhiteSpace(fields[0]) && !string.IsNullOrWhiteSpace(fields[1]))
                    {
                        DateTime timeOut = DateTime.ParseExact(fields[1], "M/d/yyyy hh:mm tt", CultureInfo.InvariantCulture);
                        // A TimeWorked that doesn't parse, such as the empty third field a
                        // clock-in writes, becomes 0.
                        AllRecords.Add(new CsvDataLD
                        {
                            TimeIn = timeIn,
                            TimeOut = timeOut,
                            TimeWorked = double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double worked) ? worked : 0d
                        });
                    }
                    else
                    {
                        AllRecords.Add(new CsvDataLD
                        {
                            TimeIn = timeIn,
                            TimeOut = null,
                            TimeWorked = double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double worked) ? worked : 0d
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Keeps rows whose TimeIn falls on today's local date.
        /// </summary>
        public void LoadTodaysRecords()
        {
            DateTime today = DateTime.Today;
            List<CsvDataLD> todaysRecords = AllRecords.Where(r => r.TimeIn.Date == today).ToList();

            todaysRecordsObservable.Clear();
            foreach (CsvDataLD record in todaysRecords)
            {
                todaysRecordsObservable.Add(record);
            }
            // Rebinding is needed because the calendar handler may have pointed the list at a
            // different collection.
            lview.ItemsSource = todaysRecordsObservable;
        }

        /// <summary>
        /// Lists records from the first selected date through today inclusive, compared by date
        /// only; a future start date leaves the list unchanged. Selecting the day three days ago
        /// lists that day, the two days after it, and today.
        /// </summary>
        private void MyCalendarView_SelectedDatesChanged(CalendarView sender, CalendarViewSelectedDatesChangedEventArgs args)
        {
            if (sender.SelectedDates == null || sender.SelectedDates.Count == 0)
            {
                return;
            }

            DateTime startDate = sender.SelectedDates[0].DateTime;
            DateTime endDate = DateTime.Now;
            if (startDate > endDate)
            {
                return;
            }

            List<CsvDataLD> records = AllRecords
                .Where(r => r.TimeIn.Date >= startDate.Date && r.TimeIn.Date <= endDate.Date)
                .ToList();
            // Bound to a plain List, so later changes to AllRecords don't show until the next
            // selection or LoadTodaysRecords call.
            lview.ItemsSource = records;
        }

        private void ManageUsersMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Each navigation handler passes the employee name as the navigation parameter.
            Frame.Navigate(typeof(TimeOffPage), EmployeeName.Text);
        }

        private void Timesheet_ButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(Payroll), EmployeeName.Text);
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
            string helpUrl = "https://www.torralin.example/help";
            // UseShellExecute lets the shell open the address with the default handler instead of
            // starting it as a program.
            Process.Start(new ProcessStartInfo { FileName = helpUrl, UseShellExecute = true });
        }

        /// <summary>
        /// LoadCsv must finish before LoadTodaysRecords filters AllRecords. LoadDataMP is async
        /// void and isn't awaited, so the company lookup below starts while it may still be
        /// running.
        /// </summary>
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            EmployeeName.Text = e.Parameter.ToString();
            await LoadCsv();
            LoadTodaysRecords();
            LoadDataMP();

            // Company info comes from ci.csv under the same prefix; a null download shows a
            // fallback text.
            string companyFolder = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata" + "\\cnamez.txt");
            B2StorageService storage = new B2StorageService();
            string companyInfoPath = companyFolder + "/Evrazo/Timesheetdata/ci/ci.csv";
            string companyInfo = await storage.DownloadTextAsync(companyInfoPath);
            CompanyName.Text = companyInfo != null ? GetCompanyName.CompanyNameFromContent(companyInfo) : "Company not found";
        }

        /// <summary>
        /// Clock-in proceeds only when the ClockedIn label reads exactly "Clocked Out", as set by
        /// LoadDataMP and ClockOut; any other text just shows the already-clocked-in message.
        /// </summary>
        private async void ClockIn_ButtonClick(object sender, RoutedEventArgs e)
        {
            if (ClockedIn.Text == "Clocked Out")
            {
                // Uses the invariant format that LoadCsv and ClockOut parse, and the new row
                // leaves TimeOut and TimeWorked empty.
                string timeIn = DateTime.Now.ToString("M/d/yyyy hh:mm tt", CultureInfo.InvariantCulture);
                ClockedIn.Text = "You clocked in at " + DateTime.Now.ToString("hh:mm tt");
                ClockedOut.Text = "Clocked In";

                B2StorageService storage = new B2StorageService();
                string companyFolder = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata" + "\\cnamez.txt");
                string path = companyFolder + "/Evrazo/Timesheetdata/ts/" + EmployeeName.Text + ".csv";
                string newRow = timeIn + ",,\n";

                string existing = await storage.DownloadTextAsync(path);
                // A blank download is replaced by the header plus the new row, which puts the row
                // at index 1.
                if (string.IsNullOrWhiteSpace(existing))
                {
                    string header = "TimeIn,TimeOut,TimeWorked\n";
                    await storage.UploadTextAsync(header + newRow, path);
                    lastSavedRowIndex = 1;
                }
                else
                {
                    await storage.AppendTextAsync(path, newRow);
                    // The appended row's index equals the count of existing non-empty lines. With
                    // a header and two rows the count is 3, so the new row is at index 3.
                    lastSavedRowIndex = existing.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length;
                }

                todaysRecordsObservable.Clear();
                // Reloads from storage so the list includes the row just written.
                await LoadCsv();
                LoadTodaysRecords();
            }
            else
            {
                ClockedOut.Text = "You are already Clocked In";
            }
        }

        private async void ClockOut_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Accepts both clocked-in texts, so a repeated clock-in click doesn't block clock-out.
            if (ClockedOut.Text == "Clocked In" || ClockedOut.Text == "You are already Clocked In")
            {
                ClockedOut.Text = "You clocked out at " + DateTime.Now.ToString("hh:mm tt");
                ClockedIn.Text = "Clocked Out";

                B2StorageService storage = new B2StorageService();
                string companyFolder = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata" + "\\cnamez.txt");
                string path = companyFolder + "/Evrazo/Timesheetdata/ts/" + EmployeeName.Text + ".csv";

                string content = await storage.DownloadTextAsync(path);
                if (string.IsNullOrWhiteSpace(content))
                {
                    await ShowDialog("Error", "Timesheet file not found in cloud storage.");
                    return;
                }

                // Splits on LF and drops empty entries, matching how ClockIn counted rows for
                // lastSavedRowIndex.
                List<string> rows = content.Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
                // The index must fall inside the downloaded rows; -1 or a stale index past the end
                // shows an error instead.
                if (lastSavedRowIndex >= 0 && lastSavedRowIndex < rows.Count)
                {
                    string[] fields = rows[lastSavedRowIndex].Split(',');
                    DateTime timeOut = DateTime.Now;
                    DateTime timeIn = DateTime.ParseExact(fields[0], "M/d/yyyy hh:mm tt", CultureInfo.InvariantCulture);
                    TimeSpan worked = timeOut - timeIn;
                    // Whole days times 24, plus whole hours, plus minutes as a two-place fraction,
                    // ignoring seconds. 2 h 45 min gives 2 + 0.75 = 2.75, and 1 day 3 h 20 min
                    // gives 27 + 0.33 = 27.33.
                    double hours = worked.Days * 24 + worked.Hours + Math.Round(worked.Minutes / 60d, 2);

                    fields[1] = timeOut.ToString("M/d/yyyy hh:mm tt", CultureInfo.InvariantCulture);
                    // Written with exactly two decimals in invariant form, so LoadCsv's invariant
                    // TryParse reads it back.
                    fields[2] = hours.ToString("0.00", CultureInfo.InvariantCulture);
                    rows[lastSavedRowIndex] = string.Join(",", fields);

                    // Rewrites the whole file with LF endings and a trailing newline, so a later
                    // append starts on its own line.
                    string updated = string.Join("\n", rows) + "\n";
                    await storage.UploadTextAsync(updated, path);

                    todaysRecordsObservable.Clear();
                    await LoadCsv();
                    LoadTodaysRecords();
                }
                else
                {
                    await ShowDialog("Error", "No previous clock-in found to update.");
                }
            }
            else
            {
                ClockedOut.Text = "You are not Clocked In yet";
            }
        }

        /// <summary>
        /// Setting XamlRoot from the page is needed for a WinUI 3 dialog to show.
        /// </summary>
        private async Task ShowDialog(string title, string message)
        {
            ContentDialog dialog = new ContentDialog
            {
                Title = title,
                Content = message,
                CloseButtonText = "OK",
                XamlRoot = XamlRoot
            };
            await dialog.ShowAsync();
        }

        /// <summary>
        /// Infers the clock state from the last non-empty line: a TimeIn with an empty TimeOut
        /// means an open clock-in, and anything else, including a header-only file, means clocked
        /// out. It also points lastSavedRowIndex at that line, so ClockOut can complete it after
        /// the page reloads.
        /// </summary>
        private async void LoadDataMP()
        {
            try
            {
                string path = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata" + "\\cnamez.txt") + "/Evrazo/Timesheetdata/ts/" + EmployeeName.Text + ".csv";
                B2StorageService storage = new B2StorageService();
                string content = await storage.DownloadTextAsync(path);
                if (!string.IsNullOrEmpty(content))
                {
                    List<string> rows = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (rows.Count > 0)
                    {
                        lastSavedRowIndex = rows.Count - 1;
                        string[] fields = rows[lastSavedRowIndex].Split(',');
                        string timeIn = fields.Length != 0 ? fields[0] : "";
                        string timeOut = fields.Length > 1 ? fields[1] : "";

                        if (string.IsNullOrEmpty(timeOut) && !string.IsNullOrEmpty(timeIn))
                        {
                            // Both labels read Clocked In, which ClockOut accepts and ClockIn
                            // rejects.
                            ClockedIn.Text = "Clocked In";
                            ClockedOut.Text = "Clocked In";
                            return;
                        }
                        ClockedIn.Text = "Clocked Out";
                        ClockedOut.Text = "Clocked Out";
                    }
                }
            }
            catch (Exception)
            {
                await ShowDialog("Error", "The clock state could not be loaded from cloud storage.");
            }
        }

        /// <summary>
        /// Formats DateTime values as zero-padded 12-hour time with AM/PM for bindings; any other
        /// value, null included, passes through unchanged.
        /// </summary>
        public class DateTimeToShortTimeStringConverter : Microsoft.UI.Xaml.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, string language)
            {
                if (value is DateTime dateTimeValue)
                {
                    return dateTimeValue.ToString("hh:mm tt");  // Short time format
                }
                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, string language)
            {
                // The converter is one-way; converting back always throws.
                throw new NotSupportedException();
            }
        }
    }
}
