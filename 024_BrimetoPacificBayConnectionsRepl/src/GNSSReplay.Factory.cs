using System;
using System.Collections.Generic;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;

namespace Brimeto.PacificBay.Connections.Replay
{
    /// <summary>
    /// Creates connections to read in pre-recorded GNSS receiver data, simulating the addition of a GNSS receiver.
    /// </summary>
    public class GNSSReplayConnectionFactory : IConnectionFactory, IConnectionScheme
    {
        #region Private fields

        /// <summary>
        /// The first entry in this list becomes DefaultScheme, which ToIdentifier uses to rebuild
        /// the Uri.
        /// </summary>
        private static ConnectionScheme _scheme = new ConnectionScheme(new string[] { "replay" });

        #endregion Private fields

        #region Public properties

        /// <summary>
        /// Gets the connection scheme of this connection factory
        /// </summary>
        public static ConnectionScheme Scheme
        {
            get { return _scheme; }
        }

        /// <summary>
        /// Gets supported schemes
        /// </summary>
        public IEnumerable<string> SupportedSchemes
        {
            get
            {
                return _scheme.SupportedSchemes;
            }
        }

        /// <summary>
        /// Gets default scheme
        /// </summary>
        public string DefaultScheme
        {
            get
            {
                return _scheme.DefaultScheme;
            }
        }

        #endregion Public properties

        #region Public functions

        /// <summary>
        /// Create a connection from a Uri
        /// This applies parameters to the ConnectionSettings, as defined by the Uri. Unspecified parameters use the settings defined by the receiver.
        /// Supported connection schemes are, but not limited to:
        /// replay:///name:C:\temp\replayfile.bin
        /// </summary>
        /// <param name="connectionUri">Uri of connection, containing the name of the replay file</param>
        /// <returns>GNSSReplayConnection or null</returns>
        public IConnection Create(Uri connectionUri)
        {
            // ToIdentifier throws UriFormatException itself when the scheme is not "replay",
            // before either check below runs.
            var connectionIdentifier = ToIdentifier(connectionUri);

            if (connectionIdentifier == null)
                throw new System.UriFormatException("Unable to construct real uri scheme.");
            if (connectionIdentifier.LocalPath.Length < 1)
                throw new System.UriFormatException("Invalid local path in uri.");

            // Parameters are parsed again from the original Uri rather than the rebuilt
            // identifier, so parameters such as "rate" are kept.
            var parameters = UriParameters.Parse(connectionUri);

            return CreateConnection(parameters);
        }

        /// <summary>
        /// Create a connection from a dictionary of connection parameters
        /// </summary>
        /// <param name="uriParameters">Connection parameters</param>
        /// <returns>GNSSReplayConnection or null</returns>
        public IConnection Create(IDictionary<string, string> uriParameters)
        {
            // The identifier is built only to validate the parameters; the connection itself is
            // created from the dictionary.
            var connectionUri = ToIdentifier(uriParameters);

            if (connectionUri == null)
                throw new System.UriFormatException("Unable to construct real uri scheme.");
            if (connectionUri.LocalPath.Length < 1)
                throw new System.UriFormatException("Invalid local path in uri.");

            return CreateConnection(uriParameters);
        }

        /// <summary>
        /// ToIdentifier
        /// </summary>
        /// <param name="connectionUri">connection uri</param>
        /// <returns>URI or null if invalid</returns>
        public Uri ToIdentifier(Uri connectionUri)
        {
            if (!_scheme.IsValid(connectionUri))
                throw new UriFormatException("Expected scheme to be 'replay'.");

            // The file name contained in the Uri may need to be updated to a full pathname.
            // Changing the Uri string is not supported by .NET, so the work has to be done in terms of the parameters.
            var parameters = UriParameters.Parse(connectionUri);

            return ToIdentifier(parameters);
        }

        /// <summary>
        /// ToIdentifier
        /// </summary>
        /// <param name="uriParameters">parameters loaded from the connection uri</param>
        /// <returns>URI</returns>
        public Uri ToIdentifier(IDictionary<string, string> uriParameters)
        {
            if(uriParameters == null)
                throw new ArgumentNullException();

            return new Uri(DefaultScheme + ":///name:" + GetFilePathFromUriParameters(uriParameters));
        }

        /// <summary>
        /// A1 style friendly name for connection
        /// </summary>
        /// <param name="uriParameters">connection parameters</param>
        /// <returns>string</returns>
        public string FriendlyName(IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
                throw new ArgumentNullException("");

            // With no "name" key the result is "Replay GNSS ()".
            return "Replay GNSS (" + GetFilePathFromUriParameters(uriParameters) + ")";
        }

        #endregion Public functions

        #region Private functions

        /// <summary>
        /// Returns null, not "", when the key is absent, because TryGetValue sets the out value to
        /// default on a miss.
        /// </summary>
        private string GetFilePathFromUriParameters(IDictionary<string, string> uriParameters)
        {
            string retVal = "";
            uriParameters.TryGetValue("name", out retVal);
            return retVal;
        }

        /// <summary>
        /// Creates a replay connection based on the URI parameters given.
        /// </summary>
        private GNSSReplayConnection CreateConnection(IDictionary<string, string> uriParameters)
        {
            string rawpath = GetFilePathFromUriParameters(uriParameters);

            // Covers both a missing key and an empty value; callers see ArgumentException either
            // way.
            if (string.IsNullOrEmpty(rawpath))
                throw new ArgumentException();

            GNSSReplayConnection conn = new GNSSReplayConnection(rawpath);

            string playback_rate;
            // Only "fast", in any letter case, changes the settings; any other value, or no "rate"
            // key, leaves the connection's default settings.
            if (uriParameters.TryGetValue("rate", out playback_rate))
            {
                var value = playback_rate.ToLowerInvariant();

                if (value == "fast")
                {
                    // The whole settings object is replaced, so any earlier settings on the
                    // connection are discarded here.
                    conn.Settings = new ReplayConnectionSettings(true);
                }
            }

            return conn;
        }

        #endregion
    }
}
