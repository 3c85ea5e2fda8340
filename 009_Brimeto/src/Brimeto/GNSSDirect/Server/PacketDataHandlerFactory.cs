using Brimeto.GNSSDirectServer.WinDesk;

namespace Brimeto.GNSSDirect.Server
{
    public class PacketDataHandlerFactory
    {
        /// <summary>
        /// Return the Packet Data Handler appropriate for the passed protocol
        /// </summary>
        /// <param name="protocolType"></param>
        /// <param name="connection"></param>
        /// <param name="gnssManager"></param>
        /// <returns></returns>
        internal static PacketDataHandler CreateHandler(byte protocolType, IClientConnection connection, GNSSEngineManager gnssManager)
        {
            PacketDataHandler pDataHandler = null;

            // Protocol 1 maps to ClientSession2 and protocol 2 maps to ClientSession. Any other
            // value returns null, so callers must handle a null handler.
            switch (protocolType)
            {
                case 1:
                    pDataHandler = new ClientSession2(connection, gnssManager);
                    break;

                case 2:
                    pDataHandler = new ClientSession(connection, gnssManager);
                    break;
            }

            return pDataHandler;
        }
    }
}
