/*
 * A base for view models that follow one receiver workflow and its GNSS engine.
 * Show(ReceiverWorkflow) stores the workflow and engine, attaches one virtual handler to each
 * workflow and engine event, and then calls the parameterless Show hook. Hide(ReceiverWorkflow)
 * detaches the same handlers in reverse order, calls the Hide hook and clears the workflow.
 * Subclasses override only the handlers they need, and most handlers do nothing by default. Show
 * and Hide must be paired on the same workflow instance, because a second Show without a Hide adds
 * every handler again and each event would then run its handler twice.
 */
using System;
using System.Collections.Generic;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.UI.Common.Views;
using Brimeto.PacificBay.Core;
using Brimeto.Logging;
using MvvmCross.Navigation;


namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    /// <summary>
    /// Subclasses react to receiver events by overriding the protected handlers. The five receiver
    /// state events also route through OnReceiverWorkflowStateChanged, so a subclass can handle
    /// them in one place.
    /// </summary>
    public abstract class ReceiverWorkflowViewModelBase : MvxViewModelEx, IViewLifecycle
    {
        /// <summary>
        /// Set by Show and reset to null by Hide. Show assigns it before its null checks, so a call
        /// that throws can still leave this property changed.
        /// </summary>
        protected ReceiverWorkflow ReceiverWorkflow { get; private set; }
        /// <summary>
        /// Hide does not clear this property, so it keeps the last engine after Hide. It is only
        /// assigned once the engine has passed its null check.
        /// </summary>
        protected AppGNSSEngine GNSSEngine { get; private set; }


        /// <summary>
        /// Throws ArgumentNullException if the workflow or its GNSSEngine is null. An engine that
        /// is null is detected after ReceiverWorkflow has already been replaced, and in that case
        /// no handlers are attached.
        /// </summary>
        public void Show(ReceiverWorkflow receiverWorkflow)
        {
            ReceiverWorkflow = receiverWorkflow;

            if (receiverWorkflow == null)
            {
                throw new ArgumentNullException();
            }

            AppGNSSEngine gnssEngine = receiverWorkflow.GNSSEngine;
            if (gnssEngine == null)
            {
                throw new ArgumentNullException();
            }

            GNSSEngine = gnssEngine;


            // Workflow lifecycle events; this group is detached again in reverse order by Hide.
            receiverWorkflow.PermissionsChecked += OnReceiverWorkflowPermissionsChecked;
            receiverWorkflow.GNSSDirectVersionChecked += OnReceiverWorkflowGNSSDirectVersionChecked;
            receiverWorkflow.ReceiverInitializing += OnReceiverWorkflowReceiverInitializing;
            receiverWorkflow.ReceiverInitialized += OnReceiverWorkflowReceiverInitialized;
            receiverWorkflow.ReceiverDisconnecting += OnReceiverWorkflowReceiverDisconnecting;
            receiverWorkflow.ReceiverDisconnect += OnReceiverWorkflowReceiverDisconnect;
            receiverWorkflow.ReceiverFailed += OnReceiverWorkflowReceiverFailed;

            receiverWorkflow.ConfigurationIgnored += OnReceiverWorkflowConfigurationIgnored;

            // Engine events that cover service errors, connection state, status messages,
            // configuration, operations and position expiry. Each one has a matching removal in
            // Hide.
            gnssEngine.ServiceErrorOccurred += OnGNSSEngineServiceErrorOccurred;

            gnssEngine.Connected += OnGNSSEngineConnected;
            gnssEngine.Disconnected += OnGNSSEngineDisconnected;
            gnssEngine.ConnectFailed += OnGNSSEngineConnectFailed;

            gnssEngine.HardwareStatusReceived += OnGNSSEngineHardwareStatusReceived;

            gnssEngine.WeekTimeReceived += OnGNSSEngineWeekTimeReceived;
            gnssEngine.TrackingStateReceived += OnGNSSEngineTrackingStateReceived;
            gnssEngine.PositionSolutionReceived += OnGNSSEnginePositionSolutionReceived;

            gnssEngine.RTCStatusReceived += OnGNSSEngineRTCStatusReceived;
            gnssEngine.InternetStatusReceived += OnGNSSEngineInternetStatusReceived;
            gnssEngine.OmniSTARStatusReceived += OnGNSSEngineOmniSTARStatusReceived;
            gnssEngine.SBASStatusReceived += OnGNSSEngineSBASStatusReceived;
            gnssEngine.ITRFEpochStatusReceived += OnGNSSEngineITRFEpochStatusReceived;
            gnssEngine.RTXSubscriptionStatusReceived += OnGNSSEngineRTXSubscriptionStatusReceived;
            gnssEngine.RTXSubscriptionCacheUpdated += OnGNSSEngineRTXSubscriptionCacheUpdated;

            gnssEngine.ConfigurationChanging += OnGNSSEngineConfigurationChanging;
            gnssEngine.ConfigurationChanged += OnGNSSEngineConfigurationChanged;
            gnssEngine.ConfigurationChangeDenied += OnGNSSEngineConfigurationChangeDenied;

            gnssEngine.OperationOccurring += OnGNSSEngineOperationOccurring;
            gnssEngine.OperationOccurred += OnGNSSEngineOperationOccurred;
            gnssEngine.OperationRequestDenied += OnGNSSEngineOperationRequestDenied;

            gnssEngine.PositionExpired += OnGNSSEnginePositionExpired;

            // The hook runs last, so overrides can rely on ReceiverWorkflow and GNSSEngine being
            // set and on events already being routed to this instance.
            Show();
        }

        /// <summary>
        /// Hide detaches the handlers from the workflow and engine that are passed in, not from the
        /// stored ReceiverWorkflow. Passing a different instance from the one given to Show leaves
        /// the original handlers attached.
        /// </summary>
        public void Hide(ReceiverWorkflow receiverWorkflow)
        {
            // Both null checks run before anything is detached, so a failing call leaves every
            // subscription in place.
            if (receiverWorkflow == null)
            {
                throw new ArgumentNullException();
            }

            AppGNSSEngine gnssEngine = receiverWorkflow.GNSSEngine;
            if (gnssEngine == null)
            {
                throw new ArgumentNullException();
            }


            // Removal mirrors the order of subscription in Show, in reverse, so it is easy to
            // check that each += has a matching -=.
            receiverWorkflow.ConfigurationIgnored -= OnReceiverWorkflowConfigurationIgnored;

            receiverWorkflow.ReceiverFailed -= OnReceiverWorkflowReceiverFailed;
            receiverWorkflow.ReceiverDisconnect -= OnReceiverWorkflowReceiverDisconnect;
            receiverWorkflow.ReceiverDisconnecting -= OnReceiverWorkflowReceiverDisconnecting;
            receiverWorkflow.ReceiverInitialized -= OnReceiverWorkflowReceiverInitialized;
            receiverWorkflow.ReceiverInitializing -= OnReceiverWorkflowReceiverInitializing;
            receiverWorkflow.GNSSDirectVersionChecked -= OnReceiverWorkflowGNSSDirectVersionChecked;
            receiverWorkflow.PermissionsChecked -= OnReceiverWorkflowPermissionsChecked;


            gnssEngine.PositionExpired -= OnGNSSEnginePositionExpired;

            gnssEngine.OperationRequestDenied -= OnGNSSEngineOperationRequestDenied;
            gnssEngine.OperationOccurred -= OnGNSSEngineOperationOccurred;
            gnssEngine.OperationOccurring -= OnGNSSEngineOperationOccurring;

            gnssEngine.ConfigurationChangeDenied -= OnGNSSEngineConfigurationChangeDenied;
            gnssEngine.ConfigurationChanged -= OnGNSSEngineConfigurationChanged;
            gnssEngine.ConfigurationChanging -= OnGNSSEngineConfigurationChanging;

            gnssEngine.RTXSubscriptionCacheUpdated -= OnGNSSEngineRTXSubscriptionCacheUpdated;
            gnssEngine.RTXSubscriptionStatusReceived -= OnGNSSEngineRTXSubscriptionStatusReceived;
            gnssEngine.ITRFEpochStatusReceived -= OnGNSSEngineITRFEpochStatusReceived;
            gnssEngine.SBASStatusReceived -= OnGNSSEngineSBASStatusReceived;
            gnssEngine.OmniSTARStatusReceived -= OnGNSSEngineOmniSTARStatusReceived;
            gnssEngine.InternetStatusReceived -= OnGNSSEngineInternetStatusReceived;
            gnssEngine.RTCStatusReceived -= OnGNSSEngineRTCStatusReceived;

            gnssEngine.PositionSolutionReceived -= OnGNSSEnginePositionSolutionReceived;
            gnssEngine.TrackingStateReceived -= OnGNSSEngineTrackingStateReceived;
            gnssEngine.WeekTimeReceived -= OnGNSSEngineWeekTimeReceived;

            gnssEngine.HardwareStatusReceived -= OnGNSSEngineHardwareStatusReceived;

            gnssEngine.ConnectFailed -= OnGNSSEngineConnectFailed;
            gnssEngine.Disconnected -= OnGNSSEngineDisconnected;
            gnssEngine.Connected -= OnGNSSEngineConnected;

            gnssEngine.ServiceErrorOccurred -= OnGNSSEngineServiceErrorOccurred;

            // The Hide hook runs after events stop arriving but while ReceiverWorkflow is still
            // set, so overrides can still read it.
            Hide();

            ReceiverWorkflow = null;
        }


        /// <summary>
        /// The navigation service is only passed to the base class; this class stores nothing of
        /// its own until Show.
        /// </summary>
        protected ReceiverWorkflowViewModelBase(IMvxNavigationService navigationService)
            : base(navigationService)
        {
        }


        /// <summary>
        /// Override point for work that needs the workflow and engine; it is called only from
        /// Show(ReceiverWorkflow).
        /// </summary>
        protected virtual void Show()
        {
        }

        /// <summary>
        /// Override point for teardown; it is called only from Hide(ReceiverWorkflow), after the
        /// handlers are detached.
        /// </summary>
        protected virtual void Hide()
        {
        }


        /// <summary>
        /// This workflow event and the next one carry no arguments, so the handler only learns that
        /// the check has happened.
        /// </summary>
        protected virtual void OnReceiverWorkflowPermissionsChecked()
        {
        }

        protected virtual void OnReceiverWorkflowGNSSDirectVersionChecked()
        {
        }

        /// <summary>
        /// The default for each of the five receiver state events forwards to
        /// OnReceiverWorkflowStateChanged. An override that does not call base stops that event
        /// from reaching the shared handler.
        /// </summary>
        protected virtual void OnReceiverWorkflowReceiverInitializing(ReceiverWorkflow receiverWorkflow, BasicWorkflowEventArgs eventArgs)
        {
            OnReceiverWorkflowStateChanged(receiverWorkflow, eventArgs);
        }

        protected virtual void OnReceiverWorkflowReceiverInitialized(ReceiverWorkflow receiverWorkflow, BasicWorkflowEventArgs eventArgs)
        {
            OnReceiverWorkflowStateChanged(receiverWorkflow, eventArgs);
        }

        protected virtual void OnReceiverWorkflowReceiverDisconnecting(ReceiverWorkflow receiverWorkflow, BasicWorkflowEventArgs eventArgs)
        {
            OnReceiverWorkflowStateChanged(receiverWorkflow, eventArgs);
        }

        /// <summary>
        /// DisconnectedWorkflowEventArgs is passed on as BasicWorkflowEventArgs, so the shared
        /// handler has to cast it to read any disconnect details.
        /// </summary>
        protected virtual void OnReceiverWorkflowReceiverDisconnect(ReceiverWorkflow receiverWorkflow, DisconnectedWorkflowEventArgs eventArgs)
        {
            OnReceiverWorkflowStateChanged(receiverWorkflow, eventArgs);
        }

        /// <summary>
        /// FailedWorkflowEventArgs is widened to BasicWorkflowEventArgs in the same way before it
        /// reaches the shared handler.
        /// </summary>
        protected virtual void OnReceiverWorkflowReceiverFailed(ReceiverWorkflow receiverWorkflow, FailedWorkflowEventArgs eventArgs)
        {
            OnReceiverWorkflowStateChanged(receiverWorkflow, eventArgs);
        }

        /// <summary>
        /// Not routed through OnReceiverWorkflowStateChanged; it receives the ReceiverConfiguration
        /// that the event passes.
        /// </summary>
        protected virtual void OnReceiverWorkflowConfigurationIgnored(ReceiverConfiguration receiverConfiguration)
        {
        }

        /// <summary>
        /// Receives Initializing, Initialized, Disconnecting, Disconnect and Failed through their
        /// default handlers. It does nothing itself.
        /// </summary>
        protected virtual void OnReceiverWorkflowStateChanged(ReceiverWorkflow receiverWorkflow, BasicWorkflowEventArgs eventArgs)
        {
        }


        protected virtual void OnGNSSEngineServiceErrorOccurred(ServiceError serviceError)
        {
        }

        /// <summary>
        /// The default logs the device ID from receiverDetails.Info at debug level. An override
        /// that skips base loses this log line, and a null receiverDetails or Info would throw
        /// here.
        /// </summary>
        protected virtual void OnGNSSEngineConnected(ReceiverDetails receiverDetails)
        {
            Log.Instance(this).DebugFormat("Receiver Connected: {0}", receiverDetails.Info.DeviceID);
        }

        protected virtual void OnGNSSEngineDisconnected(ReceiverDisconnect receiverDisconnect)
        {
        }

        protected virtual void OnGNSSEngineConnectFailed(ReceiverConnectFailed receiverConnectFailed)
        {
        }

        /// <summary>
        /// From this handler down to PositionExpired, every engine handler is empty, so an override
        /// does not need to call base.
        /// </summary>
        protected virtual void OnGNSSEngineHardwareStatusReceived(HardwareStatus hardwareStatus)
        {
        }

        protected virtual void OnGNSSEngineWeekTimeReceived(WeekTime weekTime)
        {
        }

        protected virtual void OnGNSSEngineTrackingStateReceived(TrackingState trackingState)
        {
        }

        protected virtual void OnGNSSEnginePositionSolutionReceived(PositionSolution positionSolution)
        {
        }

        protected virtual void OnGNSSEngineRTCStatusReceived(RTCStatus rtcStatus)
        {
        }

        protected virtual void OnGNSSEngineInternetStatusReceived(RTCStatusInternet internetStatus)
        {
        }

        protected virtual void OnGNSSEngineOmniSTARStatusReceived(RTCStatusOmniSTAR omniSTARStatus)
        {
        }

        protected virtual void OnGNSSEngineSBASStatusReceived(RTCStatusSBAS sbasStatus)
        {
        }

        protected virtual void OnGNSSEngineITRFEpochStatusReceived(RTCStatusITRFEpoch itrfEpochStatus)
        {
        }

        protected virtual void OnGNSSEngineRTXSubscriptionStatusReceived(RTXSubscriptionStatus rtxSubscriptionStatus)
        {
        }

        /// <summary>
        /// Receives the whole cache keyed by RTXSubscriptionType rather than a single changed
        /// entry.
        /// </summary>
        protected virtual void OnGNSSEngineRTXSubscriptionCacheUpdated(Dictionary<RTXSubscriptionType, RTCStatusRTXSubscription> rtxSubscriptionCache)
        {
        }

        /// <summary>
        /// Changing, Changed and Denied arrive as separate engine events; each has its own handler
        /// here.
        /// </summary>
        protected virtual void OnGNSSEngineConfigurationChanging(ReceiverConfigurationChanging receiverConfigurationChanging)
        {
        }

        protected virtual void OnGNSSEngineConfigurationChanged(ReceiverConfigurationChanged receiverConfigurationChanged)
        {
        }

        protected virtual void OnGNSSEngineConfigurationChangeDenied(ReceiverConfigurationDenied receiverConfigurationDenied)
        {
        }

        /// <summary>
        /// Operation events follow the same Occurring, Occurred and Denied pattern as configuration
        /// changes.
        /// </summary>
        protected virtual void OnGNSSEngineOperationOccurring(ReceiverOperationOccurring receiverOperationOccurring)
        {
        }

        protected virtual void OnGNSSEngineOperationOccurred(ReceiverOperationOccurred receiverOperationOccurred)
        {
        }

        protected virtual void OnGNSSEngineOperationRequestDenied(ReceiverOperationDenied receiverOperationDenied)
        {
        }

        /// <summary>
        /// Carries no data, so an override has to read any position state it needs from the engine
        /// itself.
        /// </summary>
        protected virtual void OnGNSSEnginePositionExpired()
        {
        }
    }
}
