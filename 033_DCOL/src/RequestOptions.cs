/*
 * Holds per-request settings: an enabled flag fixed at construction, a retry count, channel,
 * transport and frame objects, a payload and two byte values. The constructor sets retries to 3
 * and leaves every reference null and both bytes zero until a caller assigns them.
 */
using System;

internal sealed class RequestOptions
{
    public const int DefaultRetryCount = 3;

    public const int TimeoutSeconds = 12;

    public const int MaxAttempts = 3;

    public const int ReadAttempts = 3;

    /// <summary>
    /// Only the constructor can set this.
    /// </summary>
    public bool IsEnabled { get; private set; }

    public int MaxRetries { get; set; }

    public ReceiverEventRelay PrimaryChannel { get; set; }

    public ReceiverInfo2 SecondaryChannel { get; set; }

    public ReceiverFeatures Transport { get; set; }

    public byte[] Payload { get; set; }

    public StatusReport Serializer { get; set; }

    public StatusFrame Validator { get; set; }

    public AsciiFrame Logger { get; set; }

    public byte Flags { get; set; }

    public byte Mode { get; set; }

    public RequestOptions(bool isEnabled)
    {
        IsEnabled = isEnabled;
        // This is a literal 3 that matches DefaultRetryCount, so changing that constant does not
        // change this starting value.
        MaxRetries = 3;
        PrimaryChannel = null;
        SecondaryChannel = null;
        Transport = null;
        Payload = null;
        Serializer = null;
        Validator = null;
        Logger = null;
        Flags = 0;
        Mode = 0;
    }
}
