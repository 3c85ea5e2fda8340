using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;

namespace Brimeto.BRANELOR.PuckApp.Core.Common
{
    /// <summary>
    /// Provides metadata for catalog detection.
    /// </summary>
    public class DeviceMetadata : IDeviceMetadata
    {
        public DeviceMetadata(IAppSettingsManager settings)
        {
            _syncGetSet = new object();
            _syncDeviceName = new object();
            _metadataCache = new Dictionary<string, string>();
            _appSettings = settings;
            // The settings dictionary itself is held, so later edits are seen directly in the
            // settings object.
            _knownBluetoothDeviceNames = settings.AppSettings.KnownBluetoothDevices;
        }

        /// <summary>
        /// Gets a string value from the device metadata.
        /// </summary>
        /// <param name="identifier">Unique identifier of the device.</param>
        /// <param name="model">The model of the device.</param>
        /// <returns>true if the metadata for the device is available. false if not.</returns>
        public bool TryGetValue(string identifier, out string model)
        {
            // Guards only the in-memory model cache. It is separate from the name cache lock, so
            // the two never block each other.
            lock (_syncGetSet)
            {
                return _metadataCache.TryGetValue(identifier, out model);
            }
        }

        /// <summary>
        /// Sets a string value into the device metadata.
        /// </summary>
        /// <param name="identifier">Unique identifier of the device.</param>
        /// <param name="model">The model of the device.</param>
        /// <returns>true if success. false if not.</returns>
        public bool TrySetValue(string identifier, string model)
        {
            lock (_syncGetSet)
            {
                // Overwrites any earlier model for the same identifier. This call always reports
                // success.
                _metadataCache[identifier] = model;
            }
            return true;
        }

        /// <summary>
        /// Sets a string value into the device name cache.
        /// </summary>
        /// <param name="identifier">Address of the device.</param>
        /// <param name="name">The name of the device.</param>
        /// <returns>true if success. false if not.</returns>
        public bool TrySetDeviceNameValue(string identifier, string name)
        {
            // Returns false for null or empty names and for names equal to the identifier, and
            // then nothing is stored.
            if (string.IsNullOrEmpty(name))
                return false;

            //Device name could be the same as Address
            if (name.Length == 17 && name.Substring(0, 17).Contains(":"))
                name = name.Replace(":", "");

            if (identifier == name)
                return false;

            lock (_syncDeviceName)
            {
                // This is the same dictionary instance, not a copy. Assigning it back to
                // AppSettings triggers whatever the settings setter does on assignment.
                var updatedNameCache = _knownBluetoothDeviceNames;
                updatedNameCache[identifier] = name;
                _appSettings.AppSettings.KnownBluetoothDevices = _knownBluetoothDeviceNames = updatedNameCache;
            }
            return true;
        }

        /// <summary>
        /// Gets a string value from the device name cache.
        /// </summary>
        /// <param name="identifier">Address of the device.</param>
        /// <param name="name">The name of the device.</param>
        /// <returns>true if the metadata for the device is available. false if not.</returns>
        public bool TryGetDeviceNameValue(string identifier, out string name)
        {
            lock (_syncDeviceName)
            {
                return _knownBluetoothDeviceNames.TryGetValue(identifier, out name);
            }
        }

        #region Fields

        /// <summary>
        /// The memory cache used to cache retreived metadata info.
        /// </summary>
        private Dictionary<string, string> _metadataCache;

        /// <summary>
        /// The memory cache used to cache retreived metadata info.
        /// </summary>
        private Dictionary<string, string> _knownBluetoothDeviceNames;

        /// <summary>
        /// The synchronization object used to prevent concurrent access to the cached list.
        /// </summary>
        private object _syncGetSet;

        /// <summary>
        /// The synchronization object used to prevent concurrent access to the cached list for device name.
        /// </summary>
        private object _syncDeviceName;

        /// <summary>
        /// The app settings. Used for storing info about known BT devices
        /// </summary>
        private IAppSettingsManager _appSettings;

        #endregion
    }
}
