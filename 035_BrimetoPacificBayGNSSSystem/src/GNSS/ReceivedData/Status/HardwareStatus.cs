using System;
using System.Diagnostics.CodeAnalysis;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

namespace Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status
{
    /// <summary>
    /// Status of hardware
    /// </summary>
    [SuppressMessage("Design", "CA1046:Do not overload operator equals on reference types", Justification = "Already overridden Equals from Object")]
    [SuppressMessage("Design", "CA1036:Override methods on comparable types", Justification = "Adding override GetHashCode, however it is never used")]
    public sealed class HardwareStatus : IHardwareStatus, IEquatable<IHardwareStatus>, IEquatable<HardwareStatus>
    {
        /// <summary>
        /// Gets or sets a value indicating whether the receiver power is connected to an external power source
        /// </summary>
        public bool IsCharging { get; set; }

        /// <summary>
        /// Gets or sets the percentage power remaining
        /// </summary>
        public double PowerPercent { get; set; }

        /// <summary>
        /// Gets or sets the percentage power that indicates a low battery
        /// </summary>
        public double BatteryLowPercent { get; set; }

        /// <summary>
        /// Gets or sets the percentage power that indicates a dead battery
        /// </summary>
        public double BatteryDeadPercent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the antenna is connected to the receiver
        /// </summary>
        public bool AntennaConnected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the antenna is connected to an external antenna or internal to the receiver
        /// </summary>
        public bool ExternalAntenna { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the high accuracy tracking is enabled or not
        /// </summary>
        public bool HighAccuracyEnabled { get; set; }

        /// <summary>
        /// Constructor for Creating HardwareStatus
        /// </summary>
        public HardwareStatus()
        {
            // Every field starts at zero or false, so two freshly constructed instances compare
            // equal.
            IsCharging = false;
            PowerPercent = 0.0;
            BatteryLowPercent = 0.0;
            BatteryDeadPercent = 0.0;

            AntennaConnected = false;
            ExternalAntenna = false;
            HighAccuracyEnabled = false;
        }

        /// <summary>
        /// Compares any HardwareStatus parameters that implement IHardwareStatus
        /// </summary>
        /// <param name="first">First HardwareStatus parameter</param>
        /// <param name="second">Second HardwareStatus parameter that implements IHardwareStatus</param>
        /// <returns>True if they are equal, false if they are not</returns>
        public static bool operator ==(HardwareStatus first, IHardwareStatus second)
        {
            // object.Equals returns true when both sides are null and false when only one is.
            // Otherwise it calls the virtual Equals(object), so this operator never calls itself.
            return object.Equals(first, second);
        }

        /// <summary>
        /// Compares any HardwareStatus parameters that implement IHardwareStatus
        /// </summary>
        /// <param name="first">First HardwareStatus parameter</param>
        /// <param name="second">Second HardwareStatus parameter that implements IHardwareStatus</param>
        /// <returns>True if they do not equal, false if they equal</returns>
        public static bool operator !=(HardwareStatus first, IHardwareStatus second)
        {
            // Defined as the negation of == so the two operators always agree, including on null
            // operands.
            return !(first == second);
        }

        /// <summary>
        /// Checks if this instance equals the other instance
        /// </summary>
        /// <param name="other">Other instance to check</param>
        /// <returns>True if they match, false if they do not</returns>
        public override bool Equals(object other)
        {
            // The "as" cast gives null for anything that is not an IHardwareStatus, and that null
            // then compares unequal.
            return this.Equals(other as IHardwareStatus);
        }

        /// <summary>
        /// Checks if this instance equals the other instance
        /// </summary>
        /// <param name="other">Other instance to check</param>
        /// <returns>True if they match, false if they do not</returns>
        public bool Equals(HardwareStatus other)
        {
            // Routed through the interface overload so a HardwareStatus compares the same way as
            // any other IHardwareStatus.
            return this.Equals(other as IHardwareStatus);
        }

        /// <summary>
        /// Checks if this instance equals the other instance
        /// </summary>
        /// <param name="other">Other instance to check</param>
        /// <returns>True if they match, false if they do not</returns>
        public bool Equals(IHardwareStatus other)
        {
            // The static type here is the interface, which the operator overloads above cannot
            // take on their left side. So this is a plain reference test and does not recurse.
            if (other == null)
            {
                return false;
            }

            // Short-circuits self-comparison. This also keeps an instance equal to itself when
            // PowerPercent is NaN.
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Doubles are compared exactly, so 50.0 and 50.000001 are unequal. Every property
            // takes part in equality.
            return this.IsCharging == other.IsCharging &&
                this.PowerPercent == other.PowerPercent &&
                this.BatteryLowPercent == other.BatteryLowPercent &&
                this.BatteryDeadPercent == other.BatteryDeadPercent &&
                this.AntennaConnected == other.AntennaConnected &&
                this.HighAccuracyEnabled == other.HighAccuracyEnabled &&
                this.ExternalAntenna == other.ExternalAntenna;
        }

        /// <summary>
        /// Gets the Hash code of this instance
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // A constant keeps the hash consistent with Equals even though every compared property
            // is mutable. Equal instances can never hash differently.
            return 0;
        }

        /// <summary>
        /// Create a clone for HardwareStatus interface
        /// </summary>
        /// <returns>Deep copy</returns>
        public object Clone()
        {
            // All members are value types, so the copy shares no state with this instance.
            return new HardwareStatus(this);
        }

        /// <summary>
        /// Copy constructor that performs a deep copy
        /// </summary>
        /// <param name="other">Instance to copy from</param>
        private HardwareStatus(HardwareStatus other)
        {
            // This calls the overloaded !=, which reaches object.Equals(other, null) and returns
            // without calling back into Equals.
            if (other != null)
            {
                // reference types
                // none to copy

                // value types
                this.IsCharging = other.IsCharging;
                this.PowerPercent = other.PowerPercent;
                this.BatteryLowPercent = other.BatteryLowPercent;
                this.BatteryDeadPercent = other.BatteryDeadPercent;
                this.AntennaConnected = other.AntennaConnected;
                this.ExternalAntenna = other.ExternalAntenna;
                this.HighAccuracyEnabled = other.HighAccuracyEnabled;
            }
            else
            {
                throw new ArgumentNullException("HardwareStatus parameter is null");
            }
        }
    }
}
