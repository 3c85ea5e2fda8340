/*
 * Uses the menu item's ToString text as its label.
 */
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public class MenuLabelConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must not be null, or ToString throws.
            return value.ToString();
        }
    }
}
