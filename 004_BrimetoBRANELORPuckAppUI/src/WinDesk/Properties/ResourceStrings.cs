namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Properties
{
    /// <summary>
    /// The message ids the app looks up through Vernacular's Catalog. An id's text is not written
    /// here: each id is its own name, a neutral token that the resource catalog
    /// (VernacularImplementation.resx) may translate.
    /// </summary>
    internal static class ResourceStrings
    {
        public const string kGNSSStatusApp = "kGNSSStatusApp";
        public const string kApplicationTitle = "kApplicationTitle";
        public const string kExit = "kExit";
    }
}
