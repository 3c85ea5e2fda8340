/*
 * Snapshots a RealtimeSettings when constructed and later reports whether another RealtimeSettings
 * differs from it. The RTCSettings objects are compared first, then source and backup. After that,
 * only the sub-settings used by the current primary source are compared, followed by the SBAS
 * settings when both sides use an SBAS backup. The first difference returns true, and sub-settings
 * for sources not in use are ignored.
 */
using System;
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data
{
    /// <summary>
    /// Compares realtime settings against a saved configuration.
    /// </summary>
    public class CorrectionsDataComparer
    {
        /// <summary>
        /// Built by the RealtimeSettings copy constructor and never reassigned after construction.
        /// </summary>
        private RealtimeSettings _savedConfiguration;

        /// <summary>
        /// Creates an instance of the CorrectionsDataComparer class.
        /// </summary>
        /// <param name="savedConfiguration">The reference (previous) realtime settings.</param>
        public CorrectionsDataComparer(RealtimeSettings savedConfiguration)
        {
            _savedConfiguration = new RealtimeSettings(savedConfiguration);
        }

        /// <summary>
        /// Determines whether a current realtime settings object contains the same settings
        /// as a saved configuration. Only compatible configuration settings are compared.
        /// </summary>
        /// <param name="currentConfiguration">The current settings to compare.</param>
        /// <returns>True if the configuration is different.</returns>
        public bool IsConfigurationDifferent(RealtimeSettings currentConfiguration)
        {
            // Compares the RTCSettings objects with Equals. The explicit checks below report a
            // different Source or BackupSource whatever RTCSettings.Equals covers.
            if (!_savedConfiguration.RTCSettings.Equals(currentConfiguration.RTCSettings))
            {
                return true;
            }
            if (_savedConfiguration.RTCSettings.Source != currentConfiguration.RTCSettings.Source)
            {
                return true;
            }
            if (_savedConfiguration.RTCSettings.BackupSource != currentConfiguration.RTCSettings.BackupSource)
            {
                return true;
            }
            // From here both sides have the same source and backup, so the current source decides
            // which sub-settings are compared. None and unrecognised sources compare nothing here.
            switch (currentConfiguration.RTCSettings.Source)
            {
                // Checks OmniSTAR settings, server, Uri and SourceBase. Unlike the Internet
                // branch, NTRIP settings are not compared here.
                case RTCSourceType.OmniSTAR_and_Internet:
                    if (!_savedConfiguration.OmniSTARSettings.Equals(currentConfiguration.OmniSTARSettings))
                    {
                        return true;
                    }
                    if (!_savedConfiguration.InternetSettings.Server.Equals(currentConfiguration.InternetSettings.Server))
                    {
                        return true;
                    }
                    // A Uri added or removed relative to the saved settings is reported as a change.
                    if (!Equals(_savedConfiguration.InternetSettings.Uri, currentConfiguration.InternetSettings.Uri))
                    {
                        return true;
                    }
                    if (!_savedConfiguration.InternetSettings.SourceBase.Equals(currentConfiguration.InternetSettings.SourceBase))
                    {
                        return true;
                    }
                    break;
                case RTCSourceType.OmniSTAR:
                    if (!_savedConfiguration.OmniSTARSettings.Equals(currentConfiguration.OmniSTARSettings))
                    {
                        return true;
                    }
                    break;
                case RTCSourceType.Internet:
                    if (!_savedConfiguration.InternetSettings.Server.Equals(currentConfiguration.InternetSettings.Server))
                    {
                        return true;
                    }
                    // The static object.Equals treats two null Uris as equal, so a null Uri on
                    // both sides is not a change.
                    if (!Equals(_savedConfiguration.InternetSettings.Uri, currentConfiguration.InternetSettings.Uri))
                    {
                        return true;
                    }
                    if (!_savedConfiguration.InternetSettings.SourceBase.Equals(currentConfiguration.InternetSettings.SourceBase))
                    {
                        return true;
                    }
                    // NTRIP settings matter only for an NTRIP server; differences under Direct or
                    // RTX are ignored.
                    if (currentConfiguration.InternetSettings.Server == InternetServerType.NTRIP)
                    {
                        if (!_savedConfiguration.InternetSettings.NTRIPSettings.Equals(currentConfiguration.InternetSettings.NTRIPSettings))
                        {
                            return true;
                        }
                    }
                    break;
                case RTCSourceType.SBAS:
                    if (!_savedConfiguration.SBASSettings.Equals(currentConfiguration.SBASSettings))
                    {
                        return true;
                    }
                    break;
            }
            // Backups are already known to be equal here, so this check applies whenever both use
            // SBAS as backup. For an SBAS primary the same settings were already compared above.
            if (_savedConfiguration.RTCSettings.BackupSource == RTCBackupSourceType.SBAS &&
                currentConfiguration.RTCSettings.BackupSource == RTCBackupSourceType.SBAS)
            {
                if (!_savedConfiguration.SBASSettings.Equals(currentConfiguration.SBASSettings))
                {
                    return true;
                }
            }
            // False means none of the compared fields differed.
            return false;
        }
    }
}
