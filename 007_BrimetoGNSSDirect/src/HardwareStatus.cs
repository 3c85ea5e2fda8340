using System;

namespace Brimeto.GNSSDirect
{
    #region HardwareStatus

    /// <summary>
    /// This is a read only list of hardware status entries.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class HardwareStatus
    {
        /// <summary>
        /// Is the receiver currently charging.
        /// </summary>
        public bool IsCharging
        {
            get; set;
        }

        /// <summary>
        /// The current percentage of the battery power in the range 0.0 - 1.0.
        /// </summary>
        public double PowerPercent
        {
            // A fraction, not a percent: 0.25 means a quarter charge.
            get; set;
        }

        /// <summary>
        /// The power percentage when the battery low message should appear.
        /// </summary>
        public double BatteryLowPercent
        {
            get; set;
        }

        /// <summary>
        /// The power percentage when the battery should be dead (device will shut down very soon)
        /// </summary>
        public double BatteryDeadPercent
        {
            get; set;
        }

        /// <summary>
        /// Is the Antenna connected?
        /// </summary>
        public bool AntennaConnected
        {
            get; set;
        }

        /// <summary>
        /// Is the current antenna the internal or the external.
        /// </summary>
        public bool ExternalAntenna
        {
            get; set;
        }

        /// <summary>
        /// Is High accuracy enabled.
        /// </summary>
        public bool HighAccuracyEnabled
        {
            get; set;
        }


        /// <summary>
        /// Constructs a HardwareStatus.
        /// </summary>
        public HardwareStatus()
        {
        }

        /// <summary>
        /// Copy constructor for HardwareStatus.
        /// </summary>
        /// <param name="other">The HardwareStatus to copy.</param>
        public HardwareStatus(HardwareStatus other)
        {
            if (other == null)
            {
                // Throws ArgumentNullException with no parameter name.
                throw new ArgumentNullException();
            }
                
            // Every property is a value type, so this is a complete copy. A property added to the
            // class must be copied here too.
            this.IsCharging = other.IsCharging;
            this.PowerPercent = other.PowerPercent;
            this.BatteryLowPercent = other.BatteryLowPercent;
            this.BatteryDeadPercent = other.BatteryDeadPercent;
            this.AntennaConnected = other.AntennaConnected;
            this.ExternalAntenna = other.ExternalAntenna;
            this.HighAccuracyEnabled = other.HighAccuracyEnabled;
        }

    }

    #endregion // HardwareStatus
}
