using Brimeto.PacificBay.GNSS.Core.CorrectionEngine;
using Brimeto.PacificBay.GNSS.System.DeviceDetection;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;

namespace Brimeto.PacificBay.GNSS.System.Protocols.DCOL
{
	/// <summary>
	/// Represents a IGNSSProtocol Object for the DCOL Protocol
	/// </summary>
	public sealed class DCOLProtocol : IGNSSProtocol
	{
		/// <summary>
		/// The identifier text is resolved from a resource table at each read rather than held as a
		/// literal.
		/// </summary>
		public string ID
		{
			get
			{
				return ResourceText.GetString(22794);
			}
		}

		/// <summary>
		/// Creates the Recogniser for the Protocol
		/// </summary>
		/// <returns>IDeviceRecogniser</returns>
		public IDeviceRecogniser CreateRecogniser()
		{
			return new ReceiverRecogniser();
		}

		/// <summary>
		/// Creates the Receiver for the Protocol
		/// </summary>
		/// <param name="correctionEngine">the ICorrectionEngine of Type ICorrectionEngine</param>
		/// <returns>IGNSSReceiver</returns>
		public IGNSSReceiver CreateReceiver(ICorrectionEngine correctionEngine)
		{
			return new DcolReceiver(correctionEngine);
		}
	}
}
