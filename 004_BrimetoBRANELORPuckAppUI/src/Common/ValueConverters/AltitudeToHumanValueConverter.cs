/*
 * Formats an altitude for display. It picks metric or US units from the user's saved unit
 * preference and passes the value to DistanceConverter.FormatAviationAltitude with fixed
 * formatting arguments and the unknown-value symbol.
 */
using MvvmCross;
using MvvmCross.Converters;
using System;
using System.Globalization;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Utilities;
using static Brimeto.BRANELOR.PuckApp.Core.Common.Settings.UserSettingsValues;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters
{
    /// <summary>
    /// Provides support for displaying a distance value in a localized way.
    /// </summary>   
    public class AltitudeToHumanValueConverter : MvxValueConverter<double, string>
    {
        /// <summary>
        /// Resolved from the MvvmCross container on the first conversion and then reused by this
        /// converter instance.
        /// </summary>
        private IAppSettingsManager _settingsManager;

        protected override string Convert(double value, Type targetType, object parameter, CultureInfo culture)
        {
            IAppSettingsManager settingsManager = _settingsManager ?? (_settingsManager = Mvx.Resolve<IAppSettingsManager>());
            // The preference is read on every call, so a changed unit setting applies to the next
            // conversion.
            var unitIsMetric = settingsManager.UserPreferences.UnitSystem == UnitSystemType.Metric;
            return DistanceConverter.FormatAviationAltitude(value, unitIsMetric ? UnitSystem.Metric : UnitSystem.US, 2, true, false, VernacularSymbols.UnknownValueSymbol);
        }        
    }
}
