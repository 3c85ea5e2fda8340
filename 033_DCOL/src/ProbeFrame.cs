/*
 * Decodes a probe frame by reading its single count byte only to log it. A failed read is logged
 * rather than thrown, and the frame's validity is then copied onto this message.
 */
using System;

using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

internal sealed class ProbeFrame : ReceivedFrameBase
{
    /// <summary>
    /// Constructs this message type from a generic DCOL packed frame
    /// </summary>
    public ProbeFrame(IFrameHandler frame)
        : base(frame, (ReceiverState)6)
    {
        byte value = 0;

        try
        {
            FrameAccessor.GetValue(frame, out value);
            Log.Instance<ProbeFrame>(this).DebugFormat("PositionCount:{0}", value);
        }
        catch (Exception ex)
        {
            Log.Instance<ProbeFrame>(this).Error(ex.Message, ex);
        }

        this.IsValid = frame.IsValid;
    }
}
