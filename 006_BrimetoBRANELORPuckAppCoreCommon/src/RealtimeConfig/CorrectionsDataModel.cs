using System;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig
{
    /// <summary>
    /// Data model for storing and manipulating the top level RealtimeSettings object used by CorrectionSettings.  
    /// </summary>
    public class CorrectionsDataModel
    {
        /// <summary>
        /// Hold the last save Settings object. This is used to detect changes in the settings in order to enable/disable the 
        /// save button.
        /// </summary>
        private CorrectionsDataComparer m_lastSaveData;

        /// <summary>
        /// Delegate used to notify that changes have been made to the settings that are different than the last saved settings.
        /// </summary>
        private Action m_configurationChanged;

        /// <summary>
        /// Raised when the RealtimeSettings object has been modified and the values are no longer the same as the values in _lastSaveSettings.
        /// </summary>
        public event Action ConfigurationChanged
        {
            add { m_configurationChanged += value; }
            remove { m_configurationChanged -= value; }
        }

        /// <summary>
        /// Reference to the model top level object, RealtimeSetting.
        /// </summary>
        public RealtimeSettings Settings { get; private set; }

        /// <summary>
        /// Reference to RTCSettings
        /// </summary>
        public RTCSettings RTCSettings
        {
            // Each of these accessors throws if Settings or the requested section is null, so
            // callers get an exception instead of a null they would have to check.
            get
            {
                var settings = Settings;
                if (settings == null)
                {
                    throw new ArgumentNullException();
                }
                var rtcSettings = settings.RTCSettings;
                if (rtcSettings == null)
                {
                    throw new ArgumentNullException();
                }
                return rtcSettings;
            }
        }

        /// <summary>
        /// Reference to RTCSettingsOmniSTAR
        /// </summary>
        public RTCSettingsOmniSTAR OmniSTARSettings
        {
            get
            {
                var settings = Settings;
                if (settings == null)
                {
                    throw new ArgumentNullException();
                }
                var omniSTARSettings = settings.OmniSTARSettings;
                if (omniSTARSettings == null)
                {
                    throw new ArgumentNullException();
                }
                return omniSTARSettings;
            }
        }

        /// <summary>
        /// Reference to RTCSettingsInternet
        /// </summary>
        public RTCSettingsInternet InternetSettings
        {
            get
            {
                var settings = Settings;
                if (settings == null)
                {
                    throw new ArgumentNullException();
                }
                var internetSettings = settings.InternetSettings;
                if (internetSettings == null)
                {
                    throw new ArgumentNullException();
                }
                return internetSettings;
            }
        }

        /// <summary>
        /// Reference to SettingsNTRIP
        /// </summary>
        public SettingsNTRIP NTRIPSettings
        {
            get
            {
                var settings = Settings;
                if (settings == null)
                {
                    throw new ArgumentNullException();
                }

                // NTRIP settings sit inside the internet settings, so both levels must be
                // non-null.
                if (settings.InternetSettings == null)
                {
                    throw new ArgumentNullException();
                }

                var ntripSettings = settings.InternetSettings.NTRIPSettings;
                if (ntripSettings == null)
                {
                    throw new ArgumentNullException();
                }
                return ntripSettings;
            }
        }

        /// <summary>
        /// Reference to RTCSettingsSBAS
        /// </summary>
        public RTCSettingsSBAS SBASSettings
        {
            get
            {
                var settings = Settings;
                if (settings == null)
                {
                    throw new ArgumentNullException();
                }
                var sbasSettings = settings.SBASSettings;
                if (sbasSettings == null)
                {
                    throw new ArgumentNullException();
                }
                return sbasSettings;
            }
        }

        /// <summary>
        /// Construct a new CorrectionDataModel
        /// </summary>
        /// <param name="realtimeSettings"></param>
        public CorrectionsDataModel(RealtimeSettings realtimeSettings)
        {
            // Input is filtered before it is stored. The snapshot taken next is built from the
            // filtered Settings, so change detection compares against the same filtered form.
            Settings = CorrectionSettingsFilter.FilterRealtimeSettings(realtimeSettings);
            // Baseline used to decide whether the current settings differ from the last saved
            // ones.
            m_lastSaveData = new CorrectionsDataComparer(Settings);
        }

        /// <summary>
        /// Replace the data model with a new RealtimeSettings object.
        /// </summary>
        /// <param name="realtimeSettings"></param>
        public void UpdateRealtimeSettings(RealtimeSettings realtimeSettings)
        {
            // Replaces Settings but not m_lastSaveData, so the save baseline stays at the earlier
            // snapshot. ConfigurationChanged is not raised here.
            Settings = CorrectionSettingsFilter.FilterRealtimeSettings(realtimeSettings);
        }

        /// <summary>
        /// Update the main source in the data model.
        /// </summary>
        /// <param name="sourceType"></param>
        public void UpdatePrimarySource(RTCSourceType sourceType)
        {
            // Each Update method raises ConfigurationChanged only when the value actually differs,
            // so setting the same value twice produces no notification.
            if (Settings.RTCSettings.Source != sourceType)
            {
                Settings.RTCSettings.Source = sourceType;
                m_configurationChanged?.Invoke();
            }
        }

        /// <summary>
        /// Update the secondary source in the data model.
        /// </summary>
        /// <param name="backupSourceType"></param>
        public void UpdateSecondarySource(RTCBackupSourceType backupSourceType)
        {
            if (Settings.RTCSettings.BackupSource != backupSourceType)
            {
                Settings.RTCSettings.BackupSource = backupSourceType;
                m_configurationChanged?.Invoke();
            }
        }

        /// <summary>
        /// Update the internet source in the data model.
        /// </summary>
        /// <param name="internetSourceType"></param>
        public void UpdateInternetSource(InternetServerType internetSourceType)
        {
            if (Settings.InternetSettings.Server != internetSourceType)
            {
                Settings.InternetSettings.Server = internetSourceType;
                m_configurationChanged?.Invoke();
            }
        }

        /// <summary>
        /// Update satellite source info in the data model.
        /// </summary>
        /// <param name="settings"></param>
        public void UpdateSatelliteSource(RTCSettingsOmniSTAR settings)
        {
            // The incoming object itself becomes the stored instance, and its Service is then
            // forced to OmnistarNone. The caller's object is therefore modified.
            if (!Equals(Settings.OmniSTARSettings, settings))
            {
                Settings.OmniSTARSettings = settings;
                Settings.OmniSTARSettings.Service = OmniSTARServiceType.OmnistarNone;
                m_configurationChanged?.Invoke();
            }
        }

        /// <summary>
        /// Update the satellite frequency in the data model.
        /// </summary>
        /// <param name="frequency"></param>
        public void UpdateSatelliteFrequency(long frequency)
        {
            if (!Settings.OmniSTARSettings.FrequencyHz.Equals(frequency))
            {
                // If the FrequencyHz setter throws, the error is logged and swallowed, and no
                // change notification is raised.
                try
                {
                    Settings.OmniSTARSettings.FrequencyHz = frequency;
                    m_configurationChanged?.Invoke();
                }
                catch (Exception ex)
                {
                    Log.Instance<CorrectionsDataModel>(this).Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Update the satellite data rate in the data model.
        /// </summary>
        /// <param name="dataRate"></param>
        public void UpdateSatelliteDataRate(int dataRate)
        {
            if (!Settings.OmniSTARSettings.DataRate.Equals(dataRate))
            {
                Settings.OmniSTARSettings.DataRate = dataRate;
                m_configurationChanged?.Invoke();
            }
        }

        /// <summary>
        /// Update the server URI in the data model.
        /// </summary>
        /// <param name="newServerUri"></param>
        public void UpdateInternetServerUri(Uri newServerUri)
        {
            // Object.Equals treats two null URIs as equal and compares non-null ones by value, so
            // an equal but distinct Uri does not count as a change.
            if (!Equals(Settings.InternetSettings.Uri, newServerUri))
            {
                Settings.InternetSettings.Uri = newServerUri;
                m_configurationChanged?.Invoke();
            }
        }

        /// <summary>
        /// Update the NTRIP settings in the data model.
        /// </summary>
        /// <param name="ntripSettings"></param>
        public void UpdateNTRIPSettings(SettingsNTRIP ntripSettings)
        {
            if (!Equals(Settings.InternetSettings.NTRIPSettings, ntripSettings))
            {
                Settings.InternetSettings.NTRIPSettings = ntripSettings;
                m_configurationChanged?.Invoke();
            }
        }
    }
}
