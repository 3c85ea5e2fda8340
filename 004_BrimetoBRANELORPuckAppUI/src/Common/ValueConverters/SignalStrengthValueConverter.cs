/*
 * Appends the dBHz unit to a signal strength value and returns an empty string for exactly zero;
 * SBASDetailsViewModel uses it to build its third data slot.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;
using System.Text;
 

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters
{
    /// <summary>
    /// Provides support for displaying signal strength
    /// </summary>    
    public class SignalStrengthValueConverter : MvxValueConverter<double, string>
    {
        protected override string Convert(double value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == 0)
            {
                return string.Empty;
            }

            return Vernacular.Catalog.Format(Vernacular.Catalog.GetString("{0} dBHz"), value);
        }
    }
}
