/// <summary>
/// Sends command code 6 with an empty payload, because WritePayload adds nothing.
/// </summary>
sealed class HeartbeatFrame : CommandFrameBase
{
    public HeartbeatFrame()
        : base((ReceiverCommand)6) // 0x06
    {
    }

    protected override void WritePayload(FrameWriter frame)
    {
    }
}
