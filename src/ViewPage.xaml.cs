/*
 * Shows an employee's paid time-off balance and lets them draw hours from it, keeping the ledger
 * in a CSV file in remote storage. On arrival the page takes the employee name from the navigation
 * parameter. It then fills the balance from the last row of that employee's file, and the company
 * label from a separate company-info file. Each storage path begins with a company name read from
 * a local text file under the common documents folder. Saving downloads the ledger again, checks
 * the request against the latest balance, appends a new row and uploads the whole file.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Timesheet_WinUI3
{
    public sealed partial class ViewPage : Page
    {
        public ViewPage()
        {
            InitializeComponent();
            // The "f" format gives the long date with short time in the current culture.
            DateTimeNow.Text = DateTime.Now.ToString("f");
        }


        private void HomeMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Each navigation handler passes the displayed employee name as the parameter, the
            // same way this page receives it in OnNavigatedTo.
            Frame.Navigate(typeof(MainPage), EmployeeName.Text);
        }

        private void ManageUsersMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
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


        private void About_ButtonClick(object sender, RoutedEventArgs e)
        {
            string url = "https://www.vendor-help.example/help";
            // UseShellExecute hands the address to the shell, which opens it in the default
            // browser instead of trying to run it as an executable.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // The name must be set before LoadCsvTO runs, because that method builds the ledger
            // path from it.
            EmployeeName.Text = e.Parameter.ToString();
            // LoadCsvTO is async void and not awaited, so its download overlaps with the
            // company-info download below.
            LoadCsvTO();
            B2StorageService storageService = new B2StorageService();
            string virtualPath = (GetCompanyNameLocal.CompanyNameFromFile(Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)+ "\\Timesheetlicensedata"), "cnamez.txt"))) + "/Evrazo/Timesheetdata/ci/ci.csv";
            string content = await storageService.DownloadTextAsync(virtualPath);
            // A null download shows a placeholder instead of parsing.
            CompanyName.Text = content != null ? GetCompanyName.CompanyNameFromContent(content) : "Company not found";
        }


        /// <summary>
        /// Only the last row counts: it carries the running balance in column 2. Earlier rows are
        /// history.
        /// </summary>
        public async void LoadCsvTO()
        {
            B2StorageService storageService = new B2StorageService();
            string companyName = GetCompanyNameLocal.CompanyNameFromFile(Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata"), "cnamez.txt"));
            string virtualPath = companyName + "/Evrazo/Timesheetdata/tsl/" + EmployeeName.Text + ".csv";
            string content = await storageService.DownloadTextAsync(virtualPath);

            // A missing or blank file leaves PaidTO unchanged.
            if (string.IsNullOrWhiteSpace(content))
                return;

            // Split the content by lines
            string[] lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0) return;
            string[] fields = lines[lines.Length - 1].Split(new char[] { ',' });
            // Requires at least four columns, the same threshold Save_ButtonClick uses before
            // writing a row.
            if (fields.Length >= 4)
            {
                PaidTO.Text = fields[2];
            }


        }

        private async void Save_ButtonClick(object sender, RoutedEventArgs e)
        {
            B2StorageService storageService = new B2StorageService();
            string companyName = GetCompanyNameLocal.CompanyNameFromFile(Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata"), "cnamez.txt"));
            string virtualPathTSL = companyName + "/Evrazo/Timesheetdata/tsl/" + EmployeeName.Text + ".csv";
            string content = await storageService.DownloadTextAsync(virtualPathTSL);

            //update tsl
            if (string.IsNullOrWhiteSpace(content))
            {
                await ShowDialog("Error", "File not found on B2 storage.");
                return;
            }
            // Existing rows are kept as they are; a request only appends a row.
            List<string> lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (lines.Count > 0)
            {
                string[] parts = lines[lines.Count - 1].Split(new char[] { ',' });
                // The request is parsed in the current culture, while the stored balance is parsed
                // invariantly because it is written invariantly.
                if (double.TryParse(PaidTime.Text, out double PaidTimeOff))
                {
                    // If the balance fails to parse, it stays 0, so any positive request is
                    // rejected below.
                    double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double paidBalance);

                    // IsFinite rejects NaN and infinity, which TryParse can return.
                    if (!double.IsFinite(PaidTimeOff) || PaidTimeOff < 0)
                    {
                        await ShowDialog("Error", $"Time-off requested must be a valid number.");
                        return;
                    }

                    if (PaidTimeOff > paidBalance)
                    {
                        await ShowDialog("Error", $"Time-off requested is more than Paid Time-Off Balance");
                        return;
                    }

                    if (parts.Length >= 4)
                    {
                        // Padding to seven slots lets indexes 4 to 6 be written; new null slots
                        // join as empty fields.
                        if (parts.Length < 7)
                            Array.Resize(ref parts, 7);
                        // For example, a balance of 40 and a request of 8 give a new row with 32
                        // in column 2 and 8 in column 4.
                        double newPaidBalance = paidBalance - PaidTimeOff;
                        parts[2] = newPaidBalance.ToString(CultureInfo.InvariantCulture);
                        parts[5] = "0";
                        parts[4] = PaidTimeOff.ToString(CultureInfo.InvariantCulture);
                        parts[6] = DateTime.Now.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                        string newLine = string.Join(",", parts);
                        lines.Add(newLine);
                        // Rejoins the rows with the platform newline and a trailing newline, and
                        // the upload replaces the whole file.
                        string updatedCsvContent = string.Join(Environment.NewLine, lines) + Environment.NewLine;
                        await storageService.UploadTextAsync(updatedCsvContent, virtualPathTSL);
                        await ShowDialog("Success", $"Success: Time-off request approved!");
                        // Reloads so PaidTO shows the balance from the row just appended.
                        LoadCsvTO();
                        PaidTime.Text = "0";
                    }

                }
                else
                {
                    await ShowDialog("Error", $"Time-off requested must be a valid number.");
                }
            }
        }

        /// <summary>
        /// WinUI 3 dialogs need the page's XamlRoot. Awaiting ShowAsync keeps callers from opening
        /// a second dialog while one is shown.
        /// </summary>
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
    }
}
