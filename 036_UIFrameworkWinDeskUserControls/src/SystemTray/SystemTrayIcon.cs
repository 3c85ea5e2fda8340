using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace UIFramework.WinDesk.SystemTray
{
    /// <summary>
    /// The application's icon in the notification area (a Windows Forms NotifyIcon), with a
    /// context menu and balloon notifications.
    /// </summary>
    public class SystemTrayIcon
    {
        private const int BalloonTimeoutMilliseconds = 5000;

        private NotifyIcon _notifyIcon;

        /// <summary>
        /// Runs when the last balloon shown is clicked.
        /// </summary>
        private Action _balloonAction;

        /// <param name="icon">The icon shown in the notification area.</param>
        /// <param name="onClick">Runs on a click on the icon; may be null.</param>
        /// <param name="toolTip">Text shown when the pointer rests on the icon.</param>
        /// <param name="visible">Whether the icon shows at once.</param>
        /// <param name="menuItems">Context menu entries, by their text, in order; may be null.</param>
        public SystemTrayIcon(Icon icon, EventHandler onClick, string toolTip, bool visible, Dictionary<string, EventHandler> menuItems)
        {
            _notifyIcon = new NotifyIcon();
            _notifyIcon.Icon = icon;
            _notifyIcon.Text = toolTip;
            if (onClick != null)
                _notifyIcon.Click += onClick;
            if (menuItems != null)
            {
                var menu = new ContextMenuStrip();
                foreach (var item in menuItems)
                    menu.Items.Add(item.Key, null, item.Value);
                _notifyIcon.ContextMenuStrip = menu;
            }
            _notifyIcon.BalloonTipClicked += OnBalloonTipClicked;
            _notifyIcon.Visible = visible;
        }

        /// <summary>
        /// Shows a balloon from the icon; clicking it runs the action. A balloon shows only the
        /// standard information image, so the image file named for the notification is not shown.
        /// Does nothing once the icon has been shut down.
        /// </summary>
        public void PostSystemNotification(string title, string description, string iconPath, Action action)
        {
            if (_notifyIcon == null)
                return;

            _balloonAction = action;
            _notifyIcon.BalloonTipTitle = title;
            _notifyIcon.BalloonTipText = description;
            _notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            _notifyIcon.ShowBalloonTip(BalloonTimeoutMilliseconds);
        }

        /// <summary>
        /// Removes the icon from the notification area; a second call does nothing.
        /// </summary>
        public void Shutdown()
        {
            if (_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                _notifyIcon.ContextMenuStrip?.Dispose();
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
        }

        private void OnBalloonTipClicked(object sender, EventArgs e)
        {
            _balloonAction?.Invoke();
        }
    }
}
