namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData
{
	/// <summary>
	/// The UBX-AID-HUI SendData frame.
	/// </summary>
	internal sealed class SendData_UBX_AID_HUI :
		UBXSendDataBase
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="SendData_UBX_AID_HUI" /> class.
		/// </summary>
		public SendData_UBX_AID_HUI()
			: base(UBXSendDataID.AID_HUI)
		{
		}

		/// <summary>
		/// Header only, so the payload length is zero.
		/// </summary>
		protected override void BuildFrame(IUBXSendFrame frame)
		{
			frame.Initialise();
			frame.Complete();
		}
	}
}
