using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig
{
    /// <summary>
    /// Data validator class used for validating corrections settings.
    /// </summary>
    public class DataValidator
    {        
        /// <summary>
        /// Validate string is valid Satellite Frequency.
        /// </summary>
        /// <param name="frequency"></param>
        /// <returns>true, if the string is valid.</returns>
        public static bool IsCustomSatelliteFrequencyValid(string frequency)
        {
            if (string.IsNullOrEmpty(frequency))
            {
                return false;
            }
       
            // The pattern allows only an optional sign, digits and an optional fraction with at
            // least one digit after the point. This rejects exponents, thousands separators and
            // whitespace before TryParse, which would otherwise accept some of them depending on
            // culture.
            if (!new Regex(@"^[+-]?([0-9])+(\.([0-9])+)?$").IsMatch(frequency))
            {
                //valid if matches string with all valid decimal characters
                return false;
            }
            // The range check uses the same decimal unit as the input string, so no scaling is
            // applied here. Scaling to a long only happens in ConvertSatelliteFrequency.
            decimal frequencyDecimal;
            if (decimal.TryParse(frequency, NumberStyles.Number, CultureInfo.InvariantCulture, out frequencyDecimal))
            {
                //frequency is valid decimal, check if it is in the valid frequency range
                if (frequencyDecimal > RTCSettingsOmniSTAR.MAX_SATELLITE_FREQUENCY_DECIMALHZ ||
                    frequencyDecimal < RTCSettingsOmniSTAR.MIN_SATELLITE_FREQUENCY_DECIMALHZ)
                {
                    //outside of valid range
                    return false;
                }

                //if it makes it here, the value is valid
                return true;
            }
            // Reached only if the regex matched but TryParse failed, for example a value too large
            // for decimal.
            return false;
        }

        /// <summary>
        /// Convert frequency string in Hz to Int64
        /// </summary>
        /// <param name="frequencyString"></param>
        /// <returns></returns>
        public static long ConvertSatelliteFrequency(string frequencyString)
        {
            // Returns 0 for null, empty or unparsable input, so callers cannot tell a failed parse
            // from a true zero frequency.
            long returnFrequency = 0;
            
            if (string.IsNullOrEmpty(frequencyString)) { return returnFrequency; }
            
            decimal frequencyStringDecimal;
            if (decimal.TryParse(frequencyString, NumberStyles.Number, CultureInfo.InvariantCulture, out frequencyStringDecimal))
            {
                // The decimal value is scaled by a fixed factor before conversion. Convert.ToInt64
                // rounds to the nearest integer (banker's rounding) and throws OverflowException
                // if the scaled value exceeds the long range.
                returnFrequency = Convert.ToInt64(frequencyStringDecimal * new decimal(Flags3.adq(12)));
                return returnFrequency;
            }
            return returnFrequency;
        }

        /// <summary>
        /// List of valid datarates. 
        /// </summary>
        public static List<int> ValidSatelliteDataRates
        {
            get { return _validSatelliteDataRates; }
        }

        /// <summary>
        /// Convert string to data rate value.
        /// </summary>
        /// <param name="dataRateString"></param>
        /// <returns></returns>
        public static int ConvertDataRate(string dataRateString)
        {
            // Empty input maps to 0. Non-numeric or out-of-range text is not caught here, so
            // Convert.ToInt32 throws FormatException or OverflowException.
            if (string.IsNullOrEmpty(dataRateString)) { return 0; }
            return Convert.ToInt32(dataRateString);
        }

        /// <summary>
        /// Valid data rate values.
        /// </summary>
        private static readonly List<int> _validSatelliteDataRates = new List<int>{Flags3.adq(18), Flags3.adq(22), Flags3.adq(23)};

        /// <summary>
        /// Validate string is a valid data rate.
        /// </summary>
        /// <param name="dataRate"></param>
        /// <returns>true if the string is valid</returns>
        public static bool IsCustomSatelliteDataRateValid(string dataRate)
        {
            if (string.IsNullOrEmpty(dataRate))
            {
                return false;
            }

            // Convert.ToInt32 throws on non-numeric or overflowing text. That error is logged and
            // the value is treated as invalid rather than passed on to the caller.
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

        /// <summary>
        /// Validate int value 
        /// </summary>
        /// <param name="dataRate"></param>
        /// <returns></returns>
        public static bool IsCustomSatelliteDataRateValid(int dataRate)
        {
            // Exact match against the fixed set only; any rate not in the list is rejected.
            foreach (int validDataRate in _validSatelliteDataRates)
            {
                if (dataRate == validDataRate)
                {
                    return true;
                }
            }
            return false;
        }        

        /// <summary>
        /// Validate string is a valid uri.
        /// </summary>
        /// <param name="url"></param>
        /// <returns>true if the string is valid</returns>
        public static bool IsUrlValid(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            try
            {
                if (!url.StartsWith(ResourceStrings.LookupString(29649)))
                {
                    url = string.Format("rtcm://{0}", url);
                }

                return Uri.IsWellFormedUriString(url, UriKind.Absolute);
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(DataValidator)).Error(ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Validate string is a valid port
        /// </summary>
        /// <param name="port"></param>
        /// <returns>true if the string is valid</returns>
        public static bool IsPortValid(string port)
        {
            if (string.IsNullOrEmpty(port))
            {
                return false;
            }
            
            ushort newPort;            
            // Any value that parses as an unsigned 16-bit number is accepted, including 0. Signs,
            // whitespace and values above 65535 fail.
            if (ushort.TryParse(port, out newPort))
            {
                return true;
            }

            return false;
        }                
    }
}
