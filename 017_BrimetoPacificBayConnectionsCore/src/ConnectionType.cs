/*
 * Kinds of connection; ConnectionInfo stores one and parses it back from its name.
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
        Catalyst
    }
}
