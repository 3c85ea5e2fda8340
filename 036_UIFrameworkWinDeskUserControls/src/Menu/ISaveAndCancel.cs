namespace UIFramework.WinDesk.Menu
{
    /// <summary>
    /// A view whose changes are saved or cancelled from the frame's buttons.
    /// </summary>
    public interface ISaveAndCancel
    {
        bool IsEditing { get; }

        bool ButtonsVisible { get; }

        void Save();

        void Cancel();
    }
}
