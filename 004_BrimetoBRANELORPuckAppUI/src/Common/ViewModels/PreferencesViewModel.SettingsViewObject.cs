/*
 * Base for the unit, start-up and position format picker options, holding prompt and display name.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    public partial class PreferencesViewModel
	{
		public class SettingViewObject
		{
            public string Prompt { get; set; }
            public string Name { get; set; }
		}
	}
}
