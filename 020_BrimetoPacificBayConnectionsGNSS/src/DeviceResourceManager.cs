/*
 * Finds the on-device services that publish GNSS resource properties, asks each one for them, and
 * collects the replies. GetResolveInfoList finds the providers, InitReceiveThread registers a
 * broadcast receiver on a dedicated looper thread, and StartServices sends every provider a
 * request that carries a PendingIntent to answer through. Each reply passes through
 * DeviceResourceReceiver into OnPropertiesReceived, which converts it, adds it to the per-round
 * results and publishes the providers whose resources are all free. GetDeviceResources runs one
 * round synchronously, while Start and Stop keep a round open and restart it when a resource is in
 * use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.OS;
using Android.Content;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.GNSS.Core;

namespace Brimeto.PacificBay.Connections.GNSS.Internal
{
	internal class DeviceResourceManager
	{
		#region Nested types

		/// <summary>
		/// Request is the action used both to discover providers and to address them; Meta names
		/// the application metadata boolean that must be true for a provider to be used.
		/// </summary>
		private class ResourcePropertiesAPI
		{
			public const string Request = "com.brimeto.device.info.REQUEST_RESOURCE_PROPERTIES";
			public const string Meta = "com.brimeto.resource.properties";
		}

		/// <summary>
		/// Runs on the manager's handler thread, because the manager registers it with that
		/// thread's Handler, so replies arrive one at a time there.
		/// </summary>
		[IntentFilter(new string[] { IntentActionResourceProperties })]
		private class DeviceResourceReceiver : BroadcastReceiver
		{
			#region Public fields

			public const string IntentExtraPendingIntent = "PendingIntent";
			public const string IntentExtraIndex = "index";
			public const string IntentExtraClientID = "ClientId";
			public const string IntentExtraProperties = "properties";
			public const string IntentExtraSource = "source";

			#endregion

			#region Private fields

			private string _clientID;
			private Action<string, IDictionary<string, string>> _propertiesReceivedAction;
			private HandlerThread _handlerThread;
			private int _expectedResponses = -1;
			private int _receivedResponses = -1;

			#endregion

			#region Public methods

			public DeviceResourceReceiver(string clientID, Action<string, IDictionary<string, string>> propertiesReceivedAction, HandlerThread handlerThread, int expectedResponses)
			{
				if (string.IsNullOrEmpty(clientID))
					throw new ArgumentException();
				if (propertiesReceivedAction == null)
					throw new ArgumentNullException();
				if (handlerThread == null)
					throw new ArgumentNullException();

				_clientID = clientID;
				_propertiesReceivedAction = propertiesReceivedAction;
				_handlerThread = handlerThread;
				_expectedResponses = expectedResponses;
				_receivedResponses = 0;
			}

			// A reply is used only if it has the matching action, carries all three of the
			// properties, client ID and source extras, and has this round's client ID; any other
			// reply is logged and dropped.
			public override void OnReceive(Context context, Intent intent)
			{
				Log.Instance<DeviceResourceReceiver>(this).Info("Received broadcast receiver response, processing...");
				if (!string.Equals(intent.Action, IntentActionResourceProperties))
				{
					Log.Instance<DeviceResourceReceiver>(this).Info("Received broadcast receiver response from incompatible intent, ignoring...");
					return;
				}

				try
				{
					if (intent.HasExtra(IntentExtraProperties) &&
						intent.HasExtra(IntentExtraClientID) &&
						intent.HasExtra(IntentExtraSource))
					{
						Log.Instance<DeviceResourceReceiver>(this).Info("Intent has compatible properties, proceeding...");
						Bundle extras = intent.Extras;
						// Extras are read as objects and turned into strings, so the client ID and
						// source need not have been stored as strings.
						string clientID = extras.Get(IntentExtraClientID).ToString();
						string productName = extras.Get(IntentExtraSource).ToString();
						var receivedProperties = extras.Get(IntentExtraProperties) as JavaDictionary;

						// The ID is compared ignoring case against the GUID made for this round,
						// so late replies to an earlier round are ignored.
						if (string.Compare(clientID, _clientID, true) != 0)
						{
							Log.Instance<DeviceResourceReceiver>(this).Info("Intent has incorrect client id, ignoring...");
							return;
						}


						IDictionary<string, string> properties = new Dictionary<string, string>();
						// Entries that are not strings become null through the as casts; a null
						// key makes Add throw, which the catch below logs.
						foreach (System.Collections.DictionaryEntry entry in receivedProperties)
							properties.Add(entry.Key as string, entry.Value as string);

						_receivedResponses += 1;

						Log.Instance<DeviceResourceReceiver>(this).Info("Calling received action...");
						// Hands the source product name and the copied map to the manager, still
						// on the handler thread.
						_propertiesReceivedAction(productName, properties);
						Log.Instance<DeviceResourceReceiver>(this).Info("Received action call completed.");
					}
					else
						Log.Instance<DeviceResourceReceiver>(this).Info("Intent has no compatible properties, ignoring...");
				}
				catch (Exception e)
				{
					Log.Instance<DeviceResourceReceiver>(this).Error(e.Message, e);
				}

				Log.Instance<DeviceResourceReceiver>(this).Info("Broadcast receiver callback processing complete.");
			}

			#endregion
		}

		#endregion

		#region Public fields

		/// <summary>
		/// Raised after each accepted reply with the providers that have no resource in use; the
		/// argument is null when there are none.
		/// </summary>
		public Action<IReadOnlyDictionary<string, GNSSProperties>> DevicePropertiesUpdated;

		#endregion

		#region Private fields

		private const string IntentActionResourceProperties = "com.brimeto.branelor.devresmgr.RESOURCE_PROPERTIES";

		private Context _context;
		private int _timeoutMS;
		private HandlerThread _handlerThread;
		private Handler _handler;
		private DeviceResourceReceiver _deviceResourceReceiver;
		/// <summary>
		/// The requests sent in the current round, kept so that cleanup can send each one again
		/// with its reply PendingIntent cleared.
		/// </summary>
		private List<Intent> _toIntents;
		/// <summary>
		/// Converted properties for the current round, keyed by product name; reset to null when a
		/// round starts.
		/// </summary>
		private Dictionary<string, GNSSProperties> _deviceResources;
		/// <summary>
		/// Number of providers asked in the current round; -1 until a round has found at least one
		/// provider.
		/// </summary>
		private int _expectedResponses = -1;
		/// <summary>
		/// Incremented for each reply handed over by the receiver; GetDeviceResources compares it
		/// with _expectedResponses.
		/// </summary>
		private int _receivedResponses = -1;
		private bool _isStarted;
		/// <summary>
		/// OnPropertiesReceived restarts a round only while _reinitAttempts is below this value.
		/// </summary>
		private const int MaxReinitAttempts = 5;
		private int _reinitAttempts;

		#endregion

		#region Public properties

		/// <summary>
		/// Same value as the last DevicePropertiesUpdated argument, so it can be null.
		/// </summary>
		public IReadOnlyDictionary<string, GNSSProperties> DeviceProperties { get; private set; }

		#endregion

		#region Private methods

		/// <summary>
		/// Opens a query round and returns false if one is already open or no provider is found.
		/// The thread, handler and receiver are built in local variables and stored in fields only
		/// after registration succeeds. A failure part way is logged, and any open round is cleaned
		/// up.
		/// </summary>
		private bool InitReceiveThread()
		{
			if (_handlerThread != null)
				return false;

			HandlerThread newThread = null;
			Handler newHandler = null;
			DeviceResourceReceiver newReceiver = null;

			_expectedResponses = -1;
			_receivedResponses = 0;

			Log.Instance<DeviceResourceManager>(this).Info("Get device resources starting...");

			try
			{
				// Discover resource providers
				Log.Instance<DeviceResourceManager>(this).Info("Obtaining the resolve info list...");
				List<ResolveInfo> resolveInfoList = GetResolveInfoList();
				// No provider means there is nothing to wait for, so the published properties are
				// cleared and no thread is started.
				if (resolveInfoList == null || resolveInfoList.Count == 0)
				{
					Log.Instance<DeviceResourceManager>(this).Info("Failed to obtain the resolve info list.");
					DeviceProperties = null;
					Log.Instance<DeviceResourceManager>(this).Error("Cannot find any compatible device services on this device.");
					return false;
				}
				Log.Instance<DeviceResourceManager>(this).Info("Resolve info list obtained successfully.");
				
				// Create thread
				Log.Instance<DeviceResourceManager>(this).Info("Starting Handler Thread...");
				newThread = new HandlerThread("DeviceResourceReceiveThread");
				newThread.Start();

				// Create handler
				Log.Instance<DeviceResourceManager>(this).Info("Creating looper handler...");
				newHandler = new Handler(newThread.Looper);
				Log.Instance<DeviceResourceManager>(this).Info("Looper handler created.");

				// Register broadcast receiver
				string clientID = Guid.NewGuid().ToString();
				Log.Instance<DeviceResourceManager>(this).Info("Creating device resource broadcast receiver...");
				// The expected count is the number of providers found, for example 3 when three
				// services passed discovery.
				newReceiver = new DeviceResourceReceiver(clientID, OnPropertiesReceived, newThread, resolveInfoList.Count);
				Log.Instance<DeviceResourceManager>(this).Info("Device resource broadcast receiver created.");
				Log.Instance<DeviceResourceManager>(this).Info("Creating intent filter...");
				IntentFilter filter = new IntentFilter(IntentActionResourceProperties);
				Log.Instance<DeviceResourceManager>(this).Info("Intent filter created.");
				Log.Instance<DeviceResourceManager>(this).Info("Registering device resource broadcast receiver...");
				// Passing the Handler makes OnReceive run on the new looper thread rather than the
				// main thread.
				_context.RegisterReceiver(newReceiver, filter, null, newHandler);
				Log.Instance<DeviceResourceManager>(this).Info("Device resource broadcast receiver registered.");

				_handlerThread = newThread;
				_handler = newHandler;
				_deviceResourceReceiver = newReceiver;
				_expectedResponses = resolveInfoList.Count;
				// Clearing the results here means each round collects only its own replies.
				_deviceResources = null;

				Log.Instance<DeviceResourceManager>(this).Info("Attempting to start services...");
				StartServices(clientID, resolveInfoList);
				Log.Instance<DeviceResourceManager>(this).Info("Services start attempt completed.");

				return true;
			}
			catch (Exception e)
			{
				Log.Instance<DeviceResourceManager>(this).Error(e.Message, e);
				CleanupReceiveThread();
			}

			return false;
		}

		/// <summary>
		/// Sends one request to each discovered service by setting the component explicitly. The
		/// reply PendingIntent is a broadcast of this manager's own action, restricted to this
		/// app's package, so the registered receiver gets it.
		/// </summary>
		private void StartServices(string clientID, List<ResolveInfo> resolveInfoList)
		{
			Intent request = null, to = null;
			PendingIntent pending = null;
			int requestCode = -1;

			_receivedResponses = 0;

			Log.Instance<DeviceResourceManager>(this).Info("Preparing to start services to query for internal GNSS...");
			List<Intent> toIntents = null;
			foreach (var resolveInfo in resolveInfoList)
			{
				Log.Instance<DeviceResourceManager>(this).InfoFormat("Starting service: {0} from package: {1}...", resolveInfo.ServiceInfo.Name, resolveInfo.ServiceInfo.PackageName);

				request = new Intent(IntentActionResourceProperties);
				request.SetPackage(_context.PackageName);
				request.SetFlags(ActivityFlags.BroughtToFront);
				// requestCode goes 0, 1, 2, … per service, so each PendingIntent is separate. With
				// UpdateCurrent, a shared code would overwrite the earlier one.
				pending = PendingIntent.GetBroadcast(_context, ++requestCode, request, PendingIntentFlags.UpdateCurrent);
				to = new Intent(ResourcePropertiesAPI.Request);
				to.SetComponent(new ComponentName(resolveInfo.ServiceInfo.PackageName, resolveInfo.ServiceInfo.Name));
				to.PutExtra(DeviceResourceReceiver.IntentExtraPendingIntent, (Android.OS.IParcelable)pending);
				// The index extra is always sent as 0.
				to.PutExtra(DeviceResourceReceiver.IntentExtraIndex, 0);
				to.PutExtra(DeviceResourceReceiver.IntentExtraClientID, clientID);
				if (toIntents == null)
					toIntents = new List<Intent>();
				toIntents.Add(to);

				_context.StartService(to);
				Log.Instance<DeviceResourceManager>(this).InfoFormat("Service started: {0} from package: {1}", resolveInfo.ServiceInfo.Name, resolveInfo.ServiceInfo.PackageName);
			}
			_toIntents = toIntents;
			Log.Instance<DeviceResourceManager>(this).Info("Completed starting services to query for internal GNSS.");
		}


		/// <summary>
		/// Returns every service that handles the Request action and whose application metadata
		/// sets the Meta flag to true. The result is an empty list, not null, when none qualify.
		/// </summary>
		private List<ResolveInfo> GetResolveInfoList()
		{
			PackageManager packageManager = _context.PackageManager;
			List<ResolveInfo> resolveInfoList = new List<ResolveInfo>();

			Log.Instance<DeviceResourceManager>(this).Info("Starting service discovery...");
			foreach (var resolveInfo in packageManager.QueryIntentServices(new Intent(ResourcePropertiesAPI.Request), PackageInfoFlags.MetaData))
			{
				try
				{
					BaseBundle meta = null;
					meta = packageManager.GetApplicationInfo(resolveInfo.ServiceInfo.PackageName, PackageInfoFlags.MetaData).MetaData;
					if (meta != null &&
						meta.GetBoolean(ResourcePropertiesAPI.Meta, false))
					{
						Log.Instance<DeviceResourceManager>(this).InfoFormat("Discovered service: {0} from package: {1}", resolveInfo.ServiceInfo.Name, resolveInfo.ServiceInfo.PackageName);
						resolveInfoList.Add(resolveInfo);
					}
				}
				catch (PackageManager.NameNotFoundException)
				{ }
				catch (Exception e)
				{
					Log.Instance<DeviceResourceManager>(this).Error(e.Message, e);
				}
			}
			Log.Instance<DeviceResourceManager>(this).Info("Service discovery completed.");

			return resolveInfoList;
		}


		/// <summary>
		/// Closes the current round: each stored request is sent again with a null PendingIntent,
		/// and the looper thread is stopped and disposed. The handler and receiver are then
		/// disposed, and the receiver is unregistered. Each field is cleared before its object is
		/// released, so a second call finds nulls and does nothing. Errors are logged and not
		/// rethrown.
		/// </summary>
		private void CleanupReceiveThread()
		{
			try
			{
				if (_toIntents != null)
				{
					foreach (Intent to in _toIntents)
					{
						to.PutExtra(DeviceResourceReceiver.IntentExtraPendingIntent, (IParcelable)null);
						_context.StartService(to);
					}
				}
				_toIntents = null;

				HandlerThread handlerThread = _handlerThread;
				_handlerThread = null;
				if (handlerThread != null)
				{
					Log.Instance<DeviceResourceManager>(this).Info("Disposing handler thread...");
					handlerThread.QuitSafely();
					handlerThread.Dispose();
					handlerThread = null;
					Log.Instance<DeviceResourceManager>(this).Info("Handler thread disposed.");
				}
				else
					Log.Instance<DeviceResourceManager>(this).Info("Handler thread is null and does not need disposing.");

				Handler handler = _handler;
				_handler = null;
				if (handler != null)
				{
					Log.Instance<DeviceResourceManager>(this).Info("Disposing looper handler...");
					handler.Dispose();
					handler = null;
					Log.Instance<DeviceResourceManager>(this).Info("Looper handler disposed.");
				}
				else
					Log.Instance<DeviceResourceManager>(this).Info("Looper handler is null and does not need disposing.");

				var deviceResourceReceiver = _deviceResourceReceiver;
				_deviceResourceReceiver = null;
				if (deviceResourceReceiver != null)
				{
					_context.UnregisterReceiver(deviceResourceReceiver);
					deviceResourceReceiver.Dispose();
					deviceResourceReceiver = null;
				}
			}
			catch (Exception e)
			{
				Log.Instance<DeviceResourceManager>(this).Error(e.Message, e);
			}
		}


		/// <summary>
		/// Converts one reply and adds it to the round's accumulated results. The returned
		/// read-only wrapper covers every product received so far in this round, not only this one.
		/// The method returns null when conversion fails or throws.
		/// </summary>
		private IReadOnlyDictionary<string, GNSSProperties> ConvertProperties(string productName, IDictionary<string, string> properties)
		{
			Log.Instance<DeviceResourceManager>(this).Info("Converting Device properties...");

			IReadOnlyDictionary<string, GNSSProperties> result = null;

			GNSSProperties deviceProperties = null;
			try
			{
				deviceProperties = GNSSPropertiesConverter.Convert(properties);
			}
			catch (Exception conversionException)
			{
				Log.Instance<DeviceResourceManager>(this).Error(conversionException.Message, conversionException);
			}

			if (deviceProperties != null)
			{
				Log.Instance<DeviceResourceManager>(this).Info("Device properties were converted successfully.");

				var dict = _deviceResources;
				if (dict == null)
					dict = new Dictionary<string, GNSSProperties>();
				_deviceResources = dict;

				Log.Instance<DeviceResourceManager>(this).InfoFormat("Adding service: {0}...", productName);

				// Add throws if the same product name replies twice in one round; the receiver's
				// catch logs it.
				dict.Add(productName, deviceProperties);
				if (dict != null)
					result = new ReadOnlyDictionary<string, GNSSProperties>(dict);

				Log.Instance<DeviceResourceManager>(this).InfoFormat("Service added: {0}", productName);
			}
			else
				Log.Instance<DeviceResourceManager>(this).Info("Device properties were NOT converted successfully.");

			Log.Instance<DeviceResourceManager>(this).Info("Service properties processing completed.");

			return result;
		}


		/// <summary>
		/// After converting the reply, the method keeps each product from the accumulated results
		/// only if none of its resources is InUse, publishes that set, and raises
		/// DevicePropertiesUpdated. If any resource is in use while the manager is started, it
		/// calls Stop and then Start again, unless the attempt counter has reached
		/// MaxReinitAttempts.
		/// </summary>
		private void OnPropertiesReceived(string productName, IDictionary<string, string> properties)
		{
			_receivedResponses++;

			var convertedProperties = ConvertProperties(productName, properties);

			Dictionary<string, GNSSProperties> internalGnssProperties = null;

			// Look for internal GNSS resources...
			bool enumerateInternal = false;

			bool isAllAvailable = false;

			// Check all resources in all received properties
			foreach (KeyValuePair<string,GNSSProperties> prodPropPair in convertedProperties)
			{
				// A product counts as fully available until one of its resources is found InUse;
				// other availability values do not exclude it.
				isAllAvailable = true;

				foreach(var resPropPair in prodPropPair.Value.Resources)
				{
					switch (resPropPair.Value.Availability)
					{
						case GNSSProperties.Resource.AvailabilityType.Available:
							break;
						// An in-use resource also marks the round for a restart, which is checked
						// after all products have been looked at.
						case GNSSProperties.Resource.AvailabilityType.InUse:
							isAllAvailable = false;
							enumerateInternal = true;

							break;

						default:
							break;
					}
				}

				if (isAllAvailable)
				{
					if (internalGnssProperties == null)
						internalGnssProperties = new Dictionary<string, GNSSProperties>();

					internalGnssProperties.Add(prodPropPair.Key, prodPropPair.Value);
				}
			}

			DeviceProperties = internalGnssProperties;
			DevicePropertiesUpdated?.Invoke(internalGnssProperties);

			_reinitAttempts++;

			// Stop tears down the current thread and receiver before Start opens a new round with
			// a new client ID.
			if (_isStarted && enumerateInternal)
			{
				this.Stop();
				if (_reinitAttempts < MaxReinitAttempts)
					Start();
			}
		}

		#endregion

		#region Public methods

		public DeviceResourceManager(Context context, int timeoutMS)
		{
			_context = context;
			_timeoutMS = timeoutMS;
			Log.Instance<DeviceResourceManager>(this).InfoFormat("Timeout is set for {0}ms", timeoutMS);
		}


		/// <summary>
		/// Runs one blocking round and returns true only when every discovered provider replied
		/// before the timeout. It returns false straight away if a round is already open or no
		/// provider exists.
		/// </summary>
		public bool GetDeviceResources()
		{
			Log.Instance<DeviceResourceManager>(this).Info("Get device resources starting...");

			try
			{
				if (!InitReceiveThread())
					return false;

				var thread = _handlerThread;

				if (thread != null && thread.IsAlive)
				{
					Log.Instance<DeviceResourceManager>(this).Info("Handler thread is still alive, joining thread...");
					// The looper thread does not end on its own, so Join waits up to the timeout
					// while replies are handled on that thread; QuitSafely then ends it.
					thread.Join(_timeoutMS);
					Log.Instance<DeviceResourceManager>(this).Info("Handler thread is joined.");
					Log.Instance<DeviceResourceManager>(this).Info("Notifying handler thread to safely quit...");
					thread.QuitSafely();
					Log.Instance<DeviceResourceManager>(this).Info("Handler thread notified.");
				}
				else
					Log.Instance<DeviceResourceManager>(this).Info("Handler thread is NOT alive.");
					   
			}
			catch (Exception e)
			{
				Log.Instance<DeviceResourceManager>(this).Error(e.Message, e);
			}

			CleanupReceiveThread();

			Log.Instance<DeviceResourceManager>(this).Info("Get device resources completed.");

			// Example: three providers and two replies within the timeout give 3 != 2, so the
			// result is false even though DeviceProperties may already hold data.
			if (_expectedResponses != _receivedResponses)
				return false;
			
			return true;
		}

		/// <summary>
		/// Opens a round that stays active until Stop is called and resets the restart counter; the
		/// result is false if no round could be opened.
		/// </summary>
		public bool Start()
		{
			_reinitAttempts = 0;
			_isStarted = InitReceiveThread();
			return _isStarted;
		}


		/// <summary>
		/// Clearing _isStarted stops OnPropertiesReceived from restarting rounds.
		/// </summary>
		public void Stop()
		{
			CleanupReceiveThread();
			_isStarted = false;
		}

		#endregion
	}
}
