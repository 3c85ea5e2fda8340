// Small replacement for MvvmCross's plugin bootstrap action (MvvmCross is not served by any
// registry), written from this program's calls: 004's WinDesk Bootstrap classes derive from it,
// naming a plugin's PluginLoader.
namespace MvvmCross.Platform.Plugins
{
    /// <summary>
    /// Names the plugin (by its loader) the app asks for. The plugins' services (messenger,
    /// visibility) are used nowhere in this program, so there is nothing to load.
    /// </summary>
    public abstract class MvxPluginBootstrapAction<TPluginLoader> where TPluginLoader : class
    {
    }
}
