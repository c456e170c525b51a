using System;

namespace Timesheet_WinUI3
{
    /// <summary>
    /// One shift of the attendance report; the times stay strings as read from the timesheet.
    /// </summary>
    public class ReportRecord
    {
        public DateTime Date { get; set; }
        public string TimeIn { get; set; }
        public string TimeOut { get; set; }
        public string TimeWorked { get; set; }
    }
}
