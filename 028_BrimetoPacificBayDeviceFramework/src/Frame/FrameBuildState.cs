using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Device.Framework.Frame
{
    /// <summary>
    /// The Framebuild states
    /// </summary>
    public enum FrameBuildState
    {
        /// <summary>
        /// Nothing
        /// </summary>
        None,

        /// <summary>
        /// Unknown Data
        /// </summary>
        UnknownData,

        /// <summary>
        /// Partial frame
        /// </summary>
        PartialFrame,

        /// <summary>
        /// Complete frame
        /// </summary>
        CompleteFrame
    }
}
