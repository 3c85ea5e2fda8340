/*
 * Gives the one-way WPF value converters a common base: subclasses supply only Convert, and any
 * attempt to convert back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.GNSSDirectUIInvoker
{
    public abstract class BaseValueConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
