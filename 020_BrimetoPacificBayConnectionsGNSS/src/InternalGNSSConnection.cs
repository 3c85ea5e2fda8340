/*
 * Connects to an internal GNSS source over TCP by specializing NetworkConnection. The constructors
 * pass an address or URI, an immediate-connect flag and a name to the base class. ResolveUri turns
 * a URI into an address, port and socket type, and OpenStream builds a TCP stream from that
 * resolved result. OpenStream needs resolution to have produced a value first, because a null
 * ResolvedUri is thrown as an error. UDP and unknown schemes are rejected at both steps.
 */
using System;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Network;
using System.Net;
using System.IO;
using Brimeto.PacificBay.Connections.Network.Streams;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.GNSS.Core;

namespace Brimeto.PacificBay.Connections.GNSS.Internal
{

    public class InternalGNSSConnection : NetworkConnection
    {
        public InternalGNSSConnection() : base("InternalGNSSConnection") { }

        public InternalGNSSConnection(Uri uri) : base(uri, false, "InternalGNSSConnection") { }

        public InternalGNSSConnection(Uri uri, bool immediateConnect) : base(uri, immediateConnect, "InternalGNSSConnection") { }

        public InternalGNSSConnection(IPAddress address, int port, string name) : base(address, port, false, name) { }

        public InternalGNSSConnection(IPAddress address, int port, bool immediateConnect) : base(address, port, immediateConnect, "InternalGNSSConnection") { }

        public InternalGNSSConnection(IPAddress address, int port, bool immediateConnect, string name) : base(address, port, immediateConnect, name) { }


        protected override NetworkConnection.ConnectionInfo ResolveUri(Uri uri)
        {
            NetworkConnection.ConnectionInfo connectionInfo = null;

            switch (uri.Scheme.ToLowerInvariant())
            {
                case "udp":
                    throw new NotSupportedException();

                case "tcp":
                case "http":
                    connectionInfo = new NetworkConnection.ConnectionInfo(IPAddressHelper.FromUri(uri), uri.Port, NetworkConnection.DataSocketType.Tcp);
                    break;

                default:
                    throw new NotSupportedException();
            }

            return connectionInfo;
        }


        protected override Stream OpenStream()
        {
            // Any previous stream is closed first, so reopening does not leave an earlier socket
            // open alongside the new one.
            CloseStream();

            try
            {
                var uriInfo = ResolvedUri;

                if (uriInfo == null)
                    throw new NullReferenceException("uri");
                
                Stream stream = null;

                switch (uriInfo.DataSocket)
                {
                    case DataSocketType.None:
                    case DataSocketType.Udp:
                        throw new NotSupportedException();

                    case DataSocketType.Tcp:
                        stream = new TCPSocketStream(uriInfo.Address, uriInfo.Port);
                        break;

                    default:
                        throw new NotSupportedException();
                }

                return stream;
            }
            catch (Exception e)
            {
                // Failures are logged and then rethrown unchanged, so callers still see the
                // original exception.
                Log.Instance<InternalGNSSConnection>(this).Error(e.Message, e);
                throw;
            }
        }
    }
}
