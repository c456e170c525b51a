/*
 * Shows a license key passed in by navigation, along with its remaining days and today's date,
 * then appends a row for this activation to a CSV in remote storage. The remote folder is chosen
 * by a company name read from a local file. Buttons copy the key to the clipboard or move on to
 * the login page.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Documents;
using Windows.UI;
using Microsoft.Win32;
using System;
using System.Text.Json.Nodes;
using System.Security.Cryptography;
using Windows.Storage;
using Windows.Foundation;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using System.Net.Http;
using System.Text.Json;
using Microsoft.UI.Xaml.Media;

using Microsoft.UI.Xaml.Controls.Primitives;

namespace Timesheet_WinUI3;

public sealed partial class LicenseActivated : Page
{
    private string encryptedKey = string.Empty;
   
    public LicenseActivated()
    {
        this.InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {


        // The navigation parameter must be the encrypted key, because a null parameter would throw
        // here before anything is shown.
        encryptedKey = e.Parameter.ToString();
        licenseNo.Text = encryptedKey;

        string decryptedKey = LicenseKeyDecryption.Decrypt(encryptedKey);

        // The validator's count is reduced by 30, so a key reporting 45 days displays "15 days".
        int daysRemaining = LicenseKeyValidator.GetDaysRemaining(decryptedKey) - 30;


        lDuration.Text = daysRemaining.ToString()+" days";
        lDate.Text = DateTime.Now.ToString(@"MM/dd/yyyy");


        string commonDocs = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

        string Folderpath = commonDocs + @"\Timesheetlicensedata" + @"\cnamez.txt";
        string cname = GetCompanyNameLocal.CompanyNameFromFile(Folderpath);

        string machinename = Environment.MachineName;




        string b2Path = cname+"/Evrazo/" + "Timesheetdata" + "/ci/" + "li.csv";
        // The row reuses the displayed strings, so the date is MM/dd/yyyy and the duration keeps
        // its " days" suffix.
        string csvRow = $"{machinename},{encryptedKey},{lDate.Text},{lDuration.Text}\n";

        var b2 = new B2StorageService();
        // Appending is read-then-write: the downloaded text plus the one new line is uploaded in
        // place of the old file.
        string existingCsv = await b2.DownloadTextAsync(b2Path);
        string updatedCsv = existingCsv + csvRow;
        await b2.UploadTextAsync(updatedCsv, b2Path);







    }
    private void saveButton_Click(object sender, RoutedEventArgs e)
    {
        this.Frame.Navigate(typeof(LoginPage));

    }
    private void copyButton_Click(object sender, RoutedEventArgs e)
    {

        DataPackage data = new DataPackage();
        data.SetText(licenseNo.Text);
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(data);
    }
}

/// <summary>
/// Data holder for a user's credentials, paid and sick time-off balances, new values defaulting to
/// 0, and a date string.
/// </summary>
public class UserProfileAdmin
{
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;

    public double PaidTimeoff { get; set; }
    public double SickTimeoff { get; set; }
    public double NewPto { get; set; } = 0;
    public double NewSto { get; set; } = 0;
    public string Datet { get; set; } = string.Empty;
}
