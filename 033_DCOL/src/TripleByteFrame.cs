/*
 * Builds the payload for command code 163, whose first byte decides whether the other two stored
 * bytes are sent.
 */
using System;

using Brimeto.PacificBay.Core.Framing;

sealed class TripleByteFrame : CommandFrameBase
{
    public enum Sequence : int
    {
        Zero = 0,
        Two = 2,
        Four = 4,
        Six = 6
    }

    public enum Index : int
    {
        Stage0 = 0,
        Stage1 = 1,
        Stage2 = 2,
        Stage3 = 3,
        Stage4 = 4,
        Stage5 = 5
    }

    [Flags]
    public enum Features : byte
    {
        None = 0,
        Flag1 = 1,
        Flag2 = 2,
        Flag4 = 4,
        Flag8 = 8,
        Flag16 = 16,
        Flag32 = 32,
        Flag64 = 64
    }

    private byte m_byFeature;
    private byte m_byRecording;
    private byte m_byOption;
    
    /// <summary>
    /// All three values are always stored; the second and third are dropped at write time unless
    /// the first byte allows them.
    /// </summary>
    public TripleByteFrame(byte byFeature, byte byRecording, byte byOption)
        : base((ReceiverCommand)163) // 0xA3
    {
        m_byFeature   = byFeature;
        m_byRecording = byRecording;
        m_byOption    = byOption;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add(m_byFeature);

        // A first byte of 0 or 4 gives three bytes; (4, 1, 2), for example, writes 4, 1, 2. A
        // first byte of 2, 6 or any other value sends only that byte.
        switch ((Sequence)m_byFeature)
        {
            case Sequence.Zero:
            case Sequence.Four:
                frame.Add(m_byRecording);
                frame.Add(m_byOption);
                break;
            default:
                break;
        }
    }
}
