/*
 * Represents one remote Bluetooth device and opens a byte-stream connection to it. Create runs
 * three steps in order. First it makes sure the device is bonded, waiting on a
 * BondedBroadcastReceiver for the bond-state broadcast. Next it cancels any running discovery
 * scan. Finally it tries an RFCOMM socket on each listed service UUID in turn and wraps the first
 * one that connects in a StreamConnection.
 */
namespace Brimeto.PacificBay.Connections.Bluetooth
{
    using System;
    using System.Runtime.InteropServices;

    using Android.Bluetooth;

    using DeviceCatalog;

    using Brimeto.Logging;
    using Brimeto.PacificBay.Connections.Core;

    using global::Android.App;
    using global::Android.Content;
    using global::Android.OS;

    /// <summary>
    ///     <para>Wraps the Android specific BluetoothDevice and provides the ability to instantiate</para>
    ///     <para>the platform specific communications channel.</para>
    /// </summary>
    [ComVisible(false)]
    public sealed class Device : DeviceSkeleton<Device>
    {
        /// <summary>
        /// Upper limit for each wait on a bond-state broadcast. The pre-KitKat path can wait twice,
        /// for up to 90 seconds in total.
        /// </summary>
        private static readonly TimeSpan BondingTimeout = TimeSpan.FromSeconds(45);
        
        private readonly IDeviceMetadata _metadata;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Device"/> class.
        /// </summary>
        /// <param name="device">The bluetooth device.</param>
        /// <param name="metadata">The device metadata.</param>
        public Device(BluetoothDevice device, IDeviceMetadata metadata)
            : base(device.Address)
        {
            // Kept for bonding and socket creation; the constructor passes the device's address to
            // the base.
            _device = device;
            this._metadata = metadata;
        }

        private readonly BluetoothDevice _device;

        private readonly Tuple<string, Java.Util.UUID>[] _supportedProfiles = new[]
                                                  {
                                                      // GNSS must come first to ensure correct profile is selected
                                                      Tuple.Create("GNSS", Java.Util.UUID.FromString("00001136-0000-1000-8000-00805F9B34FB")),
                                                      Tuple.Create("SPP", Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB"))
                                                  };
        /// <inheritdoc />
        public Uri ConnectionUri => new Uri("bluetooth:///macid:" + this._device.Address.Replace(':', '-'));

        /// <inheritdoc cref="Object.ToString" />
        public override string Name => this._device.Name ?? this._device.Address;

        private void EnsureBondedState()
        {
            var bondedReceiver = new BondedBroadcastReceiver(this._device.Address);
            try
            {
                // The receiver is registered before any bond call so a fast state change is not
                // missed. The finally block unregisters it and frees its wait handles even when
                // bonding fails or throws.
                Application.Context.RegisterReceiver(bondedReceiver, new IntentFilter(BluetoothDevice.ActionBondStateChanged));

                // Below KitKat the bond calls are made by reflection through the Java class;
                // KitKat and later call CreateBond directly.
                bool bondSuccessful = Build.VERSION.SdkInt < BuildVersionCodes.Kitkat
                                          ? this.BondDeviceOlderThanKitKat(bondedReceiver)
                                          : this.BondDeviceKitKatAndAbove(bondedReceiver);

                if (!bondSuccessful)
                {
                    throw new FailedToOpenException("Failed to open a transport to device: Bonding failed.");
                }
            }
            finally
            {
                Application.Context.UnregisterReceiver(bondedReceiver);
                bondedReceiver.CleanUp();
            }
        }

        private bool BondDeviceKitKatAndAbove(BondedBroadcastReceiver bondedReceiver)
        {
            Log.Instance(this).InfoFormat("[BondDeviceKitKatAndAbove] Device Current Bond State: {0}", this._device.BondState);

            // A device that is already bonded is accepted without waiting.
            if (this._device.BondState == Bond.Bonded)
            {
                return true;
            }

            var createBondResult = this._device.CreateBond();
            Log.Instance(this).DebugFormat("CreateBond returned {0}", createBondResult);
            // The CreateBond return value is only logged. The result is whatever the receiver
            // reports within BondingTimeout: false on timeout or on any state other than Bonded or
            // Bonding.
            return bondedReceiver.WaitForBondResult(BondingTimeout);
        }

        private bool BondDeviceOlderThanKitKat(BondedBroadcastReceiver bondedReceiver)
        {
            var deviceClass = this._device.Class;
            Log.Instance(this).InfoFormat("[BondDeviceOlderThanKitKat] Device Current Bond State: {0}", this._device.BondState);
            if (this._device.BondState == Bond.Bonded)
            {
                // An existing bond is removed first, so this path always pairs again. The removal
                // arrives as a state other than Bonded or Bonding, which sets the receiver's
                // failure event, hence the expected false.
                var removeBondResult = deviceClass.GetMethod("removeBond", null).Invoke(this._device, null);
                Log.Instance(this).DebugFormat("RemovedBond returned {0}", removeBondResult);
                var didNotBond = bondedReceiver.WaitForBondResult(BondingTimeout);

                Log.Instance(this).DebugFormat("Device is bonded: {0} (expecting false)", didNotBond);
                // Both events are cleared so the next wait is not satisfied by the signal left
                // over from removing the bond.
                bondedReceiver.Reset();
            }

            var createBondResult = deviceClass.GetMethod("createBond", null).Invoke(this._device, null);
            Log.Instance(this).DebugFormat("CreateBond returned {0}", createBondResult);

            return bondedReceiver.WaitForBondResult(BondingTimeout);
        }

        /// <inheritdoc cref="IPerformTransportOperations" />
        public IConnection Create()
        {
            // A bonding failure throws FailedToOpenException before any socket is tried.
            this.EnsureBondedState();

            using (var receiver = new DiscoveryBroadcastReceiver())
            {
                // A running scan is cancelled, waiting at most one second, before any connection
                // attempt.
                receiver.WaitForDiscoveryToFinishOrTimeout();
            }

            // Profiles are tried in array order, and the first successful Connect wins. Connect
            // blocks until it succeeds or throws.
            foreach (var profile in this._supportedProfiles)
            {
                BluetoothSocket socket = null;
                try
                {
                    socket = this._device.CreateRfcommSocketToServiceRecord(profile.Item2);
                    socket.Connect();

                    Log.Instance(this).DebugFormat("Transport opened to {0} on profile {1}", this.Identifier, profile.Item1);
                    // The returned stream owns the socket and closes it when disposed.
                    return new StreamConnection(new BluetoothStream(socket), true, "BluetoothConnection");
                }
                catch (Java.IO.IOException iex)
                {
                    // Close the socket on failure to open a connection as it is opened.
                    try
                    {
                        // Only Java IOException is handled here. Any other exception leaves the
                        // loop and propagates without the socket being closed here.
                        if (socket != null)
                        {
                            socket.Close();
                            socket.Dispose();
                            socket = null;
                        }
                    }
                    catch (Exception ex2)
                    {
                        Log.Instance(this).Error("Failed to close the socket during error handling in socket creation.", ex2);
                    }

                    // Continue trying on a different port
                    Log.Instance(this).Error($"Failed to open transport to device: {_device.Address} using profile: {profile.Item1}.", iex);
                }
            }

            // Reached only when every profile failed to connect.
            throw new FailedToOpenException("Failed to open transport to device.");
        }
    }
}
