/*
 * Builds the Ping command with an empty payload, so its frame holds only header, length, checksum
 * and trailer.
 */
using Brimeto.PacificBay.Core.Framing;

#region Internal Classes

internal sealed class PingFrame : CommandFrameBase {
    public PingFrame() : base(ReceiverCommand.Ping) {
    }

    protected override void WritePayload(FrameWriter writer) {
    }
}

#endregion Internal Classes
