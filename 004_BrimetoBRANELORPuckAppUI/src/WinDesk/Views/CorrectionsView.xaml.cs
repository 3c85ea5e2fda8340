/*
 * Code-behind for the corrections screen. It turns the view model's property changes into
 * scrolling, focus moves and calls on the linked window frame host. The host, set through
 * LinkToHost, is told to enter edit mode, cancel or save, or to update its button and back
 * visibility. The view's own PropertyChanged event re-announces view-model-derived properties such
 * as IsEditing and ButtonsVisible so their bindings recompute. It listens to the view model only
 * between OnViewWillAppear and OnViewWillDisappear.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using MvvmCross.ViewModels;
using Brimeto.LocationService;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using UIFramework;
using UIFramework.WinDesk;
using UIFramework.WinDesk.Menu;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    [MvxViewFor(typeof(CorrectionsViewModel))]
    public partial class CorrectionsView : MvxWpfViewEx, IUtilityBarSupport, ISaveAndCancel, IBackSupport, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until LinkToHost is called.
        /// </summary>
        IWindowFrameHost myFrameHost;
        
        public CorrectionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the bound view model is not a CorrectionsViewModel.
        /// </summary>
        CorrectionsViewModel ViewModel
        {
            get { return base.ViewModel as CorrectionsViewModel; }
        }

        protected override void OnViewWillAppear()
        {
            base.OnViewWillAppear();
            // Paired with the unsubscribe in OnViewWillDisappear, so repeated appear/disappear
            // cycles never attach the handler twice.
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        protected override void OnViewWillDisappear()
        {
            // Detach before the base teardown, mirroring the order in OnViewWillAppear.
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            base.OnViewWillDisappear();
        }

        /// <summary>
        /// Only a click on an already selected list item closes the NTRIP table; clicks on
        /// unselected items or on senders that are not ListBoxItems do nothing.
        /// </summary>
        protected void OnListItemClicked(object sender, RoutedEventArgs e)
        {
            var source = sender as ListBoxItem;
            if (source != null)
            {
                if (source.IsSelected)
                {
                    ViewModel.DismissNTRIPTable();
                }
            }
        }

        // This handles the INotifyPropertyChanged event from the ViewModel - displays when validation failures happen.            
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ("ViewHasErrors"):
                    // Only the first invalid field, in the order URL, port, NTRIP table, is
                    // scrolled into view. For example, with both URL and port invalid, only Url is
                    // brought into view.
                    if (ViewModel.ViewHasErrors)
                    {
                        if (ViewModel.IsUrlValid == false)
                        {
                            Url.BringIntoView();
                        }
                        else if (ViewModel.IsPortValid == false)
                        {
                            Port.BringIntoView();
                        }
                        else if (ViewModel.IsNTRIPTableValid == false)
                        {
                            NTRIP.BringIntoView();
                        }
                    }
                    break;
                case ("ShowSaveCancelButtons"):
                    // IsEditing mirrors ShowSaveCancelButtons, so its bindings are refreshed
                    // before the host mode is switched to follow IsEditingMode.
                    NotifyChanges("IsEditing");
                    if (myFrameHost != null && ViewModel != null)
                    {
                        if (ViewModel.IsEditingMode)
                        {
                            myFrameHost.Edit();
                        }
                        else
                        {
                            myFrameHost.Cancel();
                        }
                    }
                    break;
                case ("IsSourceConfigurable"):
                    NotifyChanges("ButtonsVisible");
                    // ButtonsVisible mirrors IsSourceConfigurable; the host then re-reads button
                    // visibility.
                    myFrameHost.UpdateButtonVisibility();
                    break;
                case ("ShowBackButton"):
                    myFrameHost.UpdateBackVisibility();
                    // While the NTRIP table is shown, the host leaves edit mode; otherwise edit
                    // mode is restored if the view model is still editing.
                    if (ViewModel.ShowNTRIPTable)
                    {
                        myFrameHost.Cancel();
                    }
                    else if (ViewModel.IsEditingMode)
                    {
                        myFrameHost.Edit();
                    }
                    NotifyChanges("IsBackVisibility");
                    break;
                case ("SelectedServerTable"):
                    if (ViewModel != null && ViewModel.SelectedServerTable != null)
                    {
                        // Scrolling first gives the selected item a chance to get a container;
                        // ContainerFromItem returns null for items whose container has not been
                        // generated.
                        NTRIPList.ScrollIntoView(ViewModel.SelectedServerTable);
                        ListBoxItem item = NTRIPList.ItemContainerGenerator.ContainerFromItem(ViewModel.SelectedServerTable) as ListBoxItem;
                        if (item != null)
                        {
                            // Focus is queued at Input priority rather than set immediately, so it
                            // runs after the dispatcher has handled pending work from the scroll.
                            item.Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(delegate { item.Focus(); }));
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        
        public bool IsEditSaveCancelView { get { return false; } } 
        public bool IsRefresableView { get { return false; } }
        public bool IsTopLevelView { get { return true; } }
        public bool IsTrackingChanges { get { return true; } }
        /// <summary>
        /// While the NTRIP table is open, the heading is the localized "NTRIP Sources" text instead
        /// of the view model's title.
        /// </summary>
        public string PageHeading
        {
            get
            {
                if (ViewModel == null)
                {
                    return string.Empty;
                }
                if (ViewModel.ShowNTRIPTable)
                {
                    return Catalog.GetString("NTRIP Sources");
                }
                return ViewModel.Title;
            }
        }
        /// <summary>
        /// The view model reverts first, then the host leaves edit mode.
        /// </summary>
        public void Cancel() 
        {
            ViewModel.CancelCommand.Execute();
            myFrameHost.Cancel();
        }
        /// <summary>
        /// The view model applies the changes first, then the host is told to save.
        /// </summary>
        public void Save()
        {
            ViewModel.ApplyCommand.Execute();
            myFrameHost.Save();
        }      
        /// <summary>
        /// Back only closes the NTRIP table; it does not navigate away from this view.
        /// </summary>
        public void Back()
        { 
            if (ViewModel != null)
            {
                ViewModel.DismissNTRIPTable();
            }
        }
        public bool IsEditing
        {
            get
            {
                if (ViewModel != null)
                {
                    return ViewModel.ShowSaveCancelButtons;
                }
                return false;
            }
        }
        public bool ButtonsVisible
        {
            get
            {
                if (ViewModel != null)
                {
                    return ViewModel.IsSourceConfigurable;
                }
                return false;
            }
        }
        public bool IsBackSupportingView { get { return true; } }
        public bool IsBackVisible
        {
            get
            {
                if (ViewModel != null)
                {
                    return ViewModel.ShowBackButton;
                }
                return false;
            }
        }        
        public void LinkToHost(IWindowFrameHost host)
        {
            myFrameHost = host;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyChanges(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        
        public void Finish()
        {
        }

        public void Start()
        {
        }

        /// <summary>
        /// Keeps the list box from consuming wheel scrolling. The original event is marked handled,
        /// and a fresh MouseWheel event with the same delta is raised on the list's parent, so an
        /// enclosing scroll area scrolls instead. A new args object is used because the original
        /// one is already handled.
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
    }
}
