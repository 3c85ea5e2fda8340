/*
 * Wraps an accepted TCP client in a network connection and starts the inherited connection
 * handling on it, logging any exception rather than passing it to the caller.
 */
using System;
using System.Net.Sockets;
using Brimeto.GNSSDirect.Server;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Network;

internal class GnssTcpSession : ClientConnection
{
    public GnssTcpSession(GNSSEngineManager engineManager, int id) : base(engineManager, id)
    {
    }

    public void HandleConnection(TcpClient client)
    {
        try
        {
            NetworkConnection connection = new NetworkConnection(Messages.ayb(23108));
            connection.Accept(client);
            // Runs only after Accept returns; if construction or Accept throws, Start is skipped.
            base.Start(connection);
        }
        catch (Exception ex)
        {
            Log.Instance<GnssTcpSession>(this).Error(ex.Message, ex);
        }
    }
}
