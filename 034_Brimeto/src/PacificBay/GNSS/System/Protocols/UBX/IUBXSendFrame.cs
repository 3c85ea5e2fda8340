using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device;
using Brimeto.PacificBay.Device.Framework.Frame;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    /// <summary>
    /// Initialise must be called before any fields are written, and Complete once all are written.
    /// </summary>
    internal interface IUBXSendFrame : IFrameSendData
    {
        //// Member functions.
        /// <summary>
        /// Call prior to starting frame initialisation.
        /// </summary>
        void Initialise();

        /// <summary>
        /// Call when frame is fully initialised.
        /// </summary>
        void Complete();
    }
}
