using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;
using Brimeto.PacificBay.Connections.Serial;
using RJCP.IO.Ports;

namespace Brimeto.PacificBay.Connections.GNSS.Internal
{
    /// <summary>
    ///     Factory class/implementation tied to Brimeto
    ///     internal GNSS devices.
    /// </summary>
    public class InternalGNSSConnectionFactory : IConnectionFactory, IConnectionScheme
    {
        /// <summary>
        ///     The scheme associated with this connection factory.
        /// </summary>
        public static ConnectionScheme Scheme
        {
            get { return _scheme; }
        }

        /// <summary>
        ///     The supported schemes of a connection.
        /// </summary>
        public IEnumerable<string> SupportedSchemes
        {
            get { return _scheme.SupportedSchemes; }
        }

        /// <summary>
        ///     The default scheme of a connection.
        /// </summary>
        public string DefaultScheme
        {
            get { return _scheme.DefaultScheme; }
        }

        ///<summary>
        ///     Create the connection.
        /// </summary>
        /// <param name="connectionUri">The <see cref="Uri" />.</param>
        /// <returns>
        ///     A resulting <see cref="IConnection" />.
        /// </returns>
        public IConnection Create(Uri connectionUri)
        {
            // The URI is not read; the port always comes from a fresh discovery.
            return Create(ResolveParameters());
        }

        /// <summary>
        ///     Create the connection.
        /// </summary>
        /// <param name="uriParameters">The query parameters to use to create the proper connection.</param>
        /// <returns>
        ///     A resulting <see cref="IConnection" />.
        /// </returns>
        public IConnection Create(IDictionary<string, string> uriParameters)
        {
            // The passed parameters are ignored and the port is re-resolved by discovery, so the
            // connection targets whichever receiver discovery lists first at call time.
            var parameters = ResolveParameters();

            // Only the "portid" key of the discovered serial URI is needed to open the port.
            if (!parameters.ContainsKey("portid"))
            {
                throw new UriFormatException("Unable to create connection.");
            }

            // The receiver is opened at a fixed 38400 baud.
            var serialPortStream = new SerialPortStream(parameters["portid"], 38400);

            // The settings repeat the 38400 baud so they match the stream; the 30000 value is
            // passed through as given.
            var settings = new SerialPortStreamConnectionSettings(38400, Parity.None, 30000);

            return new SerialPortStreamConnection(serialPortStream, settings);
        }

        /// <summary>
        ///     Get the identifier for this connection (this is used in a <see cref="ConnectionManager" />
        ///     to determine if a connection already exist or not).
        /// </summary>
        /// <param name="connectionUri">The <see cref="Uri" />.</param>
        /// <returns>A <see cref="Uri" /> that uniquely identifies a connection.</returns>
        public Uri ToIdentifier(Uri connectionUri)
        {
            // Only "internal" or "int" URIs are accepted, even though the identifier itself is
            // built from discovery rather than from the URI.
            if (!_scheme.IsValid(connectionUri))
            {
                throw new UriFormatException("Expected scheme to be 'int' or 'internal'");
            }

            return ToIdentifier(UriParameters.Parse(connectionUri));
        }

        /// <summary>
        ///     Get the identifier for this connection (this is used in a <see cref="ConnectionManager" />
        ///     to determine if a connection already exist or not).
        /// </summary>
        /// <param name="uriParameters">The query parameters to use to create the proper connection identifier.</param>
        /// <returns>A <see cref="Uri" /> that uniquely identifies a connection.</returns>
        public Uri ToIdentifier(IDictionary<string, string> uriParameters)
        {
            // The identifier names the serial port, so two URIs resolving to the same port produce
            // the same identifier.
            var parameters = ResolveParameters();

            return new Uri(string.Format("serial:///portid:{0}", parameters["portid"]));
        }

        /// <summary>
        ///     Generate a friendly display name for this connection based
        ///     upon the connection query parameters.
        /// </summary>
        /// <param name="uriParameters">The query parameters to use to create the friendly name.</param>
        /// <returns>A friendly name.</returns>
        public string FriendlyName(IDictionary<string, string> uriParameters)
        {
            var parameters = ResolveParameters();
            // For a port named COM3 this gives "Internal GNSS (COM3)".
            return string.Format("Internal GNSS ({0})", parameters["portid"]);
        }

        private IDictionary<string, string> ResolveParameters()
        {
            var devices = InternalGNSSDiscovery.Discover();

            if (devices == null)
            {
                // Discover returns null rather than an empty dictionary when nothing matches, so
                // null is the "no receiver" case here.
                throw new InvalidOperationException("Could not resolve query to an internal receiver port.");
            }

            // Only the first entry is used.
            var first = devices.First();

            return UriParameters.Parse(first.Value);
        }

        private static ConnectionScheme _scheme = new ConnectionScheme(new[] { "internal", "int" });

    }
}
