/*
 * Fixed names for settings storage: the user settings folder, the legacy settings file, the app
 * settings file, the default user settings name and the user settings file extension.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
	public static class ApplicationDefaults
	{
        public static string UserSettingsFolderName { get { return "UserSettings"; } }
        public static string LegacySettingsFileName { get { return "settings.xml"; } }
        public static string AppSettingsFileName { get { return "AppSettings.xml"; } }
        public static string UserSettingsName { get { return "Default"; } }
        public static string UserSettingsExtension { get { return "gsc"; } }
	}
}
