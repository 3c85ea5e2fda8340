namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
	/// <summary>
	/// Formats shared by the settings managers.
	/// </summary>
	public static class SettingsManager
	{
		/// <summary>
		/// A known Bluetooth device as stored in a list value: address, '=', name. The legacy store
		/// joins list items with '|', so the pair must not use it.
		/// </summary>
		public const string AddressNamePairFormat = "{0}={1}";
	}
}
