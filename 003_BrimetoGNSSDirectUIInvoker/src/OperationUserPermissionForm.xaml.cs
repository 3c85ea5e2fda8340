/*
 * Shows a prompt asking the user to allow or deny a receiver operation that another application
 * requested, and answers by setting one of the request's two wait handles. The constructor hooks
 * window events and starts a one-shot timer. Yes_Click, No_Click, a border release, losing focus
 * and the timeout all end in Close(). The Closing handler then unhooks everything and disposes the
 * timer, and signals deny unless a button already answered. The accepting flag and the nulled
 * timer field carry state between these paths.
 */
namespace Brimeto.GNSSDirectUIInvoker
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Markup;
    using log4net;
    #pragma warning disable SA1600 // ElementsMustBeDocumented

    /// <summary>
    /// Interaction logic for OperationUserPermissionForm.xaml
    /// </summary>
    public partial class OperationUserPermissionForm : UIInvokerWindowBase, IComponentConnector
    {
        /// <summary>
        /// 30000 ms is 30 seconds before an unanswered prompt is denied.
        /// </summary>
        private const int CANCEL_TIME_MS = 30000;

        private OperationRequestInfo requestInfo;

        /// <summary>
        /// Its callback runs on a thread-pool thread, not the UI thread. Closing sets the field to
        /// null to mark the window as closed.
        /// </summary>
        private Timer _acceptTimer;
        public object WarningIcon => Application.Current.FindResource("BWWarningIcon");

        public string Prompt => Vernacular.Catalog.GetString("Do you wish to allow");

        public string PositiveButtonText => Vernacular.Catalog.GetString("Allow");

        public string NegativeButtonText => Vernacular.Catalog.GetString("Deny");

        public string BackButtonText => Vernacular.Catalog.GetString("Deny");

        public string Heading => Vernacular.Catalog.GetString("Receiver Operation Requested");

        /// <summary>
        /// For example, app "Survey", operation Reset and receiver "R1" give "Survey has requested
        /// permission to Reset your R1" when the text is untranslated.
        /// </summary>
        public string RequestMessage => Vernacular.Catalog.Format(Vernacular.Catalog.GetString("{0} has requested permission to {1} your {2}"), RequestingApplicationName, RequestedActionString, ReceiverName);

        /// <summary>
        /// Gets the name of the application that is requesting the operation.
        /// </summary>
        public string RequestingApplicationName => requestInfo.RequestingAppName;

        /// <summary>
        /// Gets the name of the receiver being operated on.
        /// </summary>
        public string ReceiverName => requestInfo.ReceiverName;

        private string _affectedApplicationsMessage;

        public string AffectedApplicationsMessage
        {
            get { return _affectedApplicationsMessage; }
            private set { _affectedApplicationsMessage = value; }
        }

        /// <summary>
        /// Stays true until Yes or No is clicked. While true, Closing treats the close as a denial.
        /// </summary>
        private bool accepting = true;

        private ReceiverOperationType ReceiverOperation => requestInfo.ReceiverOperation;

        private string RequestedActionString
        {
            get
            {
                var action = String.Empty;
                switch (ReceiverOperation)
                {
                    case ReceiverOperationType.InstallOption:
                        action = Vernacular.Catalog.GetString("Hotloaded Options File InstallOption");
                        break;
                    case ReceiverOperationType.PowerDown:
                        action = Vernacular.Catalog.GetString("Power Down");
                        break;
                    case ReceiverOperationType.Reset:
                        action = Vernacular.Catalog.GetString("Reset");
                        break;
                    case ReceiverOperationType.NMEAOnConnectedPort:
                        action = Vernacular.Catalog.GetString("Send required NMEA messages on connected port");
                        break;
                    case ReceiverOperationType.NMEA:
                        action = Vernacular.Catalog.GetString("Send required NMEA messages");
                        break;
                    // Operation types without a case leave the action empty, so the request
                    // message shows a blank action.
                    default:
                        break;
                }

                return action;
            }
        }

        /// <summary>
        /// The request is stored before InitializeComponent so the properties that read it are
        /// usable. A null request throws at the logging lines.
        /// </summary>
        public OperationUserPermissionForm(OperationRequestInfo requestInfo)
        {
            _log.Info("Entered OperationUserPermissionForm constructor");

            this.requestInfo = requestInfo;
            InitializeComponent();

            _log.Info("Invoker displaying a request to allow or deny permission to modify the receiver operation state:");

            _log.InfoFormat("Requesting Application: {0}", this.requestInfo.RequestingAppName);
            _log.InfoFormat("Receiver Name: {0}", this.requestInfo.ReceiverName);
            this.Title = this.requestInfo.RequestingAppName;
            // Every handler added here is removed again in AllProgramsCloseRequest_Closing.
            Deactivated += AllProgramsCloseRequest_Deactivated;
            Closing += AllProgramsCloseRequest_Closing;
            Border.MouseUp += OnBorderMouseUp;
            Border.TouchUp += OnBorderTouchUp;

            // Period Timeout.Infinite makes it fire once, CANCEL_TIME_MS after construction.
            _acceptTimer = new Timer(OnAcceptTimeout, null, CANCEL_TIME_MS, Timeout.Infinite);
        }
        
        /// <summary>
        /// Runs on every close path. After the handlers are unhooked, none of them can set a handle
        /// or call Close again.
        /// </summary>
        private void AllProgramsCloseRequest_Closing(object sender, CancelEventArgs e)
        {
            Border.MouseUp -= OnBorderMouseUp;
            Border.TouchUp -= OnBorderTouchUp;
            Deactivated -= AllProgramsCloseRequest_Deactivated;
            Closing -= AllProgramsCloseRequest_Closing;
            // A null field tells reject that the window is gone, so a timeout callback already
            // queued does nothing.
            _acceptTimer.Dispose();
            _acceptTimer = null;
            // Without a button answer the close counts as a denial, even when Deactivated or a
            // border handler already set DenyId.
            if (accepting)
            {
                requestInfo.DenyId.Set();
            }
        }

        private void AllProgramsCloseRequest_Deactivated(object sender, EventArgs e)
        {
            requestInfo.DenyId.Set();
            this.Close();
        }

        private void OnBorderTouchUp(object sender, TouchEventArgs e)
        {
            _log.DebugFormat("Border touch up");
            requestInfo.DenyId.Set();
            Close();
        }

        /// <summary>
        /// Releasing a touch or mouse button on Border denies and closes, the same as losing focus.
        /// </summary>
        private void OnBorderMouseUp(object sender, MouseButtonEventArgs e)
        {
            _log.DebugFormat("Border mouse up");
            requestInfo.DenyId.Set();
            Close();
        }

        /// <summary>
        /// Clearing accepting before Close keeps Closing from also setting DenyId, so only AllowId
        /// is signalled.
        /// </summary>
        private void Yes_Click(object sender, EventArgs e)
        {
            _log.DebugFormat("Accepting request");
            accepting = false;
            requestInfo.AllowId.Set();
            Close();
        }

        /// <summary>
        /// Clears accepting so that Closing does not set DenyId a second time. The timeout also
        /// ends here.
        /// </summary>
        private void No_Click(object sender, EventArgs e)
        {
            _log.DebugFormat("Rejecting request");
            accepting = false;
            requestInfo.DenyId.Set();
            Close();
        }

        private void OnAcceptTimeout(object state)
        {
            // Invoke runs reject on the window's UI thread and blocks this pool thread until it
            // finishes.
            Dispatcher.Invoke(reject);
        }

        private void reject()
        {
            // A timeout already queued when the window closed has nothing left to answer.
            if (_acceptTimer != null)
            {
                this.No_Click(null, null);
            }
        }


        /// <summary>
        /// Does nothing while Dialog is null. In natural-portrait mode on the primary monitor the
        /// height is used as is. Otherwise it is capped at MaxSize: with MaxSize 600, a height of
        /// 700 becomes 600 and 500 stays 500.
        /// </summary>
        protected override void SetDialogHeight(double height)
        {
            if (null != Dialog)
            {
                if (DisplayDetails.IsDeviceNaturallyPortrait && RunningOnPrimaryMonitor)
                {
                    _log.DebugFormat("DIALOG HEIGHT SET TO {0}", height);
                    this.Dialog.Height = height;
                }
                else if (MaxSize > height)
                {
                    _log.DebugFormat("DIALOG HEIGHT SET TO {0}", height);
                    this.Dialog.Height = height;
                }
                else
                {
                    _log.DebugFormat("DIALOG HEIGHT SET TO {0}", MaxSize);
                    this.Dialog.Height = MaxSize;
                }
            }
        }

        /// <summary>
        /// Same rule as SetDialogHeight, applied to the width against the same MaxSize cap.
        /// </summary>
        protected override void SetDialogWidth(double width)
        {
            if (null != Dialog)
            {
                if (DisplayDetails.IsDeviceNaturallyPortrait && RunningOnPrimaryMonitor)
                {
                    _log.DebugFormat("DIALOG WIDTH SET TO {0}", width);
                    this.Dialog.Width = width;
                }
                else if (MaxSize > width)
                {
                    _log.DebugFormat("DIALOG WIDTH SET TO {0}", width);
                    this.Dialog.Width = width;
                }
                else
                {
                    _log.DebugFormat("DIALOG WIDTH SET TO {0}", MaxSize);
                    this.Dialog.Width = MaxSize;
                }
            }
        }
    }
}
