/*
 * Shows a frequency in MHz by dividing the raw value by one million, so 1575420000 becomes 1575.42
 * MHz; zero counts as no data and gives an empty string.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;
using System.Text;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters
{
    /// <summary>
    /// Provides support for displaying a signal frequency value.
    /// </summary>   
    public class FrequencyToHumanValueConverter : MvxValueConverter<uint, string>
    {
        protected override string Convert(uint value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == 0)
            {
                return string.Empty;
            }

            return Vernacular.Catalog.Format(Vernacular.Catalog.GetString("{0} MHz"), value / 1000000D);
        }
    }
}
