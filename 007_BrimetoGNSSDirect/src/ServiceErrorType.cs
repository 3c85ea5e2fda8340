/*
 * Service error codes; Unknown is zero, the default for unset values.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum ServiceErrorType : int
    {
        Unknown = 0,
        Timeout,
        NotAuthorized,
        ClientNotSupported
    }
}
