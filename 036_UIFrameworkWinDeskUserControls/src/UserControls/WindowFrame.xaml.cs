using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using UIFramework.WinDesk.Alerts;

namespace UIFramework.WinDesk.UserControls
{
    /// <summary>
    /// The window frame the application's main window holds: a bar with the page heading and the
    /// menu, back, edit, cancel, save and refresh buttons, the current view below it, the menu
    /// opened over the view, and modal alerts over everything.
    /// </summary>
    public partial class WindowFrame : CommonWindowFrame
    {
        /// <summary>
        /// Alerts shown and not yet answered, newest on top; the newest is the one on screen.
        /// </summary>
        private readonly Stack<AlertViewModel> _alerts = new Stack<AlertViewModel>();

        public WindowFrame()
        {
            InitializeComponent();
            // The frame's own properties feed its parts, while the frame itself keeps the
            // DataContext of the window it is in for the bindings set there.
            LayoutRoot.DataContext = this;
            Storyboard.SetTarget(((Storyboard)Resources["RefreshAnimation"]).Children[0], RefreshButton);
        }

        public override bool AlertVisible
        {
            get { return _alerts.Count > 0; }
        }

        protected override void ShowModalAlert(AlertViewModel alertDialog)
        {
            _alerts.Push(alertDialog);
            ShowAlertContent(alertDialog);
        }

        /// <summary>
        /// Takes the answered alert away; an alert shown before it comes back on screen.
        /// </summary>
        protected override void DismissModalAlert()
        {
            if (_alerts.Count > 0)
            {
                _alerts.Pop();
            }
            if (_alerts.Count > 0)
            {
                ShowAlertContent(_alerts.Peek());
            }
            base.DismissModalAlert();
        }

        protected override void SetMenuSelectedIndex(int index)
        {
            Menu.SelectedIndex = index;
        }

        private void ShowAlertContent(AlertViewModel alert)
        {
            AlertTitle.Text = alert.Title;
            AlertMessage.Text = alert.Message;
            AlertPositiveButton.Content = alert.PositiveButtonText;
            AlertNegativeButton.Content = alert.NegativeButtonText;
            AlertNegativeButton.Visibility = alert.Buttons == AlertButtons.BothButtons ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnAlertPositiveClick(object sender, RoutedEventArgs e)
        {
            HandleResult(true);
        }

        private void OnAlertNegativeClick(object sender, RoutedEventArgs e)
        {
            HandleResult(false);
        }

        private void OnHamburgerClick(object sender, RoutedEventArgs e)
        {
            HamburgerMenuClick();
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            BackMenuClick();
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            EditButtonClicked();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            CancelButtonClicked();
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            SaveButtonClicked();
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            RefreshButtonClicked();
        }
    }
}
