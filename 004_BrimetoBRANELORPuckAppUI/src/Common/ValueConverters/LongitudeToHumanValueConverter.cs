/*
 * Turns a nullable longitude into display text. Null gives the unknown-value symbol; otherwise the
 * user's position format setting picks either a signed decimal-degree string or a degrees,
 * minutes, seconds string with an E or W hemisphere letter.
 */
using MvvmCross;
using MvvmCross.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Utilities;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters
{
    /// <summary>
    /// Provides support for displaying a longitude value in a localized way.
    /// </summary>   
    public class LongitudeToHumanValueConverter : MvxValueConverter<double?, string>
    {
        private IAppSettingsManager _settingsManager;

        protected override string Convert(double? longitude, Type targetType, object parameter, CultureInfo culture)
        {
            if (!longitude.HasValue)
            {
                return VernacularSymbols.UnknownValueSymbol;
            }

            IAppSettingsManager settingsManager = _settingsManager ?? (_settingsManager = Mvx.Resolve<IAppSettingsManager>());
            bool displayDecimal = settingsManager.UserPreferences.PositionDisplayFormat == UserSettingsValues.PositionDisplayFormatType.DecimalDegrees;

            if (displayDecimal)
            {
                // Eight decimal places in the current thread culture; western longitudes keep
                // their minus sign.
                return longitude.GetValueOrDefault().ToString("N8");
            }

            //deg,min,s format

            double deg = longitude.Value;

            // Example: 151.2093 gives degrees 151, minutes 12.558, minutesAsInt 12 and seconds
            // about 33.48. Working on the absolute value keeps every field non-negative for
            // western longitudes.
            double abs = Math.Abs(deg);
            double degrees = (int)(abs);
            double minutes = ((abs - degrees) * 60);
            int minutesAsInt = (int)minutes;
            double seconds = ((minutes - minutesAsInt) * 60);

            // The {3:E;W} section format prints E for positive or zero values and W for negative
            // ones, so 0 shows as E.
            return Vernacular.Catalog.Format(Vernacular.Catalog.GetString("{0}° {1}′ {2:N4}″ {3:E;W}", "GNSS Longitude format string"), degrees, minutesAsInt, seconds, deg);
        }
    }
}
