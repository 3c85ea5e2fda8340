using System.Threading;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Utilities
{
    /// <summary>
    /// A machine-wide event known by its name, for ClientEventListener's signalling between
    /// copies of the app. It lives beside its only user in WinCommon (the library), which can't
    /// reach the desktop app's own files. Named events are Windows-only: elsewhere creating one
    /// throws PlatformNotSupportedException.
    /// </summary>
    public class NamedEvent : EventWaitHandle
    {
        /// <summary>
        /// Opens the event of this name, creating it unset when no process holds it yet.
        /// </summary>
        public NamedEvent(string name, bool manualReset)
            : base(false, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset, name)
        {
        }
    }
}
