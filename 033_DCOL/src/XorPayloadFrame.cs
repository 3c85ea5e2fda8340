/*
 * Builds command code 153: a flags byte followed by a slice of a byte array whose bytes the
 * constructor inverts in place.
 */
using System;

using Brimeto.PacificBay.Core.Framing;

sealed class XorPayloadFrame : CommandFrameBase
{
    public enum PayloadCode : byte
    {
        Payload = 11
    }

    public const Int32 MaxPayloadSize = 250;

    private byte m_byFlags;
    private byte[] m_byXorLockModifier;
    private Int32 m_iXorLockModifierIndex = -1;
    private Int32 m_iXorLockModifierLength = -1;

    public XorPayloadFrame(byte flags, byte[] bytXorLockModifier)
        : base((ReceiverCommand)153) // 0x99
    {
        m_byFlags         = flags;
        m_byXorLockModifier = bytXorLockModifier;

        m_iXorLockModifierIndex  = 0;
        // Each byte is XORed with 0xFF in the caller's own array, so 0x0F becomes 0xF0, and a
        // second frame built on the same array inverts it back. A null array throws at Length.
        m_iXorLockModifierLength = (Int32)bytXorLockModifier.Length;

        for (int n = 0; n < m_byXorLockModifier.Length; n++ )
            bytXorLockModifier[n] ^= 0xFF;
    }

    public XorPayloadFrame(byte flags, byte[] bytXorLockModifier, Int32 index, Int32 count)
        : base((ReceiverCommand)153) // 0x99
    {
        m_byFlags               = flags;
        m_byXorLockModifier     = bytXorLockModifier;
        m_iXorLockModifierIndex = index;
        m_iXorLockModifierLength = count;

        // Only the bytes from index through index+count-1 are inverted, and that same range is
        // what WritePayload sends.
        for (int n = 0; n < m_iXorLockModifierLength; n++)
            bytXorLockModifier[index + n] ^= 0xFF;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add(m_byFlags); // Keep always first
        frame.Add(m_byXorLockModifier, m_iXorLockModifierIndex, m_iXorLockModifierLength);
    }
}
