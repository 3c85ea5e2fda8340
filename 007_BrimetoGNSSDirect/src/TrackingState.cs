using System;
using System.Collections.Generic;

namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// Determines which satellites have been used to compute the given position.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class TrackingState : IEnumerable<SatelliteDetails>
	{
		/// <summary>
		/// Returns the static empty state.  Should only be set by a PositionSolutionMode class.
		/// </summary>
		public static readonly TrackingState Empty = new TrackingState();

		/// <summary>
		/// Keyed by SVID, which compares by PRN and system, so each satellite has at most one
		/// entry.
		/// </summary>
		private Dictionary<SVID, SatelliteDetails> _satelliteDetails;

		/// <summary>
		/// Gets the number of elements contained in the collection.
		/// </summary>
		public int Count
		{
			// If the dictionary were null, Count would throw NullReferenceException. Both
			// constructors always set it.
			get { return _satelliteDetails.Count; }
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other">Another TrackingState object.</param>
		/// <exception cref="System.Exception">Thrown when the provided object is null or if it holds references to any null objects.</exception>
		public TrackingState( TrackingState other )
		{
			// Both a null source and a source without a dictionary throw ArgumentNullException.
			if ( other == null )
			{
				throw new ArgumentNullException();
			}

			if ( other._satelliteDetails == null )
			{
				throw new ArgumentNullException();
			}

			// This is a new dictionary, but the SatelliteDetails objects are shared with the
			// source.
			_satelliteDetails = new Dictionary<SVID, SatelliteDetails>( other._satelliteDetails );
		}

		/// <summary>
		/// Determines whether or not the given SatelliteDetails has been used to compute the receiving location..
		/// </summary>
		/// <param name="svID">SVID to search for.</param>
		/// <returns>True, if the svID has been used to compute the computed location, otherwise false.</returns>
		public bool ContainsKey( SVID svID )
		{
			if ( _satelliteDetails == null )
			{
				return false;
			}

			// A null svID makes Dictionary throw ArgumentNullException.
			return _satelliteDetails.ContainsKey( svID );
		}

		/// <summary>
		/// Gets a SatelliteDetails given a SVID.
		/// </summary>
		/// <param name="svID">SVID to search for.</param>
		/// <returns>The SatelliteDetails with the given SVID, otherwise null if SVID has not been used to derive the computed location.</returns>
		public SatelliteDetails GetDetails( SVID svID )
		{
			if ( _satelliteDetails == null )
			{
				throw new ArgumentNullException();
			}

			SatelliteDetails details;
			// A missing SVID leaves details null, and that null is returned instead of an
			// exception.
			_satelliteDetails.TryGetValue( svID, out details );
			return details;
		}

		#region IEnumberable Members

		/// <summary>
		/// This function provides the Enumerator for the cached tokens.
		/// </summary>
		/// <returns>The enumerator object that clients can utilize in a foreach loop.</returns>
		public IEnumerator<SatelliteDetails> GetEnumerator()
		{
			// The order follows the dictionary and is not guaranteed to be in any SVID order.
			foreach ( SatelliteDetails details in _satelliteDetails.Values )
			{
				yield return details;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			foreach ( SatelliteDetails details in _satelliteDetails.Values )
			{
				yield return details;
			}
		}
		#endregion

		#region Internal implementation
		/// <summary>
		/// Constructs an empty TrackingState.
		/// </summary>
		internal TrackingState()
		{
			// The shared Empty instance comes from this constructor, so SetDetails on Empty would
			// change it for every user.
			_satelliteDetails = new Dictionary<SVID, SatelliteDetails>();
		}

		/// <summary>
		/// Sets the used state of the given satellite.
		/// </summary>
		/// <param name="svDetails">Details about the SV.</param>
		internal void SetDetails( SatelliteDetails svDetails )
		{
			if ( svDetails == null )
				throw new ArgumentNullException();

			// A second entry with the same ID replaces the first instead of throwing.
			_satelliteDetails[svDetails.ID] = svDetails;
		}

		#endregion
	}
}
