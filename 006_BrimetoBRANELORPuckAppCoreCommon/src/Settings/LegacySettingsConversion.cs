/*
 * Builds the current AppSettingsManager and decides its first-run flag, pulling data from a legacy
 * settings store when one is supplied. The first-run test is whether the application settings file
 * exists. Legacy values are copied only when that file was absent.
 */
using Brimeto.Logging;
using System.IO;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class LegacySettingsConversion
    {
        private IApplicationPaths _appPaths;
        private ISettingsStore _legacyStore;


        private IApplicationPaths AppPaths
        {
            get
            {
                return _appPaths;
            }
            set
            {
                _appPaths = value;
            }
        }

        private ISettingsStore LegacyStore
        {
            get
            {
                return _legacyStore;
            }
            set
            {
                _legacyStore = value;
            }
        }


        public LegacySettingsConversion(IApplicationPaths appPaths, ISettingsStore legacySettingsStore)
        {
            AppPaths = appPaths;
            LegacyStore = legacySettingsStore;
        }

        /// <summary>
        /// With a legacy store, FirstRun is always false, even on a fresh install, because the
        /// legacy data stands for an earlier run. Without one, FirstRun is true exactly when no
        /// settings file existed.
        /// </summary>
        public AppSettingsManager Convert()
        {
            AppSettingsManager newSettings = null;

            if (LegacyStore != null)
            {
                if (!Directory.Exists(AppPaths.UserSettingsPath))
                {
                    Directory.CreateDirectory(AppPaths.UserSettingsPath);
                }

                var firstRun = true;
                // Checked before AppSettingsManager is constructed, so the result reflects the
                // disk as it was on entry.
                if (File.Exists(AppPaths.AppSettingsFilePath))
                {
                    firstRun = false;
                }

                newSettings = new AppSettingsManager(AppPaths);
                newSettings.AppSettings.FirstRun = false;

                if (firstRun)
                {
                    //  copy legacy settings
                    LegacySettingsManager legacyManager = new LegacySettingsManager(AppPaths, LegacyStore);
                    // Only these four values are taken from the legacy manager; every other
                    // setting keeps whatever AppSettingsManager loaded.
                    newSettings.AppSettings.KnownBluetoothDevices = legacyManager.AppSettings.KnownBluetoothDevices;
                    newSettings.AppSettings.RecentConnections = legacyManager.AppSettings.RecentConnections;

                    newSettings.UserSettings.UserPreferences = legacyManager.UserSettings.UserPreferences;
                    newSettings.UserSettings.ReceiverConfiguration = legacyManager.UserSettings.ReceiverConfiguration;
                }
            }
            else
            {
                // Same existence test as the legacy branch, but the result becomes FirstRun
                // directly.
                var firstRun = true;
                if (File.Exists(AppPaths.AppSettingsFilePath))
                {
                    firstRun = false;
                }

                newSettings = new AppSettingsManager(AppPaths);
                newSettings.AppSettings.FirstRun = firstRun;
            }

            return newSettings;
        }
    }
}
