/*
 * Navigation payload carrying a device's identifier and display name.
 */
using System;
namespace Brimeto.BRANELOR.PuckApp.UI.Common.Navigation
{
	public class DeviceConnectionParameters
	{
		public String Identifier { get; set; }

		public String Name { get; set; }
	}
}
