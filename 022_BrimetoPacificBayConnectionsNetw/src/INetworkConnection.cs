/*
 * Declares the members a network connection adds to a general connection: a connection-state flag,
 * accepting a TCP client, several connect overloads, and disconnect.
 */
namespace Brimeto.PacificBay.Connections.Network
{
	using System;
	using System.Net;
	using System.Net.Sockets;

	using Brimeto.PacificBay.Connections.Core;

	public interface INetworkConnection : IConnection
	{
		#region Properties
		bool IsConnected
		{ get; }
		#endregion

		#region Methods/Functions
		bool Accept(TcpClient client);

		bool Connect();

		bool Connect(IPAddress address, int port);

		bool Connect(Uri uri);

		void Disconnect();
		#endregion
	}
}
