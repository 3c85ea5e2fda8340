/*
 * Decodes a status report whose payload has a fixed leading part followed by up to four optional
 * trailing groups. Each group is read only while unread payload bytes remain. Values start as zero
 * defaults in locals and are filled in order. They are copied into a new StatusData only after all
 * reads succeed, so an exception leaves Data null and the timestamp unset. Two flags are derived
 * from which groups were present, not read from the frame.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

/// <summary>
/// Receive status report frame
/// </summary>
internal sealed class StatusReport : DcolReceivedDataBase
{
    #region Enums
    /// <summary>
    /// Status codes of the report
    /// </summary>
    public enum StatusCode : byte
    {
        Ready = 1,
        Busy = 2
    }
    #endregion

    /// <summary>
    /// Default threshold value
    /// </summary>
    public const double DefaultThreshold = 0.15;

    /// <summary>
    /// Frame type identifier of this frame
    /// </summary>
    private const ushort FrameTypeId = 65;

    #region Properties
    /// <summary>
    /// Get the status data
    /// </summary>
    public StatusData Data
    {
        get { return m_data; }
        private set { m_data = value; }
    }
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public StatusReport(FrameBuffer frame)
        : base(frame, (FrameType)FrameTypeId)
    {
        // Defaults are zero or false, so a shorter payload leaves the missing trailing fields at
        // these values.
        byte kind = 0;
        short sequence = 0;
        short level = 0;
        short mode = 0;
        short phase = 0;
        short offset = 0;
        short limit = 0;
        bool enabled = false;
        short threshold = 0;
        byte code = 0;
        byte status = 0;
        short gain = 0;
        short bias = 0;
        byte flags = 0;
        bool locked = false;
        short reading = 0;

        try
        {
            FrameAccessor.GetValue(frame, out kind);
            FrameAccessor.GetValue(frame, out sequence);
            FrameAccessor.GetValue(frame, out level);
            FrameAccessor.GetValue(frame, out mode);
            FrameAccessor.GetValue(frame, out phase);

            // Index - 4 treats position 4 as the start of the payload, so it counts the payload
            // bytes already consumed. Each optional read happens only while that count is below
            // PayloadLength.
            if (frame.PayloadLength > (frame.Index - 4))
            {
                FrameAccessor.GetValue(frame, out offset);
            }
            if (frame.PayloadLength > (frame.Index - 4))
            {
                FrameAccessor.GetValue(frame, out limit);
            }
            if (frame.PayloadLength > (frame.Index - 4))
            {
                FrameAccessor.GetValue(frame, out threshold);
            }

            if (frame.PayloadLength > (frame.Index - 4))
            {
                // These five values are guarded by one length check before the first of them,
                // unlike the single-field checks above.
                FrameAccessor.GetValue(frame, out code);
                FrameAccessor.GetValue(frame, out status);
                FrameAccessor.GetValue(frame, out gain);
                FrameAccessor.GetValue(frame, out bias);
                FrameAccessor.GetValue(frame, out flags);
                // This flag becomes HasExternalBattery. It ends true only when this group is
                // present and the threshold read earlier is non-zero. For example, a payload that
                // ends right after the threshold leaves it false.
                enabled = true;

                if (threshold == 0)   // A zero threshold disables the report
                    enabled = false;
            }

            if (frame.PayloadLength > (frame.Index - 4))
            {
                FrameAccessor.GetValue(frame, out reading);
                // A trailing reading overrides the group above. Whenever this last value is
                // present, HasExternalBattery ends false and HasInternalBattery true, whatever the
                // threshold was.
                enabled = false;
                locked = true;
            }

            // StatusData is created only after every read, so its properties never mix values from
            // a partly read frame.
            Data = new StatusData();

            Data.ChargeState = kind;
            Data.Sequence = sequence;
            Data.ExternalPowerLevel = level;
            Data.Mode = mode;
            Data.Phase = phase;
            Data.InternalBatteryDeadLevel = offset;
            Data.ExternalBatteryDeadLevel = limit;
            Data.HasExternalBattery = enabled;
            // The local named threshold is the value exposed as ExternalBatteryLevel, and offset
            // and limit become the two dead-level properties.
            Data.ExternalBatteryLevel = threshold;
            Data.Code = code;
            Data.Status = status;
            Data.Gain = gain;
            Data.Bias = bias;
            Data.Flags = flags;
            Data.HasInternalBattery = locked;
            Data.InternalBatteryLevel = reading;

            SetTimestamp(frame.Timestamp);
        }
        catch (Exception ex)
        {
            Log.Instance(this).Error(ex.Message, ex);
        }

    }    // End Constructor

    /// <summary>
    /// Storage location for Data property
    /// </summary>
    private StatusData m_data;

    /// <summary>
    /// Values carried by the status report
    /// </summary>
    public class StatusData
    {
        public byte ChargeState { get; set; }
        public short Sequence { get; set; }
        public short ExternalPowerLevel { get; set; }
        public short Mode { get; set; }
        public short Phase { get; set; }
        public short InternalBatteryDeadLevel { get; set; }
        public short ExternalBatteryDeadLevel { get; set; }
        public bool HasExternalBattery { get; set; }
        public short ExternalBatteryLevel { get; set; }
        public byte Code { get; set; }
        public byte Status { get; set; }
        public short Gain { get; set; }
        public short Bias { get; set; }
        public byte Flags { get; set; }
        public bool HasInternalBattery { get; set; }
        public short InternalBatteryLevel { get; set; }
    }

}    // End class StatusReport
