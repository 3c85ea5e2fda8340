using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;
using RJCP.IO.Ports;

namespace Brimeto.PacificBay.Connections.Serial
{
	/* 
	 * URI Format: {scheme}:///portid:XXX
	 * Schemes   :  serial, ser
	 * Parameters:  XXX  = serialPortName
	*/

	/// <summary>
	/// Factory that generates a <see cref="SerialPortStreamConnection"/> object.
	/// </summary>
	public class SerialConnectionFactory : IConnectionFactory, IConnectionScheme
	{
		#region Public methods

		/// <summary>
		/// The connection scheme that this factory is allowed to provide connection objects for.
		/// </summary>
		public static ConnectionScheme Scheme
		{
			get { return _scheme; }
		}

		/// <see cref="Core.Schemes.IConnectionScheme.SupportedSchemes"/>
		public IEnumerable<string> SupportedSchemes
		{
			get { return _scheme.SupportedSchemes; }
		}

		/// <see cref="Core.Schemes.IConnectionScheme.DefaultScheme" />
		public string DefaultScheme
		{
			get { return _scheme.DefaultScheme; }
		}

		/// <see cref="IConnectionFactory.Create(Uri)"/>
		public IConnection Create(Uri connectionUri)
		{
			// Query parameters are resolved into a port name before the dictionary overload runs,
			// which resolves again but finds no "query" key left.
			return Create(ResolveParameters(UriParameters.Parse(connectionUri)));
		}

		/// <see cref="IConnectionFactory.Create(IDictionary{string,string})"/>
		public IConnection Create(IDictionary<string, string> uriParameters)
		{
			uriParameters = ResolveParameters(uriParameters);

			string serialPortName;
			// "portid" takes priority over the positional "#1" parameter.
			if (uriParameters.ContainsKey("portid"))
				serialPortName = uriParameters["portid"];
			else if (uriParameters.ContainsKey("#1"))
				serialPortName = uriParameters["#1"];
			else
				throw new UriFormatException("Unable to create connection.");

			// Every connection starts at 38400 baud, no parity and a 30000 ms idle timeout; any
			// baudrate or parity in the Uri is not read here.
			return new SerialPortStreamConnection(new SerialPortStream(serialPortName, 38400), new SerialPortStreamConnectionSettings(38400, Parity.None, 30000));
		}

		/// <see cref="IConnectionFactory.ToIdentifier(Uri)"/>
		public Uri ToIdentifier(Uri connectionUri)
		{
			if (!Scheme.IsValid(connectionUri))
				throw new UriFormatException("Expected scheme to be 'ser' or 'serial'.");

			return ToIdentifier(UriParameters.Parse(connectionUri));
		}

		/// <see cref="IConnectionFactory.ToIdentifier(IDictionary{string,string})" />
		public Uri ToIdentifier(IDictionary<string, string> uriParameters)
		{
			if (uriParameters == null)
				throw new ArgumentNullException();

			var uriBuilder = DefaultScheme + ":///";

			// Need to add the port information in, in a way that the URI parser will handle it, i.e. only allowing alpha-numeric and semi-colon and underscore only (this breaks the serial port name of course, so we must modify it here and when parsing to operate successfully)
			if (uriParameters.ContainsKey("portid"))
				uriBuilder += "portid:" + uriParameters["portid"];
			else if (uriParameters.ContainsKey("#1"))
				uriBuilder += "portid:" + uriParameters["#1"];
			else if (uriParameters.ContainsKey("query"))
			{
				// A query is resolved against the ports present now, so the identifier names the
				// concrete COM port found, not the search term.
				var resolvedUriParameters = ResolveParameters(uriParameters);
				uriBuilder += "portid:" + resolvedUriParameters["portid"];
			}
			else
				throw new UriFormatException("Mandatory parameters are missing.");

			return new Uri(uriBuilder);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Parse the serial port identifier to help make a Uri
		/// </summary>
		/// <param name="uriParameters"></param>
		/// <returns>Friendly identifier</returns>
		public string FriendlyName(IDictionary<string, string> uriParameters)
		{
			if (uriParameters == null)
				throw new ArgumentNullException("");

			string portIdentifier;

			// FriendlyName does not resolve "query"; a query-only parameter set throws here.
			if (uriParameters.ContainsKey("portid"))
				portIdentifier = uriParameters["portid"];
			else if (uriParameters.ContainsKey("#1"))
				portIdentifier = uriParameters["#1"];
			else
				throw new ArgumentException("Mandatory parameter is missing.");

			return ("Serial GNSS" + " (" + portIdentifier + ")");
		}

		/// <summary>
		/// Resolve a set of URI parameters into their serial port name equivalents, the intention is that a set of URI parameters that has a "query" key will be turned into a set of URI parameters that has a "portid" key on Windows desktop and CE platforms.
		/// </summary>
		/// <param name="uriParameters">Dictionary of URI parameters.</param>
		/// <returns>Dictionary of resolved URI parameters</returns>
		private IDictionary<string, string> ResolveParameters(IDictionary<string, string> uriParameters)
		{
			if (uriParameters == null)
				throw new ArgumentNullException();
			// Without a "query" key the same dictionary is returned unchanged.
			if (!uriParameters.ContainsKey("query"))
				return uriParameters;

			// DetectPorts returns null when no COM port exists, and the query below then throws
			// ArgumentNullException rather than the UriFormatException.
			var ports = SerialPortDetector.DetectPorts();
			var queryTerm = uriParameters["query"];
			SerialPortDetector.SerialPortEntry portFound = null;
			var matchingPorts = from entry in ports
												  where entry.Value.Description.IndexOf(queryTerm) != -1
												  orderby entry.Key
												  select entry;
			if (uriParameters.ContainsKey("index"))
			{
				var index = int.Parse(uriParameters["index"]);
				// An index past the last match throws ArgumentOutOfRangeException; a non-numeric
				// index throws FormatException.
				portFound = matchingPorts.ElementAt(index).Value;
			}
			else
				portFound = matchingPorts.FirstOrDefault().Value;

			if (portFound == null)
				throw new UriFormatException(string.Format("Could not resolve query: '{0}' to a serial port.", uriParameters["query"]));

			// Return a completely new set of parameters holding only the resolved port
			return new Dictionary<string, string>() { { "portid", portFound.Name } };
		}

		#endregion

		#region Privates fields

		/// <summary>
		/// The connection scheme that this factory will work with.
		/// </summary>
		private static ConnectionScheme _scheme = new ConnectionScheme("serial", "ser");

		#endregion
	}
}
