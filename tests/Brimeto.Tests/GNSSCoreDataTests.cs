using System;
using System.Text;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Xunit;

namespace Brimeto.Tests
{
	public class GNSSCoreDataTests
	{
		[Fact]
		public void GPSDateTimeAndWeekTimeConvertToAndFromUTC()
		{
			// GPS time runs 18 leap seconds ahead of UTC; week 2086 began on 2019-12-29.
			var utc = new DateTime(2020, 1, 1, 12, 34, 56, 789, DateTimeKind.Utc);
			GPSDateTime gps = GPSDateTime.FromUTC(utc);

			Assert.Equal(2086, gps.Week);
			Assert.Equal(3u * 86400000u + (12u * 3600u + 34u * 60u + 56u + 18u) * 1000u + 789u, gps.TimeOfWeekMS);
			Assert.Equal(18, gps.UTCOffsetSecs);

			IWeekTime weekTime = new WeekTime(new GPSDateTime(gps.Week, gps.TimeOfWeekMS, gps.UTCOffsetSecs));
			DateTime back = weekTime.DateTime.ToUTC();
			Assert.Equal(utc, back);
			Assert.Equal(DateTimeKind.Utc, back.Kind);

			// An unspecified kind is taken as GPS time already, so it is not shifted.
			GPSDateTime same = new GPSDateTime(gps.ToDateTime());
			Assert.Equal(gps.TimeMS, same.TimeMS);
		}

		[Theory]
		[InlineData(Augmentation.SolutionType.CarrierFixed, Augmentation.EngineType.RTK, "5")]
		[InlineData(Augmentation.SolutionType.CarrierFloat, Augmentation.EngineType.RTX, "4")]
		[InlineData(Augmentation.SolutionType.CarrierFloat, Augmentation.EngineType.SBAS, "2")]
		[InlineData(Augmentation.SolutionType.CarrierFixed, Augmentation.EngineType.None, "1")]
		[InlineData(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.None, "2")]
		public void PositionSolutionToNMEAGivesGGAWithChecksum(Augmentation.SolutionType solution, Augmentation.EngineType engine, string quality)
		{
			const double rad = Math.PI / 180.0;
			var ps = new PositionSolution
			{
				SolutionMode = PositionSolutionModeType.LatLonAlt,
				WeekTime = GPSDateTime.FromUTC(new DateTime(2020, 1, 1, 12, 34, 56, 789, DateTimeKind.Utc)),
				Position = new Position3D(-33.8568 * rad, -122.4194 * rad, 12.5, true),
				DOPInfo = new DOPInfo { HDOP = 1.2 },
				Satellites = new[] { new SVID(1, GNSSType.GPS), new SVID(5, GNSSType.GPS), new SVID(3, GNSSType.GLONASS) },
				Augmentation = new Augmentation(solution, engine, Augmentation.SourceType.None, Augmentation.OccupationType.None, Augmentation.FrequencyType.L1, Augmentation.NetworkType.None, Augmentation.RTXType.None),
			};

			string nmea = PositionSolution.ToNMEA(ps);

			string body = "GPGGA,123456.0,3351.408,S,12225.164,W," + quality + ",3,1.2,12.500,M,0,M,,";
			byte xor = 0;
			foreach (byte b in Encoding.ASCII.GetBytes(body))
				xor ^= b;
			Assert.Equal("$" + body + "*" + xor.ToString("X2") + "\r\n", nmea);

			// Without a fix there is no sentence.
			ps.SolutionMode = PositionSolutionModeType.None;
			Assert.Null(PositionSolution.ToNMEA(ps));
		}

		[Theory]
		[InlineData(false, 1, GNSSType.GPS, 1)]
		[InlineData(false, 40, GNSSType.SBAS, 127)]
		[InlineData(false, 70, GNSSType.GLONASS, 6)]
		[InlineData(false, 210, GNSSType.BeiDou, 10)]
		[InlineData(false, 100, GNSSType.Invalid, 0)]
		[InlineData(true, 40, GNSSType.BeiDou, 13)]
		[InlineData(true, 160, GNSSType.BeiDou, 2)]
		[InlineData(true, 215, GNSSType.Galileo, 5)]
		[InlineData(true, 120, GNSSType.SBAS, 120)]
		public void SVIDMapsReceiverPRNs(bool ubx, byte prn, GNSSType system, byte systemPRN)
		{
			SVID id = ubx ? SVID.GetFromUBXPRN(prn) : SVID.GetFromNMEAPRN(prn);

			Assert.Equal(system, id.System);
			Assert.Equal(systemPRN, id.PRN);
			Assert.Equal(system != GNSSType.Invalid, id.IsValid);
		}

		[Theory]
		[InlineData(1, GNSSType.GPS)]
		[InlineData(120, GNSSType.SBAS)]
		[InlineData(193, GNSSType.QZSS)]
		public void SVIDBitmapIndexStartsAtZeroInEachSystem(byte prn, GNSSType system)
		{
			Assert.Equal(0u, SVID.GetBitmap(new SVID(prn, system)));
		}
	}
}
