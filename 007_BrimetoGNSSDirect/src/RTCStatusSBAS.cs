using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Provides information on the SBAS status.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCStatusSBAS
    {
        // private data
        private ReadOnlyCollection<SatelliteDetails> _satellites;

        /// <summary>
        /// Gets details of satellites tracked by the SBAS system.
        /// </summary>
        public ReadOnlyCollection<SatelliteDetails> Satellites
        {
            get
            {
                return _satellites;
            }
        }

        /// <summary>
        /// Copy constructor for RTCStatusSBAS, currently a private copy constructor.
        /// </summary>
        /// <param name="other">RTCStatusSBAS to copy.</param>
        private RTCStatusSBAS(RTCStatusSBAS other)
        {
            if (other == null)
            {
                throw new ArgumentNullException();
            }

            // A null list stays null in the copy, and an empty one stays empty.
            if (other.Satellites == null)
            {
                _satellites = null;                
                return;
            }

            if (other.Satellites.Count == 0)
            {
                _satellites = new ReadOnlyCollection<SatelliteDetails>(new List<SatelliteDetails>().ToArray());
                return;
            }

            // Copied into a new array, so the copy does not share the source's backing list.
            var satelliteDetailsArray = new SatelliteDetails[other.Satellites.Count];
            other.Satellites.CopyTo(satelliteDetailsArray, 0);

            _satellites = new ReadOnlyCollection<SatelliteDetails>(satelliteDetailsArray);                       
        }

        internal RTCStatusSBAS(SatelliteDetails[] svDetails)
        {
            if (svDetails != null)
            {
                // ReadOnlyCollection wraps the array without copying, so later writes to svDetails
                // show through. A null array leaves Satellites null.
                this._satellites = new ReadOnlyCollection<SatelliteDetails>(svDetails);
            }
        }
    }
}
