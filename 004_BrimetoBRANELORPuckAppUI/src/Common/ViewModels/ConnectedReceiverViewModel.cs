/*
 * Tracks whether the receiver workflow has reached the Initialized state and exposes it as
 * IsReceiverConnected for bindings. Workflow state changes are handled on the UI invoker. Only
 * real transitions update the field and raise notifications for IsLocationServices and, through an
 * overridable hook, IsReceiverConnected. Show replays the workflow's last event, so the flag
 * matches the workflow when the view appears.
 */
using System;
using MvvmCross.Navigation;
using Brimeto.BRANELOR.PuckApp.Core.Common;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels {
    public class ConnectedReceiverViewModel : ReceiverWorkflowViewModelBase {
        protected readonly IUIInvoker _invoker;

        public ConnectedReceiverViewModel(IMvxNavigationService navigationService, IUIInvoker invoker) : base(navigationService) {
            _invoker = invoker;
        }

        bool _isReceiverConnected;

        public virtual bool IsReceiverConnected
        {
            get { return _isReceiverConnected; }
        }

        public virtual bool IsLocationServices
        {
            get
            {
                var gnss = GNSSEngine;
                return gnss != null && gnss.IsLocationServices;
            }
        }

        protected virtual void OnIsReceiverConnectedChanged(bool isReceiverConnected, AppGNSSEngine gnssEngine)
        {
            // Overrides that skip the base call no longer raise the IsReceiverConnected
            // notification.
            RaisePropertyChanged(() => IsReceiverConnected);
        }

        protected override void Show()
        {
            base.Show();
            var workflow = ReceiverWorkflow;
            if (workflow == null)
            {
                throw new InvalidOperationException();
            }
            // A null LastEvent makes the handler fall back to workflow.CurrentState.
            OnReceiverWorkflowStateChanged(workflow, workflow.LastEvent);
        }

        protected override void OnReceiverWorkflowStateChanged(ReceiverWorkflow workflow, BasicWorkflowEventArgs eventArgs) {
            // With no invoker, state changes are ignored and the flag stays false.
            if (_invoker == null) return;
            _invoker.Invoke(() => {
                var status = WorkflowStatus.Disconnected;
                if (eventArgs == null) {
                    status = workflow.CurrentState;
                } else {
                    status = eventArgs.Status;
                }
                // Only Initialized counts as connected, and every other status maps to false.
                var isReceiverConnected = status == WorkflowStatus.Initialized;
                // An unchanged value raises no notifications, so repeated events of the same
                // status are cheap.
                if (_isReceiverConnected == isReceiverConnected) return;
                _isReceiverConnected = isReceiverConnected;
                RaisePropertyChanged(() => IsLocationServices);
                OnIsReceiverConnectedChanged(_isReceiverConnected, GNSSEngine);
            });
        }
    }
}
