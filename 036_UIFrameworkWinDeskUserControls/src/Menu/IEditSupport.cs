namespace UIFramework.WinDesk.Menu
{
    /// <summary>
    /// A view that enters editing from the frame's edit button.
    /// </summary>
    public interface IEditSupport
    {
        bool IsEditing { get; }

        bool ButtonsVisible { get; }

        void Edit();
    }
}
