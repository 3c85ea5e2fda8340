/*
 * Creates connections to on-device GNSS for URIs whose scheme is "internal" or "int". Each Create,
 * ToIdentifier and FriendlyName call resolves its parameters by running InternalGNSSDiscovery
 * again. It then picks the device named by the "index" parameter, or the first device found when
 * there is no index or no match.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Android.Content;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Connections.GNSS.Internal
{
	public class InternalGNSSConnectionFactory : IConnectionFactory, IConnectionScheme, INetworkConnectionFactory
	{
		/// <summary>
		/// Shared by all instances; IsValid on it gates the Uri form of ToIdentifier.
		/// </summary>
		private static ConnectionScheme _scheme = new ConnectionScheme(new string[] { "internal", "int" });

		private Context _context;

		public static ConnectionScheme Scheme
		{
			get { return _scheme; }
		}

		public IEnumerable<string> SupportedSchemes
		{
			get { return _scheme.SupportedSchemes; }
		}

		public string DefaultScheme
		{
			get { return _scheme.DefaultScheme; }
		}

		public InternalGNSSConnectionFactory(Context context)
		{
			_context = context;
		}

		public IConnection Create(Uri connectionUri)
		{
			return this.CreateSpecific(connectionUri, false);
		}

		/// <summary>
		/// Rejects other schemes with a UriFormatException before running discovery on the parsed
		/// parameters.
		/// </summary>
		public Uri ToIdentifier(Uri connectionUri)
		{
			if (!_scheme.IsValid(connectionUri))
				throw new UriFormatException("Expected scheme to be 'int' or 'internal'");
			return ToIdentifier(UriParameters.Parse(connectionUri));
		}

		public IConnection Create(IDictionary<string, string> uriParameters)
		{
			return this.CreateSpecific(uriParameters, false);
		}

		public INetworkConnection CreateSpecific(Uri connectionUri, bool immediateConnect)
		{
			return CreateSpecific(UriParameters.Parse(connectionUri), immediateConnect);
		}

		/// <summary>
		/// Without an index, or when the index matches nothing, the connection uses the first
		/// discovered device.
		/// </summary>
		public INetworkConnection CreateSpecific(IDictionary<string, string> uriParameters, bool immediateConnect)
		{
			int index;
			Uri uri = ResolveParameters(uriParameters, out index);

			if (uri == null)
				throw new UriFormatException("Could not discover any Internal GNSS devices.");

			return new InternalGNSSConnection(uri, immediateConnect);
		}

		public Uri ToIdentifier(IDictionary<string, string> uriParameters)
		{
			int index;
			return ResolveParameters(uriParameters, out index);
		}

		/// <summary>
		/// Shows the requested index plus one, for example index=1 gives "Internal GNSS (Device#2)"
		/// and no index gives Device#1, even when resolution fell back to another device.
		/// </summary>
		public string FriendlyName(IDictionary<string, string> uriParameters)
		{
			int index;
			ResolveParameters(uriParameters, out index);
			return string.Format("Internal GNSS (Device#{0})",index+1);
		}

		private IPAddress GetLocalIPAddress()
		{
			if (!NetworkInterface.GetIsNetworkAvailable())
				return null;

			var host = Dns.GetHostEntry(Dns.GetHostName());
			var result = System.Linq.Enumerable.FirstOrDefault(host.AddressList, ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
			return result;
		}

		/// <summary>
		/// The timeout and index are read from the parameters, discovery is run, and the chosen
		/// device's URI is returned; a null discovery result throws. A non-numeric index throws
		/// InvalidOperationException.
		/// </summary>
		private Uri ResolveParameters(IDictionary<string, string> uriParameters, out int deviceIndex)
		{
			deviceIndex = 0;

			// A "timeout" value that is not a number leaves timeout at 0, because TryParse sets
			// its out value to 0 on failure.
			int timeout = 1000;
			if (uriParameters.ContainsKey("timeout"))
				int.TryParse(uriParameters["timeout"], out timeout);

			var results = InternalGNSSDiscovery.Discover(_context, timeout);
			if (results == null)
				throw new InvalidOperationException("Could not discover any Internal GNSS devices.");

			Uri deviceUri = null;

			if (uriParameters.ContainsKey("index"))
			{
				if (int.TryParse(uriParameters["index"], out deviceIndex))
				{
					// Get the Uri for the specified device index
					string friendlyName = "";
					int curIndex = 0;
					foreach (KeyValuePair<ConnectionInfo, Uri> result in results)
					{
						if (result.Key.ConnectionType == ConnectionType.Internal)
						{
							friendlyName = string.Format("Internal GNSS (Device#{0})", ++curIndex);
							// Internal entries are counted from 1, so index 0 matches the first
							// internal entry only if it is named "Internal GNSS (Device#1)",
							// compared ignoring case.
							if (curIndex == deviceIndex + 1 && string.Compare(result.Key.Name, friendlyName, true) == 0)
							{
								deviceUri = result.Value;
							}
						}
					}
					if (deviceUri == null)
					{
						Log.Instance<InternalGNSSConnectionFactory>(this).InfoFormat("No Internal GNSS device found for specified index: {0}, falling back to using any suitable device...", deviceIndex);
					}

				}
				else
				{
					throw new InvalidOperationException("Invalid Internal GNSS device index specified.");
				}
			}
			// Did we find the internal device by index?
			if (deviceUri == null)
			{
				// Connect to the first device found
				if (results != null && results.Count > 0)
				{
					// The fallback takes the first discovery result of any connection type.
					deviceUri = System.Linq.Enumerable.First(results).Value;
				}
				else
				{
					throw new InvalidOperationException("Could not discover any Internal GNSS devices.");
				}
			}

			return deviceUri;
		}
	}
}
