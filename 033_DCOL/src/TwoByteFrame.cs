/*
 * Builds the payload for command code 132: the observation-type byte, then the reference-type
 * byte, in that order and unchanged.
 */
using Brimeto.PacificBay.Core.Framing;

sealed class TwoByteFrame : CommandFrameBase
{
    private byte m_byObservationType;
    private byte m_byRefType;

    public TwoByteFrame(byte obserType, byte refType)
        : base((ReceiverCommand)132) // 0x84
    {
        m_byObservationType = obserType;
        m_byRefType         = refType;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add(m_byObservationType);
        frame.Add(m_byRefType);
    }
}
