namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    /// <summary>
    /// The details the status screen shows for its primary correction source. No caller reads a
    /// member through this type, so it names none.
    /// </summary>
    public interface IPrimarySourceStatus
    {
    }
}
