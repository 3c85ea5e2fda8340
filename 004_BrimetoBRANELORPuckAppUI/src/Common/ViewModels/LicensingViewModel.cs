/*
 * Lets the user enter and submit an option key to the connected receiver, and shows the receiver's
 * RTX subscriptions as a sorted list of row view models. A submitted key is remembered as pending
 * until the receiver reports that this app installed it or denied a request; while a key is
 * pending, further submissions are ignored. The subscription list is rebuilt from the engine's
 * subscription cache whenever the cache is updated and when the view is shown. It is cleared on
 * disconnect, on hide and on receiver workflow changes. Every assignment to the bound list goes
 * through the UI invoker.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.Logging;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    public class LicensingViewModel : ConnectedReceiverViewModel
    {
        IAppSettingsManager _settings;
        IUIInvoker _uiInvoker;
        List<RTXSubscriptionViewModel> _subscriptionModels;
        /// <summary>
        /// Static, so one value is shared by every instance; it holds a read-only wrapper over the
        /// last non-null cache and is cleared on disconnect and workflow changes.
        /// </summary>
        static ReadOnlyDictionary<RTXSubscriptionType, RTCStatusRTXSubscription> _subscriptions;

        string _subscriptionKey;
        MvxCommand _submitCommand;
        /// <summary>
        /// Non-null while a submitted key awaits the receiver's answer; it blocks new submissions
        /// and marks denial and install events as belonging to this view.
        /// </summary>
        string _pendingOptionKeyInstall;

        public LicensingViewModel(IMvxNavigationService navigationService, 
                                  IAppSettingsManager settings, IUIInvoker invoker) : base(navigationService, invoker)
        {
            Title = Vernacular.Catalog.GetString("Licensing");
            _settings = settings;
            _uiInvoker = invoker;
        }

        public string NoReceiverConnectedHeader
        {
            get { return Vernacular.Catalog.GetString("Receiver Status"); }
        }

        public string NoReceiverConnected
        {
            get { return Vernacular.Catalog.GetString("No source connected"); }
        }

        public string InstallSubscriptionHeader
        {
            get { return Vernacular.Catalog.GetString("Install Option"); }
        }

        public string SubmitButtonLabel
        {
            get { return Vernacular.Catalog.GetString("Apply"); }
        }

        public string SubscriptionStatusSectionHeader
        {
            get { return Vernacular.Catalog.GetString("Subscriptions"); }
        }

        public string LicensesSectionHeader
        {
            get { return Vernacular.Catalog.GetString("Licenses"); }
        }

        public bool IsKeyValid
        {
            get { return !String.IsNullOrEmpty(SubscriptionKey); }
        }

        public bool SupportsOptionInstallation
        {
            // Re-raised when the connection state changes, so the bound install controls follow
            // connect and disconnect.
            get { return IsReceiverConnected && GNSSEngine != null && GNSSEngine.Details.Capabilities.InstallOptionCapable; }
        }

        public string SubscriptionKey
        {
            get { return _subscriptionKey; }
            set 
            { 
                // Trimming means a key of only spaces becomes empty, which makes IsKeyValid false.
                _subscriptionKey = value.Trim();
                RaisePropertyChanged(() => SubscriptionKey);
                RaisePropertyChanged(() => IsKeyValid);
            }
        }

        public bool HasSubscriptions
        {
            get
            {
                // Each link from engine to capabilities is null-checked, so a partly populated
                // engine reads as not RTX capable instead of throwing.
                bool rtxCapable = false;

                AppGNSSEngine engine = GNSSEngine;
                if (engine != null)
                {
                    ReceiverDetails details = engine.Details;
                    if (details != null)
                    {
                        ReceiverCapabilities capabilities = details.Capabilities;
                        if (capabilities != null)
                        {
                            rtxCapable = capabilities.RTXCapable;
                        }
                    }
                }

                // Shown only when connected, RTX capable and holding at least one row; an empty or
                // null list both count as none.
                if (!(IsReceiverConnected && rtxCapable) || _subscriptionModels == null || _subscriptionModels.Count <= 0)
                {
                    return false;
                }

                return true;
            }
        }

        public bool HasLicenses
        {
            get { return false; }
        }

        public bool ShowSubscriptionSeparator
        {
            get
            {
                return Subscriptions != null && Subscriptions.Count > 1;
            }
        }
        public List<RTXSubscriptionViewModel> Subscriptions
        {
            get { return _subscriptionModels; }
            private set
            {
                _subscriptionModels = value;
                // Raises all three dependent properties, because each one reads the list.
                RaisePropertyChanged(() => HasSubscriptions);
                RaisePropertyChanged(() => Subscriptions);
                RaisePropertyChanged(() => ShowSubscriptionSeparator);
            }
        }

        public IMvxCommand SubmitSubscriptionKey
        {
            get
            {
                // Created lazily once and reused afterwards, so bindings always get the same
                // command instance.
                _submitCommand = _submitCommand ?? new MvxCommand(DoSubmitSubscription);
                return _submitCommand;
            }
        }

        public void DoSubmitSubscription()
        {
            // Ignores an empty key and any submission made while an earlier key is still pending.
            if (!IsKeyValid || !String.IsNullOrEmpty(_pendingOptionKeyInstall))
            {
                return;
            }

            AppGNSSEngine engine = GNSSEngine;
            if (engine != null && engine.IsConnected)
            {
                // Logs only the key length, not the key text.
                Log.Instance<LicensingViewModel>(this).InfoFormat("Submitting a {0} character Subscription Key", SubscriptionKey.Length);

                // Recorded before the install call, so an event raised during that call already
                // finds the key pending.
                _pendingOptionKeyInstall = SubscriptionKey;

                engine.InstallOption(SubscriptionKey);
            }
        }

        protected override void OnIsReceiverConnectedChanged(bool isReceiverConnected, AppGNSSEngine gnssEngine)
        {
            base.OnIsReceiverConnectedChanged(isReceiverConnected, gnssEngine);

            RaisePropertyChanged(() => SupportsOptionInstallation);

            if (!isReceiverConnected)
            {
                // The shared static snapshot is cleared at once, while the bound list is cleared
                // through the UI invoker.
                _subscriptions = null;
                _uiInvoker.Invoke(() => { Subscriptions = null; });
            }
        }

        protected override void Show()
        {
            base.Show();

            AppGNSSEngine engine = GNSSEngine;
            if(engine == null)
            {
                // Showing this view without an engine is treated as an invalid state rather than
                // as a disconnected one.
                throw new System.InvalidOperationException();
            }

            // Replays the outcome of the engine's last option key request, so a result that
            // arrived while the view was hidden is still applied.
            OptionKeyState keyState = (engine.LastOptionKeyRequest);
            if(keyState != null)
            {
                switch (keyState.Status)
                {
                    case OptionKeyState.State.Installing:
                        // An install still in progress leaves the pending state unchanged, and a
                        // later event settles it.
                        break;

                    case OptionKeyState.State.Installed:
                        // Passed as originator, so an installed result clears the pending key and
                        // the entered key.
                        OnGNSSEngineOperationOccurred(ReceiverOperationType.InstallOption, true);
                        break;
                
                    case OptionKeyState.State.Denied:
                        OnGNSSEngineOperationRequestDenied();
                        break;
                }
            }

            if (engine.RTXSubscriptionStatus != null)
            {
                // The list is loaded from the engine's cache only when the engine has a
                // subscription status.
                OnGNSSEngineRTXSubscriptionCacheUpdated(engine.RTXSubscriptionCache);
            }
        }

        protected override void OnGNSSEngineOperationRequestDenied(ReceiverOperationDenied operationDenied)
        {
            OnGNSSEngineOperationRequestDenied();
        }

        private void OnGNSSEngineOperationRequestDenied()
        {
            // A denial with no key pending came from some other request, so it is ignored.
            if (_pendingOptionKeyInstall == null)
            {
                // It's not targeted to this view.
                return;
            }

            _pendingOptionKeyInstall = null;
        }

        protected override void OnGNSSEngineOperationOccurred(ReceiverOperationOccurred operationOccurred)
        {
            OnGNSSEngineOperationOccurred(operationOccurred.Operation.Type, operationOccurred.IsOriginator);
        }

        private void OnGNSSEngineOperationOccurred(ReceiverOperationType operationType, bool isOriginator)
        {
            // Reacts only to an option install that this app started; installs started elsewhere
            // leave the pending key and the entered text unchanged.
            if (operationType != ReceiverOperationType.InstallOption || !isOriginator)
            {
                return;
            }

            _pendingOptionKeyInstall = null;
            // Goes through the property setter, so IsKeyValid becomes false and the field clears
            // in the UI.
            SubscriptionKey = String.Empty;
        }

        protected override void Hide()
        {
            // The rows are dropped when the view hides, and Show rebuilds them from the cache.
            _uiInvoker.Invoke(() => { Subscriptions = null; });

            base.Hide();
        }

        protected override void OnGNSSEngineRTXSubscriptionCacheUpdated(Dictionary<RTXSubscriptionType, RTCStatusRTXSubscription> cache)
        {
            if (cache == null)
            {
                return;
            }

            _subscriptions = new ReadOnlyDictionary<RTXSubscriptionType, RTCStatusRTXSubscription>(cache);

            // Drops rows of type None and rows whose span is under one whole day; for example, a
            // start and end 23 hours apart give Days of 0, so that row is removed.
            List<RTXSubscriptionViewModel> subscriptionModels =
            new List<RTXSubscriptionViewModel>(
                _subscriptions.Values.Where(s => (s.EndDate - s.StartDate).Days > 0 && s.Type != RTXSubscriptionType.None)
                                     .Select(s => new RTXSubscriptionViewModel()
                                     {
                                         SubscriptionStartDate = s.StartDate,
                                         SubscriptionEndDate = s.EndDate,
                                         SubscriptionExemption = s.Exemption,
                                         SubscriptionType = s.Type
                                     }
                                     )
            );
            if (subscriptionModels != null && subscriptionModels.Count == 0)
            {
                // An empty result is stored as null, so HasSubscriptions and
                // ShowSubscriptionSeparator both read false.
                subscriptionModels = null;
            }
            else
            {
                subscriptionModels.Sort(LatestEndDateThenByType);
            }

            _uiInvoker.Invoke(() => { Subscriptions = subscriptionModels; });
        }

        int LatestEndDateThenByType(RTXSubscriptionViewModel lhs, RTXSubscriptionViewModel rhs)
        {
            // Sorts by later end date first, then by ascending type value when end dates match.
            // For example, an end date in June sorts above one in May, and with equal end dates,
            // type 1 sorts above type 2.
            if (lhs.SubscriptionEndDate < rhs.SubscriptionEndDate)
            {
                return 1;
            }
            else if (lhs.SubscriptionEndDate > rhs.SubscriptionEndDate)
            {
                return -1;
            }
            else
            {
                if (lhs.SubscriptionType < rhs.SubscriptionType)
                {
                    return -1;
                }
                else if (lhs.SubscriptionType > rhs.SubscriptionType)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        protected override void OnReceiverWorkflowStateChanged(ReceiverWorkflow workflow, BasicWorkflowEventArgs eventArgs)
        {
            // Any workflow state change clears both the shared snapshot and the bound list on the
            // UI thread, and the next cache update or Show rebuilds them.
            base.OnReceiverWorkflowStateChanged(workflow, eventArgs);

            _uiInvoker.Invoke(() =>
            {
                _subscriptions = null;
                Subscriptions = null;
            });
        }
    }
}
