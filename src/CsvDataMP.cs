/*
 * Holds one timesheet row whose clock-out must be set, as text.
 */
using System;

namespace Timesheet_WinUI3
{
    public class CsvDataMP
    {
        public DateTime TimeIn { get; set; }
        public required string TimeOut { get; set; }
        public double TimeWorked { get; set; }
    }
}
