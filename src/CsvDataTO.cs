/*
 * Carries a username, password and paid and sick time-off values as strings, all defaulting empty.
 */
namespace Timesheet_WinUI3
{
    public class CsvDataTO
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string PaidTimeOff { get; set; } = string.Empty;
        public string SickTimeOff { get; set; } = string.Empty;

    }
}
