/*
 * Carries a connection's error and idle state, as passed by IConnection.StatusChanged; a new
 * instance has no error and an unknown idle state.
 */
namespace Brimeto.PacificBay.Connections.Core
{
    public enum ErrorStatus
    {
        None,
        ReadError,
        WriteError
    }

    public class ConnectionStatus
    {
        public ConnectionStatus()
        {
            ErrorStatus = ErrorStatus.None;
            IdleStatus = IdleStatus.eUnknown;
        }

        public ErrorStatus ErrorStatus { get; set; }
        public IdleStatus IdleStatus { get; set; }
    }
}
