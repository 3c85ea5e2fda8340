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
        MissingTerminator,

        /// <summary>
        /// Names the frame builders also use for the states above.
        /// </summary>
        InProgress = ValidData,
        OutputNeeded = ValidData,
        Invalid = InvalidData,
        SyncNeeded = InvalidData,
        Discarded = InvalidData,
        ChecksumError = ChecksumMismatch,
        Corrupted = ChecksumMismatch,
        TrailerError = MissingTerminator
    }
}
