/*
 * Code-behind for the NTRIP source table screen. On load it subscribes to the view model, looks up
 * the discoveryAnimation storyboard and asks the view model to refresh its tables. The storyboard
 * runs while RequestUnderway is true and stops when it turns false. Selection changes scroll to
 * the chosen entry and focus it. Back returns to configuration through the view model's command.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmCross.ViewModels;
using UIFramework.WinDesk.Menu;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    [MvxViewFor(typeof(NTRIPServerTableViewModel))]
    public partial class NTRIPServerTableView : MvxWpfViewEx, IUtilityBarSupport, IBackSupport
    {
        /// <summary>
        /// Set in OnViewLoaded; started and stopped by RotateOverlayImage.
        /// </summary>
        Storyboard rotateForeverAnimation;
        /// <summary>
        /// Tracks whether the storyboard was started, so repeated RequestUnderway notifications
        /// never call Begin or Stop twice in a row.
        /// </summary>
        bool animating;

        public NTRIPServerTableView()
        {
            InitializeComponent();
        }

        NTRIPServerTableViewModel ViewModel
        {
            get { return base.ViewModel as NTRIPServerTableViewModel; }
        }

        /// <summary>
        /// The subscription is made only when the view model has the expected type. The refresh
        /// cast, however, is unconditional.
        /// </summary>
        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
            }            
               
            // The storyboard is looked up before RefreshTables, so it is already set if the
            // refresh raises RequestUnderway.
            rotateForeverAnimation = (Storyboard)FindResource("discoveryAnimation");
            ((NTRIPServerTableViewModel)base.ViewModel).RefreshTables();
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ("RequestUnderway"):
                    RotateOverlayImage();
                    break;
                case ("SelectedServerTable"):
                    if (ViewModel != null && ViewModel.SelectedServerTable != null)
                    {
                        // Scroll first so the selected item can get a container; otherwise
                        // ContainerFromItem may return null and focus is skipped.
                        NTRIPList.ScrollIntoView(ViewModel.SelectedServerTable);
                        ListBoxItem item = NTRIPList.ItemContainerGenerator.ContainerFromItem(ViewModel.SelectedServerTable) as ListBoxItem;
                        if (item != null)
                        {
                            // Deferred to Input priority so focus is set after the dispatcher's
                            // pending work from the scroll.
                            item.Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(delegate { item.Focus(); }));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Syncs the storyboard with RequestUnderway: true starts it once, false stops it once. For
        /// example, true, true, false causes one Begin and one Stop.
        /// </summary>
        void RotateOverlayImage()
        {
            NTRIPServerTableViewModel vm = ViewModel;
            if (vm != null)
            {
                if (ViewModel.RequestUnderway)
                {
                    if (animating == false)
                    {
                        // Runs the storyboard call on the application's UI thread, whichever
                        // thread raised the property change.
                        Application.Current.Dispatcher.Invoke(delegate ()
                        {
                            rotateForeverAnimation.Begin();
                        });
                        animating = true;
                    }
                }
                else
                {
                    if (animating == true)
                    {
                        Application.Current.Dispatcher.Invoke(delegate ()
                        {
                            rotateForeverAnimation.Stop();
                        });
                        animating = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Marks the wheel event handled on the list and re-raises a fresh copy on the list's
        /// parent, so the surrounding container scrolls instead of the list.
        /// </summary>
        private void OnMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            ListBox listbox = sender as ListBox;
            if (listbox != null)
            {
                if (!e.Handled)
                {
                    e.Handled = true;
                    var eventArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                    {
                        RoutedEvent = UIElement.MouseWheelEvent,
                        Source = sender,
                    };
                    (((Control)sender).Parent as UIElement).RaiseEvent(eventArgs);
                }
            }
        }
        
        public bool IsEditSaveCancelView { get { return false; } }
        public bool IsRefresableView { get { return false; } }
        /// <summary>
        /// Not a top-level view, unlike the corrections screen, and it does not track changes.
        /// </summary>
        public bool IsTopLevelView { get { return false; } }
        public bool IsTrackingChanges { get { return false; } }
        public string PageHeading
        {
            get
            {
                if (ViewModel == null)
                {
                    return string.Empty;
                }
                return ViewModel.Title;
            }
        }
        public bool IsBackSupportingView { get { return true; } }
        /// <summary>
        /// The back button is always shown here, unlike the corrections view, which follows
        /// ShowBackButton.
        /// </summary>
        public bool IsBackVisible { get { return true; } }
        public void Back()
        {
            if (ViewModel == null)
            {
                return;
            }
            // Navigation back to configuration is left to the view model's command.
            ViewModel.GoBackToConfigCmd.Execute();
        }
        /// <summary>
        /// The host is not stored; this view makes no calls on it.
        /// </summary>
        public void LinkToHost(IWindowFrameHost host)
        { }

        public void Finish()
        {
        }

        public void Start()
        {
        }
    }
}
