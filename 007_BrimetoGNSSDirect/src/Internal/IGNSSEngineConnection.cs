/*
 * Hook that connects using a located service Uri and receiver details.
 */
using System;

namespace Brimeto.GNSSDirect.Internal
{
    internal interface IGNSSEngineConnection
    {
        void Connect(Uri serviceLocation, Uri connectionDetails);
        void OnDisconnectFromService();
    }
}
