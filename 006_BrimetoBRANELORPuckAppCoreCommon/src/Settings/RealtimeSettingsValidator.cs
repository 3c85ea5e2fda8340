/*
 * Checks that the correction source chosen in a RealtimeSettings object has the sub-settings it
 * needs. It returns a copy in which the primary and backup sources are reset to None when they are
 * missing. The out flag reports whether a reset happened. A null input yields new default settings
 * with the flag still true.
 */
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class RealtimeSettingsValidator
    {
        public static RealtimeSettings ValidateSettings(RealtimeSettings realtimeSettings, out bool areSettingsValid)
        {
            areSettingsValid = true;

            if (realtimeSettings == null)
            {
                return new RealtimeSettings();
            }

            var validatedSettings = new RealtimeSettings(realtimeSettings);

            switch (realtimeSettings.RTCSettings.Source)
            {
                // Unknown is always rejected. A source with no case here, such as None, passes
                // unchanged with the flag true.
                case RTCSourceType.Unknown:
                    ResetRtcSourceSettings(ref validatedSettings);
                    areSettingsValid = false;
                    break;
                case RTCSourceType.Internet:
                    if (IsInternetSettingsMissing(realtimeSettings))
                    {
                        ResetRtcSourceSettings(ref validatedSettings);
                        areSettingsValid = false;
                    }
                    break;
                case RTCSourceType.OmniSTAR:
                    // OmniSTAR on its own needs only a usable OmniSTAR block; the internet
                    // settings are not looked at.
                    if (CheckForMissingWaasSettings(realtimeSettings))
                    {
                        ResetRtcSourceSettings(ref validatedSettings);
                        areSettingsValid = false;
                    }
                    break;
                case RTCSourceType.SBAS:
                    // SBAS needs only a non-null SBASSettings block; its contents are not checked.
                    if (realtimeSettings.SBASSettings == null)
                    {
                        ResetRtcSourceSettings(ref validatedSettings);
                        areSettingsValid = false;
                    }
                    break;
                case RTCSourceType.OmniSTAR_and_Internet:
                    // CorrectedPosition needs both a filled OmniSTAR block and an internet server
                    // of type RTX, the server the app stores with this source.
                    if (IsOmnistarSettingsMissing(realtimeSettings))
                    {
                        ResetRtcSourceSettings(ref validatedSettings);
                        areSettingsValid = false;
                    }
                    break;
                default:
                    break;
            }

            return validatedSettings;
        }

        private static bool IsInternetSettingsMissing(RealtimeSettings realtimeSettings)
        {
            if (realtimeSettings.InternetSettings == null)
            {
                return true;
            }

            // NTRIP also needs its NTRIPSettings and a Uri. Any other server type besides None
            // passes with just the type set.
            if (realtimeSettings.InternetSettings.Server == InternetServerType.None)
            {
                return true;
            }

            if (realtimeSettings.InternetSettings.Server == InternetServerType.NTRIP && realtimeSettings.InternetSettings.NTRIPSettings == null)
            {
                return true;
            }

            if (realtimeSettings.InternetSettings.Server == InternetServerType.NTRIP && realtimeSettings.InternetSettings.Uri == null)
            {
                return true;
            }

            return false;
        }

        private static bool IsOmnistarSettingsMissing(RealtimeSettings realtimeSettings)
        {
            bool isWaasSettingsMissing = CheckForMissingWaasSettings(realtimeSettings);

            if (isWaasSettingsMissing)
            {
                return true;
            }

            return CheckForMissingOmniSTARSettings(realtimeSettings);
        }

        private static bool CheckForMissingWaasSettings(RealtimeSettings realtimeSettings)
        {
            // && binds tighter than ||, so this counts as missing when the block is null or when
            // all three are unset together. AutoSelect with DataRate 0 and FrequencyHz 0 is
            // missing, but AutoSelect with a nonzero DataRate passes.
            return realtimeSettings.OmniSTARSettings == null
                || realtimeSettings.OmniSTARSettings.Satellite == OmniSTARSatelliteType.AutoSelect
                && realtimeSettings.OmniSTARSettings.DataRate == 0
                && realtimeSettings.OmniSTARSettings.FrequencyHz == 0;
        }

        private static bool CheckForMissingOmniSTARSettings(RealtimeSettings realtimeSettings)
        {
            // No internet block, or any server type other than RTX, counts as missing for the
            // combined source.
            return realtimeSettings.InternetSettings == null
                || realtimeSettings.InternetSettings.Server != InternetServerType.RTX;
        }

        /// <summary>
        /// Only the two source fields change; the rest of the copied settings are kept.
        /// </summary>
        private static void ResetRtcSourceSettings(ref RealtimeSettings validatedSettings)
        {
            validatedSettings.RTCSettings.Source = RTCSourceType.None;
            validatedSettings.RTCSettings.BackupSource = RTCBackupSourceType.None;
        }
    }
}
