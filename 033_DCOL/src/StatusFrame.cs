// ReSharper disable once CheckNamespace
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.Logging;

/// <summary>
/// Decodes a status frame into two boolean flags plus the frame timestamp.
/// </summary>
internal sealed class StatusFrame : DcolReceivedDataBase
{
    private StatusFrame.StatusFlags flags;

    public StatusFrame.StatusFlags Flags
    {
        get => this.flags;
        private set => this.flags = value;
    }

    public StatusFrame(FrameBuffer frame)
      : base(frame, FrameType.Status)
    {
        try
        {
            // The two leading values are read only to move the cursor to the flag bytes.
            FrameAccessor.GetValue(frame);
            FrameAccessor.GetValue(frame);
            this.Flags = new StatusFrame.StatusFlags();
            // A flag is true only when its byte is exactly 1; any other value gives false.
            this.Flags.Active = FrameAccessor.GetValue(frame) == 1;
            this.Flags.ExternalAntennaPresence = FrameAccessor.GetValue(frame) == 1;
            this.SetTimestamp(frame.Timestamp);
        }
        catch (System.Exception ex)
        {
            // On a read failure the object is still constructed, but Flags may be null and the
            // timestamp unset.
            Log.Instance<StatusFrame>(this).Error(ex.Message, ex);
        }
    }

    public class StatusFlags
    {
        private bool isEnabled;
        private bool isOverridden;

        public bool Active
        {
            get => this.isEnabled;
            set => this.isEnabled = value;
        }

        public bool ExternalAntennaPresence
        {
            get => this.isOverridden;
            set => this.isOverridden = value;
        }
    }
}
