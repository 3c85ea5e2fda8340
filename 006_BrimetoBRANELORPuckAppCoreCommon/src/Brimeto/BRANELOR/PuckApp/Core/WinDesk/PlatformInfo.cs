/*
 * Reports the Windows desktop platform and a fixed "Unknown" hardware version.
 */
using Brimeto.BRANELOR.PuckApp.Core.Common.Devices;

namespace Brimeto.BRANELOR.PuckApp.Core.WinDesk
{
    public class PlatformInfo : IPlatformInfo
    {
        public OSPlatformType OSPlatform => OSPlatformType.WinDesk;
        public string HardwareVersion => "Unknown";
    }
}
