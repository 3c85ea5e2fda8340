/*
 * Base WPF frame control that hosts a content view (WindowContent) under a header of hamburger,
 * back, edit, save, cancel and refresh buttons, beside a slide-out navigation menu, and acts as
 * the window's modal alert service. Dependency property callbacks turn changes into
 * PropertyChanged notifications for computed properties and into calls to empty virtual hooks,
 * such as ShowModalAlert, HandleMenuItemsChanged and SetMenuSelectedIndex, that subclasses
 * override to supply visuals. When WindowContent changes, the frame finishes the previous view,
 * checks that the new view implements the interfaces its flags claim, raises the change list and
 * starts the view. A menu item is selected only when the press and the release land on the same
 * item. On Loaded the frame finds its refresh animation, hooks tablet-mode events and registers
 * itself for its parent window; alert result handlers wait on a stack until HandleResult pops
 * them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using log4net;
using UIFramework.WinDesk.Alerts;
using UIFramework.WinDesk.Menu;
using UIFramework.WinDesk.Util;
using UIFramework.WinDesk.Resources;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Utilities;
using System.Windows.Threading;


namespace UIFramework.WinDesk.UserControls
{
    /// <summary>
    /// Computed properties such as EditVisible and PageHeading are plain CLR getters over
    /// WindowContent, not dependency properties, so every input that can change them must raise
    /// PropertyChanged by hand; RaiseChangeEvents and the Update* methods do that.
    /// </summary>
    public class CommonWindowFrame : UserControl, INotifyPropertyChanged, IModalAlertService
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(CommonWindowFrame));

        #region Dependency Properties
        public static readonly DependencyProperty IsRefreshingProperty =
            DependencyProperty.Register(
            "IsRefreshing",
            typeof(bool),
            typeof(CommonWindowFrame),
            new PropertyMetadata(false, OnRefreshPropertyChanged));

        /// <summary>
        /// If RefreshStoryboard is still null because OnLoaded has not run, the queued action does
        /// nothing; OnLoaded then starts the animation itself when IsRefreshing is already true.
        /// </summary>
        private static void OnRefreshPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.OldValue == (bool)e.NewValue)
            {
                return;
            }
            var windowFrame = (CommonWindowFrame)d;
            if (windowFrame != null)
            {
                if ((bool)e.NewValue)
                {
                    // The Begin and Stop calls are queued on the application dispatcher with
                    // InvokeAsync rather than run inline, so they execute on that dispatcher's
                    // thread whichever thread set the property.
                    Application.Current.Dispatcher.InvokeAsync((Action)(() =>
                    {
                        if (windowFrame.RefreshStoryboard != null)
                            windowFrame.RefreshStoryboard.Begin();
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.InvokeAsync((Action)(() =>
                    {
                        if (windowFrame.RefreshStoryboard != null)
                            windowFrame.RefreshStoryboard.Stop();
                    }));
                }
            }
        }

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        /// <summary>
        /// Changing this value only re-raises EditVisible, CancelVisible and SaveVisible. Those
        /// getters read the view's own ISaveAndCancel.ButtonsVisible, so here the property serves
        /// as a refresh trigger.
        /// </summary>
        public static readonly DependencyProperty ButtonsVisibleProperty =
            DependencyProperty.Register(
            "ButtonsVisible",
            typeof(bool),
            typeof(CommonWindowFrame),
            new PropertyMetadata(false, OnButtonsVisiblePropertyChanged));

        private static void OnButtonsVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.OldValue == (bool)e.NewValue)
            {
                return;
            }
            var control = (CommonWindowFrame)d;
            if (control != null)
            {
                control.UpdateButtonVisibility();
            }
        }

        public bool ButtonsVisible
        {
            get { return (bool)GetValue(ButtonsVisibleProperty); }
            set { SetValue(ButtonsVisibleProperty, value); }
        }

        /// <summary>
        /// Defaults to true and has no change callback, so nothing in this class reacts when it
        /// changes.
        /// </summary>
        public static readonly DependencyProperty IsHeadingVisibleProperty =
            DependencyProperty.Register(
            "IsHeadingVisible",
            typeof(bool),
            typeof(CommonWindowFrame),
            new PropertyMetadata(true));

        public bool IsHeadingVisible
        {
            get { return (bool)GetValue(IsHeadingVisibleProperty); }
            set { SetValue(IsHeadingVisibleProperty, value); }
        }

        public static readonly DependencyProperty MenuItemsProperty =
            DependencyProperty.Register(
            "MenuItems",
            typeof(ObservableCollection<IUtilityBarMenuItem>),
            typeof(CommonWindowFrame),
            new PropertyMetadata(OnMenuItemsChanged));

        /// <summary>
        /// The collection is handed to the HandleMenuItemsChanged hook, which is empty in this
        /// class; replacing the collection does not clear SelectedMenuItem.
        /// </summary>
        private static void OnMenuItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (CommonWindowFrame)d;
            if (control != null)
            {
                control.HandleMenuItemsChanged();
            }
        }

        public ObservableCollection<IUtilityBarMenuItem> MenuItems
        {
            get { return (ObservableCollection<IUtilityBarMenuItem>)GetValue(MenuItemsProperty); }
            // WPF bindings and XAML set the value through SetValue directly, so the first-item
            // auto-selection below runs only when this CLR setter is called from code.
            set
            {
                SetValue(MenuItemsProperty, value);
                // Example: assigning a three-item list while nothing is selected selects item 0.
                // If an item is already selected, it is kept even when it is not in the new list.
                if (SelectedMenuItem == null && MenuItems != null && MenuItems.Count > 0)
                {
                    SelectedMenuItem = MenuItems[0];
                }
            }
        }

        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register(
            "IsEditing",
            typeof(bool),
            typeof(CommonWindowFrame),
            new PropertyMetadata(false, OnEditingChanged));

        /// <summary>
        /// This guard matters because UpdateEditState flips a private flag instead of copying the
        /// new value, so only a real change may reach it.
        /// </summary>
        private static void OnEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.OldValue == (bool)e.NewValue)
            {
                return;
            }
            var control = (CommonWindowFrame)d;
            if (control != null)
            {
                control.UpdateEditState();
            }
        }

        /// <summary>
        /// BackVisible and HamburgerVisible do not read this value; changing it only makes bindings
        /// re-read those two properties through UpdateMenuButton.
        /// </summary>
        public bool DisplayBackButton
        {
            get { return (bool)GetValue(DisplayBackButtonProperty); }
            set { SetValue(DisplayBackButtonProperty, value); }

        }

        public static readonly DependencyProperty DisplayBackButtonProperty =
            DependencyProperty.Register(
            "DisplayBackButton",
            typeof(bool),
            typeof(CommonWindowFrame),
            new PropertyMetadata(false, OnDisplayBackButtonChanged));

        private static void OnDisplayBackButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.OldValue == (bool)e.NewValue)
            {
                return;
            }
            var control = (CommonWindowFrame)d;
            if (control != null)
            {
                control.UpdateMenuButton();
            }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }

        }

        /// <summary>
        /// The bracketed placeholder text is what bindings show until a title is assigned.
        /// </summary>
        public static readonly DependencyProperty ApplicationTitleProperty =
            DependencyProperty.Register(
            "ApplicationTitle",
            typeof(string),
            typeof(CommonWindowFrame),
            new PropertyMetadata("[Application Title]"));

        public string ApplicationTitle
        {
            get { return (string)GetValue(ApplicationTitleProperty); }
            set { SetValue(ApplicationTitleProperty, value); }
        }

        /// <summary>
        /// Invoked by OnExitSelected; a null action makes exit do nothing.
        /// </summary>
        public static readonly DependencyProperty ExitActionProperty =
            DependencyProperty.Register(
            "ExitAction",
            typeof(Action),
            typeof(CommonWindowFrame),
            new PropertyMetadata(null));

        public Action ExitAction
        {
            get { return (Action)GetValue(ExitActionProperty); }
            set { SetValue(ExitActionProperty, value); }
        }

        public static readonly DependencyProperty WindowContentProperty =
            DependencyProperty.Register(
            "WindowContent",
            typeof(IUtilityBarSupport),
            typeof(CommonWindowFrame),
            new PropertyMetadata(OnCurrentViewChanged));

        /// <summary>
        /// A null new value is ignored entirely. Example: A to null to B leaves A running until B
        /// arrives, and then A.Finish is called.
        /// </summary>
        private static void OnCurrentViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (CommonWindowFrame)d;
            if (control != null && control.WindowContent != null)
            {
                control.HandleCurrentViewChanged();
                // The heading hook runs only after HandleCurrentViewChanged returns, so a view
                // that fails validation never reaches it.
                control.HandlePageHeadingChanged();
            }
        }

        protected virtual void HandleMenuItemsChanged()
        {
            return;
        }

        protected virtual void HandlePageHeadingChanged()
        {
            return;
        }

        /// <summary>
        /// Finish on the old view runs before the new view is checked. If a check throws, the old
        /// view is already finished, the new one is not started, and _previousView still refers to
        /// the old view.
        /// </summary>
        protected virtual void HandleCurrentViewChanged()
        {
            if (_previousView != null)
            {
                _previousView.Finish();
            }

            // Each check compares a capability flag with the interface that the header buttons
            // later cast to or call. A mismatch therefore throws when the view is assigned, not
            // when a button is used.
            if (!WindowContent.IsTopLevelView && !(WindowContent is IBackSupport))
            {
                throw new InvalidOperationException("Second level views must implement the IBackSupport interface.");
            }

            if (WindowContent.IsTrackingChanges && !(WindowContent is ISaveAndCancel))
            {
                throw new InvalidOperationException("To track changes your view must implement the ISaveAndCancel interface.");
            }

            if (WindowContent.IsEditSaveCancelView && !(WindowContent is IEditSupport))
            {
                throw new InvalidOperationException("To support editing content in your view it must implement the IEditSupport interface.");
            }

            if (WindowContent.IsRefresableView && !(WindowContent is IRefreshSupport))
            {
                throw new InvalidOperationException("To support refreshing content in your view it must implement the IRefreshSupport interface.");
            }

            // Notifications go out before Start so bindings re-read the heading and button
            // visibility from the new view; Start runs only after all checks pass.
            RaiseChangeEvents();

            WindowContent.Start();

            // Remembered so the next assignment can call Finish on it.
            _previousView = WindowContent;
        }

        /// <summary>
        /// Hook that subclasses use to move their menu control's selection; RevertMenuSelection
        /// calls it with an index that has been checked to be at least 0.
        /// </summary>
        protected virtual void SetMenuSelectedIndex(int index)
        {
            return;
        }

        public IUtilityBarSupport WindowContent
        {
            get { return (IUtilityBarSupport)GetValue(WindowContentProperty); }
            set { SetValue(WindowContentProperty, value); }
        }

        public static readonly DependencyProperty ConfigurationPartsProperty =
            DependencyProperty.Register(
            "ConfigurationParts",
            typeof(Dictionary<ConfigurableUIElement, string>),
            typeof(CommonWindowFrame),
            new PropertyMetadata(OnConfigurationPartsChanged));

        /// <summary>
        /// The new dictionary is passed to ResourceRepository.Initialize as is, even when null. The
        /// empty property name then tells WPF that every property changed, so all bindings re-read
        /// their values.
        /// </summary>
        private static void OnConfigurationPartsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (CommonWindowFrame)d;
            ResourceRepository.Initialize((Dictionary<ConfigurableUIElement, string>)e.NewValue);
            control.RaisePropertyChanged(string.Empty);
        }

        public Dictionary<ConfigurableUIElement, string> ConfigurationParts
        {
            get { return (Dictionary<ConfigurableUIElement, string>)GetValue(ConfigurationPartsProperty); }
            set { SetValue(ConfigurationPartsProperty, value); }
        }

        public static readonly DependencyProperty IsLandscapeProperty =
            DependencyProperty.Register(
            "IsLandscape",
            typeof(bool),
            typeof(CommonWindowFrame),
            new PropertyMetadata(false, OnOrientationChanged));

        /// <summary>
        /// An orientation change first calls the subclass hook, then raises the whole
        /// RaiseChangeEvents list, which includes the tab layout names.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (CommonWindowFrame)d;
            if (control != null)
            {
                control.RaiseDependencyPropertyChanges();
                control.RaiseChangeEvents();
            }
        }

        public bool IsLandscape
        {
            get { return (bool)GetValue(IsLandscapeProperty); }
            set { SetValue(IsLandscapeProperty, value); }
        }

        /// <summary>
        /// Alert layout metrics with no change callbacks. Heading height and message line height
        /// default to 1.0, and the other metrics default to 0.0; this class never reads them.
        /// </summary>
        public static readonly DependencyProperty AlertVerticalMarginProperty =
            DependencyProperty.Register(
            "AlertVerticalMargin",
            typeof(double),
            typeof(CommonWindowFrame),
            new PropertyMetadata(0.0));

        public double AlertVerticalMargin
        {
            get { return (double)GetValue(AlertVerticalMarginProperty); }
            set { SetValue(AlertVerticalMarginProperty, value); }
        }

        public static readonly DependencyProperty AlertLargeVerticalMarginProperty =
            DependencyProperty.Register(
            "AlertLargeVerticalMargin",
            typeof(double),
            typeof(CommonWindowFrame),
            new PropertyMetadata(0.0));

        public double AlertLargeVerticalMargin
        {
            get { return (double)GetValue(AlertLargeVerticalMarginProperty); }
            set { SetValue(AlertLargeVerticalMarginProperty, value); }
        }

        public static readonly DependencyProperty AlertHorizontalMarginProperty =
            DependencyProperty.Register(
            "AlertHorizontalMargin",
            typeof(double),
            typeof(CommonWindowFrame),
            new PropertyMetadata(0.0));

        public double AlertHorizontalMargin
        {
            get { return (double)GetValue(AlertHorizontalMarginProperty); }
            set { SetValue(AlertHorizontalMarginProperty, value); }
        }

        public static readonly DependencyProperty AlertHeadingHeightProperty =
            DependencyProperty.Register(
            "AlertHeadingHeight",
            typeof(double),
            typeof(CommonWindowFrame),
            new PropertyMetadata(1.0));

        public double AlertHeadingHeight
        {
            get { return (double)GetValue(AlertHeadingHeightProperty); }
            set { SetValue(AlertHeadingHeightProperty, value); }
        }

        public static readonly DependencyProperty AlertMessageLineHeightProperty =
            DependencyProperty.Register(
            "AlertMessageLineHeight",
            typeof(double),
            typeof(CommonWindowFrame),
            new PropertyMetadata(1.0));

        public double AlertMessageLineHeight
        {
            get { return (double)GetValue(AlertMessageLineHeightProperty); }
            set { SetValue(AlertMessageLineHeightProperty, value); }
        }

        public static readonly DependencyProperty AlertButtonHeightProperty =
            DependencyProperty.Register(
            "AlertButtonHeight",
            typeof(double),
            typeof(CommonWindowFrame),
            new PropertyMetadata(0.0));

        public double AlertButtonHeight
        {
            get { return (double)GetValue(AlertButtonHeightProperty); }
            set { SetValue(AlertButtonHeightProperty, value); }
        }


        #endregion

        /// <summary>
        /// Index in MenuItems of the item last pressed, or -1 when no press is pending. Example:
        /// press on item 2 sets 2; release on item 2 selects it; release on item 3 selects nothing.
        /// Either release resets the value to -1.
        /// </summary>
        private int _mouseDownIndex = -1;

        /// <summary>
        /// Raised from OnLoaded only after the frame has registered with an IMultiWindowApp
        /// application.
        /// </summary>
        public event Action AlertServiceLoaded;

        public CommonWindowFrame()
        {
            // The detector instance is captured here, but its events are subscribed only in
            // OnLoaded.
            Loaded += OnLoaded;
            _tabletModeDetector = TabletDetector.Instance;
        }

        #region Properties
        /// <summary>
        /// Keep track of what menu item is currently selected
        /// as you *MIGHT* be navigating elsewhere and switch back while retaining current menu item.
        /// </summary>
        public IUtilityBarMenuItem SelectedMenuItem
        {
            get
            {
                return _selectedMenuItem;
            }
            set
            {
                // Choosing the item that is already selected closes the expanded menu and raises
                // no notification.
                if (_selectedMenuItem == value)
                {
                    TryHideMenu();
                    return;
                }
                //save current selection for potential restoration after opening an alert.
                if (_selectedMenuItem != null)
                {
                    // Matches by Label inside the current MenuItems, so it stores the list's item
                    // with that label, or null if none has it. MenuItems must be non-null whenever
                    // a previous selection exists. Example: going from Home to Settings stores the
                    // Home item.
                    _currentMenuItem = MenuItems.FirstOrDefault(mi => mi.Label == _selectedMenuItem.Label);
                }

                _selectedMenuItem = value;
                RaisePropertyChanged("SelectedMenuItem");
            }
        }

        /// <summary>
        /// Restore the previous menu selection in response to alert dismissal.
        /// </summary>
        public void RevertMenuSelection()
        {
            if (_currentMenuItem != null)
            {
                // Queued at ContextIdle priority. The field is set directly, bypassing the
                // SelectedMenuItem setter, so _currentMenuItem is not overwritten and a second
                // revert restores the same item.
                AppHelpers.RunOnUIThread(() =>
                {
                    _selectedMenuItem = _currentMenuItem;
                    RaisePropertyChanged("SelectedMenuItem");

                    // _currentMenuItem was found in MenuItems earlier, but the collection may
                    // since have been replaced, so IndexOf can miss.
                    int index = MenuItems.IndexOf(_selectedMenuItem);

                    // The index will be -1 if no item is selected.
                    if (index >= 0)
                    {
                        SetMenuSelectedIndex(index);
                    }

                    TryHideMenu();
                }, DispatcherPriority.ContextIdle);
            }
        }

        /// <summary>
        /// Used for binding the Page Heading regardless of the implementations
        /// source of the title.
        /// </summary>
        public string PageHeading
        {
            get
            {
                // This is a plain getter, so bindings see a new heading only when
                // RaiseChangeEvents raises PageHeading.
                if (WindowContent != null)
                {
                    return WindowContent.PageHeading;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Provide access to the tablet mode flag value so we can change appearance 
        /// based on whether we've detected tablet mode or not.
        /// </summary>
        public bool IsTabletMode { get { return _tabletModeDetector.IsTabletModeOn; } }

        /// <summary>
        /// Example: a view that is not top level shows no hamburger, and a top-level view with a
        /// visible back button shows only the back button. With no content the hamburger shows.
        /// </summary>
        public bool HamburgerVisible { get { return IsTopLevelView && !BackVisible; } }

        /// <summary>
        /// The IBackSupport cast relies on the view's IsBackSupportingView flag; a view is asked
        /// for IsBackVisible only when that flag is true.
        /// </summary>
        public bool BackVisible { get { return (WindowContent != null && WindowContent.IsBackSupportingView && ((IBackSupport)WindowContent).IsBackVisible); } }

        /// <summary>
        /// No content counts as top level.
        /// </summary>
        public bool IsTopLevelView { get { return (WindowContent == null) || WindowContent.IsTopLevelView; } }

        /// <summary>
        /// The menu is initially off the canvas to the left.
        /// </summary>
        public bool IsMenuVisible { get { return _menuVisible; } set { _menuVisible = value; } }

        /// <summary>
        /// Edit shows only while IsEditing is false, and Save and Cancel only while it is true.
        /// Toggling IsEditing swaps the Edit button for the Save and Cancel pair.
        /// </summary>
        public bool EditVisible { get { return WindowContent != null && WindowContent.IsEditSaveCancelView && ((ISaveAndCancel)WindowContent).ButtonsVisible && !IsEditing; } }

        public bool CancelVisible
        {
            get
            {
                if (WindowContent != null)
                {
                    // Change-tracking views and edit/save/cancel views both get Cancel. In either
                    // case the view must implement ISaveAndCancel, or this cast throws.
                    if (WindowContent.IsTrackingChanges || WindowContent.IsEditSaveCancelView)
                    {
                        return ((ISaveAndCancel)WindowContent).ButtonsVisible && IsEditing;
                    }
                }
                return false;
            }
        }

        public bool SaveVisible
        {
            get
            {
                if (WindowContent != null)
                {
                    if (WindowContent.IsTrackingChanges || WindowContent.IsEditSaveCancelView)
                    {
                        return ((ISaveAndCancel)WindowContent).ButtonsVisible && IsEditing;
                    }
                }
                return false;
            }


        }

        /// <summary>
        /// Depends only on the view's flag; whether a refresh is running does not hide the button.
        /// </summary>
        public bool RefreshVisible { get { return WindowContent != null && WindowContent.IsRefresableView; } }

        /// <summary>
        /// Null until OnLoaded has looked up the RefreshAnimation resource.
        /// </summary>
        public Storyboard RefreshStoryboard { get { return _refreshStoryboard; } }
        #endregion

        #region Commands
        /// <summary>
        /// Reponsible for the sliding back and forth of the menu within the CommonFrame
        /// </summary>
        protected void HamburgerMenuClick()
        {
            // IsMenuVisible is updated inside the queued UI-thread action of ShowMenu or HideMenu,
            // and only when the NavigationMenu grid is found.
            if (!IsMenuVisible)
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }

        protected void BackMenuClick()
        {
            if (WindowContent != null)
            {
                // A view without IBackSupport makes the back button do nothing instead of
                // throwing.
                var backView = WindowContent as IBackSupport;
                if (backView != null)
                {
                    backView.Back();
                }
            }
        }

        /// <summary>
        /// Invokes the Edit method on the editable view.
        /// </summary>
        protected void EditButtonClicked()
        {
            if (WindowContent != null)
            {
                var editable = WindowContent as IEditSupport;
                // The interface check comes before the menu check, so a view without IEditSupport
                // throws even when the click would only have closed the menu.
                if (editable == null)
                {
                    throw new InvalidOperationException("IEditSupport interface must be implemented to support this feature.");
                }
                // While the menu is expanded, a header click only closes it; a second click
                // reaches the view.
                if (IsMenuVisible)
                {
                    TryHideMenu();
                }
                else
                {
                    editable.Edit();
                }
            }
        }

        /// <summary>
        /// Invokes the Cancel method on the trackable view.
        /// </summary>
        protected void CancelButtonClicked()
        {
            if (WindowContent != null)
            {
                // Same pattern as the edit button: a missing interface throws, and an open menu
                // turns the click into a close.
                var trackable = WindowContent as ISaveAndCancel;
                if (trackable == null)
                {
                    throw new InvalidOperationException("ISaveAndCancel interface must be implemented to support this feature.");
                }
                if (IsMenuVisible)
                {
                    TryHideMenu();
                }
                else
                {
                    trackable.Cancel();
                }
            }
        }

        /// <summary>
        /// Invokes the Save method on the trackable view.
        /// </summary>
        protected void SaveButtonClicked()
        {
            if (WindowContent != null)
            {
                // Save follows the same rules as Cancel.
                var trackable = WindowContent as ISaveAndCancel;
                if (trackable == null)
                {
                    throw new InvalidOperationException("ISaveAndCancel interface must be implemented to support this feature.");
                }
                if (IsMenuVisible)
                {
                    TryHideMenu();
                }
                else
                {
                    trackable.Save();
                }
            }
        }

        /// <summary>
        /// Invokes the Refresh method on the refreshable view.
        /// </summary>
        protected void RefreshButtonClicked()
        {
            if (WindowContent != null)
            {
                // Starting the spinner is left to the view, through IsRefreshing; this click only
                // calls Refresh.
                var refreshable = WindowContent as IRefreshSupport;
                if (refreshable == null)
                {
                    throw new InvalidOperationException("IRefreshSupport interface must be implemented to support this feature.");
                }
                if (IsMenuVisible)
                {
                    TryHideMenu();
                }
                else
                {
                    refreshable.Refresh();
                }
            }
        }

        /// <summary>
        /// Fire the 'Exit' action if provided.
        /// </summary>
        protected void OnExitSelected()
        {
            if (ExitAction != null)
            {
                ExitAction.Invoke();
            }
        }
        #endregion

        #region Event Handlers
        protected void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any mouse release that reaches this handler collapses an expanded menu.
            TryHideMenu();
        }

        protected void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var control = sender as ListBox;
            if (control != null)
            {
                if (!e.Handled)
                {
                    // The original wheel event is marked handled, and a copy is raised as a
                    // MouseWheel event on the list's logical parent, so an outer scroller gets the
                    // wheel instead of the list. The list must have a UIElement parent.
                    e.Handled = true;
                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                    eventArg.Source = sender;
                    var parent = ((Control)sender).Parent as UIElement; parent.RaiseEvent(eventArg);
                }
            }
        }

        /// <summary>
        /// Either a mouse click/key stroke or a touch event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnListItemMousedUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it bubbling to ancestors such as the frame's
            // OnMouseUp handler; SetSelectedListViewItem already hides the menu after a selection.
            SetSelectedListViewItem(sender, e);
            e.Handled = true;
        }

        protected void OnListItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            RecordMouseDownIndex(sender, e);
        }

        protected void OnListItemTouchDown(object sender, TouchEventArgs e)
        {
            RecordMouseDownIndex(sender, e);
        }

        protected void OnListItemTouchUp(object sender, TouchEventArgs e)
        {
            SetSelectedListViewItem(sender, e);
            e.Handled = true;
        }

        protected void OnListItemKeyup(object sender, KeyEventArgs e)
        {
            // Recording and selecting in the same step makes the press index equal the item's own
            // index, so the keyboard always selects the focused item.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                RecordMouseDownIndex(sender, e);
                SetSelectedListViewItem(sender, e);
                e.Handled = true;
            }
        }

        protected void OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handling boundary feedback stops WPF from shifting the window when a touch pan runs
            // past the end of its content.
            e.Handled = true;
        }
        #endregion

        #region Change Notification Methods
        protected virtual void RaiseDependencyPropertyChanges()
        {
            return;
        }

        /// <summary>
        /// This method needs to address all properties being used anywhere
        /// as tokens in any of the frame/content XAML.
        /// </summary>
        protected virtual void RaiseChangeEvents()
        {
            RaisePropertyChanged("PageHeading");
            RaisePropertyChanged("IsTopLevelView");
            RaisePropertyChanged("HamburgerVisible");
            RaisePropertyChanged("BackVisible");
            RaisePropertyChanged("EditVisible");
            RaisePropertyChanged("CancelVisible");
            RaisePropertyChanged("SaveVisible");
            RaisePropertyChanged("RefreshVisible");
            RaisePropertyChanged("AlertVisible");
            RaisePropertyChanged("TabWidth");
            RaisePropertyChanged("TabOrientation");
            RaisePropertyChanged("TabMargin");
            RaisePropertyChanged("TabMenuColumnSpan");
            RaisePropertyChanged("TabMenuRowSpan");
            RaisePropertyChanged("TabPanningMode");
            RaisePropertyChanged("HorizontalScrollBarVisibiliy");
            RaisePropertyChanged("VerticalScrollBarVisibiliy");
            RaisePropertyChanged("AlertVisible");
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Mirrors whether NavigationMenu currently spans more than one column.
        /// </summary>
        private bool _menuVisible = false;
        /// <summary>
        /// When true, the next item release is ignored and the flag is cleared.
        /// </summary>
        private bool _isScrolling = false;
        private bool _isViewBeingEdited = false;

        // We need to know the refresh storyboard so we can start it.
        private Storyboard _refreshStoryboard;

        // Keep track of changes in tablet mode.
        private TabletDetector _tabletModeDetector;
        /// <summary>
        /// Last in, first out. Example: alert A with handler hA, then alert B with handler hB; the
        /// first HandleResult pops hB. An alert shown with a null handler pushes nothing, so its
        /// dismissal pops whatever handler is on top, if any.
        /// </summary>
        private Stack<AlertDialogResultEventHandler> _dialogResultHandlingFunctions = new Stack<AlertDialogResultEventHandler>();
        private IUtilityBarSupport _previousView;

        /// <summary>
        /// Last selection before the current one, found by label, used by RevertMenuSelection after
        /// an alert closes.
        /// </summary>
        private IUtilityBarMenuItem _currentMenuItem;
        private IUtilityBarMenuItem _selectedMenuItem;
        #endregion

        #region Private Methods
        // The loaded event is fired *after* the visual tree is constructed.
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // FindResource throws if the resource key cannot be found.
            _refreshStoryboard = (Storyboard)FindResource("RefreshAnimation");
            // Needed because the IsRefreshing callback may have run before the storyboard existed,
            // in which case its queued Begin did nothing.
            if (IsRefreshing)
            {
                _refreshStoryboard.Begin();
            }
            _tabletModeDetector.TabletModeOn += OnTabletModeOn;
            _tabletModeDetector.TabletModeOff += OnTabletModeOff;
            RaisePropertyChanged("IsTabletMode");

            // The menu starts collapsed, so it also starts disabled.
            ChangeMenuEnabledState(false);

            // Window handle of the containing window, used as the registration key below.
            IntPtr handle = new WindowInteropHelper(this.FindParent<Window>()).Handle;

            // Registration and the AlertServiceLoaded event happen only when the application
            // implements IMultiWindowApp.
            if (Application.Current is IMultiWindowApp)
            {
                ((IMultiWindowApp)Application.Current).RegisterModalAlertService(handle, this);
                if (AlertServiceLoaded != null)
                {
                    AlertServiceLoaded();
                }
            }
        }

        private void OnTabletModeOff()
        {
            RaisePropertyChanged("IsTabletMode");
        }

        private void OnTabletModeOn()
        {
            RaisePropertyChanged("IsTabletMode");
        }

        private void TryHideMenu()
        {
            // The grid is read directly rather than through RunOnUIThread, so this method must run
            // on the UI thread. A column span above 1 means expanded: ShowMenu sets 5, HideMenu
            // sets 1.
            var grid = FindName("NavigationMenu") as Grid;
            if (grid != null)
            {
                int value = (int)grid.GetValue(Grid.ColumnSpanProperty);
                if (value > 1)
                {
                    HideMenu();
                }
            }
        }

        private void ShowMenu()
        {
            // If the NavigationMenu grid is absent, nothing changes, and IsMenuVisible stays as it
            // was.
            AppHelpers.RunOnUIThread(() =>
            {
                var grid = FindName("NavigationMenu") as Grid;
                if (grid != null)
                {
                    ChangeMenuEnabledState(true);
                    // Widening the grid to span five columns is what slides the menu over the
                    // content.
                    grid.SetValue(Grid.ColumnSpanProperty, 5);
                    IsMenuVisible = true;
                }
            });
        }

        private void HideMenu()
        {
            AppHelpers.RunOnUIThread(() =>
           {
               var grid = FindName("NavigationMenu") as Grid;
               if (grid != null)
               {
                   ChangeMenuEnabledState(false);
                   // Going back to one column collapses the menu; the list is disabled in the same
                   // step.
                   grid.SetValue(Grid.ColumnSpanProperty, 1);
                   IsMenuVisible = false;
               }
           });
        }

        /// <summary>
        /// We deliberately hide the menu by putting it offscreen but we don't want 
        /// to trigger mouse overs and touches that aren't intended.
        /// </summary>
        /// <param name="enabled"></param>
        private void ChangeMenuEnabledState(bool enabled)
        {
            AppHelpers.RunOnUIThread(() =>
            {
                // When enabling, focus goes to the container of the selected item, or to the first
                // container when nothing is selected. ContainerFromIndex and ContainerFromItem
                // return null for items without a generated container, and then focus is left
                // alone.
                ListView castedItem = this.FindName("Menu") as ListView;
                if (castedItem != null)
                {
                    castedItem.IsEnabled = enabled;
                    if (enabled)
                    {
                        ListViewItem focussedItem = null;
                        if (SelectedMenuItem == null)
                        {
                            focussedItem = castedItem.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                        }
                        else
                        {
                            focussedItem = castedItem.ItemContainerGenerator.ContainerFromItem(SelectedMenuItem) as ListViewItem;
                        }

                        if (focussedItem != null)
                        {

                            // Focus is deferred to a later dispatcher pass at Input priority
                            // instead of being set immediately.
                            focussedItem.Dispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadStart)delegate ()
                            {
                                focussedItem.Focus();
                            });
                        }
                    }
                }

            });
        }

        private void SetSelectedListViewItem(object sender, RoutedEventArgs e)
        {
            // A release that follows scrolling consumes the flag and selects nothing.
            if (_isScrolling)
            {
                _isScrolling = false;
                return;
            }
            ListBoxItem castedItem = sender as ListBoxItem;
            if (castedItem != null)
            {
                IUtilityBarMenuItem selected = (IUtilityBarMenuItem)castedItem.DataContext;
                // IndexOf runs before the null check, so MenuItems must be non-null here.
                int itemIndex = MenuItems.IndexOf(selected);

                if (selected != null)
                {
                    // Selection happens only when the recorded press index matches this item. If
                    // the item was already selected, the setter just hides the menu, but
                    // OnSelected still runs.
                    if (_mouseDownIndex == itemIndex)
                    {
                        SelectedMenuItem = selected;
                        selected.OnSelected();
                        HideMenu();
                    }
                    _mouseDownIndex = -1;
                }
            }
        }

        private void RecordMouseDownIndex(object sender, RoutedEventArgs e)
        {
            ListBoxItem castedItem = sender as ListBoxItem;
            if (castedItem != null)
            {
                IUtilityBarMenuItem selected = (IUtilityBarMenuItem)castedItem.DataContext;
                // An item missing from MenuItems records -1.
                _mouseDownIndex = MenuItems.IndexOf(selected);
            }
        }

        private void UpdateMenuButton()
        {
            RaisePropertyChanged("HamburgerVisible");
            RaisePropertyChanged("BackVisible");
        }

        private void UpdateEditState()
        {
            // Flips the flag instead of reading IsEditing, so it stays in step only because
            // OnEditingChanged ignores calls where the value did not change.
            _isViewBeingEdited = !_isViewBeingEdited;
            UpdateButtonVisibility();
        }

        private void UpdateButtonVisibility()
        {
            RaisePropertyChanged("EditVisible");
            RaisePropertyChanged("CancelVisible");
            RaisePropertyChanged("SaveVisible");
        }
        #endregion

        #region PropertyChange
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Passing an empty name tells WPF bindings that every property changed;
            // OnConfigurationPartsChanged relies on this.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Concrete classes must implement this.
        /// </summary>
        public virtual bool AlertVisible
        {
            get
            {
                // The base frame always reports no alert and ignores sets, so the AlertVisible
                // notifications from ShowAlert and DismissModalAlert only have an effect where a
                // subclass overrides this property.
                return false;
            }
            set
            {

            }
        }

        /// <summary>
        /// Show an alert dialog.  This triggers the display of a modal alert which blocks the
        /// current view until a response is received.
        /// </summary>
        /// <param name="alert"></param>
        /// <param name="handler"></param>
        public void ShowAlert(AlertViewModel alert, AlertDialogResultEventHandler handler)
        {
            // The subclass displays the alert first, then bindings re-read AlertVisible, and only
            // then is the handler pushed for HandleResult to find.
            ShowModalAlert(alert);
            RaisePropertyChanged("AlertVisible");

            if (handler != null)
                _dialogResultHandlingFunctions.Push(handler);
        }

        /// <summary>
        /// Show a different alert, without dismissing it. This triggers the bottom panel display.
        /// </summary>
        /// <param name="infoDialog"></param>
        public void ShowInfo(AlertViewModel infoDialog)
        {
            // Info panels take no result handler and do not raise AlertVisible; display is left to
            // the subclass hook.
            ShowInfoPanel(infoDialog);
        }

        /// <summary>
        /// Show a different alert, without dismissing it. This triggers the bottom panel display.
        /// </summary>
        /// <param name="errorDialog"></param>
        public void ShowError(AlertViewModel errorDialog)
        {
            // Same as ShowInfo, but routed to the error panel hook.
            ShowErrorPanel(errorDialog);
        }

        /// <summary>
        /// Empty in this class; subclasses display the modal alert here.
        /// </summary>
        protected virtual void ShowModalAlert(AlertViewModel alertDialog)
        {
        }

        protected virtual void ShowInfoPanel(AlertViewModel infoDialog)
        {
        }

        protected virtual void ShowErrorPanel(AlertViewModel errorDialog)
        {
        }

        /// <summary>
        /// Handle the result of the alert being dismissed.
        /// </summary>
        /// <param name="result"></param>
        public void HandleResult(bool result)
        {
            // The alert is dismissed before its handler runs. With an empty stack the call only
            // dismisses. Example: HandleResult(true) pops the newest handler and calls it with
            // true.
            DismissModalAlert();
            if (_dialogResultHandlingFunctions.Count > 0)
            {
                AlertDialogResultEventHandler resultHandler = _dialogResultHandlingFunctions.Pop();
                if (resultHandler != null)
                {
                    resultHandler(result);
                }
            }
        }

        protected virtual void DismissModalAlert()
        {
            // Subclasses that override this without calling the base lose the AlertVisible
            // notification.
            RaisePropertyChanged("AlertVisible");
        }
    }
}
