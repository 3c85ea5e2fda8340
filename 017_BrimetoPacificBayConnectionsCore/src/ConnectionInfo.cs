/*
 * Describes one connection by its type, display name and URI, and turns that into a
 * "type;name;escaped-URI" string and back. ToString writes the string and the string constructor
 * splits it on ';' to rebuild an equal instance. The URI is escaped on the way out and unescaped
 * on the way in, so a ';' inside it does not add a field. The name is written unescaped, so a name
 * containing ';' would shift the fields when parsed.
 */
using System;
using System.Globalization;

namespace Brimeto.PacificBay.Connections.Core
{
    public class ConnectionInfo
    {
        #region --- Static declarations ---

        private static readonly ConnectionInfo _locationServicesInfo = new ConnectionInfo(ConnectionType.LocationServices, "Location Services", new Uri("location:///"));

        #endregion --- Static declarations ---

        #region --- Static properties ---

        public static ConnectionInfo LocationServices { get { return _locationServicesInfo; } }

        #endregion --- Static properties ---

        #region --- Constructors ---

        public ConnectionInfo(ConnectionType connectionType, string name, Uri connectionUri)
        {
            Initialize(connectionType, name, connectionUri);
        }

        /// <summary>
        /// Parses the ToString format; the type name is matched case-insensitively, and fewer than
        /// three fields makes the indexing throw.
        /// </summary>
        public ConnectionInfo(string connectionDetails)
        {
            string[] connectionFields = connectionDetails.Split(';');

            Initialize(
                    (ConnectionType)Enum.Parse(typeof(ConnectionType), connectionFields[0], true),
                    connectionFields[1],
                    new Uri(Uri.UnescapeDataString(connectionFields[2])));
        }

        #endregion --- Constructors ---

        #region --- Public properties ---

        public ConnectionType ConnectionType { get; private set; }

        public string Name { get; private set; }

        public Uri ConnectionUri { get; private set; }

        #endregion --- Public properties ---

        #region --- Public methods ---

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ConnectionInfo other = obj as ConnectionInfo;
            if (other == null)
            {
                return false;
            }

            // All three parts must match, with case-sensitive comparison of the name and of the
            // URI text.
            if ((other.ConnectionType == ConnectionType) &&
                    (string.Compare(other.Name, Name, false) == 0) &&
                    (string.Compare(other.ConnectionUri.ToString(), ConnectionUri.ToString(), false) == 0))
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Every instance returns 0, which stays consistent with Equals since equal instances
            // get equal codes.
            return 0;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", ConnectionType, Name, Uri.EscapeDataString(ConnectionUri.ToString()));
        }

        #endregion --- Public methods ---

        #region --- Private methods ---

        private void Initialize(ConnectionType connectionType, string name, Uri connectionUri)
        {
            ConnectionType = connectionType;
            Name = name;
            ConnectionUri = connectionUri;
        }

        #endregion --- Private methods ---
    }
}
