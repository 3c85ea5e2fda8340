/*
 * Turns receiver connection state, workflow status, battery, antenna and position quality into
 * bindable properties for a home screen. Workflow events, hardware status, position solutions and
 * position expiry arrive through overrides of base class callbacks, and each update runs inside
 * _invoker.Invoke. Setters skip unchanged values and also raise change notifications for the
 * display flags that are derived from them. Show builds the navigation command, starts auto
 * connection unless fallback connection is enabled, then replays the workflow's last event, the
 * engine's hardware status and any unexpired position so the screen opens with current values. The
 * navigation methods do nothing while disconnected.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.UI.Common.Utilities;
using Brimeto.BRANELOR.PuckApp.UI.Common.Views;
using Brimeto.PacificBay.Connections.Core;
using Vernacular;
using CorrectionSourceInUse = Brimeto.BRANELOR.PuckApp.Core.Common.Settings.UserSettingsValues.CorrectionSourceInUse;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    [Home]
    public class HomeViewModel : ConnectedReceiverViewModel
    {
        /// <summary>
        /// Read only by SourceType, which takes the connection info from the transient settings.
        /// </summary>
        private readonly IAppSettingsManager _settings;

        public HomeViewModel(IMvxNavigationService navigationService, IUIInvoker invoker, IAppSettingsManager settings)
            : base(navigationService, invoker)
        {
            // These starting values make the screen look disconnected. NaN marks battery and
            // accuracy as having no reading, and the BatteryLevel getter turns a NaN battery into
            // 1.0.
            Title = Catalog.GetString("Home");
            _settings = settings;
            LastStatus = WorkflowStatus.Disconnected;
            Overall = "";
            BatteryLevel = Double.NaN;
            GNSSAccuracyInMetres = Double.NaN;
        }

        /// <summary>
        /// Has no backing field, so LastStatus and OnIsReceiverConnectedChanged raise its change
        /// notification explicitly.
        /// </summary>
        public bool IsConnected
        {
            get { return IsReceiverConnected; }
        }

        /// <summary>
        /// Worked out again on each read, so bindings only see a change when
        /// OnIsReceiverConnectedChanged raises it.
        /// </summary>
        public ConnectionType SourceType
        {
            get
            {
                var transient = _settings.TransientSettings;
                // None until the transient settings hold a ConnectionInfo.
                return transient.ConnectionInfo == null ? ConnectionType.None : transient.ConnectionInfo.ConnectionType;
            }
        }

        /// <summary>
        /// Backs Overall, the headline text that workflow events set to "Connecting",
        /// "Disconnecting", the source name and so on.
        /// </summary>
        private string _overall;
        /// <summary>
        /// Second status line: "No connection", empty, or the humanized text of a failure event.
        /// Assigning the same string again raises nothing.
        /// </summary>
        public string DetailedMessage
        {
            get { return _detailed; }
            private set
            {
                if (value == _detailed)
                {
                    return;
                }

                _detailed = value;
                RaisePropertyChanged(() => DetailedMessage);
            }
        }

        public string Overall
        {
            get { return _overall; }
            set
            {
                if (value == _overall)
                {
                    return;
                }

                _overall = value;
                RaisePropertyChanged(() => Overall);
            }
        }


        /// <summary>
        /// A NaN in _batteryLevel or _gnssAccuracyInMetres means there is no reading. _previous
        /// holds the ConnectionInfo of the last workflow event that was applied; it is compared by
        /// reference to filter a repeat disconnect after a failure.
        /// </summary>
        private double _batteryLevel;
        private bool _isBatteryCharging;
        private bool _isAntennaConnected;
        private int _satelliteCount;
        private string _detailed;
        private WorkflowStatus _lastStatus;
        private double _gnssAccuracyInMetres;
        private CorrectionSourceInUse _sourceInUse;
        private ConnectionInfo _previous;
        /// <summary>
        /// Reads as 1.0 while the stored value is NaN, for example after ResetInternalMembers and
        /// before the first hardware status. The setter has no equality check, so every assignment
        /// raises a notification.
        /// </summary>
        public double BatteryLevel
        {
            get
            {
                if (Double.IsNaN(_batteryLevel))
                {
                    return 1.0;
                }
                return _batteryLevel;
            }
            set
            {
                _batteryLevel = value;
                RaisePropertyChanged(() => BatteryLevel);
            }
        }

        /// <summary>
        /// True only while the receiver is connected and IsLocationServices is false. Values
        /// assigned through the setter are discarded, because the flag is always derived.
        /// </summary>
        public bool ShowSatelliteCount
        {
            get { return IsReceiverConnected && IsLocationServices == false; }
            set { }
        }

        /// <summary>
        /// Needs a connection, an engine with Details, and the PowerLevelCapable capability. Any
        /// missing piece makes it false.
        /// </summary>
        public bool ConnectionHasBattery
        {
            get
            {
                var engine = GNSSEngine;
                return IsConnected && engine != null &&
                    engine.Details != null && engine.Details.Capabilities.PowerLevelCapable;
            }
        }

        /// <summary>
        /// Same null chain as ConnectionHasBattery, but gated on the ConfigurationCapable
        /// capability instead.
        /// </summary>
        public bool ShowCorrectionSourceType
        {
            get
            {
                var engine = GNSSEngine;
                return IsReceiverConnected && engine != null &&
                       engine.Details != null && engine.Details.Capabilities.ConfigurationCapable;
            }
        }

        /// <summary>
        /// When connected and battery capable, exactly one of ShowChargingBattery and ShowBattery
        /// is true. For example, IsBatteryCharging true gives ShowChargingBattery true and
        /// ShowBattery false.
        /// </summary>
        public bool ShowChargingBattery
        {
            get
            {
                if (IsConnected == false)
                {
                    return false;
                }
                return IsBatteryCharging && ConnectionHasBattery;
            }
            set { }
        }

        public bool ShowBattery
        {
            get
            {
                if (IsConnected == false)
                {
                    return false;
                }
                return ConnectionHasBattery && IsBatteryCharging == false;
            }
            set { }
        }

        /// <summary>
        /// Also raises ShowBattery and ShowChargingBattery, since both depend on this value.
        /// </summary>
        public bool IsBatteryCharging
        {
            get { return _isBatteryCharging; }
            private set
            {
                if (value == _isBatteryCharging)
                {
                    return;
                }

                _isBatteryCharging = value;
                RaisePropertyChanged(() => IsBatteryCharging);
                RaisePropertyChanged(() => ShowBattery);
                RaisePropertyChanged(() => ShowChargingBattery);
            }
        }

        public bool IsAntennaConnected
        {
            get { return _isAntennaConnected; }
            private set
            {
                if (value == _isAntennaConnected)
                {
                    return;
                }

                _isAntennaConnected = value;
                RaisePropertyChanged(() => IsAntennaConnected);
            }
        }

        /// <summary>
        /// Zero when the position solution has no usable fix, when the position expires, or after a
        /// reset.
        /// </summary>
        public int SatelliteCount
        {
            get { return _satelliteCount; }
            set
            {
                if (value == _satelliteCount)
                {
                    return;
                }

                _satelliteCount = value;
                RaisePropertyChanged(() => SatelliteCount);
            }
        }

        /// <summary>
        /// Horizontal accuracy taken from the position solution's CEA. The value is NaN when no fix
        /// is available, on disconnect or failure, and on expiry.
        /// </summary>
        public double GNSSAccuracyInMetres
        {
            get { return _gnssAccuracyInMetres; }
            set
            {
                _gnssAccuracyInMetres = value;
                RaisePropertyChanged(() => GNSSAccuracyInMetres);
            }
        }

        public string AccuracyLabel
        {
            get { return Catalog.GetString("ESTIMATED ACCURACY"); }
        }

        public bool DisconnectedOrFailed
        {
            // True in the initial state, because the constructor sets LastStatus to Disconnected.
            get { return LastStatus == WorkflowStatus.Disconnected || LastStatus == WorkflowStatus.Failed; }
        }

        public WorkflowStatus LastStatus
        {
            get { return _lastStatus; }
            // Re-announces every flag the status screen derives alongside the status, so bindings
            // refresh together.
            private set
            {
                if (value == _lastStatus) return;

                _lastStatus = value;
                RaisePropertyChanged(() => LastStatus);
                RaisePropertyChanged(() => IsConnected);
                RaisePropertyChanged(() => ConnectionHasBattery);
                RaisePropertyChanged(() => DisconnectedOrFailed);
                RaisePropertyChanged(() => ShowBattery);
                RaisePropertyChanged(() => ShowChargingBattery);
                RaisePropertyChanged(() => ShowSatelliteCount);
            }
        }

        /// <summary>
        /// Created by SetupCommands during Show, so it is null until Show has run.
        /// </summary>
        public IMvxCommand BluetoothDevicesCommand { get; private set; }

        public CorrectionSourceInUse CorrectionSourceType
        {
            get { return _sourceInUse; }
            set
            {
                if (_sourceInUse == value) return;

                _sourceInUse = value;
                RaisePropertyChanged(() => CorrectionSourceType);
            }
        }

        /// <summary>
        /// The base handler runs first. Cached readings are cleared only on connect, so nothing
        /// stale from an earlier session shows up. On disconnect the values stay, but every
        /// property is re-announced because many getters read IsReceiverConnected or GNSSEngine
        /// directly.
        /// </summary>
        protected override void OnIsReceiverConnectedChanged(bool isReceiverConnected, AppGNSSEngine gnssEngine)
        {
            base.OnIsReceiverConnectedChanged(isReceiverConnected, gnssEngine);
            if (isReceiverConnected)
            {
                ResetInternalMembers();
            }

            RaisePropertyChanged(() => LastStatus);
            RaisePropertyChanged(() => IsConnected);
            RaisePropertyChanged(() => DetailedMessage);
            RaisePropertyChanged(() => Overall);
            RaisePropertyChanged(() => BatteryLevel);
            RaisePropertyChanged(() => IsBatteryCharging);
            RaisePropertyChanged(() => IsAntennaConnected);
            RaisePropertyChanged(() => SatelliteCount);
            RaisePropertyChanged(() => GNSSAccuracyInMetres);
            RaisePropertyChanged(() => CorrectionSourceType);
            RaisePropertyChanged(() => ShowCorrectionSourceType);
            RaisePropertyChanged(() => SourceType);
            RaisePropertyChanged(() => ShowSatelliteCount);
            RaisePropertyChanged(() => ConnectionHasBattery);
            RaisePropertyChanged(() => ShowBattery);
            RaisePropertyChanged(() => ShowChargingBattery);
        }

        protected override void Show()
        {
            base.Show();
            // The workflow and engine must both exist at this point, otherwise
            // InvalidOperationException is thrown.
            Log.Instance<HomeViewModel>(this).Info("Executing Show Method");
            SetupCommands();

            var workflow = ReceiverWorkflow;
            if (workflow == null)
            {
                throw new InvalidOperationException();
            }

            var engine = GNSSEngine;
            if (engine == null)
            {
                throw new InvalidOperationException();
            }

            // Cleared so the replayed last event is not mistaken for a repeat of an earlier
            // connection.
            _previous = null;

            // Auto connection starts only when fallback connection is disabled.
            if (workflow.IsFallbackConnectionEnabled == false)
            {
                workflow.StartAutoConnection();
            }

            // Replays the latest workflow event so Overall, DetailedMessage and LastStatus match
            // the current state without waiting for the next event.
            if (workflow.LastEvent != null)
            {
                OnReceiverWorkflowStateChanged(workflow, workflow.LastEvent);
            }

            if (engine != null && engine.IsConnected)
            {
                if (engine.HardwareStatus != null)
                {
                    OnGNSSEngineHardwareStatusReceived(engine.HardwareStatus);
                }

                // An expired position is skipped so stale accuracy and satellite counts are not
                // shown.
                if (engine.PositionSolution != null && engine.PositionHasExpired == false)
                {
                    OnGNSSEnginePositionSolutionReceived(engine.PositionSolution);
                }
            }

            RaisePropertyChanged(() => ShowCorrectionSourceType);
            RaisePropertyChanged(() => ShowSatelliteCount);
        }

        /// <summary>
        /// Clears readings only. Overall, LastStatus and CorrectionSourceType keep their values.
        /// </summary>
        private void ResetInternalMembers()
        {
            DetailedMessage = String.Empty;
            BatteryLevel = Double.NaN;
            IsBatteryCharging = false;
            IsAntennaConnected = false;
            SatelliteCount = 0;
            GNSSAccuracyInMetres = Double.NaN;
        }

        private void SetupCommands()
        {
            // The command opens PositionSourceViewModel and does not check the connection state,
            // unlike the Show* methods below.
            BluetoothDevicesCommand = new MvxCommand(() => { NavigationService.Navigate<PositionSourceViewModel>(); });
        }

        protected override void OnReceiverWorkflowStateChanged(ReceiverWorkflow workflow,
            Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events.BasicWorkflowEventArgs eventArgs)
        {
            base.OnReceiverWorkflowStateChanged(workflow, eventArgs);
            // Runs in order inside the invoker: filter, then switch, then record the status. For
            // example, after a Failed event for connection A, a Disconnected event carrying the
            // same ConnectionInfo instance A is dropped, so the failure message stays visible.
            _invoker.Invoke(() =>
            {
                if (LastStatus == WorkflowStatus.Failed && eventArgs.Status == WorkflowStatus.Disconnected &&
                    (ReferenceEquals(_previous, eventArgs.ConnectionInfo)))
                {
                    return;
                }

                switch (eventArgs.Status)
                {
                    case WorkflowStatus.Disconnected:
                        // The Disconnected status is expected to come as
                        // DisconnectedWorkflowEventArgs. When it is switching to a new connection,
                        // the method returns before LastStatus and _previous are updated, so the
                        // screen keeps its current state during the switch.
                        if (((Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events.DisconnectedWorkflowEventArgs)eventArgs).IsSwitchingToNewConnection)
                        {
                            return;
                        }
                        GNSSAccuracyInMetres = Double.NaN;
                        DetailedMessage = Catalog.GetString("No connection");
                        Overall = Catalog.GetString("");
                        break;
                    case WorkflowStatus.Initializing:
                        Overall = Catalog.GetString("Connecting");
                        DetailedMessage = String.Empty;
                        break;
                    case WorkflowStatus.Initialized:
                        // DetailedMessage is left as it is; it was already cleared by
                        // Initializing.
                        Overall = PositionSourceNameConverter.Convert(eventArgs.ConnectionInfo.Name);
                        break;
                    case WorkflowStatus.Disconnecting:
                        Overall = Catalog.GetString("Disconnecting");
                        break;
                    case WorkflowStatus.Failed:
                        GNSSAccuracyInMetres = Double.NaN;
                        // The failure text replaces the detail line and accuracy is cleared, but
                        // the satellite count is kept.
                        DetailedMessage = eventArgs.Humanize();
                        Overall = Catalog.GetString("Position Source");
                        break;
                }

                // Reached for every status that did not return early, including statuses the
                // switch does not handle.
                LastStatus = eventArgs.Status;
                _previous = eventArgs.ConnectionInfo;
            });
        }

        protected override void OnGNSSEnginePositionSolutionReceived(Brimeto.GNSSDirect.PositionSolution posvel)
        {
            // The engine is captured before Invoke because DetermineSourceType needs it inside the
            // deferred action. Without an engine or invoker, the solution is logged and dropped.
            var engine = GNSSEngine;
            if (engine == null)
            {
                Log.Instance<HomeViewModel>(this).Debug("Position solution received but no GNSS Engine");
                return;
            }

            if (_invoker == null)
            {
                Log.Instance<HomeViewModel>(this).Debug("Position solution received but no UI Invoker");
                return;
            }

            _invoker.Invoke(() =>
            {
                // None, Old and ClockOnly count as no fix. They clear accuracy and satellite count
                // but leave CorrectionSourceType unchanged.
                switch (posvel.SolutionMode)
                {
                    case Brimeto.GNSSDirect.PositionSolutionModeType.None:
                    case Brimeto.GNSSDirect.PositionSolutionModeType.Old:
                    case Brimeto.GNSSDirect.PositionSolutionModeType.ClockOnly:
                        GNSSAccuracyInMetres = Double.NaN;
                        SatelliteCount = 0;
                        break;
                    default:
                        CorrectionSourceType = DetermineSourceType(posvel, engine);
                        // A null Satellites list gives 0 satellites, and a null CEA gives NaN
                        // accuracy.
                        SatelliteCount = posvel.Satellites == null ? 0 : posvel.Satellites.Count;
                        GNSSAccuracyInMetres = posvel.CEA == null ? Double.NaN : posvel.CEA.Horizontal;
                        break;
                }
            });
        }

        protected override void OnGNSSEnginePositionExpired()
        {
            // On expiry, accuracy, satellite count and the correction source are all cleared
            // together.
            _invoker.Invoke(() =>
            {
                GNSSAccuracyInMetres = Double.NaN;
                SatelliteCount = 0;
                CorrectionSourceType = CorrectionSourceInUse.None;
            });
        }

        /// <summary>
        /// Order matters: no augmentation means no corrections, an xFill solution wins over any
        /// Source value, and an Internet (RTK) source is reported as VRS only when the configured
        /// internet source base is a virtual reference station. Any other source counts as no
        /// corrections. For Internet, gnssEngine.Configuration must not be null.
        /// </summary>
        private CorrectionSourceInUse DetermineSourceType(Brimeto.GNSSDirect.PositionSolution posvel,
            AppGNSSEngine gnssEngine)
        {
            if (posvel.Augmentation == null)
            {
                return CorrectionSourceInUse.None;
            }

            if (posvel.Augmentation.RTX == Brimeto.GNSSDirect.Augmentation.RTXType.xFill)
            {
                return CorrectionSourceInUse.CorrectionsFromXFill;
            }

            switch (posvel.Augmentation.Source)
            {
                case Brimeto.GNSSDirect.Augmentation.SourceType.FlexPos:
                    return CorrectionSourceInUse.CorrectionsFromFlexPos;
                case Brimeto.GNSSDirect.Augmentation.SourceType.Internet:
                    // If RealtimeSettings or InternetSettings is null, an Internet source is
                    // reported as RTK.
                    if (gnssEngine.Configuration.RealtimeSettings != null &&
                        gnssEngine.Configuration.RealtimeSettings.InternetSettings != null &&
                        gnssEngine.Configuration.RealtimeSettings.InternetSettings.SourceBase ==
                        Brimeto.GNSSDirect.SourceBaseType.VRS)
                    {
                        return CorrectionSourceInUse.CorrectionsFromVRS;
                    }
                    return CorrectionSourceInUse.CorrectionsFromRTK;
            }

            return CorrectionSourceInUse.None;
        }

        protected override void OnGNSSEngineHardwareStatusReceived(Brimeto.GNSSDirect.HardwareStatus hardwareState)
        {
            Log.Instance<HomeViewModel>(this).Debug("Hardware status received.");
            // PowerPercent goes straight into BatteryLevel, and the IsBatteryCharging setter
            // refreshes the battery icons.
            _invoker.Invoke(() =>
            {
                BatteryLevel = hardwareState.PowerPercent;
                IsBatteryCharging = hardwareState.IsCharging;
                IsAntennaConnected = hardwareState.ExternalAntenna;
            });
        }

        /// <summary>
        /// This method, ShowDetailedStatus and ShowReceiverOptions do not navigate while
        /// disconnected.
        /// </summary>
        public void ShowRealtimeConfig()
        {
            if (IsConnected == false)
            {
                return;
            }

            NavigationService.Navigate<CorrectionsViewModel>();
        }

        public void ShowDetailedStatus()
        {
            if (IsConnected == false)
            {
                return;
            }

            // Opens the detailed status screen, but only while connected.
            NavigationService.Navigate<StatusViewModel>();
        }

        public void ShowReceiverOptions()
        {
            if (IsConnected == false)
            {
                return;
            }

            // Receiver options open LicensingViewModel, but only while connected.
            NavigationService.Navigate<LicensingViewModel>();
        }
    }
}
