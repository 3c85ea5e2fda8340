/*
 * Builds the receiver's port list and decides by firmware version whether ports may carry
 * corrections output. Corrections are allowed only with a serial link and version 5.3 or later. It
 * resets the inherited counters and creates the connected port through the shared CreatePort
 * factory. When Bluetooth is supported it also adds Bluetooth ports 0 to 3, counting each added
 * port through RegisterPort.
 */
using System.Collections.Generic;

/// <summary>
/// Concrete class for a 4.95-- receiver ports in a device
/// </summary>
internal class FirmwareAwarePortDiscovery : StandardPortDiscovery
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
		// Resetting here keeps counts from an earlier call on the same instance from carrying
		// over, since RegisterPort only increments.
		NonBluetoothPortCount = 0;
		CapablePortCount = 0;
		// The cast to DeviceInfo throws if info is a different ReceiverInfo type; with the flag
		// set the reference version is used instead of the product version.
		bool useAlphaBetaFirmware = ((Brimeto.PacificBay.GNSS.System.Core.DeviceInfo)info).AlphaBetaFirmware;
		Brimeto.PacificBay.GNSS.System.Core.IVersionInfo productVersion = (useAlphaBetaFirmware ? ((Brimeto.PacificBay.GNSS.System.Core.DeviceInfo)info).ReferenceVersion : ((Brimeto.PacificBay.GNSS.System.Core.DeviceInfo)info).ProductVersion);
		// A missing version falls back to 4.95, which fails the 5.3 test below, so no port gets
		// corrections output.
		if (productVersion == null)
		{
			productVersion = new Brimeto.PacificBay.GNSS.System.Core.VersionInfo(4, 95);
		}
		// With version 5.3 and a serial link, portId 0 gets NMEAOutput and CorrectionsOutput,
		// while portId 11 or 46 gets NMEAOutput only; any version below 5.3 also gives NMEAOutput
		// only.
		Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType serialPortCapabilities = (features.HasSerialLink && productVersion.AtLeast(new Brimeto.PacificBay.GNSS.System.Core.VersionInfo(5, 3)) && portId != 11 && portId != 46) ? (Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.NMEAOutput | Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.CorrectionsOutput) : (Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.NMEAOutput);
		connectedPort = PortDiscoveryBase.CreatePort(portId, serialPortCapabilities);
		// Same version test as above but without the port id exclusions.
		Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType spec4PortCapabilities = (features.HasSerialLink && productVersion.AtLeast(new Brimeto.PacificBay.GNSS.System.Core.VersionInfo(5, 3))) ? Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.CorrectionsOutput : Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.None;
		System.Collections.Generic.List<Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort> ports = new System.Collections.Generic.List<Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort>();
		ports.Add(connectedPort);
		RegisterPort(connectedPort);
		if (features.SupportsBluetooth)
		{
			Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort l_currentPort = new Brimeto.PacificBay.GNSS.System.GNSS.Data.BluetoothReceiverPort(0);
			// The != check keeps a port that compares equal to the connected one from being added
			// and counted a second time.
			if (connectedPort != l_currentPort)
			{
				ports.Add(l_currentPort);
				RegisterPort(l_currentPort);
			}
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
		// Wrapping the list keeps callers from adding or removing ports.
		return new System.Collections.ObjectModel.ReadOnlyCollection<Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort>(ports);
	}
}
