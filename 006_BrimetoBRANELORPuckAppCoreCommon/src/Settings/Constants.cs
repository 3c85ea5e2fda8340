namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
	/// <summary>
	/// Fixed names and numbers of the settings files: the element names of the user settings file
	/// (UserSettingsStore) and the timings and limits the settings managers use.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// User settings file name from the store name and extension, e.g. "Default.gsc".
		/// </summary>
		public const string StoreFileFormat = "{0}.{1}";
		public const string BackupExtension = ".bak";
		public const string VersionAttribute = "version";
		public const string Version = "3.0.1";
		public const int SecurityKeySize = 2048;
		public const int MillionMultiply = 1000000;
		public const int CacheSaveDelayMs = 2000;
		public const int MaxConnectionHistoryEntries = 5;

		public const string SettingsElement = "userSettings";
		public const string SettingsUserPreferencesElement = "userPreferences";
		public const string SettingsStartUpConnectionElement = "startUpConnection";
		public const string SettingsUnitSystemElement = "unitSystem";
		public const string SettingsPositionDisplayFormatElement = "positionDisplayFormat";
		public const string SettingsPositionSourceElement = "positionSource";
		public const string SettingsNMEAOutputMessagesElement = "nmeaOutputMessages";
		public const string SettingsNMEAOutputMessagesMessageElement = "message";
		public const string SettingsNMEAOutputVersionElement = "nmeaOutputVersion";
		public const string SettingsNMEAOutputPortNameElement = "nmeaOutputPortName";
		public const string SettingsNMEAOutputOnConnectElement = "nmeaOutputOnConnect";

		public const string SettingsReceiverConfigurationElement = "receiverConfiguration";
		public const string SettingsReceiverElement = "receiverSettings";
		public const string SettingsElevationMaskElement = "elevationMask";
		public const string SettingsEnableGLONASSElement = "enableGLONASS";
		public const string SettingsEnableGalileoElement = "enableGalileo";
		public const string SettingsEnableBeiDouElement = "enableBeiDou";
		public const string SettingsEnableQZSSElement = "enableQZSS";

		public const string SettingsRealtimeElement = "realtimeSettings";
		public const string SettingsSourceElement = "source";
		public const string SettingsRTCSourceElement = "rtcSource";
		public const string SettingsRTCBackupSourceElement = "rtcBackupSource";
		public const string SettingsInternetElement = "internet";
		public const string SettingsRTCInternetServerElement = "server";
		public const string SettingsRTCInternetSourceBaseElement = "sourceBase";
		public const string SettingsRTCInternetUrlElement = "url";
		public const string SettingsRTCInternetSettingsNTRIPElement = "ntrip";
		public const string SettingsRTCInternetSettingsNTRIPUsernameElement = "username";
		public const string SettingsRTCInternetSettingsNTRIPPasswordElement = "password";
		public const string SettingsRTCInternetSettingsNTRIPSourceDetailsElement = "sourceDetails";
		public const string SettingsOmniStarElement = "omniSTAR";
		public const string SettingsRTCOmniStarServiceElement = "service";
		public const string SettingsRTCOmniStarSelectionMethodElement = "selectionMethod";
		public const string SettingsRTCOmniStarSVIDElement = "svid";
		public const string SettingsRTCOmniStarCustomFrequencyElement = "customFrequency";
		public const string SettingsRTCOmniStarCustomDataRateElement = "customDataRate";
		public const string SettingsSBASElement = "sbas";
		public const string SettingsSBASAllowTestmode = "allowTestMode";
		public const string SettingsITRFEpochElement = "itrfEpoch";
		public const string SettingsITRFFrameFlagElement = "frameFlag";
		public const string SettingsITRFEpochValueElement = "epoch";
		public const string SettingsITRFTectonicPlateElement = "tectonicPlate";
		public const string SettingsITRFApplyFlagElement = "applyFlag";

		public static class Uri
		{
			/// <summary>
			/// Scheme of the correction server address rebuilt from a stored host and port.
			/// </summary>
			public const string DefaultScheme = "http";
		}
	}
}
