namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// Represents the week and time information for the receiver
	/// </summary>
	[CLSCompliantEx(true)]
	public sealed class WeekTime
	{
		/// <summary>
		/// Gets the GPS week number
		/// </summary>
		public int Week { get; internal set; }

		/// <summary>
		/// Gets the time within the week, in milliseconds
		/// </summary>
		public long TimeOfWeekMS { get; internal set; }

		/// <summary>
		/// Gets the UTC Offset, in seconds
		/// </summary>
		public int UTCOffsetSecs { get; internal set; }

		/// <summary>
		/// Constructs a new WeekTime object
		/// </summary>
		/// <param name="week">The GPS week</param>
		/// <param name="timeOfWeekMS">The time of week, in milliseconds</param>
		/// <param name="utcOffsetSecs">The UTC offset, in seconds</param>
		public WeekTime( int week, long timeOfWeekMS, int utcOffsetSecs )
		{
			// Values are stored unchecked. TimeOfWeekMS is a long in milliseconds, for example 3.5
			// days = 302400000.
			Week = week;
			TimeOfWeekMS = timeOfWeekMS;
			UTCOffsetSecs = utcOffsetSecs;
		}

		/// <summary>
		/// Constructing a WeekTime object from another, by copying its values.
		/// </summary>
		/// <param name="weekTime">Another WeekTime object.</param>
		public WeekTime( WeekTime weekTime )
		{

			// There is no null check, so a null source throws NullReferenceException.
			Week = weekTime.Week;
			TimeOfWeekMS = weekTime.TimeOfWeekMS;
			UTCOffsetSecs = weekTime.UTCOffsetSecs;
		}

		/// <summary>
		/// Leaves Week, TimeOfWeekMS and UTCOffsetSecs at 0.
		/// </summary>
		internal WeekTime()
		{
		}
	}
}
