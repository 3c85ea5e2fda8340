/*
 * Builds the PairedByte command. Its payload is the constant 0x30, which matches
 * OffsetKind.Offset48, followed by the two bytes given to the constructor in that order.
 */
using Brimeto.PacificBay.Core.Framing;

#region Internal Classes

internal sealed class PairedByteFrame : CommandFrameBase {
#region Fields

    private byte first;
    private byte second;

#endregion Fields

#region Constructors

    public PairedByteFrame(byte first, byte second) : base(ReceiverCommand.PairedByte) {
        this.first = first;
        this.second = second;
    }

#endregion Constructors

#region Methods

    protected override void WritePayload(FrameWriter writer) {
        FrameAccessor.Add((IFrameData) writer, 0x30);
        FrameAccessor.Add((IFrameData) writer, first);
        FrameAccessor.Add((IFrameData) writer, second);
    }
#endregion Methods

#region Nested Types

    public enum OptionKind {
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2
    }

    private enum OffsetKind {
        Offset48 = 0x30
    }

#endregion Nested Types
}

#endregion Internal Classes
