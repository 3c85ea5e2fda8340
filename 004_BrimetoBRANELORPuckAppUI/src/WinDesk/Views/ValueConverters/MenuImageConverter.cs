/*
 * Looks up a menu icon in the application resources by the item's identifier, and returns null for
 * any identifier it does not recognise.
 */
using System;
using System.Globalization;
using System.Windows;
using UIFramework;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public class MenuImageConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be text that Boolean.Parse accepts, such as True or false.
            // Otherwise, or when the parameter is null, this throws.
            bool top = Boolean.Parse(parameter.ToString());
            var name = value.ToString();
            if (name != null)
                switch (name)
                {
                    case ConstIdentifier.CONNECTIONS:
                        // FindResource throws if the key is missing from the application's
                        // resources.
                        return Application.Current.FindResource(ConstUri.MenuCONNECTION);
                }

            return null;
        }
    }
}
