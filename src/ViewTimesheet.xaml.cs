/*
 * Page that binds to a view model of observable items and sends the EmployeeName text on to other
 * pages; each button handler navigates the hosting Frame with that text as the parameter.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.ObjectModel;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Timesheet_WinUI3
{
    public sealed partial class ViewTimesheet : Page
    {
        public CsvViewModelVT ViewModelUserVT { get; } = new CsvViewModelVT();

        public ViewTimesheet()
        {
            this.InitializeComponent();
        }

        private void EditMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(UserPage), EmployeeName.Text);
        }

        private void ViewMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(ViewPage), EmployeeName.Text);
        }

        private void MainPage_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Despite the handler's name, this opens TimeOffPage.
            Frame.Navigate(typeof(TimeOffPage), EmployeeName.Text);
        }

        public class CsvViewModelVT
        {
            /// <summary>
            /// Starts as an empty collection, so bindings have a list before any rows are added.
            /// </summary>
            public ObservableCollection<CsvDataMP> Items { get; set; } = new ObservableCollection<CsvDataMP>();
        }
        /// <summary>
        /// Required properties must be set when an instance is created.
        /// </summary>
        public class CsvDataMPVT
        {
            public required string TimeIn { get; set; }
            public required string TimeOut { get; set; }
            public required string TimeWorked { get; set; }
        }
    }
}
