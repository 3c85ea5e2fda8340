using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Utilities
{
    /// <summary>
    /// Symbols shown in place of a value, looked up through the Vernacular catalog so a
    /// translation can change them.
    /// </summary>
    public static class VernacularSymbols
    {
        /// <summary>
        /// Shown for a value that is not known, e.g. no position or no receiver time.
        /// </summary>
        public static string UnknownValueSymbol
        {
            get { return Catalog.GetString("--", "Shown for an unknown value"); }
        }

        /// <summary>
        /// The shorter mark for an unknown value, e.g. the accuracy on the home screen.
        /// </summary>
        public static string UnknownSymbol
        {
            get { return Catalog.GetString("?", "Shown for an unknown value"); }
        }
    }
}
