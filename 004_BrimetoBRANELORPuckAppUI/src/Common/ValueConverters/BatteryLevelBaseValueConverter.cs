using MvvmCross.Converters;
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters
{
    /// <summary>
    /// Provides support for displaying a Battery Status.
    /// </summary>   
    public abstract class BatteryLevelBaseValueConverter<T> : MvxValueConverter<double, T>
    {
        /// <summary>
        /// Returns a Battery Level icon for a given battery level + charging state
        /// </summary>
        /// <param name="threshold">Nearest battery level divisible by 10</param>
        /// <param name="charging">Is charging</param>
        public abstract T ImageFromString(int threshold, bool charging);

        /// <summary>
        /// NaN counts as a full battery. The fraction becomes a whole percent, e.g. 0.43 gives
        /// "43". It is then rounded to a multiple of 10: down to 40 when the parameter parses as
        /// true, otherwise up to 50.
        /// </summary>
        protected override T Convert(double value, Type targetType, object parameter, CultureInfo culture)
        {
            if (double.IsNaN(value))
            {
                value = 1.0; // default to full when value is NaN
            }

            int threshold = -1;

            //determine which threshold value to round to for displaying the 
            //appropriate battery image
            bool roundDown = (parameter != null) ? bool.Parse(parameter.ToString()) : false;

            //determine current battery level as nice number 0-100
            string batteryValue = string.Format(CultureInfo.InvariantCulture, "{0:P0}", value);

            // remove percentage
            int percentIndex = batteryValue.IndexOf(" %");

            // The invariant culture puts a space before the percent sign, so cutting at " %"
            // leaves only the number.
            batteryValue = batteryValue.Substring(0, percentIndex);

            if (roundDown)
            {
                threshold = (int)Math.Floor(double.Parse(batteryValue, CultureInfo.InvariantCulture) / 10) * 10;
            }
            else
            {
                threshold = (int)Math.Ceiling(double.Parse(batteryValue, CultureInfo.InvariantCulture) / 10) * 10;
            }

            return ImageFromString(threshold, roundDown);
        }
    }
}
