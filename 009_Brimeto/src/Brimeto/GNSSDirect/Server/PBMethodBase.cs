using System.Diagnostics;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Names the calling method, for argument exceptions.
    /// </summary>
    internal static class PBMethodBase
    {
        public static string GetCurrentMethod()
        {
            return new StackFrame(1).GetMethod()?.Name;
        }
    }
}
