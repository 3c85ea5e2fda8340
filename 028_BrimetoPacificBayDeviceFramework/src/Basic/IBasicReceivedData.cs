namespace Brimeto.PacificBay.Device.Framework.Basic
{
	/// <summary>
	/// Data a converter produced from a received frame.
	/// </summary>
	public interface IBasicReceivedData : IBasicData
	{
	}

	/// <summary>
	/// Received data produced from frames of type FrameType.
	/// </summary>
	public interface IBasicReceivedData<FrameType> : IBasicReceivedData
	{
	}
}
