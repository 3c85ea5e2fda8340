using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Frame;


namespace Brimeto.PacificBay.Device.Framework.Basic
{
	/// <summary>
	/// Base class for a binary to be sent.
	/// </summary>
	/// <remarks>
	/// Typically the Request for some parent interface.
	/// </remarks>
	public abstract class BasicSendDataBase : PublishableBase, IBasicSendData
	{
		#region Interface Operations

		/// <summary>
		/// See <see cref="IBasicSendData"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="IFrameSendData"/> object which is ready to be sent. If
		/// the <see cref="IFrameSendData.IsValid"/> is false, the data should
		/// not be sent via a connection's <see cref="IConnection.SendData"/>.
		/// </returns>
		public abstract IFrameSendData ConstructFrame();

		#endregion

		#region Protected Construction

		/// <summary>
		/// Empty constructor.
		/// </summary>
		protected BasicSendDataBase()
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="other"></param>
		protected BasicSendDataBase(BasicSendDataBase other)
		{
		}

		#endregion Protected Construction

	}
}
