using System;
using System.Collections.Generic;

namespace Brimeto.PacificBay.Connections.GNSS.Core
{
    /**
    * <summary>
    *    Class holding extra information about GNSS port connection (in addition to that defined in
    *    ConnectionInfo interface).
    * </summary>
    */
    public class GNSSProperties
    {
        /// <summary>
        /// GNSS device’s product name identification.
        /// </summary>
        public string ProductShortName
        {
            get;
            set;
        }

        /// <summary>
        /// Capabilities of the GNSS device.
        /// </summary>
        public string Capabilities
        {
            get;
            set;
        }

        /// <summary>
        /// Collection of communication resources identified on the GNSS device.
        /// </summary>
        public IReadOnlyDictionary<string, Resource> Resources
        {
            // Null when the source declared no resources or none could be parsed; never an empty
            // dictionary.
            get;
            set;
        }

        /// <summary>
        /// Class defining attributes of a GNSS device communication resource.
        /// </summary>
        public class Resource
        {
            /// <summary>
            /// Resource name.
            /// </summary>
            public string Name
            {
                get;
                set;
            }

            /// <summary>
            /// Type (physical) of connection to the resource.
            /// </summary>
            public ConnectionType Connection
            {
                // Set straight from a numeric property without range checking, so it may hold a
                // value outside the declared members.
                get;
                set;
            }

            /// <summary>
            /// Connection resource location.
            /// </summary>
            public Uri Location
            {
                // Null when the address text did not form a valid absolute URI or the connection
                // type has no mapping.
                get;
                set;
            }

            /// <summary>
            /// Available state of the resource (can accept connection requests).
            /// </summary>
            public AvailabilityType Availability
            {
                // Defaults to Unavailable when not set.
                get;
                set;
            }

            /// <summary>
            /// Light-weight connection status of the resource.
            /// </summary>
            public enum AvailabilityType
            {
                Unavailable = 0,
                Available = 1
            }

            /// <summary>
            /// Type of physical connection to a GNSS device resource.
            /// </summary>
            public enum ConnectionType
            {
                /// <summary>
                /// The numeric values match the integer codes read from the "Type" connection
                /// property, so they must not be renumbered.
                /// </summary>
                Legacy = 0,
                Internal = 1,
                NMEA = 2
            }
        }
    }
}
