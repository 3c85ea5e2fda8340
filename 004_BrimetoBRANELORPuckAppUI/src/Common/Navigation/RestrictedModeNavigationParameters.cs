/*
 * Navigation payload carrying a serialized back-navigation target request.
 */
using System;
namespace Brimeto.BRANELOR.PuckApp.UI.Common.Navigation
{
	public class RestrictedModeNavigationParameters
	{
		public String SerializedBackTargetRequest { get; set; }
	}
}
