using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Frame;


namespace Brimeto.PacificBay.Device.Framework.Basic
{
	/// <summary>
	/// Base class for a <see cref="IBasicReceivedDataFactory"/> class.
	/// </summary>
	/// <typeparam name="FrameType">
	/// <see cref="IFrameReceivedData"/> type to receive.
	/// </typeparam>
	/// <typeparam name="DataType">
	/// <see cref="IBasicData"/> type to produce.
	/// </typeparam>
	public abstract class BasicReceivedDataFactoryBase<FrameType, DataType> :
		IBasicReceivedDataFactory<FrameType, DataType>

		where DataType : IBasicReceivedData<FrameType>
        where FrameType : IFrameReceivedData, new()
    {
		/// <summary>
		/// See <see cref="IBasicReceivedDataFactory"/>.
		/// </summary>
		public abstract event ProtectedEventHandler<DataType> DataReceived;

		/// <summary>
		/// See <see cref="IBasicReceivedDataFactory"/>.
		/// </summary>
		public abstract void OnDataReceived(FrameType data);

		/// <summary>
		/// See <see cref="IBasicReceivedDataFactory"/>.
		/// </summary>
		/// <remarks>
		/// Implementers NB: Behaviour when implementing this should
		/// emulate <see cref="BasicInputConverter.Reset"/>.
		/// </remarks>
		public abstract void Reset();
	}
}
