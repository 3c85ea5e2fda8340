/*
 * Holds per-connection settings, here only an idle timeout, which is 10000 when the parameterless
 * constructor is used.
 */
namespace Brimeto.PacificBay.Connections.Core
{
    public class ConnectionSettings
    {
        #region --- Read-only fields ---

        private const int _defaultTimeout = 10000;

        #endregion --- Read-only fields ---

        #region --- Constructors ---

        public ConnectionSettings()
        {
            IdleTimeout = _defaultTimeout;
        }

        public ConnectionSettings(int idleTimeout)
        {
            IdleTimeout = idleTimeout;
        }

        #endregion --- Constructors ---

        #region --- Public properties ---

        /// <summary>
        /// Any int, including zero or negative values, is stored unchecked.
        /// </summary>
        public int IdleTimeout { get; set; }

        #endregion --- Public properties ---
    }
}
