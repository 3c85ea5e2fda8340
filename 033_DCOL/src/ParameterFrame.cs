/*
 * Builds the payload for command code 119. It starts with a transfer-mode byte that decides how
 * many of three further bytes follow. The three constructors differ only in how many of those
 * bytes they set; the others default to 0.
 */
using Brimeto.PacificBay.Core.Framing;

sealed class ParameterFrame : CommandFrameBase
{
    public enum Code : int
    {
        Code12 = 12,
        Code13 = 13,
        Code14 = 14,
        Code15 = 15,
        Code36 = 36,
        Code37 = 37,
        Code39 = 39
    }

    public enum Choice : int
    {
        Zero = 0,
        One = 1,
        Two = 2
    }

    public ParameterFrame(byte eTransferMode)
        : base((ReceiverCommand)119) // 0x77
    {
        m_byTransferMode               = eTransferMode;
        m_bySelectedL1FrequencyChannel = 0;
        m_byMaxL9ExtraFrequency        = 0;
        m_byL9ExtraFrequencyChannelNo  = 0;
    }

    /// <summary>
    /// ParameterFrame(14, 3) writes 14, 3. ParameterFrame(12, 3) writes 12, 3, 0, 0, because the
    /// last two bytes stay zero.
    /// </summary>
    public ParameterFrame(byte eTransferMode, byte byteSelectedL1FrequencyChannel)
        : base((ReceiverCommand)119) // 0x77
    {
        m_byTransferMode               = eTransferMode;
        m_bySelectedL1FrequencyChannel = byteSelectedL1FrequencyChannel;
        m_byMaxL9ExtraFrequency        = 0;
        m_byL9ExtraFrequencyChannelNo  = 0;
    }

    public ParameterFrame(byte eTransferMode, byte byteSelectedL1FrequencyChannel, byte byteMaxL9ExtraFrequency, byte byteL9ExtraFrequencyChannelNo)
        : base((ReceiverCommand)119) // 0x77
    {
        m_byTransferMode               = eTransferMode;
        m_bySelectedL1FrequencyChannel = byteSelectedL1FrequencyChannel;
        m_byMaxL9ExtraFrequency        = byteMaxL9ExtraFrequency;
        m_byL9ExtraFrequencyChannelNo  = byteL9ExtraFrequencyChannelNo;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add(m_byTransferMode);

        // Code 12 writes all three extra bytes; 14, 15 and 39 write only the channel byte; 13, 36
        // and 37 write none. The switch has no default, so any unlisted mode, such as 20, sends
        // only the mode byte.
        switch ((Code)m_byTransferMode)
        {
            case Code.Code12:
                frame.Add(m_bySelectedL1FrequencyChannel);
                frame.Add(m_byMaxL9ExtraFrequency);
                frame.Add(m_byL9ExtraFrequencyChannelNo);
                break;

            case Code.Code14:
            case Code.Code15:
            case Code.Code39:
                frame.Add(m_bySelectedL1FrequencyChannel);
                break;

            case Code.Code13:
            case Code.Code36:
            case Code.Code37:
                break;
        }
    }

    private byte m_byTransferMode;
    private byte m_bySelectedL1FrequencyChannel;
    private byte m_byMaxL9ExtraFrequency;
    private byte m_byL9ExtraFrequencyChannelNo;
}
