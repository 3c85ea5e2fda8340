/*
 * Network factory whose CreateSpecific returns an INetworkConnection and takes an immediateConnect
 * flag that defaults to false.
 */
using System;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;

namespace Brimeto.PacificBay.Connections.Network
{
    public interface INetworkConnectionFactory : IConnectionFactory, IConnectionScheme
    {
        new INetworkConnection CreateSpecific(Uri connectionUri, Boolean immediateConnect = false);
    }
}
