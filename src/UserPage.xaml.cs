/*
 * Code-behind for a page that shows the employee name passed in on navigation and routes menu
 * clicks to other pages, forwarding that name so the next page can show it too.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;

namespace Timesheet_WinUI3
{
    public sealed partial class UserPage : Page
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            EmployeeName.Text = e.Parameter.ToString(); // Displays Employee Name 

        }

        public UserPage()
        {
            this.InitializeComponent();
        }

        private void EditMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Navigating to this same page with the current name reloads it, which runs
            // OnNavigatedTo again.
            Frame.Navigate(typeof(UserPage), EmployeeName.Text);
        }

        private void ViewMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            // No parameter is passed here, unlike the other handlers.
            Frame.Navigate(typeof(ViewPage));
        }

        private void MainPage_ButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(MainPage), EmployeeName.Text);
        }

        private void Reports_ButtonClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
