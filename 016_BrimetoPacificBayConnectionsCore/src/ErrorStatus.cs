/*
 * The read or write failure recorded in a ConnectionStatus; None means no error.
 */
namespace Brimeto.PacificBay.Connections.Core
{
	public enum ErrorStatus
	{
		None,
		ReadError,
		WriteError
	}
}
