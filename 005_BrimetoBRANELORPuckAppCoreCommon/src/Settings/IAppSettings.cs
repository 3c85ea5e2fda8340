/*
 * Internal settings view, with no access modifier, that exposes user preferences under the name
 * AppConfig alongside the receiver configuration.
 */
using Android.Locations;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    /// <summary>
    /// Interface for application settings
    /// </summary>
    interface IAppSettings
    {
        UserPreferences AppConfig { get; }

        Brimeto.GNSSDirect.ReceiverConfiguration ReceiverConfig { get; }
    }
}
