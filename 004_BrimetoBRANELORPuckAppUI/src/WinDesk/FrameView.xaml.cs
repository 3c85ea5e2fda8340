/*
 * Hosts the application's main frame window and acts as its own data context. When the window
 * source is initialized, it builds a FrameViewModel from the MvvmCross IoC container and turns the
 * view model's menu items into utility bar entries, with an Exit entry added at the end. It
 * rebuilds those entries each time the view model reports a CurrentViewModel change. The current
 * view is linked back to this window through CurrentView, and that view calls methods such as
 * Edit, Refresh and UpdateBackVisibility to make the window re-raise the derived binding
 * properties. Closing is cancelled and the window is hidden unless Exiting has been set, which
 * ShutDownApplication does before shutting the application down.
 */
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Messages;
using Brimeto.BRANELOR.PuckApp.UI.Common.Navigation;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Alerts;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters;
using UIFramework.WinDesk.Menu;
using UIFramework.WinDesk.UserControls;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk
{
    public partial class FrameView : ResizingWindowBase, IWindowFrameHost
    {
        /// <summary>
        /// Stays null until OnSourceInitialized runs, so handlers that can fire earlier, such as
        /// SizeChanged and GetMenuItem, check it before use.
        /// </summary>
        private FrameViewModel _model;

        public FrameViewModel Model
        {
            get
            {
                return _model;
            }
            private set
            {
                _model = value;
            }
        }

        public FrameView()
        {
            InitializeComponent();

            // XAML bindings resolve against this window's own properties, such as CurrentView,
            // FrameworkMenuItems and IsAppLandscape.
            DataContext = this;
            // This is subscribed before Model exists, so resize events during startup only raise
            // IsAppLandscape until the view model is created.
            this.SizeChanged += GISFrmMain_SizeChanged;
        }

        // Determine if you are implementing the requirement that the frame remains
        // the same proportion during resizing.
        public override bool MaintainAspectRatio
        {
            get { return false; }
        }

        /// <summary>
        /// The window enforces no fixed aspect ratio, and 480 by 225 is the smallest width and
        /// height it reports to its base class.
        /// </summary>
        public override double MinimumWindowWidth
        {
            get { return 480; }
        }

        public override double MinimumWindowHeight
        {
            get { return 225; }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Get our ViewModel from the IoC.
            Model = Mvx.IocConstruct<FrameViewModel>();
            // This needs at least one menu item to be present, because indexing an empty list
            // throws. The first item's label becomes the initial page heading.
            Model.PageHeading = Model.MenuItems[0].Label;
            // Seeds the orientation, since size changes before this point found Model null and
            // could not update it.
            Model.IsAppLandscape = IsAppLandscape;

            // The subscription comes before the tabs are first built, so later navigation rebuilds
            // the utility bar through Model_PropertyChanged.
            Model.PropertyChanged += Model_PropertyChanged;

            // Setup our tab items and the start of our navigation logic.
            InitializeTabs();
            
            // Bring this window to the top of the desktop.
            Activate();

            // Check the port list once the alert service has been loaded.
            WindowFrame.AlertServiceLoaded += WindowFrame_AlertServiceLoaded;
        }

        private void WindowFrame_AlertServiceLoaded()
        {
            CheckPortList();
        }

        private void CheckPortList()
        {
            // The service is resolved from the TinyIoC container rather than from MvvmCross. Only
            // the concrete AlertService type is reset, and any other IAlertService implementation
            // is skipped.
            IAlertService alrtsvc = (IAlertService)TinyIoC.TinyIoCContainer.Current.Resolve<IAlertService>();
            Alerts.AlertService myalertsvc = alrtsvc as Alerts.AlertService;
            if (myalertsvc != null)
            {
                // Call the reset code for the alert service. 
                myalertsvc.Reset();
            }
        }

        /// <summary>
        /// Compares the exact runtime type of the view model with each item's MenuType and returns
        /// the first match. A subclass of a menu type does not match, and the result is null when
        /// Model is unset or nothing matches.
        /// </summary>
        public IPuckMenuItem GetMenuItem(IMvxViewModel viewModel)
        {
            if (Model != null)
            {
                foreach (IPuckMenuItem menuItem in Model.MenuItems)
                {
                    if (viewModel.GetType() == menuItem.MenuType)
                    {
                        return menuItem;
                    }
                }
            }

            return null;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // only minimize to the notify tray if we are not exiting the app.
            if (!Exiting)
            {
                // Unless the application is exiting, the close is cancelled and the window is
                // minimized and hidden instead. It stops listening to the view model, so
                // navigation no longer rebuilds the tabs after this point.
                e.Cancel = true;

                Model.PropertyChanged -= Model_PropertyChanged;

                WindowState = WindowState.Minimized;
                base.OnClosing(e);

                Hide();
            }
            else
            {
                base.OnClosing(e);

                Model.PropertyChanged -= Model_PropertyChanged;
            }

            // After the hide path the window is minimized, so it drops out of the taskbar.
            ShowInTaskbar = WindowState != WindowState.Minimized;
        }
        
        /// <summary>
        /// This method sets it up so that any mouse wheel activities that occurred while the user's cursor is hovering over the ListBox
        /// now gets routed to the ScrollViewer parent.  This allows the ListBox and ScollViewer to work together, fixing the known defect
        /// where a user would get stuck inside the ListBox unable to scroll up or down to see other objects.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var myListBox = sender as ListBox;
            if (myListBox != null && !e.Handled)
            {
                // Marking the original event handled stops the ListBox's inner ScrollViewer from
                // consuming the wheel movement.
                e.Handled = true;

                // A fresh event is needed because the original has already been handled. Raising
                // it as a bubbling MouseWheelEvent on the parent lets an enclosing ScrollViewer
                // scroll. The ListBox's logical parent must be a UIElement for this to work.
                var mouseEvent = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                mouseEvent.RoutedEvent = MouseWheelEvent;
                mouseEvent.Source = sender;

                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(mouseEvent);
            }
        }

        #region Navigation Logic
        
        // Takes the view models defined and creates objects that allow you to bind to the tabs
        // at the bottom of this view.  We also hook into the PropertyChanged of the app view.
        // This allows us to change the tab when the ViewModel changes.
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string name = e.PropertyName;

            // Property names other than CurrentViewModel are ignored.
            if (name == "CurrentViewModel")
            {
                InitializeTabs();
            }
        }

        private void GISFrmMain_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Model != null)
            {
                Model.IsAppLandscape = IsAppLandscape;
            }

            // IsAppLandscape is computed and has no setter, so bindings only re-read it when this
            // notification is raised.
            RaisePropertyChanged("IsAppLandscape");
        }

        public bool IsAppLandscape
        {
            get
            {
                // A maximized window only has to be wider than it is tall. Otherwise the width
                // must exceed 1.4 times the height. For example, a normal 1000x700 window is
                // landscape because 1000 > 980, while 900x700 is not, even though it would count
                // as landscape when maximized.
                if (WindowState == WindowState.Maximized)
                {
                    return ActualWidth > ActualHeight;
                }
                else
                {
                    return ActualWidth > (ActualHeight * 1.4);
                }
            }
        }

        public void ShutDownApplication()
        {
            var log = Log.Instance(this);
            log.Info("Shutting down the Negotiator");
            // Exiting is set first so that any close that follows takes the else branch of
            // OnClosing rather than being cancelled and hidden.
            base.Exiting = true;
            App application = (App)App.Current;
            application.ShutdownApplication();
        }

        /// <summary>
        /// The whole collection is replaced on each rebuild, so the setter raises a change to make
        /// the bar bind to the new instance.
        /// </summary>
        private ObservableCollection<IUtilityBarMenuItem> _frameworkMenuItems;
        public ObservableCollection<IUtilityBarMenuItem> FrameworkMenuItems
        {
            get { return _frameworkMenuItems; }
            set 
            {
                _frameworkMenuItems = value;
                RaisePropertyChanged("FrameworkMenuItems");
            }
        }
        
        // This creates the bindable tabs at the bottom of the Navigation Window.  It also creates
        // the special exit tab and assigns a command that shuts down the application.
        private void InitializeTabs()
        {
            List<IUtilityBarMenuItem> menuItems = new List<IUtilityBarMenuItem>();
            // The converter is called directly. The boolean parameter chooses between the normal
            // icon (false) and the selected icon (true).
            var frameworkIconConverter = new MenuImageConverter();

            if (Model.MenuItems != null)
            {
                foreach (var menuItem in Model.MenuItems)
                {
                    // Each lambda captures its own loop item, because C# foreach variables are per
                    // iteration, so every tab runs the command of its own menu item.
                    var newMenuItem = new UtilityBarMenuItem
                        {
                            Label = menuItem.Label,
                            StandardIcon = frameworkIconConverter.Convert(menuItem.Icon, typeof(object), false, null),
                            SelectedIcon = frameworkIconConverter.Convert(menuItem.Icon, typeof(object), true, null),
                            OnSelected = () => { menuItem.Command.Execute(); }
                        };
                    menuItems.Add(newMenuItem);
                }

                // The Exit entry always comes last. It is only added when MenuItems is non-null,
                // so a null list produces an empty bar.
                var utilBarMenuItem = new UtilityBarMenuItem
                                          {
                                                Label = Vernacular.Catalog.GetString("Exit"),
                                                StandardIcon = frameworkIconConverter.Convert(MenuIcon.Stop, typeof(object), false, null),
                                                SelectedIcon = frameworkIconConverter.Convert(MenuIcon.Stop, typeof(object), true, null),
                                                OnSelected = () => { ShutDownApplication(); }
                                           };
                menuItems.Add(utilBarMenuItem);
            }

            FrameworkMenuItems = new ObservableCollection<IUtilityBarMenuItem>(menuItems);
        }

        /// <summary>
        /// This method resets the selection on the Utility Bar
        /// WHen the View that is being visited does not actually have a corresponding Entry an earlier entry would appear selected.
        /// </summary>
        /// <param name="selection"></param>
        public void ResetMenuSelection(MvxWpfViewEx selection)
        {
            // Nothing happens unless the selected view implements IUtilityBarSupport and the
            // window frame exists.
            if (selection is IUtilityBarSupport)
            {
                if (WindowFrame != null)
                {
                    WindowFrame.RevertMenuSelection();
                }
            }
        }

        public IUtilityBarSupport CurrentView
        {
            get
            {
                return _CurrentView;
            }
            set
            {
                // The view is linked to this host first, so it can call back into methods like
                // Refresh. Then every property derived from it is re-raised so that bindings
                // re-read them.
                _CurrentView = value;
                if (_CurrentView != null)
                    _CurrentView.LinkToHost(this);
                RaisePropertyChanged("CurrentView");
                RaisePropertyChanged("CurrentViewHeading");
                RaisePropertyChanged("IsHeadingVisible");
                RaisePropertyChanged("Refreshing");
                RaisePropertyChanged("IsCurrentViewEditing");
                RaisePropertyChanged("IsCurrentViewButtonsVisible");
            }
        }
        private IUtilityBarSupport _CurrentView;

        public string CurrentViewHeading
        {
            get
            {
                // With no current view the heading is an empty string rather than null.
                if (CurrentView == null)
                    return "";
                return CurrentView.PageHeading;
            }
        }

        public bool IsHeadingVisible
        {
            get
            {
                return true;
            }
        }

        public bool Refreshing
        {
            get
            {
                IRefreshSupport refreshSupportView = CurrentView as IRefreshSupport;
                if (refreshSupportView != null)
                    return refreshSupportView.IsRefreshing;
                else
                    return false;
            }
        }

        public bool IsCurrentViewEditing
        {
            get
            {
                // ISaveAndCancel is checked before IEditSupport, so a view that implements both
                // reports its ISaveAndCancel editing state.
                ISaveAndCancel saveAndCancelView = CurrentView as ISaveAndCancel;
                if (saveAndCancelView != null)
                {
                    return saveAndCancelView.IsEditing; 
                }
                else
                {
                    IEditSupport isEditSupportView = CurrentView as IEditSupport;
                    if (isEditSupportView != null)
                        return isEditSupportView.IsEditing;
                    else
                        return false;
                }
            }
        }

        public bool IsCurrentViewButtonsVisible
        {
            get
            {
                // The same precedence as IsCurrentViewEditing applies, and views that support
                // neither interface show no buttons.
                ISaveAndCancel saveAndCancelView = CurrentView as ISaveAndCancel;
                if (saveAndCancelView != null)
                {
                    return saveAndCancelView.ButtonsVisible;
                }
                else
                {
                    IEditSupport isEditSupportView = CurrentView as IEditSupport;
                    if (isEditSupportView != null)
                        return isEditSupportView.ButtonsVisible;
                    else
                        return false;
                }
            }
        }

        public bool IsCurrentViewDisplayingBackButton
        {
            get
            {
                // Views that do not implement IBackSupport never show the back button.
                if (CurrentView is IBackSupport)
                    return ((IBackSupport)CurrentView).IsBackVisible;
                return false;
            }
        }
        
        /// <summary>
        /// Edit, Cancel and Save hold no state themselves; the view keeps the editing flag, and
        /// these methods only tell bindings to re-read it.
        /// </summary>
        public void Edit()
        {
            RaisePropertyChanged("IsCurrentViewEditing");
        }
        
        public void Cancel()
        {
            RaisePropertyChanged("IsCurrentViewEditing");
        }

        public void Save()
        {
            RaisePropertyChanged("IsCurrentViewEditing");
        }

        /// <summary>
        /// Refresh, UpdateButtonVisibility and UpdateBackVisibility each re-raise a single derived
        /// property after the view's state has changed.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged("Refreshing");
        }

        public void UpdateButtonVisibility()
        {
            RaisePropertyChanged("IsCurrentViewButtonsVisible");
        }

        public void RefreshBoundProperties()
        {
            ((IUtilityBarSupport)CurrentView).RefreshPageHeading();
            RaisePropertyChanged("CurrentViewHeading");
            RaisePropertyChanged("Refreshing");
            RaisePropertyChanged("IsCurrentViewEditing");
            RaisePropertyChanged("IsCurrentViewButtonsVisible");
            RaisePropertyChanged("IsCurrentViewDisplayingBackButton");
        }

        public void UpdateBackVisibility()
        {
            RaisePropertyChanged("IsCurrentViewDisplayingBackButton");
        }

        #endregion

        /// <summary>
        /// A plain property bag that the utility bar reads. Label, the two icons and the OnSelected
        /// action are filled in by InitializeTabs.
        /// </summary>
        private class UtilityBarMenuItem : IUtilityBarMenuItem
        {
            public bool Available { get; set; }

            public string Label { get; set; }

            public Action OnSelected { get; set; }

            public object SelectedIcon { get; set; }

            public object StandardIcon { get; set; }
        }
    }
}
