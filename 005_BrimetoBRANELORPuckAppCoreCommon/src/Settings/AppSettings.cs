/*
 * Holds the application-wide settings: the first-run flag, the name of the selected user settings
 * file, recent receiver connections and known Bluetooth device names. Every setter goes through
 * SetProperty from the base class. Clone builds a copy whose collections are separate from the
 * original's.
 */
using System.Collections.Generic;

using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class AppSettings : SettingsBase
    {
        private bool _firstRun = true;
        private string _userSettingsName = ApplicationDefaults.UserSettingsName;

        /// <summary>
        /// 5 is only the initial capacity, so the list can grow past it.
        /// </summary>
        private List<ConnectionInfo> _recentConnections = new List<ConnectionInfo>(5);

        /// <summary>
        /// Maps device identifiers to names; DeviceMetadata reads and writes this dictionary
        /// directly.
        /// </summary>
        private Dictionary<string, string> _knownBluetoothDevices = new Dictionary<string, string>();

        public AppSettings()
        {

        }
        /// <summary>
        /// Copy constructor behind Clone. It assigns through the property setters and builds new
        /// collections from the source's, so adding or removing entries on the copy leaves the
        /// original's list and dictionary untouched. A null collection on the source stays null on
        /// the copy.
        /// </summary>
        public AppSettings(AppSettings other)
        {
            FirstRun = other.FirstRun;
            UserSettingsName = other.UserSettingsName;

            if (other.RecentConnections != null)
            {
                RecentConnections = new List<ConnectionInfo>(other.RecentConnections);
            }
            else
            {
                RecentConnections = null;
            }

            if (other.KnownBluetoothDevices != null)
            {
                KnownBluetoothDevices = new Dictionary<string, string>(other.KnownBluetoothDevices);
            }
            else
            {
                KnownBluetoothDevices = null;
            }
        }
        /// <summary>
        /// Gets/sets the value indicating whether this is the first run
        /// of the application.
        /// </summary>
        public bool FirstRun
        {
            get { return _firstRun; }
            set { SetProperty(ref _firstRun, value); }
        }

        public string UserSettingsName
        {
            get { return _userSettingsName; }
            set { SetProperty(ref _userSettingsName, value); }
        }

        /// <summary>
        /// Gets/sets the list of recently connected
        /// receivers.
        /// </summary>
        public List<ConnectionInfo> RecentConnections
        {
            get { return _recentConnections; }
            set { SetProperty(ref _recentConnections, value); }
        }

        /// <summary>
        /// Gets/sets the list of device names that have previously
        /// been connected to.
        /// </summary>
        public Dictionary<string, string> KnownBluetoothDevices
        {
            get { return _knownBluetoothDevices; }
            set { SetProperty(ref _knownBluetoothDevices, value); }
        }

        public AppSettings Clone()
        {
            return new AppSettings(this);
        }
    }
}
