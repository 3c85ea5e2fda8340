namespace Brimeto.PacificBay.GNSS.Core.Data.Epoch
{
	/// <summary>
	/// Week time message: holds the GPS time the receiver reported.
	/// </summary>
	public sealed class WeekTime : IWeekTime
	{
		public GPSDateTime DateTime
		{
			get;
			private set;
		}
		public WeekTime(GPSDateTime dateTime)
		{
			this.DateTime = dateTime;
		}
	}
}
