/*
 * Builds the channel-configuration command sent to the receiver. Entries are collected in order
 * through the constructor or AddEntry. When CommandFrameBase.ConstructFrame asks for the payload,
 * WritePayload writes them into the frame. The payload always opens with the same seven constants.
 * It then carries one seven-value block per entry, so a frame with no entries holds only the
 * opening constants.
 */
using System.Collections.Generic;
using Brimeto.PacificBay.Core.Framing;

#region Internal Classes

internal sealed class ChannelConfigFrame : CommandFrameBase {
    /// <summary>
    /// Stays null until the first AddEntry, so a frame built with the parameterless constructor
    /// serialises no entry blocks.
    /// </summary>
    private List<ChannelEntry> entries;

    /// <summary>
    /// No entries are added here; call AddEntry before ConstructFrame or the frame carries only the
    /// fixed preamble.
    /// </summary>
    public ChannelConfigFrame() : base(ReceiverCommand.ChannelConfig) {
    }

    public ChannelConfigFrame(byte channel, byte rate, byte offset, byte flags) : base(ReceiverCommand.ChannelConfig) {
        this.AddEntry(channel, rate, offset, flags);
    }

    /// <summary>
    /// Appends in call order with no duplicate check, so adding the same channel twice emits two
    /// identical blocks.
    /// </summary>
    public void AddEntry(byte channel, byte rate, byte offset, byte flags) {
        // ChannelEntry is a struct, so the list stores its own copy and changing d afterwards
        // would not affect the stored entry.
        ChannelEntry d = new ChannelEntry {
            channel = channel,
            rate = rate,
            offset = offset,
            flags = flags
        };
        if (this.entries == null) {
            this.entries = new List<ChannelEntry>();
        }
        this.entries.Add(d);
    }

    /// <summary>
    /// Each block is written as 7, 5, rate, channel, flags, 0, offset, which is a different order
    /// from the constructor and AddEntry parameters (channel, rate, offset, flags). Reorder with
    /// care, since the receiver reads by position.
    /// </summary>
    protected override void WritePayload(FrameWriter writer) {
        FrameAccessor.Add((IFrameData) writer, 0);
        FrameAccessor.Add((IFrameData) writer, 0);
        FrameAccessor.Add((IFrameData) writer, 0);
        FrameAccessor.Add((IFrameData) writer, 3);
        FrameAccessor.Add((IFrameData) writer, 0);
        FrameAccessor.Add((IFrameData) writer, 1);
        FrameAccessor.Add((IFrameData) writer, 0);
        // An empty configuration is still a valid frame: the preamble is written before this
        // check, so only the entry blocks are skipped.
        if (this.entries == null) {
            return;
        }
        foreach (ChannelEntry entry in this.entries) {
            FrameAccessor.Add((IFrameData) writer, 7);
            FrameAccessor.Add((IFrameData) writer, 5);
            FrameAccessor.Add((IFrameData) writer, entry.rate);
            FrameAccessor.Add((IFrameData) writer, entry.channel);
            FrameAccessor.Add((IFrameData) writer, entry.flags);
            FrameAccessor.Add((IFrameData) writer, 0);
            FrameAccessor.Add((IFrameData) writer, entry.offset);
        }
    }

    public enum CommandCode {
        None = 0,
        Escape = 0xff,
        Gll = 6,
        Gbs = 7,
        Rmc = 8,
        Gsa = 12,
        Vtg = 13,
        Gst = 0x12,
        Gga = 0x26,
        Gsv = 40,
        Grs = 0x2c,
        Zda = 50,
        Ack = 10
    }

    public enum MessageId {
        Option0 = 0,
        Option1 = 1,
        Option2 = 2,
        Option3 = 3,
        Option4 = 4,
        Option5 = 5,
        Option6 = 6,
        Option7 = 7,
        Option8 = 8,
        Option9 = 9,
        Option10 = 10,
        Option11 = 11,
        Option12 = 12,
        Option13 = 13,
        Option14 = 14,
        Option15 = 15,
        Option16 = 0x10,
        Option17 = 0x11,
        Option18 = 0x12,
        Option19 = 0x13,
        Option20 = 20,
        Option23 = 0x17,
        Option24 = 0x18,
        Option25 = 0x19,
        Option26 = 0x1a,
        Option27 = 0x1b,
        Option28 = 0x1c,
        Option29 = 0x1d,
        Option30 = 30,
        Option33 = 0x21,
        Option34 = 0x22,
        Option38 = 0x26,
        Option48 = 0x30,
        Option254 = 0xfe
    }

    public enum StatusCode {
        Off = 0,
        Rate5Hz = 1,
        Rate2Hz = 2,
        Rate1Hz = 3,
        Status4 = 4,
        Status5 = 5,
        Status6 = 6,
        Status7 = 7,
        Status8 = 8,
        Status9 = 9,
        Status10 = 10,
        Status11 = 11,
        Status12 = 12,
        Rate10Hz = 13,
        Status255 = 0xff
    }

    private enum UnitKind {
        Unit0 = 0
    }

    private enum ToggleKind {
        Toggle0 = 0,
        Toggle1 = 1
    }

    private enum ModeKind {
        Mode0 = 0,
        Mode1 = 1
    }

    private enum FieldId {
        Field0 = 0,
        Field1 = 1,
        Field2 = 2,
        Field3 = 3,
        Field4 = 4,
        Field5 = 5,
        Field6 = 6,
        Field7 = 7,
        Field8 = 8,
        Field9 = 9,
        Field10 = 10,
        Field11 = 11,
        Field14 = 14,
        Field15 = 15,
        Field16 = 0x10,
        Field17 = 0x11,
        Field18 = 0x12,
        Field19 = 0x13,
        Field20 = 20,
        Field21 = 0x15,
        Field22 = 0x16,
        Field23 = 0x17,
        Field24 = 0x18,
        Field25 = 0x19,
        Field26 = 0x1a,
        Field29 = 0x1d,
        Field30 = 30,
        Field31 = 0x1f,
        Field32 = 0x20,
        Field33 = 0x21,
        Field34 = 0x22,
        Field35 = 0x23,
        Field36 = 0x24,
        Field37 = 0x25,
        Field38 = 0x26,
        Field39 = 0x27
    }

    /// <summary>
    /// Plain value holder for one AddEntry call; WritePayload reads its fields in wire order rather
    /// than declaration order.
    /// </summary>
    private struct ChannelEntry {
        public byte channel;
        public byte rate;
        public byte offset;
        public byte flags;
    }
}

#endregion Internal Classes
