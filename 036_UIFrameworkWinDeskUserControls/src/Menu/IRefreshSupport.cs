namespace UIFramework.WinDesk.Menu
{
    /// <summary>
    /// A view refreshed from the frame's refresh button.
    /// </summary>
    public interface IRefreshSupport
    {
        bool IsRefreshing { get; }

        void Refresh();
    }
}
