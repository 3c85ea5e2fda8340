using System;
using System.Collections.ObjectModel;

namespace Brimeto.GNSSDirect
{
	/// <summary>
    /// Contains information about the capabilities of the connected receiver.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class ReceiverCapabilities
	{
		/// <summary>
		/// Gets or sets a value indicating whether the receiver power level is controllable for current receiver. 
		/// </summary>
		public bool PowerLevelCapable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the receiver has an internal antenna. 
		/// </summary>
		public bool HasInternalAntenna { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the receiver has an external antenna. 
		/// </summary>
		public bool HasExternalAntenna { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether multi-Hz positions are controllable for  current receiver.
		/// </summary>
		public bool MultiHzPositionsCapable { get; set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether the receiver supports RTX.
		/// </summary>
		public bool RTXCapable { get; set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether the receiver supports RTX via a satellite. 
		/// </summary>
		public bool RTXSatelliteCapable { get; set; }
		
		/// <summary>
		/// Gets a value indicating whether the receiver supports Internet. 
		/// </summary>
		public bool InternetRealtimeCapable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the receiver supports RTX correction using the Internet. 
		/// </summary>
		public bool RTXInternetCapable { get; set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether the receiver supports NTRIP correction using the Internet. 
		/// </summary>
		public bool NTRIPInternetCapable { get; set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether the receiver supports direct internet connections. 
		/// </summary>
		public bool DirectInternetCapable { get; set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether GPS satellite settings are controllable for current receiver. 
		/// </summary>
		public bool RTXSatelliteSettingsCapable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the receiver supports multiple RTX corrections streams. 
		/// </summary>
		public bool DualRTXCapable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the installation option settings are controllable for current receiver. 
		/// </summary>
		public bool InstallOptionCapable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the various configuration settings are controllable for current receiver. 
		/// </summary>
		public bool ConfigurationCapable { get; set; }

		/// <summary>
		/// Gets or sets the connected receiver port. 
		/// </summary>
		public ReceiverPort ConnectedPort { get; set; }

		/// <summary>
		/// Gets the set of available receiver ports on the connected receiver
		/// </summary>
		public ReadOnlyCollection<ReceiverPort> ReceiverPorts { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the NMEA port configuration settings are controllable for current receiver. 
		/// </summary>
		public bool NMEAPortConfigCapable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the system configuration settings are controllable for the current receiver. 
		/// </summary>
		public bool SystemConfigCapable { get; set; }

		/// <summary>
		/// Default constructor
		/// </summary>
		public ReceiverCapabilities()
		{
		}

		/// <summary>
		/// Constructing a ReceiverCapabilities object from another, by copying its values.
		/// </summary>
		/// <param name="other">Another ReceiverCapabilities object.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when the provided object is null.</exception>
		public ReceiverCapabilities( ReceiverCapabilities other )
		{
			// A null source throws ArgumentNullException with no parameter name, before any field
			// is touched.
			if ( other == null )
			{
				throw new ArgumentNullException();
			}

			// Every flag is copied one by one, so a flag added to this class stays false in copies
			// unless it is also added here.
			PowerLevelCapable = other.PowerLevelCapable;
			HasInternalAntenna = other.HasInternalAntenna;
			HasExternalAntenna = other.HasExternalAntenna;
			MultiHzPositionsCapable = other.MultiHzPositionsCapable;
			RTXCapable = other.RTXCapable;
			RTXSatelliteCapable = other.RTXSatelliteCapable;
			InternetRealtimeCapable = other.InternetRealtimeCapable;
			RTXInternetCapable = other.RTXInternetCapable;
			NTRIPInternetCapable = other.NTRIPInternetCapable;
			DirectInternetCapable = other.DirectInternetCapable;
			RTXSatelliteSettingsCapable = other.RTXSatelliteSettingsCapable;
			DualRTXCapable = other.DualRTXCapable;
			InstallOptionCapable = other.InstallOptionCapable;
			ConfigurationCapable = other.ConfigurationCapable;
			// The port and the port list are shared with the source, not cloned.
			ConnectedPort = other.ConnectedPort;
			ReceiverPorts = other.ReceiverPorts;
			NMEAPortConfigCapable = other.NMEAPortConfigCapable;
			SystemConfigCapable = other.SystemConfigCapable;
		}
	}
}
