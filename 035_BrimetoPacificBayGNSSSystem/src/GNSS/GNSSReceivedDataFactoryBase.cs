using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;

namespace Brimeto.PacificBay.GNSS.System.GNSS
{
    /// <summary>
    /// Base for a factory that turns a protocol's received data into GNSS data.
    /// </summary>
    public abstract class GNSSReceivedDataFactoryBase<FrameType, DataType> : IGNSSReceivedDataFactory<FrameType, DataType>
        where FrameType : IFrameReceivedData, new()
        where DataType : IBasicReceivedData<FrameType>
    {
        public abstract void OnDataReceived(DataType data);

        public abstract void Reset();
    }
}
