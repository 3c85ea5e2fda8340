using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

/// <summary>
/// Receive settings frame whose value length depends on the settings mode
/// </summary>
internal sealed class SettingsMessage : DcolReceivedDataBase
{
    #region Enums
    /// <summary>
    /// Settings mode
    /// </summary>
    public enum SettingsMode : int
    {
        Idle = 1,
        Manual = 3,
        Automatic = 5,
        Test = 6
    }

    /// <summary>
    /// Settings priority
    /// </summary>
    public enum Priority : int
    {
        None = 0,
        Low = 1,
        High = 2
    }
    #endregion

    /// <summary>
    /// Frame type identifier of this frame
    /// </summary>
    private const ushort FrameTypeId = 182;

    #region Properties
    /// <summary>
    /// Get the settings
    /// </summary>
    public SettingsData Settings
    {
        get { return m_settings; }
        private set { m_settings = value; }
    }
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public SettingsMessage(FrameBuffer frame)
        : base(frame, (FrameType)FrameTypeId)
    {
        try
        {
            Settings = new SettingsData();
            // The mode byte decides how many value bytes follow; it is cast without a range check.
            Settings.Mode = (SettingsMode)FrameAccessor.GetValue(frame);

            // A mode not listed here leaves Value null, but the timestamp is still set.
            switch (Settings.Mode)
            {
                case SettingsMode.Idle:
                    // Idle carries 15 bytes, Manual and Automatic 3, and Test 16; changing one of
                    // these counts shifts every later read.
                    Settings.Value = FrameAccessor.GetValue(frame, 15);
                    break;
                case SettingsMode.Manual:
                    Settings.Value = FrameAccessor.GetValue(frame, 3);
                    break;
                case SettingsMode.Automatic:
                    Settings.Value = FrameAccessor.GetValue(frame, 3);
                    break;
                case SettingsMode.Test:
                    Settings.Value = FrameAccessor.GetValue(frame, 16);
                    break;
            }

            SetTimestamp(frame.Timestamp);
        }
        catch (Exception ex)
        {
            Log.Instance(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Storage location for Settings property
    /// </summary>
    private SettingsData m_settings;

    /// <summary>
    /// Settings mode and its raw value
    /// </summary>
    public class SettingsData
    {
        public SettingsMode Mode { get; set; }
        public byte[] Value { get; set; }
    }
}
