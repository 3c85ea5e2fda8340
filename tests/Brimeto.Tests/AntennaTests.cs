using System.IO;
using Brimeto.GalneNix.GNSS.Antenna;
using Xunit;

namespace Brimeto.Tests
{
	public class AntennaTests
	{
		private const string AntennaIni =
@"; antenna table
[ZEPHYR]
Name=Zephyr Geodetic
Manufacturer=Acme
CharCode=ZG
Type=41
MeasMethod0=0.0,0.1,0.0,""Bottom of mount""
MeasMethod1=0.9,0.1,0.0,""Slant""

[INCOMPLETE]
Name=No Type
Manufacturer=Acme
CharCode=NT
MeasMethod0=0,0,0,""Bottom""
";

		private const string ReceiverAntennaIni =
@"[R10]
Ant0=ZEPHYR
Ant1=INCOMPLETE
";

		private static AntennaManager ReadTables()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			File.WriteAllText(Path.Combine(folder, "antenna.ini"), AntennaIni);
			File.WriteAllText(Path.Combine(folder, "receiver_antenna.ini"), ReceiverAntennaIni);
			var manager = new AntennaManager();
			manager.Read(Path.Combine(folder, "antenna.ini"), Path.Combine(folder, "receiver_antenna.ini"));
			return manager;
		}

		[Fact]
		public void FindsAntennaByIdAndNameAndAppliesOffset()
		{
			AntennaManager manager = ReadTables();

			Assert.Equal(new[] { "Zephyr Geodetic" }, manager.GetAntennas());
			Assert.Equal(41, manager.GetAntennaTypeID("Zephyr Geodetic"));
			Assert.Equal("Zephyr Geodetic", manager.GetAntennaName(41));
			Assert.Equal(new[] { "ZEPHYR" }, manager.GetAntennas("R10"));
			Assert.Equal(new[] { "Bottom of mount", "Slant" }, manager.GetMeasurementMethodNames("Zephyr Geodetic"));

			double height = 1.5;
			manager.ApplyAntennaOffset("Zephyr Geodetic", "Slant", ref height);
			Assert.Equal(1.3, height, 9);
		}

		[Fact]
		public void UnknownAntennaOrMethodLeavesHeightUnchanged()
		{
			AntennaManager manager = ReadTables();

			Assert.Equal(-1, manager.GetAntennaTypeID("No Type"));
			Assert.Null(manager.GetAntennaName(7));
			double height = 2.0;
			manager.ApplyAntennaOffset("Zephyr Geodetic", "Missing", ref height);
			manager.ApplyAntennaOffset("Unknown", "Slant", ref height);
			Assert.Equal(2.0, height);
		}
	}
}
