using System;

using Brimeto.PacificBay.Core;


namespace Brimeto.PacificBay.Device.Framework.Basic
{
	/// <summary>
	/// Interface for a device which has received and sent binary data.
	/// </summary>
	public interface IBasicDevice : Frame.IFrameDevice, IDisposable
	{
		#region Events

		/// <summary>
		/// Event to publish received data.
		/// </summary>
		event ProtectedEventHandler<IBasicReceivedData> BasicDataReceived;

		/// <summary>
		/// Event to publish sent data.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Note that the event is fired some time after the sent data,
		/// and there is no guarantee that the data represents actual
		/// valid data which has been sent, or, that the protocol object
		/// will capture all valid sent data.
		/// </para>
		/// <para>
		/// Large packets of data sent which are close together can
		/// result in the return event containing only the last data
		/// matching the packet type.
		/// </para>
		/// </remarks>
		event ProtectedEventHandler<IBasicSendData> BasicDataSent;

		#endregion

		#region Interface Operations

		/// <summary>
		/// Installs the provided converter into the specific
		/// input handling in the framework.
		/// </summary>
		/// <param name="converter"></param>
		void InstallInputConverter(IBasicInputConverter converter);
		#endregion
	}
}
