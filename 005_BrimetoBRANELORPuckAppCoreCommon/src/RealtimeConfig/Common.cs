/*
 * Validates and converts settings strings for real-time corrections, and holds the working
 * settings object while it is edited. DataValidator's static checks accept or reject frequency,
 * data-rate, URL and port strings. Its converters turn accepted text into the numbers the settings
 * store, such as whole hertz from a megahertz string. CorrectionsDataModel keeps a
 * RealtimeSettings object that has been passed through CorrectionSettingsFilter. Its Update
 * methods write single values into that object, and its section properties read sections from the
 * same object.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Core;
using Brimeto.Logging;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig
{
    public class DataValidator
    {
        /// <summary>
        /// Needs a four-digit whole part from 1000 to 1999, then optionally a dot or comma and up
        /// to four fraction digits. A trailing separator with no digits, as in 1234., still
        /// matches.
        /// </summary>
        private const string CustomFrequencyRegex = "^1[0-9]{3}([.,][0-9]{0,4})?$";
        private const string HttpStart = "http://";

        /// <summary>
        /// The ValidSatelliteDataRates property returns this same list, so anything added to or
        /// removed from it through that property changes what IsCustomSatelliteDataRateValid
        /// accepts.
        /// </summary>
        private static readonly System.Collections.Generic.List<int> _validSatelliteDataRates = new System.Collections.Generic.List<int> { 600, 1200, 2400 };

        public static bool IsCustomSatelliteFrequencyValid(string frequency)
        {
            if (string.IsNullOrEmpty(frequency))
                return false;

            // Check string matches custom frequency formatting requirements (eg. 1234.5678 or 1234,5678)
            if (!new Regex(CustomFrequencyRegex).IsMatch(frequency))
                return false;

            // Ensure the value is in the allowable range
            decimal value;
            // The regex passes "1000" and "1000.0", but the strict bounds reject them, so valid
            // values lie strictly between 1000 and 2000. Either separator is read as the decimal
            // mark, whatever the current culture.
            if (decimal.TryParse(frequency.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value) && value > 1000 && value < 2000)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a comma as the decimal mark, so 1575,4200 parses to 1575.42 and becomes 1575420000
        /// hertz. Null, empty or unparsable input returns 0 instead of throwing. No range check is
        /// made here; that is left to IsCustomSatelliteFrequencyValid.
        /// </summary>
        public static long ConvertSatelliteFrequency(string frequencyString)
        {
            long frequencyHz = 0;
            decimal frequencyMHz;
            if (decimal.TryParse(frequencyString?.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out frequencyMHz))
            {
                // Convert.ToInt64 rounds any fraction of a hertz. For text within the regex's
                // four-digit fraction limit, the product is already whole.
                frequencyHz = Convert.ToInt64(frequencyMHz*1000000);
            }

            return frequencyHz;
        }

        public static System.Collections.Generic.List<int> ValidSatelliteDataRates { get { return _validSatelliteDataRates; } }

        /// <summary>
        /// Null or empty gives 0, but any other text goes straight to Convert.ToInt32, which throws
        /// for non-numeric or out-of-range text.
        /// </summary>
        public static int ConvertDataRate(string dataRateString)
        {
            return string.IsNullOrEmpty(dataRateString) ? 0 : Convert.ToInt32(dataRateString);
        }

        /// <summary>
        /// Parse failures are logged and reported as invalid. For example, "1200" returns true,
        /// while "1000" and "abc" return false.
        /// </summary>
        public static bool IsCustomSatelliteDataRateValid(string dataRate)
        {
            if (string.IsNullOrEmpty(dataRate))
                return false;

            try
            {
                return IsCustomSatelliteDataRateValid(Convert.ToInt32(dataRate));
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(DataValidator)).Error(ex.Message, ex);
            }
            return false;
        }

        public static bool IsCustomSatelliteDataRateValid(int dataRate)
        {
            foreach (var value in _validSatelliteDataRates)
            {
                if (dataRate == value)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Prepends the http scheme when it is missing, so a bare host name with a port is judged
        /// as an absolute URI. The prefix changes only this local string, not the caller's value.
        /// </summary>
        public static bool IsUrlValid(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            try
            {
                if (!url.StartsWith(HttpStart))
                    url = string.Format("{0}{1}", HttpStart, url);

                return Uri.IsWellFormedUriString(url, UriKind.Absolute);
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(DataValidator)).Error(ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Accepts any text that parses as an unsigned 16-bit number, so 0 through 65535 pass,
        /// while 65536, -1 and non-digits fail. The parsed number is not used.
        /// </summary>
        public static bool IsPortValid(string port)
        {
            if (string.IsNullOrEmpty(port))
                return false;

            ushort portNumber;
            return (ushort.TryParse(port, out portNumber));
        }
    }

    /// <summary>
    /// Apart from UpdateRealtimeSettings, which replaces Settings without raising anything, the
    /// Update methods share one pattern. They return early when the new value equals the held one;
    /// otherwise they assign it and raise ConfigurationChanged, so subscribers hear only of real
    /// changes.
    /// </summary>
    public class CorrectionsDataModel
    {
        private readonly Data.CorrectionsDataComparer _comparer;

        public event Action ConfigurationChanged;

        public RealtimeSettings Settings { get; private set; }
        /// <summary>
        /// This and the other section properties throw ArgumentNullException rather than return
        /// null, whether Settings itself or the section is missing. The Update methods read
        /// Settings sections directly without these checks.
        /// </summary>
        public RTCSettings RTCSettings
        {
            get
            {
                var settings = Settings;
                if (settings == null)
                    throw new ArgumentNullException();

                var rtc = settings.RTCSettings;
                if (rtc == null)
                    throw new ArgumentNullException();
                
                return rtc;
            }
        }
        public RTCSettingsOmniSTAR OmniSTARSettings
        {
            get
            {
                var settings = Settings;
                if (settings == null)
                    throw new ArgumentNullException();

                var omnistar = settings.OmniSTARSettings;
                if (omnistar == null)
                    throw new ArgumentNullException();
                
                return omnistar;
            }
        }
        public RTCSettingsInternet InternetSettings
        {
            get
            {
                var settings = Settings;
                if (settings == null)
                    throw new ArgumentNullException();

                var inet = settings.InternetSettings;
                if (inet == null)
                    throw new ArgumentNullException();

                return inet;
            }
        }
        public SettingsNTRIP NTRIPSettings
        {
            get
            {
                var settings = Settings;
                if (settings == null)
                    throw new ArgumentNullException();

                var inet = settings.InternetSettings;
                if (inet == null)
                    throw new ArgumentNullException();

                var ntrip = inet.NTRIPSettings;
                if (ntrip == null)
                    throw new ArgumentNullException();

                return ntrip;
            }
        }
        public RTCSettingsSBAS SBASSettings
        {
            get
            {
                var settings = Settings;
                if (settings == null)
                    throw new ArgumentNullException();

                var sbas = settings.SBASSettings;
                if (sbas == null)
                    throw new ArgumentNullException();

                return sbas;
            }
        }

        /// <summary>
        /// The comparer gets the filtered object, not the raw argument, as its baseline.
        /// </summary>
        public CorrectionsDataModel(RealtimeSettings realtimeSettings)
        {
            Settings = Data.CorrectionSettingsFilter.FilterRealtimeSettings(realtimeSettings);
            _comparer = new Data.CorrectionsDataComparer(Settings);
        }

        public void UpdateRealtimeSettings(RealtimeSettings realtimeSettings)
        {
            // Raises no ConfigurationChanged and leaves the comparer built in the constructor as
            // it was.
            Settings = Data.CorrectionSettingsFilter.FilterRealtimeSettings(realtimeSettings);
        }

        /// <summary>
        /// Example: with Source already Internet, passing Internet returns at once and no event
        /// fires. Passing any other value assigns it and fires the event once.
        /// </summary>
        public void UpdatePrimarySource(RTCSourceType sourceType)
        {
            if (Settings.RTCSettings.Source == sourceType)
                return;

            Settings.RTCSettings.Source = sourceType;

            if (ConfigurationChanged != null)
                ConfigurationChanged();
        }

        public void UpdateSecondarySource(RTCBackupSourceType backupSourceType)
        {
            if (Settings.RTCSettings.BackupSource == backupSourceType)
                return;

            Settings.RTCSettings.BackupSource = backupSourceType;

            if (ConfigurationChanged != null)
                ConfigurationChanged();
        }

        public void UpdateInternetSource(InternetServerType internetSourceType)
        {
            if (Settings.InternetSettings.Server == internetSourceType)
                return;

            Settings.InternetSettings.Server = internetSourceType;

            if (ConfigurationChanged != null)
                ConfigurationChanged();
        }

        public void UpdateSatelliteSource(RTCSettingsOmniSTAR settings)
        {
            // When they differ, the passed object itself becomes the working section, and its
            // Service is then forced to RTX, which also changes the caller's object.
            if (object.Equals(Settings.OmniSTARSettings, settings))
            {
                return;
            }

            Settings.OmniSTARSettings = settings;
            Settings.OmniSTARSettings.Service = OmniSTARServiceType.RTX;
            if (ConfigurationChanged != null)
                ConfigurationChanged();
        }

        public void UpdateSatelliteFrequency(long frequency)
        {
            if (Settings.OmniSTARSettings.FrequencyHz.Equals(frequency))
            {
                return;
            }

            // Exceptions from the setter or from any ConfigurationChanged handler are logged and
            // swallowed. If a handler throws, the new frequency has already been stored.
            try
            {
                Settings.OmniSTARSettings.FrequencyHz = frequency;
                if (ConfigurationChanged != null)
                    ConfigurationChanged();
            }
            catch (Exception exception)
            {
                Log.Instance<CorrectionsDataModel>(this).Error(exception.Message, exception);
            }
        }

        public void UpdateSatelliteDataRate(int dataRate)
        {
            if (Settings.OmniSTARSettings.DataRate.Equals(dataRate))
            {
                return;
            }

            Settings.OmniSTARSettings.DataRate = dataRate;
            if (ConfigurationChanged != null)
                ConfigurationChanged();
        }

        /// <summary>
        /// object.Equals treats two nulls as equal and a null against a non-null as different, so
        /// both clearing the Uri and setting it for the first time raise the event.
        /// </summary>
        public void UpdateInternetServerUri(Uri newServerUri)
        {
            if (object.Equals(Settings.InternetSettings.Uri, newServerUri))
            {
                return;
            }

            Settings.InternetSettings.Uri = newServerUri;
            if (ConfigurationChanged != null)
                ConfigurationChanged();
        }

        public void UpdateNTRIPSettings(SettingsNTRIP ntripSettings)
        {
            if (object.Equals(Settings.InternetSettings.NTRIPSettings, ntripSettings))
            {
                return;
            }

            Settings.InternetSettings.NTRIPSettings = ntripSettings;
            if (ConfigurationChanged != null)
                ConfigurationChanged();
        }
    }
}
