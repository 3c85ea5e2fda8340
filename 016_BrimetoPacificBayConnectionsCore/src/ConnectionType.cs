/*
 * Kinds of connection. ConnectionInfo parses these names from its first field, ignoring case.
 */
namespace Brimeto.PacificBay.Connections.Core
{
	public enum ConnectionType
	{
		None,
		LocationServices,
		ReplayGNSS,
		Serial,
		Bluetooth,
		Internal,
		Module,
		Catalyst,
		Network,
		General,
		ExternalGNSS,
		EmpController
	}
}
