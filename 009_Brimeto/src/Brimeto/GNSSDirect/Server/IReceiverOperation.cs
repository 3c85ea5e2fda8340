using Brimeto.PacificBay.GNSS.System.GNSS.Data;

namespace Brimeto.GNSSDirect.Server
{
	using Brimeto.PacificBay.GNSS.System.GNSS.Data;

	/// <summary>
	/// None is zero, so an unset operation reads as None.
	/// </summary>
	public enum ReceiverOperationType
	{
		None,
		NMEAOutputApplied,
		InstallOption,
		Reset,
		PowerDown
	}

	public interface IReceiverOperation
	{
		ReceiverOperationType	Operation	{ get; set; }
		bool					IsExtension	{ get; set; }			// can it be sent to an RTX/OmniSTAR extension receiver
		/// <summary>
		/// Tells whether this operation touches the given port, so it can be matched against the
		/// ports in use.
		/// </summary>
		bool					Affects(ReceiverPort receiverPort);
	}
}
