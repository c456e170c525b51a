using Microsoft.UI.Xaml.Data;
using System;

namespace Timesheet_WinUI3
{
    public class DateTimeToShortDateStringConverter : IValueConverter
    {
        // This method is called when the binding system wants to display the value
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is DateTime)
            {
                // hh pads hours to two digits; the language argument is ignored.
                return ((DateTime)value).ToString("M/d/yyyy - hh:mm tt");
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // One-way only: converting back always throws.
            throw new NotSupportedException();
        }
    }
}
