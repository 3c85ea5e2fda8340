// Small stand-in for the Brimeto.Empower module-bay API (hardware: the bays of a rugged
// tablet), written from this program's calls (019's ModuleManagerConnectionFactory and
// ModuleBayGNSSReceiverMonitor): the state of one module bay and the USB details of the module
// in it. ModuleStatus and ModuleUsbDetails are the plain classes a caller fills in.
using System.Collections.Generic;

namespace Brimeto.Empower.Common
{
	public interface IModuleUsbDetails
	{
		uint VendorID { get; }
		string SerialNumber { get; }
		string Model { get; }
	}

	public interface IModuleStatus
	{
		uint ModuleBayIndex { get; }

		/// <summary>
		/// True while a module sits in the bay and answers.
		/// </summary>
		bool Ready { get; }

		/// <summary>
		/// The module's USB interfaces, first one first; null or empty for an empty bay.
		/// </summary>
		List<IModuleUsbDetails> UsbDetails { get; }
	}

	public class ModuleUsbDetails : IModuleUsbDetails
	{
		public uint VendorID { get; set; }
		public string SerialNumber { get; set; }
		public string Model { get; set; }
	}

	public class ModuleStatus : IModuleStatus
	{
		public uint ModuleBayIndex { get; set; }
		public bool Ready { get; set; }
		public List<IModuleUsbDetails> UsbDetails { get; set; }
	}
}
