/*
 * Lets MvvmCross load the messenger plugin through its PluginLoader.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugin.Messenger;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Bootstrap
{
    public class MessengerPluginBootstrap
        : MvxPluginBootstrapAction<PluginLoader>
    {
    }
}
