using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Provides information on the OmniSTAR status.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCStatusOmniSTAR
    {
        /// <summary>
        /// Gets the OmniSTAR service activated.
        /// </summary>
        /// <remarks>Return the OmniSTAR service currently in use.</remarks>
        public OmniSTARServiceType Service
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the current status of the OmniSTAR subscription.
        /// </summary>
        /// <remarks> return status of this instance. </remarks>
        public OmniSTARStatusType Status
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the satellite in use.
        /// </summary>
        /// <remarks>return the satellite ID of the OmniSTAR satellite currently in use</remarks>
        public OmniSTARSatelliteType SVID
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the frequency.
        /// </summary>
        /// <value>The OmniSTAR frequency, in Hz.</value>
        public long FrequencyHz
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the data rate.
        /// </summary>
        /// <value>The OmniSTAR data rate, in bits per second.</value>
        public int DataRate
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the SNR ratio of the OmniSTAR signal.
        /// </summary>
        /// <value>The OmniSTAR signal-to-noise ratio in dB or 0 if no value is cached on the device, or when unsupported.</value>
        public double SNR
        {
            get;
            internal set;
        }

        /// <summary>
        /// Copy constructor for RTCStatusOmniSTAR.
        /// </summary>
        /// <param name="other">The RTCStatusOmniSTAR to copy.</param>
        public RTCStatusOmniSTAR(RTCStatusOmniSTAR other)
        {
            if (other == null)
            {
                throw new ArgumentNullException();
            }
            
            // Assignment order has no effect; each target is a plain auto-property, and all are
            // value types.
            this.Status = other.Status;
            this.Service = other.Service;
            this.SVID = other.SVID;
            this.FrequencyHz = other.FrequencyHz;
            this.DataRate = other.DataRate;
            this.SNR = other.SNR;
        }

        internal RTCStatusOmniSTAR()
        {
            // Defaults describe an idle service: off, no status, automatic satellite choice, and
            // zero frequency, rate and SNR.
            this.Service = OmniSTARServiceType.Off;
            this.Status = OmniSTARStatusType.None;
            this.SVID = OmniSTARSatelliteType.AutoSelect;
            this.FrequencyHz = 0;
            this.DataRate = 0;
            this.SNR = 0;
        }
    }
}
