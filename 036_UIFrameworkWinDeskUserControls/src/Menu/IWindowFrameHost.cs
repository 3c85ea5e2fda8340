namespace UIFramework.WinDesk.Menu
{
    /// <summary>
    /// The window that hosts the views; a view tells it of its changes.
    /// </summary>
    public interface IWindowFrameHost
    {
        void Edit();

        void Cancel();

        void Save();

        void UpdateButtonVisibility();

        void UpdateBackVisibility();

        /// <summary>
        /// Makes the bound heading and button states follow the current view.
        /// </summary>
        void RefreshBoundProperties();
    }
}
