/*
 * Assembles one outgoing command frame in big-endian order, and must be used in a fixed sequence.
 * WriteHeader comes first and lays down a 2, a 0, the command code and a zero length placeholder,
 * which is one byte wide, or two for the Extended command. The caller then appends the payload.
 * Complete comes last: it patches the placeholder with the payload length, appends an additive
 * checksum mod 256 and a closing 3.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device.Framework.Frame;
using System;

#region Internal Classes

internal class ChecksummedFrame : FrameSendDataBase, FrameWriter, IFrameSendData, IFrameData, IPublishable
{
#region Fields

    public const int PayloadOffset = 6;
    private ReceiverCommand command;
    private bool extendedLength;

#endregion Fields

#region Constructors

    public ChecksummedFrame() {
    }

    public ChecksummedFrame(ReceiverCommand command)
        : base(ByteOrderType.BigEndian)
    {
        this.DetectExtendedLength(command);
        this.command = command;
    }

#endregion Constructors

#region Methods

    public void WriteHeader() {
        FrameAccessor.Add((IFrameData) this, 2);
        FrameAccessor.Add((IFrameData) this, 0);
        FrameAccessor.Add((IFrameData) this, (byte) this.command);
        FrameAccessor.Add((IFrameData) this, 0);
        if (this.extendedLength) {
            FrameAccessor.Add((IFrameData) this, 0);
        }
    }

    public override void Complete() {
        // A frame with fewer than four values is left as is, with no length, checksum or trailer
        // added, and base.Complete is not called.
        if (base.Count < 4) {
            return;
        }
        int offset = 6;
        if (this.extendedLength) {
            offset++;
        }
        // The result is the payload length. For a normal frame, a 4-value header plus 5 payload
        // values gives Count 9, and 9 - (6 - 2) = 5. With the extended header the offset becomes
        // 7, so 5 header values are subtracted instead.
        int count = base.Count - (offset - 2);
        if (this.extendedLength) {
            base.Store.SetValue((byte) (count >> 8), 3);
            base.Store.SetValue((byte) (count & 0xff), 4);
        } else {
            base.Store.SetValue((byte) count, 3);
        }
        this.AppendChecksum();
        FrameAccessor.Add((IFrameData) this, 3);
        base.Complete();
    }

    private void AppendChecksum() {
        // The sum starts after the leading 2, so it covers the command, the patched length and the
        // payload. The length must therefore be written before this is called.
        int num = Checksums.SimpleAdditive(base.Store, 1, base.Count - 1, false);
        num %= 0x100;
        FrameAccessor.Add((IFrameData) this, (byte) num);
    }

    private void DetectExtendedLength(ReceiverCommand command) {
        if (command == ReceiverCommand.Extended) {
            this.extendedLength = true;
        }
    }

#endregion Methods
}

#endregion Internal Classes
