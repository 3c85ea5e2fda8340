// Plain stand-in for the OS location service (the host's own position source, which the client
// library's LocationServicesProvider reads for "loc:"/"location:" connections). This machine has
// no such service, so this stand-in only reports the positions it is given: one position a line,
// "latitude,longitude,altitude[,horizontalAccuracy[,speed[,course]]]" (degrees, metres, m/s,
// degrees; invariant culture; lines starting with '#' are skipped), read from the file named by
// LocationWatcher.PositionsFile, which defaults to the GNSS_LOCATION_FILE environment variable.
// Start reports Ready and then the positions in order, one each Interval, or Disabled when there
// is none to report. Written from the calls of 008's LocationServicesProvider.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace OSLocationService
{
	public enum LocationStatus
	{
		Disabled,
		Ready
	}

	public sealed class LocationReading
	{
		public DateTime TimestampUtc { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public double HorizontalAccuracy { get; set; } = double.NaN;
		public double Speed { get; set; } = double.NaN;
		public double Course { get; set; } = double.NaN;
	}

	public sealed class LocationWatcher : IDisposable
	{
		public static string PositionsFile { get; set; } = Environment.GetEnvironmentVariable("GNSS_LOCATION_FILE");

		public static TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(1);

		private readonly object _sync = new object();
		private Timer _timer;
		private bool _started;
		private List<LocationReading> _readings;
		private int _next;

		public event Action<LocationStatus> StatusChanged;
		public event Action<LocationReading> PositionChanged;

		public LocationStatus Status { get; private set; } = LocationStatus.Disabled;

		public void Start()
		{
			lock (_sync)
			{
				if (_started)
					return;
				_started = true;
				_readings = Read(PositionsFile);
				_next = 0;
				Status = _readings.Count > 0 ? LocationStatus.Ready : LocationStatus.Disabled;
			}
			StatusChanged?.Invoke(Status);
			lock (_sync)
			{
				if (_started && Status == LocationStatus.Ready && _timer == null)
					_timer = new Timer(OnTick, null, TimeSpan.Zero, Interval);
			}
		}

		public void Stop()
		{
			bool wasReady;
			lock (_sync)
			{
				wasReady = Status == LocationStatus.Ready;
				_started = false;
				_timer?.Dispose();
				_timer = null;
				Status = LocationStatus.Disabled;
			}
			if (wasReady)
				StatusChanged?.Invoke(LocationStatus.Disabled);
		}

		public void Dispose()
		{
			Stop();
		}

		private void OnTick(object state)
		{
			LocationReading reading;
			lock (_sync)
			{
				if (_timer == null || _next >= _readings.Count)
					return;
				reading = _readings[_next++];
				reading.TimestampUtc = DateTime.UtcNow;
			}
			PositionChanged?.Invoke(reading);
		}

		private static List<LocationReading> Read(string path)
		{
			var readings = new List<LocationReading>();
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return readings;
			foreach (string line in File.ReadAllLines(path))
			{
				string text = line.Trim();
				if (text.Length == 0 || text.StartsWith("#"))
					continue;
				string[] f = text.Split(',');
				if (f.Length < 3 || f.Take(6).Any(v => !double.TryParse(v, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _)))
					continue;
				var reading = new LocationReading
				{
					Latitude = Parse(f[0]),
					Longitude = Parse(f[1]),
					Altitude = Parse(f[2])
				};
				if (f.Length > 3) reading.HorizontalAccuracy = Parse(f[3]);
				if (f.Length > 4) reading.Speed = Parse(f[4]);
				if (f.Length > 5) reading.Course = Parse(f[5]);
				readings.Add(reading);
			}
			return readings;
		}

		private static double Parse(string value)
		{
			return double.Parse(value.Trim(), CultureInfo.InvariantCulture);
		}
	}
}
