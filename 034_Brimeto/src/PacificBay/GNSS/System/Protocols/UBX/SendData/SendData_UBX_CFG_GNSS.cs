namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData
{
	/// <summary>
	/// An empty-payload CFG_GNSS frame, built from the header alone.
	/// </summary>
	internal sealed class SendData_UBX_CFG_GNSS : UBXSendDataBase
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="SendData_UBX_CFG_GNSS"/> class.
		/// </summary>
		public SendData_UBX_CFG_GNSS()
			: base(UBXSendDataID.CFG_GNSS)
		{ }

		protected override void BuildFrame(IUBXSendFrame frame)
		{
			frame.Initialise();
			frame.Complete();
		}
	}
}
