/*
 * On arrival the page shows the employee name from the navigation parameter, downloads a CSV of
 * records into AllRecords, then downloads a second file and takes a company name from it. Both
 * downloads go through B2StorageService, using a prefix read from a text file under the shared
 * public Documents folder followed by a fixed path. The navigation menu handlers pass the shown
 * name on to the next page, and the other handlers exit the app or open a help page.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media;
using Windows.Storage;

namespace Timesheet_WinUI3
{
    /// <summary>
    /// Four string fields, filled in order from the first four comma-separated columns of each
    /// downloaded line.
    /// </summary>
    public class lRecord
    {
        public string Cn { get; set; } = string.Empty;
        public string Ln { get; set; } = string.Empty;
        public string Da { get; set; } = string.Empty;
        public string Ld { get; set; } = string.Empty;
    }

    public sealed partial class ViewLicenses : Page
    {

        /// <summary>
        /// ObservableCollection raises change notifications, so a bound control updates as
        /// LoadLiAsync clears and adds items.
        /// </summary>
        public ObservableCollection<lRecord> AllRecords { get; set; } = new ObservableCollection<lRecord>();
        
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            EmployeeName.Text = e.Parameter.ToString(); // Displays Employee Name

            // Access licenses data here 
            await LoadLiAsync();

            var b2Service = new B2StorageService();

            string fileUrl = GetCompanyNameLocal.CompanyNameFromFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata" + "\\cnamez.txt") + @"/Evrazo/Timesheetdata/ci/ci.csv";
            string fileContent = await b2Service.DownloadTextAsync(fileUrl);
            // Only a null result falls back; an empty string still goes to GetCompanyName.
            if (fileContent != null)
            {
                CompanyName.Text = GetCompanyName.CompanyNameFromContent(fileContent);
            }
            else
            {
                CompanyName.Text = "Company not found";
            }
        }

        public ViewLicenses()
        {
            this.InitializeComponent();
        }

        private async Task LoadLiAsync()
        {
            string commonDocs = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

            var b2Service = new B2StorageService();

            string fileUrl = GetCompanyNameLocal.CompanyNameFromFile(commonDocs + "\\Timesheetlicensedata" + "\\cnamez.txt") + @"/Evrazo/Timesheetdata/ci/li.csv";
            string fileContent = await b2Service.DownloadTextAsync(fileUrl);
            // On null or empty content the existing records are kept, because Clear runs only
            // inside this branch.
            if (!string.IsNullOrEmpty(fileContent))
            {
                // Splitting on both CR and LF and removing empty entries handles Windows line
                // endings without blank rows, e.g. "a,b,c,d\r\ne,f,g,h" gives two lines.
                string[] lines = fileContent.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                AllRecords.Clear();
                foreach (var line in lines)
                {
                    // Each line needs at least four comma-separated fields; extra fields are
                    // ignored, and a comma inside quotes still splits.
                    var parts = line.Split(',');

                    AllRecords.Add(new lRecord
                    {
                        Cn = parts[0],
                        Ln = parts[1],
                        Da = parts[2],
                        Ld = parts[3]
                    });
                }
            }
        }

        private void HomeMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(MainPage), EmployeeName.Text);
        }

        private void ManageUsersMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(TimeOffPage), EmployeeName.Text);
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
            string url = @"http://localhost:3000/help";
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true // This is necessary to open URLs with the default browser
            });
        }

        private async Task ShowDialog(string title, string message)
        {
            // WinUI 3 needs XamlRoot set on a ContentDialog so it knows which window to show in.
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
