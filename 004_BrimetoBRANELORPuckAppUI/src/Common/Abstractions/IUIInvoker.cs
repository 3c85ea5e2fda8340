using System;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions
{
    /// <summary>
    /// Runs an action on the UI thread; each platform hands it to its own dispatcher.
    /// </summary>
    public interface IUIInvoker
    {
        void Invoke(Action action);
    }
}
