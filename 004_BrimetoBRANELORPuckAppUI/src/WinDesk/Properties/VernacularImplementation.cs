namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Properties
{
    /// <summary>
    /// Names the app's resource catalog (VernacularImplementation.resx beside it):
    /// App.VernacularImplementation finds this type by name and loads the resources named after
    /// its namespace.
    /// </summary>
    internal static class VernacularImplementation
    {
    }
}
