/*
 * Queues the action on the WPF dispatcher without waiting; with no current Application the action
 * is dropped.
 */
using System.Windows;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk
{
    public class UIInvoker : IUIInvoker
    {
        public void Invoke(System.Action action)
        {
            Application wpfApp = Application.Current;
            if (wpfApp != null)
            {
                wpfApp.Dispatcher.InvokeAsync(action);
            }
        }
    }
}
