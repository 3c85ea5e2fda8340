using Brimeto.GNSSDirect.Server;

/// <summary>
/// The receiver engine proxy through which this session reaches the receiver; created in the
/// constructor and cleared in Dispose.
/// </summary>
internal partial class AuthorizationSession
{
    private ReceiverEngineProxy engineProxy;
}
