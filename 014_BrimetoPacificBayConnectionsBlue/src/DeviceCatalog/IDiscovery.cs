/*
 * Describes a device discovery process that callers start or cancel. It raises events when
 * discovery starts, for each device found and on completion, and it exposes the cached devices and
 * the time of the last discovery.
 */
using System;
using System.Collections.Generic;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog
{
    public interface IDiscovery
    {
        event ProtectedEventHandler<DeviceEventArgs> DeviceDiscovered;

        event ProtectedEventHandler DiscoveryStarted;

        event ProtectedEventHandler DiscoveryComplete;

        void Discover();

        void CancelDiscovery();

        bool IsDiscovering { get; }

        IList<ISupportedDevice> DiscoveredDeviceCache { get; }

        DateTime? LastDiscoveryPerformed { get; }
    }
}
