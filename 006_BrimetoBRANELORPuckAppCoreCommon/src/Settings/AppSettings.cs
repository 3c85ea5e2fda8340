/*
 * Holds app-wide settings: a first-run flag, the name of the active user settings set, recent
 * connections and a string-to-string map of Bluetooth devices. Each setter passes its backing
 * field, the new value and the property name to the inherited SetProperty. Clone goes through the
 * copy constructor, which gives the copy its own list and dictionary.
 */
using System.Collections.Generic;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
	public class AppSettings : SettingsBase
	{
		private bool firstRun;
		private string userSettingsName;
		private List<ConnectionInfo> recentConnections;
		private Dictionary<string, string> knownBluetoothDevices;

		public bool FirstRun
		{
			get
			{
				return firstRun;
			}
			set
			{
				SetProperty(ref firstRun, value, "FirstRun");
			}
		}

		public string UserSettingsName
		{
			get
			{
				return userSettingsName;
			}
			set
			{
				SetProperty(ref userSettingsName, value, "UserSettingsName");
			}
		}

		public List<ConnectionInfo> RecentConnections
		{
			get
			{
				return recentConnections;
			}
			set
			{
				SetProperty(ref recentConnections, value, "RecentConnections");
			}
		}

		public Dictionary<string, string> KnownBluetoothDevices
		{
			get
			{
				return knownBluetoothDevices;
			}
			set
			{
				SetProperty(ref knownBluetoothDevices, value, "KnownBluetoothDevices");
			}
		}

		public AppSettings()
		{
			firstRun = true;
			userSettingsName = ApplicationDefaults.UserSettingsName;
			// Capacity 8 only presizes the list; it does not limit how many connections it can
			// hold.
			recentConnections = new List<ConnectionInfo>(8);
			knownBluetoothDevices = new Dictionary<string, string>();
		}

		public AppSettings(AppSettings other)
		{
			// Defaults are set first, then overwritten through the setters, so each copied value
			// also passes through SetProperty.
			firstRun = true;
			userSettingsName = ApplicationDefaults.UserSettingsName;
			recentConnections = new List<ConnectionInfo>(8);
			knownBluetoothDevices = new Dictionary<string, string>();
			FirstRun = other.FirstRun;
			UserSettingsName = other.UserSettingsName;
			// A null collection stays null in the copy rather than becoming an empty one; non-null
			// ones are copied into new containers.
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

		public AppSettings Clone()
		{
			return new AppSettings(this);
		}
	}
}
