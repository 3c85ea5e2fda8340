/*
 * Supplies fixed names for the settings folder, the settings files, the default user settings set
 * and its file extension.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
	public static class ApplicationDefaults
	{
		public static string UserSettingsFolderName => "GNSSStatus";
		public static string LegacySettingsFileName => "capuckapp_v2.config.xml";
		public static string AppSettingsFileName => "puckapp.config.v3.xml";
		public static string UserSettingsName => "USER_DEFAULT";
		public static string UserSettingsExtension => ".settings.xml";
	}
}
