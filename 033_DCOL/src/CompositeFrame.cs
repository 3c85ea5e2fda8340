/*
 * Builds the payload for command code 82 from seven caller-supplied values that are stored at
 * construction. WritePayload mixes those values with fixed bytes: a prefix of 1, 2, 1, then the
 * first byte, then 2, 0, 0, 0, then the remaining fields in constructor order. Nothing is checked
 * or converted, so each value reaches the writer exactly as it was passed.
 */
using System;

using Brimeto.PacificBay.Core.Framing;

sealed class CompositeFrame : CommandFrameBase
{
    private byte m_byFirst;
    private short m_i16First;
    private byte m_bySecond;
    private byte m_byThird;
    private short m_i16Second;
    private byte m_byFourth;
    private ushort m_u16Last;

    /// <summary>
    /// All seven values are stored unchecked, and the Add overload picked for each field's type
    /// decides how it is written.
    /// </summary>
    public CompositeFrame(byte byFirst, short i16First, byte bySecond, byte byThird, short i16Second, byte byFourth, ushort u16Last)
        : base((ReceiverCommand)82) // 0x52
    {
        m_byFirst   = byFirst;
        m_i16First  = i16First;
        m_bySecond  = bySecond;
        m_byThird   = byThird;
        m_i16Second = i16Second;
        m_byFourth  = byFourth;
        m_u16Last   = u16Last;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        // The bytes 1, 2, 1 before m_byFirst and 2, 0, 0, 0 after it are the same in every frame;
        // only the constructor values change.
        frame.Add((Byte)1);
        frame.Add((Byte)2);
        frame.Add((Byte)1);
        frame.Add(m_byFirst);
        frame.Add((Byte)2);
        frame.Add((Byte)0);
        frame.Add((Byte)0);
        frame.Add((Byte)0);
        frame.Add(m_i16First);
        frame.Add(m_bySecond);
        frame.Add(m_byThird);
        frame.Add(m_i16Second);
        frame.Add(m_byFourth);
        frame.Add(m_u16Last);
    }

    public enum Kind : int
    {
        Zero = 0,
        One = 1,
        Two = 2
    }

    public enum Direction : int
    {
        Normal = 0,
        Reverse = 1
    }

    public enum Stage : int
    {
        First = 1,
        Second = 2
    }

    public enum Priority : int
    {
        Low = 0,
        Medium = 1,
        High = 2
    }

    [Flags]
    public enum Options : byte
    {
        Alpha = 1,
        Beta = 2,
        Gamma = 4,
        Delta = 8
    }

    public enum Version : int
    {
        Major2 = 2,
        Major4 = 4
    }

    public enum Revision : int
    {
        Only = 2
    }
}
