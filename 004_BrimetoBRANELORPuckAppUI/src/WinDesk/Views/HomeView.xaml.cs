/*
 * Shows a connection-busy indicator on the home screen and passes two button clicks to the
 * HomeViewModel. Once the view loads, it listens for LastStatus changes and checks the current
 * value right away. The Connecting and Initializing statuses start a looping animation; every
 * other status hides and stops it. The busyActive flag keeps the animation from restarting on
 * repeated busy updates. The utility bar members report fixed flags and take the heading from the
 * view model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MvvmCross.ViewModels;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.PacificBay.Connections;
using UIFramework.WinDesk.Menu;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    [MvxViewFor(typeof(HomeViewModel))]
    public partial class HomeView : MvxWpfViewEx, IUtilityBarSupport
    {
        /// <summary>
        /// Looked up once by resource key; it is started and stopped with this view as its
        /// containing object.
        /// </summary>
        Storyboard gpsSignalBusy;
        /// <summary>
        /// True only between StartBusy and StopBusy, so the storyboard is neither restarted nor
        /// stopped when it is not running.
        /// </summary>
        bool busyActive = false;

        public HomeView()
        {
            InitializeComponent();
            gpsSignalBusy = (Storyboard)this.TryFindResource("GPSSignalBusy");
            
        }
        private HomeViewModel HomeVM
        {
            get { return ViewModel as HomeViewModel; }
        }
        protected override void OnViewLoaded()
        {
            this.HomeVM.PropertyChanged += pVM_PropertyChanged;
            // Runs the handler once by hand, so a status that was set before subscribing still
            // shows.
            pVM_PropertyChanged(this, new PropertyChangedEventArgs("LastStatus"));
        }
        private void pVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LastStatus")
            {
                // Both Connecting and Initializing (the workflow connecting) count as busy; any
                // other state hides and stops the indicator.
                StartBusySignal((WorkflowStatus.Connecting == HomeVM.LastStatus || WorkflowStatus.Initializing == HomeVM.LastStatus) ? true : false);
            }
        }
        private void StartBusySignal(bool state)
        {
            var on = state;
            if (on)
            {
                // For example, Connecting followed by Initializing reaches this check twice; the
                // second time busyActive is true, so the animation keeps running without a
                // restart.
                if (!busyActive)
                {
                    StartBusy();
                }
            }
            else
            {
                StopBusy();
            }
        }
        private void StartBusy()
        {
            ConnectingStatusImage.Visibility = Visibility.Visible;
            // Passing true makes the storyboard controllable, which the later Stop(this) call
            // requires.
            gpsSignalBusy.Begin(this, true);
            busyActive = true;
        }
        private void StopBusy()
        {
            ConnectingStatusImage.Visibility = Visibility.Collapsed;
            if (busyActive)
            {
                gpsSignalBusy.Stop(this);
            }
            busyActive = false;
        }
        private void DetailedStatus_Click(object sender, RoutedEventArgs e)
        {
            // Marks the click handled so the routed event goes no further up the tree.
            e.Handled = true;
            HomeVM.ShowDetailedStatus();
        }
        private void RealtimeConfig_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            HomeVM.ShowRealtimeConfig();
        }
        #region UtilityBar Implementation

        public bool IsEditSaveCancelView { get { return false; } }
        public bool IsRefresableView { get { return false; } }
        public bool IsTopLevelView { get { return true; } }
        public bool IsTrackingChanges { get { return false; } }
        /// <summary>
        /// Returns empty until a HomeViewModel is attached.
        /// </summary>
        public string PageHeading { get { return HomeVM == null ? string.Empty : HomeVM.Title; } }

        public void LinkToHost(IWindowFrameHost host)
        {
        }

        public void Finish()
        {
        }

        public void Start()
        {
        }
        public bool IsBackSupportingView => false;
        #endregion
    }
}
