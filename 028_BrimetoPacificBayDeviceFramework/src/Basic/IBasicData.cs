using System;


namespace Brimeto.PacificBay.Device.Framework.Basic
{
	/// <summary>
	/// Interface for all data from a binary communications port.
	/// </summary>
	public interface IBasicData
	{
		#region Properties

		/// <summary>
		/// Checks if this instance is valid.
		/// </summary>
		/// <remarks>
		/// Implementers should be sure to check their underlying
		/// <see cref="Brimeto.PacificBay.Device.Framework.Frame.IFrameReceivedData"/> or
		/// <see cref="Brimeto.PacificBay.Device.Framework.Frame.IFrameSendData"/> 
		/// is also valid.
		/// </remarks>
		Boolean IsValid { get; }

		#endregion
	}
}
