/*
 * Internet connection error codes; None is zero and means no error, while Unknown is the last
 * value rather than zero.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum InternetConnectionError : int
    {
        None = 0,
        NotAuthorised,
        InvalidSettings,
        CannotOpenConnection,
        ServerNotResponding,
        NoNetworkAvailable,
        ConnectionDropped,
        WaitingForPosition,
        Unknown
    }
}
