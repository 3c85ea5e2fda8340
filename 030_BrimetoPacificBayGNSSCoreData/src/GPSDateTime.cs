/*
 * Represents GPS time as a week number plus milliseconds into the week, with a stored UTC offset
 * in seconds, and converts it to and from DateTime, NMEA UTC fields, day counts and GLONASS day
 * numbers. DateTime values tagged Utc are moved 18 seconds forward to reach GPS time, and ToUTC
 * moves 18 seconds back through GPSStartDateUTC. Unspecified DateTime values are treated as GPS
 * time already. The static From methods forward to the matching constructors.
 */
using Brimeto.PacificBay.Core;
using System;

namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public sealed class GPSDateTime
	{
		public const double SecondsInWeek = 604800.0;
		public const double SecondsInDay = 86400.0;
		public const double SecondsInHour = 3600.0;
		public const double SecondsInMinute = 60.0;
		public ushort Week
		{
			get;
			set;
		}
		public uint TimeOfWeekMS
		{
			get;
			set;
		}
		public ushort UTCOffsetSecs
		{
			get;
			set;
		}
		/// <summary>
		/// Widened to ulong before multiplying; for example, week 2 and 1000 ms give 2 × 604800000
		/// + 1000 = 1209601000.
		/// </summary>
		public ulong TimeMS
		{
			get
			{
				return (ulong)this.Week * 604800000uL + (ulong)this.TimeOfWeekMS;
			}
		}
		/// <summary>
		/// The epoch shifted back 18 seconds, so adding GPS week time to it yields UTC.
		/// </summary>
		public static DateTime GPSStartDateUTC
		{
			get
			{
				DateTime result = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);
				result = result.AddSeconds(-18.0);
				return result;
			}
		}
		public static DateTime GPSStartDate
		{
			get
			{
				return new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);
			}
		}
		public GPSDateTime()
		{
			this.Week = 0;
			this.TimeOfWeekMS = 0u;
			this.UTCOffsetSecs = 0;
		}
		public GPSDateTime(ushort gpsWeek, uint gpsTimeOfWeekMS)
		{
			this.Week = gpsWeek;
			this.TimeOfWeekMS = gpsTimeOfWeekMS;
			this.UTCOffsetSecs = 18;
		}
		public GPSDateTime(ushort gpsWeek, uint gpsTimeOfWeekMS, ushort utcOffsetSecs)
		{
			this.Week = gpsWeek;
			this.TimeOfWeekMS = gpsTimeOfWeekMS;
			this.UTCOffsetSecs = utcOffsetSecs;
		}
		/// <summary>
		/// Zero days returns early with offset 0. Otherwise, 10 days gives 10/7 ≈ 1.43, so Week is
		/// 1 and the remainder 0.43 × 7 rounds to 3 days, giving TimeOfWeekMS 259200000 and offset
		/// 18; the rounding absorbs the float error of dividing by 7.
		/// </summary>
		public GPSDateTime(ushort daysSince6Jan1980)
		{
			this.Week = 0;
			this.TimeOfWeekMS = 0u;
			this.UTCOffsetSecs = 0;

			if (daysSince6Jan1980 == 0)
            {
				return;
            }

			double weeks = (double)daysSince6Jan1980 / 7.0;
			this.Week = (ushort)weeks;
			weeks -= (double)this.Week;
			double dayOfWeek = Math.Round(weeks * 7.0);
			this.TimeOfWeekMS = (uint)(dayOfWeek * 86400000.0);
			this.UTCOffsetSecs = 18;
		}
		/// <summary>
		/// Finds the last leap year fully covered by the week's whole days, sums the days from 1980
		/// up to that year and adds glonassDay less one, so the result is a whole day. Example:
		/// week 285 plus 5 days is 2000 days, the last full leap year is 1984, 1980–1983 give 1461
		/// days, and glonassDay 10 adds 9, making 1470 days, which is week 210 with time 0.
		/// </summary>
		public GPSDateTime(ushort gpsWeek, uint gpsTimeOfWeekMS, ushort utcOffset, ushort glonassDay)
		{
			uint lastLeapYear = GPSDateTime.CalculateLastLeapYear((uint)gpsWeek * 7u + gpsTimeOfWeekMS / 86400000u);
			uint totalDays = 0u;
			for (uint year = 1980u; year < lastLeapYear; year += 1u)
			{
				if (DateTime.IsLeapYear((int)year))
				{
					totalDays += 366u;
				}
				else
				{
					totalDays += 365u;
				}
			}
			if (0 < (int)glonassDay)
			{
				glonassDay -= 1;
			}
			totalDays += (uint)glonassDay;
			uint dayOfWeek = totalDays % 7u;
			this.Week = (ushort)(totalDays / 7u);
			this.TimeOfWeekMS = dayOfWeek * 86400000u;
		}
		public GPSDateTime(DateTime dateTime)
		{
			// Local times throw; Utc times are re-tagged Unspecified and moved 18 seconds later;
			// Unspecified times pass through unchanged.
			switch (dateTime.Kind)
			{
			case DateTimeKind.Unspecified:
				break;
			case DateTimeKind.Local:
				throw new ArgumentNullException("dateTime kind should be utc or unspecified for GPS");
			case DateTimeKind.Utc:
				dateTime = new DateTime(dateTime.Ticks, DateTimeKind.Unspecified);
				dateTime = dateTime.AddMilliseconds(18000.0);
				break;
			default:
				break;
			}
			// DateTime subtraction ignores Kind, so the Utc-tagged epoch works here. Example:
			// Unspecified 1980-01-20 00:00:01 is 14 days after the epoch, giving week 2, day 0 and
			// TimeOfWeekMS 1000.
			TimeSpan timeSpan = dateTime - GPSDateTime.GPSStartDate;
			double dayOfWeek = (double)timeSpan.Days % 7.0;
			uint wholeDaysMS = (uint)(86400000.0 * dayOfWeek);
			this.FromGPSInternal((ushort)(timeSpan.Days / 7), wholeDaysMS + (uint)((long)timeSpan.Hours * 3600000L) + (uint)((long)timeSpan.Minutes * 60000L) + (uint)((long)timeSpan.Seconds * 1000L) + (uint)timeSpan.Milliseconds, 18);
		}
		public GPSDateTime(GPSDateTime weekTime)
		{
			if (weekTime == null)
			{
				throw new ArgumentNullException("weekTime");
			}
			this.FromGPSInternal(weekTime.Week, weekTime.TimeOfWeekMS, weekTime.UTCOffsetSecs);
		}
		public DateTime ToUTC()
		{
			DateTime result = GPSDateTime.GPSStartDateUTC;
			result = result.AddDays((double)this.Week * 7.0);
			result = result.AddMilliseconds((double)this.TimeOfWeekMS);
			return result;
		}
		public DateTime ToDateTime()
		{
			DateTime result = new DateTime(GPSDateTime.GPSStartDate.Ticks, DateTimeKind.Unspecified);
			result = result.AddDays((double)this.Week * 7.0);
			result = result.AddMilliseconds((double)this.TimeOfWeekMS);
			return result;
		}
		public static GPSDateTime FromUTC(DateTime dateTime)
		{
			return new GPSDateTime(dateTime);
		}
		public static GPSDateTime FromGPS(ushort gpsWeek, uint gpsTimeOfWeekMS, ushort utcOffset)
		{
			return new GPSDateTime(gpsWeek, gpsTimeOfWeekMS, utcOffset);
		}
		public static GPSDateTime FromGLONASSDay(ushort gpsWeek, uint gpsTimeOfWeekMS, ushort utcOffset, ushort glonassDay)
		{
			return new GPSDateTime(gpsWeek, gpsTimeOfWeekMS, utcOffset, glonassDay);
		}
		/// <summary>
		/// utcTimeOfDay packs hhmmss.sss into one number: 123456.5 gives hh 12, remainder 3456.5,
		/// mm 34, seconds 56.5, ss 56 and 500 ms. Milliseconds are truncated, and the Utc DateTime
		/// then receives the 18-second shift.
		/// </summary>
		public static GPSDateTime FromNMEAUTC(double utcTimeOfDay, byte utcDay, byte utcMonth, ushort utcYear)
		{
			byte hhUTC = (byte)(utcTimeOfDay / 10000.0);
			double minutesAndSeconds = utcTimeOfDay - (double)hhUTC * 10000.0;
			byte mmUTC = (byte)(minutesAndSeconds / 100.0);
			double seconds = minutesAndSeconds - (double)mmUTC * 100.0;
			byte ssUTC = (byte)seconds;
			ushort fracUTCsecs = (ushort)((seconds - (double)ssUTC) * 1000.0);
			return GPSDateTime.FromUTC(new DateTime((int)utcYear, (int)utcMonth, (int)utcDay, (int)hhUTC, (int)mmUTC, (int)ssUTC, (int)fracUTCsecs, DateTimeKind.Utc));
		}
		public static GPSDateTime FromSystemUTC()
		{
			// Measuring from the epoch shifted back 18 seconds has the same effect as adding 18
			// seconds to the current UTC time.
			TimeSpan timeSpan = DateTime.UtcNow - GPSDateTime.GPSStartDateUTC;
			double dayOfWeek = (double)timeSpan.Days % 7.0;
			uint timeOfWeekMS = (uint)(86400000.0 * dayOfWeek);
			return new GPSDateTime((ushort)(timeSpan.Days / 7), timeOfWeekMS + (uint)((long)timeSpan.Hours * 3600000L) + (uint)((long)timeSpan.Minutes * 60000L) + (uint)((long)timeSpan.Seconds * 1000L) + (uint)timeSpan.Milliseconds, 18);
		}
		/// <summary>
		/// Removes whole years from 1980 onward and returns the last leap year removed, or 0 below
		/// 366 days. Example: 800 days removes 1980 (434 left) and 1981 (69 left), then stops and
		/// returns 1980.
		/// </summary>
		private static uint CalculateLastLeapYear(uint gpsDays)
		{
			uint result = 0u;
			uint year = 1980u;
			uint daysLeft = gpsDays;
			while (daysLeft != 0u)
			{
				if (DateTime.IsLeapYear((int)year))
				{
					if (366u <= daysLeft)
					{
						daysLeft -= 366u;
						result = year;
						year += 1u;
					}
					else
					{
						daysLeft = 0u;
					}
				}
				else
				{
					if (365u <= daysLeft)
					{
						daysLeft -= 365u;
						year += 1u;
					}
					else
					{
						daysLeft = 0u;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Overwrites all three fields without checks; the copy and DateTime constructors go
		/// through it.
		/// </summary>
		public void FromGPSInternal(ushort gpsWeek, uint gpsTimeOfWeekMS, ushort utcOffset)
		{
			this.Week = gpsWeek;
			this.TimeOfWeekMS = gpsTimeOfWeekMS;
			this.UTCOffsetSecs = utcOffset;
		}
	}
}
