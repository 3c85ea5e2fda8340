/*
 * Carries the one device that a discovery event reports; it is set at construction and read-only
 * afterwards.
 */
using System;

namespace Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog
{
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(ISupportedDevice device)
        {
            Device = device;
        }
        public ISupportedDevice Device { get; private set; }
    }
}
