/*
 * Extends the shared NotificationDispatcher with one Android event. When the LocationProvider
 * reports a change in its enabled state, each Android-specific controller is told, together with
 * the notification view. Subscribe and Unsubscribe pair the base subscriptions with this extra
 * handler, and Dispose drops the provider reference after the base cleanup.
 */
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;
using Brimeto.BRANELOR.PuckApp.UI.Droid.Locations;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications
{
    public class DroidNotificationDispatcher : NotificationDispatcher
    {
        private readonly DroidNotificationControllerBase[] _controllers;

        private LocationProvider _locationProvider;

        public DroidNotificationDispatcher(
            LocationProvider locationProvider,
            INotificationView view,
            IEnumerable<NotificationControllerBase> controllers,
            ReceiverWorkflow workflow,
            AppGNSSEngine engine,
            IAppSettingsManager settings)
            : base(view, controllers, workflow, engine, settings)
        {
            _locationProvider = locationProvider;
            // Only controllers deriving from DroidNotificationControllerBase receive the location
            // hook. The others still reach the base class through the full sequence.
            _controllers = controllers.OfType<DroidNotificationControllerBase>().ToArray();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Managed Extensibility Framework Rules", "MEF004:Do not hide base class methods",
    Justification = "Eclipsed action is from the Fragment class, in the MvvmCross namespace")]
        protected override void Subscribe()
        {
            base.Subscribe();
            // This handler is attached after the base subscriptions, so it is live only while the
            // dispatcher is subscribed.
            _locationProvider.EnableLocationProviderChanged += OnEnableLocationProviderChanged;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Managed Extensibility Framework Rules", "MEF004:Do not hide base class methods",
    Justification = "Eclipsed action is from the Fragment class, in the MvvmCross namespace")]
        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // This must run while _locationProvider is still set, because Dispose nulls it and a
            // later Unsubscribe would then throw NullReferenceException.
            _locationProvider.EnableLocationProviderChanged -= OnEnableLocationProviderChanged;
        }

        private void OnEnableLocationProviderChanged(bool isEnabled)
        {
            // Controllers are notified in the order they were passed to the constructor, since
            // ToArray keeps the enumeration order.
            foreach (var controller in _controllers)
            {
                controller.OnMockLocationsEnabledChange(View, isEnabled);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Managed Extensibility Framework Rules", "MEF004:Do not hide base class methods",
    Justification = "Eclipsed action is from the Fragment class, in the MvvmCross namespace")]
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);

            if(isDisposing)
            {
                if(_locationProvider != null)
                {
                    _locationProvider = null;
                }
            }
        }
    }
}
