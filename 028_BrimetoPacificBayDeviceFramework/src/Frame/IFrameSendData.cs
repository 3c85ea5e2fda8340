using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.Device.Framework.Frame
{
    /// <summary>
    /// This is the Data Interface
    /// </summary>
    public interface IFrameSendData : IFrameData, IPublishable
    {
        /// <summary>
        /// This is used to build the frame
        /// </summary>
        void Add(byte[] data, short length);

        /// <summary>
        /// This is used to build the frame
        /// </summary>
        void Add(byte[] data, short length, bool reverse);
    }
}
