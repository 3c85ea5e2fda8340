using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Provides status information about the RTC ITRF epoch used.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCStatusITRFEpoch
    {
        /// <summary>
        /// Gets the current frame flag.
        /// </summary>
        public long FrameFlag
        {
            // Reported as a long, unlike the enum and short types in RTCSettingsITRFEpoch, so
            // convert before comparing a status with settings.
            get;
            internal set;
        }

        /// <summary>
        /// Gets the current epoch.
        /// </summary>
        public long Epoch
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the determined tectonic plate.
        /// </summary>
        public long TectonicPlate
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the velocity of the determined tectonic plate in the X direction.
        /// </summary>
        public double VelocityX
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the velocity of the determined tectonic plate in the Y direction.
        /// </summary>
        public double VelocityY
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the velocity of the determined tectonic plate in the Z direction.
        /// </summary>
        public double VelocityZ
        {
            get;
            internal set;
        }

        /// <summary>
        /// Copy constructor for RTCStatusITRFEpoch.
        /// </summary>
        /// <param name="other">The RTCStatusITRFEpoch to copy.</param>
        public RTCStatusITRFEpoch(RTCStatusITRFEpoch other)
        {
            if (other == null)
            {
                throw new ArgumentNullException();
            }

            // All members are value types, so this is a complete copy.
            this.FrameFlag = other.FrameFlag;
            this.Epoch = other.Epoch;
            this.TectonicPlate = other.TectonicPlate;
            this.VelocityX = other.VelocityX;
            this.VelocityY = other.VelocityY;
            this.VelocityZ = other.VelocityZ;
        }

        internal RTCStatusITRFEpoch()
        {
            // Every field starts at zero until the receiver reports values.
            this.FrameFlag = 0;
            this.Epoch = 0;
            this.TectonicPlate = 0;
            this.VelocityX = 0;
            this.VelocityY = 0;
            this.VelocityZ = 0;
        }
    }
}
