/*
 * Combines UserPreferences and ReceiverConfiguration into one settings object and forwards each
 * child's PropertyChanged through base.RaisePropertyChanged, so listeners on UserSettings hear
 * about changes made inside either part. The property setters keep this wiring correct when a
 * child is replaced: the outgoing child is unhooked and the incoming one is hooked exactly once.
 * The parameterless constructor builds a full set of default preferences and receiver settings.
 * The copy constructor clones both children from another instance and hooks the clones in the same
 * way.
 */
using System;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS;
using Brimeto.PacificBay.Connections.GNSS.Empower;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class UserSettings : SettingsBase
    {
        private UserPreferences _userPreferences;

        private ReceiverConfiguration _receiverConfiguration;

        public UserPreferences UserPreferences
        {
            get
            {
                return _userPreferences;
            }
            set
            {
                if (_userPreferences != null)
                {
                    // Unhooking the outgoing object stops it from raising events through this
                    // instance after it has been replaced.
                    _userPreferences.PropertyChanged -= base.RaisePropertyChanged;
                }
                if (value != null)
                {
                    // Removing before adding keeps exactly one subscription, even when the same
                    // object is assigned twice or the caller has already hooked it, as the copy
                    // constructor does.
                    value.PropertyChanged -= base.RaisePropertyChanged;
                    value.PropertyChanged += base.RaisePropertyChanged;
                }
                SetProperty(ref _userPreferences, value, "UserPreferences");
            }
        }

        public ReceiverConfiguration ReceiverConfiguration
        {
            get
            {
                return _receiverConfiguration;
            }
            set
            {
                if (_receiverConfiguration != null)
                {
                    _receiverConfiguration.PropertyChanged -= base.RaisePropertyChanged;
                }
                if (value != null)
                {
                    value.PropertyChanged -= base.RaisePropertyChanged;
                    value.PropertyChanged += base.RaisePropertyChanged;
                }
                SetProperty(ref _receiverConfiguration, value, "ReceiverConfiguration");
            }
        }

        /// <summary>
        /// Defaults are set on local objects first and assigned to the properties only at the end,
        /// so the forwarding handlers are attached once all default values are in place.
        /// </summary>
        public UserSettings()
        {
            UserPreferences userPreferences = new UserPreferences();
            ReceiverConfiguration receiverConfiguration = new ReceiverConfiguration();
            ReceiverSettings receiverSettings = new ReceiverSettings();
            RealtimeSettings realtimeSettings = new RealtimeSettings();
            realtimeSettings.InternetSettings = new RTCSettingsInternet();
            realtimeSettings.OmniSTARSettings = new RTCSettingsOmniSTAR();
            realtimeSettings.SBASSettings = new RTCSettingsSBAS();
            realtimeSettings.ITRFEpochSettings = new RTCSettingsITRFEpoch();
            userPreferences.StartupConnection = UserSettingsValues.StartUpConnectionType.LastUsed;
            userPreferences.UnitSystem = UserSettingsValues.UnitSystemType.Metric;
            userPreferences.PositionDisplayFormat = UserSettingsValues.PositionDisplayFormatType.Degrees;
            userPreferences.RTXSatelliteSettings.SelectionMethod = UserSettingsValues.SatelliteSelectionMethodType.Auto;
            receiverSettings.PositionFrequency = PositionFrequencyType.OneHz;
            receiverSettings.ElevationMask = 10;
            receiverSettings.EnableGLONASS = true;
            receiverSettings.EnableGalileo = true;
            receiverSettings.EnableBeiDou = true;
            receiverSettings.EnableQZSS = true;
            realtimeSettings.RTCSettings.Source = RTCSourceType.None;
            realtimeSettings.InternetSettings = new RTCSettingsInternet();
            realtimeSettings.InternetSettings.Server = InternetServerType.None;
            realtimeSettings.InternetSettings.SourceBase = SourceBaseType.Auto;
            realtimeSettings.OmniSTARSettings = new RTCSettingsOmniSTAR();
            realtimeSettings.OmniSTARSettings.Service = OmniSTARServiceType.VBS;
            realtimeSettings.OmniSTARSettings.Satellite = OmniSTARSatelliteType.AutoSelect;
            realtimeSettings.OmniSTARSettings.DataRate = 1;
            realtimeSettings.SBASSettings = new RTCSettingsSBAS();
            realtimeSettings.SBASSettings.AllowTestMode = true;
            realtimeSettings.ITRFEpochSettings = new RTCSettingsITRFEpoch();
            realtimeSettings.ITRFEpochSettings.FrameFlag = FrameFlagType.ITRFCurrentEpoch;
            realtimeSettings.ITRFEpochSettings.Epoch = 0;
            realtimeSettings.ITRFEpochSettings.TectonicPlate = TectonicPlateType.Auto;
            realtimeSettings.ITRFEpochSettings.ApplyFlag = ApplyFlagType.All;
            receiverConfiguration.ReceiverSettings = receiverSettings;
            receiverConfiguration.RealtimeSettings = realtimeSettings;
            UserPreferences = userPreferences;
            ReceiverConfiguration = receiverConfiguration;
        }

        public UserSettings(UserSettings other)
        {
            // Both parts of the source must be present; a missing one throws ArgumentNullException
            // with the property name as the parameter name.
            if (other.UserPreferences == null)
            {
                throw new ArgumentNullException("UserPreferences");
            }
            if (other.ReceiverConfiguration == null)
            {
                throw new ArgumentNullException("ReceiverConfiguration");
            }
            // The backing fields have no initializer and this constructor does not chain to the
            // parameterless one, so both properties are still null here and these unhook steps do
            // not run.
            if (UserPreferences != null)
            {
                UserPreferences.PropertyChanged -= base.RaisePropertyChanged;
            }
            UserPreferences userPreferences = other.UserPreferences.Clone();
            // This handler is attached before the setter runs, and the setter's remove-then-add
            // leaves exactly one subscription on the clone.
            userPreferences.PropertyChanged += base.RaisePropertyChanged;
            UserPreferences = userPreferences;
            if (ReceiverConfiguration != null)
            {
                ReceiverConfiguration.PropertyChanged -= base.RaisePropertyChanged;
            }
            ReceiverConfiguration receiverConfiguration = other.ReceiverConfiguration.Clone();
            // The same single-subscription result as for the preferences clone applies to the
            // configuration clone.
            receiverConfiguration.PropertyChanged += base.RaisePropertyChanged;
            ReceiverConfiguration = receiverConfiguration;
        }
    }
}
