/*
 * Wraps a receiver connection state machine and turns its callbacks into public events. The
 * constructor builds a ReceiverWorkflowManagerContext from nine state objects, each handed one of
 * this class's Raise methods. The connection-status callbacks store their event args in LastEvent
 * before publishing, so CurrentState reflects whatever the state machine last reported. Public
 * commands such as EstablishControl, OperationComplete and StartAutoConnection forward to the
 * state machine, and startup picks its target from user preferences and stored settings. Realtime
 * settings changes are pushed into the GNSS engine's configuration unless the engine already holds
 * equal settings, and Dispose relinquishes control before unsubscribing and disposing the state
 * machine.
 */
using System;
using Brimeto.GNSSDirect;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS;
using Brimeto.PacificBay.Core;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data;
using static Brimeto.BRANELOR.PuckApp.Core.Common.Settings.UserSettingsValues;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    public sealed class ReceiverWorkflow : IDisposable
    {
        /// <summary>
        /// Marked volatile so a thread reading LastEvent sees the latest reference written by the
        /// state machine's callbacks; it is only written through the LastEvent setter.
        /// </summary>
        private volatile BasicWorkflowEventArgs _lastEvent;

        public event ProtectedEventHandler PermissionsChecked;
        public event ProtectedEventHandler GNSSDirectVersionChecked;
        public event ProtectedEventHandler<ReceiverWorkflow, BasicWorkflowEventArgs> ReceiverInitializing;
        public event ProtectedEventHandler<ReceiverWorkflow, BasicWorkflowEventArgs> ReceiverInitialized;
        public event ProtectedEventHandler<ReceiverWorkflow, BasicWorkflowEventArgs> ReceiverDisconnecting;
        public event ProtectedEventHandler<ReceiverWorkflow, DisconnectedWorkflowEventArgs> ReceiverDisconnect;
        public event ProtectedEventHandler<ReceiverWorkflow, FailedWorkflowEventArgs> ReceiverFailed;
        public event ProtectedEventHandler<ReceiverConfiguration> ConfigurationIgnored;

        private IAppSettingsManager _settingsManager;
        private ReceiverWorkflowManagerContext _stateMachine;

        private bool ShutdownInProgress { get; set; }

        public WorkflowStatus CurrentState
        {
            // A null LastEvent is treated as Disconnected, although the constructor always sets a
            // Disconnected event first.
            get {return LastEvent == null ? WorkflowStatus.Disconnected : LastEvent.Status;}
        }

        public BasicWorkflowEventArgs LastEvent
        {
            get {return _lastEvent;}
            private set
            {
                _lastEvent = value;
            }
        }

        public ConnectionInfo SelectedConnection
        {
            get {return _stateMachine.SelectedConnection;}
        }

        public AppGNSSEngine GNSSEngine
        {
            get
            {
                // Yields null when no state machine is set, which turns ApplyReceiverConfiguration
                // into a no-op.
                return _stateMachine == null ? null : _stateMachine.GNSSEngine;
            }
        }

        public ReceiverWorkflow(IApplicationPaths paths, AppGNSSEngine gnssEngine, 
            IAppSettingsManager settingsManager)
        {
            ShutdownInProgress = false;
            // Starting in Disconnected is what lets EstablishStartUpConnection proceed on the
            // first StartAutoConnection call.
            LastEvent = new DisconnectedWorkflowEventArgs(WorkflowStatus.Disconnected, null, false);
            
            _settingsManager = settingsManager;
            // Subscribed before _stateMachine is assigned; an early notification still does
            // nothing because GNSSEngine returns null until then. Undone in Dispose.
            _settingsManager.RealtimeSettingsChanged += OnRealtimeSettingsChanged;
            
            // Both failed states share RaiseReceiverFailed, and the switching state receives both
            // the Disconnecting and Disconnect callbacks so it can report each phase of a switch.
            _stateMachine = new ReceiverWorkflowManagerContext(gnssEngine, 
                new DisconnectedManagerState(RaiseReceiverDisconnect, _settingsManager),
                new LocationServicesPermissionsCheckState(RaisePermissionsChecked, _settingsManager),
                new GNSSDirectServiceCheckState(RaiseGNSSDirectVersionChecked),
                new InitializingManagerState(RaiseReceiverInitializing, paths, gnssEngine),
                new InitializedManagerState(RaiseReceiverInitialized, _settingsManager),
                new StandardDisconnectingManagerState(RaiseReceiverDisconnecting),
                new FailedManagerState(RaiseReceiverFailed),
                new FailedNotSupportedManagerState(RaiseReceiverFailed),
                new SwitchingDisconnectingState(RaiseReceiverDisconnecting, RaiseReceiverDisconnect));
        }

        private void RaisePermissionsChecked ()
        {
            // Permission and version checks do not touch LastEvent, so they never change
            // CurrentState.
            PermissionsChecked.Publish();
        }

        private void RaiseGNSSDirectVersionChecked()
        {
            this.ForceLog().Trace("Raising GNSSDirectVersionChecked event");
            GNSSDirectVersionChecked.Publish();
        }

        private void RaiseReceiverInitializing(ConnectionInfo connectionInfo)
        {
            var eventArgs = new BasicWorkflowEventArgs(WorkflowStatus.Initializing, connectionInfo);
            // LastEvent is set before publishing so handlers that read CurrentState see the new
            // status; the other Raise methods follow the same order.
            LastEvent = eventArgs;
            this.ForceLog().TraceFormat("Raising ReceiverConnecting event: {0}", eventArgs);
            ReceiverInitializing.Publish(this, eventArgs);
        }

        private void RaiseReceiverInitialized(ConnectionInfo connectionInfo)
        {
            var args = new BasicWorkflowEventArgs(WorkflowStatus.Initialized, connectionInfo);
            LastEvent = args;
            this.ForceLog().TraceFormat("Raising ReceiverInitialized event: {0}", args);
            ReceiverInitialized.Publish(this, args);
        }

        private void RaiseReceiverDisconnecting(ConnectionInfo connectionInfo)
        {
            var args = new BasicWorkflowEventArgs(WorkflowStatus.Disconnecting, connectionInfo);
            LastEvent = args;
            this.ForceLog().TraceFormat("Raising ReceiverDisconnecting event: {0}", args);
            ReceiverDisconnecting.Publish(this, args);
        }

        private void RaiseReceiverDisconnect(ConnectionInfo connectionInfo, bool isSwitching)
        {
            var args = new DisconnectedWorkflowEventArgs(WorkflowStatus.Disconnected, connectionInfo, isSwitching);
            LastEvent = args;
            this.ForceLog().TraceFormat("Raising ReceiverDisconnect event: {0}", args);
            ReceiverDisconnect.Publish(this, args);
        }

        private void RaiseReceiverFailed(ConnectionInfo connectionInfo, FailureReason reason)
        {
            var args = new FailedWorkflowEventArgs(connectionInfo, reason);
            LastEvent = args;
            this.ForceLog().TraceFormat("Raising ReceiverFailed event: {0}", args);
            ReceiverFailed.Publish(this, args);
        }

        public void EstablishControl(ConnectionInfo connectionInfo)
        {
            // Copies the field to a local once, so the null check and the call see the same
            // instance; a null state machine raises NullReferenceException naming the field.
            var stateMachine = _stateMachine ?? throw new NullReferenceException(nameof(_stateMachine));
            stateMachine.EstablishControl(connectionInfo);
        }

        public void OperationComplete(bool success)
        {
            var stateMachine = _stateMachine ?? throw new NullReferenceException(nameof(_stateMachine)); ;
            stateMachine.OperationComplete(success);
        }

        public void LogDiagnostics()
        {
            var stateMachine = _stateMachine ?? throw new NullReferenceException(nameof(_stateMachine));;
            stateMachine.LogDiagnostics();
        }

        public bool IsFallbackConnectionEnabled
        {
            get
            {
                var stateMachine = _stateMachine;
                // Reports false instead of throwing when no state machine is set.
                return stateMachine == null ? false : stateMachine.FallbackConnectionEnabled;
            }
        }

        public void StartAutoConnection()
        {
            var stateMachine = _stateMachine ?? throw new NullReferenceException(nameof(_stateMachine)); ;
            // Once Shutdown has run, auto connection is not restarted and the fallback flag is
            // left unchanged.
            if (ShutdownInProgress) return;
            // Fallback is enabled before the startup attempt, so it is already on when the state
            // machine starts connecting.
            stateMachine.FallbackConnectionEnabled = true;
            EstablishStartUpConnection();
        }

        public void StopAutoConnection()
        {
            var stateMachine = _stateMachine ?? throw new NullReferenceException(nameof(_stateMachine));
            stateMachine.FallbackConnectionEnabled = false;
        }

        public void ApplyConfigurationToPositionSource()
        {
            // Uses the currently stored realtime settings, taking the same path as a settings
            // change notification.
            ApplyReceiverConfiguration(_settingsManager.RealtimeSettings);
        }

        public void Dispose()
        {
            this.ForceLog().Info("Disposing ReceiverWorkflow");
            // Shutdown runs while the state machine and settings subscription are still live, so
            // relinquishing control can complete before the context is disposed.
            Shutdown();
            _settingsManager.RealtimeSettingsChanged -= OnRealtimeSettingsChanged;
            _stateMachine = Helpers.Dispose(_stateMachine);
            GC.SuppressFinalize(this);
        }

        private void EstablishStartUpConnection()
        {
            if (_stateMachine == null) throw new NullReferenceException(nameof(_stateMachine));
            // Only a Disconnected workflow starts a connection, so repeated StartAutoConnection
            // calls while initializing or initialized do nothing.
            if (CurrentState != WorkflowStatus.Disconnected) return;
            var settingsManager = _settingsManager;
            if (settingsManager != null)
            {
                ConnectionInfo startupTarget = null;
                var transientSettings = settingsManager.TransientSettings;
                var userPreferences = settingsManager.UserPreferences;
                var applicationSettings = settingsManager.AppSettings;
                // Example: LastUsed with RecentConnections [A, B] picks A and stores it in
                // TransientSettings; a null or empty list falls back to location services. Any
                // other preference leaves startupTarget null and no connection is made.
                switch (userPreferences.StartupConnection)
                {
                    case StartUpConnectionType.LastUsed:
                        ConnectionInfo mostRecentTarget = null;
                        if (applicationSettings.RecentConnections != null &&
                            applicationSettings.RecentConnections.Count > 0)
                            mostRecentTarget = applicationSettings.RecentConnections[0];
                        if (mostRecentTarget != null)
                        {
                            transientSettings.ConnectionInfo = mostRecentTarget;
                            startupTarget = mostRecentTarget;
                        }
                        else
                            startupTarget = SetupLocationSevicesTarget();
                        break;
                    case StartUpConnectionType.LocationServices:
                        startupTarget = SetupLocationSevicesTarget();
                        break;
                }
                // The configuration is applied before EstablishControl so the engine already holds
                // current settings when the state machine begins initializing.
                if (startupTarget != null)
                {
                    ApplyConfigurationToPositionSource();
                    EstablishControl(startupTarget);
                }
            }
        }

        private void Shutdown()
        {
            var stateMachine = _stateMachine;
            if (stateMachine == null) return;
            // The flag is set before relinquishing so a StartAutoConnection arriving during
            // teardown returns early.
            ShutdownInProgress = true;
            stateMachine.RelinquishControl();
        }

        private ConnectionInfo SetupLocationSevicesTarget()
        {
            var locationServicesTarget = ConnectionInfo.LocationServices;
            // Records the target in transient settings, matching what the LastUsed branch does
            // with its recent connection.
            _settingsManager.TransientSettings.ConnectionInfo = locationServicesTarget;
            return locationServicesTarget;
        }

        private void OnRealtimeSettingsChanged(RealtimeSettings realtimeSettings)
        {
            ApplyReceiverConfiguration(realtimeSettings);
        }
        
        private void ApplyReceiverConfiguration(RealtimeSettings realtimeSettings)
        {
            var engine = GNSSEngine;
            if (engine == null)
                return;
            var receiverSettings = _settingsManager.ReceiverSettings;
            // The engine receives the sanitized copy together with the current receiver settings.
            var sanitizedRealtimeSettings = CorrectionSettingsFilter.SanitizeRealtimeSettings(realtimeSettings);
            var receiverConfiguration = new ReceiverConfiguration { RealtimeSettings = sanitizedRealtimeSettings, ReceiverSettings = receiverSettings};
            var configOnEngine = engine.Configuration;
            if (configOnEngine != null)
            {
                // When both realtime and receiver settings equal what the engine already holds,
                // the configuration is not reapplied.
                if (Equals(realtimeSettings, configOnEngine.RealtimeSettings) &&
                    Equals(receiverSettings, configOnEngine.ReceiverSettings))
                {
                    // Invoked directly with a null check, unlike the other events, which go
                    // through Publish.
                    ConfigurationIgnored?.Invoke(receiverConfiguration);
                    return;
                }
            }

            // One assignment hands the engine both realtime and receiver settings together.
            GNSSEngine.Configuration = receiverConfiguration;
        }
    }
}
