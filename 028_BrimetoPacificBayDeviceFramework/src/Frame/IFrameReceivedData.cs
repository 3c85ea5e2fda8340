using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.Device.Framework.Frame
{
    /// <summary>
    /// This is the Data Interface
    /// </summary>
    public interface IFrameReceivedData : IFrameData, IPublishable
    {
        /// <summary>
        /// The ID of the framedata to be parsed
        /// </summary>
        int ID { get; }

        /// <summary>
        /// The PayloadLength of the framedata to be parsed
        /// </summary>
        int PayloadLength { get;}

        /// <summary>
        /// The PayloadStartIndex of the framedata.
        /// </summary>
        int PayloadStartIndex { get; }

        /// <summary>
        /// To check if a frame is built
        /// </summary>
        FrameReceivedState Build(byte data);
    }
}
