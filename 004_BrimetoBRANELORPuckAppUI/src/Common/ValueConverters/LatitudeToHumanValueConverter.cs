/*
 * Turns a nullable latitude into display text. Null gives the unknown-value symbol; otherwise the
 * user's position format setting chooses between a signed decimal-degree string and a degrees,
 * minutes, seconds string ending in an N or S hemisphere letter.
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
    /// Provides support for displaying an latitude value in a localized way.
    /// </summary>   
    public class LatitudeToHumanValueConverter : MvxValueConverter<double?, string>
    {
        private IAppSettingsManager _settingsManager;

        protected override string Convert(double? latitude, Type targetType, object parameter, CultureInfo culture)
        {
            if (!latitude.HasValue)
            {
                return VernacularSymbols.UnknownValueSymbol;
            }

            IAppSettingsManager settingsManager = _settingsManager ?? (_settingsManager = Mvx.Resolve<IAppSettingsManager>());
            bool displayDecimal = settingsManager.UserPreferences.PositionDisplayFormat == UserSettingsValues.PositionDisplayFormatType.DecimalDegrees;

            if (displayDecimal)
            {
                // Eight decimal places using the current thread culture's separators; the sign is
                // kept, so southern latitudes show as negative.
                return latitude.GetValueOrDefault().ToString("N8");
            }

            // deg,min,s  format

            double deg = latitude.Value;

            // Example: -33.8675 gives abs 33.8675, degrees 33, minutes 52.05, minutesAsInt 52 and
            // seconds about 3.0. The sign is dropped here and appears only as the hemisphere
            // letter.
            double abs = Math.Abs(deg);
            double degrees = (int)(abs);
            double minutes = ((abs - degrees) * 60);
            int minutesAsInt = (int)minutes;
            double seconds = ((minutes - minutesAsInt) * 60);

            // The {3:N;S} section format prints N for positive or zero values and S for negative
            // ones.
            return Vernacular.Catalog.Format(Vernacular.Catalog.GetString("{0}° {1}′ {2:N4}″ {3:N;S}", "GNSS Latitude format string"), degrees, minutesAsInt, seconds, deg);
        }
    }
}
