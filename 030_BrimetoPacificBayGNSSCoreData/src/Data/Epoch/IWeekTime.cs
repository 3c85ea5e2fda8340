namespace Brimeto.PacificBay.GNSS.Core.Data.Epoch
{
	/// <summary>
	/// The receiver's GPS week and time of week.
	/// </summary>
	public interface IWeekTime
	{
		GPSDateTime DateTime { get; }
	}
}
