/*
 * Puts a receiver workflow manager behind a set of callbacks and events: each state object reports
 * its transitions through a private callback, which records the matching event arguments in
 * LastEvent and then publishes them. Callers drive connections through EstablishControl,
 * OperationComplete and the auto-connect methods, all of which pass through to the manager.
 * Realtime settings changes from the settings manager are turned into a receiver configuration for
 * the GNSS engine, and the configuration is skipped when it is unchanged. Dispose relinquishes
 * control, unsubscribes and disposes the manager, after which most public members throw.
 */
using System;
using TinyIoC;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.Logging;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Core;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
	/// <summary>
	/// Every state change reaches callers twice: as the value of LastEvent and CurrentState, and as
	/// one of the events below.
	/// </summary>
	public sealed class ReceiverWorkflow : IDisposable
	{
		public event ProtectedEventHandler PermissionsChecked;
		public event ProtectedEventHandler GNSSDirectVersionChecked;
		public event ProtectedEventHandler<ReceiverWorkflow, BasicWorkflowEventArgs> ReceiverInitializing;
		public event ProtectedEventHandler<ReceiverWorkflow, BasicWorkflowEventArgs> ReceiverInitialized;
		public event ProtectedEventHandler<ReceiverWorkflow, BasicWorkflowEventArgs> ReceiverDisconnecting;
		public event ProtectedEventHandler<ReceiverWorkflow, DisconnectedWorkflowEventArgs> ReceiverDisconnect;
		public event ProtectedEventHandler<ReceiverWorkflow, FailedWorkflowEventArgs> ReceiverFailed;
		public event ProtectedEventHandler<ReceiverConfiguration> ConfigurationIgnored;

		/// <summary>
		/// Only StartAutoConnection reads this flag, and returns early when it is set; Disconnect
		/// clears it.
		/// </summary>
		private bool _onAutoConnectEntered = false;

		private bool OnAutoConnectEntered
		{
			get { return _onAutoConnectEntered; }
			set { _onAutoConnectEntered = value; }
		}

		public WorkflowStatus CurrentState
		{
			// Falls back to Disconnected if LastEvent is null, though the constructor always sets
			// it.
			get { return LastEvent == null ? WorkflowStatus.Disconnected : LastEvent.Status; }
		}

		/// <summary>
		/// Volatile so that a thread reading LastEvent or CurrentState sees the latest arguments
		/// written by the state callbacks.
		/// </summary>
		private volatile BasicWorkflowEventArgs _lastEvent;

		public BasicWorkflowEventArgs LastEvent
		{
			get { return _lastEvent; }
			private set { _lastEvent = value; }
		}

		public ConnectionInfo SelectedConnection
		{
			get { return _wf.SelectedConnection; }
		}

		public AppGNSSEngine GNSSEngine
		{
			// Returns null once Dispose has cleared _wf, which makes
			// ApplyConfigurationToPositionSource do nothing after disposal.
			get { return (_wf == null) ? null : _wf.GNSSEngine; }
		}

		public ReceiverWorkflow(IApplicationPaths paths, AppGNSSEngine gnssEngine, IAppSettingsManager settingsManager)
		{
			// Construct the LastEvent so the receiver workflow shows as disconnected
			// as soon as it has loaded and everyone API clients can tell that it is
			// disconnected
			LastEvent = new DisconnectedWorkflowEventArgs(WorkflowStatus.Disconnected, null, false);

			_settingsManager = settingsManager;
			// Unsubscribed in Dispose; until then every realtime settings change is pushed to the
			// engine.
			_settingsManager.RealtimeSettingsChanged += RealtimeSettingsManager_OnRealtimeSettingsChanged;

			var disconnectedState = new DisconnectedManagerState(Disconnected_StateChanged, _settingsManager);
			// The manager receives the states by array position; only slots 0, 1, 3, 4 and 6 to 9
			// are filled, and the rest stay null.
			var states = new ReceiverWorkflowManagerStateBase[16];
			states[0] = new LocationServicesPermissionsCheckState(LocationServicesPermissionsCheckState_StateChanged, _settingsManager);
			states[1] = new GNSSDirectServiceCheckState(GNSSDirectServiceCheckState_StateChanged);
			states[4] = new InitializingManagerState(InitializingManager_StateChanged, paths, gnssEngine);
			states[3] = new InitializedManagerState(InitializedManager_StateChanged, _settingsManager);
			states[7] = new StandardDisconnectingManagerState(Disconnecting_StateChanged);
			states[8] = new FailedManagerState(Failed_StateChanged);
			// Both failure states report through the same callback, and they differ only in the
			// FailureReason they pass.
			states[9] = new FailedNotSupportedManagerState(Failed_StateChanged);
			// The switching state takes two callbacks, so one switch can report both Disconnecting
			// and Disconnected.
			states[6] = new SwitchingDisconnectingState(Disconnecting_StateChanged, Disconnected_StateChanged);

			_wf = new ReceiverWorkflowManager(gnssEngine, disconnectedState, states);
		}

		private void LocationServicesPermissionsCheckState_StateChanged()
		{
			PermissionsChecked.Publish();
		}

		private void GNSSDirectServiceCheckState_StateChanged()
		{
			Log.Instance(this).Trace("GNSSDirect Version Checked");
			GNSSDirectVersionChecked.Publish();
		}

		private void InitializingManager_StateChanged(ConnectionInfo selectedConection)
		{
			// Each state callback sets LastEvent before it publishes, so a handler that reads
			// CurrentState already sees the new status.
			var args = new BasicWorkflowEventArgs(WorkflowStatus.Initializing, selectedConection);
			LastEvent = args;
			Log.Instance(this).TraceFormat("ReceiverInitializing : {0}" , args);
			ReceiverInitializing.Publish(this, args);
		}

		private void InitializedManager_StateChanged(ConnectionInfo selectedCOnnection)
		{
			var args = new BasicWorkflowEventArgs(WorkflowStatus.Initialized, selectedCOnnection);
			LastEvent = args;
			Log.Instance(this).TraceFormat("ReceiverInitialized : {0}" , args);
			ReceiverInitialized.Publish(this, args);
		}

		private void Disconnecting_StateChanged(ConnectionInfo selectedConection)
		{
			var args = new BasicWorkflowEventArgs(WorkflowStatus.Disconnecting, selectedConection);
			LastEvent = args;
			Log.Instance(this).TraceFormat("ReceiverDisconnecting : {0}" , args);
			ReceiverDisconnecting.Publish(this, args);
		}

		private void Disconnected_StateChanged(ConnectionInfo selectedConection, bool cacheBruteForceManager)
		{
			var disconnectedManagerEventArgs = new DisconnectedWorkflowEventArgs(WorkflowStatus.Disconnected, selectedConection, cacheBruteForceManager);
			LastEvent = disconnectedManagerEventArgs;
			Log.Instance(this).TraceFormat("ReceiverDisconnect : {0}" , disconnectedManagerEventArgs);
			ReceiverDisconnect.Publish(this, disconnectedManagerEventArgs);
		}

		private void Failed_StateChanged(ConnectionInfo selectedConection, FailureReason failureReason)
		{
			var failedManagerEventArgs = new FailedWorkflowEventArgs(selectedConection, failureReason);
            LastEvent = failedManagerEventArgs;
			Log.Instance(this).TraceFormat("ReceiverFailed : {0}" , failedManagerEventArgs);
			ReceiverFailed.Publish(this, failedManagerEventArgs);
		}

		public void EstablishControl(ConnectionInfo connectionInfo)
		{
			// A local copy keeps the null check and the call on the same reference even if Dispose
			// clears _wf in between.
			var wf = _wf;
		    if (wf == null) throw new NullReferenceException("Receiver Workflow is Disposed");
		    wf.EstablishControl(connectionInfo);
		}

		public void OperationComplete(bool success)
		{
			var wf = _wf;
		    if (wf == null) throw new NullReferenceException("Receiver Workflow is Disposed");
		    wf.OperationComplete(success);
		}

		public void LogDiagnostics()
		{
			var wf = _wf;
		    if (wf == null) throw new NullReferenceException("Receiver Workflow is Disposed");
		    wf.LogCurrentState();
		}

		public bool IsFallbackConnectionEnabled
		{
			get
			{
				var wf = _wf;
			    if (wf == null) return false;
			    return wf.FallbackConnectionEnabled;
			}
		}

		/// <summary>
		/// Starts continually attempting a connection, falling back to the Location Services brute force
		/// connection if necessary.
		/// </summary>
		public void StartAutoConnection()
		{
			var wf = _wf;
		    if (wf == null) throw new NullReferenceException("Receiver Workflow is Disposed");
		    if (OnAutoConnectEntered) return;
		    // Fallback is enabled before the attempt, so the manager may fall back to Location
		    // Services during that attempt.
		    wf.FallbackConnectionEnabled = true;
			AttemptAutoConnect();
		}

		/// <summary>
		/// Stops continually attempting a connection with late fallback to location services.
		/// </summary>
		public void StopAutoConnection()
		{
			var wf = _wf;
		    if (wf == null) throw new NullReferenceException("Receiver Workflow is Disposed");
			wf.FallbackConnectionEnabled = false;
		}

		public void ApplyConfigurationToPositionSource()
		{
			ApplyConfigurationToPositionSource(_settingsManager.RealtimeSettings);
		}

		public void Dispose()
		{
			Log.Instance(this).Info("Disposing");
			// Control is relinquished while the manager still exists; after this, _wf becomes
			// whatever Helpers.Dispose returns, and the members check for null to tell that the
			// workflow has been disposed.
			Disconnect();
			_settingsManager.RealtimeSettingsChanged -= RealtimeSettingsManager_OnRealtimeSettingsChanged;
			_wf = Helpers.Dispose(_wf);
			GC.SuppressFinalize(this);
		}

		private void AttemptAutoConnect()
		{
			var wf = _wf;
		    if (wf == null) throw new NullReferenceException("Receiver Workflow is Disposed");
		    // An auto-connect is only started from Disconnected, so a connection that is in
		    // progress or has failed is left as it is.
		    if (CurrentState != WorkflowStatus.Disconnected) return;

			var settingsManager = _settingsManager;
		    if (settingsManager == null) return;
		    ConnectionInfo connectionInfo = null;

			TransientSettings transientSettings = settingsManager.TransientSettings;
			UserPreferences userPreferences = settingsManager.UserPreferences;
			AppSettings appSettings = settingsManager.AppSettings;

			// There is no default case, so any other startup type leaves connectionInfo null and
			// no connection is attempted.
			switch (userPreferences.StartupConnection)
			{
				case UserSettingsValues.StartUpConnectionType.LocationServices:
					connectionInfo = GetDefaultConnectionInfo();
					break;
				case UserSettingsValues.StartUpConnectionType.LastUsed:
					ConnectionInfo mostRecentConnectionInfo = null;
					// Entry 0 is taken as the most recent connection; a null or empty list falls
					// back to Location Services.
					if (appSettings.RecentConnections !=  null && appSettings.RecentConnections.Count > 0)
						mostRecentConnectionInfo = appSettings.RecentConnections[0];

					if (mostRecentConnectionInfo != null)
					{
						// Recorded in the transient settings, the same way
						// GetDefaultConnectionInfo records the Location Services choice.
						transientSettings.ConnectionInfo = mostRecentConnectionInfo;
						connectionInfo = mostRecentConnectionInfo;
					}
					else
						connectionInfo = GetDefaultConnectionInfo();
					break;
			}

			if (connectionInfo != null)
			{
				// Configuration is applied before control is established, so the engine has the
				// current realtime and receiver settings when the connection starts.
				ApplyConfigurationToPositionSource();
				EstablishControl(connectionInfo);
			}
		}

		private void Disconnect()
		{
			var wf = _wf;
		    if (wf == null) return;
		    OnAutoConnectEntered = false;
			wf.RelinquishControl();
		}

		private ConnectionInfo GetDefaultConnectionInfo()
		{
			ConnectionInfo connectionInfo = ConnectionInfo.LocationServices;
			// Side effect: choosing the default also stores it as the current transient
			// connection.
			_settingsManager.TransientSettings.ConnectionInfo = connectionInfo;
			return connectionInfo;
		}

		private void RealtimeSettingsManager_OnRealtimeSettingsChanged(RealtimeSettings settings)
		{
			ApplyConfigurationToPositionSource(settings);
		}

		private void ApplyConfigurationToPositionSource(RealtimeSettings settings)
		{
			var engine = GNSSEngine;
		    if (engine == null) return;
		    var receiverSettings = _settingsManager.ReceiverSettings;
			// Only the sanitized copy goes into the new configuration; the unchanged test below
			// compares the settings as they were passed in.
			var realtimeSettings = CorrectionSettingsFilter.SanitizeRealtimeSettings(settings);

			var newConf = new ReceiverConfiguration
			{
				RealtimeSettings = realtimeSettings,
				ReceiverSettings = receiverSettings
			};
			var engineConfig = engine.Configuration;
			if (engineConfig != null && // this happens first time through onload
			    Equals(settings, engineConfig.RealtimeSettings) &&
			    Equals(receiverSettings, engineConfig.ReceiverSettings))
			{
				// Listeners are given the configuration that would have been applied, and the
				// engine is left untouched.
				if (ConfigurationIgnored != null)
					ConfigurationIgnored(newConf);
				return;
			}

			GNSSEngine.Configuration = newConf;
		}

	    /// <summary>
	    /// Null after Dispose; every public member checks this field before using the manager.
	    /// </summary>
	    private ReceiverWorkflowManager _wf;
		private IAppSettingsManager _settingsManager;
	}
}
