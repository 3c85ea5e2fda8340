/*
 * Builds command code 90, whose payload is nine zero bytes, the count set by PaddingLength.
 */
using System;

using Brimeto.PacificBay.Core.Framing;

sealed class ZeroPaddingFrame : CommandFrameBase
{
    private const int PaddingLength = 9;

    public ZeroPaddingFrame()
        : base((ReceiverCommand)90) // 0x5A
    {
    }

    protected override void WritePayload(FrameWriter frame)
    {
        for (int n = 0; n < PaddingLength; n++)
            frame.Add((Byte)0);
    }
}
