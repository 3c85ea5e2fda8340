/*
 * Exposes the device's operating system and its hardware version string.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Devices
{
    public interface IPlatformInfo
    {
        OSPlatformType OSPlatform { get; }

        string HardwareVersion { get; }
    }
}
