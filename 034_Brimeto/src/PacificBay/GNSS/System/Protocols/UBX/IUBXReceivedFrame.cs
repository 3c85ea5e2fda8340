using Brimeto.PacificBay.Device.Framework.Frame;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    /// <summary>
    /// A received UBX frame as the received-data classes read it: class/ID, payload start and length.
    /// </summary>
    internal interface IUBXReceivedFrame : IFrameReceivedData
    {
    }
}
