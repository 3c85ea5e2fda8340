/*
 * Builds a capability message for an incoming frame by switching on its ID. Each of the eleven
 * listed IDs, from 1 to 48, has its own frame class, ID 0 throws, and any other ID leaves the
 * result null. Construction runs inside one try block, so a failing cast or constructor is logged
 * and produces null instead of propagating. A message that is built but reports IsValid false is
 * logged with its ID and discarded. As a result, callers receive either null or a message whose
 * IsValid is true.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;

internal sealed class ReceivedFrameFactory
{
    public ReceivedFrameFactory()
    {

    }
    /// <summary>
    /// Returns complete implementation based on incoming frame type
    /// </summary>
    /// <param name="frame">
    /// Incoming frame
    /// </param>
    public ICapabilityReceivedMessage CreateMessage(IFrameBuilder2 frame)

    {
        ICapabilityReceivedMessage result = null;
        try
        {
            // The frame must also implement IFrameReceivedData. If it does not, this cast throws,
            // the exception is caught below, and the method returns null.
            int raw_id = ((IFrameReceivedData)frame).ID;
            {
                switch ((ReceiverCapability)raw_id)
                {
                    case (ReceiverCapability)0:
                        // Throwing for ID 0 makes the catch log an error and return null. IDs with
                        // no case also return null, but without any log entry.
                        throw new InvalidOperationException("Message type not supported");
                    case (ReceiverCapability)1:
                        result = new HeaderFrame(frame);
                        break;
                    case (ReceiverCapability)2:
                        result = new DoubleValueTripleFrame(frame);
                        break;
                    case (ReceiverCapability)8:
                        result = new ByteDoubleFrame(frame);
                        break;
                    case (ReceiverCapability)9:
                        result = new SingleValueQuadFrame(frame);
                        break;
                    case (ReceiverCapability)10:
                        result = new ReadingFrame(frame);
                        break;
                    case (ReceiverCapability)12:
                        result = new MultiChannelFrame(frame);
                        break;
                    case (ReceiverCapability)16:
                        result = new MeasurementFrame(frame);
                        break;
                    case (ReceiverCapability)33:
                        result = new EntryListFrame(frame);
                        break;
                    case (ReceiverCapability)34:
                        result = new RecordListFrame(frame);
                        break;
                    case (ReceiverCapability)38:
                        result = new ConditionalPayloadFrame(frame);
                        break;
                    case (ReceiverCapability)48:
                        result = new ItemBlockFrame(frame);
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ReceivedFrameFactory>(this).Error(ex.Message, ex);
        }

        // ensure result is valid data
        if (result == null || ((IBasicData)result).IsValid == true)
        {
        }
        else
        {
            // The ID is cast to ReceiverCapability so the log shows the enum name. For a value
            // with no member, the plain number is shown instead.
            Log.Instance<ReceivedFrameFactory>(this).ErrorFormat("Could not convert data from frame:{0}", (ReceiverCapability)((IFrameReceivedData)frame).ID);
            // Discarding here means a message whose IsValid is false is never returned to the
            // caller, even though its constructor completed.
            result = null;
        }

        //
        return result;
    }
}
