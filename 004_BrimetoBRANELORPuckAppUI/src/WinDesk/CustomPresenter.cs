using MvvmCross.ViewModels;
using MvvmCross;
using MvvmCross.Wpf.Views;
using MvvmCross.Wpf.Views.Presenters;
using System;
using System.Windows;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.UI.Common;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Common.Views;
using UIFramework.WinDesk.Menu;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk
{
    /// <summary>
    /// Class to Load/Unload Window
    /// </summary>
    public class CustomPresenter : IMvxWpfViewPresenter, IDisposable
    {
        /// <summary>
        /// The last presenter constructed becomes the shared instance.
        /// </summary>
        private static CustomPresenter _instance;
        private FrameView _frameView;
        private MvxWpfViewEx _currentView;

        public static CustomPresenter Instance
        {
            get { return CustomPresenter._instance; }
            set { CustomPresenter._instance = value; }
        }

        public CustomPresenter(FrameView mainWindow)
        {
            Instance = this;
            _frameView = mainWindow;
            // Re-activating the main window is forwarded to the current view as a ViewActivated
            // notification.
            _frameView.Activated += OnMainWindowActivated;

        }

        /// <summary>
        /// Close and presentation hints are accepted but have no effect; navigation happens only
        /// through Show.
        /// </summary>
        public void Close(IMvxViewModel model)
        {

        }

        public void AddPresentationHintHandler<THint>(Func<THint, bool> action) where THint : MvxPresentationHint
        {

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void OnMainWindowActivated(object sender, EventArgs e)
        {
            if (_currentView != null)
            {
                _currentView.RaiseViewActivated();
            }
        }

        /// <summary>
        /// Method to call for show control based on view model
        /// </summary>
        /// <param name="request"></param>
        public void Show(MvxViewModelRequest request)
        {
            try
            {
                if (_currentView != null)
                {
                    //show the same View again and again is no issue
                    if (request.ViewModelType == _currentView.DataContext.GetType())
                        return;
                }

                //WPF has no back button, so can just directly return if users deny
                if (_currentView != null)
                {
                    // Checked before creating the new view, so a refused close leaves everything
                    // unchanged.
                    if (!_currentView.IsOkToClose())
                        return;
                }

                // Create control based on view model
                var newView = CreateView(request);

                // Alert any navigation alert messages
                if (_frameView.Model.CurrentViewModel != null &&
                    _frameView.Model.CurrentViewModel.ShowNavigationAlert(_frameView.GetMenuItem(newView.ViewModel)))
                {
                    // Navigation cancelled by the alert: the menu is put back to the current
                    // view's item so selection matches the screen.
                    _frameView.ResetMenuSelection(_currentView);
                    return;
                }

                //trigger existing view model Hide(), so receiver can reserve power if needed
                if (_currentView != null && _currentView.ViewModel is IViewLifecycle)
                {
                    ((IViewLifecycle)_currentView.ViewModel).Hide(Mvx.Resolve<ReceiverWorkflow>());
                }

                // The old view is torn down with KillView before it is replaced.
                if (_currentView != null)
                {
                    KillView(_currentView);
                }
                _currentView = newView;
                // CreateView returns null when the loaded view is not an MvxWpfViewEx; the old
                // view has already been hidden by then.
                if (_currentView == null)
                {
                    return;
                }
                // Order matters: WillAppear, then the frame model, then Show on the view model,
                // then binding refresh, layout, and DidAppear last so handlers see a laid-out
                // view.
                _currentView.RaiseViewWillAppear();

                _frameView.Model.CurrentViewModel = (MvxViewModelEx)_currentView.DataContext;
                _frameView.CurrentView = _currentView as IUtilityBarSupport;

                //trigger new view model Show()
                if (_currentView.ViewModel is IViewLifecycle)
                {
                    ((IViewLifecycle)_currentView.ViewModel).Show(Mvx.Resolve<ReceiverWorkflow>());
                }

                ((IWindowFrameHost)_frameView).RefreshBoundProperties();

                _currentView.UpdateLayout();
                _currentView.RaiseViewDidAppear();
            }
            catch (Exception e)
            {
                // Any failure in navigation is logged and swallowed, which can leave the frame
                // partly switched.
                Log.Instance(this).Error(string.Format("Exception when loading ViewModel {0}", request.ViewModelType.Name), e);
            }
        }

        /// <summary>
        /// change hint presentation
        /// </summary>
        /// <param name="hint"></param>
        public virtual void ChangePresentation(MvxPresentationHint hint)
        {

        }

        /// <summary>
        /// Disposes the current view
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_currentView != null)
                {
                    // Only the current view is left; Show tore down each view it replaced.
                    KillView(_currentView);
                }
            }
        }

        private static void KillView(MvxWpfViewEx v)
        {
            v.RaiseViewWillDisappear();

            if (!v.KeepAliveWhenClosed)
            {
                v.Dispose();
            }
        }

        private MvxWpfViewEx CreateView(MvxViewModelRequest request)
        {
            var loader = Mvx.Resolve<IMvxWpfViewLoader>();

            // Views that are not MvxWpfViewEx come back as null.
            return loader.CreateView(request) as MvxWpfViewEx;
        }
    }
}
