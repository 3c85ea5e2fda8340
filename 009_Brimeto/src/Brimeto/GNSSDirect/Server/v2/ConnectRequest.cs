using System;


namespace Brimeto.GNSSDirect.Server.v2
{
  /// <summary>
  /// Class implementing the client request to connect.
  /// </summary>
  public class ConnectRequest : IServerRequest
  {
    #region Constructors

    /// <summary>
    /// Constructor for the <see cref="ConnectRequest"/> with an argument specifying the receiver connection information.
    /// </summary>
    /// <param name="connectionInfo">An object containing the receiver connection information.</param>
    /// <exception cref="ArgumentNullException">If the argument connectionInfo is null.</exception>
    public ConnectRequest(Uri connectionInfo)
    {
      // A null argument falls through the empty branch to the throw below, so no instance ever
      // holds a null ConnectionUri.
      if (connectionInfo is null)
        { /* Nothing to do, always throwing a null argument exception */ }
      else
      {
        // The setter is private, so this is the only place the URI is assigned and it cannot
        // change afterwards.
        this.ConnectionUri = connectionInfo;
        // Returning here is what skips the throw; removing it would make every construction fail.
        return;
      }

      throw new ArgumentNullException(nameof(connectionInfo));
    }

    #endregion Constructors

    #region Public properties

    /// <summary>
    /// Gets the connection information requested to connect to a receiver.
    /// </summary>
    public Uri ConnectionUri { get; private set; }

    #endregion Public properties
  }
}
