namespace Brimeto.GNSSDirect.Server
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Policies;
	using PacificBay.Connections.Core;
	using Logging;
	using PacificBay.Core;
	using PacificBay.GNSS.Core.Data;
	using PacificBay.GNSS.Core.Data.Epoch;
	using PacificBay.GNSS.Engine;
	using PacificBay.GNSS.System.GNSS.SendData;

	/// <summary>
	/// Class for management of the GNSSEngine for one or multiple clients
	/// </summary>
	public class GNSSEngineManager : IDisposable
	{
		/// <summary>
		/// The schemes of the internal GNSS receiver's connections (InternalGNSSConnectionFactory);
		/// a client connecting by them uses the internal GNSS.
		/// </summary>
		public const string InternalSerialScheme = "internal";
		public const string VirtualSerialScheme = "int";

		/// <summary>
		/// Event is raised when a receiver is registered
		/// </summary>
		public event ProtectedEventHandler<int> ReceiverRegistered;

		/// <summary>
		/// Event is raised when a receiver is unregistered
		/// </summary>
		public event ProtectedEventHandler<int> ReceiverUnregistered;

		/// <summary>
		/// Event is raised when WeekTimeMessage is received
		/// </summary>
		public event ProtectedEventHandler<IWeekTime> WeekTimeReceived;

		/// <summary>
		/// Event is raised when TrackingStateMessage is received
		/// </summary>
		public event ProtectedEventHandler<ITrackingState> TrackingStateReceived;

		/// <summary>
		/// Event is raised when PositionSolutionMessage is received.
		/// </summary>
		public event ProtectedEventHandler<IPositionSolution> PositionSolutionReceived;

		private readonly Dictionary<Uri, IShareableWrapper> gnssEngineDictionary = new Dictionary<Uri, IShareableWrapper>();
		private readonly object gnssEngineDictionaryLock = new object();

		private SchemeFactoryMapper<IConnectionFactory, ILicensedGNSSEngineFactory, bool> schemeFactoryMapper;

		/// <summary>
		/// Gets or sets the GNSS engine client count.
		/// </summary>
		public int RegisteredClients { get; private set; }

		/// <summary>
		/// Gets or sets the configured GNSS data folder, passed to the GNSS algorithm library.
		/// </summary>
		public string GNSSDataFolder { get; set; }

		private IConnectionFactory connectionFactory;
		private ILicensedGNSSEngineFactory factory;

		/// <summary>
		/// Initializes a new instance of the <see cref="GNSSEngineManager" /> class
		/// </summary>
		/// <param name="schemeFactoryMapper">Mapper for connections and GNSS Engine factories</param>
		public GNSSEngineManager(SchemeFactoryMapper<IConnectionFactory, ILicensedGNSSEngineFactory, bool> schemeFactoryMapper)
		{
			this.schemeFactoryMapper = schemeFactoryMapper ?? throw new ArgumentNullException("Factory mapper must be set");
		}

		/// <summary>
		/// Register a device with client using the given scheme and connection string
		/// </summary>
		/// <param name="gnssEngineClient">An instance of the GNSS engine requesting registration</param>
		/// <param name="connectionUri">Connection scheme to be used when establishing the GNSS connection. May also include connection details.</param>
		/// <returns>Instance of the GNSS engine</returns>
		/// <exception cref="UriFormatException">Thrown if URI is to long or can't be parsed as a valid URI.</exception>
		public IShareableWrapper Register(IGNSSEngineClient gnssEngineClient, Uri connectionUri)
		{
			if (gnssEngineClient == null)
			{
				// Null arguments are reported as UriFormatException, the exception type this
				// method documents.
				throw new UriFormatException("The GNSS Engine Client is invalid.");
			}

			if (connectionUri == null)
			{
				throw new UriFormatException("The connection URI is invalid.");
			}

			var connectionId = gnssEngineClient.ConnectionID;

			// Lookup, creation and client registration happen under one lock so that two clients
			// cannot create separate wrappers for the same identifier.
			lock (this.gnssEngineDictionaryLock)
			{
				try
				{
					// Resolves the connection factory, engine factory and live flag from the URI
					// scheme, and the authorization check runs before any shared state changes.
					this.schemeFactoryMapper.Get(connectionUri, out IConnectionFactory cf, out ILicensedGNSSEngineFactory gf, out bool isLive);

					gf.EarlyAuthorizationCheck(gnssEngineClient);

					var uriParameters = UriParameters.Parse(connectionUri);
					// The data folder is added before the identifier is built, so it must be added
					// the same way wherever an identifier is rebuilt or the lookup key will not
					// match.
					uriParameters.Add(GNSSEngineParameters.GNSSDataFolderParameter, this.GNSSDataFolder);

					Uri uriIdentifier = cf.ToIdentifier(uriParameters);

					// Clients whose URIs map to the same identifier share one wrapper and engine;
					// only the first such registration creates it, subscribes to its events and
					// raises ReceiverRegistered.
					if (!this.gnssEngineDictionary.TryGetValue(uriIdentifier, out IShareableWrapper sharedWrapper))
					{
						var configurationPolicy = new ReceiverConfigurationHandler();
						var operationPolicy = new ReceiverOperationValidator();

						sharedWrapper = new ShareableWrapperFactory().Create(cf, gf, isLive, configurationPolicy, operationPolicy);
						sharedWrapper.WeekTimeReceived += this.OnWeekTimeReceived;
						sharedWrapper.TrackingStateReceived += this.OnTrackingStateReceived;
						sharedWrapper.PositionSolutionReceived += this.OnPositionSolutionReceived;
						this.gnssEngineDictionary.Add(uriIdentifier, sharedWrapper);

						// Publishes the number of distinct connections held, not the client count.
						this.ReceiverRegistered.Publish(this.gnssEngineDictionary.Count);

						// Only the factories of the most recently created wrapper are kept;
						// UnregisterAll builds its lookup key with this connection factory.
						this.connectionFactory = cf;
						this.factory = gf;
					}

					if (sharedWrapper != null)
					{
						// A false result means the shared connection is already running in Live
						// mode and refuses another client; the wrapper then stays in the
						// dictionary and the client count is not raised.
						if (!sharedWrapper.Register(gnssEngineClient, connectionUri, uriParameters))
						{
							throw new FailedToOpenException("The connection is already in use and running in Live mode.");
						}

						gnssEngineClient.ConnectionUri = uriIdentifier;

						this.RegisteredClients++;
					}

					return sharedWrapper;
				}
				catch (Exception ex)
				{
					// Log inability to register with driver and rethrow
					Log.Instance(this).ErrorFormat("GNSS Engine Manager Exception Register[{0}]: " + ex.Message, connectionId, ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Unregister device from client
		/// </summary>
		/// <param name="gnssEngineClient">An instance of the GNSS engine that is unregistering</param>
		/// <param name="shareableWrapper">Shareable wrapper providing access to GNSS engines</param>
		public void Unregister(IGNSSEngineClient gnssEngineClient, IShareableWrapper shareableWrapper)
		{
			try
			{
				lock (this.gnssEngineDictionaryLock)
				{
					if (gnssEngineClient == null)
					{
						throw new ArgumentNullException("Unregistering client must not be null");
					}

					if (shareableWrapper == null)
					{
						throw new ArgumentNullException("Shareable wrapper must not be null");
					}

					shareableWrapper.Unregister(gnssEngineClient);

					// If the count of registered clients is 0, remove the reference and dispose for cleanup
					if (shareableWrapper.ClientCount == 0)
					{
						shareableWrapper.PositionSolutionReceived -= this.OnPositionSolutionReceived;
						shareableWrapper.TrackingStateReceived -= this.OnTrackingStateReceived;
						shareableWrapper.WeekTimeReceived -= this.OnWeekTimeReceived;

						// Removal uses the identifier stored on the client at registration, which
						// is the same key the wrapper was added under, not the raw URI the client
						// passed in.
						this.gnssEngineDictionary.Remove(gnssEngineClient.ConnectionUri);
						this.ReceiverUnregistered.Publish(this.gnssEngineDictionary.Count);
						shareableWrapper.Dispose();
					}

					// Decremented even when the wrapper still has other clients, since this client
					// is gone either way.
					this.RegisteredClients--;
				}
			}
			catch (Exception ex)
			{
				// Don't interrupt cleanup by rethrowing exception
				// Log any existing error for debugging purposes
				Log.Instance(this).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Unregister all connections with a given connection type and port.
		/// </summary>
		/// <param name="connectionUri">Connection URI used when establishing the GNSS connection</param>
		public void UnregisterAll(Uri connectionUri)
		{
			var shareableWrapper = default(IShareableWrapper);
			
			try
			{
				lock (this.gnssEngineDictionaryLock)
				{
					var uriParameters = UriParameters.Parse(connectionUri);
					uriParameters.Add(GNSSEngineParameters.GNSSDataFolderParameter, this.GNSSDataFolder);
					// Throws if Register has never created a wrapper, because connectionFactory is
					// still null; the exception is logged and rethrown.
					var identifier = this.connectionFactory.ToIdentifier(uriParameters);

					// An unknown connection is a no-op; nothing is logged or thrown.
					if (!this.gnssEngineDictionary.TryGetValue(identifier, out shareableWrapper))
					{
						return;
					}

					// The count is read before UnregisterAll, because that call clears it. The
					// wrapper is not removed from the dictionary or disposed here, so it can be
					// reused by a later Register.
					int count = shareableWrapper.ClientCount;
					shareableWrapper.UnregisterAll();
					this.RegisteredClients -= count;
				}
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
				throw;
			}
		}

		/// <inheritdoc />
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets the user operation request pair.
		/// </summary>
		/// <param name="requestId">User operation request identifier.</param>
		/// <returns>user operation request with its policy</returns>
		public Pair<IPolicy<IReceiverOperation>, ReceiverChangeRequest<IReceiverOperation>> GetUserOperationRequest(Guid requestId)
		{
			// The Values enumeration is deferred, so it runs inside the lock taken by
			// GetUserRequest rather than here; materializing it before the call would read the
			// dictionary unlocked.
			return this.GetUserRequest(requestId, this.gnssEngineDictionary.Values.Select(wrapper => wrapper.OperationPolicy));
		}

		/// <summary>
		/// Gets the user configuration request policy pair.
		/// </summary>
		/// <param name="requestId">The request identifier.</param>
		/// <returns>user configuration request with it's policy</returns>
		public Pair<IPolicy<IReceiverConfiguration>, ReceiverChangeRequest<IReceiverConfiguration>> GetUserConfigurationRequest(Guid requestId)
		{
			return this.GetUserRequest(requestId, this.gnssEngineDictionary.Values.Select(wrapper => wrapper.ConfigurationPolicy));
		}

		/// <summary>
		/// Gets a specific user request from a collection of receiver registry policies.
		/// </summary>
		/// <typeparam name="T">Type of the user request.</typeparam>
		/// <param name="requestId">User request identifier..</param>
		/// <param name="policies">policies to scan through</param>
		/// <returns>request request pair with matching requestId; null, if requestId not know</returns>
		private Pair<IPolicy<T>, ReceiverChangeRequest<T>> GetUserRequest<T>(Guid requestId, IEnumerable<IPolicy<T>> policies)
		{
			try
			{
				lock (this.gnssEngineDictionaryLock)
				{
					foreach (var policy in policies)
					{
						var request = policy.GetRequestForUser(requestId);

						// The first policy that knows the request wins; policies are scanned in
						// dictionary order.
						if (request != null)
						{
							return Pair.Create(policy, request);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
			}

			// Also reached when a policy throws, so null means either not found or failed.
			return null;
		}

		private void Dispose(bool disposing)
		{
		}

		private void OnWeekTimeReceived(IWeekTime weekTime)
		{
			this.WeekTimeReceived.Publish(weekTime);
		}

		private void OnTrackingStateReceived(ITrackingState state)
		{
			this.TrackingStateReceived.Publish(state);
		}

		private void OnPositionSolutionReceived(IPositionSolution solution)
		{
			this.PositionSolutionReceived.Publish(solution);
		}
	}
}
