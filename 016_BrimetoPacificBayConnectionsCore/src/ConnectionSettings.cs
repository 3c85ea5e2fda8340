/*
 * Holds the idle timeout in milliseconds, defaulting to 10000. StreamConnection.CheckIdle treats 0
 * as no idle detection.
 */
namespace Brimeto.PacificBay.Connections.Core
{
	public class ConnectionSettings
	{
		private const int _defaultTimeout = 10000;

		public int IdleTimeout { get; set; }

		public ConnectionSettings()
		{
			IdleTimeout = _defaultTimeout;
		}

		public ConnectionSettings(int idleTimeout)
		{
			IdleTimeout = idleTimeout;
		}
	}
}
