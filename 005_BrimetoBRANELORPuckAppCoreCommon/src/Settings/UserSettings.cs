/*
 * Bundles a UserPreferences and a ReceiverConfiguration into one settings object and re-raises
 * their PropertyChanged events as its own, so a change inside either child appears on this object.
 * The parameterless constructor fills both children with defaults and subscribes to them directly.
 * The copy constructor clones both children from another instance. Each property setter moves the
 * subscription from the old child to the new one, so only the current children are forwarded.
 */
using System;
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    /// <summary>
    /// Contains user preferences and configuration
    /// </summary>
    public class UserSettings : SettingsBase
    {
        private UserPreferences _userPreferences;

        private ReceiverConfiguration _receiverConfiguration;

        public UserPreferences UserPreferences
        {
            get { return _userPreferences; }
            set
            {
                // The old child is no longer forwarded; the new one is forwarded once.
                if (_userPreferences != null) { _userPreferences.PropertyChanged -= RaisePropertyChanged; }
                // Removing the handler before adding it leaves exactly one handler even when the
                // same object is assigned again. For the same object, the line above removes the
                // handler, the removal here does nothing, and the add restores a single handler.
                if (value != null) { value.PropertyChanged -= RaisePropertyChanged; value.PropertyChanged += RaisePropertyChanged; }
                SetProperty(ref _userPreferences, value);
            }
        }

        /// <summary>
        /// Works like UserPreferences: the old configuration is unsubscribed and the new one is
        /// subscribed exactly once before it is stored.
        /// </summary>
        public ReceiverConfiguration ReceiverConfiguration
        {
            get { return _receiverConfiguration; }
            set
            {
                if (_receiverConfiguration != null) { _receiverConfiguration.PropertyChanged -= RaisePropertyChanged; }
                if (value != null) { value.PropertyChanged -= RaisePropertyChanged; value.PropertyChanged += RaisePropertyChanged; }
                SetProperty(ref _receiverConfiguration, value);
            }
        }

        public UserSettings()
        {
            var userPreferences = new UserPreferences();
            var receiverConfiguration = new ReceiverConfiguration();
            var receiverSettings = new ReceiverSettings();
            var realtimeSettings = new RealtimeSettings();

            realtimeSettings.InternetSettings = new RTCSettingsInternet();
            realtimeSettings.OmniSTARSettings = new RTCSettingsOmniSTAR();
            realtimeSettings.SBASSettings = new RTCSettingsSBAS();
            realtimeSettings.ITRFEpochSettings = new RTCSettingsITRFEpoch();


            // UserPreferences and ReceiverSettings defaults
            userPreferences.StartupConnection = UserSettingsValues.StartUpConnectionType.LastUsed;
            userPreferences.UnitSystem = UserSettingsValues.UnitSystemType.Metric;
            userPreferences.PositionDisplayFormat = UserSettingsValues.PositionDisplayFormatType.Degrees;
            // RTXSatelliteSettings is non-null here because the parameterless UserPreferences
            // constructor creates it.
            userPreferences.RTXSatelliteSettings.SelectionMethod = UserSettingsValues.SatelliteSelectionMethodType.Auto;

            receiverSettings.PositionFrequency = PositionFrequencyType.Frequency_1Hz;
            receiverSettings.ElevationMask = 5;
            receiverSettings.EnableGLONASS = true;
            receiverSettings.EnableGalileo = true;
            receiverSettings.EnableBeiDou = true;
            receiverSettings.EnableQZSS = true;

            // RealtimeSettings Defaults
            realtimeSettings.RTCSettings.Source = RTCSourceType.None;
            realtimeSettings.InternetSettings = new RTCSettingsInternet();
            realtimeSettings.InternetSettings.Server = InternetServerType.None;
            realtimeSettings.InternetSettings.SourceBase = SourceBaseType.None;

            realtimeSettings.OmniSTARSettings = new RTCSettingsOmniSTAR();
            realtimeSettings.OmniSTARSettings.Service = OmniSTARServiceType.Basic;
            realtimeSettings.OmniSTARSettings.Satellite = OmniSTARSatelliteType.Amer8W;
            realtimeSettings.OmniSTARSettings.DataRate = 600;

            realtimeSettings.SBASSettings = new RTCSettingsSBAS();
            realtimeSettings.SBASSettings.AllowTestMode = true;

            realtimeSettings.ITRFEpochSettings = new RTCSettingsITRFEpoch();
            realtimeSettings.ITRFEpochSettings.FrameFlag = FrameFlagType.ITRF2014;
            realtimeSettings.ITRFEpochSettings.Epoch = 0;
            realtimeSettings.ITRFEpochSettings.TectonicPlate = 0;
            realtimeSettings.ITRFEpochSettings.ApplyFlag = ApplyFlagType._2014_rates;

            // The receiver and realtime settings are attached to the configuration only after all
            // their defaults have been filled in.
            receiverConfiguration.ReceiverSettings = receiverSettings;
            receiverConfiguration.RealtimeSettings = realtimeSettings;

            // The fields are assigned directly rather than through the setters, so the setters'
            // subscription handling does not run. The handlers are therefore added by hand just
            // below, which gives each child one handler.
            _userPreferences = userPreferences;
            _receiverConfiguration = receiverConfiguration;

            // hook up changes to the settings objects to emit the ourselves
            // so that IsDirty is set correctly for use with save/undo
            userPreferences.PropertyChanged += RaisePropertyChanged;
            receiverConfiguration.PropertyChanged += RaisePropertyChanged;
        }

        /// <summary>
        /// Throws ArgumentNullException, naming the missing property, if either child of the source
        /// is null. Otherwise each child is copied through its Clone method, so the two objects
        /// share no child.
        /// </summary>
        public UserSettings(UserSettings other)
        {
            if (other.UserPreferences == null) throw new ArgumentNullException("UserPreferences");
            if (other.ReceiverConfiguration == null) throw new ArgumentNullException("ReceiverConfiguration");

            // On a freshly constructed instance the property is still null, so this removal is
            // skipped.
            if (UserPreferences != null)
                UserPreferences.PropertyChanged -= RaisePropertyChanged;
            var userPreferences = other.UserPreferences.Clone();
            // The setter on the next line removes this handler and adds it back, so after
            // assignment the clone still carries exactly one subscription.
            userPreferences.PropertyChanged += RaisePropertyChanged;
            UserPreferences = userPreferences;

            if (ReceiverConfiguration != null)
                ReceiverConfiguration.PropertyChanged -= RaisePropertyChanged;
            // Follows the same steps as the preferences: clone, subscribe, then assign through the
            // setter, which leaves a single handler on the copy.
            var receiverConfiguration = other.ReceiverConfiguration.Clone();
            receiverConfiguration.PropertyChanged += RaisePropertyChanged;
            ReceiverConfiguration = receiverConfiguration;
        }
    }
}
