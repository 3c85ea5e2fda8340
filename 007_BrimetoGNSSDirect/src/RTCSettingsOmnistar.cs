using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// RTX Omnistar settings. Contains the omnistar service settings.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCSettingsOmniSTAR : SettingsBase, IEquatable<RTCSettingsOmniSTAR>
    {
        // private data
        private OmniSTARServiceType _service;
        private OmniSTARSatelliteType _satellite;
        /// <summary>
        /// Kept in unsigned fields but exposed as long and int, so callers work with signed types
        /// while the setters enforce the unsigned range.
        /// </summary>
        private uint _frequencyHz;
        private ushort _dataRate;

        /// <summary>
        /// Sets the OmniSTAR service.
        /// </summary>
        public OmniSTARServiceType Service
        {
            get
            {
                return _service;
            }

            set
            {
                SetProperty(ref _service, value);
            }
        }

        /// <summary>
        /// Sets the OmniSTAR satellite.
        /// </summary>
        public OmniSTARSatelliteType Satellite
        {
            get
            {
                return _satellite;
            }

            set
            {
                SetProperty(ref _satellite, value);
            }
        }

        /// <summary>
        /// Sets the OmniSTAR frequency.
        /// </summary>
        public long FrequencyHz
        {
            get
            {
                return _frequencyHz;
            }

            set
            {
                // Accepts 0 through 4294967295 (uint.MaxValue). For example, -1 or 4294967296
                // throws ArgumentOutOfRangeException and keeps the old value.
                if (value >= 0 && value <= uint.MaxValue) {
                    SetProperty(ref _frequencyHz, (uint)value);
                } else {
                    throw new ArgumentOutOfRangeException("FrequencyHz");
                }
            }
        }

        /// <summary>
        /// Sets the OmniSTAR data rate.
        /// </summary>
        public int DataRate
        {
            get
            {
                return _dataRate;
            }

            set
            {
                // Accepts 0 through 65535. For example, 9600 is kept, while 70000 or -1 throws and
                // keeps the old value.
                if (value >= 0 && value <= ushort.MaxValue) {
                    SetProperty(ref _dataRate, (ushort)value);
                } else {
                    throw new ArgumentOutOfRangeException("DataRate");
                }
            }
        }

        /// <summary>
        /// Constructs a RTCSettingsOmnistar.
        /// </summary>
        public RTCSettingsOmniSTAR()
        {
        }

        /// <summary>
        /// Constructs a RTCSettingsOmnistar with custom service, satellite, frequency and data rate.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="satellite">The satellite.</param>
        /// <param name="frequencyHz">The frequency in hertz.</param>
        /// <param name="dataRate">The data rate.</param>
        public RTCSettingsOmniSTAR(OmniSTARServiceType service, OmniSTARSatelliteType satellite, long frequencyHz, int dataRate)
        {
            // The setters run the range checks, so an out-of-range frequency or data rate throws
            // from this constructor.
            Service = service;
            Satellite = satellite;
            FrequencyHz = frequencyHz;
            DataRate = dataRate;
        }
        
        /// <summary>
        /// Constructs a deep copy.
        /// </summary>
        /// <returns>A deep copy of this RTCSettingsOmniSTAR.</returns>
        public RTCSettingsOmniSTAR Clone()
        {
            // The copy passes through the checking constructor; the current values were already
            // accepted by the same checks.
            return new RTCSettingsOmniSTAR(Service, Satellite, FrequencyHz, DataRate);
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="RTCSettingsOmniSTAR"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Every instance hashes to 0, so equal instances always share a hash code.
            return 0;
        }
        /// <summary>
        /// Determines whether two <see cref="RTCSettingsOmniSTAR"/> objects are equal.
        /// </summary>
        /// <param name="lhs">A <see cref="RTCSettingsOmniSTAR"/> object to compare for equality.</param>
        /// <param name="rhs">Another <see cref="RTCSettingsOmniSTAR"/> object to compare for equality.</param>
        /// <returns><c>true</c> if the specified <see cref="RTCSettingsOmniSTAR"/> objects are equal;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator==(RTCSettingsOmniSTAR lhs, RTCSettingsOmniSTAR rhs)
        {
            // object.Equals settles null cases first, then calls Equals(object).
            return object.Equals(lhs, rhs);
        }

        /// <summary>
        /// Determines whether two <see cref="RTCSettingsOmniSTAR"/> objects are not equal.
        /// </summary>
        /// <param name="lhs">A <see cref="RTCSettingsOmniSTAR"/> object to compare for inequality.</param>
        /// <param name="rhs">Another <see cref="RTCSettingsOmniSTAR"/> object to compare for inequality.</param>
        /// <returns><c>true</c> if the specified <see cref="RTCSettingsOmniSTAR"/> objects have different values;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator!=(RTCSettingsOmniSTAR lhs, RTCSettingsOmniSTAR rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The object to compare with the current object. </param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object"/> is equal to the current <see cref="object"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as RTCSettingsOmniSTAR);
        }

        /// <summary>
        /// Determines whether the specified RTCSettingsOmnistar is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified RTCSettingsOmnistar is equal to the current
        /// object; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(RTCSettingsOmniSTAR other)
        {
            // Cast to object so this is a plain reference test rather than the overloaded
            // operator.
            if ((object)other == null) {
                return false;
            }

            if ((object)this == (object)other) {
                return true;
            }

            // All four settings must match, the frequency compared as the widened uint.
            return Service == other.Service 
                && Satellite == other.Satellite 
                && FrequencyHz == other.FrequencyHz 
                && DataRate == other.DataRate;
        }
    }
}
