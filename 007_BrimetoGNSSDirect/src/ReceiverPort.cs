using System;

namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// Provides a definition of a receiver port
	/// </summary>
	public abstract class ReceiverPort : IEquatable<ReceiverPort>
	{

		/// <summary>
		/// Contains a set of flags defining the capabilities of the port
		/// </summary>
		[Flags]
		public enum PortCapabilitiesType
		{
			/// <summary>
			/// No specific capabalities have been specified or retrieved
			/// </summary>
			None = 0,

			/// <summary>
			/// Whether a connection is available on the given port
			/// </summary>
			Connected = 1 << 0,

			/// <summary>
			/// Whether an connection exists on the port and is outputting NMEA data
			/// </summary>
			NMEAOutput = 1 << 1
		}

		#region Public Properties

		/// <summary>
		/// Gets the port index
		/// </summary>
		public int PortIndex { get; private set; }

		/// <summary>
		/// Gets the capabilities of the port
		/// </summary>
		public PortCapabilitiesType PortCapabilities { get; private set; }

		#endregion Public Properties

		#region Constructors

		/// <summary>
		/// Constructs a ReceiverPort from an existing one
		/// </summary>
		/// <param name="other">An existing ReceiverPort object</param>
		/// <exception cref="System.ArgumentNullException">Thrown when trying to construct from a null Port object.</exception>
		protected ReceiverPort( ReceiverPort other )
		{
			// The message string goes into the paramName slot of ArgumentNullException.
			if ( other == null )
			{
				throw new ArgumentNullException( "ReceiverPort parameter is null" );
			}

			// Only the index is copied. PortCapabilities keeps its default of None, whatever the
			// source port had.
			PortIndex = other.PortIndex;
		}

		#endregion Constructors

		#region Operators

		/// <summary>
		/// Determines if two <see cref="ReceiverPort"/> objects are equal.
		/// </summary>
		/// <param name="first">First ReceiverPort object.</param>
		/// <param name="second">Second ReceiverPort object.</param>
		/// <returns>True if the objects are equal; false otherwise.</returns>
		public static bool operator ==( ReceiverPort first, ReceiverPort second )
		{
			// object.Equals returns true when both are null, false when only one is null, and
			// otherwise calls the virtual Equals.
			return object.Equals( first, second );
		}

		/// <summary>
		/// Determines if two <see cref="ReceiverPort"/> objects are not equal.
		/// </summary>
		/// <param name="first">First ReceiverPort object.</param>
		/// <param name="second">Second ReceiverPort object.</param>
		/// <returns>True if the objects are not equal; false otherwise.</returns>
		public static bool operator !=( ReceiverPort first, ReceiverPort second )
		{
			// Defined through == so the two operators can never disagree.
			return !( first == second );
		}

		/// <summary>
		/// Determines if the specified object is equal to the current object.
		/// </summary>
		/// <param name="other">The object to compare with the current object.</param>
		/// <returns>True if the specified object is equal to the current object; otherwise, false.</returns>
		public override bool Equals( object other )
		{
			// A non-port object becomes null here, which the typed Equals treats as not equal.
			return Equals( other as ReceiverPort );
		}

		/// <summary>
		/// Determines whether the specified <see cref="ReceiverPort"/> object is equal to the current object.
		/// </summary>
		/// <param name="other">The <see cref="ReceiverPort"/> object to compare with the current object.</param>
		/// <returns>True if the specified <see cref="ReceiverPort"/> object is equal to the current object; otherwise, false.</returns>
		public bool Equals( ReceiverPort other )
		{
			// The cast to object stops this from calling the overloaded == and recursing forever.
			if ( (object)other == null )
			{
				return false;
			}

			// Same instance is equal, which skips the type and index checks.
			if ( (object)this == (object)other )
			{
				return true;
			}

			// The runtime type counts, so a serial port and a USB port with the same index are not
			// equal.
			if ( GetType() != other.GetType() )
			{
				return false;
			}

			// Capabilities play no part, so one port with Connected and one with None still
			// compare equal.
			return PortIndex == other.PortIndex;
		}

		/// <summary>
		/// Serves as a hash function for a single instance of <see cref="ReceiverPort"/>.
		/// </summary>
		/// <returns>A hash code for the current instance of the <see cref="ReceiverPort"/> object.</returns>
		public override int GetHashCode()
		{
			// The hash uses only PortIndex, which matches Equals. Ports of different types with
			// the same index share a hash but stay unequal.
			return PortIndex;
		}

        #endregion Operators

		#region Internal constructors

		/// <summary>
		/// Constructs a ReceiverPort from a port index
		/// </summary>
		/// <param name="portIndex">The port index</param>
		protected ReceiverPort( int portIndex )
		{
			// Ports built this way report no capabilities until a subclass or copy sets them.
			PortIndex = portIndex;
			PortCapabilities = PortCapabilitiesType.None;
		}

		/// <summary>
		/// Constructs ReceiverPort from a port index and capabilities
		/// </summary>
		/// <param name="portIndex">The port index</param>
		/// <param name="capabilties">The port capabilities</param>
		protected ReceiverPort( int portIndex, PortCapabilitiesType capabilties )
		{
			// The flags are stored unchecked, so any combination of bits, including undefined
			// ones, is kept.
			PortIndex = portIndex;
			PortCapabilities = capabilties;
		}

		#endregion Internal constructors
	}

	/// <summary>
	/// Defines a serial port on a receiver
	/// </summary>
	public class SerialReceiverPort : ReceiverPort
	{
		/// <summary>
		/// Initializes a new instance of the SerialReceiverPort class.
		/// </summary>
		/// <param name="portIndex">The port index</param>
		public SerialReceiverPort( int portIndex ) : base( portIndex )
		{
		}

		/// <summary>
		/// Initializes a new instance of the SerialReceiverPort class.
		/// </summary>
		/// <param name="portIndex">The port index.</param>
		/// <param name="capabilties">The port capabilities.</param>
		public SerialReceiverPort( int portIndex, PortCapabilitiesType capabilties ) : base( portIndex, capabilties )
		{
		}
	}

	/// <summary>
	/// Defines a USB port on a receiver
	/// </summary>
	public class USBReceiverPort : ReceiverPort
	{
		/// <summary>
		/// Initializes a new instance of the USBReceiverPort class.
		/// </summary>
		/// <param name="portIndex">The port index</param>
		public USBReceiverPort( int portIndex ) : base( portIndex )
		{
		}

		/// <summary>
		/// Initializes a new instance of the USBReceiverPort class.
		/// </summary>
		/// <param name="portIndex">The port index.</param>
		/// <param name="capabilties">The port capabilities.</param>
		public USBReceiverPort( int portIndex, PortCapabilitiesType capabilties ) : base( portIndex, capabilties )
		{
		}
	}

	/// <summary>
	/// Defines a network (IP) port on a receiver
	/// </summary>
	public class NetworkSocketReceiverPort : ReceiverPort
	{
		/// <summary>
		/// Initializes a new instance of the NetworkSocketReceiverPort class.
		/// </summary>
		/// <param name="portIndex">The port index</param>
		public NetworkSocketReceiverPort( int portIndex ) : base( portIndex )
		{
		}

		/// <summary>
		/// Initializes a new instance of the NetworkSocketReceiverPort class.
		/// </summary>
		/// <param name="portIndex">The port index.</param>
		/// <param name="capabilties">The port capabilities.</param>
		public NetworkSocketReceiverPort( int portIndex, PortCapabilitiesType capabilties ) : base( portIndex, capabilties )
		{
		}
	}

	/// <summary>
	/// Defines an IAP2 port on a receiver
	/// </summary>
	public class IAP2ReceiverPort : ReceiverPort
	{
		/// <summary>
		/// Initializes a new instance of the IAP2ReceiverPort class.
		/// </summary>
		/// <param name="portIndex">The port index</param>
		public IAP2ReceiverPort( int portIndex ) : base( portIndex )
		{
		}

		/// <summary>
		/// Initializes a new instance of the IAP2ReceiverPort class.
		/// </summary>
		/// <param name="portIndex">The port index.</param>
		/// <param name="capabilties">The port capabilities.</param>
		public IAP2ReceiverPort( int portIndex, PortCapabilitiesType capabilties ) : base( portIndex, capabilties )
		{
		}
	}

	/// <summary>
	/// A Bluetooth port. Like the other subclasses it only forwards to the base constructors, so
	/// equality and hashing come from ReceiverPort.
	/// </summary>
	public class BluetoothReceiverPort : ReceiverPort
	{
		/// <summary>
		/// Initializes a new instance of the Bluetooth Receiver Port.
		/// </summary>
		/// <param name="portIndex">The Port index.</param>
		public BluetoothReceiverPort( int portIndex ) : base( portIndex )
		{
		}

		/// <summary>
		/// Initializes a new instance of the BluetoothReceiverPort class.
		/// </summary>
		/// <param name="portIndex">The port index.</param>
		/// <param name="capabilties">The port capabilities.</param>
		public BluetoothReceiverPort( int portIndex, PortCapabilitiesType capabilties ) : base( portIndex, capabilties )
		{
		}
	}

}
