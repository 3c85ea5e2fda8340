using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device.Framework.Frame;

/// <summary>
/// Unwraps frames carried inside a wrapper payload and rebuilds the inner messages
/// </summary>
internal sealed class FrameParser
{
    /// <summary>
    /// Builder state reported when a frame has been built
    /// </summary>
    private const FrameReceivedState BuiltState = (FrameReceivedState)1;

    #region Properties
    /// <summary>
    /// Get or set the header id of the current wrapper
    /// </summary>
    public int HeaderId
    {
        get { return m_headerId; }
        set { m_headerId = value; }
    }

    /// <summary>
    /// Get or set the sequence number of the current wrapper
    /// </summary>
    public int Sequence
    {
        get { return m_sequence; }
        set { m_sequence = value; }
    }

    /// <summary>
    /// Get or set the length of the current wrapper sequence
    /// </summary>
    public int Length
    {
        get { return m_length; }
        set { m_length = value; }
    }

    /// <summary>
    /// Get or set the unwrapped payload bytes
    /// </summary>
    private byte[] Payload
    {
        get { return m_payload; }
        set { m_payload = value; }
    }

    /// <summary>
    /// Get or set the builder of the inner frame
    /// </summary>
    private IFrameBuilder2 Builder
    {
        get { return m_builder; }
        set { m_builder = value; }
    }

    /// <summary>
    /// Get or set the factory creating messages from built frames
    /// </summary>
    private ReceivedFrameFactory Factory
    {
        get { return m_factory; }
        set { m_factory = value; }
    }

    /// <summary>
    /// Get or set whether the last sequence check passed
    /// </summary>
    private bool IsValidated
    {
        get { return m_isValidated; }
        set { m_isValidated = value; }
    }
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public FrameParser()
    {
        HeaderId = -1;
        Sequence = -1;
        Length = -1;
        Builder = null;
        Factory = new ReceivedFrameFactory();
        IsValidated = false;
    }

    /// <summary>
    /// Read the wrapper header and copy its payload
    /// </summary>
    /// <param name="frame">The wrapper frame</param>
    /// <returns>True if the header follows the expected sequence</returns>
    public bool ReadHeader(FrameBuffer frame)
    {
        // Header reading starts at index 4 of the buffer, skipping the bytes before the payload.
        frame.Index = 4;

        int headerId = frame.GetValue();
        int sequence = frame.GetValue();
        int length = frame.GetValue();

        // A rejected header resets the state and keeps only the new header id, so the next wrapper
        // with this id must start a new sequence at 0.
        if (!ValidateSequence(headerId, sequence, length, HeaderId, Sequence, Length))
        {
            // The read index is reset, Payload is emptied and any half-built frame is dropped.
            m_readIndex = 0;
            Payload = new byte[0];
            Builder = null;
            HeaderId = headerId;
            Sequence = -1;
            Length = -1;
            return false;
        }

        // Three header bytes (id, sequence, length) come off the payload length; a payload shorter
        // than 3 makes the count negative and the allocation throws.
        int count = frame.PayloadLength - 3;
        Payload = new byte[count];
        for (int i = 0; i < count; i++)
        {
            Payload[i] = frame.GetValue();
        }

        // Each accepted wrapper replaces Payload, and building restarts at its first byte; a
        // half-built frame stays in Builder and continues across wrappers of the same header id.
        if (headerId != HeaderId)
        {
            Builder = null;
        }
        m_readIndex = 0;
        HeaderId = headerId;
        Sequence = sequence;
        Length = length;
        return true;
    }

    /// <summary>
    /// Feed the payload bytes to the builder until a message is created
    /// </summary>
    /// <returns>The created message or null</returns>
    public ICapabilityReceivedMessage TryBuildFrame()
    {
        ICapabilityReceivedMessage message = null;
        bool building = true;

        try
        {
            while (building)
            {
                // TryBuildFrame needs a prior successful ReadHeader; while Payload is null the
                // read throws, and the error is logged with a null result.
                if (m_readIndex >= Payload.Length)
                {
                    building = false;
                }
                else
                {
                    if (Builder == null)
                    {
                        // A new assembler starts only after the previous frame was handed to the
                        // factory, so bytes split across wrappers build into one frame.
                        Builder = new FrameAssembler();
                    }

                    FrameReceivedState state = Builder.Build(Payload[m_readIndex]);
                    m_readIndex++;

                    // Bytes that do not complete a frame just advance the index.
                    if (state != BuiltState)
                    {
                        continue;
                    }

                    if (Builder.IsComplete && Factory != null)
                    {
                        message = Factory.CreateMessage(Builder);
                        // The builder is dropped after every completed frame, even when the
                        // factory returns null, and building then goes on with the next byte.
                        Builder = null;
                        if (message != null)
                        {
                            // Only one message is returned per call; unread bytes stay for the
                            // next call, from m_readIndex.
                            building = false;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Instance(this).Error(ex.Message, ex);
        }

        return message;
    }

    /// <summary>
    /// Check the header against the previous one
    /// </summary>
    public bool ValidateSequence(int headerId, int sequence, int length, int lastHeaderId, int lastSequence, int lastLength)
    {
        IsValidated = false;

        if (headerId == lastHeaderId)
        {
            // For the same header id the sequence must grow by exactly one, for example 2 after 1;
            // repeats and gaps are rejected.
            if (sequence != lastSequence + 1)
            {
                Log.Instance(this).ErrorFormat("Frame {0} sequence {1} of {2} does not follow frame {3} sequence {4} of {5}",
                    headerId, sequence, length, lastHeaderId, lastSequence, lastLength);
                return false;
            }
            // Sequence may equal length, so for length 3 the valid numbers are 0 to 3.
            if (sequence > length)
            {
                Log.Instance(this).ErrorFormat("Frame {0} sequence {1} exceeds length {2} (previous frame {3} sequence {4} of {5})",
                    headerId, sequence, length, lastHeaderId, lastSequence, lastLength);
                return false;
            }
        }
        else
        {
            // A change of header id while the last one had not reached its length is only warned
            // about; it does not reject the new header.
            if (lastSequence != lastLength)
            {
                Log.Instance(this).WarnFormat("Frame {0} was incomplete at sequence {1} of {2}",
                    lastHeaderId, lastSequence, lastLength);
            }
            // A new header id must start at sequence 0.
            if (sequence > 0)
            {
                Log.Instance(this).ErrorFormat("Frame {0} starts at sequence {1} of {2} (previous frame {3} sequence {4} of {5})",
                    headerId, sequence, length, lastHeaderId, lastSequence, lastLength);
                return false;
            }
            if (sequence > length)
            {
                Log.Instance(this).ErrorFormat("Frame {0} sequence {1} exceeds length {2} (previous frame {3} sequence {4} of {5})",
                    headerId, sequence, length, lastHeaderId, lastSequence, lastLength);
                return false;
            }
        }

        // IsValidated is true only when every check passes; it was cleared first so that any early
        // return leaves it false.
        IsValidated = true;
        return true;
    }

    /// <summary>
    /// Storage location for HeaderId property
    /// </summary>
    private int m_headerId;

    /// <summary>
    /// Storage location for Sequence property
    /// </summary>
    private int m_sequence;

    /// <summary>
    /// Storage location for Length property
    /// </summary>
    private int m_length;

    /// <summary>
    /// Storage location for Payload property
    /// </summary>
    private byte[] m_payload;

    /// <summary>
    /// Storage location for Builder property
    /// </summary>
    private IFrameBuilder2 m_builder;

    /// <summary>
    /// Storage location for Factory property
    /// </summary>
    private ReceivedFrameFactory m_factory;

    /// <summary>
    /// Storage location for IsValidated property
    /// </summary>
    private bool m_isValidated;

    /// <summary>
    /// Position of the next payload byte to build
    /// </summary>
    private int m_readIndex = -1;
}
