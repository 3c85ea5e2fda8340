using System.Collections.ObjectModel;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

/// <summary>
/// Base class for building the receiver ports of a device.
/// </summary>
internal abstract class PortDiscoveryBase : IPortCatalog
{
    /// <summary>
    /// Creates the receiver ports of a device.
    /// </summary>
    /// <param name="info">The device info.</param>
    /// <param name="portId">The zero based id of the port connected to the device.</param>
    /// <param name="features">The receiver features.</param>
    /// <param name="connectedPort">The port connected to the device.</param>
    /// <returns>The receiver ports.</returns>
    public abstract ReadOnlyCollection<ReceiverPort> FindPorts(ReceiverInfo info, byte portId, ReceiverFeatures features, out ReceiverPort connectedPort);

    /// <summary>
    /// Gets the number of registered Bluetooth ports.
    /// </summary>
    public uint NonBluetoothPortCount { get; protected set; }

    /// <summary>
    /// Gets the number of registered ports with corrections output.
    /// </summary>
    public uint CapablePortCount { get; protected set; }

    /// <summary>
    /// Both counters start at zero; FindPorts overrides also reset them so repeated calls do not
    /// accumulate.
    /// </summary>
    public PortDiscoveryBase()
    {
        NonBluetoothPortCount = 0;
        CapablePortCount = 0;
    }

    /// <summary>
    /// Counts a port that has been added.
    /// </summary>
    /// <param name="port">The port.</param>
    public void RegisterPort(ReceiverPort port)
    {
        // This counter goes up for Bluetooth ports despite its name.
        if (port is BluetoothReceiverPort)
        {
            NonBluetoothPortCount++;
        }
        // A port counts as capable only when the CorrectionsOutput bit is set in its capabilities.
        if ((port.PortCapabilities & ReceiverPort.PortCapabilitiesType.CorrectionsOutput) == ReceiverPort.PortCapabilitiesType.CorrectionsOutput)
        {
            CapablePortCount++;
        }
    }

    /// <summary>
    /// Creates a receiver port for a zero based port id.
    /// </summary>
    /// <param name="portId">The zero based port id.</param>
    /// <param name="capabilities">The capabilities of the port.</param>
    /// <returns>The port, or null if the id has no port type.</returns>
    public static ReceiverPort CreatePort(byte portId, ReceiverPort.PortCapabilitiesType capabilities)
    {
        ReceiverPort port = null;
        switch ((SatelliteIdConverter.ZeroBasedReceiverPortID)portId)
        {
            case SatelliteIdConverter.ZeroBasedReceiverPortID.Serial1:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.Serial2:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.Serial3:
                port = new SerialReceiverPort(portId, capabilities);
                break;
            case SatelliteIdConverter.ZeroBasedReceiverPortID.BluetoothGNSS:
                // The Bluetooth GNSS channel always maps to Bluetooth port number 0, whatever the
                // id.
                port = new BluetoothReceiverPort(0, capabilities);
                break;
            case SatelliteIdConverter.ZeroBasedReceiverPortID.USB:
                port = new USBReceiverPort(0, capabilities);
                break;
            case SatelliteIdConverter.ZeroBasedReceiverPortID.BluetoothSPP1:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.BluetoothSPP2:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.BluetoothSPP3:
                // SPP ids become Bluetooth ports numbered from 1 upward, given that BluetoothSPP1
                // has the value 17; for example id 17 gives port 1 and id 19 gives port 3.
                port = new BluetoothReceiverPort(portId - 17 + 1, capabilities);
                break;
            case SatelliteIdConverter.ZeroBasedReceiverPortID.NetworkSocket1:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.NetworkSocket2:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.NetworkSocket3:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.NetworkSocket4:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.NetworkSocket5:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.NetworkSocket6:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.NetworkSocket7:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.NetworkSocket8:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.NetworkSocket9:
            case SatelliteIdConverter.ZeroBasedReceiverPortID.NetworkSocket10:
                // Network socket ports are numbered by subtracting 20 from the zero based id.
                port = new NetworkSocketReceiverPort(portId - 20, capabilities);
                break;
            default:
                // Ids 46 to 48 map to accessory ports numbered 0 to 2; any other unlisted id
                // leaves the port null.
                if (portId >= 46 && portId <= 48)
                {
                    port = new IAP2ReceiverPort(portId - 46, capabilities);
                }
                break;
        }
        // Callers add the result straight to their list and call RegisterPort on it, which
        // dereferences the port, so an id with no type makes them throw.
        return port;
    }
}
