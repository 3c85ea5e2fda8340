using System;
using System.Management;
using System.Security.Principal;
using Microsoft.Win32;
using Brimeto.Logging;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Utilities
{

    /// <summary>
    /// Event based Tablet Mode detector
    /// </summary>
    public partial class TabletDetector
    {
        #region Public Events
        /// <summary>
        /// Fired when the tablet turns on
        /// </summary>
        public event Action TabletModeOn;

        /// <summary>
        /// Fired when the tablet turns off
        /// </summary>
        public event Action TabletModeOff;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the instance of TabletDetector
        /// </summary>
        public TabletDetector()
        {
            // Edition support is read first so that the registry checks below start from it; the
            // later check may overwrite it.
            CheckSupportsTabletModeFromRegistry();
            CheckCurrentUser();
            // The current user must be captured before this and the next call, because both skip
            // all work when no SID is held.
            CheckIsTabletModeOnFromRegistry();
            // This can clear SupportsTabletMode when the per-user key is missing, after
            // IsTabletModeOn was already read, so IsTabletModeOn then reports false regardless of
            // the stored value.
            CheckTabletModeStateFromRegistry();
        }
        #endregion

        #region Destructors
        /// <summary>
        /// Finalizes an instance of the <see cref="T:System.Object" /> class.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        ~TabletDetector()
        {
            // The watcher is only created when the per-user key exists, so it can be null here.
            if (TabletModeWatcher != null)
            {
                TabletModeWatcher.EventArrived -= Registry_EventArrived;
                TabletModeWatcher.Stop();
            }

            TabletModeWatcher = null;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Whether or not windows reports that this device supports tablet mode
        /// </summary>
        public bool SupportsTabletMode
        {
            get { return _supportsTabletMode; }
            private set { _supportsTabletMode = value; }
        }

        /// <summary>
        /// Gets or sets whether tablet mode is on or off
        /// </summary>
        public bool IsTabletModeOn
        {
            get
            {
                // Reports off whenever support is false, even if a stale true is held in the
                // field.
                if (SupportsTabletMode)
                    return _isTabletModeOn;

                return false;
            }

            set
            {
                _isTabletModeOn = value;
            }
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Keeps a copy of the current user, as we cannot guarantee that when we send events from
        /// a background thread, <see cref="WindowsIdentity.GetCurrent()"/> will be correct.
        /// </summary>
        void CheckCurrentUser()
        {
            // The identity is captured on the constructing thread and reused for later watcher
            // callbacks on a background thread.
            var wi = WindowsIdentity.GetCurrent();
            _windowsIdentity = wi;
            if (wi != null && wi.User != null)
            {
                Log.Instance(this).DebugFormat("clsTabletDetector.CheckCurrentUser: SID is {0}", _windowsIdentity.User.Value);
                return;
            }

            Log.Instance(this).Debug("clsTabletDetector.CheckCurrentUser: Could not get user SID for event watcher");
        }

        /// <summary>
        /// Checks the Windows registry to see if this device supports tablet mode
        /// </summary>
        void CheckSupportsTabletModeFromRegistry()
        {
            // An empty string is returned on any read failure, so support is then false rather
            // than an exception leaving the constructor.
            SupportsTabletMode = ReadEditionIDFromRegistry().Contains(TABLET_PC_EDITION_ID);
            Log.Instance(this).DebugFormat("clsTabletDetector.CheckSupportsTabletModeFromRegistry: SupportsTabletMode == {0}", SupportsTabletMode);
        }

        string ReadEditionIDFromRegistry()
        {
            try
            {
                string keyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                var key = Registry.LocalMachine.OpenSubKey(keyName);
                // A missing EditionID yields null and ToString throws, which the catch below turns
                // into an empty string.
                var editionID = key.GetValue("EditionID");
                return editionID.ToString();
            }
            catch (Exception ex)
            {
                Log.Instance(this).Debug("TabletDetector : Failed to read the registry");
                Log.Instance(this).Error(ex.Message, ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Starts watching the Tablet Mode registry value.
        /// </summary>
        /// <remarks>
        /// <para>Sets <see cref="SupportsTabletMode"/> depending on whether the Tablet Mode registry key exists</para>
        /// <para>Sets <see cref="TabletModeWatcher"/> if Tablet Mode was found to be supported</para>
        /// </remarks>
        void CheckTabletModeStateFromRegistry()
        {
            ILogger log = Log.Instance(this);

            log.Debug("TabletDetector : CheckTabletModeStateFromRegistry :");

            // With no SID nothing is watched and SupportsTabletMode keeps the value set from the
            // edition check.
            if (_windowsIdentity != null && _windowsIdentity.User != null)
            {
                string mode = string.Format(RegistryUserKeyFormat, _windowsIdentity.User.Value, ValueName);

                // Support is assumed until the key is proven absent; the key is opened only to
                // test that it exists.
                bool tabletMode = true;
                using (var key = Registry.Users.OpenSubKey(mode))
                {
                    if (key == null)
                    {
                        Log.Instance(this).Debug("clsTabletDetector.CheckTabletModeFromRegistry: Registry key is null");
                        Log.Instance(this).DebugFormat("clsTabletDetector.CheckTabletModeFromRegistry: Key Name was {0}", mode);
                        tabletMode = false;
                    }
                }
                SupportsTabletMode = tabletMode;
                // A missing key leaves no watcher, so no TabletModeOn or TabletModeOff event is
                // ever raised.
                if (!SupportsTabletMode) // Only watch the tablet mode value if the registry key exists
                    return;

                var query = new EventQuery(string.Format(TabletModeEventFormat, mode));
                TabletModeWatcher = new ManagementEventWatcher(query);
                TabletModeWatcher.EventArrived += Registry_EventArrived;
                // A failed Start is only logged; the watcher stays assigned and subscribed, so the
                // finalizer still stops it.
                try
                {
                    TabletModeWatcher.Start();
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                }
            }
            log.Debug("TabletDetector : CheckTabletModeStateFromRegistry : completed");
        }

        /// <summary>
        /// Runs on a WMI thread, not the UI thread, so handlers of the two events must marshal any
        /// UI work themselves.
        /// </summary>
        void Registry_EventArrived(object sender, EventArrivedEventArgs e)
        {
            UpdateTabletMode();
        }

        void UpdateTabletMode()
        {
            try
            {
                // The value is read fresh on every change notification instead of trusting the
                // event payload.
                CheckIsTabletModeOnFromRegistry();

                // Exactly one of the two events fires per notification, even when the mode did not
                // actually change.
                if (IsTabletModeOn)
                {
                    if (TabletModeOn != null)
                        TabletModeOn();
                }
                else if (TabletModeOff != null)
                    TabletModeOff();
            }
            catch (Exception ex)
            {
                Log.Instance(this).Error(ex.Message, ex);
            }
        }

        void CheckIsTabletModeOnFromRegistry()
        {
            try
            {
                if (!SupportsTabletMode)
                    return;

                if (_windowsIdentity != null && _windowsIdentity.User != null)
                {
                    // A missing value defaults to 0, which counts as off; only exactly 1 counts as
                    // on.
                    int mode = (int)Registry.GetValue(KeyRootKey + "\\" + string.Format(RegistryUserKeyFormat, _windowsIdentity.User.Value, ValueName), ValueName, 0);
                    IsTabletModeOn = mode == 1;

                    Log.Instance(this).DebugFormat("TabletDetector.CheckIsTabletModeOnFromRegistry: mode is: {0}", IsTabletModeOn);
                }
                else
                {
                    Log.Instance(this).Debug("TabletDetector.CheckIsTabletModeOnFromRegistry: Could not get user SID for registry check");
                    IsTabletModeOn = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                // A read failure, including a non-integer stored value failing the cast, leaves
                // the mode off.
                IsTabletModeOn = false; // default to off
                Log.Instance(this).Debug("TabletDetector.CheckIsTabletModeOnFromRegistry: Failed to read tablet mode from registry");
                Log.Instance(this).Error(ex.Message, ex);
            }
        }
        #endregion

        #region Private Fields
        bool _isTabletModeOn;
        bool _supportsTabletMode;
        ManagementEventWatcher TabletModeWatcher;
        WindowsIdentity _windowsIdentity;
        const string SubKeyName = "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\ImmersiveShell";
        const string KeyRootKey = "HKEY_USERS";
        #endregion
    }
}
