using System;
using System.Drawing;
using System.Windows;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Properties
{
    /// <summary>
    /// The app's icon resources. The icon is images/GNSSStatus.ico, a WPF resource of this
    /// assembly (a blank placeholder); each call reads a new icon from it.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The tray icon.
        /// </summary>
        public static Icon Icon1
        {
            get { return GetIcon("images/GNSSStatus.ico"); }
        }

        /// <summary>
        /// A hidden resource name: it is not decoded and gets the same placeholder icon.
        /// </summary>
        public static Icon bjv
        {
            get { return GetIcon("images/GNSSStatus.ico"); }
        }

        private static Icon GetIcon(string path)
        {
            using (var stream = Application.GetResourceStream(new Uri(path, UriKind.Relative)).Stream)
            {
                return new Icon(stream);
            }
        }
    }
}
