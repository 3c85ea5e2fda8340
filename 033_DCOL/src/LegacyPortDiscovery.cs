using System.Collections.Generic;

/// <summary>
/// Concrete class for legacy receiver ports in a device
/// </summary>
internal class LegacyPortDiscovery : PortDiscoveryBase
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
		// Legacy receivers give the connected port NMEA only, never corrections output, whatever
		// its id.
		connectedPort = PortDiscoveryBase.CreatePort(portId, Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.NMEAOutput);
		var ports = new System.Collections.Generic.List<Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort>();
		ports.Add(connectedPort);
		RegisterPort(connectedPort);
		if (features.HasSerialLink)
		{
			// With a serial link, serial port 2 is added as the one corrections output port.
			Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort correctionsport = new Brimeto.PacificBay.GNSS.System.GNSS.Data.SerialReceiverPort(2, Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort.PortCapabilitiesType.CorrectionsOutput);
			// Skipped when it equals the connected port, which keeps its NMEA-only capabilities in
			// that case.
			if (connectedPort != correctionsport)
			{
				ports.Add(correctionsport);
				RegisterPort(correctionsport);
			}
		}
		return new System.Collections.ObjectModel.ReadOnlyCollection<Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverPort>(ports);
	}
}
