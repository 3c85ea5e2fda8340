/*
 * Builds the ShortSetting command. Its payload is three bytes, a ushort, a fifth byte and, when
 * the six-argument constructor was used, one extra byte. Which constructor ran is recorded in
 * hasExtraByte, and that flag alone decides the payload's length. The nested enums give names to
 * values callers may cast into these arguments. Several of them are byte- or ushort-backed so they
 * convert directly.
 */
using Brimeto.PacificBay.Core.Framing;

#region Internal Classes

internal sealed class ShortFrame : CommandFrameBase {
#region Fields

    /// <summary>
    /// Set only by the constructors, so a frame's payload length cannot change after creation.
    /// </summary>
    private bool hasExtraByte;
    private byte firstByte;
    private byte secondByte;
    private byte thirdByte;
    private ushort wordValue;
    private byte fifthByte;
    private byte extraByte;

#endregion Fields

#region Constructors

    public ShortFrame(byte firstByte, byte secondByte, byte thirdByte, ushort wordValue, byte fifthByte) : base(ReceiverCommand.ShortSetting) {
        this.hasExtraByte = false;
        this.firstByte = firstByte;
        this.secondByte = secondByte;
        this.thirdByte = thirdByte;
        this.wordValue = wordValue;
        this.fifthByte = fifthByte;
    }

    public ShortFrame(byte firstByte, byte secondByte, byte thirdByte, ushort wordValue, byte fifthByte, byte extraByte) : base(ReceiverCommand.ShortSetting) {
        this.hasExtraByte = true;
        this.firstByte = firstByte;
        this.secondByte = secondByte;
        this.thirdByte = thirdByte;
        this.wordValue = wordValue;
        this.fifthByte = fifthByte;
        this.extraByte = extraByte;
    }

#endregion Constructors

#region Methods

    /// <summary>
    /// wordValue goes through the ushort overload, and the frame it writes into was created
    /// big-endian by ChecksummedFrame.
    /// </summary>
    protected override void WritePayload(FrameWriter writer) {
        FrameAccessor.Add((IFrameData) writer, this.firstByte);
        FrameAccessor.Add((IFrameData) writer, this.secondByte);
        FrameAccessor.Add((IFrameData) writer, this.thirdByte);
        FrameAccessor.Add((IFrameData) writer, this.wordValue);
        FrameAccessor.Add((IFrameData) writer, this.fifthByte);
        // Presence depends on the flag, not on the value: the six-argument constructor with
        // extraByte 0 still writes a zero byte.
        if (this.hasExtraByte) {
            FrameAccessor.Add((IFrameData) writer, this.extraByte);
        }
    }
#endregion Methods

#region Nested Types

    /// <summary>
    /// The ushort backing lets a member be cast straight into the wordValue argument.
    /// </summary>
    public enum PriorityLevel : ushort {
        Rate10Hz = 10,
        Rate5Hz = 5,
        Rate2Hz = 2,
        Rate1Hz = 1
    }

    /// <summary>
    /// Implicit numbering gives Off = 0, Continuous = 1, and then Count2 through Count13 equal to
    /// their numbers.
    /// </summary>
    public enum CountKind {
        Off,
        Continuous,
        Count2,
        Count3,
        Count4,
        Count5,
        Count6,
        Count7,
        Count8,
        Count9,
        Count10,
        Count11,
        Count12,
        Count13
    }

    /// <summary>
    /// Setting25A is implicitly 25 and so has the same value as Setting25B (0x19), and likewise
    /// Setting48A and Setting48B (0x30). ToString on those values may return either name. After
    /// Setting60 the numbering jumps to 63, so 61 and 62 have no name.
    /// </summary>
    public enum SettingId {
        Setting0,
        Setting1,
        Setting2,
        Setting3,
        Setting4,
        Setting5,
        Setting6,
        Setting7,
        Setting8,
        Setting9,
        Setting10,
        Setting11,
        Setting12,
        Setting13,
        Setting14,
        Setting15,
        Setting16,
        Setting17,
        Setting18,
        Setting19,
        Setting20,
        Setting21,
        Setting22,
        Setting23,
        Setting24,
        Setting25A,
        Setting25B = 0x19,
        Setting26,
        Setting27,
        Setting28,
        Setting29,
        Setting30,
        Setting31,
        Setting32,
        Setting33,
        Setting34,
        Setting35,
        Setting36,
        Setting37,
        Setting38,
        Setting39,
        Setting40,
        Setting41,
        Setting42,
        Setting43,
        Setting44,
        Setting45,
        Setting46,
        Setting47,
        Setting48A,
        Setting48B = 0x30,
        Setting49,
        Setting50,
        Setting51,
        Setting52,
        Setting53,
        Setting54,
        Setting55,
        Setting56,
        Setting57,
        Setting58,
        Setting59,
        Setting60,
        Setting63 = 0x3f,
        Setting64,
        Setting65,
        Setting66,
        Setting67,
        Setting68,
        Setting69,
        Setting70
    }

    /// <summary>
    /// Defines only the low four bits of a byte.
    /// </summary>
    [System.Flags]
    public enum LinkFlags : byte {
        Bit1 = 1,
        Bit2 = 2,
        Bit4 = 4,
        Bit8 = 8
    }

    /// <summary>
    /// Defines the low seven bits; 0x80 has no member.
    /// </summary>
    [System.Flags]
    public enum ChannelFlags : byte {
        Bit1 = 1,
        Bit2 = 2,
        Bit4 = 4,
        Bit8 = 8,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40
    }
#endregion Nested Types
}

#endregion Internal Classes
