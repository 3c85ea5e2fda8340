/*
 * Extends the basic received-data contract over UBX frames with an ID telling which UBX message
 * the data was decoded from.
 */
using Brimeto.PacificBay.Device.Framework.Basic;

using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    internal interface IUBXReceivedData : IBasicReceivedData<UBXReceivedFrame>
    {
        //// Properties.
        UBXReceivedDataID ID { get; }
    }
}
