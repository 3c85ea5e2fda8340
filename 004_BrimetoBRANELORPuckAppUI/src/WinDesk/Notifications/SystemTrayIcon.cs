using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using MvvmCross.ViewModels;
using MvvmCross;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Commands;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Properties;
using UIFramework.WinDesk.UserControls;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications
{
  /// <summary>
  ///   A system tray icon and balloon implementation.
  /// </summary>
  public class SystemTrayIcon
  {
    private ResizingWindowBase m_window;
    private NotifyIcon m_notifyIcon;

    /// <summary>
    /// Initializes a new instance of the SystemTrayIcon class.
    /// </summary>
    /// <param name="window">The window to the tray icon.</param>
    public SystemTrayIcon(ResizingWindowBase window)
    {
      this.IconToolTip = string.Empty;
      this.BalloonTitle = string.Empty;
      this.BalloonMessage = string.Empty;

      this.m_window = window;
      // Hooking exit lets the icon be removed from the tray when the application closes.
      this.m_window.ApplicationExiting += this.DestroyTrayIcon;

      this.m_notifyIcon = new NotifyIcon();
      this.m_notifyIcon.Text = Catalog.GetString("Brimeto RTK", AppName.GPS_PUCK);
      this.m_notifyIcon.Icon = Properties.Resources.bjv;
      this.m_notifyIcon.MouseClick += this.NotifyIcon_Click;
      this.m_notifyIcon.BalloonTipClicked += this.BalloonTip_Clicked;
      this.m_notifyIcon.Visible = true;

    }

    /// <summary>
    /// Gets or sets the tool tip of the icon.
    /// </summary>
    public string IconToolTip { get; set; }

    /// <summary>
    /// Gets or sets the balloon title.
    /// </summary>
    public string BalloonTitle { get; set; }

    /// <summary>
    /// Gets or sets the balloon content.
    /// </summary>
    public string BalloonMessage { get; set; }

    /// <summary>
    /// Gets or sets the balloon action.
    /// </summary>
    public Action BalloonAction { get; set; }

    /// <summary>
    /// Gets or sets the target view model as request.
    /// </summary>
    public MvxViewModelRequest TargetViewModel { get; set; }

    /// <summary>
    /// Shows a balloon.
    /// </summary>
    public void ShowNotification()
    {
      this.ShowSystemNotification();
    }

    /// <summary>
    /// Hides the balloon.
    /// </summary>
    public void HideNotification()
    {
      if (this.m_notifyIcon.Visible)
      {
        // Hiding and re-showing the icon removes the current balloon from view.
        this.m_notifyIcon.Visible = false;
        this.m_notifyIcon.Visible = true;
      }
    }

    /// <summary>
    /// Destroys the icon.
    /// </summary>
    public void Destroy()
    {
      // The null check makes a second call do nothing after the icon has been disposed.
      if (this.m_notifyIcon != null)
      {
        this.m_notifyIcon.Visible = false;
        this.m_notifyIcon.Icon.Dispose();
        this.m_notifyIcon.Icon = null;

        this.m_notifyIcon.Dispose();
        this.m_notifyIcon = null;
      }
    }


    private void DestroyTrayIcon()
    {
      // Unsubscribing first stops the window keeping this instance alive and prevents a repeat
      // destroy.
      this.m_window.ApplicationExiting -= this.DestroyTrayIcon;
      this.Destroy();
    }

    private void NotifyIcon_Click(object sender, MouseEventArgs e)
    {
      // A null parameter restores the window without navigating.
      this.RestoreAndActivate(null);
    }

    private void BalloonTip_Clicked(object sender, EventArgs e)
    {
      // Passing this instance lets the command navigate to TargetViewModel.
      this.RestoreAndActivate(this);
    }

    private void RestoreAndActivate(object parameter)
    {
      var showWindowCommand = new ShowWindowCommand();
      showWindowCommand.Execute(parameter);
    }

    private void ShowSystemNotification()
    {
      try
      {
        SystemNotificationGenerator.GenerateNotification(this.BalloonTitle, this.BalloonMessage, this.BalloonAction);
      }
      catch (Exception ex)
      {
        // Falls back to a tray balloon when toast notifications fail to display.
        Log.Instance<SystemTrayIcon>(this).Error("Unable to display Windows toast notification.");
        Log.Instance<SystemTrayIcon>(this).Error(ex.Message, ex);
        this.ShowInSystemTray();
      }
    }

    private void ShowInSystemTray()
    {
      this.m_notifyIcon.BalloonTipTitle = this.BalloonTitle;
      this.m_notifyIcon.BalloonTipText = this.BalloonMessage;
      this.m_notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
      // The 3000 ms timeout is a request; the system may show the balloon for a different time.
      this.m_notifyIcon.ShowBalloonTip(3000);
    }

  }
}
