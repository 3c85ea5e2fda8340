/*
 * Prepares realtime correction settings in two static ways. SanitizeRealtimeSettings builds a new
 * RealtimeSettings holding only the sub-settings that the chosen primary and backup sources need.
 * It falls back to an SBAS-only configuration when required settings are missing or incomplete.
 * FilterRealtimeSettings copies the settings, reads the receiver capabilities from the GNSS engine
 * resolved through TinyIoC, and downgrades the source to SBAS or a single supported source when
 * the receiver cannot run the request. The private helpers take the settings by ref, so
 * DefaultToSBAS can replace the object while the others edit it in place.
 */
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using TinyIoC;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data
{
    /// <summary>
    /// Holds no state; every member is static and works on the settings it is given or a copy of
    /// them.
    /// </summary>
    public class CorrectionSettingsFilter
    {
        /// <summary>
        /// Only reads the input and returns a new object. A null input gives SBAS with no backup
        /// and test mode allowed.
        /// </summary>
        public static RealtimeSettings SanitizeRealtimeSettings(
            RealtimeSettings realtimeSettings)
        {
            RealtimeSettings sanitizedRealtimeSettings = new RealtimeSettings();

            if (realtimeSettings == null)
            {
                DefaultToSBAS(ref sanitizedRealtimeSettings);
                return sanitizedRealtimeSettings;
            }

            // Source and backup are copied first so the switches below can keep or override them.
            // DefaultToSBAS replaces the whole object, which discards these copies.
            sanitizedRealtimeSettings.RTCSettings.Source = realtimeSettings.RTCSettings.Source;
            sanitizedRealtimeSettings.RTCSettings.BackupSource = realtimeSettings.RTCSettings.BackupSource;

            switch (realtimeSettings.RTCSettings.Source)
            {
                case RTCSourceType.Internet:
                    // A null result from SanitizeInternetSettings marks the internet settings as
                    // unusable. For example, an Internet source whose NTRIP server has no Uri ends
                    // up as SBAS with no backup.
                    sanitizedRealtimeSettings.InternetSettings = SanitizeInternetSettings(realtimeSettings.InternetSettings);
                    if (sanitizedRealtimeSettings.InternetSettings == null)
                    {
                        DefaultToSBAS(ref sanitizedRealtimeSettings);
                    }
                    break;
                case RTCSourceType.OmniSTAR:
                    if (realtimeSettings.OmniSTARSettings == null)
                    {
                        DefaultToSBAS(ref sanitizedRealtimeSettings);
                    }
                    else
                    {
                        // Builds a new OmniSTAR settings object from the four input fields instead
                        // of storing the input's object.
                        sanitizedRealtimeSettings.OmniSTARSettings = new RTCSettingsOmniSTAR(
                            realtimeSettings.OmniSTARSettings.Service,
                            realtimeSettings.OmniSTARSettings.Satellite,
                            realtimeSettings.OmniSTARSettings.FrequencyHz,
                            realtimeSettings.OmniSTARSettings.DataRate);
                    }
                    break;
                // Both parts must be usable. Missing OmniSTAR settings, or internet settings that
                // sanitize to null, drop everything to SBAS defaults. OmniSTAR settings are copied
                // only after the internet settings pass.
                case RTCSourceType.OmniSTAR_and_Internet:
                    if (realtimeSettings.OmniSTARSettings == null)
                    {
                        DefaultToSBAS(ref sanitizedRealtimeSettings);
                    }
                    else
                    {
                        sanitizedRealtimeSettings.InternetSettings = SanitizeInternetSettings(realtimeSettings.InternetSettings);
                        if (sanitizedRealtimeSettings.InternetSettings == null)
                        {
                            DefaultToSBAS(ref sanitizedRealtimeSettings);
                        }
                        else
                        {
                            sanitizedRealtimeSettings.OmniSTARSettings = new RTCSettingsOmniSTAR(
                                realtimeSettings.OmniSTARSettings.Service,
                                realtimeSettings.OmniSTARSettings.Satellite,
                                realtimeSettings.OmniSTARSettings.FrequencyHz,
                                realtimeSettings.OmniSTARSettings.DataRate);
                        }
                    }
                    break;
                case RTCSourceType.SBAS:
                    // Missing SBAS settings give the SBAS defaults, as for the other sources.
                    if (realtimeSettings.SBASSettings == null)
                    {
                        DefaultToSBAS(ref sanitizedRealtimeSettings);
                    }
                    else
                    {
                        sanitizedRealtimeSettings.SBASSettings = new RTCSettingsSBAS(
                            realtimeSettings.SBASSettings.AllowTestMode);
                    }
                    break;
                // None and unrecognised sources keep only the copied source and backup fields,
                // with no sub-settings.
                case RTCSourceType.None:
                default:
                    break;
            }

            // Reads the input's backup but tests the sanitized source.
            switch (realtimeSettings.RTCSettings.BackupSource)
            {
                case RTCBackupSourceType.SBAS:
                    // An SBAS backup is cleared when the primary is already SBAS or None. This
                    // includes a primary that was forced to SBAS above. For example, input
                    // Internet with bad settings and an SBAS backup ends as SBAS with backup None.
                    if (sanitizedRealtimeSettings.RTCSettings.Source == RTCSourceType.SBAS ||
                        sanitizedRealtimeSettings.RTCSettings.Source == RTCSourceType.None)
                    {
                        sanitizedRealtimeSettings.RTCSettings.BackupSource = RTCBackupSourceType.None;
                    }
                    else
                    {
                        // Otherwise the backup gets its own SBAS settings object, built from the
                        // input's AllowTestMode.
                        sanitizedRealtimeSettings.RTCSettings.BackupSource = RTCBackupSourceType.SBAS;
                        sanitizedRealtimeSettings.SBASSettings = new RTCSettingsSBAS(
                            realtimeSettings.SBASSettings.AllowTestMode);
                    }
                    break;
                case RTCBackupSourceType.None:
                default:
                    break;
            }

            return sanitizedRealtimeSettings;
        }

        /// <summary>
        /// Sanitizes the internet settings.
        /// </summary>
        /// <param name="internetSettings">The internet settings.</param>
        /// <returns>The sanitized internet settings.</returns>
        private static RTCSettingsInternet SanitizeInternetSettings(RTCSettingsInternet internetSettings)
        {
            // The result stays null for None, for unrecognised servers, for Direct without a Uri,
            // and for NTRIP without a Uri or NTRIP settings. Callers treat null as the signal to
            // fall back to SBAS.
            if (internetSettings == null)
            {
                return null;
            }

            RTCSettingsInternet sanitizedInternetSettings = null;

            switch (internetSettings.Server)
            {
                case InternetServerType.Direct:
                    if (internetSettings.Uri != null)
                    {
                        sanitizedInternetSettings = new RTCSettingsInternet(
                            InternetServerType.Direct,
                            internetSettings.SourceBase,
                            internetSettings.Uri);
                    }
                    break;
                case InternetServerType.NTRIP:
                    if (internetSettings.Uri != null && internetSettings.NTRIPSettings != null)
                    {
                        sanitizedInternetSettings = new RTCSettingsInternet(
                            InternetServerType.NTRIP,
                            internetSettings.SourceBase,
                            internetSettings.Uri);

                        // Copies the NTRIP settings into a new SettingsNTRIP. A null username or
                        // password becomes an empty string, so later code always sees strings.
                        sanitizedInternetSettings.NTRIPSettings = new SettingsNTRIP(internetSettings.NTRIPSettings);
                        if (sanitizedInternetSettings.NTRIPSettings.Username == null)
                        {
                            sanitizedInternetSettings.NTRIPSettings.Username = string.Empty;
                        }
                        if (sanitizedInternetSettings.NTRIPSettings.Password == null)
                        {
                            sanitizedInternetSettings.NTRIPSettings.Password = string.Empty;
                        }
                    }
                    break;
                case InternetServerType.RTX:
                    // RTX ignores the input's SourceBase and Uri and always uses SingleBase with a
                    // null Uri.
                    sanitizedInternetSettings = new RTCSettingsInternet(
                        InternetServerType.RTX,
                        SourceBaseType.SingleBase,
                        null);
                    break;
                case InternetServerType.None:
                default:
                    break;
            }

            return sanitizedInternetSettings;
        }

        /// <summary>
        /// The decisions read the original input, while every change is made to the copy. A
        /// ReceiverWorkflow must be registered in the TinyIoC container for the resolve to succeed.
        /// </summary>
        public static RealtimeSettings FilterRealtimeSettings(RealtimeSettings realtimeSettings)
        {
            RealtimeSettings filteredRealtimeSettings = new RealtimeSettings(realtimeSettings);

            ReceiverWorkflow receiverWorkflow = TinyIoCContainer.Current.Resolve<ReceiverWorkflow>();
            ReceiverDetails receiverDetails = receiverWorkflow.GNSSEngine.Details;

            ReceiverCapabilities capabilities =
                receiverDetails != null ? receiverDetails.Capabilities : null;

            // Without an input or known capabilities nothing can be checked, so the copy is
            // returned unchanged.
            if (realtimeSettings == null || capabilities == null)
            {
                return filteredRealtimeSettings;
            }

            switch (realtimeSettings.RTCSettings.Source)
            {
                case RTCSourceType.OmniSTAR:
                case RTCSourceType.OmniSTAR_and_Internet:
                    // The checks run in order and the first match wins. For example, a receiver
                    // that is RTX-capable but not dual-RTX, given OmniSTAR_and_Internet, keeps
                    // OmniSTAR if it is satellite-capable. Otherwise it moves to RTX over the
                    // internet if it has that capability, and to SBAS if it has neither.
                    if (!capabilities.RTXCapable)
                    {
                        SwitchToSBAS(ref filteredRealtimeSettings);
                    }
                    else if (!capabilities.DualRTXCapable &&
                        realtimeSettings.RTCSettings.Source == RTCSourceType.OmniSTAR_and_Internet)
                    {
                        if (capabilities.RTXSatelliteCapable)
                        {
                            SelectSourceAndCheckDependent(RTCSourceType.OmniSTAR, ref filteredRealtimeSettings);
                        }
                        else if (capabilities.RTXInternetCapable)
                        {
                            // Creates InternetSettings if absent and sets its server to RTX. Any
                            // Uri and other fields already on the copy are left as they are.
                            SelectSourceContinueWithChecks(RTCSourceType.Internet, InternetServerType.RTX, ref filteredRealtimeSettings);
                        }
                        else
                        {
                            SwitchToSBAS(ref filteredRealtimeSettings);
                        }
                    }
                    else if (!capabilities.RTXSatelliteCapable &&
                        realtimeSettings.RTCSettings.Source == RTCSourceType.OmniSTAR)
                    {
                        SwitchToSBAS(ref filteredRealtimeSettings);
                    }
                    else if (!capabilities.RTXInternetCapable && realtimeSettings.InternetSettings != null &&
                           (realtimeSettings.InternetSettings.Server == InternetServerType.RTX))
                    {
                        SwitchToSBAS(ref filteredRealtimeSettings);
                    }
                    break;
                case RTCSourceType.Internet:
                    // Missing internet settings fail each server-specific check below. Such a
                    // configuration survives only if the receiver supports RTX, Direct and NTRIP
                    // internet.
                    if (!capabilities.InternetRealtimeCapable)
                    {
                        SwitchToSBAS(ref filteredRealtimeSettings);
                    }
                    else if (!capabilities.RTXInternetCapable &&
                        (realtimeSettings.InternetSettings == null ||
                         realtimeSettings.InternetSettings.Server == InternetServerType.RTX))
                    {
                        SwitchToSBAS(ref filteredRealtimeSettings);
                    }
                    else if ((!capabilities.DirectInternetCapable &&
                            (realtimeSettings.InternetSettings == null ||
                             realtimeSettings.InternetSettings.Server == InternetServerType.Direct)) ||
                            (!capabilities.NTRIPInternetCapable &&
                            (realtimeSettings.InternetSettings == null ||
                             realtimeSettings.InternetSettings.Server == InternetServerType.NTRIP)))
                    {
                        SwitchToSBAS(ref filteredRealtimeSettings);
                    }
                    break;
                case RTCSourceType.SBAS:
                    // Keeps the source and only clears any backup, since SBAS and None take no
                    // backup.
                    SelectSourceContinueWithChecks(RTCSourceType.SBAS, ref filteredRealtimeSettings);
                    break;
                case RTCSourceType.None:
                    SelectSourceContinueWithChecks(RTCSourceType.None, ref filteredRealtimeSettings);
                    break;
                default:
                    break;
            }

            return filteredRealtimeSettings;
        }

        /// <summary>
        /// Replaces the caller's reference with a brand-new object, discarding every other
        /// sub-setting, and enables SBAS test mode.
        /// </summary>
        private static void DefaultToSBAS(ref RealtimeSettings filteredRealtimeSettings)
        {
            filteredRealtimeSettings = new RealtimeSettings();
            filteredRealtimeSettings.RTCSettings.Source = RTCSourceType.SBAS;
            filteredRealtimeSettings.RTCSettings.BackupSource = RTCBackupSourceType.None;
            filteredRealtimeSettings.SBASSettings = new RTCSettingsSBAS(true);
        }

        /// <summary>
        /// Edits in place, keeping every other sub-setting, including whatever SBASSettings the
        /// object already holds.
        /// </summary>
        private static void SwitchToSBAS(ref RealtimeSettings filteredRealtimeSettings)
        {
            filteredRealtimeSettings.RTCSettings.Source = RTCSourceType.SBAS;
            filteredRealtimeSettings.RTCSettings.BackupSource = RTCBackupSourceType.None;
        }

        /// <summary>
        /// Sets the source, then runs the backup checks. For OmniSTAR those checks leave the
        /// existing backup unchanged.
        /// </summary>
        private static void SelectSourceAndCheckDependent
            (RTCSourceType receiverSelectedSourceType, ref RealtimeSettings filteredRealtimeSettings)
        {
            filteredRealtimeSettings.RTCSettings.Source = receiverSelectedSourceType;
            SelectSourceContinueWithChecks(receiverSelectedSourceType, ref filteredRealtimeSettings);
        }

        /// <summary>
        /// Sets both the source and the internet server, creating a default RTCSettingsInternet
        /// when none exists. It then applies the same backup checks as the two-argument overload.
        /// </summary>
        private static void SelectSourceContinueWithChecks(
            RTCSourceType receiverSelectedSourceType,
            InternetServerType receiverSelectedInternetServerType,
            ref RealtimeSettings filteredRealtimeSettings)
        {
            RTCSettings rtcSettings = filteredRealtimeSettings.RTCSettings;
            rtcSettings.Source = receiverSelectedSourceType;

            if (filteredRealtimeSettings.InternetSettings == null)
            {
                filteredRealtimeSettings.InternetSettings = new RTCSettingsInternet();
            }
            filteredRealtimeSettings.InternetSettings.Server = receiverSelectedInternetServerType;

            SelectSourceContinueWithChecks(receiverSelectedSourceType, ref filteredRealtimeSettings);
        }

        /// <summary>
        /// Switches on the selected primary source, not the backup. Only None and SBAS primaries
        /// lose their backup; every other source keeps it.
        /// </summary>
        private static void SelectSourceContinueWithChecks(
            RTCSourceType receiverSelectedSourceType, ref RealtimeSettings filteredRealtimeSettings)
        {
            RTCSourceType backupSourceType = receiverSelectedSourceType;
            switch (backupSourceType)
            {
                case RTCSourceType.None:
                case RTCSourceType.SBAS:
                    if (filteredRealtimeSettings.RTCSettings.BackupSource != RTCBackupSourceType.None)
                    {
                        filteredRealtimeSettings.RTCSettings.BackupSource = RTCBackupSourceType.None;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
