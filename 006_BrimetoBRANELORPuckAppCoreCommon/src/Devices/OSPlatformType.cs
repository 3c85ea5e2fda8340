/*
 * Lists operating systems; None is zero and so is the default value.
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
}
