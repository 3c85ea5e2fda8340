/*
 * UBX send-data contract that can build a frame of any UBXSendFrame type having a parameterless
 * constructor.
 */
using Brimeto.PacificBay.Device.Framework.Basic;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    internal interface IUBXSendData : IBasicSendData
    {
        //// Member functions.
        T ConstructFrame<T>() where T : UBXSendFrame, new();
    }
}
