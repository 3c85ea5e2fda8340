/// <summary>
/// Sends command code 65 with an empty payload, because WritePayload writes no bytes.
/// </summary>
sealed class NoOpFrame : CommandFrameBase
{
    public NoOpFrame()
        : base((ReceiverCommand)65) // 0x41
    {
    }

    protected override void WritePayload(FrameWriter frame)
    {
    }
}
