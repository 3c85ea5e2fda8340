/*
 * Builds the SevenByte command, whose payload is exactly the seven constructor bytes in parameter
 * order. The nested flag enums are byte-backed, so callers can OR their members and cast the
 * result for each argument. Undefined bits still pass through, because C# enums accept any value
 * of their underlying type.
 */
using System;
using Brimeto.PacificBay.Core.Framing;

#region Internal Classes

internal sealed class SevenByteFrame : CommandFrameBase {
#region Fields

    private byte receiverFlags;
    private byte signalFlags;
    private byte trackFlags;
    private byte powerFlags;
    private byte alarmFlags;
    private byte modeFlags;
    private byte resultFlags;

#endregion Fields

#region Constructors

    public SevenByteFrame(byte receiverFlags, byte signalFlags, byte trackFlags, byte powerFlags, byte alarmFlags, byte modeFlags, byte resultFlags) : base(ReceiverCommand.SevenByte) {
        this.receiverFlags = receiverFlags;
        this.signalFlags = signalFlags;
        this.trackFlags = trackFlags;
        this.powerFlags = powerFlags;
        this.alarmFlags = alarmFlags;
        this.modeFlags = modeFlags;
        this.resultFlags = resultFlags;
    }

#endregion Constructors

#region Methods

    /// <summary>
    /// Order is fixed by position. For example, new SevenByteFrame(1, 2, 0, 0, 0, 0, 0) yields the
    /// payload 01 02 00 00 00 00 00, and swapping two lines would move a value into another slot.
    /// </summary>
    protected override void WritePayload(FrameWriter writer) {
        FrameAccessor.Add((IFrameData) writer, receiverFlags);
        FrameAccessor.Add((IFrameData) writer, signalFlags);
        FrameAccessor.Add((IFrameData) writer, trackFlags);
        FrameAccessor.Add((IFrameData) writer, powerFlags);
        FrameAccessor.Add((IFrameData) writer, alarmFlags);
        FrameAccessor.Add((IFrameData) writer, modeFlags);
        FrameAccessor.Add((IFrameData) writer, resultFlags);
    }
#endregion Methods

#region Nested Types

    /// <summary>
    /// No member is defined for 0x20, but a cast value with that bit set is still written
    /// unchanged.
    /// </summary>
    [Flags]
    public enum ReceiverFlags : byte {
        Bit1 = 1,
        Bit2 = 2,
        Bit4 = 4,
        Bit8 = 8,
        Bit16 = 0x10,
        Bit64 = 0x40,
        Bit128 = 0x80
    }

    [Flags]
    public enum SignalFlags : byte {
        Bit1 = 1,
        Bit2 = 2,
        Bit4 = 4,
        Bit8 = 8,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80
    }

    [Flags]
    public enum TrackFlags : byte {
        Bit1 = 1,
        Bit2 = 2,
        Bit4 = 4,
        Bit8 = 8,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80
    }

    [Flags]
    public enum PowerFlags : byte {
        Bit1 = 1,
        Bit2 = 2,
        Bit4 = 4,
        Bit8 = 8,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80
    }

    [Flags]
    public enum AlarmFlags : byte {
        Bit1 = 1,
        Bit2 = 2,
        Bit4 = 4,
        Bit8 = 8,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80
    }

    [Flags]
    public enum ModeFlags : byte {
        Bit1 = 1,
        Bit2 = 2,
        Bit4 = 4,
        Bit8 = 8,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80
    }

    /// <summary>
    /// Only the two low bits have names here.
    /// </summary>
    [Flags]
    public enum ResultFlags : byte {
        Bit1 = 1,
        Bit2 = 2
    }
#endregion Nested Types
}

#endregion Internal Classes
