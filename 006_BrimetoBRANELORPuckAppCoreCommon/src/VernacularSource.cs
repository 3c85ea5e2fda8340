namespace Brimeto.BRANELOR.PuckApp.Core.Common
{
    /// <summary>
    /// Names of the message sources handed to Vernacular's Catalog as the comment of a lookup.
    /// </summary>
    public static class VernacularSource
    {
        public const string CentimetrixPuckApp = "CentimetrixPuckApp";
    }
}
