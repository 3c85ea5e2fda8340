/*
 * Builds the payload for command code 173. Its first byte is a sub-command that decides which
 * stored fields follow. The three constructors fill different subsets of the fields, and any field
 * a constructor skips stays 0, so it is written as zero if the sub-command needs it.
 */
using System;

using Brimeto.PacificBay.Core.Framing;

sealed class ExtendedFrame : CommandFrameBase
{
    private byte m_byCommand;
    private byte m_byOption;
    private byte m_byParam1;
    private byte m_byParam2;
    private uint m_u32Value;
    private ushort m_u16Value;

    #region enums

    public enum SubCommand : byte
    {
        Zero = 0,
        Two = 2,
        Four = 4,
        Thirty = 30,
        ThirtyTwo = 32
    }

    public enum StatusCode : byte
    {
        Idle = 0,
        Ready = 1,
        Busy = 2,
        Waiting = 3,
        Active = 4,
        Paused = 5,
        Closed = 8,
        Opened = 9,
        Failed = 10,
        Aborted = 11
    }

    public enum ParameterId : byte
    {
        Value3 = 3,
        Value5 = 5,
        Value9 = 9,
        Value11 = 11,
        Value12 = 12,
        Value14 = 14,
        Value24 = 24,
        Value25 = 25,
        Value26 = 26,
        Value52 = 52,
        Value55 = 55,
        Value60 = 60,
        Value61 = 61,
        Value62 = 62,
        Value100 = 100,
        Value110 = 110
    }

    public enum Phase : byte
    {
        First = 1,
        Second = 2,
        Third = 3
    }

    public enum Channel : byte
    {
        Slot0 = 0,
        Slot1 = 1,
        Slot2 = 2,
        Slot3 = 3,
        Slot4 = 4,
        Slot5 = 5,
        Slot6 = 6,
        Slot7 = 7
    }

    #endregion

    /// <summary>
    /// Leaves the option, parameters and values at 0. With sub-command 0 or 2 those zeros are still
    /// sent; ExtendedFrame(0), for example, writes 0, 0, 0, then zero-valued 32-bit and 16-bit
    /// values.
    /// </summary>
    public ExtendedFrame(byte byCommand)
        : base((ReceiverCommand)173) // 0xAD
    {
        m_byCommand = byCommand;
    }

    public ExtendedFrame(byte byCommand, byte byOption)
        : base((ReceiverCommand)173) // 0xAD
    {
        m_byCommand = byCommand;
        m_byOption = byOption;
    }

    public ExtendedFrame(byte byCommand, byte byParam1, byte byParam2, uint u32Value, ushort u16Value)
        : base((ReceiverCommand)173) // 0xAD
    {
        m_byCommand = byCommand;
        m_byParam1 = byParam1;
        m_byParam2 = byParam2;
        m_u32Value = u32Value;
        m_u16Value = u16Value;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add(m_byCommand);

        // Sub-commands 0 and 2 carry the same fields, but 2 inserts a zero byte after the two
        // parameters. Sub-command 32 carries only the option byte. Sub-commands 4 and 30, and any
        // other value, carry just the sub-command byte.
        switch ((SubCommand)m_byCommand)
        {
            case SubCommand.Zero:
                frame.Add(m_byParam1);
                frame.Add(m_byParam2);
                frame.Add(m_u32Value);
                frame.Add(m_u16Value);
                break;

            case SubCommand.Two:
                frame.Add(m_byParam1);
                frame.Add(m_byParam2);
                frame.Add((Byte)0);
                frame.Add(m_u32Value);
                frame.Add(m_u16Value);
                break;

            // Only the two-argument constructor sets m_byOption, so sub-command 32 built with
            // another constructor sends 0.
            case SubCommand.ThirtyTwo:
                frame.Add(m_byOption);
                break;

            default:
                break;
        }
    }
}
