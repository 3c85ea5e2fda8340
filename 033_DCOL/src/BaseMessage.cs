using System;

/// <summary>
/// Base type of the received messages
/// </summary>
internal abstract class BaseMessage : DcolReceivedDataBase
{
    /// <summary>
    /// Frame type identifier expected by default
    /// </summary>
    private const ushort DefaultFrameTypeId = 64;

    #region Constructors
    /// <summary>
    /// Default constructor
    /// </summary>
    public BaseMessage()
    {
        // Only the expected frame type is set here; the frame type passed through the other
        // constructors is not used.
        MessageType = (FrameType)DefaultFrameTypeId;
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="source">The message to copy from</param>
    protected BaseMessage(BaseMessage source)
        : base(source)
    {
        if (source == null)
        {
            // The base copy constructor has already run with source before this check.
            throw new ArgumentNullException(nameof(source));
        }
    }
    #endregion
}
