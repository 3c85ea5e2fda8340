using System;

/// <summary>
/// Holds the two payloads of the settings exchange that a receiver goes through before device
/// matching: the rate payload (five bytes, the rate as a big-endian 16-bit value first) and the
/// block payload (sixteen bytes, the block the receiver returned, cut or zero-filled to size).
/// </summary>
internal sealed class SequenceTracker
{
    private const int RatePayloadLength = 5;
    private const int BlockPayloadLength = 16;

    [Flags]
    public enum Options
    {
        All = 1,
    }

    public SequenceTracker(ushort rate, Options options)
    {
        SetRate(rate);
        SetBlock(null);
    }

    public byte[] RatePayload { get; private set; }

    public byte[] BlockPayload { get; private set; }

    public void SetRate(ushort rate)
    {
        byte[] payload = new byte[RatePayloadLength];
        payload[0] = (byte)(rate >> 8);
        payload[1] = (byte)(rate & 0xff);
        RatePayload = payload;
    }

    public void SetBlock(byte[] block)
    {
        byte[] payload = new byte[BlockPayloadLength];
        if (block != null)
            Array.Copy(block, payload, Math.Min(block.Length, BlockPayloadLength));
        BlockPayload = payload;
    }
}
