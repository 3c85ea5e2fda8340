namespace Brimeto.PacificBay.Core
{
	/// <summary>
	/// Order of the bytes of a multi-byte value. Callers also name the orders by number:
	/// 1 is little-endian, 2 is big-endian (DCOL frames).
	/// </summary>
	public enum ByteOrderType
	{
		LittleEndian = 1,
		BigEndian = 2,
	}
}
