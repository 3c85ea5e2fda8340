using System;
using System.IO;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    /// <summary>
    /// Decides first-run state and, when a legacy store is supplied, copies its settings once into
    /// the new settings.
    /// </summary>
    public class LegacySettingsConversion
    {
        private IApplicationPaths AppPaths
        {
            get;
            set;
        }

        private ISettingsStore LegacySettingsStore
        {
            get;
            set;
        }

        public LegacySettingsConversion(IApplicationPaths appPaths, ISettingsStore legacySettingsStore)
        {
            AppPaths = appPaths;
            LegacySettingsStore = legacySettingsStore;
        }

        public AppSettingsManager Convert()
        {
            AppSettingsManager appSettingsManager = null;

            if (LegacySettingsStore != null)
            {
                if (!Directory.Exists(AppPaths.UserSettingsPath))
                {
                    Directory.CreateDirectory(AppPaths.UserSettingsPath);
                }
                // Must be checked before AppSettingsManager is created, since creating it may
                // write the settings file and hide whether this is the first upgrade.
                bool appSettingsFileExists = File.Exists(AppPaths.AppSettingsFilePath);

                // Convert updated user settings
                appSettingsManager = new AppSettingsManager(AppPaths);
                // A legacy store means the app ran before, so this is never a first run.
                appSettingsManager.AppSettings.FirstRun = false;

                if (!appSettingsFileExists)
                {
                    // Only convert from existing legacy settings if the user settings don't exist yet (i.e. only upgrade once)
                    
                    // Convert legacy
                    LegacySettingsManager legacySettingsManager = new LegacySettingsManager(AppPaths, LegacySettingsStore);

                    // Legacy values replace whatever the new manager loaded; this happens only
                    // when no new settings file existed beforehand.
                    appSettingsManager.AppSettings.KnownBluetoothDevices = legacySettingsManager.AppSettings.KnownBluetoothDevices;
                    appSettingsManager.AppSettings.RecentConnections = legacySettingsManager.AppSettings.RecentConnections;

                    appSettingsManager.UserSettings.UserPreferences = legacySettingsManager.UserSettings.UserPreferences;
                    appSettingsManager.UserSettings.ReceiverConfiguration = legacySettingsManager.UserSettings.ReceiverConfiguration;
                }
            }
            else
            {
                // User settings don't exist so this is a new install.
                bool newInstall = true;

                // No legacy store but a settings file already present means settings were migrated
                // on an earlier launch.
                if (File.Exists(AppPaths.AppSettingsFilePath))
                {
                    // ... but the settings file exist!
                    // assume this is an upgrade.
                    newInstall = false;
                }

                appSettingsManager = new AppSettingsManager(AppPaths);
                // FirstRun is true only when neither a legacy store nor a settings file was found.
                appSettingsManager.AppSettings.FirstRun = newInstall;
            }

            return appSettingsManager;
        }
    }
}
