/*
 * Scales a standard font size by 28 to get the size that is displayed.
 */
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public class FontSizeConverter : BaseValueConverter
    {
        private const double FONT_SIZE_NORMAL_TO_STANDARD_SCALE = 0.35;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var standardValue = System.Convert.ToDouble(value);
            // A size of 11 is first treated as 9.75, so 11 yields 9.75 × 28 = 273, while 10 yields
            // 280.
            if (standardValue == 11d)
                standardValue = 9.75d;
            var normalSize = 28;
            return standardValue * System.Convert.ToDouble(normalSize);
        }
    }
}
