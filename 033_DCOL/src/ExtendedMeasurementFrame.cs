/*
 * Builds the payload for command code 79 from twelve values captured in the constructor.
 * WritePayload writes them in the same order as the constructor parameters: a 16-bit header, six
 * bytes, a double and four 16-bit fields. There is no branching, so the payload shape never
 * changes. Reordering the fields or the constructor arguments changes the wire layout directly.
 */
using System;

using Brimeto.PacificBay.Core.Framing;

sealed class ExtendedMeasurementFrame : CommandFrameBase
{
    private ushort m_u16Header;
    private byte m_byField1;
    private byte m_byField2;
    private byte m_byField3;
    private byte m_byField4;
    private byte m_byField5;
    private byte m_byField6;
    private double m_dValue;
    private ushort m_u16Field1;
    private ushort m_u16Field2;
    private ushort m_u16Field3;
    private ushort m_u16Field4;

    /// <summary>
    /// No value is range-checked or scaled before it is stored.
    /// </summary>
    public ExtendedMeasurementFrame(ushort u16Header, byte byField1, byte byField2, byte byField3, byte byField4, byte byField5, byte byField6, double dValue, ushort u16Field1, ushort u16Field2, ushort u16Field3, ushort u16Field4)
        : base((ReceiverCommand)79) // 0x4F
    {
        m_u16Header = u16Header;
        m_byField1  = byField1;
        m_byField2  = byField2;
        m_byField3  = byField3;
        m_byField4  = byField4;
        m_byField5  = byField5;
        m_byField6  = byField6;
        m_dValue    = dValue;
        m_u16Field1 = u16Field1;
        m_u16Field2 = u16Field2;
        m_u16Field3 = u16Field3;
        m_u16Field4 = u16Field4;
    }

    protected override void WritePayload(FrameWriter frame)
    {
        frame.Add(m_u16Header);
        frame.Add(m_byField1);
        frame.Add(m_byField2);
        frame.Add(m_byField3);
        frame.Add(m_byField4);
        frame.Add(m_byField5);
        frame.Add(m_byField6);
        // How the double is turned into bytes, including byte order, is decided by the FrameWriter
        // overload, not here.
        frame.Add(m_dValue);
        frame.Add(m_u16Field1);
        frame.Add(m_u16Field2);
        frame.Add(m_u16Field3);
        frame.Add(m_u16Field4);
    }

    public enum Route : int
    {
        Zero = 0,
        One = 1,
        Two = 2
    }

    public enum Mask : int
    {
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
        Bit3 = 8,
        Bit4 = 16,
        Bit5 = 32,
        Bit6 = 64,
        Bit7 = 128
    }

    public enum Unit : int
    {
        Single = 1
    }

    public enum Band : int
    {
        Zero = 0,
        One = 1,
        Two = 2
    }
}
