using System;
using System.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Timesheet_WinUI3
{
    public partial class App : Application
    {
        /// <summary>
        /// The program's one window; pages hand its handle to the file pickers.
        /// </summary>
        public static Window MainWindowInstance { get; private set; }

        public App()
        {
            this.InitializeComponent();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            MainWindowInstance = new Window();
            Frame rootFrame = new Frame();
            MainWindowInstance.Content = rootFrame;

            // A computer that joined no business yet has no cnamez.txt.
            string cNameFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\Timesheetlicensedata\\cnamez.txt";
            rootFrame.Navigate(File.Exists(cNameFilePath) ? typeof(LoginPage) : typeof(RegisterBusiness));

            MainWindowInstance.Activate();
        }
    }
}
