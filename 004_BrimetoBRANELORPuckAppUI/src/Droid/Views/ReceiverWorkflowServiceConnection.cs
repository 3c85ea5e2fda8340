/*
 * Links an activity to the bound service. When the binder is the service's PuckServiceBinder, its
 * ReceiverWorkflow is passed to the subscriber's Show, and on disconnect or an explicit
 * Unsubscribe the same workflow is passed to Hide.
 */
using Android.Content;
using Android.OS;
using Java.Lang;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.UI.Common.Views;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    public class ReceiverWorkflowServiceConnection : Object, IServiceConnection
    {
        private readonly IViewLifecycle _subscriber;
        private ReceiverWorkflow _connectedReceiverWorkflow;
        private readonly Android.App.Activity _activity;

        public ReceiverWorkflowServiceConnection(IViewLifecycle subscriber, Android.App.Activity activity)
        {
            _subscriber = subscriber;
            _activity = activity;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // Any other binder type is ignored and nothing is shown.
            var binder = service as GNSSStatusService.PuckServiceBinder;
            if (binder != null)
            {
                _connectedReceiverWorkflow = binder.ReceiverWorkflow;
                _subscriber.Show(_connectedReceiverWorkflow);
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            Unsubscribe();
        }

        public void Unsubscribe()
        {
            // Repeated calls do nothing after the first, so Hide runs once per connected workflow.
            if (_connectedReceiverWorkflow != null)
            {
                _subscriber.Hide(_connectedReceiverWorkflow);
                _connectedReceiverWorkflow = null;
            }
        }
    }
}
