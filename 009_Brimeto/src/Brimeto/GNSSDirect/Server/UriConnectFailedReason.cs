/*
 * Lists why connecting to a URI failed; Unknown is the zero default.
 */
namespace Brimeto.GNSSDirect.Server
{
	public enum UriConnectFailedReason
	{
		Unknown,
		FailedToOpen,
		FailedToConnect,
		TimeoutOccurred,
		NotAuthorized,
		BadUri
	}
}
