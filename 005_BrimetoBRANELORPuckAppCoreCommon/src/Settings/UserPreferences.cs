/*
 * Holds the user's startup, unit, display, connection and NMEA-output choices as properties whose
 * setters all go through the base class's SetProperty. UserSettings subscribes to this object's
 * PropertyChanged event. The copy constructor, which Clone calls, builds an independent instance:
 * the collections are copied into new containers and the satellite settings object is duplicated
 * rather than shared, so editing a clone leaves the source untouched.
 */
using System.Collections.Generic;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class UserPreferences : SettingsBase
    {
        private UserSettingsValues.StartUpConnectionType _startupConnection;
        private UserSettingsValues.UnitSystemType _unitSystem;
        private UserSettingsValues.PositionDisplayFormatType _positionDisplayFormat;
        private List<NMEAOutputSettingsItem.NMEAOutputType> _nmeaOutputMessages = new List<NMEAOutputSettingsItem.NMEAOutputType>();
        private string _nmeaOutputPortName = "";
        private ConnectionType _selectedConnectionType;
        /// <summary>
        /// The 5 is only the list's starting capacity; nothing in this class limits how many
        /// entries it holds.
        /// </summary>
        private List<ConnectionInfo> _recentConnections = new List<ConnectionInfo>(5);
        /// <summary>
        /// Neither this dictionary nor the recent-connection list has a public property in this
        /// class; the copy constructor carries both over.
        /// </summary>
        private Dictionary<string, string> _knownBluetoothDevices = new Dictionary<string, string>();
        private NMEAOutputSettings.NMEAOutputVersion _nmeaOutputVersion;
        private bool _OutputNMEAOnConnect;
        private SatelliteSettings _rtxSatelliteSettings;

        public UserSettingsValues.StartUpConnectionType StartupConnection
        {
            get { return _startupConnection; }
            set { SetProperty(ref _startupConnection, value); }
        }

        public UserSettingsValues.UnitSystemType UnitSystem
        {
            get { return _unitSystem; }
            set { SetProperty(ref _unitSystem, value); }
        }

        public UserSettingsValues.PositionDisplayFormatType PositionDisplayFormat
        {
            get { return _positionDisplayFormat; }
            set { SetProperty(ref _positionDisplayFormat, value); }
        }

        public ConnectionType SelectedPositionSource
        {
            get { return _selectedConnectionType; }
            set { SetProperty(ref _selectedConnectionType, value); }
        }

        public List<NMEAOutputSettingsItem.NMEAOutputType> NMEAOutputMessages
        {
            get { return _nmeaOutputMessages; }
            set { SetProperty(ref _nmeaOutputMessages, value); }
        }

        public NMEAOutputSettings.NMEAOutputVersion NMEAOutputVersion
        {
            get { return _nmeaOutputVersion; }
            set { SetProperty(ref _nmeaOutputVersion, value); }
        }

        public string NMEAOutputPortName
        {
            get { return _nmeaOutputPortName; }
            set { SetProperty(ref _nmeaOutputPortName, value); }
        }

        public bool OutputNMEAOnConnect
        {
            get { return _OutputNMEAOnConnect; }
            set { SetProperty(ref _OutputNMEAOnConnect, value); } 
        }

        /// <summary>
        /// The setter is private, so callers change satellite selection by editing members of the
        /// returned object, and only constructors replace it.
        /// </summary>
        public SatelliteSettings RTXSatelliteSettings
        {
            get { return _rtxSatelliteSettings; }
            private set { SetProperty(ref _rtxSatelliteSettings, value); }
        }

        /// <summary>
        /// The satellite settings are created here so that a new instance, such as the one
        /// UserSettings builds, can have its SelectionMethod set at once.
        /// </summary>
        public UserPreferences()
        {
            RTXSatelliteSettings = new SatelliteSettings();
        }
        /// <summary>
        /// Makes new containers for the recent connections and Bluetooth devices, but the
        /// ConnectionInfo entries are the same references as the source's. A null collection in the
        /// source stays null in the copy.
        /// </summary>
        public UserPreferences(UserPreferences other)
        {
            // Recent connections, known Bluetooth devices, output port name and
            // OutputNMEAOnConnect are copied from the source.
            _recentConnections = other._recentConnections != null ? new List<ConnectionInfo>(other._recentConnections) : null;
            _knownBluetoothDevices = other._knownBluetoothDevices != null ? new Dictionary<string, string>(other._knownBluetoothDevices) : null;
            NMEAOutputPortName = other.NMEAOutputPortName;
            OutputNMEAOnConnect = other.OutputNMEAOnConnect;
            StartupConnection = other.StartupConnection;
            UnitSystem = other.UnitSystem;
            PositionDisplayFormat = other.PositionDisplayFormat;
            SelectedPositionSource = other.SelectedPositionSource;
            // This constructor does not chain to the parameterless one, and the field has no
            // initializer, so the property is null here. The source's settings, when present, are
            // duplicated through the SatelliteSettings copy constructor. A null source value
            // leaves the copy null.
            if (RTXSatelliteSettings == null)
            {
                if (other.RTXSatelliteSettings != null)
                {
                    RTXSatelliteSettings = new SatelliteSettings(other.RTXSatelliteSettings);
                }
            }
            else
            {
                RTXSatelliteSettings.SelectionMethod = other.RTXSatelliteSettings.SelectionMethod;
                RTXSatelliteSettings.SVID = other.RTXSatelliteSettings.SVID;
            }

            // A fresh list means that adding or removing message types on the clone does not
            // change the source's list.
            if (other.NMEAOutputMessages != null)
            {
                NMEAOutputMessages = new List<NMEAOutputSettingsItem.NMEAOutputType>(other.NMEAOutputMessages);
            }
            else
            {
                NMEAOutputMessages = null;
            }
            NMEAOutputVersion = other.NMEAOutputVersion;
        }
        /// <summary>
        /// Returns a separate copy built by the copy constructor; UserSettings uses it when copying
        /// a whole settings object.
        /// </summary>
        public UserPreferences Clone()
        {
            return new UserPreferences(this);
        }
        
    }
}
