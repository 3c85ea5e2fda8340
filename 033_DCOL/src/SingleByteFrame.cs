/*
 * Builds the SingleByte command. Its payload is the constant 10, which matches
 * ControlKind.Control10, followed by the caller's byte.
 */
using Brimeto.PacificBay.Core.Framing;

#region Internal Classes

internal sealed class SingleByteFrame : CommandFrameBase {
#region Fields

    private byte value;

#endregion Fields

#region Constructors

    public SingleByteFrame(byte value) : base(ReceiverCommand.SingleByte) {
        this.value = value;
    }

#endregion Constructors

#region Methods

    protected override void WritePayload(FrameWriter writer) {
        FrameAccessor.Add((IFrameData) writer, 10);
        FrameAccessor.Add((IFrameData) writer, value);
    }

#endregion Methods

#region Nested Types

    private enum ControlKind {
        Control10 = 10
    }

#endregion Nested Types
}

#endregion Internal Classes
