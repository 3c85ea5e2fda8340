/*
 * Builds the payload for command code 74, which is just the one service-area byte given to the
 * constructor, written unchanged.
 */
using Brimeto.PacificBay.Core.Framing;

sealed class SingleValueFrame : CommandFrameBase
{
    private byte m_byServiceAreaNo;

    public SingleValueFrame(byte byteServiceAreaNo)
        : base((ReceiverCommand)74) // 0x4A
    {
        m_byServiceAreaNo = byteServiceAreaNo;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add(m_byServiceAreaNo);
    }
}
