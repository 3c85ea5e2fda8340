/*
 * Lets MvvmCross load the Visibility plugin through its PluginLoader, adding no code.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Visibility;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Bootstrap
{
    public class VisibilityPluginBootstrap
        : MvxPluginBootstrapAction<PluginLoader>
    {
    }
}
