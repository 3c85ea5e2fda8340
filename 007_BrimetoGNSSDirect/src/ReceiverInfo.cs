using System;

namespace Brimeto.GNSSDirect 
{
	/// <summary>
    /// Contains information specific to the given receiver.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class ReceiverInfo
	{
		/// <summary>
		/// The Device ID. This ID uniquely identifies the device. 
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the ReceiverID as a byte.
        /// </summary>
        public int ReceiverID { get; set; }

        /// <summary>
        /// Gets or sets the Serial ID of the receiver.
        /// </summary>
        public string SerialID { get; set; }

		/// <summary>
		/// Gets a structure containing the receiver firmware version.
        /// </summary>
        public VersionInfo ProductVersion { get; set; }

		/// <summary>
		/// Gets the alpha/beta software firmware state of the receiver.
		/// </summary>
		public bool AlphaBetaFirmware { get; set; }

		/// <summary>
		/// Gets a structure containing the receiver alpha/beta firmware version.
		/// </summary>
		public VersionInfo AlphaBetaVersion { get; set; }

		/// <summary>
		/// Default constructor
		/// </summary>
		public ReceiverInfo()
		{
			// Construct with a reasonable initial value
			ReceiverID = 0xFF;
		}

		/// <summary>
		/// Constructing a ReceiverInfo object from another, by copying its values.
		/// </summary>
		/// <param name="other">Another ReceiverInfo object.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when the provided object is null.</exception>
		public ReceiverInfo( ReceiverInfo other )
		{
			// A null source throws ArgumentNullException before anything is copied.
			if ( other == null )
			{
				throw new ArgumentNullException();
			}

			// ReceiverID is copied as is, including the 0xFF value that the default constructor
			// sets.
			DeviceID = other.DeviceID;
			ReceiverID = other.ReceiverID;
			SerialID = other.SerialID;
			// Both VersionInfo references are shared with the source, not cloned.
			ProductVersion = other.ProductVersion;
			AlphaBetaFirmware = other.AlphaBetaFirmware;
			AlphaBetaVersion = other.AlphaBetaVersion;
		}
	}
}
