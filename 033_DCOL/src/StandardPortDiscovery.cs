using System.Collections.Generic;

/// <summary>
/// Concrete class for receiver ports in a device
/// </summary>
internal class StandardPortDiscovery : PortDiscoveryBase
{
    /// <summary>
    /// Creates a class instance of receiver ports.
    /// </summary>
    /// <param name="info">The device info.</param>
    /// <param name="portId">The zero based id of the port connected to the device.</param>
    /// <param name="features">The receiver features.</param>
    /// <param name="connectedPort">The communication port connected to the device.</param>
    /// <returns>An instance of <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}"/> containing receiver ports.</returns>
    public override System.Collections.ObjectModel.ReadOnlyCollection<Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort> FindPorts(Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverInfo info, byte portId, ReceiverFeatures features, out Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort connectedPort)
    {
        NonBluetoothPortCount = 0;
        CapablePortCount = 0;
        // Ports 11 and 46 never get corrections output, even when the receiver has a serial link.
        Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType serialPortCapabilities = (features.HasSerialLink && portId != 11 && portId != 46) ? Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.NMEAOutput | Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.CorrectionsOutput : Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.NMEAOutput;
        Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType spec4PortCapabilities = (features.HasSerialLink) ? Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.CorrectionsOutput : Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.None;
        // NMEAOutput is already in both branches above, so this OR does not change the value.
        connectedPort = PortDiscoveryBase.CreatePort(portId, serialPortCapabilities | Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.NMEAOutput);
        var ports = new List<Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort>();
        ports.Add(connectedPort);
        RegisterPort(connectedPort);
        if (features.SupportsBluetooth)
        {
            Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort l_currentPort = new Brimeto.PacificBay.GNSS.System.GNSS.Data.BluetoothReceiverPort(0);
            // This relies on ReceiverPort equality; with reference equality a fresh port never
            // matches and the connected Bluetooth port could be listed twice.
            if (connectedPort != l_currentPort)
            {
                ports.Add(l_currentPort);
                RegisterPort(l_currentPort);
            }
            // Bluetooth ports 1 to 3 get corrections output only with a serial link, while port 0
            // takes the constructor's default capabilities.
            l_currentPort = new Brimeto.PacificBay.GNSS.System.GNSS.Data.BluetoothReceiverPort(1, spec4PortCapabilities);
            if (connectedPort != l_currentPort)
            {
                ports.Add(l_currentPort);
                RegisterPort(l_currentPort);
            }
            l_currentPort = new Brimeto.PacificBay.GNSS.System.GNSS.Data.BluetoothReceiverPort(2, spec4PortCapabilities);
            if (connectedPort != l_currentPort)
            {
                ports.Add(l_currentPort);
                RegisterPort(l_currentPort);
            }
            l_currentPort = new Brimeto.PacificBay.GNSS.System.GNSS.Data.BluetoothReceiverPort(3, spec4PortCapabilities);
            if (connectedPort != l_currentPort)
            {
                ports.Add(l_currentPort);
                RegisterPort(l_currentPort);
            }
        }
        return new System.Collections.ObjectModel.ReadOnlyCollection<Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort>(ports);
    }
}
