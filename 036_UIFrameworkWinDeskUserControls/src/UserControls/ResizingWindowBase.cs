using System;
using System.ComponentModel;
using System.Windows;

namespace UIFramework.WinDesk.UserControls
{
    /// <summary>
    /// The base of the application's main window: it keeps the minimum size (and, if asked, the
    /// proportion) the derived window names, tells of property changes, restores from the system
    /// tray and tells when the application closes it.
    /// </summary>
    public class ResizingWindowBase : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Width over height, taken at the first size change; 0 until then.
        /// </summary>
        private double _aspectRatio;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the window has closed.
        /// </summary>
        public event Action ApplicationExiting;

        /// <summary>
        /// Set by the derived window when the application is exiting rather than hiding the window.
        /// </summary>
        public bool Exiting { get; set; }

        /// <summary>
        /// Whether the window keeps its first proportion while resized.
        /// </summary>
        public virtual bool MaintainAspectRatio
        {
            get { return false; }
        }

        public virtual double MinimumWindowWidth
        {
            get { return 0; }
        }

        public virtual double MinimumWindowHeight
        {
            get { return 0; }
        }

        /// <summary>
        /// Shows the window again, out of the minimized state and in the taskbar, and activates it.
        /// </summary>
        public void RestoreFromSystemTray()
        {
            Show();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            ShowInTaskbar = true;
            Activate();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            MinWidth = MinimumWindowWidth;
            MinHeight = MinimumWindowHeight;
        }

        /// <summary>
        /// With MaintainAspectRatio, a change of width sets the height (and a change of height
        /// alone sets the width) to the proportion the window first had.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (!MaintainAspectRatio || WindowState != WindowState.Normal || sizeInfo.NewSize.Height <= 0)
            {
                return;
            }

            if (_aspectRatio <= 0)
            {
                _aspectRatio = sizeInfo.NewSize.Width / sizeInfo.NewSize.Height;
            }
            else if (sizeInfo.WidthChanged)
            {
                Height = sizeInfo.NewSize.Width / _aspectRatio;
            }
            else if (sizeInfo.HeightChanged)
            {
                Width = sizeInfo.NewSize.Height * _aspectRatio;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ApplicationExiting?.Invoke();
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
