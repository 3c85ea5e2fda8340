/*
 * A base window that removes chrome and resizing and maximizes itself. On initialization and on
 * every move, it asks derived classes to size their dialog through the SetDialogHeight and
 * SetDialogWidth hooks. Both ratio constants are 1.0, so the dialog is square. MaxSize is set once
 * in the constructor to a third of the longer work-area side, for derived classes to clamp
 * against.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows;
using log4net;

namespace Brimeto.GNSSDirectUIInvoker
{
    public class UIInvokerWindowBase : Window
    {
        private const double customAppRatio = 1.0;

        private const double dialogAndCustomRatio = 1.0;

        private double m_maxSize;

        /// <summary>
        /// A single static logger, named after this base type and shared by every derived window.
        /// </summary>
        protected static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected double MaxSize
        {
            get
            {
                return m_maxSize;
            }
            private set
            {
                m_maxSize = value;
            }
        }

        protected bool RunningOnPrimaryMonitor
        {
            get
            {
                // Picks the monitor that overlaps most with the window bounds, after the bounds
                // are truncated to integers.
                return System.Windows.Forms.Screen.FromRectangle(new Rectangle((int)base.Left, (int)base.Top, (int)base.Width, (int)base.Height)).Primary;
            }
        }

        private bool IsWindowsLandscape => SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height;

        public UIInvokerWindowBase()
        {
            base.WindowStyle = WindowStyle.None;
            base.ResizeMode = ResizeMode.NoResize;
            base.Initialized += OnWindowInitialized;
            base.LocationChanged += OnWindowLocationChanged;
            SetDialogSize();
        }

        private void OnWindowInitialized(object sender, EventArgs e)
        {
            ScaleWindowToFitHoldingBays();
        }

        private void OnWindowLocationChanged(object sender, EventArgs e)
        {
            ScaleWindowToFitHoldingBays();
        }

        protected virtual void SetDialogHeight(double height)
        {
        }

        protected virtual void SetDialogWidth(double width)
        {
        }

        /// <summary>
        /// On the primary monitor of a naturally portrait device, the dialog gets the full shorter
        /// side of the work area. Otherwise it gets half of that side. Example: a 1920x1080
        /// landscape work area outside the portrait case gives 540 by 540, under a MaxSize of 640.
        /// </summary>
        private void ScaleWindowToFitHoldingBays()
        {
            base.WindowState = WindowState.Maximized;
            if (DisplayDetails.IsDeviceNaturallyPortrait && RunningOnPrimaryMonitor)
            {
                if (IsWindowsLandscape)
                {
                    SetDialogHeight(SystemParameters.WorkArea.Height);
                    SetDialogWidth(SystemParameters.WorkArea.Height * 1.0);
                }
                else
                {
                    SetDialogWidth(SystemParameters.WorkArea.Width);
                    SetDialogHeight(SystemParameters.WorkArea.Width * 1.0);
                }
            }
            else
            {
                if (IsWindowsLandscape)
                {
                    SetDialogHeight(SystemParameters.WorkArea.Height / 2.0);
                    SetDialogWidth(SystemParameters.WorkArea.Height / 2.0 * 1.0);
                    return;
                }
                SetDialogWidth(SystemParameters.WorkArea.Width / 2.0);
                SetDialogHeight(SystemParameters.WorkArea.Width / 2.0 * 1.0);
            }
        }

        private void SetDialogSize()
        {
            if (SystemParameters.WorkArea.Height > SystemParameters.WorkArea.Width)
            {
                // Uses the longer side, so both 1920x1080 and 1080x1920 give 640. The value is
                // read only once, so later changes to the work area are not picked up.
                MaxSize = SystemParameters.WorkArea.Height / 3.0;
            }
            else
            {
                MaxSize = SystemParameters.WorkArea.Width / 3.0;
            }
            _log.DebugFormat("Maximum dimension for dialog is: {0}", MaxSize);
        }
    }
}
