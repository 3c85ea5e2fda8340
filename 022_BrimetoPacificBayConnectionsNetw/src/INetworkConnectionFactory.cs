/*
 * Declares a connection factory and scheme that builds a network connection from a URI, optionally
 * connecting it immediately.
 */
namespace Brimeto.PacificBay.Connections.Network
{
	using System;

	using Core;
	using Core.Schemes;

	public interface INetworkConnectionFactory : IConnectionFactory, IConnectionScheme
	{
		#region Methods/Functions
		INetworkConnection CreateSpecific(	Uri connectionUri, bool immediateConnect	);
		#endregion
	}
}
