using System;
using Brimeto.PacificBay.GNSS.Core.Data;
using OSLocationService;

namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// Reads positions from the OS location service for "loc" and "location" connections. It is
    /// connected while the service is ready, and keeps the last week time and position.
    /// </summary>
    internal class LocationServicesProvider : ILocationServiceProvider
    {
        /// <summary>
        /// The serial ID by which the app tells a location services source from a receiver.
        /// </summary>
        internal const string LocationServicesSerialID = "06CFC35B-FAB0-47D7-9266-BC340629A99C";

        private LocationWatcher _watcher;

        public event Action Connected;
        public event Action Disconnected;
        public event Action<WeekTime> WeekTimeChanged;
        public event Action<PositionSolution> PositionChanged;
        public event Action<TrackingState> TrackingStateChanged;

        public bool IsConnected { get; private set; }
        public ReceiverDetails Details { get; private set; }
        public HardwareStatus HardwareStatus { get; private set; }
        public WeekTime WeekTime { get; private set; }
        public TrackingState TrackingState { get; private set; }
        public PositionSolution PositionSolution { get; private set; }

        public void Start()
        {
            if (_watcher != null)
                return;

            _watcher = new LocationWatcher();
            _watcher.StatusChanged += OnStatusChanged;
            _watcher.PositionChanged += OnPositionChanged;
            _watcher.Start();
        }

        public void Stop()
        {
            LocationWatcher watcher = _watcher;
            _watcher = null;
            if (watcher != null)
            {
                watcher.PositionChanged -= OnPositionChanged;
                watcher.StatusChanged -= OnStatusChanged;
                watcher.Dispose();
            }
            OnStatusChanged(LocationStatus.Disabled);
        }

        public void Dispose()
        {
            Stop();
        }

        private void OnStatusChanged(LocationStatus status)
        {
            if (status == LocationStatus.Ready && !IsConnected)
            {
                Details = new ReceiverDetails(
                    new ReceiverInfo { DeviceID = "Location Services", SerialID = LocationServicesSerialID, ProductVersion = new VersionInfo(0, null) },
                    new ReceiverCapabilities());
                IsConnected = true;
                Connected?.Invoke();
            }
            else if (status == LocationStatus.Disabled && IsConnected)
            {
                IsConnected = false;
                Disconnected?.Invoke();
            }
        }

        /// <summary>
        /// The OS location service gives degrees; positions and headings from the GNSS engine are
        /// in radians, as the app reads them, so the angles are converted.
        /// </summary>
        private void OnPositionChanged(LocationReading reading)
        {
            const double radiansPerDegree = Math.PI / 180.0;
            GPSDateTime time = GPSDateTime.FromUTC(reading.TimestampUtc);
            WeekTime weekTime = new WeekTime(time.Week, time.TimeOfWeekMS, time.UTCOffsetSecs);

            PositionSolution solution = new PositionSolution
            {
                WeekTime = weekTime,
                SolutionMode = PositionSolutionModeType.LatLonAlt,
                Position = new Position3D(reading.Latitude * radiansPerDegree, reading.Longitude * radiansPerDegree, reading.Altitude, true),
                Velocity2D = double.IsNaN(reading.Speed) ? null : new Axis2D(reading.Speed, 0),
                Heading = double.IsNaN(reading.Course) ? null : new Heading(reading.Course * radiansPerDegree, reading.Course * radiansPerDegree),
                CEA = double.IsNaN(reading.HorizontalAccuracy) ? null : new Axis2D(reading.HorizontalAccuracy, double.NaN)
            };

            WeekTime = weekTime;
            PositionSolution = solution;
            WeekTimeChanged?.Invoke(weekTime);
            PositionChanged?.Invoke(solution);
        }
    }
}
