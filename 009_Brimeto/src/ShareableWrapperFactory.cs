using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.Policies;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

/// <summary>
/// Factory that creates the GNSS engine server as a shareable wrapper.
/// </summary>
internal class ShareableWrapperFactory : IShareableWrapperFactory
{
    /// <summary>
    /// Create the GNSS engine server
    /// </summary>
    /// <param name="connectionFactory">Connection factory</param>
    /// <param name="engineFactory">Licensed GNSS engine factory</param>
    /// <param name="enableConnectionReuse">Whether a later client may share the first client's receiver connection</param>
    /// <param name="configurationPolicy">Policy for receiver configurations</param>
    /// <param name="operationPolicy">Policy for receiver operations</param>
    /// <returns>The created server</returns>
    public IShareableWrapper Create(IConnectionFactory connectionFactory, ILicensedGNSSEngineFactory engineFactory, bool enableConnectionReuse,
        IPolicy<IReceiverConfiguration> configurationPolicy, IPolicy<IReceiverOperation> operationPolicy)
    {
        // Every argument is passed through unchanged. The policies govern receiver configurations
        // and operations for the clients the server serves.
        return new GnssEngineServer(connectionFactory, engineFactory, enableConnectionReuse, configurationPolicy, operationPolicy);
    }
}
