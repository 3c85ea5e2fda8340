/*
 * Plain user choices for the startup connection, units, position display format, position source,
 * RTX satellite selection and NMEA output (message list, version, port, and output on connect).
 * Each public setter hands its field and property name to SettingsBase.SetProperty, and
 * RTXSatelliteSettings can only be assigned from inside the class. The parameterless constructor
 * creates a fresh SatelliteSettings. The copy constructor, which Clone uses, copies every public
 * value and gives the copy its own satellite settings object and message list, so later edits to
 * either instance stay separate.
 */
using System.Collections.Generic;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS;
using Brimeto.PacificBay.Connections.GNSS.Empower;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class UserPreferences : SettingsBase
    {
        /// <summary>
        /// Starts as an empty list in every constructor, because field initializers run before any
        /// constructor body; the copy constructor then replaces it.
        /// </summary>
        private List<NMEAOutputSettingsItem.NMEAOutputType> _nmeaOutputMessages = new List<NMEAOutputSettingsItem.NMEAOutputType>();

        private readonly List<ConnectionInfo> _pastStationConnections = new List<ConnectionInfo>(10);
        private readonly Dictionary<string, string> _snrSettingsForConnections = new Dictionary<string, string>();

        private UserSettingsValues.StartUpConnectionType _startupConnection;

        private UserSettingsValues.UnitSystemType _unitSystem;

        private UserSettingsValues.PositionDisplayFormatType _displayPositionFormat;

        private ConnectionType _selectedPositionSource;

        private SatelliteSettings _rtxSatelliteSettings;

        private NMEAOutputSettings.NMEAOutputVersion _nmeaOutputVersion;

        /// <summary>
        /// Empty rather than null until a port is chosen.
        /// </summary>
        private string _nmeaOutputPortName = "";

        private bool _outputNMEAOnConnect;

        public UserSettingsValues.StartUpConnectionType StartupConnection
        {
            get
            {
                return _startupConnection;
            }
            set
            {
                SetProperty(ref _startupConnection, value, "StartupConnection");
            }
        }

        public UserSettingsValues.UnitSystemType UnitSystem
        {
            get
            {
                return _unitSystem;
            }
            set
            {
                SetProperty(ref _unitSystem, value, "UnitSystem");
            }
        }

        public UserSettingsValues.PositionDisplayFormatType PositionDisplayFormat
        {
            get
            {
                return _displayPositionFormat;
            }
            set
            {
                SetProperty(ref _displayPositionFormat, value, "PositionDisplayFormat");
            }
        }

        public ConnectionType SelectedPositionSource
        {
            get
            {
                return _selectedPositionSource;
            }
            set
            {
                SetProperty(ref _selectedPositionSource, value, "SelectedPositionSource");
            }
        }

        public List<NMEAOutputSettingsItem.NMEAOutputType> NMEAOutputMessages
        {
            get
            {
                return _nmeaOutputMessages;
            }
            set
            {
                SetProperty(ref _nmeaOutputMessages, value, "NMEAOutputMessages");
            }
        }

        public NMEAOutputSettings.NMEAOutputVersion NMEAOutputVersion
        {
            get
            {
                return _nmeaOutputVersion;
            }
            set
            {
                SetProperty(ref _nmeaOutputVersion, value, "NMEAOutputVersion");
            }
        }

        public string NMEAOutputPortName
        {
            get
            {
                return _nmeaOutputPortName;
            }
            set
            {
                SetProperty(ref _nmeaOutputPortName, value, "NMEAOutputPortName");
            }
        }

        public bool OutputNMEAOnConnect
        {
            get
            {
                return _outputNMEAOnConnect;
            }
            set
            {
                SetProperty(ref _outputNMEAOnConnect, value, "OutputNMEAOnConnect");
            }
        }

        public SatelliteSettings RTXSatelliteSettings
        {
            get
            {
                return _rtxSatelliteSettings;
            }
            // Private, so outside code edits the members of the existing object instead of
            // swapping it out; only the two constructors assign it.
            private set
            {
                SetProperty(ref _rtxSatelliteSettings, value, "RTXSatelliteSettings");
            }
        }

        public UserPreferences()
        {
            RTXSatelliteSettings = new SatelliteSettings();
        }

        /// <summary>
        /// This constructor does not chain to the parameterless one, so the fields start at their
        /// initializer values, and each assignment below goes through the public setter.
        /// </summary>
        public UserPreferences(UserPreferences other)
        {
            NMEAOutputPortName = other.NMEAOutputPortName;
            OutputNMEAOnConnect = other.OutputNMEAOnConnect;
            StartupConnection = other.StartupConnection;
            UnitSystem = other.UnitSystem;
            PositionDisplayFormat = other.PositionDisplayFormat;
            SelectedPositionSource = other.SelectedPositionSource;
            // Because the parameterless constructor is not chained, the property is still null
            // here and the first branch runs. It builds a new SatelliteSettings from the other
            // instance's settings, or leaves the property null if the other has none.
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
            // A null list stays null in the copy. A non-null list is copied, so adding or removing
            // message types on one instance does not affect the other.
            if (other.NMEAOutputMessages == null)
            {
                NMEAOutputMessages = null;
            }
            else
            {
                NMEAOutputMessages = new List<NMEAOutputSettingsItem.NMEAOutputType>(other.NMEAOutputMessages);
            }
            NMEAOutputVersion = other.NMEAOutputVersion;
        }

        public UserPreferences Clone()
        {
            return new UserPreferences(this);
        }
    }
}
