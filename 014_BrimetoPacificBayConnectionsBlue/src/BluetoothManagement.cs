/*
 * Exposes the device's Bluetooth adapter as a discovery service and device catalog. It resolves
 * the adapter on every use, starts and cancels scans, lists bonded devices, and turns remote
 * addresses into Device objects. Scan results arrive asynchronously through one lazily built
 * DiscoveryReceiver. The receiver forwards each found device to the DeviceDiscovered subscribers.
 * When the scan ends, it stores the collected set in the discovered-device cache and then raises
 * DiscoveryComplete. The receiver is registered with the application context only once both
 * DeviceDiscovered and DiscoveryComplete have a subscriber, so callers must subscribe to both
 * events before Discover yields any callbacks.
 */
namespace Brimeto.PacificBay.Connections.Bluetooth
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Android.App;
    using Android.Bluetooth;
    using Android.Content;
    using Android.OS;

    using DeviceCatalog;

    using Brimeto.Logging;
    using Brimeto.PacificBay.Core;

    /// <summary>
    /// Wrapper class for the platform specific Bluetooth adapter
    /// </summary>
    public class BluetoothManagement : IDiscovery, IDeviceCatalog
    {
        /// <summary>
        /// Guards the lazy creation and the replacement of _deviceCache inside
        /// DiscoveredDeviceCache.
        /// </summary>
        private readonly object _deviceCacheLock = new object();

        /// <summary>
        /// The device cache.
        /// </summary>
        private IList<ISupportedDevice> _deviceCache;

        /// <summary>
        /// The parameterless Create builds this on first use, which happens only when both events
        /// first have subscribers. The remove accessors check IsValueCreated so they do not try to
        /// unregister a receiver that was never built.
        /// </summary>
        private readonly Lazy<DiscoveryReceiver> _receiver;

        /// <summary>
        /// Passed to every Device built here and to the DiscoveryReceiver, so all devices share the
        /// same metadata source.
        /// </summary>
        private readonly IDeviceMetadata _metadata;

        /// <summary>
        /// Set once the receiver has been registered for both intent filters, so a second
        /// subscription does not register it again.
        /// </summary>
        private bool _broadcastReceiverRegistered;

        /// <inheritdoc />
        public DateTime? LastDiscoveryPerformed { get; set; }

        /// <inheritdoc />
        public bool IsDiscovering
        {
            get
            {
                // Reads through Adapter, so a missing or disabled adapter surfaces as
                // AdapterNotAvailableException. The catch rethrows it unchanged.
                try
                {
                    return this.Adapter.IsDiscovering;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Resolved again on every access rather than stored, so each call sees the current enabled
        /// state. A method that reads it several times, such as Discover, can therefore throw
        /// partway through if Bluetooth is switched off in between.
        /// </summary>
        private BluetoothAdapter Adapter
        {
            get
            {
                BluetoothAdapter adapter;
                // JellyBeanMr2 and earlier use the static DefaultAdapter. Later versions take the
                // adapter from the BluetoothManager system service.
                if (Build.VERSION.SdkInt <= BuildVersionCodes.JellyBeanMr2)
                {
                    adapter = BluetoothAdapter.DefaultAdapter;
                }
                else
                {
                    var bluetoothManager =
                        (BluetoothManager)Application.Context.GetSystemService(Context.BluetoothService);
                    adapter = bluetoothManager.Adapter;
                }

                // Both failures are logged at Info and raised as AdapterNotAvailableException. The
                // inner exception's message, "Not Available" or "Not Enabled", tells the two cases
                // apart.
                if (adapter == null)
                {
                    Logging.Log.Instance(this).Info("Bluetooth support not available!");
                    throw new AdapterNotAvailableException("Bluetooth support not available!", new Exception("Not Available"));
                }

                if (!adapter.IsEnabled)
                {
                    Logging.Log.Instance(this).Info("Bluetooth adapter not enabled.");
                    throw new AdapterNotAvailableException("Bluetooth adapter not enabled.", new Exception("Not Enabled"));
                }

                return adapter;
            }
        }

        /// <summary>
        /// Serialises changes to the DeviceDiscovered delegate and to the receiver registration
        /// that a change may trigger.
        /// </summary>
        private object _deviceDiscoveredLock = new object();

        /// <summary>
        /// Same role for the DiscoveryComplete delegate.
        /// </summary>
        private object _discoveryCompleteLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothManagement"/> class.
        /// </summary>
        public BluetoothManagement(IDeviceMetadata metadata)
        {
            // Create is passed only as the Lazy factory, so the receiver is neither built nor
            // registered here.
            this._receiver = new Lazy<DiscoveryReceiver>(this.Create);
            this._metadata = metadata;
        }

        /// <inheritdoc />
        public IList<ISupportedDevice> DiscoveredDeviceCache
        {
            get
            {
                lock (this._deviceCacheLock)
                {
                    // Creates an empty list on first read and returns the stored list itself, not
                    // a copy. That is why Discover's Clear empties the cache in place.
                    return this._deviceCache = this._deviceCache ?? new List<ISupportedDevice>();
                }
            }
            set
            {
                lock (this._deviceCacheLock)
                {
                    // Copies the incoming sequence, so later changes to the caller's collection do
                    // not reach the cache.
                    this._deviceCache = new List<ISupportedDevice>(value);
                }
            }
        }

        /// <inheritdoc />
        public ISupportedDevice Create(string identifier)
        {
            Device device = null;
            try
            {
                // GetRemoteDevice receives the identifier as given. An unavailable adapter throws
                // before any Device is built, and the catch rethrows unchanged.
                device = new Device(this.Adapter.GetRemoteDevice(identifier), this._metadata);
            }
            catch
            {
                throw;
            }
            return device;
        }

        /// <summary>
        /// Creates the device discovery receiver
        /// </summary>
        /// <returns>
        /// The device discovery receiver
        /// </returns>
        private DiscoveryReceiver Create()
        {
            // Links the receiver back to this instance through three callbacks, so the receiver
            // never touches the events or the cache directly.
            PacificBay.Core.Log.Instance(this).Trace("Receiver created");
            return new DiscoveryReceiver(
                this.PublishDiscovered,
                this.PublishComplete,
                this.SetDeviceCache,
                this._metadata);
        }

        private void PublishDiscovered(DeviceEventArgs args)
        {
            this._deviceDiscovered.Publish(args);
        }

        private void PublishComplete()
        {
            this._discoveryComplete.Publish();
        }

        private void SetDeviceCache(IEnumerable<ISupportedDevice> cache)
        {
            // The receiver calls this when a scan finishes and clears its own set right
            // afterwards, which is why the devices are copied here before the setter copies them
            // again. The timestamp is taken in UTC.
            this.DiscoveredDeviceCache = new List<ISupportedDevice>(cache);
            this.LastDiscoveryPerformed = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets all known devices.
        /// </summary>
        /// <value>All known devices, both paired and discovered.</value>
        public IDictionary<string, ISupportedDevice> KnownDevices
        {
            get
            {
                PacificBay.Core.Log.Instance(this).Trace("Enumerating paired devices");
                var devices = new Dictionary<string, ISupportedDevice>();
                // Lists bonded devices from the adapter, not from the discovery cache. Any
                // exception is logged, such as an unavailable adapter or a duplicate identifier
                // rejected by Dictionary.Add. The devices added before it are still returned, so
                // an empty result can also mean failure.
                try
                {
                    foreach (var device in this.Adapter.BondedDevices)
                    {
                        var comms = new Device(device, this._metadata);
                        devices.Add(comms.Identifier, comms);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log.Instance(this).Error(ex);
                }

                // A fresh dictionary is built on every read and wrapped read-only, so callers
                // cannot change the returned map.
                return new ReadOnlyDictionary<string, ISupportedDevice>(devices);
            }
        }

        private ProtectedEventHandler<DeviceEventArgs> _deviceDiscovered;
        private ProtectedEventHandler _discoveryComplete;

        /// <inheritdoc />
        public event ProtectedEventHandler<DeviceEventArgs> DeviceDiscovered
        {
            add
            {
                lock (this._deviceDiscoveredLock)
                {
                    this._deviceDiscovered += value;
                    // The receiver is registered only when both delegates are non-null. For
                    // example, subscribing to DeviceDiscovered alone registers nothing until a
                    // DiscoveryComplete handler is added. The flag stops a second registration.
                    if (_broadcastReceiverRegistered)
                    {
                        return;
                    }

                    // If we don't have both handlers we can't register the broadcast receivers.
                    if (this._deviceDiscovered != null && this._discoveryComplete != null)
                    {
                        // One receiver instance is registered twice, once per intent filter, so it
                        // gets both found-device and discovery-finished broadcasts.
                        var filter = new IntentFilter(BluetoothDevice.ActionFound);
                        Application.Context.RegisterReceiver(this._receiver.Value, filter);
                        filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
                        Application.Context.RegisterReceiver(this._receiver.Value, filter);
                        this._broadcastReceiverRegistered = true;
                    }
                }
            }

            remove
            {
                lock (this._deviceDiscoveredLock)
                {
                    this._deviceDiscovered -= value;
                    if (!_broadcastReceiverRegistered)
                    {
                        return;
                    }

                    // Unregisters only after the last handler of both events is gone and the lazy
                    // receiver exists. A single UnregisterReceiver call removes both filter
                    // registrations.
                    if (this._discoveryComplete == null && this._deviceDiscovered == null && this._receiver.IsValueCreated)
                    {
                        try
                        {
                            // The flag is cleared before the call, so if unregistering throws, a
                            // later subscription will still register the receiver again.
                            _broadcastReceiverRegistered = false;
                            Application.Context.UnregisterReceiver(this._receiver.Value);
                        }
                        catch (Exception ex)
                        {
                            PacificBay.Core.Log.Instance(this).DebugFormat("Unregistered receiver for the Device Discovered intent threw exception. Most likely already unregistered. \r\n {0}", ex.StackTrace);         
                        }
                    }
                }
            }
        }

        /// <inheritdoc />
        public void Discover()
        {
            // Any running scan is cancelled first. The cache is then cleared so the previous
            // scan's results are gone before the new scan starts. Found devices arrive later
            // through the receiver, not from this method.
            if (this.Adapter.IsDiscovering)
            {
                this.Adapter.CancelDiscovery();
            }

            this.DiscoveredDeviceCache.Clear();

            this.Adapter.StartDiscovery();
            // Published as soon as StartDiscovery has been requested, not when the adapter reports
            // that the scan began.
            this.DiscoveryStarted.Publish();
        }

        /// <inheritdoc />
        public void CancelDiscovery()
        {
            // Does nothing when no scan is running.
            if (this.Adapter.IsDiscovering)
            {
                this.Adapter.CancelDiscovery();
            }
        }

        /// <inheritdoc />
        public event ProtectedEventHandler DiscoveryComplete
        {
            add
            {
                lock (this._discoveryCompleteLock)
                {
                    this._discoveryComplete += value;
                    // Mirrors the DeviceDiscovered accessor: whichever event receives its handler
                    // second triggers the registration.
                    if (this._broadcastReceiverRegistered)
                    {
                        return;
                    }

                    // If we don't have both handlers we can't register the broadcast receivers.
                    if (this._deviceDiscovered != null && this._discoveryComplete != null)
                    {
                        var filter = new IntentFilter(BluetoothDevice.ActionFound);
                        Application.Context.RegisterReceiver(this._receiver.Value, filter);
                        filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
                        Application.Context.RegisterReceiver(this._receiver.Value, filter);
                        this._broadcastReceiverRegistered = true;
                    }
                }
            }

            remove
            {
                lock (this._discoveryCompleteLock)
                {
                    this._discoveryComplete -= value;
                    // Same teardown rule as DeviceDiscovered's remove: both delegates empty and
                    // the receiver already created.
                    if (this._discoveryComplete == null && this._deviceDiscovered == null && this._receiver.IsValueCreated)
                    {
                        try
                        {
                            this._broadcastReceiverRegistered = false;
                            Application.Context.UnregisterReceiver(this._receiver.Value);
                        }
                        catch (Exception ex)
                        {
                            PacificBay.Core.Log.Instance(this).DebugFormat("Unregistered receiver for the Discovery finished intent threw exception. Most likely already unregistered. \r\n {0}", ex.StackTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised when discovery starts
        /// </summary>
        public event ProtectedEventHandler DiscoveryStarted;

        /// <summary>
        /// A broadcast receiver for device discovery messages
        /// </summary>
        private class DiscoveryReceiver : BroadcastReceiver
        {
            private readonly Action<DeviceEventArgs> _fireDeviceFound;

            private readonly Action _fireDiscoveryComplete;

            /// <summary>
            /// Collects the devices of the current scan. Because it is a set, a device reported
            /// twice is stored once under ISupportedDevice equality, but subscribers are still
            /// notified for each report.
            /// </summary>
            private readonly HashSet<ISupportedDevice> _devices;

            /// <summary>
            /// Called with the collected set when a scan finishes; it is the SetDeviceCache method
            /// of the outer class.
            /// </summary>
            private readonly Action<IEnumerable<ISupportedDevice>> _cacheSetter;

            private readonly IDeviceMetadata _metadata;

            /// <summary>
            /// Initializes a new instance of the <see cref="DiscoveryReceiver"/> class.
            /// </summary>
            /// <param name="fireDeviceFound">The event method to call.  Called when a device is found.</param>
            /// <param name="fireDiscoveryComplete">The event method to call.  Called when discovery is complete.</param>
            /// <param name="cacheSetter">The method to call to store the discovered devices.</param>
            public DiscoveryReceiver(
                Action<DeviceEventArgs> fireDeviceFound,
                Action fireDiscoveryComplete,
                Action<IEnumerable<ISupportedDevice>> cacheSetter,
                IDeviceMetadata metadata)
            {
                this._fireDeviceFound = fireDeviceFound;
                this._fireDiscoveryComplete = fireDiscoveryComplete;
                this._cacheSetter = cacheSetter;
                this._devices = new HashSet<ISupportedDevice>();
                this._metadata = metadata;
            }

            /// <inheritdoc />
            public override void OnReceive(Context context, Intent intent)
            {
                PacificBay.Core.Log.Instance(this).TraceFormat("Called with {0} intent", intent);
                switch (intent.Action)
                {
                    case BluetoothDevice.ActionFound:
                        {
                            var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                            // Devices whose BluetoothClass is null are ignored: they are neither
                            // stored nor announced.
                            if (device.BluetoothClass != null)
                            {
                                var comms = new Device(device, this._metadata);
                                this._devices.Add(comms);
                                PacificBay.Core.Log.Instance(this).DebugFormat("GNSS Device {0} found, calling subscribers", comms);
                                // Subscribers hear of each device immediately, while the cache
                                // only receives the whole batch when the scan ends.
                                this._fireDeviceFound(new DeviceEventArgs(comms));
                            }

                            break;
                        }

                    case BluetoothAdapter.ActionDiscoveryStarted:
                        // Starting a scan empties the set so devices from an earlier scan are not
                        // carried over.
                        this._devices.Clear();
                        break;

                    case BluetoothAdapter.ActionDiscoveryFinished:
                        // The cache is stored before subscribers learn that the scan is complete,
                        // so a DiscoveryComplete handler that reads DiscoveredDeviceCache sees
                        // this scan's results. Clearing the set afterwards is possible because
                        // SetDeviceCache copies it.
                        this._cacheSetter(this._devices);
                        this._devices.Clear();
                        this._fireDiscoveryComplete();
                        break;
                }
            }
        }
    }
}
