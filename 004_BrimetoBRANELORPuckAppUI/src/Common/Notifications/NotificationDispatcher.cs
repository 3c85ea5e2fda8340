using System;
using System.Collections.Generic;
using System.Linq;

using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Core;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications
{
    /// <summary>
    /// NotificationDispatcher creates and dispatches notifications to display
    ///  based on application state. 
    ///
    /// The dispatcher subscribes to GNSSEngine events and hands them over to
    /// one or more controllers. Each controller can inspect the state and create a notification as needed.
    ///
    /// The dispatcher allows its clients to control when notifications are handle by incorporating a start/stop
    /// feature. When started the dispatcher subscribes to engine events. When stopped it unsubscribe and cleans up.
    ///
    /// The dispatcher coding style is a little non-standard because the engine might send us events on any thread
    /// so the dispatcher subscribes to engine events synchronously and only marshals out of that call when calling into
    /// the platform code that knows how to display the actual notification
    /// </summary>
    public class NotificationDispatcher : IDisposable
    {
        /// <summary>
        /// Exposes the platform view to subclasses. Controllers are handed the view on each call
        /// rather than at construction.
        /// </summary>
        protected INotificationView View => _view;

        /// <summary>
        /// Copied to an array once in the constructor. Later changes to the caller's sequence have
        /// no effect, and every event reaches the controllers in this order.
        /// </summary>
        private readonly NotificationControllerBase[] _controllers;
        private readonly INotificationView _view;
        private ReceiverWorkflow _workflow;

        private AppGNSSEngine _engine;
        private IAppSettingsManager _settings;

        /// <summary>
        /// _started records what the client asked for, and _allowNotifications must also be true
        /// before handlers attach. _subscribed tracks whether handlers are actually attached, so
        /// they are never added twice or removed when absent.
        /// </summary>
        private bool _started;
        private bool _allowNotifications;
        private bool _subscribed;

        /// <summary>
        /// NotificationDispatcher constructor
        /// </summary>
        /// <param name="view">Platform specific notification display implementation</param>
        /// <param name="controllers">One or more controllers responsible for showing one or more type of notifications</param>
        /// <param name="workflow">Workflow used to subscribe for receiver initialization events</param>
        /// <param name="engine">Engine used to subscribe for position events</param>
        /// <param name="settings">Settings used to subscribe for settings validation events</param>
        public NotificationDispatcher(INotificationView view,
                                      IEnumerable<NotificationControllerBase> controllers,
                                      ReceiverWorkflow workflow,
                                      AppGNSSEngine engine,
                                      IAppSettingsManager settings)
        {
            _view = view;
            _controllers = controllers.ToArray();
            _workflow = workflow;
            _engine = engine;
            _settings = settings;

            _started = false;
            _allowNotifications = true;
            _subscribed = false;
        }

        /// <summary>
        /// Reconciles attached handlers with the desired state. Subscribe runs only when
        /// _subscribed is false, so repeated Start calls cannot double-attach handlers.
        /// Double-attached handlers would give every controller each event twice.
        /// </summary>
        private void UpdateSubscriptions()
        {
            if (_allowNotifications && _started)
            {
                if (!_subscribed)
                {
                    Subscribe();
                    _subscribed = true;
                }
            }
            else if (_subscribed)
            {
                Unsubscribe();
                _subscribed = false;
            }
        }

        /// <summary>
        /// Starts notification dispatching
        /// </summary>
        public void Start()
        {
            _started = true;
            UpdateSubscriptions();
        }

        /// <summary>
        /// Stops notification dispatching
        /// </summary>
        public void Stop()
        {
            // Stopping detaches every handler, so events raised while stopped never reach
            // controllers and are not queued.
            _started = false;
            UpdateSubscriptions();
        }

        /// <summary>
        /// Subscribes to workflow and engine events
        /// </summary>
        protected virtual void Subscribe()
        {
            // ReceiverInitializing is routed to OnReceiverConnecting. Controllers build their
            // models on ReceiverInitialized and ignore engine events until then.
            _workflow.ReceiverInitializing += OnReceiverConnecting;
            _workflow.ReceiverInitialized += OnReceiverInitialized;
            _workflow.ReceiverFailed += OnReceiverFailed;
            _workflow.ReceiverDisconnecting += OnReceiverDisconnecting;
            _workflow.ReceiverDisconnect += OnReceiverDisconnect;

            _engine.HardwareStatusReceived += OnGNSSEngineHardwareStatusReceived;
            _engine.InternetStatusReceived += OnGNSSEngineInternetStatusReceived;
            _engine.PositionSolutionReceived += OnGNSSEnginePositionSolutionReceived;
            _engine.OmniSTARStatusReceived += OnGNSSEngineOmniSTARStatusReceived;
            _engine.RTXSubscriptionStatusReceived += OnGNSSEngineRTXSubscriptionStatusReceived;

            _settings.RealtimeSettingsFailedValidation += OnRealtimeSettingsFailedValidation;
        }

        /// <summary>
        /// Unsubscribes from workflow and engine events
        /// </summary>
        protected virtual void Unsubscribe()
        {
            // Must mirror Subscribe exactly. A handler added there but not removed here stays
            // attached after Stop, and the engine keeps the dispatcher and its controllers
            // reachable.
            _workflow.ReceiverInitializing -= OnReceiverConnecting;
            _workflow.ReceiverInitialized -= OnReceiverInitialized;
            _workflow.ReceiverFailed -= OnReceiverFailed;
            _workflow.ReceiverDisconnecting -= OnReceiverDisconnecting;
            _workflow.ReceiverDisconnect -= OnReceiverDisconnect;

            _engine.HardwareStatusReceived -= OnGNSSEngineHardwareStatusReceived;
            _engine.InternetStatusReceived -= OnGNSSEngineInternetStatusReceived;
            _engine.PositionSolutionReceived -= OnGNSSEnginePositionSolutionReceived;
            _engine.OmniSTARStatusReceived -= OnGNSSEngineOmniSTARStatusReceived;
            _engine.RTXSubscriptionStatusReceived -= OnGNSSEngineRTXSubscriptionStatusReceived;

            _settings.RealtimeSettingsFailedValidation -= OnRealtimeSettingsFailedValidation;
        }

        /// <summary>
        /// Runs on whichever thread raised the event and calls controllers synchronously in array
        /// order. An exception from one controller skips the remaining controllers for that event.
        /// </summary>
        private void OnGNSSEngineRTXSubscriptionStatusReceived(RTXSubscriptionStatus param)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnGNSSEngineRTXSubscriptionStatusReceived(View, param);
            }
        }

        private void OnGNSSEngineOmniSTARStatusReceived(RTCStatusOmniSTAR param)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnGNSSEngineOmniSTARStatusReceived(View, param);
            }
        }

        private void OnGNSSEnginePositionSolutionReceived(PositionSolution param)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnGNSSEnginePositionSolutionReceived(View, param);
            }
        }

        private void OnGNSSEngineInternetStatusReceived(RTCStatusInternet param)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnGNSSEngineInternetStatusReceived(View, param);
            }
        }

        private void OnGNSSEngineHardwareStatusReceived(HardwareStatus param)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnGNSSEngineHardwareStatusReceived(View, param);
            }
        }

        /// <summary>
        /// The workflow sender is ignored; controllers receive only the event arguments.
        /// </summary>
        private void OnReceiverDisconnect(ReceiverWorkflow dummy, BasicWorkflowEventArgs param)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnReceiverDisconnect(View, param);
            }
        }

        private void OnReceiverDisconnecting(ReceiverWorkflow dummy, BasicWorkflowEventArgs param)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnReceiverDisconnecting(View, param);
            }
        }

        private void OnReceiverFailed(ReceiverWorkflow dummy, FailedWorkflowEventArgs param)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnReceiverFailed(View, param);
            }
        }

        private void OnReceiverInitialized(ReceiverWorkflow dummy, BasicWorkflowEventArgs param)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnReceiverInitialized(View, param);
            }
        }

        private void OnReceiverConnecting(ReceiverWorkflow dummy, BasicWorkflowEventArgs param)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnReceiverConnecting(View, param);
            }
        }

        /// <summary>
        /// Both settings arguments are dropped. Controllers learn only that validation failed.
        /// </summary>
        private void OnRealtimeSettingsFailedValidation(RealtimeSettings requestedRealtimeSettings, RealtimeSettings validatedRealtimeSettings)
        {
            foreach (NotificationControllerBase controller in _controllers)
            {
                controller.OnInvalidRealtimeSettingsDetected(View);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stop must run before the references are cleared, because Unsubscribe dereferences the
        /// workflow and engine. For the same reason Start must not be called after disposal, since
        /// Subscribe would dereference the cleared workflow.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                Stop();
                _workflow = null;
                _engine = null;
            }
        }
    }
}
