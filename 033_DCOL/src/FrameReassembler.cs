// ReSharper disable once CheckNamespace
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

/// <summary>
/// Rebuilds messages that arrive split over several frames, tracking the last accepted sequence
/// number, part index and part count, where -1 in all three means no message is in progress.
/// </summary>
internal sealed class FrameReassembler
{
    private int frameId;
    private int partIndex;
    private int partCount;
    private IFrameHandler payload;
    private ReceivedDataFactory2 factory;
    private bool sequenceValid;

    public int FrameId
    {
        get => this.frameId;
        set => this.frameId = value;
    }

    public int PartIndex
    {
        get => this.partIndex;
        set => this.partIndex = value;
    }

    public int PartCount
    {
        get => this.partCount;
        set => this.partCount = value;
    }

    private IFrameHandler Payload
    {
        get => this.payload;
        set => this.payload = value;
    }

    private ReceivedDataFactory2 Factory
    {
        get => this.factory;
        set => this.factory = value;
    }

    private bool SequenceValid
    {
        get => this.sequenceValid;
        set => this.sequenceValid = value;
    }

    /// <summary>
    /// True if any tracker field is set; used only to decide whether a rejected frame is worth
    /// logging.
    /// </summary>
    private bool HasPendingFrame
    {
        get => this.FrameId != -1 || this.PartIndex != -1 || this.PartCount != -1;
    }

    public FrameReassembler()
    {
        this.FrameId = -1;
        this.PartIndex = -1;
        this.PartCount = -1;
        this.Payload = null;
        this.Factory = new ReceivedDataFactory2();
        this.SequenceValid = false;
    }

    public bool IsReady()
    {
        return true;
    }

    public IExtendedReceivedMessage ReadFrame(FrameBuffer frame)
    {
        IExtendedReceivedMessage message = null;
        try
        {
            // Fields are read in order from offset 4: message type, packed part info, then
            // sequence number, and the cursor advances with each read.
            frame.Index = 4;
            byte messageType = frame.GetValue();
            byte partInfo = frame.GetValue();
            int sequenceNumber = frame.GetValue();
            // The high nibble is the 1-based part index and the low nibble the part count, so 0x23
            // means part 2 of 3.
            int partIndex = (partInfo & 0xF0) >> 4;
            int partCount = partInfo & 0xF;
            if (!this.ValidateFrameSequence(sequenceNumber, partIndex, partCount, this.FrameId, this.PartIndex, this.PartCount))
            {
                // A rejected frame drops the partial message, so only a part 1 frame can start a
                // new one.
                this.FrameId = -1;
                this.PartIndex = -1;
                this.PartCount = -1;
                return null;
            }
            // Part 1 always starts a fresh buffer, which discards bytes left over from an
            // abandoned message.
            if (this.Payload == null || partIndex == 1)
                this.Payload = new ReceivedFrameData();
            // The first part of a multi-part message carries one byte fewer of data: with
            // PayloadLength 10, part 1 of 3 copies 7 bytes and any other part copies 8.
            int extraByte = partIndex == 1 && partCount > 1 ? 1 : 0;
            int byteCount = extraByte != 0 ? frame.PayloadLength - 3 : frame.PayloadLength - 2;
            for (int i = 0; i < byteCount; ++i)
                this.Payload.Add(frame.GetValue());
            // Completes on the last part of the tracked sequence, or on a single-part frame (1 of
            // 1); the message type byte goes after the data before the factory builds the message.
            if ((sequenceNumber == this.FrameId && partIndex == partCount || partIndex == 1 && partIndex == partCount) && this.Factory != null)
            {
                this.Payload.WriteByte(messageType);
                message = this.Factory.CreateReceivedData(this.Payload);
                this.FrameId = -1;
                this.PartIndex = -1;
                this.PartCount = -1;
                this.Payload = null;
            }
            else
            {
                // Remember this part so that the next frame must be part + 1 of the same sequence.
                this.FrameId = sequenceNumber;
                this.PartIndex = partIndex;
                this.PartCount = partCount;
            }
        }
        catch (System.Exception ex)
        {
            // Read failures are logged and swallowed; the caller gets null and the tracker state
            // is left as it was.
            Log.Instance<FrameReassembler>(this).Error(ex.Message, ex);
        }
        return message;
    }

    /// <summary>
    /// Accepts a frame only if it starts a sequence (part 1), or continues the expected sequence at
    /// exactly the next part, and its index does not exceed its count. With expected id 5 at part
    /// 2: id 5 part 3 passes, id 5 part 4 fails, id 6 part 1 passes.
    /// </summary>
    public bool ValidateFrameSequence(
      int sequenceNumber,
      int partIndex,
      int partCount,
      int expectedId,
      int expectedPartIndex,
      int expectedPartCount)
    {
        this.SequenceValid = false;
        if (sequenceNumber != expectedId)
        {
            if (partIndex != 1)
            {
                // Stray continuation frames are dropped without logging when nothing is pending.
                if (this.HasPendingFrame)
                    Log.Instance<FrameReassembler>(this).ErrorFormat(ResourceText.GetString(19750), sequenceNumber, partIndex, partCount, expectedId, expectedPartIndex, expectedPartCount);
                return false;
            }
        }
        else if (partIndex != expectedPartIndex + 1)
        {
            if (this.HasPendingFrame)
                Log.Instance<FrameReassembler>(this).ErrorFormat(ResourceText.GetString(20011), sequenceNumber, partIndex, partCount, expectedId, expectedPartIndex, expectedPartCount);
            return false;
        }

        // Also rejects a part count of 0, since index 1 then exceeds it.
        if (partIndex > partCount)
        {
            if (this.HasPendingFrame)
                Log.Instance<FrameReassembler>(this).ErrorFormat(ResourceText.GetString(20139), sequenceNumber, partIndex, partCount, expectedId, expectedPartIndex, expectedPartCount);
            return false;
        }

        this.SequenceValid = true;
        return true;
    }
}
