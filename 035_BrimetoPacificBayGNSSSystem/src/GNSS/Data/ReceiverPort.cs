using System;

namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    /// <summary>
    /// Abstract class for a receiver port
    /// </summary>
    public abstract class ReceiverPort : IEquatable<ReceiverPort>, ICloneable
    {
        /// <summary>
        /// enumeration of port capabilites
        /// </summary>
        [Flags]
        public enum PortCapabilitiesType
        {
            /// <summary>
            /// no capabilties
            /// </summary>
            None = 0, //No capabilities

            /// <summary>
            /// port is connected
            /// </summary>
            Connected = 1, //Port is open

            /// <summary>
            /// NMEA output
            /// </summary>
            NMEAOutput = 2, //NMEA output

            /// <summary>
            /// corrections output
            /// </summary>
            CorrectionsOutput = 4
        }

        /// <summary>
        /// index of the port that is exclusive to a collection
        /// </summary>
        public int PortIndex { get; private set; }

        /// <summary>
        /// Port Capabilities bitmask
        /// </summary>
        public PortCapabilitiesType PortCapabilities { get; set; }

        /// <summary>
        /// Constructor with a copy of another instance
        /// </summary>
        /// <param name="other">instance</param>
        protected ReceiverPort(ReceiverPort other)
        {
            // This goes through the overloaded ==, which is object.Equals(other, null), and so
            // does not invoke Equals on other.
            if (other == null)
            {
                throw new ArgumentNullException("ReceiverPort parameter is null");
            }

            // Copying the index means a clone of the same derived type always equals its source.
            PortIndex = other.PortIndex;
            PortCapabilities = other.PortCapabilities;
        }

        /// <summary>
        /// Compares two received port instances
        /// </summary>
        /// <param name="first">first instance</param>
        /// <param name="second">second instance</param>
        /// <returns>True if they match, false if they do not</returns>
        public static bool operator ==(ReceiverPort first, ReceiverPort second)
        {
            // Null on either side is handled here. Non-null operands reach the virtual
            // Equals(object).
            return object.Equals(first, second);
        }

        /// <summary>
        /// Compares two received port instances
        /// </summary>
        /// <param name="first">first instance</param>
        /// <param name="second">second instance</param>
        /// <returns>True if they do not match, false if they do</returns>
        public static bool operator !=(ReceiverPort first, ReceiverPort second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Compares this instance to the other instance
        /// </summary>
        /// <param name="other">other instance</param>
        /// <returns>True if they match, false if they do not</returns>
        public override bool Equals(object other)
        {
            return Equals(other as ReceiverPort);
        }

        /// <summary>
        /// Compares this instance to the other instance
        /// </summary>
        /// <param name="other">other instance</param>
        /// <returns>True if they match, false if they do not</returns>
        public bool Equals(ReceiverPort other)
        {
            // The overloaded == reduces to object.Equals(other, null), which is true only for null
            // and does not re-enter this method.
            if (other as ReceiverPort == (ReceiverPort)null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Ports of different derived types are never equal, even with the same index, which
            // keeps the comparison symmetric.
            if (other.GetType() != GetType())
            {
                return false;
            }

            // Only the index decides equality. Ports whose capabilities differ still compare
            // equal.
            return PortIndex == other.PortIndex;
        }

        /// <summary>
        /// Get the hash code for this instance
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Constant because equality rests only on the index. Every instance falls into the
            // same hash bucket.
            return 0;
        }

        /// <summary>
        /// Creates a copy of this instance
        /// </summary>
        /// <returns>copied instance</returns>
        public abstract object Clone();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="portIndex">port index to be assigned to this instance</param>
        protected ReceiverPort(int portIndex)
        {
            PortIndex = portIndex;
            // The index is stored as given with no range check.
            PortCapabilities = PortCapabilitiesType.None;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="portIndex">port index to be assigned to this instance</param>
        /// <param name="capabilties">bitmask of port capabilties</param>
        protected ReceiverPort(int portIndex, PortCapabilitiesType capabilties)
        {
            PortIndex = portIndex;
            // Flags may be combined, e.g. Connected | NMEAOutput gives 3.
            PortCapabilities = capabilties;
        }
    }
}
