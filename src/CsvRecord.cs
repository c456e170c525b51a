/*
 * Plain data holders: one clock-in entry with an optional clock-out time and hours worked, and one
 * dated time-off balance record.
 */
using System;

namespace Timesheet_WinUI3
{
    public class CsvRecord
    {
        public DateTime TimeIn { get; set; }
        public DateTime? TimeOut { get; set; }
        public required double TimeWorked { get; set; }
    }
    public class CsvTimeOff
    {
        public double NewPto { get; set; }
        public double NewSto { get; set; }
        public DateTime Datet { get; set; }
    }


}
