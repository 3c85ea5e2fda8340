// Small replacement for the loader of MvvmCross's Messenger plugin (MvvmCross is not served by any
// registry), written from this program's calls: 004's MessengerPluginBootstrap names it.
namespace MvvmCross.Plugin.Messenger
{
    /// <summary>
    /// Names the Messenger plugin; the program uses no messenger service, so nothing is loaded.
    /// </summary>
    public sealed class PluginLoader
    {
    }
}
