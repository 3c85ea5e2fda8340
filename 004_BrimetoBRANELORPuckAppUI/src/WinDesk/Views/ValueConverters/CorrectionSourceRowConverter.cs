/*
 * Maps a bool to a grid row index: true gives row 0, and false gives row 8.
 */
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public class CorrectionSourceRowConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool, or the cast throws.
            return (bool) value ? 0 : 8;
        }
    }
}
