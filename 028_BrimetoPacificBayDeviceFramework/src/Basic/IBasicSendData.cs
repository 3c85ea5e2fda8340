using Brimeto.PacificBay.Device.Framework.Frame;

namespace Brimeto.PacificBay.Device.Framework.Basic
{
    /// <summary>
    /// This is the Basic Data Interface
    /// </summary>
    public interface IBasicSendData : IBasicData
    {
        /// <summary>
        /// Method to get to the full frame
        /// </summary>
        IFrameSendData ConstructFrame();
    }
}
