/*
 * Builds the payload for command code 88: a fixed 0xFF byte, the caller's byte, then a text taken
 * from the resource table.
 */
using System;

using Brimeto.PacificBay.Core.Framing;

sealed class FillFrame : CommandFrameBase
{
    #region Enums

    public enum Step : byte
    {
        Step0 = 0,
        Step1 = 1,
        Step2 = 2,
        Step3 = 3,
        Step4 = 4
    }

    #endregion

    private byte m_byValue;

    public FillFrame(byte byValue)
        : base((ReceiverCommand)88) // 0x58
    {
        m_byValue = byValue;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add((Byte)0xFF);
        frame.Add(m_byValue);
        // The text is looked up by resource entry 17159 each time the payload is written, not at
        // construction.
        frame.Add(ResourceText.GetString(17159), false);
    }
}
