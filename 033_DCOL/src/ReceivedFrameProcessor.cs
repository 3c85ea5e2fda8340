/*
 * Wraps a received frame buffer, taking the frame type from the buffer's ID and copying its
 * timestamp.
 */
using System;

using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Frame;

sealed class ReceivedFrameProcessor : DcolReceivedDataBase
{
    public ReceivedFrameProcessor(FrameBuffer data)
        : base((FrameType)((IFrameReceivedData)data).ID)
    {
        // Timestamp errors are logged, not rethrown, so construction still completes.
        try
        {
            SetTimestamp(data.Timestamp);
        }
        catch (Exception ex)
        {
            Log.Instance<ReceivedFrameProcessor>(this).Error(ex.Message, ex);
        }
    }
}
