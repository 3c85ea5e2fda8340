/*
 * Builds command code 193: a leading zero byte, then the caller's text passed to the writer's
 * string overload with false.
 */
using System;

using Brimeto.PacificBay.Core.Framing;

sealed class TextFrame : CommandFrameBase
{
    private string m_strText;

    public TextFrame(string strText)
        : base((ReceiverCommand)193) // 0xC1
    {
        m_strText = strText;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add((Byte)0);
        frame.Add(m_strText, false);
    }
}
