namespace Brimeto.PacificBay.Core
{
	public interface ITimestamp
	{
		long Value { get; }
	}
}
