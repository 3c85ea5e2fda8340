/*
 * Always yields the fixed number 330, whatever value, target type, parameter or culture it gets.
 */
using System;
using System.Globalization;

namespace Brimeto.GNSSDirectUIInvoker
{
    public class DialogAlertTextWidthConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 330;
        }
    }
}
