/*
 * Enumerations for the correction code: the kind of internet server, how a base source is
 * selected, and the reason an internet connection failed.
 */
namespace Brimeto.PacificBay.GNSS.Corrections
{
    public enum InternetServerType
    {
        None,
        Direct,
        NTRIP,
        RTX,
    }

    //  =============================================================================

    public enum SourceBaseType
    {
        Auto,
        SingleBase,
        VRS,
    }

    //  =============================================================================

    public enum InternetConnectionError
    {
        /// <summary>
        /// Only this enum gives explicit values, so each error keeps the same integer when it is
        /// cast to or from int, even if members are reordered.
        /// </summary>
        None = 0,
        NotAuthorised = 1,
        InvalidSettings = 2,
        CannotOpenConnection = 3,
        ServerNotResponding = 4,
        NoNetworkAvailable = 5,
        ConnectionDropped = 6,
        WaitingForPosition = 7,
    }

    //  =============================================================================
}
