using System;

namespace Brimeto.GNSSDirect.Server.v1
{
	/// <summary>
	/// The client's request to connect to the receiver at ConnectionUri.
	/// </summary>
	public class ConnectRequest : IServerRequest
	{
		public Uri ConnectionUri { get; private set; }

		public ConnectRequest(Uri connectionInfo)
		{
			if (connectionInfo == null)
			{
				throw new ArgumentNullException(nameof(connectionInfo));
			}
			ConnectionUri = connectionInfo;
		}
	}
}
