using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// Contains a set of NMEA output settings, together with a port
	/// </summary>
	[CLSCompliantEx(true)]
	public sealed class NMEAOutputSettings
	{
		/// <summary>
		/// The NMEA version with which to use to output NMEA information
		/// </summary>
		public enum NMEAOutputVersion
		{
			/// <summary>
			/// Use the legacy NMEA output (v0.0)
			/// </summary>
			Legacy = 0,

			/// <summary>
			/// Use NMEA version 4.10
			/// </summary>
			V410 = 1
		}

		#region Public Properties

		/// <summary>
		/// Gets a receiver port with which to set the settings
		/// </summary>
		public ReceiverPort Port { get; private set; }

		/// <summary>
		/// Gets a values indicating the NMEA version to use to display the information on the port
		/// </summary>
		public NMEAOutputVersion Version { get; private set; }

		/// <summary>
		/// Gets a collection of log settings to send to the receiver.
		/// </summary>
		public ReadOnlyCollection<NMEAOutputSettingsItem> Items { get; private set; }

		#endregion Public Properties

		#region Constructors

		/// <summary>
		/// Creates a new instance of the NMEAOutputSettings class
		/// </summary>
		/// <param name="port">The port to which to output</param>
		/// <param name="version">The NMEA version with which to output information</param>
		/// <param name="items">The list of items to output</param>
		public NMEAOutputSettings( ReceiverPort port, NMEAOutputVersion version, List<NMEAOutputSettingsItem> items )
		{
			Port = port;
			Version = version;
			// The list is wrapped, not copied, so later changes to the caller's list show through
			// Items. A null list throws ArgumentNullException.
			Items = new ReadOnlyCollection<NMEAOutputSettingsItem>( items );
		}

		/// <summary>
		/// Instantiates a new instance of the NMEAOutputSettings class by copying first object
		/// </summary>
		/// <param name="other">The NMEAOutputSettings object from which to construct this object from.</param>
		public NMEAOutputSettings( NMEAOutputSettings other )
		{
			if (other == null )
			{
				throw new ArgumentNullException( "other" );
			}

			// The port is shared with the source, not cloned.
			Port = other.Port;
			Version = other.Version;

			// Copying into an array cuts the link to the source list, but the item objects are
			// still shared. A source with null Items throws.
			NMEAOutputSettingsItem[] items = new NMEAOutputSettingsItem[ other.Items.Count ];
			other.Items.CopyTo( items, 0 );
			Items = new ReadOnlyCollection<NMEAOutputSettingsItem>( items );
		}

		/// <summary>
		/// Clone the NMEAOutputSettings object
		/// </summary>
		/// <returns>A new instance of the NMEAOutputSettings class.</returns>
		public NMEAOutputSettings Clone()
		{
			// Gives the same depth of copy as the copy constructor.
			return new NMEAOutputSettings( this );
		}

		#endregion Constructors
	}
}
