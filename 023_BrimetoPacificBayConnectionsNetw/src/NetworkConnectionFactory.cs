using System;
using System.Collections.Generic;

using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;

namespace Brimeto.PacificBay.Connections.Network
{
	/// <summary>
	/// A factory for creating network connections.
	/// </summary>
	public class NetworkConnectionFactory : INetworkConnectionFactory
	{
		#region Fields 

		/// <summary>
		/// Shared by all factories; only these three schemes pass ToIdentifier.
		/// </summary>
		private static ConnectionScheme _scheme = new ConnectionScheme(new string[] { "tcp", "http", "udp" });

		#endregion Fields 

		#region Properties (Static)

		/// <summary>
		/// Connection scheme.
		/// </summary>
		public static ConnectionScheme Scheme
		{
			get => _scheme;
		}

		#endregion Properties (Static)

		#region Properties (IConnectionScheme)

		/// <summary>
		/// Supported connection URI schemes.
		/// </summary>
		public IEnumerable<string> SupportedSchemes
		{
			get => _scheme.SupportedSchemes;
		}

		/// <summary>
		/// Default connection URI scheme.
		/// </summary>
		public string DefaultScheme
		{
			get => _scheme.DefaultScheme;
		}

		#endregion Properties (IConnectionScheme) 

		#region Methods

		/// <summary>
		/// Creates a connection using a connection URI.
		/// </summary>
		/// <param name="connectionUri">Connection URI.</param>
		/// <returns>The connection.</returns>
		public IConnection Create(Uri connectionUri)
		{
			return CreateSpecific(connectionUri, false);
		}

		/// <summary>
		/// Creates a connection using parameters.
		/// </summary>
		/// <param name="uriParameters">Connection parameters.</param>
		/// <returns>The connection.</returns>
		public IConnection Create(IDictionary<string, string> uriParameters)
		{
			return CreateSpecific(ToIdentifier(uriParameters), false);
		}

		/// <summary>
		/// Creates a network connection using a connection URI.
		/// </summary>
		/// <param name="connectionUri">Connection URI.</param>
		/// <param name="immediateConnect">Whether or not the connection should be opened immediately.</param>
		/// <returns>The connection.</returns>
		public virtual INetworkConnection CreateSpecific(Uri connectionUri, bool immediateConnect)
		{
			// Parsing and rebuilding validates the scheme and resolves the host before a
			// connection is built.
			var identifier = ToIdentifier(connectionUri);
			if (identifier == null)
			{
				throw new UriFormatException("Unable to construct real uri scheme.");
			}
			// With immediateConnect true the constructor connects at once, and a connection
			// failure surfaces from here as an exception.
			return new NetworkConnection(identifier, immediateConnect, "NetworkConnectionFactory");
		}

		/// <summary>
		/// Converts a connection string into a connection URI. This method is typically used to validate connection strings 
		///		before using them with <see cref="Create(Uri)"/>.
		/// </summary>
		/// <param name="connectionUri">Connection URI.</param>
		/// <returns>A valid connection URI.</returns>
		public Uri ToIdentifier(Uri connectionUri)
		{
			return ToIdentifier(UriParameters.Parse(connectionUri));
		}

		/// <summary>
		/// Converts connection parameters into a valid connection URI.
		/// </summary>
		/// <param name="uriParameters">Connection parameters.</param>
		/// <returns>A valid connection URI.</returns>
		public Uri ToIdentifier(IDictionary<string, string> uriParameters)
		{
			if (uriParameters == null)
			{
				throw new ArgumentNullException();
			}

			string scheme;
			if (!uriParameters.TryGetValue("scheme", out scheme))
			{
				throw new ArgumentException("Mandatory parameter is missing.");
			}
			if (!_scheme.IsValid(scheme))
			{
				throw new UriFormatException("Expected scheme to be 'tcp', 'udp' or 'http'.");
			}
			string host;
			if (!uriParameters.TryGetValue("host", out host))
			{
				throw new ArgumentException("Mandatory parameter is missing.");
			}
			string port;
			// Port is optional. When it is absent the URI carries none and System.Uri uses the
			// scheme default.
			uriParameters.TryGetValue("port", out port);

			// NOTE: We check for host resolution to ensure we don't publish something that we can't connect to
			if (IPAddressHelper.FromHost(host) == null)
			{
				throw new UriFormatException(string.Format("Could not resolve {0}.", host));
			}

			return new Uri(string.Format("{0}://{1}{2}", scheme, host, !string.IsNullOrEmpty(port) ? ":" + port : ""));
		}

		/// <summary>
		/// Converts a connection string into a string ready to present to the user.
		/// </summary>
		/// <param name="uriParameters">Connection parameters.</param>
		/// <returns>User friendly string.</returns>
		public string FriendlyName(IDictionary<string, string> uriParameters)
		{
			if (uriParameters == null)
			{
				throw new ArgumentNullException("");
			}
			string scheme;
			if (!uriParameters.TryGetValue("scheme", out scheme))
			{
				throw new ArgumentException("Mandatory parameter is missing.");
			}
			string host;
			if (!uriParameters.TryGetValue("host", out host))
			{
				throw new ArgumentException("Mandatory parameter is missing.");
			}
			string port;
			uriParameters.TryGetValue("port", out port);
		
			return string.Format("Networked GNSS ({0}{1})", host, !string.IsNullOrEmpty(port) ? ":" + port : "");
		}
		#endregion Methods
	}
}
