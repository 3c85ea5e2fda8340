namespace UIFramework.WinDesk.Menu
{
    /// <summary>
    /// A view with a back button.
    /// </summary>
    public interface IBackSupport
    {
        bool IsBackVisible { get; }

        void Back();
    }
}
