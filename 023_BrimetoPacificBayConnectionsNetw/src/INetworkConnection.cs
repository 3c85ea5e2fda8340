/*
 * Network connection contract: IConnection plus a connected flag and operations to accept, connect
 * by address, port or URI, and disconnect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;

namespace Brimeto.PacificBay.Connections.Network
{
    public interface INetworkConnection : IConnection
    {
        Boolean IsConnected
        {
            get;
        }

        Boolean Accept(TcpClient client);
        Boolean Connect();
        Boolean Connect(IPAddress address, Int32 port);
        Boolean Connect(Uri uri);
        void Disconnect();
    }
}
