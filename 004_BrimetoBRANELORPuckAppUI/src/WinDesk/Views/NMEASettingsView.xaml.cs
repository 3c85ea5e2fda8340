using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MvvmCross.ViewModels;
using MvvmCross.Wpf.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using UIFramework.WinDesk.Menu;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    /// <summary>
    /// Interaction logic for NMEASettingsView.xaml
    /// </summary>
    [MvxViewFor(typeof(NMEASettingsViewModel))]
    public partial class NMEASettingsView : MvxWpfViewEx, IUtilityBarSupport, ISaveAndCancel, INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// The window frame host
        /// </summary>
        private IWindowFrameHost _windowFrameHost;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public NMEASettingsView()
        {
            // The list boxes and select and deselect buttons come from the XAML loaded here.
            InitializeComponent();
        }

        #endregion

        private NMEASettingsViewModel ViewModel => base.ViewModel as NMEASettingsViewModel;

        #region Overrides

        /// <summary>
        /// Subscription is tied to appear and disappear so the view model does not keep a hidden
        /// view alive through its event.
        /// </summary>
        protected override void OnViewWillAppear()
        {
            base.OnViewWillAppear();
            // Assumes the view model is bound by the time the view appears; a null view model
            // throws here.
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        protected override void OnViewWillDisappear()
        {
            // Removes the handler before the base call, mirroring the order used when it was
            // added.
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            base.OnViewWillDisappear();
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Only changes to the sentence list or the edit flag matter; every other property returns
        /// early without touching the host.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            switch (propertyName)
            {
                case "NMEAs":
                case "EditEnabled":
                    // Raised on this view, not the view model, so bindings to TrackEditing on the
                    // view re-read it.
                    NotifyPropertyChanged("TrackEditing");
                    break;
                default:
                    return;
            }
            // The host enters edit mode only when both save and cancel are enabled, the same rule
            // as IsEditing; this relies on LinkToHost having set the host first.
            if (ViewModel.SaveEnabled && ViewModel.CancelEnabled)
            {
                _windowFrameHost.Edit();
            }
        }

        /// <summary>
        /// Marks the wheel event handled and raises a new one on the list box's parent, so the
        /// wheel scrolls the surrounding content instead of the list.
        /// </summary>
        private void ListBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ListBox;
            if (scrollViewer == null)
            {
                return;
            }

            // The forwarded event is checked here so a copy that has already been handled is not
            // sent on again.
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) {RoutedEvent = MouseWheelEvent, Source = sender};
                (((scrollViewer).Parent) as UIElement).RaiseEvent(eventArg);
            }
        }

        #endregion


        #region IUtilityBarSupport

        /// <summary>
        /// Gets a value indicating whether this is editing save cancel view.
        /// </summary>
        /// <value>
        /// <c>true</c> if this is editing save cancel view; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditSaveCancelView => false;

        /// <summary>
        /// Gets a value indicating whether this instance is refresable view.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is refresable view; otherwise, <c>false</c>.
        /// </value>
        public bool IsRefresableView => false;

        /// <summary>
        /// Gets a value indicating whether this instance is top level view.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is top level view; otherwise, <c>false</c>.
        /// </value>
        public bool IsTopLevelView => true;

        /// <summary>
        /// Gets a value indicating whether this instance is tracking changes.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is tracking changes; otherwise, <c>false</c>.
        /// </value>
        public bool IsTrackingChanges => true;

        /// <summary>
        /// Gets the page heading.
        /// </summary>
        /// <value>
        /// The page heading.
        /// </value>
        public string PageHeading => ViewModel == null ? string.Empty : ViewModel.Title;

        #endregion

        #region ISaveAndCancel 

        /// <summary>
        /// The view model reverts before the host is told, so the host sees the restored state when
        /// leaving edit mode.
        /// </summary>
        void ISaveAndCancel.Cancel()
        {
            ViewModel.Cancel.Execute();
            _windowFrameHost.Cancel();
        }

        /// <summary>
        /// The view model saves before the host is told, in the same order as cancel.
        /// </summary>
        void ISaveAndCancel.Save()
        {
            ViewModel.Save.Execute();
            _windowFrameHost.Save();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is editing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is editing; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditing => ViewModel != null && (ViewModel.SaveEnabled && ViewModel.CancelEnabled);

        #endregion

        /// <summary>
        /// Always true, so the save and cancel buttons stay shown even while not editing.
        /// </summary>
        public bool ButtonsVisible => true;

        #region IUtilityBarSupport

        /// <summary>
        /// Gets a value indicating whether this instance is back supporting view.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is back supporting view; otherwise, <c>false</c>.
        /// </value>
        public bool IsBackSupportingView => false;

        /// <summary>
        /// Links to host.
        /// </summary>
        /// <param name="host">The host.</param>
        public void LinkToHost(IWindowFrameHost host)
        {
            // Stored for the edit, save and cancel calls; until this runs those calls fail on a
            // null host.
            _windowFrameHost = host;
        }

        /// <summary>
        /// Finishes this instance.
        /// </summary>
        public void Finish()
        {

        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {

        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// This view raises its own notifications, separate from the view model's, for properties
        /// such as TrackEditing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot cause a null call.
            var propertyChanged = PropertyChanged;
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
