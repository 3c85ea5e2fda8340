using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace UIFramework.WinDesk.Util
{
    public static class AppHelpers
    {
        /// <summary>
        /// Runs the action on the application's UI thread: at once when called there, else waits
        /// until the UI thread has run it.
        /// </summary>
        public static void RunOnUIThread(Action action)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Queues the action on the application's UI thread at the given priority and returns.
        /// </summary>
        public static void RunOnUIThread(Action action, DispatcherPriority priority)
        {
            Application.Current.Dispatcher.BeginInvoke(action, priority);
        }

        /// <summary>
        /// The nearest ancestor of type T (up the visual tree, or the logical tree where an element
        /// has no visual parent), or null when there is none.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = GetParent(child);
            while (parent != null)
            {
                T found = parent as T;
                if (found != null)
                    return found;
                parent = GetParent(parent);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            DependencyObject parent = null;
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
                parent = VisualTreeHelper.GetParent(child);
            return parent ?? LogicalTreeHelper.GetParent(child);
        }
    }
}
