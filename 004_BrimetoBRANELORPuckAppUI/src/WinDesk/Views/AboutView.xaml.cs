using System;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using MvvmCross.ViewModels;
using MvvmCross.Wpf.Views;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using UIFramework.WinDesk.Menu;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    [MvxViewFor(typeof(AboutViewModel))]
    public partial class AboutView : MvxWpfViewEx, IUtilityBarSupport
    {
        /// <summary>
        /// Yields null until MvvmCross assigns a view model of this exact type, so each handler
        /// must tolerate a null result.
        /// </summary>
        private AboutViewModel ViewModel => base.ViewModel as AboutViewModel;

        #region Constructor

        /// <summary>
        /// The hidden developer-mode trigger and the version width control exist only after
        /// InitializeComponent has loaded the XAML.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Opens the view model's website address with the shell; a failure to start a process is
        /// logged rather than allowed to bring down the screen.
        /// </summary>
        private void HyperlinkRequestNavigate(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                try
                {
                    // Process.Start throws when no handler is registered for the address or the
                    // address is malformed, which is why the call is wrapped.
                    Process.Start(ViewModel.BrimetoWebsite);
                }
                catch (Exception ex)
                {
                    Log.Instance(this).Error(ex.Message, ex);
                }
            }

        }

        /// <summary>
        /// The border routes mouse, touch and stylus release here, so one tap can raise more than
        /// one event and run the command more than once; the command must tolerate repeats.
        /// </summary>
        private void OnDeveloperModeButtonTap(object sender, RoutedEventArgs e)
        {
            // Unlike the hyperlink handler there is no null check, so a tap before the view model
            // is bound throws.
            ViewModel.DeveloperModeEnableCommand.Execute();
        }



        private void ButtonBase_OnPreviewMouseDown(object sender, StylusEventArgs stylusEventArgs)
        {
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
        public bool IsTrackingChanges => false;

        /// <summary>
        /// Gets the page heading.
        /// </summary>
        /// <value>
        /// The page heading.
        /// </value>
        public string PageHeading => ViewModel == null ? string.Empty : ViewModel.Title;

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
    }
}
