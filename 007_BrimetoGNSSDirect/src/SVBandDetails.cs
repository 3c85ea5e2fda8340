namespace Brimeto.GNSSDirect 
{
	/// <summary>
	/// Contains status details about a frequency band.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class SVBandDetails
	{
		/// <summary>
        /// The signal to noise ratio.
        /// </summary>
        public double SNR { get; internal set; }

        /// <summary>
        /// If true, then this band is being tracked.
        /// </summary>
        public bool IsTracking { get; internal set; }

        /// <summary>
        /// If true, the satellite than transmitted this band is also being tracked at the base receiver.  Only valid when 
        /// is IsTracking is true.
        /// </summary>
        public bool IsTrackingAtBase { get; internal set; }

		/// <summary>
		/// Constructing a SVBandDetails object from another, by copying its values.
		/// </summary>
		/// <param name="other">Another SVBandDetails object.</param>
		public SVBandDetails( SVBandDetails other )
		{
            // There is no null check, so a null source throws NullReferenceException here.
            SNR = other.SNR;
			IsTracking = other.IsTracking;
			IsTrackingAtBase = other.IsTrackingAtBase;
		}

		/// <summary>
		/// Constructing a SVBandDetails object given its snr, and if it's being tracked or not.
		/// </summary>
		/// <param name="snr">The signal to noise ratio.</param>
		/// <param name="isTracking">If true, then this band is being tracked.</param>
		/// <param name="isTrackingAtBase">If true, then the satellite this band was transmitted by is also being tracked at the base.  Only valid if isTracking is true.</param>
		internal SVBandDetails( double snr, bool isTracking, bool isTrackingAtBase )
		{
			// IsTrackingAtBase is stored even when isTracking is false, although it only has
			// meaning while tracking.
			SNR = snr;
			IsTracking = isTracking;
			IsTrackingAtBase = isTrackingAtBase;
		}
	}
}
