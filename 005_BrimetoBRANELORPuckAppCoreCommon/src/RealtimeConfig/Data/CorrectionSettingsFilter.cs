/*
 * Two static passes over realtime correction settings. SanitizeRealtimeSettings builds a new
 * object that keeps only the sub-settings the chosen primary source needs, and falls back to SBAS
 * defaults when a required part is missing or invalid. FilterRealtimeSettings copies the settings
 * and downgrades sources that the current receiver's capabilities cannot serve; it gets the
 * receiver workflow from the TinyIoC container. The helpers differ in scope: ClearToDefaults
 * replaces the whole object, while SetDefaultSources changes only the source fields and keeps the
 * sub-settings.
 */
using System;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using TinyIoC;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data
{
  /// <summary>
  /// Class for fine-tuning RTC settings based on settings saved on a receiver.
  /// It maintains settings consistency (capability of each receiver to offer each Correction Source). Additionally checks for invalid primary/secondary source combinations
  /// and empty/invalid Internet Settings.
  /// </summary>
  public class CorrectionSettingsFilter
  {
    #region Interface
    /// <summary>
    /// Sanitizes RealtimeSettings
    /// </summary>
    /// <param name="realtimeSettings">Settings to be sanitized</param>
    /// <returns>Filtered RealtimeSettings</returns>
    public static RealtimeSettings SanitizeRealtimeSettings
      (RealtimeSettings realtimeSettings)
    {
      // Starts from an empty object, so sub-settings for sources not named in the switch stay as
      // the constructor leaves them.
      var sanitized = new RealtimeSettings ();

      if (realtimeSettings == null)
      {
        // With no input, the result is an SBAS primary with no backup, and test mode allowed on
        // the SBAS settings.
        ClearToDefaults (ref sanitized);
        return sanitized;
      }

      // Both sources are copied first. Any ClearToDefaults below replaces them along with
      // everything else.
      sanitized.RTCSettings.Source = realtimeSettings.RTCSettings.Source;
      sanitized.RTCSettings.BackupSource = realtimeSettings.RTCSettings.BackupSource;
      switch (realtimeSettings.RTCSettings.Source)
      {
      case RTCSourceType.Internet:
        // A null result means the internet settings were missing or invalid for their server type,
        // so the whole object falls back to defaults.
        sanitized.InternetSettings = FilterInternetSettings (realtimeSettings.InternetSettings);
        if (sanitized.InternetSettings == null) ClearToDefaults (ref sanitized);
        break;
      case RTCSourceType.OmniSTAR_Satellite:
        if (realtimeSettings.OmniSTARSettings == null) ClearToDefaults (ref sanitized);
        else sanitized.OmniSTARSettings = new RTCSettingsOmniSTAR (realtimeSettings.OmniSTARSettings.Service,
                                                                   realtimeSettings.OmniSTARSettings.Satellite,
                                                                   realtimeSettings.OmniSTARSettings.FrequencyHz,
                                                                   realtimeSettings.OmniSTARSettings.DataRate);
        break;
      // The combination source needs both valid OmniSTAR settings and valid internet settings; if
      // either is missing the result falls back to defaults.
      case RTCSourceType.OmniSTAR_Combination:
        if (realtimeSettings.OmniSTARSettings == null) ClearToDefaults (ref sanitized);
        else
        {
          sanitized.InternetSettings = FilterInternetSettings (realtimeSettings.InternetSettings);
          if (sanitized.InternetSettings == null) ClearToDefaults (ref sanitized);
          else sanitized.OmniSTARSettings = new RTCSettingsOmniSTAR (realtimeSettings.OmniSTARSettings.Service,
                                                                     realtimeSettings.OmniSTARSettings.Satellite,
                                                                     realtimeSettings.OmniSTARSettings.FrequencyHz,
                                                                     realtimeSettings.OmniSTARSettings.DataRate);
        }
        break;
      case RTCSourceType.SBAS:
        // Missing SBAS settings give the defaults, as for the other sources.
        if (realtimeSettings.SBASSettings == null) ClearToDefaults (ref sanitized);
        else sanitized.SBASSettings = new RTCSettingsSBAS(realtimeSettings.SBASSettings.AllowTestMode);
        break;
      // These sources copy no sub-settings.
      case RTCSourceType.None:
        break;
      case RTCSourceType.RTCM_Satellite:
        break;
      }

      // The test reads the sanitized source, so a fallback to SBAS also drops an SBAS backup.
      // Example: an Internet primary with null internet settings becomes SBAS, and the requested
      // SBAS backup becomes None. Backups other than SBAS keep the value copied above.
      if (realtimeSettings.RTCSettings.BackupSource == RTCBackupSourceType.SBAS)
      {
        if (sanitized.RTCSettings.Source != RTCSourceType.SBAS && sanitized.RTCSettings.Source != RTCSourceType.None)
        {
          sanitized.RTCSettings.BackupSource = RTCBackupSourceType.SBAS;
          sanitized.SBASSettings = new RTCSettingsSBAS (realtimeSettings.SBASSettings.AllowTestMode);
        }
        else sanitized.RTCSettings.BackupSource = RTCBackupSourceType.None;
      }

      return sanitized;
    }

    /// <summary>
    /// Returns a new object holding only the fields the server type needs, or null when they are
    /// missing. For example, NTRIP with a Uri but no NTRIP settings gives null. None and any
    /// unmatched server type also give null.
    /// </summary>
    private static RTCSettingsInternet FilterInternetSettings (RTCSettingsInternet internetSettings)
    {
      if (internetSettings == null) return null;

      RTCSettingsInternet internetSettingsSanitized = null;

      switch (internetSettings.Server)
      {
      case InternetServerType.Direct:
        if (internetSettings.Uri != null)
          internetSettingsSanitized = new RTCSettingsInternet (InternetServerType.Direct,
                                                               internetSettings.SourceBase,
                                                               internetSettings.Uri);
        break;
      case InternetServerType.NTRIP:
        if (internetSettings.Uri != null && internetSettings.NTRIPSettings != null)
        {
          internetSettingsSanitized = new RTCSettingsInternet (InternetServerType.NTRIP,
                                                               internetSettings.SourceBase,
                                                               internetSettings.Uri);
          // The NTRIP settings are built anew from the input's settings. Null credentials are
          // replaced with empty strings, so later code sees strings, never null.
          internetSettingsSanitized.NTRIPSettings = new SettingsNTRIP (internetSettings.NTRIPSettings);
          if (internetSettingsSanitized.NTRIPSettings.Username == null)
            internetSettingsSanitized.NTRIPSettings.Username = string.Empty;

          if (internetSettingsSanitized.NTRIPSettings.Password == null)
            internetSettingsSanitized.NTRIPSettings.Password = string.Empty;
        }
        break;
      case InternetServerType.QualityGeoExpress:
        // QualityGeoExpress ignores the input's source base and Uri and always uses Standalone
        // with a null Uri.
        internetSettingsSanitized = new RTCSettingsInternet (InternetServerType.QualityGeoExpress,
                                                             SourceBaseType.Standalone,
                                                             null);
        break;
      case InternetServerType.None:
        break;
      }

      return internetSettingsSanitized;
    }

    /// <summary>
    /// Filters whole RealtimeSettings and based on ReceiverPort correctional capability data removes incompatible correction source setting.
    /// It also checks for incompatible correction source combination
    /// </summary>
    /// <param name="realtimeSettings">RealtimeSettings to be filtered</param>
    /// <returns>
    /// Filtered RealtimeSettings
    /// </returns>
    public static RealtimeSettings FilterRealtimeSettings (RealtimeSettings realtimeSettings)
    {
      // The result is a copy, so the caller's settings object is not changed by the filtering.
      var filteredRealtimeSettings = new RealtimeSettings (realtimeSettings);

      var receiverWorkflow = TinyIoCContainer.Current.Resolve<ReceiverWorkflow> ();

      ReceiverCapabilities receiverCapabilities = receiverWorkflow.GNSSEngine.Details != null
        ? receiverWorkflow.GNSSEngine.Details.Capabilities
        : null;

      // With no settings, or no receiver details, the copy is returned without checking
      // capabilities.
      if (realtimeSettings == null || receiverCapabilities == null)
        return filteredRealtimeSettings;

      switch (realtimeSettings.RTCSettings.Source)
      {
      case RTCSourceType.OmniSTAR_Satellite:
      case RTCSourceType.OmniSTAR_Combination:
        {
          // A fallback here sets SBAS primary with no backup but keeps the sub-settings from the
          // copy.
          if (!receiverCapabilities.RTXCapable)
            SetDefaultSources (ref filteredRealtimeSettings);
          else
          {
            // A combination on a receiver without dual RTX falls back in order: satellite only,
            // then Internet with the QualityGeoExpress server, then SBAS. Example: a receiver that
            // can do RTX over the internet but not by satellite ends up with an Internet primary
            // using QualityGeoExpress.
            if (!receiverCapabilities.DualRTXCapable && realtimeSettings.RTCSettings.Source == RTCSourceType.OmniSTAR_Combination)
            {
              if (receiverCapabilities.RTXSatelliteCapable)
                SetConfigurationTypes (RTCSourceType.OmniSTAR_Satellite, ref filteredRealtimeSettings);
              else if (receiverCapabilities.RTXInternetCapable)
                SetConfigurationTypes (RTCSourceType.Internet, InternetServerType.QualityGeoExpress, ref filteredRealtimeSettings);
              else SetDefaultSources (ref filteredRealtimeSettings);
            }
            else if (!receiverCapabilities.RTXSatelliteCapable && realtimeSettings.RTCSettings.Source == RTCSourceType.OmniSTAR_Satellite)
              SetDefaultSources (ref filteredRealtimeSettings);
            else if (!receiverCapabilities.RTXInternetCapable && realtimeSettings.InternetSettings != null &&
                     realtimeSettings.InternetSettings.Server == InternetServerType.QualityGeoExpress)
              SetDefaultSources (ref filteredRealtimeSettings);
          }
        }
        break;
      case RTCSourceType.Internet:
        {
          if (!receiverCapabilities.InternetRealtimeCapable)
            SetDefaultSources (ref filteredRealtimeSettings);
          else
          {
            // Null internet settings count as unusable whenever any one of the internet kinds is
            // unsupported.
            if (!receiverCapabilities.RTXInternetCapable &&
                (realtimeSettings.InternetSettings == null || realtimeSettings.InternetSettings.Server == InternetServerType.QualityGeoExpress))
              SetDefaultSources (ref filteredRealtimeSettings);
            else if ((!receiverCapabilities.DirectInternetCapable && (realtimeSettings.InternetSettings ==
                     null || realtimeSettings.InternetSettings.Server == InternetServerType.Direct)) ||
                     (!receiverCapabilities.NTRIPInternetCapable && (realtimeSettings.InternetSettings == null ||
                                                                     realtimeSettings.InternetSettings.Server ==
                                                                     InternetServerType.NTRIP)))
              SetDefaultSources (ref filteredRealtimeSettings);
          }
        }
        break;
      // An SBAS or None primary cannot keep a backup. Other sources, such as RTCM_Satellite, are
      // returned as copied.
      case RTCSourceType.SBAS:
        AdjustSecondarySource (RTCSourceType.SBAS, ref filteredRealtimeSettings);
        break;
      case RTCSourceType.None:
        AdjustSecondarySource (RTCSourceType.None, ref filteredRealtimeSettings);
        break;
      }
      return filteredRealtimeSettings;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// The ref parameter lets this replace the caller's object with a new one, so all earlier
    /// sub-settings are discarded.
    /// </summary>
    private static void ClearToDefaults (
      ref RealtimeSettings filtered)
    {
      filtered = new RealtimeSettings ();

      filtered.RTCSettings.Source = RTCSourceType.SBAS;
      filtered.RTCSettings.BackupSource = RTCBackupSourceType.None;
      filtered.SBASSettings = new RTCSettingsSBAS(true);
    }

    /// <summary>
    /// Unlike ClearToDefaults, this keeps the existing object and its sub-settings.
    /// </summary>
    private static void SetDefaultSources (ref RealtimeSettings filtered)
    {
      filtered.RTCSettings.Source = RTCSourceType.SBAS;
      filtered.RTCSettings.BackupSource = RTCBackupSourceType.None;
    }

    /// <summary>
    /// With a satellite or internet primary, AdjustSecondarySource changes nothing, so the backup
    /// is kept.
    /// </summary>
    private static void SetConfigurationTypes (RTCSourceType primary, ref RealtimeSettings filtered)
    {
      filtered.RTCSettings.Source = primary;
      AdjustSecondarySource (primary, ref filtered);
    }

    private static void SetConfigurationTypes (RTCSourceType primary,
                                               InternetServerType serverType,
                                               ref RealtimeSettings filtered)
    {
      filtered.RTCSettings.Source = primary;
      // Creates empty internet settings when none exist, so that the server type can be set.
      if (filtered.InternetSettings == null) filtered.InternetSettings = new RTCSettingsInternet();
      filtered.InternetSettings.Server = serverType;
      AdjustSecondarySource (primary, ref filtered);
    }

    private static void AdjustSecondarySource (RTCSourceType primary, ref RealtimeSettings filtered)
    {
      // Only these two primaries lose their backup; every other primary keeps it.
      if (primary == RTCSourceType.SBAS || primary == RTCSourceType.None )
      {
        if (filtered.RTCSettings.BackupSource != RTCBackupSourceType.None)
          filtered.RTCSettings.BackupSource = RTCBackupSourceType.None;
      }
    }

    #endregion
  }
}
