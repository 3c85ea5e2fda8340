/*
 * Asks the user to allow or deny the configuration request held in a ConfigurationRequestInfo, and
 * answers by setting its AllowId or its DenyId signal. The display text comes from localized
 * catalog lookups, with the requesting app and receiver names formatted into the message. Every
 * way of leaving other than Allow ends with DenyId set: the Deny button, a click or touch on the
 * border, losing focus, the 30-second timer, or any other close. Dialog sizing comes from the base
 * window's hooks and is clamped to MaxSize except on a naturally portrait primary display.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using log4net;

namespace Brimeto.GNSSDirectUIInvoker
{
    public partial class ConfigurationUserPermissionForm : UIInvokerWindowBase
    {
        private ConfigurationRequestInfo _configRequestInfo;

        /// <summary>
        /// This is a one-shot timer. It starts in the constructor and is disposed in OnFormClosing
        /// to cancel the pending callback.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Only the button handlers clear this flag. While it is still true, OnFormClosing signals
        /// DenyId, so a close with no explicit answer still counts as a denial.
        /// </summary>
        private bool denied = true;

        public object WarningIcon => System.Windows.Application.Current.FindResource("warnIcon");

        public string Prompt => Vernacular.Catalog.GetString("UHhyHN2Jh+fGxtlkUqMLtw==");

        public string PositiveButtonText => Vernacular.Catalog.GetString("T7P76KzxLDOchLCXOw7y3Q==");

        public string NegativeButtonText => Vernacular.Catalog.GetString("4qUdnL2/qCVtMqydT5gJ3A==");

        public string BackButtonText => Vernacular.Catalog.GetString("4qUdnL2/qCVtMqydT5gJ3A==");

        public string Heading => Vernacular.Catalog.GetString("ADD43weyWJZxpKdb+KpiQg==");

        public string RequestMessage => Vernacular.Catalog.Format(Vernacular.Catalog.GetString("7jh2Su3oc/5kJ/4v+j9C3RPkU/9I5maohfqaztQsV7w="), RequestingApplicationName, ReceiverName);

        public string RequestingApplicationName => _configRequestInfo.RequestingAppName;

        public string ReceiverName => _configRequestInfo.ReceiverName;

        public string AffectedApplicationsPrompt => Vernacular.Catalog.GetString("ynodapbQGqWLj2ARU8XA0cLUeEzyA+CUMxOTXigS2mlnYpV7AvlJ142jGn0UsS6i");

        public string AffectedApplicationsMessage
        {
            get
            {
                // With no affected applications the result is empty. Otherwise each name goes on
                // its own line, e.g. two apps A and B give "A\r\nB".
                if (!_configRequestInfo.AffectedApplications.Any())
                {
                    return string.Empty;
                }
                return string.Join("\r\n", _configRequestInfo.AffectedApplications.ToArray());
            }
        }

        public ConfigurationUserPermissionForm(ConfigurationRequestInfo requestInfo)
        {
            _log.Debug("=>InitializeComponent()");
            _configRequestInfo = requestInfo;
            InitializeComponent();
            _log.Debug("<=InitializeComponent()");
            _log.DebugFormat("requestInfo.RequestingAppName= {0}", _configRequestInfo.RequestingAppName);
            _log.DebugFormat("requestInfo.AffectedApplications=\r\n{0}", "\r\n" + string.Join("\r\n", _configRequestInfo.AffectedApplications.ToArray()));
            _log.DebugFormat("requestInfo.ReceiverName= {0}", _configRequestInfo.ReceiverName);
            base.Title = _configRequestInfo.RequestingAppName;
            // Losing focus and a tap on the border both count as dismissal. OnFormClosing detaches
            // each of these handlers again.
            base.Deactivated += OnFormDeactivated;
            base.Closing += OnFormClosing;
            Border.MouseUp += OnBorderMouseUp;
            Border.TouchUp += OnBorderTouchUp;
            // The timer fires once after 30000 ms, because a period of -1 turns off repeats. The
            // callback runs on a thread-pool thread.
            _timer = new Timer(OnTimerElapsed, null, 30000, -1);
        }

        /// <summary>
        /// Unhooks the constructor's handlers and stops the timer. It then signals DenyId only if
        /// no button gave an answer.
        /// </summary>
        private void OnFormClosing(object sender, CancelEventArgs e)
        {
            Border.MouseUp -= OnBorderMouseUp;
            Border.TouchUp -= OnBorderTouchUp;
            base.Deactivated -= OnFormDeactivated;
            base.Closing -= OnFormClosing;
            _timer.Dispose();
            if (denied)
            {
                _configRequestInfo.DenyId.Set();
            }
        }

        /// <summary>
        /// Switching to another window counts as a denial.
        /// </summary>
        private void OnFormDeactivated(object sender, EventArgs e)
        {
            _configRequestInfo.DenyId.Set();
            Close();
        }

        private void OnBorderMouseUp(object sender, MouseButtonEventArgs e)
        {
            _log.DebugFormat("ConfigurationUserPermissionForm.OnMouseUpDuringVolumeDetermination()", Array.Empty<object>());
            _configRequestInfo.DenyId.Set();
            Close();
        }

        private void OnBorderTouchUp(object sender, TouchEventArgs e)
        {
            _log.DebugFormat("ConfigurationUserPermissionForm.OnTouchUpDuringVolumeDetermination()", Array.Empty<object>());
            _configRequestInfo.DenyId.Set();
            Close();
        }

        private void OnAllowButtonClicked(object sender, EventArgs e)
        {
            _log.DebugFormat("ConfigurationUserPermissionForm.OnAllowButtonClicked()", Array.Empty<object>());
            // Cleared before Close so that the closing handler does not also set DenyId after
            // AllowId.
            denied = false;
            _configRequestInfo.AllowId.Set();
            Close();
        }

        private void OnDenyButtonClicked(object sender, EventArgs e)
        {
            _log.DebugFormat("ConfigurationUserPermissionForm.OnDenyButtonClicked()", Array.Empty<object>());
            // Cleared because DenyId is set here directly, so the closing handler skips its own
            // Set.
            denied = false;
            _configRequestInfo.DenyId.Set();
            Close();
        }

        private void OnTimerElapsed(object state)
        {
            // The callback is off the UI thread, so the denial is dispatched to the window's
            // thread, where Close and the handlers must run.
            Dispatcher.Invoke(DispatchOnDenyButtonClicked);
        }

        /// <summary>
        /// Clamps the requested height to MaxSize unless the device is naturally portrait and the
        /// window is on the primary monitor. Example: on a 1920x1080 work area MaxSize is 640, so a
        /// request of 1080 becomes 640 while 540 is kept.
        /// </summary>
        protected override void SetDialogHeight(double height)
        {
            if (Dialog == null)
            {
                return;
            }
            if (!DisplayDetails.IsDeviceNaturallyPortrait || !RunningOnPrimaryMonitor)
            {
                if (base.MaxSize <= height)
                {
                    _log.DebugFormat("using max size of: {0} for dialog height", base.MaxSize);
                    Dialog.Height = base.MaxSize;
                }
                else
                {
                    _log.DebugFormat("using specified dialog height: {0}", height);
                    Dialog.Height = height;
                }
            }
            else
            {
                _log.DebugFormat("using specified dialog height: {0}", height);
                Dialog.Height = height;
            }
        }

        /// <summary>
        /// Applies the same rule as SetDialogHeight, to the width.
        /// </summary>
        protected override void SetDialogWidth(double width)
        {
            if (Dialog == null)
            {
                return;
            }
            if (!DisplayDetails.IsDeviceNaturallyPortrait || !RunningOnPrimaryMonitor)
            {
                if (base.MaxSize <= width)
                {
                    _log.DebugFormat("using max size of: {0} for dialog width", base.MaxSize);
                    Dialog.Width = base.MaxSize;
                }
                else
                {
                    _log.DebugFormat("using specified dialog width: {0}", width);
                    Dialog.Width = width;
                }
            }
            else
            {
                _log.DebugFormat("using specified dialog width: {0}", width);
                Dialog.Width = width;
            }
        }

        /// <summary>
        /// A parameterless wrapper, so the timer can pass a plain delegate to Dispatcher.Invoke.
        /// The handler ignores its null sender and args.
        /// </summary>
        private void DispatchOnDenyButtonClicked()
        {
            OnDenyButtonClicked(null, null);
        }
    }
}
