/*
 * Maps an incoming frame's ID to a message class: 6 builds a ProbeFrame and 7 builds an
 * ExtendedStatusFrame. Exceptions from the cast or a constructor are logged and yield null. A
 * message that reports itself invalid is logged and discarded.
 */
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;

internal sealed class ReceivedDataFactory2
{
    public ReceivedDataFactory2()
    {

    }
    /// <summary>
    /// Returns complete implementation based on incoming frame type
    /// </summary>
    /// <param name="frame">
    /// Incoming frame
    /// </param>
    public IExtendedReceivedMessage CreateReceivedData(IFrameHandler frame)
    {
        IExtendedReceivedMessage result = null;
        try
        {
            int raw_id = ((IFrameReceivedData)frame).ID;

            {
                switch ((ReceiverState)raw_id)
                {
                    case (ReceiverState)0:
                        // Throwing here lets the catch below log ID 0 and return null. An ID with
                        // no case returns null without a log entry.
                        throw new System.InvalidOperationException("DCOLInputMsgType_Time not supported");
                    case (ReceiverState)6:
                        result = new ProbeFrame(frame);
                        break;
                    case (ReceiverState)7:
                        result = new ExtendedStatusFrame(frame);
                        break;
                }
            }
        }
        catch (System.Exception ex)
        {
            Brimeto.Logging.Log.Instance<ReceivedDataFactory2>(this).Error(ex.Message, ex);
        }

        // ensure result is valid data
        if (result == null || ((IBasicData)result).IsValid == true)
        {
        }
        else
        {
            // This cast cannot fail here, because a non-null result means the same cast already
            // succeeded in the try block.
            Brimeto.Logging.Log.Instance<ReceivedDataFactory2>(this).ErrorFormat("Could not convert data from frame:{0}", (ReceiverState)((IFrameReceivedData)frame).ID);
            result = null;
        }
        //
        return result;
    }
}
