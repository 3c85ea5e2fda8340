// ReSharper disable once CheckNamespace
internal abstract class FrameDecoderBase : DcolReceivedDataBase
{
    /// <summary>
    /// Parameterless construction always tags the instance with the GNSS position information frame
    /// type.
    /// </summary>
    public FrameDecoderBase()
    {
        base.MessageType = FrameType.GNSSPositionInformation;
    }

    /// <summary>
    /// Copy constructor; the base copy constructor receives that before the null check below runs.
    /// </summary>
    protected FrameDecoderBase(FrameDecoderBase that)
        : base(that)
    {
        if (that == null)
        {
            throw new System.ArgumentNullException(ResourceText.GetString(17213));
        }
    }
}
