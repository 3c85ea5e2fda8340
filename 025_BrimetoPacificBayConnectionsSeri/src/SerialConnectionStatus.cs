namespace Brimeto.PacificBay.Connections.Serial
{
  /// <summary>
  /// Represents the connection status of the <see cref="SerialConnection" />.
  /// </summary>
  public class SerialConnectionStatus
  {
    /// <summary>
    /// The line error status.
    /// </summary>
    public int LineErrorStatus { get; set; }

    /// <summary>
    /// The modem error status.
    /// </summary>
    public int ModemErrorStatus { get; set; }

	}
}
