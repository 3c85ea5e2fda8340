/*
 * Keeps two lookups keyed by device identifier, each behind its own lock. One maps identifiers to
 * models and lives only in memory. The other maps identifiers to device names and is the same
 * dictionary object held by the app settings' KnownBluetoothDevices, so names written here change
 * those settings directly.
 */
using System.Collections.Generic;

using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;

namespace Brimeto.BRANELOR.PuckApp.Core.Common
{
    public class DeviceMetadata : IDeviceMetadata
    {
        object _lock;
        object _nameLock;
        Dictionary<string, string> _cache;
        Dictionary<string, string> _deviceNameCache;

        private Settings.IAppSettingsManager _settings;

        public DeviceMetadata(Settings.IAppSettingsManager settings)
        {
            _cache = new Dictionary<string, string>();
            _lock = new object();
            _nameLock = new object();
            _settings = settings;
            // Takes the settings' dictionary by reference rather than copying it, so
            // TrySetDeviceNameValue mutates the settings' own collection.
            _deviceNameCache = settings.AppSettings.KnownBluetoothDevices;
        }

        public bool TryGetValue(string identifier, out string model)
        {
            lock (_lock)
            {
                if (_cache.TryGetValue(identifier, out model))
                {
                    return true;
                }
            }

            return false;
        }

        public bool TrySetValue(string identifier, string model)
        {
            lock (_lock)
            {
                // Overwrites any existing entry, which is why this method always returns true.
                _cache[identifier] = model;
            }

            return true;
        }

        public bool TryGetDeviceNameValue(string identifier, out string name)
        {
            lock (_nameLock)
            {
                if (_deviceNameCache.TryGetValue(identifier, out name))
                {
                    return true;
                }
            }

            return false;
        }

        public bool TrySetDeviceNameValue(string identifier, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // A 17-character name containing colons, such as 01:23:45:67:89:AB, has them removed,
            // giving 0123456789AB. The check below then runs on that stripped form.
            if (name.Length == 17 && name.Substring(0, 17).Contains(":"))
            {
                name = name.Replace(":", "");
            }

            // A name that merely repeats the identifier is not stored, and the method returns
            // false.
            if (identifier == name)
            {
                return false;
            }

            lock (_nameLock)
            {
                var deviceNames = _deviceNameCache;
                deviceNames[identifier] = name;

                // Assigns the dictionary back through the settings property so that its setter
                // runs, even though it is the same object.
                _settings.AppSettings.KnownBluetoothDevices = _deviceNameCache = deviceNames;
            }

            return true;
        }
    }
}
