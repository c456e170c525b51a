/*
 * Shows one employee's payroll totals: on arrival it reads the employee name from the navigation
 * parameter, then downloads that employee's timesheet CSV and time-off CSV, and a company-info
 * CSV, from remote storage through B2StorageService. Every storage path starts with the value
 * GetCompanyNameLocal.CompanyNameFromFile returns for a text file under the common Documents
 * folder. The two parsed lists, AllRecords and AllRecordsTO, are shared state that the calendar
 * handler reads whenever the user picks a date range. That handler sums hours worked plus paid and
 * sick time off in the range and writes the totals to text blocks. The menu handlers pass the
 * employee name on to other pages.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using System.Globalization;
using System.ComponentModel.Design;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinRT;
using System.Threading.Tasks;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Threading.Channels;
using System.Net.Mail;

using Windows.Globalization.NumberFormatting;
using System.Net.Sockets;
using System.Reflection.Metadata.Ecma335;
using QuestPDF.Infrastructure;





using MenuFlyoutItem = Microsoft.UI.Xaml.Controls.MenuFlyoutItem;
// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace Timesheet_WinUI3
{
    public sealed partial class Payroll : Page
    {
        /// <summary>
        /// Rows parsed from the employee's timesheet CSV; LoadCsvP clears and refills it, and the
        /// calendar handler filters it by TimeIn date.
        /// </summary>
        private readonly List<CsvRecord> AllRecords = new();
        private readonly List<CsvRecord> FilteredRecords = new();

        /// <summary>
        /// Rows parsed from the employee's time-off CSV; LoadTimeoffs clears and refills it, and
        /// the calendar handler filters it by Datet.
        /// </summary>
        private readonly List<CsvTimeOff> AllRecordsTO = new();
        private readonly List<CsvTimeOff> FilteredRecordsTO = new();
        /// <summary>
        /// Results of the last date-range selection, overwritten on each one: hours worked, PTO,
        /// sick time, their sum TTO, and the grand total TPH.
        /// </summary>
        double totalTW;
        double pto;
        double sto;
        double TTO;
        double TPH;

        public Payroll()
        {
            this.InitializeComponent();
        }

        private void HomeMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Each navigation passes the employee name as the parameter, which the target page
            // receives the same way this page does in OnNavigatedTo.
            Frame.Navigate(typeof(MainPage), EmployeeName.Text);
        }

        private void ManageUsersMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(TimeOffPage), EmployeeName.Text);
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
            var url = "https://www.timesheet-help.example/help";
            // UseShellExecute lets the shell open the URL in the default browser; without it, .NET
            // tries to run the URL as an executable and fails.
            var psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Must run before the two loads, because both build their storage paths from
            // EmployeeName.Text; a null parameter throws here.
            EmployeeName.Text = e.Parameter.ToString();
            // Both loads are async void and are not awaited, so they run alongside the
            // company-name download below and fill their lists whenever their downloads finish.
            LoadCsvP();
            LoadTimeoffs();
            var storageService = new B2StorageService();
            var virtualPath = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata" + "\\cnamez.txt") + "/Evrazo/Timesheetdata/ci/ci.csv";


            var csvText = await storageService.DownloadTextAsync(virtualPath);
            // A null download shows the fallback text; a non-null one is handed to
            // GetCompanyName.CompanyNameFromContent.
            if (csvText != null)
            {
                var companyName = GetCompanyName.CompanyNameFromContent(csvText);
                CompanyName.Text = companyName;
            }
            else
            {
                CompanyName.Text = "Company not found";
            }
        }

        private async void LoadTimeoffs()
        {
            var storageService = new B2StorageService();
            var virtualPath = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata" + "\\cnamez.txt") + "/Evrazo/Timesheetdata/tsl/" + EmployeeName.Text + ".csv";


            var csvText = await storageService.DownloadTextAsync(virtualPath);

            // An empty or whitespace-only file returns before the Clear, so any earlier records
            // stay in the list.
            if (string.IsNullOrWhiteSpace(csvText))
                return;

            var allLines = csvText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            AllRecordsTO.Clear();
            foreach (var line in allLines.Skip(1)) // skip header
            {
                // Fields are split on plain commas, so values must not contain commas. Each row
                // needs at least seven fields: PTO hours in field 4, sick hours in field 5, and an
                // M/d/yyyy date in field 6; a row without them is skipped.
                var parts = line.Split(',');
                if (parts.Length < 7 || !DateTime.TryParseExact(parts[6], "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime datet))
                    continue;
                // These locals hide the pto and sto fields, so parsing never touches the page
                // totals; a value that fails to parse stays 0.
                double pto;
                double.TryParse(parts[4], NumberStyles.Float, CultureInfo.InvariantCulture, out pto);
                double sto;
                double.TryParse(parts[5], NumberStyles.Float, CultureInfo.InvariantCulture, out sto);
                AllRecordsTO.Add(new CsvTimeOff
                {
                    NewPto = pto,
                    NewSto = sto,
                    Datet = datet
                });
            }
        }
        private async void LoadCsvP()
        {
            var storageService = new B2StorageService();
        
            var virtualPath = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata" + "\\cnamez.txt") + "/Evrazo/Timesheetdata/ts/" + EmployeeName.Text + ".csv";


            var csvText = await storageService.DownloadTextAsync(virtualPath);

            if (string.IsNullOrWhiteSpace(csvText))
                return;

            // Splitting on both CRLF and LF handles either line ending, and RemoveEmptyEntries
            // drops blank lines before the header skip.
            var allLines = csvText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            AllRecords.Clear();
            foreach (var line in allLines.Skip(1)) // skip header
            {
                var parts = line.Split(',');
                // Rows with fewer than three fields are ignored; field 0 is time in, field 1 time
                // out, field 2 hours worked.
                if (parts.Length >= 3)
                {
                    DateTime inTime;
                    // The format needs a two-digit 12-hour clock with AM/PM, such as "09:15 AM";
                    // on failure inTime keeps default(DateTime), year 1, which falls outside any
                    // normal calendar range.
                    DateTime.TryParseExact(parts[0], "M/d/yyyy hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out inTime);

                    // A blank time-in or time-out sends the row to the else branch, which keeps
                    // the row with a null TimeOut; hours that fail to parse count as 0.
                    if (!string.IsNullOrWhiteSpace(parts[0]) && !string.IsNullOrWhiteSpace(parts[1]))
                    {
                        DateTime outTime;
                        DateTime.TryParseExact(parts[1], "M/d/yyyy hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out outTime);
                        double tw;
                        AllRecords.Add(new CsvRecord
                        {
                            TimeIn = inTime,
                            TimeOut = outTime,
                            TimeWorked = double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out tw) ? tw : 0
                        });
                    }
                    else
                    {
                        double tw;
                        AllRecords.Add(new CsvRecord
                        {
                            TimeIn = inTime,
                            TimeOut = null, // fine if TimeOut is nullable
                            TimeWorked = double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out tw) ? tw : 0
                        });
                    }
                }
            }
        }




        private void MyCalendarView_SelectedDatesChanged(CalendarView sender, CalendarViewSelectedDatesChangedEventArgs args)
        {

            // Totals are computed only when two or more dates are selected; Min and Max give the
            // range, so any dates selected between them add nothing more.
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

                // The range includes both end days and compares TimeIn's date only, so a shift is
                // counted on the day it starts.
                var filtered = AllRecords
                .Where(r => r.TimeIn.Date >= startDate.Date && r.TimeIn.Date <= endDate.Date)
                .ToList();
                lview.ItemsSource = filtered;

              
                
                // Example: shifts of 8.0 and 7.5 hours give totalTW 15.5; PTO of 8 and sick time
                // of 4 make TTO 12, and TPH 27.5.
                totalTW = filtered.Sum(r => r.TimeWorked);
                
                TotalTimeWorked.Text = $"Total Time Worked for the selected period: ";
                CalculatedTimeWorked.Text = $"{totalTW:0.00} hours";

                var totalHoursTO = AllRecordsTO
.Where(r => r.Datet.Date >= startDate.Date && r.Datet.Date <= endDate.Date)
.ToList();
                pto = totalHoursTO.Sum(r => r.NewPto);
                sto = totalHoursTO.Sum(r => r.NewSto);
                TTO = pto + sto;
                TPH = totalTW + TTO;
                // pto and sto use default double formatting in the current culture, while the
                // other totals are fixed to two decimals.
                PTOrequest.Text = "Paid Time Off: " + pto + " hours";
                STOrequest.Text = "Sick Time Off: " + sto + " hours";
                PayrollTotal.Text = $"Total Payroll hours: {TPH:0.00} hours";

            }
        }

        private async Task ShowDialog(string title, string message)
        {
            // XamlRoot must be set for a ContentDialog to show in WinUI 3, and only one
            // ContentDialog can be open at a time.
            var dialog = new ContentDialog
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
