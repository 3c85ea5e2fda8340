/*
 * Maps a bool to a grid column index: true gives column 5, and false gives column 0.
 */
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public class CorrectionSourceColumnConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast needs a boxed bool, and it throws on null.
            return (bool) value ? 5 : 0;
        }
    }
}
