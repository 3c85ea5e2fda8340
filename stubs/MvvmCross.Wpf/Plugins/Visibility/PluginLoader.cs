// Small replacement for the loader of MvvmCross's Visibility plugin (MvvmCross is not served by any
// registry), written from this program's calls: 004's VisibilityPluginBootstrap names it.
namespace MvvmCross.Plugins.Visibility
{
    /// <summary>
    /// Names the Visibility plugin; the program uses no visibility service, so nothing is loaded.
    /// </summary>
    public sealed class PluginLoader
    {
    }
}
