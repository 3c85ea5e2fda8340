/*
 * Describes a connection as a type, a name and a URI. ToString writes type;name;escaped-URI, and
 * the string constructor splits that form back on ';'. Escaping keeps any ';' inside the URI from
 * adding a field. Equals compares all three values, and LocationServices is one shared preset
 * instance.
 */
using System;
using System.Globalization;

namespace Brimeto.PacificBay.Connections.Core
{
	public class ConnectionInfo
	{
		private static readonly ConnectionInfo _locationServicesInfo
			= new ConnectionInfo(ConnectionType.LocationServices, "Location Services", new Uri("location:///"));

		public static ConnectionInfo LocationServices => _locationServicesInfo;
		public ConnectionType ConnectionType { get; private set; }
		public string Name { get; private set; }
		public Uri ConnectionUri { get; private set; }

		public ConnectionInfo(ConnectionType connectionType, string name, Uri connectionUri)
		{
			Initialize(connectionType, name, connectionUri);
		}

		/// <summary>
		/// Expects at least three ';'-separated fields, or the indexing throws. The type name is
		/// parsed ignoring case, and the third field is unescaped before it becomes a Uri.
		/// </summary>
		public ConnectionInfo(string connectionDetails)
		{
			var items = connectionDetails.Split(';');

			Initialize((ConnectionType)Enum.Parse(typeof(ConnectionType), items[0], true)
				, items[1]
				, new Uri(Uri.UnescapeDataString(items[2])));
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			var info = obj as ConnectionInfo;
			if (info == null)
				return false;
			if ((info.ConnectionType == ConnectionType) &&
					(string.Compare(info.Name, Name) == 0) &&
					(string.Compare(info.ConnectionUri.ToString(), ConnectionUri.ToString()) == 0))
				return true;
			return false;
		}

		/// <summary>
		/// Every instance hashes to 0, which still agrees with Equals because equal instances
		/// always share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}",
				ConnectionType, Name, Uri.EscapeDataString(ConnectionUri.ToString()));
		}

		private void Initialize(ConnectionType connectionType, string name, Uri connectionUri)
		{
			ConnectionType = connectionType;
			Name = name;
			ConnectionUri = connectionUri;
		}
	}
}
