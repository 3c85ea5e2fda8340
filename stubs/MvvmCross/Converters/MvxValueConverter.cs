// Small replacement for MvvmCross's MvxValueConverter<TFrom, TTo> (MvvmCross is not served by any
// registry), written from this program's calls: 004's converters override the typed Convert, and
// view models call the untyped Convert(value, targetType, parameter, culture).
using System;
using System.Globalization;

namespace MvvmCross.Converters
{
    public abstract class MvxValueConverter<TFrom, TTo>
    {
        /// <summary>
        /// Casts the value to <typeparamref name="TFrom"/> and converts it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert((TFrom)value, targetType, parameter, culture);
        }

        protected abstract TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture);
    }
}
