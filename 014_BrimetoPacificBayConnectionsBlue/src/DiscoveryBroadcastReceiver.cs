namespace Brimeto.PacificBay.Connections.Bluetooth
{
    using System;
    using System.Reflection;

    using global::Android.App;
    using global::Android.Bluetooth;
    using global::Android.Content;
    using global::Android.OS;

    using Brimeto.Logging;

    /// <summary>
    /// Provides a utility mechanism to wait for device discovery to finish asynchronously
    /// </summary>
    [Obfuscation(Exclude = true, Feature = "renaming")]
    internal class DiscoveryBroadcastReceiver : BroadcastReceiver, IDisposable
    {
        private System.Threading.ManualResetEventSlim _discoveryFinished;
        private BluetoothAdapter _adapter;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoveryBroadcastReceiver"/> class.
        /// </summary>
        public DiscoveryBroadcastReceiver()
        {
            // Picks the adapter the same way as BluetoothManagement, but does not check for null
            // or disabled.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.JellyBeanMr2)
            {
                this._adapter = BluetoothAdapter.DefaultAdapter;
            }
            else
            {
                var bluetoothManager = (BluetoothManager)Application.Context.GetSystemService(Context.BluetoothService);
                this._adapter = bluetoothManager.Adapter;
            }

            _discoveryFinished = new System.Threading.ManualResetEventSlim(false);
        }

        /// <inheritdoc cref="BroadcastReceiver.OnReceive"/>
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == BluetoothAdapter.ActionDiscoveryFinished)
            {
                Log.Instance(this).Trace("Discovery Finished");
                this._discoveryFinished.Set();
            }
        }

        /// <summary>
        /// Signals to an instance of this class that it should wait until the currently running discovery completes.  If no tasks are currently discovering this will return immediately.
        /// </summary>
        public void WaitForDiscoveryToFinishOrTimeout()
        {
            // Not currently discovering so we should not wait
            if (!this._adapter.IsDiscovering)
            {
                return;
            }

            try
            {
                Log.Instance(this).Debug("Cancelling current bluetooth discovery to prevent connection failures");
                // Registered before cancelling so the finished broadcast caused by the cancel is
                // caught.
                Application.Context.RegisterReceiver(this, new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished));
                this._adapter.CancelDiscovery();

                // Before waiting to see if we stopped make sure we didn't already stop
                if (this._adapter.IsDiscovering)
                {
                    // Waits at most one second; a timeout is not an error, the state is only
                    // checked again afterwards.
                    this._discoveryFinished.Wait(1000); // Wait 1 second for a signal back that we stopped discovery
                }
            }
            finally
            {
                // Runs only when registration was attempted, because the early return skips the
                // try block.
                Application.Context.UnregisterReceiver(this);
            }

            if (this._adapter.IsDiscovering)
            {
                Log.Instance(this).Warn("Tried to stop discovery before connecting, but still discovering");
            }
        }

        /// <summary>
        /// Explicit implementation; the using block in Device.Create goes through it.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (this._discoveryFinished != null)
            {
                this._discoveryFinished.Dispose();
                this._discoveryFinished = null;
            }
        }
    }
}
