/*
 * Formats a duration as hours:minutes:seconds with fields of at least two digits.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;
using System.Text;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters
{
    /// <summary>
    /// Provides support for displaying an elapsed time in a localized way.
    /// </summary>   
    public class TimeSpanToHumanValueConverter : MvxValueConverter<TimeSpan, string>
    {
        protected override string Convert(TimeSpan value, Type targetType, object parameter, CultureInfo culture)
        {
            // TotalHours is truncated to an int, so spans over a day keep counting hours: 1 day 2
            // h 3 min 4 s shows as 26:03:04, and 100 hours or more print three digits.
            return Vernacular.Catalog.Format(
                    Vernacular.Catalog.GetString("{0:00}:{1:00}:{2:00}", "time duration in hours, minutes and seconds"),
                    (int)value.TotalHours,
                    value.Minutes,
                    value.Seconds
                );
        }
    }
}
