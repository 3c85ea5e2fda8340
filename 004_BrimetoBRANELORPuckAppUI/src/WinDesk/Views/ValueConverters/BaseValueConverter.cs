/*
 * Base class for the view's value converters: being both a markup extension and an IValueConverter
 * lets XAML use a converter inline in a binding, without declaring it as a resource first.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public abstract class BaseValueConverter : MarkupExtension, IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself means the markup extension yields the converter object
            // directly to the binding.
            return this;
        }

        /// <summary>
        /// Conversion here runs one way unless a subclass overrides this method.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
