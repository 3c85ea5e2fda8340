namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using MvvmCross.ViewModels;
    using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
    using Brimeto.PacificBay.Connections.Core;
    using UIFramework.WinDesk.Menu;
    using UIFramework.WinDesk.UserControls;

    [MvxViewFor(typeof(PositionSourceViewModel))]
    public class PositionSourceView : MvxWpfViewEx, IUtilityBarSupport, IComponentConnector
    {
        private Storyboard refreshStoryboard;
        private bool isAnimationPlaying = false;

        internal Grid RootGrid;
        internal TextBlock NoRecentConnectionsText;
        internal ListBox RecentConnectionList;
        internal FrameworkComboBox SourceTypeCombo;
        internal RotateTransform DiscoveryRenderTransform;
        internal ListBox AvailableDeviceList;
        internal Rectangle HiddenControlOne;

        private bool _contentLoaded;

        public PositionSourceView()
        {
            this.InitializeComponent();
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            if (this.View != null)
            {
                ((MvxNotifyPropertyChanged)View).PropertyChanged += this.ViewModel_PropertyChanged;
            }

            this.refreshStoryboard = (Storyboard)FindResource("RotationAnimation");
            this.ManageRefreshTransition();
        }

        private PositionSourceViewModel View
        {
            get
            {
                return this.ViewModel as PositionSourceViewModel;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDiscovering":
                    this.ManageRefreshTransition();
                    break;
            }
        }

        private void ManageRefreshTransition()
        {
            PositionSourceViewModel vm = this.View;

            if (vm == null)
            {
                return;
            }

            bool isDiscovering = vm.IsDiscovering;

            //already animating, no need to profess start or stop command
            if (this.isAnimationPlaying && isDiscovering)
            {
                return;
            }

            if (!isDiscovering && isAnimationPlaying)
            {
                Application.Current.Dispatcher.Invoke(new Action(this.InvokeStop));
                isAnimationPlaying = false;
            }
            else if (isDiscovering && !isAnimationPlaying)
            {
                Application.Current.Dispatcher.Invoke(new Action(this.InvokeStart));
                isAnimationPlaying = true;
            }
        }

        public void GoBackToPreviousScreen()
        {
            this.View.GoToPreviousScreen();
        }

        #region UI EventHandlers

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }

            if (e.Handled == false)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent,
                    Source = sender,
                };

                Control control = (Control)sender;
                UIElement parent = (UIElement)control.Parent;

                parent.RaiseEvent(eventArg);
            }
        }

        private void LinkClicked(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            var connectionInfo = ((FrameworkElement)mouseButtonEventArgs.OriginalSource).DataContext as ConnectionInfo;
            if (connectionInfo != null)
            {
                // tell viewmodel to select type and source and make the connection
                View.SelectedConnectionType = connectionInfo.ConnectionType;
                View.SelectedPositionSource = connectionInfo;
                View.ConnectToSelectedPositionSource();
            }
        }
        #endregion UI EventHandlers

        public bool IsEditSaveCancelView
        {
            get { return false; }
        }

        public bool IsRefresableView
        {
            get { return false; }
        }

        public bool IsTopLevelView
        {
            get { return true; }
        }

        public bool IsTrackingChanges
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the Page Heading for the view
        /// </summary>
        /// <remarks>This is required as part of the IUtilityBarSupport in this view for the page heading to be present in the title bar</remarks>
        public string PageHeading
        {
            get 
            {
                // check the view model to ensure it is initialized
                if (null == this.View)
                {
                    return string.Empty;
                }

                return this.View.Title;
            }
        }

        public bool IsBackSupportingView
        {
          get { return false; }
        }

        public void LinkToHost(UIFramework.WinDesk.Menu.IWindowFrameHost host)
        { 
        }

        public void Finish()
        {
        }

        public void Start()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }

            this._contentLoaded = true;

            Application.LoadComponent(this, new Uri("/GNSSStatus;component/Views/PositionSourceView.xaml", UriKind.Relative));
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.RootGrid = (Grid)target;
                    return;
                case 2:
                    ((ScrollViewer)target).ManipulationBoundaryFeedback += this.OnManipulationBoundaryFeedback;
                    return;
                case 3:
                    this.NoRecentConnectionsText = (TextBlock)target;
                    return;
                case 4:
                    this.RecentConnectionList = (ListBox)target;
                    this.RecentConnectionList.PreviewMouseWheel += this.OnMouseWheel;
                    return;
                case 5:
                    this.SourceTypeCombo = (FrameworkComboBox)target;
                    this.SourceTypeCombo.PreviewMouseWheel += this.OnMouseWheel;
                    return;
                case 6:
                    this.DiscoveryRenderTransform = (RotateTransform)target;
                    return;
                case 7:
                    this.AvailableDeviceList = (ListBox)target;
                    this.AvailableDeviceList.PreviewMouseWheel += this.OnMouseWheel;
                    this.AvailableDeviceList.MouseDoubleClick += this.LinkClicked;
                    return;
                case 8:
                    this.HiddenControlOne = (Rectangle)target;
                    return;
            }

            this._contentLoaded = true;
        }

        private void InvokeStart()
        {
            this.refreshStoryboard.Begin();
        }

        private void InvokeStop()
        {
            this.refreshStoryboard.Stop();
        }
    }
}
