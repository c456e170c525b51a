/*
 * Holds one timesheet row whose clock-out time may be null.
 */
using System;

namespace Timesheet_WinUI3
{
    public class CsvDataLD
    {
        public DateTime TimeIn { get; set; }
        public DateTime? TimeOut { get; set; }
        public double TimeWorked { get; set; }
    }
}
