/*
 * Drives the position-source picker: the user picks a source type, and for Bluetooth or replay
 * types also picks a device or recording, then a receiver workflow is asked to take control of
 * that connection. Init builds the type list and recent connections, and Show subscribes to the
 * discovery service and the internal and module-bay receiver monitors and starts a two-second
 * Bluetooth adapter poll; Hide undoes those steps. Discovered devices reach the list on the UI
 * thread, while connection attempts run on the thread pool. Navigation back happens either at
 * once, when the chosen source is already active, or when the workflow reports Initializing or
 * Failed for a connection chosen here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Core.Parse.StringDictionary;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using TinyIoC;

using Vernacular;

using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Navigation;
using Brimeto.BRANELOR.PuckApp.UI.Common.Utilities;

using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;

using Brimeto.PacificBay.Connections.GNSS.Core;
using Brimeto.PacificBay.Connections.GNSS.Internal;
using Brimeto.PacificBay.Connections.GNSS.Empower;

using Brimeto.Logging;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    /// <summary>
    /// View model for choosing the receiver connection; the shared workflow comes from
    /// ReceiverWorkflowViewModelBase through the ReceiverWorkflow property.
    /// </summary>
    public class PositionSourceViewModel : ReceiverWorkflowViewModelBase
    {
        #region Fields

        /// <summary>
        /// Set only between Show and Hide; CheckBluetoothAdapter treats null as the signal to stop
        /// working.
        /// </summary>
        private Timer _bluetoothAdapterMonitor;

        private readonly IDiscovery _discovery;
        private readonly IUIInvoker _uiInvoker;
        private readonly IDeviceCatalog _catalog;

        private readonly IAppSettingsManager _settings;

        private IGNSSReceiverMonitor _internalGNSSReceiverMonitor;
        private IGNSSReceiverMonitor _moduleBayGNSSReceiverMonitor;


        /// <summary>
        /// Bumped by DoRefresh and Show; the step at each bump wraps from uint.MaxValue back to 1,
        /// so the value never returns to zero after the first bump.
        /// </summary>
        private uint _refreshCount;

        /// <summary>
        /// Shared by SelectedPositionSource and SelectedRecentConnection, so choosing a recent
        /// connection also changes the selected source.
        /// </summary>
        private ConnectionInfo _selected;

        /// <summary>
        /// Created once and exposed through PositionSources; it is cleared and refilled in place,
        /// so views bound to it stay attached.
        /// </summary>
        private readonly ObservableCollection<ConnectionInfo> _positionSources;

        private List<ConnectionInfo> _recentConnections;

        private ConnectionInfo _selectedRecentConnection;

        private PositionSourceTypeInfo _selectedPositionSourceTypeInfo;

        public event ProtectedEventHandler InitializedPositionSources;
        public event ProtectedEventHandler AvailableDeviceFound;

        private ConnectionType _selectedConnectionType;

        private int _instanceId;

        /// <summary>
        /// Starts as true, so the Bluetooth list may show until the first adapter check or failed
        /// discovery reports otherwise.
        /// </summary>
        private bool _isBluetoothAvailable = true;

        private IReadOnlyCollection<ConnectionInfo> _internalGNSSReceivers;
        private IReadOnlyCollection<ConnectionInfo> _moduleBayGNSSReceivers;

        private string _detailed;

        private List<PositionSourceTypeInfo> _positionSourceTypes = null;
        /// <summary>
        /// Always the first entry of the type list, so PrepareConnectionTypes falls back to it when
        /// nothing is selected; its SourceType None keeps the select button disabled.
        /// </summary>
        private readonly PositionSourceTypeInfo _unselectedPositionSourceTypeInfo = new PositionSourceTypeInfo
        {
            Prompt = Catalog.GetString("Position Source"),
            Name = Catalog.GetString("Please select..."),
            SourceType = ConnectionType.None,
            SourceInfo = new ConnectionInfo(ConnectionType.None, "Please select...", null)
        };
        /// <summary>
        /// The only fixed entry with a ready SourceInfo, so ConnectToSelectedPositionSource can use
        /// it directly.
        /// </summary>
        private readonly PositionSourceTypeInfo _locationServicesPositionSourceTypeInfo = new PositionSourceTypeInfo
        {
            Prompt = Catalog.GetString("Position Source"),
            Name = PositionSourceNameConverter.Convert("Location Services"),
            SourceType = ConnectionType.LocationServices,
            SourceInfo = new ConnectionInfo(ConnectionType.LocationServices, PositionSourceNameConverter.Convert("Location Services"), new Uri("location:///"))
        };

        /// <summary>
        /// SourceInfo is null because the actual device is chosen from PositionSources, not from
        /// the type entry.
        /// </summary>
        private readonly PositionSourceTypeInfo _bluetoothPositionSourceTypeInfo = new PositionSourceTypeInfo
        {
            Prompt = Catalog.GetString("Position Source"),
            Name = Catalog.GetString("Bluetooth"),
            SourceType = ConnectionType.Bluetooth,
            SourceInfo = null
        };
        /// <summary>
        /// Listed only when at least one .gnss recording exists; the file is chosen from
        /// PositionSources.
        /// </summary>
        private readonly PositionSourceTypeInfo _replayGNSSPositionSourceTypeInfo = new PositionSourceTypeInfo
        {
            Prompt = Catalog.GetString("Position Source"),
            Name = Catalog.GetString("Replay GNSS"),
            SourceType = ConnectionType.ReplayGNSS,
            SourceInfo = null
        };
        #endregion

        #region Construction

        /// <summary>
        /// Only stores the services; monitors, type lists and recent connections are loaded in
        /// Init, and discovery hooks are attached in Show.
        /// </summary>
        public PositionSourceViewModel(IMvxNavigationService navigationService, IUIInvoker invoker, IDeviceCatalog deviceCatalog, IAppSettingsManager settings, IDiscovery discovery)
            : base(navigationService)
        {
            Log.Instance<PositionSourceViewModel>(this).DebugFormat("PositionSourceViewModel CTOR IN");

            Title = Catalog.GetString("Source");

            _uiInvoker = invoker;
            _catalog = deviceCatalog;
            _positionSources = new ObservableCollection<ConnectionInfo>();
            _settings = settings;
            _discovery = discovery;

            // Default back target, kept when Init receives no navigation parameters.
            BackNavigationRequest = new MvxViewModelRequest(typeof(HomeViewModel), null, null);

            // _instanceCount starts at 1, so the first instance gets id 2, the next 3, and so on;
            // the id is used only in trace output.
            _instanceId = Interlocked.Increment(ref _instanceCount);
            Log.Instance<PositionSourceViewModel>(this).TraceFormat("Created BluetoothDeviceViewModel, instanceId: {0}", _instanceId);
        }

        public MvxViewModelRequest BackNavigationRequest { get; private set; }

        /// <summary>
        /// Sets the back target, loads the receiver monitors that are registered, and builds the
        /// type and recent lists; it clears the selected type first so PrepareConnectionTypes
        /// selects the placeholder entry.
        /// </summary>
        public void Init(RestrictedModeNavigationParameters target)
        {
            MvxViewModelRequest request = null;
            if (target != null)
            {
                MvxViewModelRequestCustomTextSerializer s = new MvxViewModelRequestCustomTextSerializer();

                // A parameter object with no serialized request falls back to the home screen, the
                // same target the constructor set.
                if (target.SerializedBackTargetRequest == null) request = new MvxViewModelRequest(typeof(HomeViewModel), null, null);
                else request = s.DeserializeObject<MvxViewModelRequest>(target.SerializedBackTargetRequest);

                BackNavigationRequest = request;
            }

            // Either monitor may be unregistered on a given platform; its receiver list then stays
            // null and PrepareConnectionTypes adds no entries for it.
            if (Mvx.CanResolve<IInternalGNSSReceiverMonitor>())
            {
                _internalGNSSReceiverMonitor = Mvx.Resolve<IInternalGNSSReceiverMonitor>();
                _internalGNSSReceivers = _internalGNSSReceiverMonitor.GNSSReceivers;
            }
            if (Mvx.CanResolve<IModuleBayGNSSReceiverMonitor>())
            {
                _moduleBayGNSSReceiverMonitor = Mvx.Resolve<IModuleBayGNSSReceiverMonitor>();
                _moduleBayGNSSReceivers = _moduleBayGNSSReceiverMonitor.GNSSReceivers;
            }
            // Setting the field directly, not the property, avoids reading SourceType on null;
            // PrepareConnectionTypes then assigns the first entry through the property.
            _selectedPositionSourceTypeInfo = null;
            _selectedConnectionType = ConnectionType.None;
            PrepareConnectionTypes();
            PrepareRecentConnections();

            RaisePropertyChanged(() => DisplayAvailablePositionSources); ;
            RaisePropertyChanged(() => DisplayBluetoothErrorMessage);
        }

        public string NoRecentConnectionsAvailable => Catalog.GetString("No recent connections available");

        /// <summary>
        /// RecentConnections builds a new collection on each read, so this reflects the list loaded
        /// by PrepareRecentConnections.
        /// </summary>
        public bool ShowRecentConnectionsList => RecentConnections.Any();

        public string BluetoothNotEnabledText => Catalog.GetString("Please turn Bluetooth on in your device settings");

        /// <summary>
        /// True only when the Bluetooth type is chosen and the adapter is not available; it is the
        /// reverse of the Bluetooth half of DisplayAvailablePositionSources.
        /// </summary>
        public bool DisplayBluetoothErrorMessage => SelectedConnectionType == ConnectionType.Bluetooth && !IsBluetoothAvailable;

        /// <summary>
        /// Used to determine if Bluetooth Adapter is available.
        /// if unavailable is set to false, message will display informing user to turn on bluetooth.
        /// </summary>
        public bool IsBluetoothAvailable
        {

            // Written from the timer thread by CheckBluetoothAdapter and from discovery calls, so
            // change notifications can come from either thread.
            get => _isBluetoothAvailable;
            set
            {
                // Returning early on no change keeps the two-second poll from raising
                // notifications every tick.
                if (_isBluetoothAvailable == value)
                    return;
                Log.Instance<PositionSourceViewModel>(this).InfoFormat("Bluetooth Adapter availability changed. Now {0}", value ? "available" : "unavailable");

                // Only a change to available on the Bluetooth screen, with no scan already
                // running, starts a new refresh.
                if (value && SelectedConnectionType == ConnectionType.Bluetooth && !IsDiscovering)
                {
                    //If we are on the Bluetooth screen, then refresh.
                    Mvx.Resolve<IUIInvoker>().Invoke(() => DoRefresh());
                }
                _isBluetoothAvailable = value;
                RaisePropertyChanged(() => IsBluetoothAvailable);
                RaisePropertyChanged(() => DisplayAvailablePositionSources);
                RaisePropertyChanged(() => DisplayBluetoothErrorMessage);
            }
        }

        public string DefaultPositionSourceString => Catalog.GetString("Please select");

        /// <summary>
        /// Translatable version of "refresh"
        /// </summary>
        public string RefreshButtonText => Catalog.GetString("Refresh");

        public string Recent => Catalog.GetString("Recent");

        public override bool Refreshable { get { return true; } }

        /// <summary>
        /// Returns every *.gnss file directly in the local application data folder named after the
        /// running assembly's product attribute; a missing folder gives an empty array, not an
        /// error.
        /// </summary>
        private string[] GetAvailableGNSSFiles()
        {
            string[] result = new string[0];
            var customAttribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
            string product = customAttribute.Product;
            // The recordings of the service of that name, in its data folder.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), product);
            if (Directory.Exists(folder))
                result = Directory.GetFiles(folder, "*.gnss");
            return result;
        }

        /// <summary>
        /// Refresh is per type: ReplayGNSS lists recordings from disk, and every other type goes
        /// through the Bluetooth population path with userRequested set, so it always starts a scan
        /// when the adapter is usable.
        /// </summary>
        public override void DoRefresh()
        {
            if (SelectedConnectionType == ConnectionType.ReplayGNSS)
            {
                // The replay list is rebuilt from scratch on each refresh, so deleted recordings
                // disappear and new ones appear.
                PositionSources.Clear();
                string[] availableFiles = GetAvailableGNSSFiles();
                foreach (string fileName in availableFiles)
                {
                    // The full path goes into the URI while only the file name is shown; a file
                    // named track.gnss is listed as track.gnss.
                    PositionSources.Add(new ConnectionInfo(ConnectionType.ReplayGNSS, Path.GetFileName(fileName), new Uri("replay:///name:" + fileName)));
                }
                return;
            }

            // We may be here because this is the first Refresh request that has come into the system.
            // We could have been created on construction (already queued up in ThreadPool)
            // and the call to Discover() happened before we got started on the Show-case
            // Either way, the check below should pass and only 1 thread should enter
            // for this instance.
            if (IsDiscovering)
                return;

            var cachedCount = _refreshCount;
            if (cachedCount != _refreshCount)
            {
                Log.Instance<PositionSourceViewModel>(this).WarnFormat("Refresh Bailing due to incorrect refresh count, expecting: {0}, but was: {1}", cachedCount, _refreshCount);
                return;
            }
            // Example of the wrap: at uint.MaxValue - 1 the result is uint.MaxValue, and at
            // uint.MaxValue the modulo gives 0 so the result is 1.
            _refreshCount = _refreshCount % uint.MaxValue + 1;

            try
            {
                InitializePositionSourcesCollection(true);
            }
            catch (AdapterNotAvailableException ad)
            {
                // An adapter failure during population only marks Bluetooth unavailable, which
                // switches the view to the Bluetooth error message.
                BluetoothNotEnabledMsg(ad,false);
            }
        }

        /// <summary>
        /// Set to a progress text when a scan starts and cleared in OnDiscoveryComplete.
        /// </summary>
        public string DetailedMessage
        {
            get => _detailed;
            private set
            {
                _detailed = value;
                RaisePropertyChanged(() => DetailedMessage);
            }
        }

        /// <summary>
        /// Bluetooth and ReplayGNSS need a chosen entry from PositionSources; fixed types with
        /// their own SourceInfo need none; None, General and unknown types keep the button off.
        /// </summary>
        public bool IsSelectButtonEnabled
        {
            get
            {
                bool retVal;
                switch (SelectedConnectionType)
                {
                    case ConnectionType.None:
                        retVal = false;
                        break;
                    case ConnectionType.LocationServices:
                        retVal = true;
                        break;
                    case ConnectionType.ReplayGNSS:
                        retVal = (SelectedPositionSource != null );
                        break;
                    case ConnectionType.Bluetooth:
                        retVal = (SelectedPositionSource != null);
                        break;
                    case ConnectionType.General:
                        retVal = false;
                        break;
                    case ConnectionType.Internal:
                    case ConnectionType.Module:
                    case ConnectionType.ExternalGNSS:
                        retVal = true;
                        break;
                    default:
                        retVal = false;
                        break;

                }

                return retVal;
            }
        }

        public string SelectButtonText => Catalog.GetString("Select", "Button text to indicate the action that will be executed if the button is clicked");

        /// <summary>
        /// Each read builds a new command; the refresh button runs DoRefresh for whichever type is
        /// selected.
        /// </summary>
        public System.Windows.Input.ICommand DiscoverAvailablePositionSourcesCommand => (new MvxCommand(DoRefresh));
        public System.Windows.Input.ICommand ConnectToSelectedPositionSourceCommand => (new MvxCommand(ConnectToSelectedPositionSource));

        /// <summary>
        /// The list shows for replay files always and for Bluetooth only while the adapter is
        /// usable.
        /// </summary>
        public bool DisplayAvailablePositionSources => (SelectedConnectionType == ConnectionType.Bluetooth && IsBluetoothAvailable) || (SelectedConnectionType == ConnectionType.ReplayGNSS);

        /// <summary>
        /// A new copy of the list loaded from app settings, so edits to the returned collection do
        /// not reach _recentConnections.
        /// </summary>
        public ObservableCollection<ConnectionInfo> RecentConnections => new ObservableCollection<ConnectionInfo>(_recentConnections);


        /// <summary>
        /// Also stores the choice in the user preferences, and for Bluetooth or ReplayGNSS fills
        /// the list before the notifications go out.
        /// </summary>
        public ConnectionType SelectedConnectionType
        {
            get => _selectedConnectionType;
            set
            {

                UserPreferences prefs = _settings.UserPreferences;

                // There is no equality check, so setting the same value again also saves it and
                // refreshes again.
                _selectedConnectionType = value;

                prefs.SelectedPositionSource = _selectedConnectionType;
                if (_selectedConnectionType == ConnectionType.Bluetooth || _selectedConnectionType == ConnectionType.ReplayGNSS)
                {
                    DoRefresh();
                }
                RaisePropertyChanged(() => SelectedConnectionType);

                RaisePropertyChanged(() => DisplayAvailablePositionSources);
                RaisePropertyChanged(() => DisplayBluetoothErrorMessage);

                RaisePropertyChanged(() => SelectButtonText);

                RaisePropertyChanged(() => IsSelectButtonEnabled);

                RaisePropertyChanged(() => AvailableDevicesPrompt);


            }
        }
        /// <summary>
        /// The value must not be null, since its SourceType is read to set SelectedConnectionType,
        /// which in turn may trigger a refresh.
        /// </summary>
        public PositionSourceTypeInfo SelectedPositionSourceTypeInfo
        {
            get => _selectedPositionSourceTypeInfo;
            set
            {
                _selectedPositionSourceTypeInfo = value;
                RaisePropertyChanged(() => SelectedPositionSourceTypeInfo);
                SelectedConnectionType = _selectedPositionSourceTypeInfo.SourceType;
            }
        }

        /// <summary>
        /// Rebuilds the type list in a fixed order: placeholder, location services, Bluetooth, each
        /// internal receiver, each module-bay receiver, then the replay entry if any recording
        /// exists.
        /// </summary>
        private void PrepareConnectionTypes()
        {
            _positionSourceTypes = new List<PositionSourceTypeInfo>();
            _positionSourceTypes.Add(_unselectedPositionSourceTypeInfo);
            _positionSourceTypes.Add(_locationServicesPositionSourceTypeInfo);
            _positionSourceTypes.Add(_bluetoothPositionSourceTypeInfo);

            if (_internalGNSSReceivers != null)
            {
                foreach (var connection in _internalGNSSReceivers)
                {
                    // Internal receiver names pass through the name converter, while module-bay
                    // names below are shown as reported.
                    var name = PositionSourceNameConverter.Convert(connection.Name);

                    var positionSourceTypeInfo = new PositionSourceTypeInfo
                    {
                        Prompt = PositionSourcePrompt,
                        Name = name,
                        SourceType = ConnectionType.Internal,
                        SourceInfo = connection
                    };

                    _positionSourceTypes.Add(positionSourceTypeInfo);
                }
            }
            if (_moduleBayGNSSReceivers != null)
            {
                foreach (var connection in _moduleBayGNSSReceivers)
                {
                    var positionSourceTypeInfo = new PositionSourceTypeInfo
                    {
                        Prompt = PositionSourcePrompt,
                        Name = connection.Name,
                        SourceType = ConnectionType.Module,
                        SourceInfo = connection
                    };

                    _positionSourceTypes.Add(positionSourceTypeInfo);
                }
            }
            string[] availableFiles = GetAvailableGNSSFiles();// get alist of file
            if (availableFiles.Length > 0)
            {
                _positionSourceTypes.Add(_replayGNSSPositionSourceTypeInfo);
            }

            RaisePropertyChanged(() => PositionSourceTypes);

            // Only a cleared selection is reset, and it is reset to the placeholder at index 0; a
            // selection made earlier stays as it is.
            if (SelectedPositionSourceTypeInfo == null)
                SelectedPositionSourceTypeInfo = PositionSourceTypes[0];
        }
        /// <summary>
        /// Called by the internal receiver monitor; the selection is cleared so the rebuilt list
        /// comes back with the placeholder chosen.
        /// </summary>
        private void OnInternalGNSSReceiversChanged(IReadOnlyCollection<ConnectionInfo> param)
        {
            _selectedPositionSourceTypeInfo = null;
            _internalGNSSReceivers = param;
            PrepareConnectionTypes();
        }

        /// <summary>
        /// Same reset as for internal receivers, driven by the module-bay monitor.
        /// </summary>
        private void OnModuleBayGNSSReceiversChanged(IReadOnlyCollection<ConnectionInfo> param)
        {
            _selectedPositionSourceTypeInfo = null;
            _moduleBayGNSSReceivers = param;
            PrepareConnectionTypes();
        }

        private void PrepareRecentConnections()
        {
            AppSettings settings = _settings.AppSettings;

            // This can change on events raising so we want to
            // grab it once at that beginning and use it throughout
            // But this must be set otherwise the UI will be disconnected from the VM
            // We want to hold onto this reference.
            _recentConnections = settings.RecentConnections;
            RaisePropertyChanged(() => ShowRecentConnectionsList);
        }

        /// <summary>
        /// A new array on each read, so bindings see the list as of the last PrepareConnectionTypes
        /// call.
        /// </summary>
        public PositionSourceTypeInfo[] PositionSourceTypes =>
            _positionSourceTypes.ToArray();

        public string PositionSourcePrompt => Catalog.GetString("Position Source");

        /// <summary>
        /// The list heading follows the type: recordings are called files and Bluetooth entries
        /// devices.
        /// </summary>
        public string AvailableDevicesPrompt => SelectedConnectionType == ConnectionType.ReplayGNSS ? Catalog.GetString("Available Files") : Catalog.GetString("Available Devices");

        public ObservableCollection<ConnectionInfo> PositionSources => _positionSources;
        #endregion

        #region MvvmSchematic<DeviceSelectionState> Overrides

        /// <summary>
        /// Hooks discovery and monitor events, then for the Bluetooth type fills the list without
        /// forcing a scan, and finally starts the adapter poll; Hide undoes each step.
        /// </summary>
        protected override void Show()
        {
            base.Show();
            Log.Instance<PositionSourceViewModel>(this).TraceFormat("Showing ViewModel, instance: {0}", _instanceId);
            // These subscriptions are removed in UnhookDiscoveryHandlers, called from Hide and
            // when a Bluetooth source is chosen.
            _discovery.DiscoveryStarted += OnDiscoveryStarted;
            _discovery.DeviceDiscovered += OnDeviceDiscovered;
            _discovery.DiscoveryComplete += OnDiscoveryComplete;

            //Restore connections for GNSS Receiver
            if (_internalGNSSReceiverMonitor == null && Mvx.CanResolve<IInternalGNSSReceiverMonitor>())
            {
                _internalGNSSReceiverMonitor = Mvx.Resolve<IInternalGNSSReceiverMonitor>();
            }
            if (_moduleBayGNSSReceiverMonitor == null && Mvx.CanResolve<IModuleBayGNSSReceiverMonitor>())
            {
                _moduleBayGNSSReceiverMonitor = Mvx.Resolve<IModuleBayGNSSReceiverMonitor>();
            }

            // Each monitor is resolved in Init or just above only when it is registered, so a
            // monitor may still be null here.
            if (_internalGNSSReceiverMonitor != null)
                _internalGNSSReceiverMonitor.GNSSReceiversChanged += OnInternalGNSSReceiversChanged;
            if (_moduleBayGNSSReceiverMonitor != null)
                _moduleBayGNSSReceiverMonitor.GNSSReceiversChanged += OnModuleBayGNSSReceiversChanged;

            // We have caught view cycling.
            // The user has shown us with a discovery in progress,
            // navigated away and now back to us again.
            // We want to stop the other pending discovery and
            // start a new one
            var cachedCount = _refreshCount;
            if (cachedCount != _refreshCount)
            {
                Log.Instance<PositionSourceViewModel>(this).WarnFormat("Show Bailing due to incorrect refresh count, expecting: {0}, but was: {1}", cachedCount, _refreshCount);
                return;
            }
            // Same wrapping bump as in DoRefresh.
            _refreshCount = _refreshCount % uint.MaxValue + 1;
            

            // When we were created, we did not start discovery
            // We want to automatically do a discovery as soon as
            // we are shown.
            if (SelectedConnectionType == ConnectionType.Bluetooth)
            {
                try
                {
                    Log.Instance<PositionSourceViewModel>(this).Trace("Show Initializing device collection");
                    // Passing false lets a recent scan be reused; a fresh scan starts only when
                    // the last one is missing or over a minute old.
                    InitializePositionSourcesCollection(false);
                }
                catch (AdapterNotAvailableException ad)
                {
                    BluetoothNotEnabledMsg(ad,false);
                }
            }

            // Started after the first population, so the first adapter check comes two seconds
            // after Show.
            CreateBluetoothMonitor();
        }

        /// <summary>
        /// Unhook discovery event handlers.  Handlers are hooked up in Show()
        /// </summary>
        private void UnhookDiscoveryHandlers()
        {
            // Detaching the handlers stops later discovery results from reaching the list, as used
            // by Hide and by a Bluetooth selection.
            var discovery = _discovery;

            if (discovery != null)
            {
                discovery.DiscoveryStarted -= OnDiscoveryStarted;
                discovery.DeviceDiscovered -= OnDeviceDiscovered;
                discovery.DiscoveryComplete -= OnDiscoveryComplete;
            }
        }

        /// <summary>
        /// The timer is stopped before the handlers are removed; the receiver lists are then
        /// cleared, and Show does not read them again, so they are refilled by monitor change
        /// events or a later Init.
        /// </summary>
        protected override void Hide()
        {
            Log.Instance<PositionSourceViewModel>(this).TraceFormat("Hiding ViewModel, instance: {0}", _instanceId);
            DestroyBluetoothMonitor();
            UnhookDiscoveryHandlers();

            var internalGNSSReceiverMonitor = _internalGNSSReceiverMonitor;
            if (internalGNSSReceiverMonitor != null)
                internalGNSSReceiverMonitor.GNSSReceiversChanged -= OnInternalGNSSReceiversChanged;
            var moduleBayGNSSReceiverMonitor = _moduleBayGNSSReceiverMonitor;
            if(moduleBayGNSSReceiverMonitor != null)
                moduleBayGNSSReceiverMonitor.GNSSReceiversChanged -= OnModuleBayGNSSReceiversChanged;

            _internalGNSSReceivers = null;
            _moduleBayGNSSReceivers = null;

            base.Hide();
        }
        #endregion

        #region Bluetooth Monitoring

        private void CreateBluetoothMonitor()
        {
            // Create a timer that executes every two seconds,
            // checks to see if there is a valid bluetooth adapter
            // to use.
            _bluetoothAdapterMonitor = new Timer(CheckBluetoothAdapter, null, 2000, 2000);
        }

        /// <summary>
        /// Determines if there is a valid bluetooth adapter to use.
        /// This is done in our plugin, as there is (in our case), only
        /// one adapter per BD installation.  Unlikely to be null.
        /// </summary>
        /// <param name="state">Thread timer state.</param>
        private void CheckBluetoothAdapter(object state)
        {
            // If Destroy has been called, the monitor is null.
            if (_bluetoothAdapterMonitor == null)
                return;

            try
            {
                // Availability here means the catalog and its known-device list are both present;
                // no device is probed.
                var adapterCheck = _catalog != null && _catalog.KnownDevices != null;                    

                IsBluetoothAvailable = adapterCheck;
            }
            catch (Exception)
            {
                // Handle this exception, characteristic of
                // the user changing state "Airplane Mode".
                IsBluetoothAvailable = false;
            }
        }

        /// <summary>
        /// Destroys the bluetooth adapter monitor.
        /// Should be called from a Hide() or a resolution
        /// to exit the dialog.
        /// </summary>
        private void DestroyBluetoothMonitor()
        {
            // The field is cleared before the timer is disposed, so a callback already in flight
            // sees null and returns without touching state.
            var monitor = _bluetoothAdapterMonitor;

            // Prevents future threads from ever executing
            _bluetoothAdapterMonitor = null;

            if (monitor != null)
            {
                // Prevents existing thread from re-triggering
                monitor.Change(Timeout.Infinite, Timeout.Infinite);
                monitor.Dispose();

                monitor = null;
            }
        }

        #endregion

        #region BluetoothAdapter Event Handlers

        /// <summary>
        /// Raised by the discovery service, possibly off the UI thread, so the notification is sent
        /// through the UI invoker.
        /// </summary>
        public void OnDiscoveryStarted()
        {
            _uiInvoker.Invoke(() => RaisePropertyChanged(() => IsDiscovering));
        }

        /// <summary>
        /// Reading this may change state: an adapter failure sets IsBluetoothAvailable to false,
        /// and any failure reports that no scan is running.
        /// </summary>
        public bool IsDiscovering
        {
            get
            {
                try
                {
                    var result = _discovery.IsDiscovering;

                    Log.Instance<PositionSourceViewModel>(this).DebugFormat("IsDiscovering getter called, returning: {0}", result);

                    return result;
                }
                catch (AdapterNotAvailableException ad)
                {
                    BluetoothNotEnabledMsg(ad, true);
                }
                catch (Exception ex)
                {
                    Log.Instance<PositionSourceViewModel>(this).Error("Caught exception when determining discovery status", ex);
                }

                return false;
            }
        }

        /// <summary>
        /// Only marks the adapter unavailable; the exception and alert flag are not used, so no
        /// alert is shown here.
        /// </summary>
        private void BluetoothNotEnabledMsg(Exception ex, bool bshowalert)
        {
            IsBluetoothAvailable = false;
        }

        /// <summary>
        /// Queries the BD Catalog for internal and external devices
        /// Populates on the Main thread
        /// </summary>
        private void InitializePositionSourcesCollection(bool userRequested)
        {
            Log.Instance<PositionSourceViewModel>(this).Trace("Initializing devices collection");

            ReceiverWorkflow receiverWorkflow = ReceiverWorkflow;
            IDiscovery discovery = _discovery;
            IAppSettingsManager settings = _settings;
            IDeviceCatalog catalog = _catalog;

            if (discovery == null)
            {
                Log.Instance<PositionSourceViewModel>(this).Info("Entered InitializePositionSourcesCollection but _discovery is null. returning");
                return;
            }

            if (settings == null)
            {
                Log.Instance<PositionSourceViewModel>(this).Info("Entered InitializePositionSourcesCollection but _settings is null. returning");
                return;
            }

            if (catalog == null)
            {
                Log.Instance<PositionSourceViewModel>(this).Info("Entered InitializePositionSourcesCollection but _catalog is null. returning");
                return;
            }

            if (receiverWorkflow == null)
            {
                Log.Instance<PositionSourceViewModel>(this).Info("Entered InitializePositionSourcesCollection but _receiverWorkflow is null. returning");
                return;
            }

            // We aren't here until the UX has set the IsBluetoothAvailable
            // variable.  
            if (!IsBluetoothAvailable)
                return;

            // Example: with the last scan 45 seconds ago this is false, so a Show reuses the
            // cache; with no scan yet or one two minutes ago it is true.
            var cachedDeviceWasDiscoveredOverAMinuteAgo = (!_discovery.LastDiscoveryPerformed.HasValue) ||
                                                            _discovery.LastDiscoveryPerformed < DateTime.UtcNow.AddMinutes(-1);

            // If we hit this routine from the user selecting from the UX
            // we always want to do a discovery.  
            //
            // If we come here from a Show() (Screen change), we will only
            // do a discovery if the devices cached is stale and there are items in the cache.
            bool doDiscovery = userRequested || cachedDeviceWasDiscoveredOverAMinuteAgo;

            // Cleared before anything is added, so the HashSet below starts empty and only removes
            // duplicates inside available.
            PositionSources.Clear();

            var available = new List<ConnectionInfo>();

            // Put the current connection into the source list.
            // The current might not otherwise be in the list
            // because it was not discovered or we have cleared
            // related information from the app settings
            if (settings.TransientSettings.ConnectionInfo is {ConnectionType: ConnectionType.Bluetooth } connectionInfo)
            {
                available.Add(connectionInfo);
            }

            // Get paired devices, might be in cache
            foreach (var device in catalog.KnownDevices)
                available.Add(new ConnectionInfo(ConnectionType.Bluetooth, device.Value.Name, device.Value.ConnectionUri));

            // We want to start discovery (Bluetooth scan) if the user has personally requested it,
            // or the last time we were shown, nothing cached <or> not discovered in lTe a minute.
            // Otherwise, we are going to let the user manually click Refresh.
            // When we are done with the initial query, the Bluetooth adapter may
            // be running a discovery, so we want to check if that is the case.
            // Note that we do not want to call bluetoothAdapter.Discover() from
            // the main thread because it blocks

            // Update the UX based on whether or not we are going to do discovery.
            if (!userRequested && doDiscovery == false)
            {
                // No call to discover, grab the devices discovered and put into the list
                foreach (var device in _discovery.DiscoveredDeviceCache)
                {
                    available.Add(new ConnectionInfo(ConnectionType.Bluetooth, device.Name, device.ConnectionUri));
                }
            }

            // The condition in the HashSet will elminate duplicates in the event the device catalog and the discovered
            // device cache have removed duplicates already.
            var currentDevices = new HashSet<ConnectionInfo>(PositionSources.Distinct());

            foreach (var device in available)
            {
                // HashSet.Add returns false for an entry equal to one already added, so a device
                // seen by both the catalog and the cache appears once.
                if (currentDevices.Add(device))
                {
                    AddPositionSource(device);
                    AvailableDeviceFound?.Invoke();
                }
            }

            // When a scan starts, later devices arrive one at a time through OnDeviceDiscovered.
            if (userRequested || doDiscovery)
            {
                DetailedMessage = Catalog.GetString("Discovering...");

                Log.Instance<PositionSourceViewModel>(this).Trace("Initializing device collection - Starting discovery");

                StartDiscovery();
            }
            else
            {
                Log.Instance<PositionSourceViewModel>(this).Debug("Not automatically discovering, as have discovered items in cache and discovery was done less than a minute ago.");
            }

            // Notify any subscribers
            InitializedPositionSources.Publish();

            Log.Instance<PositionSourceViewModel>(this).Info("Initialized devices list");
        }

        /// <summary>
        /// Skips entries already listed and the connection the workflow currently holds, so the
        /// active source is not offered again.
        /// </summary>
        private void AddPositionSource(ConnectionInfo connectionInfo)
        {
            if (PositionSources.Contains(connectionInfo))
                return;

            ReceiverWorkflow receiverWorkflow = ReceiverWorkflow;

            // The workflow is needed to compare against its selected connection.
            if (receiverWorkflow == null)
                throw new InvalidOperationException();

            if (Equals(connectionInfo, receiverWorkflow.SelectedConnection))
                return;

            PositionSources.Add(connectionInfo);
            RaisePropertyChanged(() => PositionSources);
            AvailableDeviceFound?.Invoke();
        }

        /// <summary>
        /// Runs on the discovery service's thread; the entry is built there and added through the
        /// UI invoker because PositionSources is bound to the view.
        /// </summary>
        private void OnDeviceDiscovered(DeviceEventArgs param)
        {
            Log.Instance<PositionSourceViewModel>(this).TraceFormat("Device found {0}", param.Device.Name);

            var result = new ConnectionInfo(ConnectionType.Bluetooth, param.Device.Name, param.Device.ConnectionUri);

            _uiInvoker.Invoke(() => AddPositionSource(result));
        }

        /// <summary>
        /// Clears the progress text and refreshes IsDiscovering on the UI thread once the scan
        /// ends.
        /// </summary>
        private void OnDiscoveryComplete()
        {
            _uiInvoker.Invoke(() =>
            {
                Log.Instance<PositionSourceViewModel>(this).TraceFormat("Finished discovery, instance: {0}", _instanceId);

                DetailedMessage = string.Empty;
                RaisePropertyChanged(() => IsDiscovering);
            });
        }

        /// <summary>
        /// A scan starts only if none is running; a successful Discover call also marks the adapter
        /// available, while an adapter failure marks it unavailable.
        /// </summary>
        private void StartDiscovery()
        {
            try
            {
                if (!IsDiscovering)
                {
                    // Only do a discovery when ready.
                    Log.Instance<PositionSourceViewModel>(this).Trace("Starting discovery");
                    _discovery.Discover();
                    IsBluetoothAvailable = true;

                    RaisePropertyChanged(() => IsDiscovering);
                }
            }
            catch (AdapterNotAvailableException ad)
            {
                BluetoothNotEnabledMsg(ad, true);
            }
        }

        /// <summary>
        /// Calls CancelDiscovery only while IsDiscovering is true; GoToPreviousScreen runs it on
        /// the thread pool.
        /// </summary>
        private void CancelDiscovery()
        {
            if (IsDiscovering)
            {
                Log.Instance<PositionSourceViewModel>(this).Trace("Cancelling discovery");

                _discovery.CancelDiscovery();

                RaisePropertyChanged(() => IsDiscovering);
            }
        }
        #endregion                

        #region Connectivity

        /// <summary>
        /// Choosing a recent connection connects at once without the select button: it is saved as
        /// the transient connection, becomes the selected source, and EstablishConnection runs.
        /// </summary>
        public ConnectionInfo SelectedRecentConnection
        {
            get => _selectedRecentConnection;
            set
            {
                TransientSettings transient = _settings.TransientSettings;

                _selectedRecentConnection = value;
                transient.ConnectionInfo = _selectedRecentConnection;
                _selected = _selectedRecentConnection;
                EstablishConnection(_selectedRecentConnection);
            }
        }
        
        /// <summary>
        /// Resolves the workflow from the TinyIoC container; if it already holds this connection
        /// the screen just goes back, otherwise control is requested on the thread pool and
        /// navigation follows once that call returns.
        /// </summary>
        public void EstablishConnection(ConnectionInfo connectionInfo)
        {
            Log.Instance<PositionSourceViewModel>(this).Debug("Recent Connection selected");

            var receiverWorkflow = TinyIoCContainer.Current.Resolve<ReceiverWorkflow>();

            if (receiverWorkflow == null)
                return;

            if (Equals(receiverWorkflow.SelectedConnection, connectionInfo))
                GoToPreviousScreen();
            else
                ThreadPool.QueueUserWorkItem(_ =>
                {

                    // EstablishControl gets the logging variant of the connection when replay
                    // recording is on.
                    receiverWorkflow.EstablishControl(GetGNSSReplayLoggingUri(connectionInfo));
                    GoToPreviousScreen();
                });
        }

        /// <summary>
        /// Setting the source only updates the select button; connecting waits for
        /// ConnectToSelectedPositionSource.
        /// </summary>
        public ConnectionInfo SelectedPositionSource
        {
            get => _selected;
            set
            {
                _selected = value;
                RaisePropertyChanged(() => SelectedPositionSource);
                RaisePropertyChanged(() => SelectButtonText);
                RaisePropertyChanged(() => IsSelectButtonEnabled);
            }
        }


        /// <summary>
        /// Connects according to the selected type; None, General and any unlisted type do nothing.
        /// When the choice matches the transient connection and the workflow is Initialized, it
        /// only goes back; otherwise the choice is saved and control is requested on the thread
        /// pool.
        /// </summary>
        public void ConnectToSelectedPositionSource()
        {
            var workflow = ReceiverWorkflow;

            if (workflow == null)
                throw new InvalidOperationException();

            var transient = _settings.TransientSettings;

            switch (SelectedConnectionType)
            {
                case ConnectionType.Bluetooth:
                    {
                        //Cancel for Bluetooth
                        UnhookDiscoveryHandlers();
                        if (SelectedPositionSource != null)
                        {
                            // Both sides are compared with ==, not Equals, before skipping the
                            // reconnect.
                            if (workflow.CurrentState == WorkflowStatus.Initialized && SelectedPositionSource == transient.ConnectionInfo)
                                GoToPreviousScreen();
                            else
                            {
                                transient.ConnectionInfo = SelectedPositionSource;
                                ThreadPool.QueueUserWorkItem(_ =>
                                {
                                    // SelectedPositionSource is read when the work item runs, not
                                    // when it is queued.
                                    workflow.EstablishControl(GetGNSSReplayLoggingUri(SelectedPositionSource));
                                });
                            }
                        }
                        break;
                    }
                case ConnectionType.ReplayGNSS:
                    {
                        if (SelectedPositionSource != null)
                        {
                            if (workflow.CurrentState == WorkflowStatus.Initialized && SelectedPositionSource == transient.ConnectionInfo)
                                GoToPreviousScreen();
                            else
                            {
                                transient.ConnectionInfo = SelectedPositionSource;
                                ThreadPool.QueueUserWorkItem(_ =>
                                {
                                    workflow.EstablishControl(GetGNSSReplayLoggingUri(SelectedPositionSource));
                                });
                            }
                        }
                        break;
                    }
                // These types take their connection from the chosen type entry's SourceInfo, not
                // from PositionSources.
                case ConnectionType.LocationServices:
                case ConnectionType.Internal:
                case ConnectionType.Module:
                case ConnectionType.ExternalGNSS:
                    {
                        if (SelectedPositionSourceTypeInfo.SourceInfo != null)
                        {
                            // Equals is called on the transient connection, which must therefore
                            // be set when the workflow is Initialized.
                            if (workflow.CurrentState == WorkflowStatus.Initialized && transient.ConnectionInfo.Equals(SelectedPositionSourceTypeInfo.SourceInfo))
                                GoToPreviousScreen();
                            else
                            {
                                transient.ConnectionInfo = SelectedPositionSourceTypeInfo.SourceInfo;
                                ThreadPool.QueueUserWorkItem(_ =>
                                {
                                    workflow.EstablishControl(GetGNSSReplayLoggingUri(SelectedPositionSourceTypeInfo.SourceInfo));
                                });
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Navigates back only for changes tied to a choice made here: the transient connection
        /// must equal the selected source, the recent connection or the type entry's SourceInfo.
        /// </summary>
        protected override void OnReceiverWorkflowStateChanged(ReceiverWorkflow workflow, BasicWorkflowEventArgs eventArgs)
        {
            base.OnReceiverWorkflowStateChanged(workflow, eventArgs);

            Log.Instance<PositionSourceViewModel>(this).DebugFormat("OnReceiverStateChange ..{0}", eventArgs);

            TransientSettings transient = _settings.TransientSettings;

            // Verify that this state change is in response to a user request
            // off of this dialog.
            if (transient.ConnectionInfo != null &&
                ((SelectedPositionSource != null && transient.ConnectionInfo.Equals(SelectedPositionSource)) ||
                (SelectedRecentConnection != null) && transient.ConnectionInfo.Equals(SelectedRecentConnection) ||
                (SelectedPositionSourceTypeInfo != null) && transient.ConnectionInfo.Equals(SelectedPositionSourceTypeInfo.SourceInfo)))
            {
                // Returning to where we came from
                if (eventArgs.Status == WorkflowStatus.Initializing || eventArgs.Status == WorkflowStatus.Failed)
                    _uiInvoker.Invoke(() => 
                    {
                        GoToPreviousScreen(); 
                    });
            }


        }

        /// <summary>
        /// Cancels a running scan on the thread pool, without waiting for it, then navigates to
        /// HomeViewModel; BackNavigationRequest is not used here.
        /// </summary>
        public void GoToPreviousScreen()
        {
            Log.Instance<PositionSourceViewModel>(this).Info("[BluetoothDeviceViewModel] Returning to previous screen");

            // On the Nexus, the enumeration thread can't be safely cancelled without
            // while using js.bluetooth, creating an active thread blocker
            // As a result, post the cancel to the Threadpool.

            // On the T10, calling cancelDiscovery immediately seems to have a a potential
            // threading impact on the ability to connect.

            try
            {
                if (_discovery.IsDiscovering)
                {
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        CancelDiscovery();
                    });
                }
            }
            catch (AdapterNotAvailableException ad)
            {
                // Log this, but move on
                Log.Instance<PositionSourceViewModel>(this).Error(ad.Message, ad);
            }
            // Regardless of whether we can cancel the discovery,
            // navigate away from this screen

            NavigationService.Navigate<HomeViewModel>();
        }
        #endregion
        /// <summary>
        /// Shared by all instances; starts at 1 and is raised atomically in the constructor.
        /// </summary>
        private static int _instanceCount = 1;


        /// <summary>
        /// With replay recording turned on in the transient settings, returns a copy of the
        /// connection with "/logging:replay" added to the end of its URI text; otherwise the same
        /// object is returned.
        /// </summary>
        private ConnectionInfo GetGNSSReplayLoggingUri(ConnectionInfo connectionInfo)
        {
            if (_settings.TransientSettings.RecordGNSSReplayFile)
            {
                return new ConnectionInfo(connectionInfo.ConnectionType, connectionInfo.Name, new Uri(string.Format("{0}/logging:replay", connectionInfo.ConnectionUri)));
            }
            return connectionInfo;
        }


    }
}
