namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk
{
    /// <summary>
    /// The app's command line switches.
    /// </summary>
    public static class G5CommandLineArgs
    {
        /// <summary>
        /// Asks the running instance to shut down; the instance started with it then exits.
        /// </summary>
        public static readonly string[] CMD_SHUTDOWN = { "/shutdown", "-shutdown" };
    }
}
