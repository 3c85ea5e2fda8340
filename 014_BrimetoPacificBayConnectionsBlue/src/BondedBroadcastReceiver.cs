namespace Brimeto.PacificBay.Connections.Bluetooth
{
    using System;
    using System.Reflection;
    using System.Threading;

    using global::Android.Bluetooth;
    using global::Android.Content;

    using Brimeto.Logging;

    /// <summary>
    /// Provides a utility mechanism to wait for device bonding to finish asynchronously
    /// </summary>
    [Obfuscation(Exclude = true, Feature = "renaming")]
    internal class BondedBroadcastReceiver : BroadcastReceiver
    {
        private ManualResetEventSlim _bondedSuccessfully;

        private ManualResetEventSlim _bondingFailed;

        private String _address;

        /// <summary>
        /// Initializes a new instance of the <see cref="BondedBroadcastReceiver"/> class.
        /// </summary>
        /// <param name="address">The device mac address to monitor bonding for.</param>
        public BondedBroadcastReceiver(String address)
        {
            // Compared with the broadcast device address to ignore bond changes on other devices.
            this._address = address;
            this._bondedSuccessfully = new ManualResetEventSlim();
            this._bondingFailed = new ManualResetEventSlim();
        }

        /// <summary>
        /// Resets the monitor states for another monitor.
        /// </summary>
        public void Reset()
        {
            this._bondedSuccessfully.Reset();
            this._bondingFailed.Reset();
        }

        /// <inheritdoc cref="BroadcastReceiver.OnReceive"/>
        public override void OnReceive(Context context, Intent intent)
        {
            if (BluetoothDevice.ActionBondStateChanged != intent.Action)
            {
                return;
            }

            var bondedDevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

            if (bondedDevice.Address != this._address)
            {
                return;
            }

            // The previous state is read but does not affect the result.
            var previousBondState = (Bond)intent.GetIntExtra(BluetoothDevice.ExtraPreviousBondState, -1);
            var bondState = (Bond)intent.GetIntExtra(BluetoothDevice.ExtraBondState, -1);

            switch (bondState)
            {
                case Bond.Bonded:
                    {
                        this._bondedSuccessfully.Set();
                        break;
                    }

                case Bond.Bonding:
                    {
                        break;
                    }

                // Any other state, such as None or the -1 default, counts as a bonding failure.
                default:
                    this._bondingFailed.Set();
                    break;
            }
        }

        /// <summary>
        /// Waits for the monitor to either find a bonding success state or a bonding failure (with the specified timeout).
        /// </summary>
        /// <param name="timeout">The maximum time to wait for message results.</param>
        /// <returns><c>true</c> if the device was bonded.  <c>false</c> when a failure occurs or if the timeout elapses.</returns>
        public bool WaitForBondResult(TimeSpan timeout)
        {
            // Returns when either event is set or the timeout ends; only the success event decides
            // the result.
            WaitHandle.WaitAny(new[] { this._bondedSuccessfully.WaitHandle, this._bondingFailed.WaitHandle }, timeout);
            return this._bondedSuccessfully.IsSet;
        }

        /// <summary>
        /// Releases the wait handles.
        /// </summary>
        public void CleanUp()
        {
            this._bondedSuccessfully.Dispose();
            this._bondingFailed.Dispose();
        }
    }
}
