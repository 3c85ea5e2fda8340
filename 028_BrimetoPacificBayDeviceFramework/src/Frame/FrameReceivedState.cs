using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Device.Framework.Frame
{
    /// <summary>
    /// The Frame received states
    /// </summary>
    public enum FrameReceivedState
    {
        /// <summary>
        /// Nothing
        /// </summary>
        None,

        /// <summary>
        /// Valid data
        /// </summary>
        ValidData,

        /// <summary>
        /// Invalid data
        /// </summary>
        InvalidData,

        /// <summary>
        /// Invalid ID
        /// </summary>
        InvalidID,

        /// <summary>
        /// Invalid Length
        /// </summary>
        InvalidLength,

        /// <summary>
        /// Invalid Checksum
        /// </summary>
        InvalidChecksum,

        /// <summary>
        /// Checksum mismatch
        /// </summary>
        ChecksumMismatch,

        /// <summary>
        /// Missing terminator
        /// </summary>
        MissingTerminator
    }
}
