namespace Brimeto.BRANELOR.PuckApp.UI.Common.Navigation
{
	/// <summary>
	/// The icon of a menu entry; the platform views pick the image for each.
	/// </summary>
	public enum MenuIcon
	{
		status,
		position_source,
		detailed_status,
		app_settings,
		gnss_settings,
		RTX,
		real_time,
		nmea_settings,
		about,
		close,
		Stop
	}
}
