/*
 * Defines a sink that is fed one received basic-data item at a time through OnDataReceived and has
 * a Reset method. Its frame type must have a parameterless constructor.
 */
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;

namespace Brimeto.PacificBay.GNSS.System.GNSS
{
    public interface IGNSSReceivedDataFactory<FrameType, DataType>
        where FrameType : IFrameReceivedData, new()
        where DataType : IBasicReceivedData<FrameType>
    {
        void OnDataReceived(DataType data);

        void Reset();
    }
}
