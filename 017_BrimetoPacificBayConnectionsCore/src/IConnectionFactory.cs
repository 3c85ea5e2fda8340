/*
 * Builds connections, identifier URIs and display names from a connection URI or from its parsed
 * parameters, as UriParameters.Parse produces them, and is itself a connection scheme.
 */
using System;
using System.Collections.Generic;
using Brimeto.PacificBay.Connections.Core.Schemes;

namespace Brimeto.PacificBay.Connections.Core
{
    public interface IConnectionFactory : IConnectionScheme
    {
        IConnection Create(Uri connectionUri);
        IConnection Create(IDictionary<string, string> uriParameters);
        Uri ToIdentifier(Uri connectionUri);
        Uri ToIdentifier(IDictionary<string, string> uriParameters);
        string FriendlyName(IDictionary<string, string> uriParameters);
    }
}
