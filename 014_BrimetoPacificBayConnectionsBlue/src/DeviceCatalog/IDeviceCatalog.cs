/*
 * Holds the known devices keyed by string and builds a device from an identifier.
 */
using System.Collections.Generic;

namespace Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog
{
    public interface IDeviceCatalog
    {
        IDictionary<string, ISupportedDevice> KnownDevices { get; }

        ISupportedDevice Create(string identifier);
    }
}
