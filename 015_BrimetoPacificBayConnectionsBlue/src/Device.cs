using System;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.PacificBay.Connections.Bluetooth
{
    /// <summary>
    /// Wraps a device known to the desktop Bluetooth stack. Its identifier is the device address
    /// as BluetoothAddress writes it, and Create opens a serial channel to it.
    /// </summary>
    public sealed class Device : DeviceSkeleton<Device>, ISupportedDevice
    {
        /// <summary>
        /// Order matters: the GNSS profile is tried before SPP, and the first channel that
        /// connects wins.
        /// </summary>
        private static readonly Tuple<string, Guid>[] _supportedProfiles = new[]
        {
            Tuple.Create("GNSS", new Guid("00001136-0000-1000-8000-00805F9B34FB")),
            Tuple.Create("SPP", BluetoothService.SerialPort)
        };

        private readonly BluetoothDeviceInfo _device;
        private readonly IDeviceMetadata _metadata;

        public Device(BluetoothDeviceInfo device, IDeviceMetadata metadata)
            : base(device.DeviceAddress.ToString())
        {
            _device = device;
            _metadata = metadata;
        }

        public Uri ConnectionUri => new Uri("bluetooth:///macid:" + Identifier);

        /// <summary>
        /// The name the device reports, else the one kept for it in the metadata, else null.
        /// </summary>
        public override string Name
        {
            get
            {
                var name = _device.DeviceName;
                if (string.IsNullOrEmpty(name) && _metadata != null)
                {
                    _metadata.TryGetDeviceNameValue(Identifier, out name);
                }
                return name;
            }
        }

        public IConnection Create()
        {
            foreach (var profile in _supportedProfiles)
            {
                var client = new BluetoothClient();
                try
                {
                    client.Connect(_device.DeviceAddress, profile.Item2);

                    Log.Instance(this).DebugFormat("Transport opened to {0} on profile {1}", Identifier, profile.Item1);
                    return new StreamConnection(client.GetStream(), true, "BluetoothConnection");
                }
                catch (SocketException ex)
                {
                    // Continue with the next profile on a fresh client.
                    client.Dispose();
                    Log.Instance(this).Error($"Failed to open transport to device: {Identifier} using profile: {profile.Item1}.", ex);
                }
            }

            throw new FailedToOpenException("Failed to open transport to device.");
        }
    }
}
