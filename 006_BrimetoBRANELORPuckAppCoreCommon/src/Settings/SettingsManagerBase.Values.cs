namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
	public partial class SettingsManagerBase
	{
		/// <summary>
		/// A key with no default falls back to false.
		/// </summary>
		protected bool GetBoolValue(string name)
		{
			bool value = _defaults.ContainsKey(name) && (bool)_defaults[name];
			return _settingsStore.GetValue(name, value);
		}
	}
}
