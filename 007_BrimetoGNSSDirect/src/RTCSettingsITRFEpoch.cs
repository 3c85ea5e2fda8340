using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// ITRF epoch settings for RTX.
    /// Typically displacement of the local phase center with respect to the center of the Earth is compensated.
    /// The formula for predicting site movements of ITRF reference stations for the following epoch can be found on the ITRF website. See http://itrf.ensg.ign.fr.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCSettingsITRFEpoch : SettingsBase, IEquatable<RTCSettingsITRFEpoch>
    {
        // private data
        private FrameFlagType _frameFlag = FrameFlagType.ITRFFixedEpoch;
        /// <summary>
        /// Defaults are a fixed-epoch frame, epoch 0, the tectonic plate enum's zero value, and
        /// ApplyFlag All.
        /// </summary>
        private short _epoch;
        private TectonicPlateType _tectonicPlate;
        private ApplyFlagType _applyFlag = ApplyFlagType.All;
        
        /// <summary>
        /// Sets the frame flag. This specifies that the epoch is initially fixed at a specified ITRF frame (usually 2000), or "floating" such that it is constantly updated with the current time.
        /// </summary>
        public FrameFlagType FrameFlag
        {
            get
            {
                return _frameFlag;
            }

            set
            {
                SetProperty(ref _frameFlag, value);
            }
        }

        /// <summary>
        /// Gets or sets the epoch.
        /// </summary>
        /// <value>The epoch.</value>
        public int Epoch
        {
            get 
            {
                return _epoch;
            }

            set
            {
                // Stored as a short but exposed as an int. For example, 2014 is kept, while 40000
                // or -40000 throws ArgumentOutOfRangeException and leaves the epoch unchanged.
                if (value >= short.MinValue && value <= short.MaxValue) 
                {
                    SetProperty(ref _epoch, (short)value);
                }
                else 
                {
                    throw new ArgumentOutOfRangeException("Epoch");
                }
            }
        }

        /// <summary>
        /// Sets the current ITRF tectonic plate number.
        /// </summary>
        public TectonicPlateType TectonicPlate
        {
            get
            {
                return _tectonicPlate;
            }

            set
            {
                SetProperty(ref _tectonicPlate, value);
            }
        }

        /// <summary>
        /// Sets which RTX data to apply to the computed position.
        /// </summary>
        public ApplyFlagType ApplyFlag
        {
            get
            {
                return _applyFlag;
            }

            set
            {
                // A uint is never negative, so only the upper bound matters: the value must fit in
                // 16 bits, 0 to 0xFFFF (65535). A negative enum value such as -1 casts to
                // 4294967295 and is rejected.
                if ((((uint)value) >= 0) && (((uint)value) <= 0xFFFF)) {
                    SetProperty(ref _applyFlag, value);
                } else {
                    throw new ArgumentOutOfRangeException("ApplyFlag");
                }
            }
        }

        /// <summary>
        /// Constructs a RTCSettingsITRFEpoch.
        /// </summary>
        public RTCSettingsITRFEpoch()
        {
        }

        /// <summary>
        /// Constructs a RTCSettingsITEF with custom frame flag, epoch, tectonic plate and apply flag.
        /// </summary>
        /// <param name="frameFlag">The frame flag.</param>
        /// <param name="epoch">The epoch.</param>
        /// <param name="tectonicPlate">The tectonic plate.</param>
        /// <param name="applyFlag">The apply flag.</param>
        public RTCSettingsITRFEpoch(FrameFlagType frameFlag, int epoch, TectonicPlateType tectonicPlate, ApplyFlagType applyFlag)
        {
            // Assigned through the setters, so the same range checks apply: an out-of-range epoch
            // or apply flag throws from this constructor.
            FrameFlag = frameFlag;
            Epoch = epoch;
            TectonicPlate = tectonicPlate;
            ApplyFlag = applyFlag;
        }

        /// <summary>
        /// Constructs a deep copy.
        /// </summary>
        /// <returns>A deep copy of this RTCSettingsITRFEpoch.</returns>
        public RTCSettingsITRFEpoch Clone()
        {
            // Rebuilt through the checking constructor from the current values; the clone carries
            // no handlers from this instance.
            return new RTCSettingsITRFEpoch(FrameFlag, Epoch, TectonicPlate, ApplyFlag);
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="RTCSettingsITRFEpoch"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Determines whether two <see cref="RTCSettingsITRFEpoch"/> objects are equal.
        /// </summary>
        /// <param name="lhs">A <see cref="RTCSettingsITRFEpoch"/> object to compare for equality.</param>
        /// <param name="rhs">Another <see cref="RTCSettingsITRFEpoch"/> object to compare for equality.</param>
        /// <returns><c>true</c> if the specified <see cref="RTCSettingsITRFEpoch"/> objects are equal;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator==(RTCSettingsITRFEpoch lhs, RTCSettingsITRFEpoch rhs)
        {
            // ReferenceEquals catches the same instance or two nulls before object.Equals does the
            // value compare.
            return ReferenceEquals(lhs, rhs) || object.Equals(lhs, rhs);
        }

        /// <summary>
        /// Determines whether two <see cref="RTCSettingsITRFEpoch"/> objects are not equal.
        /// </summary>
        /// <param name="lhs">A <see cref="RTCSettingsITRFEpoch"/> object to compare for inequality.</param>
        /// <param name="rhs">Another <see cref="RTCSettingsITRFEpoch"/> object to compare for inequality.</param>
        /// <returns><c>true</c> if the specified <see cref="RTCSettingsITRFEpoch"/> objects have different values;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator!=(RTCSettingsITRFEpoch lhs, RTCSettingsITRFEpoch rhs)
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
            return Equals(obj as RTCSettingsITRFEpoch);
        }

        /// <summary>
        /// Determines whether the specified RTCSettingsITRFEpoch is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified RTCSettingsITRFEpoch is equal to the current
        /// object; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(RTCSettingsITRFEpoch other)
        {
            // Cast to object so this is a plain reference test rather than the overloaded
            // operator.
            if ((object)other == null) {
                return false;
            }

            if ((object)this == (object)other) {
                return true;
            }

            // All four settings must match. Epoch compares the short values widened to int.
            return FrameFlag == other.FrameFlag 
                && Epoch == other.Epoch
                && TectonicPlate == other.TectonicPlate 
                && ApplyFlag == other.ApplyFlag;
        }
    }
}
