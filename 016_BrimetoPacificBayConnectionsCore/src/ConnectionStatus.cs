/*
 * A mutable error and idle state that StreamConnection updates in place and republishes through
 * StatusChanged.
 */
namespace Brimeto.PacificBay.Connections.Core
{
	public class ConnectionStatus
	{
		public ErrorStatus ErrorStatus { get; set; }
		public IdleStatus IdleStatus { get; set; }

		public ConnectionStatus()
		{
			ErrorStatus = ErrorStatus.None;
			IdleStatus = IdleStatus.eUnknown;
		}
	}
}
