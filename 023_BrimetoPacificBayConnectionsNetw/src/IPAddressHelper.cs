using System;
using System.Net;
using System.Net.Sockets;

using Brimeto.Logging;

namespace Brimeto.PacificBay.Connections.Network
{
	/// <summary>
	/// A class for obtaining an <see cref="IPAddress"/>.
	/// </summary>
	public class IPAddressHelper
	{
		/// <summary>
		/// Get an <see cref="IPAddress"/> from a <see cref="Uri"/>.
		/// </summary>
		/// <param name="uri"><see cref="Uri"/>.</param>
		/// <returns><see cref="IPAddress"/>.</returns>
		public static IPAddress FromUri(Uri uri)
		{
			// A null URI yields null, which is also the result when the host cannot be resolved.
			if (uri == null)
			{
				return null;
			}
			IPAddress ipAddress = null;
			bool parsedHost = false;

			try
			{
				// Support IP address notation URIs
				if (ipAddress == null)
					parsedHost = IPAddress.TryParse(uri.Host, out ipAddress);
			}
			catch (Exception ex)
			{
				Log.Instance<IPAddressHelper>().Error(ex.Message, ex);
			}
			try
			{
				// Support hostname URIs
				if (!parsedHost)
				{
					// Only reached when the host is not a literal address, so literal IPs never
					// trigger a DNS lookup. The first returned address is used, and it may be IPv4
					// or IPv6.
					var hostEntry = Dns.GetHostEntry(uri.Host);
					if (hostEntry != null && hostEntry.AddressList.Length > 0)
						ipAddress = hostEntry.AddressList[0];
				}
			}
			catch (Exception ex)
			{
				// Lookup failures are logged, not thrown, so an unknown host yields null.
				Log.Instance<IPAddressHelper>().Error(ex.Message, ex);
			}
			return ipAddress;
		}

		/// <summary>
		/// Get an <see cref="IPAddress"/> from a host string (i.e., IP address as string OR a hostname).
		/// </summary>
		/// <param name="host">IP address as string or a hostname.</param>
		/// <returns><see cref="IPAddress"/>.</returns>
		public static IPAddress FromHost(string host)
		{
			// A host the UriBuilder cannot form into a URI throws UriFormatException here, and
			// that is not caught.
			return FromUri((new UriBuilder("tcp", host)).Uri);
		}

		/// <summary>
		/// Gets a proxied URI if one exists.
		/// </summary>
		/// <param name="uri"><see cref="Uri"/> to check for a proxy.</param>
		/// <returns>Proxied <see cref="Uri"/> if one exists.</returns>
		public static Uri GetProxy(Uri uri)
		{
			// Never proxy the loop back
			if (uri.IsLoopback)
				return uri;
			var webProxy = WebRequest.DefaultWebProxy;
			if (webProxy != null)
			{
				// When the destination bypasses the proxy, GetProxy hands the destination back.
				// TCPSocketStream.Connect relies on this to choose a direct socket over an HTTP
				// CONNECT tunnel.
				return webProxy.GetProxy(new UriBuilder(uri.Scheme, uri.Host.ToString(), uri.Port).Uri);
			}
			return uri;
		}
	}
}
