using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Frame;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.Device.Framework.Basic
{
    /// <summary>
    /// This is the Basic Data Interface
    /// </summary>
    public interface IBasicReceivedDataFactory<FrameType,DataType>
        where FrameType : IFrameReceivedData, new()
        where DataType : IBasicReceivedData<FrameType>
    {
        /// <summary>
        /// Event fired when data is received
        /// </summary>
        event ProtectedEventHandler<DataType> DataReceived;

        /// <summary>
        /// Called when data is received
        /// </summary>
        void OnDataReceived(FrameType data);

        /// <summary>
        /// Called to reset internal parameters
        /// </summary>
        void Reset();
    }
}
