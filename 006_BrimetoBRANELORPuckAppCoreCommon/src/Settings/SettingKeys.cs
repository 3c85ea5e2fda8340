namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
	/// <summary>
	/// Names of the values in the legacy settings file that LegacySettingsManager reads and writes.
	/// </summary>
	public static class SettingKeys
	{
		public const string FirstRun = "FirstRun";
		public const string KnownBluetoothDevices = "KnownDeviceCache";
		public const string RecentConnections = "RecentConnections";

		public const string NmeaOutputMessages = "ConfiguredNMEASentences";
		public const string StartupConnection = "StartUpConnection";
		public const string UnitSystem = "UnitSystem";
		public const string SatelliteSelectionMethod = "SatelliteSelectionType";
		public const string RTXSatelliteSVID = "RTXSatelliteID";
		public const string RTXSatelliteCustomFrequency = "RTXSatelliteCustomFrequency";
		public const string RTXSatelliteCustomDataRate = "RTXSatelliteCustomDataRate";
		public const string SelectedPositionSource = "PositionSourceType";
		public const string PositionDisplayFormat = "PositionDisplayFormat";

		public const string ElevationMask = "ElevationMask";
		public const string EnableGLONASS = "EnableGLONASS";
		public const string EnableGalileo = "EnableGalileo";
		public const string EnableBeiDou = "EnableBeiDou";
		public const string EnableQZSS = "EnableQZSS";

		public const string RTCSource = "PrimaryCorrectionType";
		public const string RTCBackupSource = "SecondaryCorrectionType";
		public const string RTXServiceType = "OmniSTARServiceType";
		public const string RTCSatelliteType = "SelectedRTXSatelliteSource";
		public const string RTCSatelliteFrequencyHz = "SelectedRTXFrequency";
		public const string RTCSatelliteDataRate = "SelectedRTXDataRate";
		public const string ServerType = "PrimaryInternetSourceType";
		public const string SourceBase = "InternetSourceBase";
		public const string ServerAddressUrl = "PrimaryCorrectionSourceUrl";
		public const string ServerAddressPort = "PrimaryCorrectionSourcePort";
		public const string InternetSourceDetails = "SelectedServerTable";
		public const string InternetUser = "PrimaryCorrectionSourceUsername";
		public const string InternetPassword = "PrimaryCorrectionSourcePassword";
		public const string AllowSBASTestMode = "AllowSBASTestMode";
	}
}
