/*
 * Builds command code 8, whose payload is either empty or a single byte, depending on which
 * constructor was used.
 */
using Brimeto.PacificBay.Core.Framing;

sealed class OptionalByteFrame : CommandFrameBase
{
    bool m_blnFlag;
    byte m_byFlag;

    public OptionalByteFrame()
        : base((ReceiverCommand)8) // 0x08
    {
        m_blnFlag = false;
    }

    public OptionalByteFrame(byte flag)
        : base((ReceiverCommand)8) // 0x08
    {
        m_blnFlag = true;
        m_byFlag = flag;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        // The constructor decides, not the value: OptionalByteFrame(0) still writes a 0 byte.
        if (m_blnFlag == true)
            frame.Add(m_byFlag);
    }

    public enum Toggle : int
    {
        Off = 0,
        On = 1
    }
}
