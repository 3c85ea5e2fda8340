/*
 * Gives WPF views lifecycle hooks that CustomPresenter drives during navigation: Show calls
 * RaiseViewWillAppear and RaiseViewDidAppear on the new view, KillView calls
 * RaiseViewWillDisappear on the old one, and window activation calls RaiseViewActivated. The
 * Loaded event feeds OnViewLoaded. Subclasses override the empty protected On* hooks and
 * IsOkToClose.
 */
using MvvmCross.Wpf.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UIFramework.WinDesk.Menu;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk
{
    public class MvxWpfViewEx : MvxWpfView
    {
        /// <summary>
        /// When true, CustomPresenter's KillView still raises will-disappear but skips Dispose.
        /// </summary>
        private bool _keepAliveWhenClosed;
        private Panel _panel;

        #region extended
        public bool KeepAliveWhenClosed
        {
            get { return _keepAliveWhenClosed; }
            set { _keepAliveWhenClosed = value; }
        }

        public Panel Panel
        {
            get { return _panel; }
            set { _panel = value; }
        }

        /// <summary>
        /// Both panel methods do nothing while Panel is null.
        /// </summary>
        public void AddToPanel()
        {
            if (Panel != null)
            {
                Panel.Children.Add(this);
            }
        }
        public void RemoveFromPanel()
        {
            if (Panel != null)
            {
                Panel.Children.Remove(this);
            }
        }

        /// <summary>
        /// Returning false makes CustomPresenter.Show abandon the navigation and keep this view
        /// current; the default allows every switch.
        /// </summary>
        public virtual bool IsOkToClose()
        {
            return true;
        }

        /// <summary>
        /// WPF can raise Loaded more than once, so OnViewLoaded may run repeatedly.
        /// </summary>
        public MvxWpfViewEx()
        {
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Null when the application's main window is not a FrameView.
        /// </summary>
        protected FrameView MainWindow
        {
            get { return Application.Current.MainWindow as FrameView; }
        }

        #endregion

        #region notify

        internal void RaiseViewActivated()
        {
            OnViewActivated();
        }

        internal void RaiseViewLoaded()
        {
            OnViewLoaded();
        }

        internal void RaiseViewWillAppear()
        {
            OnViewWillAppear();
        }

        internal void RaiseViewDidAppear()
        {
            OnViewDidAppear();
        }

        internal void RaiseViewWillDisappear()
        {
            OnViewWillDisappear();
        }

        protected virtual void OnViewActivated()
        {
        }

        protected virtual void OnViewLoaded()
        {
        }

        protected virtual void OnViewWillAppear()
        {
        }

        protected virtual void OnViewDidAppear()
        {
        }

        protected virtual void OnViewWillDisappear()
        {
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RaiseViewLoaded();
        }
        #endregion

        /// <summary>
        /// Marking this handled suppresses WPF's default boundary feedback, which moves the window
        /// when a touch pan passes the scroll limit.
        /// </summary>
        public void OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
