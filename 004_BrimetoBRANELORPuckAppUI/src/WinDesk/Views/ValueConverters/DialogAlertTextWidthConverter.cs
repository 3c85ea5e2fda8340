/*
 * Turns a bool flag into a boxed int: 48 when the flag is true, and 47 when it is false.
 */
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public class DialogAlertTextWidthConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if the value is null or not a bool.
            if ((bool) value)
            {
                return 48;
            }

            return 47;
        }
    }
}
