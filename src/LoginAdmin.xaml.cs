/*
 * Shows and edits one employee's timesheet record, where the employee name comes in as the
 * navigation parameter. The storage path is built from a company name read from a local file, and
 * the CSV is downloaded through B2StorageService. The last row fills the password and time-off
 * boxes, and every valid dated row goes into the list. Saving appends a new row built from the
 * last one and then reloads both views. EmployeeName.Text selects the file for every load and
 * save, so it must be set before any of them run.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;



namespace Timesheet_WinUI3
{
    public sealed partial class LoginAdmin : Page
    {
        public ObservableCollection<UserProfileAdmin> UserProfilesAdmin { get; } = new ObservableCollection<UserProfileAdmin>();
        /// <summary>
        /// Rebuilt from scratch on each LoadTodaysRecords call, then copied into the bound
        /// collection.
        /// </summary>
        List<UserProfileAdmin> AllRecordsAdmin = new List<UserProfileAdmin>();

        /// <summary>
        /// Bound to lview; cleared and refilled rather than replaced, so the same instance stays
        /// the ItemsSource.
        /// </summary>
        private ObservableCollection<UserProfileAdmin> todaysRecordsObservableAdmin = new ObservableCollection<UserProfileAdmin>();
        public ObservableCollection<UserProfileAdmin> Items { get; set; } = new ObservableCollection<UserProfileAdmin>();

        public LoginAdmin()
        {
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Get the parameter (employee name)
            EmployeeName.Text = e.Parameter.ToString();

            // LoadTodaysRecords is async void and is not awaited, so it returns at its first await
            // and the list can fill after the company name has loaded.
            await LoadUserProfiles();
            LoadTodaysRecords();

            B2StorageService storageService = new B2StorageService();


            // Company info lives at {company}/Evrazo/Timesheetdata/ci/ci.csv, where the company
            // prefix is read from cnamez.txt under the shared documents folder.
            string filePath = GetCompanyNameLocal.CompanyNameFromFile(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata", "cnamez.txt")) + "/Evrazo/Timesheetdata/ci/ci.csv";
            string content = await storageService.DownloadTextAsync(filePath);

            // Only null falls back to the placeholder text; an empty string is still passed to the
            // parser.
            if (content != null)
            {
                string companyName = GetCompanyName.CompanyNameFromContent(content);
                CompanyName.Text = companyName;
            }
            else
            {
                CompanyName.Text = "Company not found";
            }
        }


        public async void LoadTodaysRecords()
        {


            string filename = EmployeeName.Text.Trim();

            string filePath = GetCompanyNameLocal.CompanyNameFromFile(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata", "cnamez.txt")) + "/Evrazo/Timesheetdata/tsl/" + filename + ".csv";

            B2StorageService storageService = new B2StorageService();


            string content= await storageService.DownloadTextAsync(filePath);

            if (string.IsNullOrWhiteSpace(content))
                return;
                
            // Both line-ending styles are split, and empty entries are dropped, so blank lines
            // never count as rows.
            var lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);


            // Clear existing items
            AllRecordsAdmin.Clear();
          

            foreach (var line in lines.Skip(1)) // Skip header
            {

                var parts = line.Split(',');

              
               // A row is kept only if it has at least seven columns and column 6 parses as
               // M/d/yyyy; a date in any other form drops the row without an error.
               if (parts.Length >= 7 && // Ensure there are enough columns
                   DateTime.TryParseExact(parts[6], "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime Datet))
               {
                 
                

                    double Pto = 0;
                    // If parsing fails, the out value is 0, so a bad number shows as zero rather
                    // than skipping the row.
                    double.TryParse(parts[4], NumberStyles.Float, CultureInfo.InvariantCulture, out Pto);
                    double Sto = 0;
                    double.TryParse(parts[5], NumberStyles.Float, CultureInfo.InvariantCulture, out Sto);
                    double PaidTimeoff = 0;
                    double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out PaidTimeoff);
                    double SickTimeoff = 0;
                    double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out SickTimeoff);





               
                // Column map: 2 to PaidTimeoff, 3 to SickTimeoff, 4 to NewPto, 5 to NewSto, and 6
                // to the date, which is re-formatted from the parsed value.
                AllRecordsAdmin.Add(new UserProfileAdmin
                {

                    NewPto = Pto,
                    NewSto = Sto,
                    PaidTimeoff = PaidTimeoff,
                    SickTimeoff = SickTimeoff,
                    Datet = Datet.ToString("M/d/yyyy")
                });


               }
            }
            

            // Clear existing items
            todaysRecordsObservableAdmin.Clear();

            // Add items to the ObservableCollection
            foreach (var item in AllRecordsAdmin)
            {
                
                todaysRecordsObservableAdmin.Add(item);
   
            }
            
            lview.ItemsSource = todaysRecordsObservableAdmin;
        }

        private async Task LoadUserProfiles()
        {
            string filename = EmployeeName.Text.Trim();

            string filePath = GetCompanyNameLocal.CompanyNameFromFile(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata", "cnamez.txt")) + "/Evrazo/Timesheetdata/tsl/" + filename + ".csv";


    

            B2StorageService storageService = new B2StorageService();
            string content = await storageService.DownloadTextAsync(filePath);

            if (string.IsNullOrWhiteSpace(content))
               return;

            var lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length == 0)
                return;

            // The last row holds the current state; if the file has only a header line, the header
            // itself is used.
            var lastLine = lines[lines.Length - 1]; // Get the last line

            // Parse data from each line

            var parts = lastLine.Split(',');


                if (parts.Length >= 4) // Ensure there are enough columns
                {
                   
                   
                    PaidTimeOffTextBox.Text = parts[2];
                    SickTimeOffTextBox.Text = parts[3];
                    // Column 1 is shown exactly as stored, before anything passes through
                    // PasswordHasher.
                    PasswordBox.Text = parts[1];

                    
                }
           
        }

        private async Task<bool> SaveChanges()
        {
            string filename = EmployeeName.Text.Trim();
            string companyName = GetCompanyNameLocal.CompanyNameFromFile(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata", "cnamez.txt"));

            // Same per-employee file that both load methods read, so the appended row is what they
            // show next.
            string virtualPath = companyName + "/Evrazo/Timesheetdata/tsl/" + filename + ".csv";

            B2StorageService storageService = new B2StorageService();
            string content = await storageService.DownloadTextAsync(virtualPath);
            if (string.IsNullOrWhiteSpace(content))
                return false;

            var lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
                return false;
            var lastLine = lines[lines.Length - 1]; // Get the last line

            var parts = lastLine.Split(',');


           if (parts.Length >= 4) // Ensure there are enough columns
           {
               // A row with four to six columns is padded to seven, and the new slots are null.
               // string.Join writes those as empty, so a 5-column row becomes 7 fields.
               if (parts.Length < 7)
                   Array.Resize(ref parts, 7);
                   
               parts[2] = PaidTimeOffTextBox.Text;
               parts[3] = SickTimeOffTextBox.Text;
               // The new text is passed along with the stored column-1 value, and the result
               // replaces that column.
               parts[1] = PasswordHasher.ForStorage(PasswordBox.Text, parts[1]);
                    
               parts[4] = "0";
               parts[5] = "0";
               // Written in the same M/d/yyyy invariant format that LoadTodaysRecords requires, so
               // the new row passes its filter and shows in the list.
               parts[6] = DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture);

               // A comma typed into any of the text boxes becomes an extra column in the joined
               // row.
               string newline = string.Join(",", parts);


               // The file is only appended to, so earlier rows stay as history and the new row
               // becomes the last line.
               await storageService.AppendTextAsync(virtualPath, newline);
                

               // Re-load the data to refresh the list immediately
               await LoadUserProfiles();
               // Not awaited, so true is returned before the list has refreshed.
               LoadTodaysRecords();

               return true;
           }
           return false;
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            bool saved;
            // Any exception from download, hashing or append is reported the same way as a false
            // result.
            try { saved = await SaveChanges(); } catch (Exception) { saved = false; }
            await ShowDialog(saved ? "Success" : "Error", saved ? "Saved Successfully." : "The changes could not be saved. Please try again.");
        }

        private void AdminButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the page that navigated here, which supplied the employee name.
            Frame.GoBack();
        }

        private void ShowPassword_Click(object sender, RoutedEventArgs e)
        {
            // PasswordBox is a text field whose visibility is toggled. The button label tells the
            // user which action comes next.
            if (PasswordBox.Visibility == Microsoft.UI.Xaml.Visibility.Collapsed)
            {
                PasswordBox.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                ShowPassword.Content = "Hide Password";
            }
            else
            {
                PasswordBox.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                ShowPassword.Content = "Edit Password";
            }
        }
    
    private async Task ShowDialog(string title, string message)
        {
            var dialog = new ContentDialog
            {
                Title = title,
                Content = message,
                CloseButtonText = "OK",
                XamlRoot = this.XamlRoot // Required for WinUI 3 desktop apps
            };

            // Awaited so that the click handler finishes only after the user closes the dialog.
            await dialog.ShowAsync();
        }
    }
}
