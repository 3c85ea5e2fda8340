/*
 * Reads and stores a device name for each identifier, with each call returning a success flag.
 */
namespace Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog
{
    public interface IDeviceMetadata
    {
        bool TryGetDeviceNameValue(string identifier, out string deviceName);

        bool TrySetDeviceNameValue(string identifier, string deviceName);
    }
}
