/*
 * Decides whether a working set of real-time correction settings differs from a baseline. The
 * baseline is a RealtimeSettings built from the constructor's argument. IsConfigurationDifferent
 * first compares the RTC settings, then only the sections used by the current primary source, and
 * it returns true at the first difference it finds. Changes in sections that the active source
 * does not read are not reported.
 */
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data
{
    public class CorrectionsDataComparer
    {
        private RealtimeSettings _savedConfiguration;

        public CorrectionsDataComparer(RealtimeSettings savedConfiguration)
        {
            _savedConfiguration = new RealtimeSettings(savedConfiguration);
        }

        /// <summary>
        /// Both configurations, and every section the chosen branch reads on either side, must be
        /// non-null. Equals is called on the saved section, and fields of the current one are read
        /// without checks.
        /// </summary>
        public bool IsConfigurationDifferent(RealtimeSettings currentConfiguration)
        {
            bool result = false;

            // Check the the RTC settings is the same
            if(!_savedConfiguration.RTCSettings.Equals(currentConfiguration.RTCSettings))
            {
                return true;
            }

            // Check the primary source
            if (_savedConfiguration.RTCSettings.Source != currentConfiguration.RTCSettings.Source)
            {
                return true;
            }

            // Check the backup source
            if (_savedConfiguration.RTCSettings.BackupSource != currentConfiguration.RTCSettings.BackupSource)
            {
                return true;
            }

            // The primary and backup sources are the same now check the sources that have parameters for changes
            // Check the internet source and SBAS.
            switch (currentConfiguration.RTCSettings.Source)
            {
                // Example: with Source Internet and Server NTRIP, a changed NTRIP setting returns
                // true. With Source SBAS, the same change is never examined, and the result is
                // false once the SBAS settings match. OmniSTAR checks its own section plus the
                // internet server, Uri and SourceBase.
                case RTCSourceType.OmniSTAR:
                    {
                        if(!_savedConfiguration.OmniSTARSettings.Equals(currentConfiguration.OmniSTARSettings))
                        {
                            return true;
                        }

                        if (!_savedConfiguration.InternetSettings.Server.Equals(currentConfiguration.InternetSettings.Server))
                        {
                            return true;
                        }

                        // A Uri added or removed relative to the saved settings counts as a change.
                        if (!Equals(_savedConfiguration.InternetSettings.Uri, currentConfiguration.InternetSettings.Uri))
                        {
                            return true;
                        }
                        
                        if (!_savedConfiguration.InternetSettings.SourceBase.Equals(currentConfiguration.InternetSettings.SourceBase))
                        {
                            return true;
                        }
                    }
                    break;

                case RTCSourceType.Satellite:
                    {
                        if (!_savedConfiguration.OmniSTARSettings.Equals(currentConfiguration.OmniSTARSettings))
                        {
                            return true;
                        }
					}
                    break;

                case RTCSourceType.Internet:
                    {
                        if (!_savedConfiguration.InternetSettings.Server.Equals(currentConfiguration.InternetSettings.Server))
                        {
                            return true;
                        }

                        if (!Equals(_savedConfiguration.InternetSettings.Uri, currentConfiguration.InternetSettings.Uri))
                        {
                            return true;
                        }

                        if (!_savedConfiguration.InternetSettings.SourceBase.Equals(currentConfiguration.InternetSettings.SourceBase))
                        {
                            return true;
                        }

                        // NTRIP settings count only while the server type is NTRIP.
                        if (currentConfiguration.InternetSettings.Server == InternetServerType.NTRIP)
                        {
                            if (!_savedConfiguration.InternetSettings.NTRIPSettings.Equals(currentConfiguration.InternetSettings.NTRIPSettings))
                            {
                                return true;
                            }
                        }
                    }
                    break;

                case RTCSourceType.SBAS:
                    {
                        if(!_savedConfiguration.SBASSettings.Equals(currentConfiguration.SBASSettings))
                        {
                            return true;
                        }
                    }
                    break;

                // Any other primary source has nothing of its own compared here. SBAS settings are
                // checked only when SBAS is the backup.
                default:
                    {
                        if(currentConfiguration.RTCSettings.BackupSource == RTCBackupSourceType.SBAS && 
                           !_savedConfiguration.SBASSettings.Equals(currentConfiguration.SBASSettings))
                        {
                            return true;
                        }
                    }
                    break;
            }

            // Reached only when none of the compared values differed.
            return result;
        }
    }
}
