using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Frame;

namespace Brimeto.PacificBay.Device.Framework.Basic
{
    /// <summary>
    /// This is the Basic inputconverter to build frames of data
    /// </summary>
    public interface IBasicInputConverter : IFrameInputConverter
    {
        /// <summary>
        /// Event fired when BasicData is received
        /// </summary>
        event ProtectedEventHandler<IBasicReceivedData> BasicDataReceived;
    }
}
