/*
 * Wraps a Bluetooth radio to scan for nearby devices in the background and to list paired ones.
 * Discover checks the state and makes sure a client exists, then queues BeginDiscovery, which runs
 * the scan as a task kept in _discovering. When that task ends, OnDiscoveredDevices wraps each
 * result in a Device, raises DeviceDiscovered for each named one, tries a slower name lookup for
 * the rest, swaps in a fresh client, replaces the cached list and raises DiscoveryComplete.
 * CancelDiscovery queues EndDiscovery, which waits on the same task. IsDiscovering is derived only
 * from that task, and KnownDevices and Create build devices apart from any scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Bluetooth
{
    public class BluetoothManagement : IDiscovery, IDeviceCatalog, IDisposable
    {
        readonly IDeviceMetadata _metadata;
        readonly object _discoveryStateLock = new object();
        readonly object _clientLock = new object();

        // Utilized to safeguard simultaneous invocation and disposal of the _client.
        object _clientDisposeLock = new object();

        /// <summary>
        /// Set by CancelDiscovery so that only one EndDiscovery is queued per scan; BeginDiscovery
        /// and the end of a scan clear it again.
        /// </summary>
        bool _cancelling;
        BluetoothClient _client;
        /// <summary>
        /// The running scan task; it is null or completed whenever no scan is active.
        /// </summary>
        IAsyncResult _discovering;
        /// <summary>
        /// Upper bound passed to DiscoverDevices for a single scan.
        /// </summary>
        const int MAX_DEVICES = 255;
        /// <summary>
        /// Swapped whole when a scan finishes, so readers holding an older list never see it
        /// change.
        /// </summary>
        IList<ISupportedDevice> _discoveredDeviceCache;
        /// <summary>
        /// UTC time, null until the first Discover.
        /// </summary>
        DateTime? _lastDiscoveryPerformed;

        public BluetoothManagement(IDeviceMetadata metadata)
        {
            lock (_clientLock)
            {
                // May be null when no radio is present; Discover tries to build it again later.
                _client = ConstructBluetoothClient();
            }

            _metadata = metadata;

            lock (_discoveryStateLock)
            {
                _discoveredDeviceCache = new List<ISupportedDevice>();
            }
        }

        /// <summary>
        /// Builds and returns a Bluetooth client to discover devices.
        /// </summary>
        BluetoothClient ConstructBluetoothClient()
        {
            BluetoothRadio radio = null;
            try
            {
                // Where no Bluetooth stack answers, the radio lookup throws; that is no radio too.
                radio = BluetoothRadio.Default;
            }
            catch (Exception)
            { }
            // Both a null radio and a failed lookup end here, so callers must accept a null
            // client.
            if (null == radio)
            {
                Log.Instance(this).Fatal("No Bluetooth radio found!");
                return null;
            }
            return new BluetoothClient();
        }

        #region IDiscovery

        public event ProtectedEventHandler<DeviceEventArgs> DeviceDiscovered;

        public event ProtectedEventHandler DiscoveryStarted;

        public event ProtectedEventHandler DiscoveryComplete;

        public IAsyncResult Discovering
        {
            get
            {
                return _discovering;
            }
            set
            {
                _discovering = value;
                // Assigning null clears the scan silently; only a non-null value raises
                // DiscoveryStarted.
                if (null != DiscoveryStarted && _discovering != null)
                {
                    DiscoveryStarted.Publish();
                }
            }
        }

        public void Discover()
        {
            if (IsDiscovering)
            {
                return;
            }

            // A client can be missing after construction without a radio, after Dispose, or after
            // a failed rebuild at the end of a scan.
            if (null == _client)
            {
                _client = ConstructBluetoothClient();
            }
            
            if (null == _client)
            {
                throw new AdapterNotAvailableException();
            }

            lock (_discoveryStateLock)
            {
                DiscoveredDeviceCache.Clear();
                _lastDiscoveryPerformed = DateTime.UtcNow;
            }

            // The scan starts on a pool thread, so Discover returns before DiscoveryStarted is
            // raised.
            ThreadPool.QueueUserWorkItem(BeginDiscovery);
        }

        void BeginDiscovery(Object state)
        {
            // Checked again because another queued call may have started a scan after Discover's
            // own check.
            if (IsDiscovering)
            {
                return;
            }

            lock (_discoveryStateLock)
            {
                _cancelling = false;
                // The lambda captures this local, so the scan keeps using this client even after
                // OnDiscoveredDevices replaces the field.
                var client = _client;
                var discovery = Task.Run(() => client.DiscoverDevices(MAX_DEVICES));
                // A Task is an IAsyncResult, so the continuation receives this same task once it
                // finishes or faults.
                discovery.ContinueWith(OnDiscoveredDevices);
                _discovering = discovery;
                if (null != DiscoveryStarted)
                {
                    DiscoveryStarted.Publish();
                }
            }
        }

        void EndDiscovery(Object state)
        {
            lock (_discoveryStateLock)
            {
                // This blocks until the scan finishes rather than stopping it. ToArray never
                // yields null, so any scan that returns, even one with no devices, counts as
                // finished.
                if (null != EndDiscoverDevices(_discovering))
                {
                    _cancelling = false;
                    _discovering = null;
                    if (null != DiscoveryComplete)
                    {
                        DiscoveryComplete.Publish();
                    }
                }
            }
        }

        public void CancelDiscovery()
        {
            if (IsDiscovering && !_cancelling)
            {
                _cancelling = true;
                try
                {
                    // Failures to queue are ignored, and _cancelling then stays set until the next
                    // BeginDiscovery.
                    ThreadPool.QueueUserWorkItem(EndDiscovery);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Waits for a scan started in BeginDiscovery and returns the devices it found.
        /// </summary>
        static BluetoothDeviceInfo[] EndDiscoverDevices(IAsyncResult ar)
        {
            // Result blocks until the task ends and rethrows a scan failure wrapped in an
            // AggregateException. The argument must be the task created in BeginDiscovery.
            return ((Task<IReadOnlyCollection<BluetoothDeviceInfo>>)ar).Result.ToArray();
        }

        void OnDiscoveredDevices(IAsyncResult ar)
        {
            BluetoothDeviceInfo[] devices;
            try
            {
                devices = EndDiscoverDevices(ar);
            }
            catch (Exception ex)
            {
                // On failure the faulted task stays in _discovering, so IsDiscovering reads false,
                // but the cache is kept and DiscoveryComplete is not raised.
                Log.Instance(this).Error(ex.Message, ex);
                return;
            }

            // Hold onto only those with names so that we are aware of those filtered out. We'll check back with them again later. 
            var devicesWithoutNames = new List<ISupportedDevice>();
            var devicesWithNames = new List<ISupportedDevice>();

            Log.Instance(this).DebugFormat("{0} devices discovered", devices.Length);
            var deviceDiscovered = DeviceDiscovered;
            foreach (var device in devices)
            {
                ISupportedDevice brimetoDevice = new Device(device, _metadata);
                // Named devices are announced at once. Duplicates are dropped as Device equality
                // judges them through Contains.
                if (string.IsNullOrEmpty(brimetoDevice.Name))
                {
                    devicesWithoutNames.Add(brimetoDevice);
                }
                else if (!devicesWithNames.Contains(brimetoDevice))
                {
                    devicesWithNames.Add(brimetoDevice);
                    if (null != deviceDiscovered)
                    {
                        deviceDiscovered.Publish(new DeviceEventArgs(brimetoDevice));
                    }
                }
            }
            if (devicesWithoutNames.Any())
            {
                foreach (var brimetoDevice in devicesWithoutNames)
                {
                    //  try to pull the name with a slow query             
                    BluetoothAddress address;
                    // The result of TryParse is ignored; on failure, address keeps the default it
                    // was given.
                    BluetoothAddress.TryParse(brimetoDevice.Identifier, out address);
                    string name = new BluetoothDeviceInfo(address).DeviceName;
                    // A name that is only the address is rejected. For example, identifier
                    // "001122334455" with name "00:11:22:33:44:55" becomes "001122334455" after
                    // the colons are removed, so the device is logged and skipped.
                    if(string.IsNullOrEmpty(name) || name.Replace(":", "") == brimetoDevice.Identifier)
                    {
                        Log.Instance(this).ErrorFormat("Unable to get the name for device with Identifier:: {0}", brimetoDevice.Identifier);
                        continue;                      
                    }
                    // The name looked up is stored in the metadata under the identifier, and the
                    // same device object is then added and announced.
                    _metadata.TrySetDeviceNameValue(brimetoDevice.Identifier, name);

                    if (!devicesWithNames.Contains(brimetoDevice))
                    {
                        devicesWithNames.Add(brimetoDevice);
                        if (null != deviceDiscovered)
                        {
                            deviceDiscovered.Publish(new DeviceEventArgs(brimetoDevice));
                        }
                    }
                }
            }
            _discovering = null;

            // The client used for this scan is disposed and a new one is kept for the next
            // Discover. If no radio remains, _client becomes null and Discover retries.
            lock (_clientDisposeLock)
            {
                var toBeDisposedClient = _client;
                _client = ConstructBluetoothClient();
                toBeDisposedClient?.Dispose();
            }

            // The reference is swapped atomically with a copy, so the cache getter returns either
            // the old list or the new one.
            Interlocked.Exchange(ref _discoveredDeviceCache, new List<ISupportedDevice>(devicesWithNames));

            lock (_discoveryStateLock)
            {
                _discovering = null;
                // This overwrites the start time written by Discover, so the value marks when the
                // last scan ended.
                _lastDiscoveryPerformed = DateTime.UtcNow;
            }

            // Copied to a local so that an unsubscribe between the check and the call cannot cause
            // a null call.
            var discoveryComplete = DiscoveryComplete;
            if (null != discoveryComplete)
            {
                _cancelling = false;
                discoveryComplete.Publish();
            }
        }

        #endregion

        #region IDeviceCatalog

        public bool IsDiscovering
        {
            get
            {
                // A finished or faulted task counts as not discovering, so a new Discover may
                // start even before _discovering is cleared.
                return _discovering != null && !_discovering.IsCompleted;
            }
        }

        public IDictionary<string, ISupportedDevice> KnownDevices
        {
            get
            {
                // Each read builds and disposes its own client, apart from the one used for
                // scanning.
                var client = ConstructBluetoothClient();
                if (null == client)
                {
                    throw new AdapterNotAvailableException();
                }
                using (client)
                {
                    // ToDictionary runs inside the using block, so the devices are read before the
                    // client is disposed. A repeated identifier would make it throw.
                    return client
                        .PairedDevices
                        .Select(d => new Device(d, _metadata))
                        .Cast<ISupportedDevice>()
                        .ToDictionary(d => d.Identifier);
                }
            }
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            if (null == _client)
            {
                return;
            }
            var client = _client;
            // The field is cleared first, so a later Discover builds a new client instead of using
            // the disposed one.
            _client = null;
            client?.Dispose();
        }

        #endregion

        /// <summary>
        /// This needs to return a copy so that the external caller isn't modifying the list while we're still enumerating the cache.
        /// </summary>
        public IList<ISupportedDevice> DiscoveredDeviceCache
        {
            get
            {
                lock (_discoveryStateLock)
                {
                    // The lock covers the copy while OnDiscoveredDevices swaps the reference.
                    return new List<ISupportedDevice>(_discoveredDeviceCache);
                }
            }
        }

        public DateTime? LastDiscoveryPerformed
        {
            get
            {
                lock (_discoveryStateLock)
                {
                    // Null until Discover first runs; it is set again when each scan completes.
                    return _lastDiscoveryPerformed;
                }
            }
        }

        /// <summary>
        /// Creates a new ISupportedDevice
        /// </summary>
        public ISupportedDevice Create(string identifier)
        {
            try
            {
                // Parse throws on a malformed identifier.
                var deviceInfo = new BluetoothDeviceInfo(BluetoothAddress.Parse(identifier));
                return new Device(deviceInfo, _metadata);
            }
            catch (Exception ex)
            {
                Log.Instance(this).Error("An error occured creating a Bluetooth Device object.", ex);
                // Every failure, a bad identifier included, reaches the caller as
                // AdapterNotAvailableException, and the cause is only in the log.
                throw new AdapterNotAvailableException();
            }
        }
    }
}
