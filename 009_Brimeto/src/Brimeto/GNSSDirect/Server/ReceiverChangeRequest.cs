using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Brimeto.GNSSDirect.Server
{
  using Brimeto.PacificBay.Core;
  using Brimeto.PacificBay.GNSS.System.GNSS.Data;

  /// <summary>
  /// Class to represent a mediation request to change a GNSS receiver’s state.
  /// </summary>
  /// <typeparam name="T">Represent the target state.</typeparam>
  public class ReceiverChangeRequest<T>
  {
    #region Public Event
    /// <summary>
    /// Event triggered when the applications that are affected by a requested
    /// change to the GNSS receiver change.
    /// </summary>
    public event ProtectedEventHandler AffectedAppsChanged;
    #endregion Public Event

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="requestor">Application pair that is requesting a change to the 
    /// GNSS receiver state.</param>
    /// <param name="receiverName">Name of the receiver being affected (from GNSS 
    /// receivers supported by the server).</param>
    /// <param name="affectedClients">Dictionary of all the application clients 
    /// currently affected by setting the requested GNSS receiver state 
    /// (i.e., setting these values would require an application 
    /// cold start or re-connection to the server).
    /// </param>
    /// <param name="item">State that the receiver state is being changed to.</param>
    /// <param name="connectedPort">Physical connection receiver tyoe such as Bluetooth
    /// (from GNSS receivers supported by the server).</param>
    public ReceiverChangeRequest(IGNSSEngineClient requestor, string receiverName,
      IDictionary<IGNSSEngineClient, IGNSSEngineClient> affectedClients, T item,
      ReceiverPort connectedPort)
    {
      // A new Guid per instance means two requests with identical content still have distinct
      // identifiers.
      Identifier = Guid.NewGuid();
      _clientRequestor = requestor;
      Receiver = receiverName;
      _syncObject = new object();
      // The caller's dictionary is copied, so later changes to it do not affect this request, and
      // changes here do not affect the caller.
      _affectedApplications =
        new Dictionary<IGNSSEngineClient, IGNSSEngineClient>(affectedClients);
      // The exposed view is a fresh wrapper rebuilt after each change, so the reference returned
      // by the getter always matches the set at the time it was read.
      _applications =
        new ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient>(
          _affectedApplications);
      Target = item;
      ConnectedPort = connectedPort;
    }
    #endregion Public Constructor

    #region Public Properties
    /// <summary>
    /// Gets the physical connection of the receiver (e.g., Bluetooth) that is
    /// currently attached to the server.
    /// </summary>
    public ReceiverPort ConnectedPort { get; private set; }
    /// <summary>
    /// Gets the unique identifier for the change request.
    /// </summary>
    public Guid Identifier { get; private set; }
    /// <summary>
    /// Gets the application name for the application that is requesting a change.
    /// </summary>
    public string Requestor
    {
      get
      {
        // This throws if the requestor, or its AuthorizationInfo, is null, because the constructor
        // does not check either.
        return _clientRequestor.AuthorizationInfo.AppName;
      }
    }
    /// <summary>
    /// Gets the client of the application that is requesting a change.
    /// </summary>
    internal IGNSSEngineClient RequestorClient
    {
      get
      {
        return _clientRequestor;
      }
    }
    /// <summary>
    /// Gets the GNSS receiver that is being affected by the change.
    /// </summary>
    public string Receiver { get; private set; }

    /// <summary>
    /// Add an application client to the list of clients affected by a pending
    /// change to the GNSS receiver.
    /// </summary>
    /// <param name="affectedClient">Application pair that is also affected by a
    /// pending change to the GNSS receiver (e.g., same receiver also being requested
    /// to change state by a different application).
    /// </param>
    internal void AddAffectedClient(IGNSSEngineClient affectedClient)
    {
      lock (_syncObject)
      {
        // Adding a client that is already present is a no-op and raises no event, so
        // AffectedAppsChanged fires only on a real change.
        if (_affectedApplications.ContainsKey(affectedClient))
          return;

        _affectedApplications.Add(affectedClient, affectedClient);
        _applications =
          new ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient>(
            _affectedApplications);
      }
      // The event is published outside the lock so that handlers which read AffectedApplications,
      // or add or remove clients, do not run while the lock is held.
      AffectedAppsChanged.Publish();
    }
    /// <summary>
    /// Remove an application client from the list of clients affected by a pending
    /// change to the GNSS receiver.
    /// </summary>
    /// <param name="affectedClient">Application pair that should be removed 
    /// from the list of applications affected by a change to the GNSS receiver </param>
    internal void RemoveAffectedClient(IGNSSEngineClient affectedClient)
    {
      lock (_syncObject)
      {
        // Removing a client that is absent does nothing and raises no event.
        if (!_affectedApplications.ContainsKey(affectedClient))
          return;

        _affectedApplications.Remove(affectedClient);
        // The view is replaced rather than changed in place so that the view reference itself
        // never changes under a reader.
        _applications =
          new ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient>(
            _affectedApplications);
      }
      AffectedAppsChanged.Publish();
    }
    /// <summary>
    /// Gets a dictionary of applications that are affected by the pending change
    /// request to the GNSS receiver.
    /// </summary>
    public ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient> AffectedApplications
    {
      get
      {
        // The lock guarantees that the reference read is the latest one published. The returned
        // view still wraps the live dictionary, however, so enumerating it while a change is made
        // concurrently can throw.
        lock (_syncObject)
          return _applications;
      }
    }
    /// <summary>
    /// Gets the state that is being requested for the GNSS receiver.
    /// </summary>
    public T Target { get; private set; }
    #endregion Public Properties

    #region Public Methods
    /// <summary>
    /// Override of ToString method.
    /// </summary>
    /// <returns>Return a string that contains information about the change
    /// request.</returns>
    [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider",
      MessageId = "System.String.Format(System.String,System.Object,System.Object,System.Object,System.Object,System.Object)",
      Justification = "Not a localized string.")]
    public override string ToString()
    {
      var affected = new List<Guid>();

      // Each affected client is listed by its AppID, taken from AuthorizationInfo, whereas the
      // requestor is formatted through its own ToString.
      foreach (var item in AffectedApplications)
        affected.Add(item.Key.AuthorizationInfo.AppID);

      return string.Format(CultureInfo.InvariantCulture, "ID: {0}, Requestor: {1}, Receiver: {2}, Affected: {3}, Target: {4}",
                           Identifier, RequestorClient, Receiver, string.Join(", ", affected.ToArray()), Target);
    }
    #endregion Public Methods

    #region Private Members
    private readonly IGNSSEngineClient _clientRequestor;
    /// <summary>
    /// The keys and values hold the same client, so the dictionary acts as a set that can be looked
    /// up by client.
    /// </summary>
    private Dictionary<IGNSSEngineClient, IGNSSEngineClient> _affectedApplications;
    private ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient> _applications;
    private readonly object _syncObject;
    #endregion Private Members
  }
}
