namespace Brimeto.GNSSDirect
{
	/// <summary>
    /// Contains information about a given receiver. 
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class ReceiverDetails
	{
		/// <summary>
		/// Create a new ReceiverDetails object
		/// </summary>
		/// <param name="info">The ReceiverInfo for the connected receiver.</param>
		/// <param name="capabilities">The ReceiverCapabilities for the connected receiver.</param>
		public ReceiverDetails( ReceiverInfo info, ReceiverCapabilities capabilities )
		{
			// Both arguments are stored as given with no null check, so either property may be
			// null and stays tied to the caller's objects.
			Info = info;
			Capabilities = capabilities;
		}

        /// <summary>
        /// Get the ReceiverInfo.
        /// </summary>
        public ReceiverInfo Info { get; internal set; }

        /// <summary>
        /// Get the ReceiverCapabilities.
        /// </summary>
        public ReceiverCapabilities Capabilities { get; internal set; }
	}
}
