using System.IO;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.UI.Common
{
    /// <summary>
    /// The app's files under one data folder: the settings files named by
    /// <see cref="ApplicationDefaults"/>, the user settings folder beside them and the log file.
    /// </summary>
    public class ApplicationPaths : IApplicationPaths
    {
        public ApplicationPaths(string applicationDataPath)
        {
            ApplicationDataPath = applicationDataPath;
            UserSettingsPath = Path.Combine(applicationDataPath, ApplicationDefaults.UserSettingsFolderName);
            LegacySettingsFilePath = Path.Combine(applicationDataPath, ApplicationDefaults.LegacySettingsFileName);
            AppSettingsFilePath = Path.Combine(applicationDataPath, ApplicationDefaults.AppSettingsFileName);
            DefaultUserSettingsFilePath = Path.Combine(UserSettingsPath, ApplicationDefaults.UserSettingsName + "." + ApplicationDefaults.UserSettingsExtension);
        }

        public string ApplicationDataPath { get; set; }

        /// <summary>
        /// The folder of the log file.
        /// </summary>
        public string LogPath
        {
            get { return LogFilePath == null ? null : Path.GetDirectoryName(LogFilePath); }
        }

        public string UserSettingsPath { get; set; }

        public string LogFilePath { get; set; }

        public string LegacySettingsFilePath { get; set; }

        public string AppSettingsFilePath { get; set; }

        public string DefaultUserSettingsFilePath { get; set; }
    }
}
