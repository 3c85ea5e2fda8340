using MvvmCross.Converters;
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters
{
    /// <summary>
    /// Provide support for converting a bool to its opposite value
    /// </summary>    
    public class NotValueConverter : MvxValueConverter<bool, bool>
    {
        /// <summary>
        /// Lets a view bind to the opposite of a bool, e.g. a visibility flag.
        /// </summary>
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
