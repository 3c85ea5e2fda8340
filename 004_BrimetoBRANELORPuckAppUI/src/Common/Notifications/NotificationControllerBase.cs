/*
 * Gives notification controllers overridable handlers for GNSS engine status updates and receiver
 * workflow events, all with empty default bodies. A subclass overrides only the events it reacts
 * to, and calls to any other handler do nothing. Each handler receives the INotificationView to
 * update plus the event payload.
 */
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications
{
    public abstract class NotificationControllerBase
    {
        public virtual void OnGNSSEngineRTXSubscriptionStatusReceived(INotificationView view, RTXSubscriptionStatus param)
        {
        }
        public virtual void OnGNSSEngineOmniSTARStatusReceived(INotificationView view, RTCStatusOmniSTAR param)
        {
        }
        public virtual void OnGNSSEnginePositionSolutionReceived(INotificationView view, PositionSolution param)
        {
        }
        public virtual void OnGNSSEngineInternetStatusReceived(INotificationView view, RTCStatusInternet param)
        {
        }
        public virtual void OnGNSSEngineHardwareStatusReceived(INotificationView view, HardwareStatus param)
        {
        }
        public virtual void OnReceiverDisconnect(INotificationView view, BasicWorkflowEventArgs param2)
        {
        }
        public virtual void OnReceiverDisconnecting(INotificationView view, BasicWorkflowEventArgs param2)
        {
        }
        /// <summary>
        /// Only the failure handler gets FailedWorkflowEventArgs; the other receiver workflow
        /// handlers take BasicWorkflowEventArgs.
        /// </summary>
        public virtual void OnReceiverFailed(INotificationView view, FailedWorkflowEventArgs param2)
        {
        }
        public virtual void OnReceiverInitialized(INotificationView view, BasicWorkflowEventArgs param2)
        {
        }
        public virtual void OnReceiverConnecting(INotificationView view, BasicWorkflowEventArgs param2) 
        {

        }
        /// <summary>
        /// The only handler with no payload, so an override can act only through the view.
        /// </summary>
        public virtual void OnInvalidRealtimeSettingsDetected(INotificationView view)
        {
        }
        public virtual void OnSettingsShareSucceeded(INotificationView view, RTCStatusInternet param)
        {
        }
    }
}
