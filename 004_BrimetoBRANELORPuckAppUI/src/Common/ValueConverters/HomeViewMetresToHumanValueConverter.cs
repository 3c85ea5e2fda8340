/*
 * Formats a distance for the home view, choosing metric or US units from the user's unit
 * preference and passing the value to DistanceConverter.Format. It matches
 * MetresToHumanValueConverter except that it supplies VernacularSymbols.UnknownSymbol rather than
 * UnknownValueSymbol.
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
    /// Provides support for displaying a distance value in metres in a localized way.
    /// </summary>   
    public class HomeViewMetresToHumanValueConverter : MvxValueConverter<double, string>
    {
        /// <summary>
        /// Resolved from the MvvmCross container on the first Convert call and cached for later
        /// calls; the unit preference itself is re-read each time.
        /// </summary>
        private IAppSettingsManager _settingsManager;

        protected override string Convert(double value, Type targetType, object parameter, CultureInfo culture)
        {
            IAppSettingsManager settingsManager = _settingsManager ?? (_settingsManager = Mvx.Resolve<IAppSettingsManager>());
            var unitIsMetric = settingsManager.UserPreferences.UnitSystem == UnitSystemType.Metric;
            return DistanceConverter.Format(value, unitIsMetric ? UnitSystem.Metric : UnitSystem.US, 2, true, false, VernacularSymbols.UnknownSymbol);
        }
    }
}
