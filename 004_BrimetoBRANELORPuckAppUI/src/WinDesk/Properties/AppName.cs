namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Properties
{
    /// <summary>
    /// Comments handed to Vernacular's Catalog with a message: the app a message belongs to. Each
    /// is its own name, a neutral token.
    /// </summary>
    internal static class AppName
    {
        public const string GPS_PUCK = "GPS_PUCK";
    }
}
