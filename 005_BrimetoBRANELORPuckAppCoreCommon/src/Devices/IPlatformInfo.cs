/*
 * Reports the operating system as an enum, whose zero value is None, together with a hardware
 * version string.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Devices
{
    public enum OSPlatformType
    {
        None,
        WinDesk,
        Android,
        iOS
    }

    public interface IPlatformInfo
    {
        OSPlatformType OSPlatform { get; }
        string HardwareVersion { get; }
    }
}
