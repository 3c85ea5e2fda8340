using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Utilities
{
    /// <summary>
    /// Turns the name of a position source (a connection or a receiver's device id) into the name
    /// shown to the user: its translation where the catalog has one, else the name as it is.
    /// </summary>
    public static class PositionSourceNameConverter
    {
        public static string Convert(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;
            return Catalog.GetString(name);
        }
    }
}
