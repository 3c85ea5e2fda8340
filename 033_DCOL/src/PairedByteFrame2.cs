/*
 * Builds the payload for command code 50: the service-area byte passed to the constructor,
 * followed by a constant zero byte. Passing 7, for example, gives 7, 0.
 */
using System;

using Brimeto.PacificBay.Core.Framing;

sealed class PairedByteFrame2 : CommandFrameBase
{
    private byte m_byServiceAreaNo;

    public enum Tier : int
    {
        Tier4    = 4, 
        Tier7    = 7, 
        Tier11    = 11
    }


    public PairedByteFrame2(byte byteServiceAreaNo)
        : base((ReceiverCommand)50) // 0x32
    {
        m_byServiceAreaNo = byteServiceAreaNo;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add(m_byServiceAreaNo);
        frame.Add((Byte)0);
    }
}
