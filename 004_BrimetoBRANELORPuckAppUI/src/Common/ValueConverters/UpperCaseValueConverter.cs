/*
 * Uppercases bound text with the binding's culture and turns null or empty input into an empty
 * string, so the view never receives null.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters
{
    /// <summary>
    /// Provides supports for uppercase string value
    /// </summary>   
    public class UpperCaseValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return value.ToUpper(culture);
            }

            return string.Empty;
        }
    }
}
