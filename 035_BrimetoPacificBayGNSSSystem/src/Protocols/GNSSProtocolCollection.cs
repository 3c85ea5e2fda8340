using System.Collections.ObjectModel;

namespace Brimeto.PacificBay.GNSS.System.Protocols
{
    /// <summary>
    /// The protocols an engine tries when it detects and opens a receiver.
    /// </summary>
    public class GNSSProtocolCollection : Collection<IGNSSProtocol>
    {
    }
}
