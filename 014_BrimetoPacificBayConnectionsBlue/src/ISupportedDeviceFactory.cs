/*
 * Builds a supported device from its string identifier.
 */
using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;

namespace Brimeto.PacificBay.Connections.Bluetooth
{
    public interface ISupportedDeviceFactory
    {
        ISupportedDevice Create(string identifier);
    }
}
