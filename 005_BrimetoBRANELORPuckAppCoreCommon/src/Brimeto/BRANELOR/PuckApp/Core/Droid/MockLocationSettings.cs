using System;
using System.ComponentModel;

using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;

using Brimeto.Logging;

using Uri = Android.Net.Uri;

namespace Brimeto.BRANELOR.PuckApp.Core.Droid
{
    /// <summary>
    /// Class that monitors the mock location settings, which determine whether a mock location app (like PortalRTK) can send locations to the Android OS.
    /// The setting changes when the user selects the mock location app in the developer settings (or deselects it).
    /// </summary>
    public class MockLocationSettings : INotifyPropertyChanged, IDisposable
    {
        private MockLocationSettings.SettingChangesObserver _observer;
        private bool _previousSetting;

        public MockLocationSettings()
        {
            // The parameterless Handler binds to the calling thread's looper, and OnChange calls
            // are posted to that thread.
            _observer = new SettingChangesObserver(this, new Handler());
        }

        /// <summary>
        /// NOTE: Always returns false.
        /// Boolean flag indicating whether we have already shown the user prompting them to go to Settings to select the mock location app.
        /// </summary>
        /// <remarks>
        /// We always want to get the system prompt to the user (this requires use of an alert dialog) because there are cases where things
        /// that return a true for IsEnabled on an Android device DO NOT actually work at all. In this case, without the prompt the user has
        /// no knowledge of why PortalRTK can't send mock locations like when static special observations are prepared. Since this prompt
        /// will only occur now if the mock location setting prompt is not enabled (either because the hack is required or has been used improperly)
        /// we always want to re-prompt the user if they go to the Position screen and IsEnabled is false. Individually checking for the alert
        /// to be shown will not be possible between app sessions since these alert dialogs are not thrown by GNSSStatus itself and
        /// so any persisted setting would not exist for GNSSStatus to check on app start up.
        /// </remarks>
        public bool LocationServicesPromptShown
        {
            get { return false; }
        }

        /// <summary>
        /// Get whether the mock location setting is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                bool newState = false;

                // From API 23 mock location is a per-app app op; older versions expose one global
                // flag in Settings.Secure.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    var appOps = (AppOpsManager)Application.Context.GetSystemService(Context.AppOpsService);
                    // CheckOpNoThrow returns a mode instead of throwing, and it checks this app's
                    // own uid and package.
                    var mode = appOps.CheckOpNoThrow("android:mock_location", Android.OS.Process.MyUid(), _packageName);

                    newState = (mode == AppOpsManagerMode.Allowed);
                }
                else
                {
                    // This branch returns early, so _previousSetting is never updated and no
                    // change event is raised on older versions.
                    return Settings.Secure.GetInt(Application.Context.ContentResolver, Settings.Secure.MockLocation) != 0;
                }

                // Reading this property can raise PropertyChanged itself. The first read that
                // returns true raises it, because _previousSetting starts false.
                if (_previousSetting != newState) // force message that resetting required
                {
                    // Store the new state before publishing, so a handler that reads IsEnabled
                    // again sees no difference and does not publish again.
                    _previousSetting = newState;
                    PublishMockLocationChange();

                    Log.Instance(this).ErrorFormat("Detected change from previous setting, now: {0}", newState);
                }

                return newState;
            }
        }

        public void PublishMockLocationChange()
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabled"));
        }

        private PropertyChangedEventHandler _propertyChanged;
        private readonly object _lockObject = new object();

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                lock (_lockObject)
                {
                    // The content observer is registered only for the first subscriber and
                    // unregistered when the last one leaves. The lock keeps registration in step
                    // with the handler list.
                    if (_propertyChanged == null)
                    {
                        Application.Context.ContentResolver.RegisterContentObserver(Uri.Parse("content://settings/secure/mock_location"), true, _observer);
                    }

                    _propertyChanged += value;
                }
            }

            remove
            {
                lock (_lockObject)
                {
                    _propertyChanged -= value;
                    if (_propertyChanged == null)
                    {
                        Application.Context.ContentResolver.UnregisterContentObserver(_observer);
                    }
                }
            }
        }

        public void Dispose()
        {
            if (_observer != null)
            {
                lock (_lockObject)
                {
                    // The observer is registered only while there are subscribers, so it is
                    // unregistered only in that case.
                    if (_propertyChanged != null)
                    {
                        Application.Context.ContentResolver.UnregisterContentObserver(_observer);
                    }
                }
                _observer = null;
            }
        }

        private class SettingChangesObserver : ContentObserver
        {
            private MockLocationSettings _settings;
            public SettingChangesObserver(MockLocationSettings settings, Handler handler) : base(handler)
            {
                _settings = settings;
            }

            public override void OnChange(bool selfChange, Uri uri)
            {
                base.OnChange(selfChange, uri);
                Log.Instance(this).TraceFormat("Observed Settings Changed: " + uri?.ToString());
                if (!uri.LastPathSegment.Contains("mock_location"))
                {
                    return;
                }
                // The state is not re-read here; listeners are expected to read IsEnabled.
                _settings._propertyChanged?.Invoke(_settings, new PropertyChangedEventArgs("IsEnabled"));
            }
        }

        private static string _packageName = Application.Context.PackageName;
    }
}
