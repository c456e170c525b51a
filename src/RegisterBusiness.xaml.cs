/*
 * Registers a business in remote storage or finds an existing one, then links this computer to it
 * by writing the business's storage prefix to a local cnamez.txt. Both paths build the same key
 * prefix from the company name and ZIP: spaces and apostrophes become underscores, then an
 * underscore and the ZIP are added. Registration appends rows to the company-info CSV and the
 * Admin license CSV, and creates an Admin timesheet if there is none. Search takes two clicks, and
 * the search button's Content text holds the state between them. Both paths then write a PDF, show
 * a dialog and navigate to ManageLicense.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Timesheet_WinUI3
{
    public sealed partial class RegisterBusiness : Page
    {
        /// <summary>
        /// Sets up the page and subscribes Page_Loaded to set the initial focus and address mode.
        /// </summary>
        public RegisterBusiness()
        {
            this.InitializeComponent();
            // QuestPDF needs a license type before it will generate a document, so this is set
            // here, before either save method can run.
            QuestPDF.Settings.License = LicenseType.Community;
            this.Loaded += Page_Loaded;
        }

        /// <summary>
        /// Runs once. It unsubscribes itself, so a later Loaded event will not move focus again or
        /// re-check the US option.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            CompanyName.Focus(FocusState.Programmatic);
            // Starts in US mode; RegisterButton_Click reads usAdd to choose the required fields
            // and the CSV layout.
            usAdd.IsChecked = true;
            this.Loaded -= Page_Loaded;
        }

        // ------------------------------------------------------
        //  GoButton_Click, SearchButton_Click, RadioButton_Checked, etc.
        // ------------------------------------------------------

        private void GoButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggle visibility based on whether user picks "Register" vs. "Search"
            if (registerNewB.IsChecked == true)
            {
                // The register choice hides the option and search panels and moves focus to
                // CompanyName so typing can start at once.
                optionGrid.Visibility = Visibility.Collapsed;
                searchGrid.Visibility = Visibility.Collapsed;
                CompanyName.Focus(FocusState.Programmatic);
            }

            // This is a separate if, not an else-if, but the two radio buttons are checked in
            // turn; if neither is checked, nothing changes.
            if (searchRegisteredB.IsChecked == true)
            {
                optionGrid.Visibility = Visibility.Collapsed;
                searchGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Two-stage handler keyed on the button's Content text. The first click ("Search") checks
        /// that ci.csv exists under the computed prefix. The second click ("Add this computer to
        /// your Business") writes the local files and navigates away.
        /// </summary>
        private async void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while awaiting, so a second click cannot start another download during the
            // first.
            searchButton.IsEnabled = false;
            ZipProgress.Visibility = Visibility.Visible;
            ZipProgress.IsActive = true;

            // Trimmed to match RegisterButton_Click; the user must type the name and ZIP exactly
            // as registered, or the derived key differs.
            string cName = searchCName.Text.Trim();
            string zCode = searchZCode.Text.Trim();

            // 1) Build local path
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            // Paths are joined with a literal backslash under the common Documents folder, giving
            // a Windows-style path.
            string tsFolderPath = localAppData + @"\Timesheetlicensedata";
            string cNameFilePath = tsFolderPath + @"\cnamez.txt";

            // 2) Build final B2 key => "companyName_ZIP/Evrazo/Timesheetdata/ci/ci.csv"
            string sanitizedName = cName.Replace(" ", "_")
                                        .Replace("'", "_");
            // Example: "Acme's Shop" with ZIP "12345" gives "Acme_s_Shop_12345". Only spaces and
            // apostrophes are replaced, the same as in RegisterButton_Click.
            string companyFolder = sanitizedName + "_" + zCode;

            // B2 path
            string internalPath = "Evrazo/Timesheetdata/ci/ci.csv";
            // Continuing the example: "Acme_s_Shop_12345/Evrazo/Timesheetdata/ci/ci.csv".
            string fullKey = $"{companyFolder}/{internalPath}";

            // 3) Instantiate B2 service
            var b2 = new B2StorageService();

            // If SearchButton says "Search", we attempt to locate existing data
            if (searchButton.Content.ToString() == "Search")
            {
                // Every exception, including the one thrown below for blank content, ends in the
                // same "not found" dialog.
                try
                {
                    // 4) Download from B2
                    string ciContent = await b2.DownloadTextAsync(fullKey);

                    // A null, empty or whitespace-only download counts as no registration.
                    if (string.IsNullOrWhiteSpace(ciContent))
                        throw new Exception("File not found or empty");
                    else
                    {
                        // success => read company name from the content
                        string cNameResult = GetCompanyName.CompanyNameFromContent(ciContent);

                        // Show new label or info
                        searchInfo.Text = $"SUCCESS! Company Information found: {cNameResult}";
                        // Re-enabled so the user can make the second click, which the new Content
                        // text routes to the other branch.
                        searchButton.IsEnabled = true;

                        ZipProgress.Visibility = Visibility.Collapsed;
                        ZipProgress.IsActive = false;

                        // Switch the button to "Add this computer..."
                        searchButton.Content = "Add this computer to your Business";
                    }
                }
                catch (Exception)
                {
                    // If F.N. or path error => not found
                    searchButton.IsEnabled = true;
                    // The spinner is hidden before the dialog is awaited, so it does not stay on
                    // behind the dialog.
                    ZipProgress.Visibility = Visibility.Collapsed;
                    ZipProgress.IsActive = false;

                    await ShowDialog("Oops",
                        "Business Information not found. If your Business is already registered, please enter the Business information exactly as it is on the registration information page.");
                    // The Content text stays "Search", so the user can correct the fields and try
                    // again.
                    return;
                }
            }

            // If the user clicks "Add this computer..."
            else if (searchButton.Content.ToString() == "Add this computer to your Business")
            {
                // 3) store local cnamez.txt
                Directory.CreateDirectory(tsFolderPath);
                // cnamez.txt holds only the prefix, such as "Acme_s_Shop_12345", and
                // File.WriteAllText replaces any earlier contents.
                File.WriteAllText(cNameFilePath, companyFolder);

                // 4) generating pdf
                await SaveCompanyInfoToRealPdf(cName, zCode);

                // 5) final: show message & navigate
                await ShowDialog("Success",
                    "This computer is successfully added to your Business. You will now complete the final step by activating the software on this computer. On the next page, select the free trial option if this is your first time using the App or activate your license if you already have a license key and Unlock key. Please contact your System Administrator if you are not sure which option to select.");

                // The button was disabled at the start of this click and stays disabled, since the
                // page navigates away next.
                ZipProgress.Visibility = Visibility.Collapsed;
                ZipProgress.IsActive = false;

                // Switch to next page
                Frame.Navigate(typeof(ManageLicense));
            }
        }

        /// <summary>
        /// Switches the ZIP, city and state boxes by the checked button's Tag. "nonUS" disables
        /// them; any other tag enables them. Disabling does not clear their text, but non-US rows
        /// never include these values.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton rb)
            {
                if (rb.Tag.ToString() == "nonUS")
                {
                    // disable UI
                    ZipBox.IsEnabled = false;
                    CityBox.IsEnabled = false;
                    StateBox.IsEnabled = false;
                }
                else
                {
                    // enable UI
                    ZipBox.IsEnabled = true;
                    CityBox.IsEnabled = true;
                    StateBox.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Called whenever the text in EmailBox changes.
        /// We check if it's a valid email. If not, show an error.
        /// </summary>
        public void EmailBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Validate the entire text box contents each time it changes:
            if (!EmailValidator.IsValidEmail(emailBox.Text))
            {
                // ZipError is shared with the ZIP lookup and the registration messages, so
                // whichever runs last sets the text shown.
                ZipError.Text = "Invalid email address. Please enter a valid email.";
                ZipError.Visibility = Visibility.Visible;
            }
            else
            {
                // A valid address clears and hides the message, even one set by another handler.
                ZipError.Text = "";
                ZipError.Visibility = Visibility.Collapsed;
            }
        }

        // ------------------------------------------------------
        //  RegisterButton_Click: create or update CSV in Backblaze B2
        // ------------------------------------------------------
        private async void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            // Validates the form, checks any existing registration against its current Admin
            // password, and uploads the CSV files in order: ci, tsl, ts. It then writes cnamez.txt
            // and the PDF, and navigates. Every validation failure or exception re-enables the
            // button and shows a message in ZipError.
            registerButton.IsEnabled = false;
            ZipProgress.Visibility = Visibility.Visible;
            ZipProgress.IsActive = true;

            var b2 = new B2StorageService();

            // 1) Gather user form info
            string cName = CompanyName.Text.Trim();
            string cAddress = CompanyAddress.Text.Trim();
            string cityN = CityBox.Text.Trim();
            string stateN = StateBox.Text.Trim();
            string zCode = ZipBox.Text.Trim();
            string newUsernameOnForm = AdminUsername.Text.Trim(); // We ignore for Admin
            string newPassword = AdminPassword.Text;
            string emailA = emailBox.Text.Trim();
            // The license row always uses this fixed user name, whatever was typed in the form.
            string newUsername = "Admin";
            // The leave balances of a new Admin row are written as zero.
            string paidTimeoff = "0";
            string sickTimeoff = "0";
            // dateR is put into the CSV row through string interpolation, so it takes the current
            // culture's date and time format.
            DateTime dateR = DateTime.Now;
            string NewPto = "0";
            string NewSto = "0";
            // Datet uses the invariant culture, with month and day without leading zeros and slash
            // separators whatever the system locale.
            string Datet = DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture);

            // 2) Build local path
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            string tsFolderPath = localAppData + @"\Timesheetlicensedata";
            string cNameFilePath = tsFolderPath + @"\cnamez.txt";

            // 3) Construct final B2 key => "companyName_ZIP/Evrazo/Timesheetdata/ci/ci.csv"
            string sanitizedName = cName.Replace(" ", "_")
                                        .Replace("'", "_");
            // The same derivation as in SearchButton_Click, so a later search with the same name
            // and ZIP finds this registration.
            string companyFolder = sanitizedName + "_" + zCode;

            // B2-based path
            string ciInternalPath = "Evrazo/Timesheetdata/ci/ci.csv";
            // The license file and the timesheet file both live under fixed Admin.csv names in
            // separate tsl and ts folders.
            string tslInternalPath = "Evrazo/Timesheetdata/tsl/Admin.csv";
            string tsInternalPath = "Evrazo/Timesheetdata/ts/Admin.csv";

            string ciKey = $"{companyFolder}/{ciInternalPath}";

            string tslKey = $"{companyFolder}/{tslInternalPath}";

            string tsKey = $"{companyFolder}/{tsInternalPath}";

            // Validate
            if (!EmailValidator.IsValidEmail(emailA))
            {
                // The email is checked first. On failure the box is cleared and the spinner
                // stopped before returning.
                registerButton.IsEnabled = true;
                ZipProgress.Visibility = Visibility.Collapsed;
                ZipProgress.IsActive = false;
                ZipError.Text = "Invalid email address. Please enter a valid email.";
                ZipError.Visibility = Visibility.Visible;
                emailBox.Text = "";
                return;
            }

            // Non-US registrations need only name, address, password and email. The ZIP, city and
            // state are checked only for US.
            bool isUs = usAdd.IsChecked == true;
            // The password is not trimmed when read, but a whitespace-only password still fails
            // here.
            if ((isUs && (string.IsNullOrWhiteSpace(cName) ||
                          string.IsNullOrWhiteSpace(cAddress) ||
                          string.IsNullOrWhiteSpace(zCode) ||
                          string.IsNullOrWhiteSpace(newPassword) ||
                          string.IsNullOrWhiteSpace(cityN) ||
                          string.IsNullOrWhiteSpace(stateN) ||
                          string.IsNullOrWhiteSpace(emailA))) ||
                (!isUs && (string.IsNullOrWhiteSpace(cName) ||
                           string.IsNullOrWhiteSpace(cAddress) ||
                           string.IsNullOrWhiteSpace(newPassword) ||
                           string.IsNullOrWhiteSpace(emailA))))
            {
                registerButton.IsEnabled = true;
                ZipProgress.Visibility = Visibility.Collapsed;
                ZipProgress.IsActive = false;
                ZipError.Text = "Missing information. Please read the instructions and complete all required information to proceed.";
                ZipError.Visibility = Visibility.Visible;
                return;
            }

            // Failures anywhere below, including those rethrown by the inner handlers, end in the
            // catch at the bottom, which shows "Error: " plus the message.
            try
            {
                ZipError.Text = "";
                registerButton.IsEnabled = false;
                ZipProgress.Visibility = Visibility.Visible;
                ZipProgress.IsActive = true;

                // 4) CI.csv logic
                var ciBuilder = new StringBuilder();
                // Download to check if exists
                string ciContent = await b2.DownloadTextAsync(ciKey);
                // A file that exists but is empty counts as absent, so it is overwritten with a
                // fresh header.
                bool ciFileExists = !string.IsNullOrEmpty(ciContent);

                // A registered Business is registered again only with its current Admin password
                if (ciFileExists)
                {
                    // Splits on both CRLF and LF and drops blank lines. More than one row means a
                    // header plus at least one data row; the last row is taken as the current
                    // Admin row, since each registration appends there.
                    string[] adminRows = (await b2.DownloadTextAsync(tslKey) ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    string[] adminFields = adminRows.Length > 1 ? adminRows[adminRows.Length - 1].Split(',') : Array.Empty<string>();
                    // Field 1 is the Password column. Example:
                    // "Username,Password,...\nAdmin,<hash>,0,0,0,0,..." gives two rows, and the
                    // hash is checked. If the file is missing or holds only a header, there is no
                    // check and registration goes on.
                    if (adminFields.Length >= 2 && !PasswordHasher.Verify(newPassword, adminFields[1]))
                    {
                        registerButton.IsEnabled = true;
                        ZipProgress.Visibility = Visibility.Collapsed;
                        ZipProgress.IsActive = false;
                        ZipError.Text = "This Business is already registered. Enter its current Admin password to register it again, or search for it to add this computer.";
                        ZipError.Visibility = Visibility.Visible;
                        return;
                    }
                }

                // The header is written only for a new file, so merging never repeats it.
                if (!ciFileExists)
                {
                    if (isUs)
                        ciBuilder.AppendLine("CompanyName,CompanyAddress,CompanyCity,CompanyState,CompanyZipCode,CompanyEmail,RegisterDate");
                    else
                        ciBuilder.AppendLine("CompanyName,CompanyAddress,CompanyEmail,RegisterDate");
                }
                // A value holding a comma or quote is quoted, so it stays one field
                static string Field(string value) => value.Contains(',') || value.Contains('"') ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
                // Field quotes any value holding a comma or a double quote and doubles its quotes.
                // "Acme, Inc" becomes "\"Acme, Inc\"" and 5"Ltd becomes "\"5\"\"Ltd\"". dateR is
                // not passed through it.
                if (isUs)
                    ciBuilder.AppendLine($"{Field(cName)},{Field(cAddress)},{Field(cityN)},{Field(stateN)},{Field(zCode)},{Field(emailA)},{dateR}");
                else
                    ciBuilder.AppendLine($"{Field(cName)},{Field(cAddress)},{Field(emailA)},{dateR}");

                // Merge existing content if found
                if (ciFileExists)
                {
                    // The old content goes in front, with trailing whitespace trimmed and one "\n"
                    // added, so the new row comes last. "H\nrow1\r\n" becomes "H\nrow1\n" plus the
                    // new row.
                    ciBuilder.Insert(0, ciContent.TrimEnd() + "\n");
                }

                // Upload updated CI file
                try
                {
                    // The company file is uploaded before the license file. A failure after this
                    // point leaves the new CI row in storage.
                    await b2.UploadTextAsync(ciBuilder.ToString(), ciKey);

                    // 5) user_license logic (Admin)
                    var tslBuilder = new StringBuilder();
                    // Check existing
                    string existingTSL = await b2.DownloadTextAsync(tslKey);
                    // As with ci.csv, empty content counts as no file.
                    bool tslExists = !string.IsNullOrEmpty(existingTSL);

                    if (!tslExists)
                    {
                        // The column order here is what the re-registration check reads: Password
                        // is the second field.
                        tslBuilder.AppendLine("Username,Password,paidTimeoff,sickTimeoff,NewPto,NewSto,Datet");
                    }
                    // We always use "Admin" for the TSL user name
                    tslBuilder.AppendLine($"{newUsername},{PasswordHasher.Hash(newPassword)},{paidTimeoff},{sickTimeoff},{NewPto},{NewSto},{Datet}");

                    // Merge if exists
                    if (tslExists)
                    {
                        // The same merge, so the newest Admin row with the freshly hashed password
                        // is last, where the check above looks for it.
                        tslBuilder.Insert(0, existingTSL.TrimEnd() + "\n");
                    }

                    // Upload user license file
                    await b2.UploadTextAsync(tslBuilder.ToString(), tslKey);

                    // Also create Admin’s timesheet file if not exists
                    string existingTS = await b2.DownloadTextAsync(tsKey);
                    // The timesheet is created only when missing. An existing one is left
                    // untouched, so registering again keeps its recorded entries.
                    bool tsExists = !string.IsNullOrEmpty(existingTS);

                    if (!tsExists)
                    {
                        var tsBuilder = new StringBuilder();
                        tsBuilder.AppendLine("TimeIn,TimeOut,TimeWorked");
                        // A new timesheet holds only the header line.
                        await b2.UploadTextAsync(tsBuilder.ToString(), tsKey);
                    }

                    // 6) store local cnamez.txt
                    Directory.CreateDirectory(tsFolderPath);
                    // The local link is written only after every upload has succeeded.
                    File.WriteAllText(cNameFilePath, companyFolder);

                    ZipError.Text = "Registration successful!";
                    ZipError.Visibility = Visibility.Visible;
                }
                catch (Amazon.S3.AmazonS3Exception ex)
                    when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // Both handlers rethrow unchanged, so any upload failure reaches the outer
                    // catch.
                    throw;
                }
                catch (Exception)
                {
                    throw;
                }

                // 7) final QuestPDF
                await SaveCompanyInfoToRealPdf(cName, zCode);

                // The button stays disabled after success, because navigation follows the dialog.
                registerButton.IsEnabled = false;
                ZipProgress.Visibility = Visibility.Collapsed;
                ZipProgress.IsActive = false;

                await ShowDialog("Company Registration Successful",
    "You have successfully registered your company information and set up your Admin password. Administrator privileges are only available if you login with user name = Admin. The Admin user name cannot be changed but you may change the Admin password at any time from the menu ADMIN -> Manage Users. You can also print the Company Information report from the menu ADMIN -> Manage Users. This information is required for joining other computers to this company. You are now required to activate your software license for this computer on the next screen as the final step before you login.");

                // Navigation waits until the dialog is closed, because ShowDialog is awaited.
                Frame.Navigate(typeof(ManageLicense));
            }
            catch (Exception ex)
            {
                // Restores the button and hides the spinner so the user can correct the input and
                // retry.
                registerButton.IsEnabled = true;
                ZipProgress.Visibility = Visibility.Collapsed;
                ZipProgress.IsActive = false;
                ZipError.Text = "Error: " + ex.Message;
                ZipError.Visibility = Visibility.Visible;
            }
        }

        // ------------------------------------------------------
        //  PDF creation
        // ------------------------------------------------------
        public async Task SaveCompanyInfoToRealPdf(string companyName, string zipCode)
        {
            // Uses the same folder as cnamez.txt; both callers create it with
            // Directory.CreateDirectory before calling here.
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            string tsFolderPath = localAppData + @"\Timesheetlicensedata";
            string pdfFilePath = tsFolderPath + @"\companyInfo.pdf";

            // Builds one A4 page with the name, the ZIP and a distribution note, and writes it
            // straight to companyInfo.pdf. This runs synchronously on the calling thread.
            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(2, Unit.Centimetre);
                    page.Content().Column(column =>
                    {
                        column.Item()
                              .AlignCenter()
                              .Text("Company Registration Information")
                              .FontSize(24).Bold();
                        column.Item()
                              .Text($"Company Name: {companyName}")
                              .FontSize(18);
                        column.Item()
                              .Text($"Zip Code: {zipCode}")
                              .FontSize(18);
                        column.Item()
                              .Text("Print or save this page and distribute to all Admins or Users that are delegated to install this App on user computers. This information is needed to search for, and add other computers to this business.")
                              .FontSize(14);
                    });
                });
            }).GeneratePdf(pdfFilePath);
        }

        /// <summary>
        /// Asks the user for a save location and writes a similar one-page PDF there, then opens
        /// it. Nothing is written if the picker is cancelled.
        /// </summary>
        public async Task SaveCompanyInfoToRealPdfAndOpenAsync(string companyName, string zipCode)
        {
            // 1) Let the user pick a place to save
            var picker = new Windows.Storage.Pickers.FileSavePicker();
            // In a desktop WinUI 3 app the picker needs an owner window. Its handle comes from
            // App.MainWindowInstance and is attached with InitializeWithWindow.
            var hWnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindowInstance);
            WinRT.Interop.InitializeWithWindow.Initialize(picker, hWnd);

            picker.SuggestedStartLocation
                = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;
            picker.FileTypeChoices.Add("PDF File",
                                       new List<string> { ".pdf" });
            picker.SuggestedFileName = "CompanyRegistration";

            // The user picks a location & filename
            var pickedFile = await picker.PickSaveFileAsync();
            // PickSaveFileAsync returns null when the user cancels.
            if (pickedFile is null)
            {
                // The user canceled
                return;
            }

            // 2) Build the PDF document in memory
            var pdfDocument = Document.Create(container =>
            {
                // Built like SaveCompanyInfoToRealPdf, but with a shorter title and note; the
                // layout is held in memory until written.
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(2, Unit.Centimetre);

                    page.Content().Column(column =>
                    {
                        column.Item()
                              .AlignCenter()
                              .Text("Company Registration")
                              .FontSize(24).Bold();
                        column.Item()
                              .Text($"Company Name: {companyName}")
                              .FontSize(18);
                        column.Item()
                              .Text($"Zip Code: {zipCode}")
                              .FontSize(18);
                        column.Item()
                              .Text("Print this page and distribute to all Admins or Users that are delegated to install this App on user computers.")
                              .FontSize(14);
                    });
                });
            });

            // 3) Write PDF bytes to the pickedFile
            using (var stream = await pickedFile.OpenStreamForWriteAsync())
            {
                // The document is rendered into the picked file's stream, and the using block
                // disposes the stream when writing ends.
                pdfDocument.GeneratePdf(stream);
            }

            // 4) Open the newly saved file in the user's default viewer:
            string fileUrl = new Uri(pickedFile.Path).AbsoluteUri;
            // The path becomes a file URI. UseShellExecute lets the shell open it in the default
            // PDF viewer rather than running it as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = fileUrl,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Shows a modal message with a single OK button. ContentDialog in WinUI 3 needs the page's
        /// XamlRoot to know where to appear.
        /// </summary>
        private async Task ShowDialog(string title, string message)
        {
            var dialog = new ContentDialog
            {
                Title = title,
                Content = message,
                CloseButtonText = "OK",
                XamlRoot = this.XamlRoot,
                Style = (Style)Resources["CustomStyleKey"]
            };
            // Returns once the user closes the dialog, so callers can order UI steps after it.
            await dialog.ShowAsync();
        }

        // ------------------------------------------------------
        //  ZipBox_TextChanged: do a web API to get city/state
        // ------------------------------------------------------
        private async void ZipBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A lookup runs only when the trimmed text is exactly five characters; it does not
            // check that they are digits.
            string zip = ZipBox.Text.Trim();
            if (zip.Length == 5)
            {
                ZipProgress.Visibility = Visibility.Visible;
                ZipProgress.IsActive = true;
                ZipError.Visibility = Visibility.Collapsed;
                // The spinner stays visible while the lookup service is awaited; the result is a
                // nullable pair with City and State.
                var result = await ZipCodeLookupService.GetCityStateByZipAsync(zip);
                ZipProgress.IsActive = false;
                ZipProgress.Visibility = Visibility.Collapsed;
                // A null result clears any earlier city and state and shows "ZIP not found" in the
                // shared ZipError.
                if (result != null)
                {
                    // Found
                    CityBox.Text = result.Value.City;
                    StateBox.Text = result.Value.State;
                    ZipError.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Not found
                    CityBox.Text = "";
                    StateBox.Text = "";
                    ZipError.Visibility = Visibility.Visible;
                    ZipError.Text = "ZIP not found";
                }
            }
            else
            {
                // Any other length, such as a fourth or sixth character, clears the city and
                // state, even if they were filled in.
                CityBox.Text = "";
                StateBox.Text = "";
                ZipError.Visibility = Visibility.Collapsed;
                ZipProgress.IsActive = false;
                ZipProgress.Visibility = Visibility.Collapsed;
            }
        }
    }
}
