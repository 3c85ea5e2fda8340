/*
 * Converts any bound value to the fixed number 300, ignoring the input, parameter and culture.
 */
using System;
using System.Globalization;

namespace Brimeto.GNSSDirectUIInvoker
{
    public class DialogAlertHeadingTextWidthConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 300;
        }
    }
}
