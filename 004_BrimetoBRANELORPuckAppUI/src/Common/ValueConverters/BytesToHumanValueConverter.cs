using MvvmCross.Converters;
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters
{
    /// <summary>
    /// Provides support for displaying an amount of bytes in a localized way.
    /// </summary>   
    public class BytesToHumanValueConverter : MvxValueConverter<long, string>
    {
        /// <summary>
        /// Zero shows as empty. Other values become a whole number with group separators, e.g.
        /// 1234567 as "1,234,567" in English. The binding culture is not passed on.
        /// </summary>
        protected override string Convert(long numberOfBytes, Type targetType, object parameter, CultureInfo culture)
        {
            if (numberOfBytes == 0)
            {
                return string.Empty;
            }

            return Vernacular.Catalog.Format("{0:N0}", numberOfBytes);
        }
    }
}
