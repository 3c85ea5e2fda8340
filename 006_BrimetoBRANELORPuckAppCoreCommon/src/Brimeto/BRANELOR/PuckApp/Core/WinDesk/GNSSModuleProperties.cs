/*
 * Holds what the converter builds for a GNSS module: a short name, a capability string and a
 * read-only list of resources, each with a name, connection kind, location URI and availability.
 */
using System;
using System.Collections.ObjectModel;

namespace Brimeto.BRANELOR.PuckApp.Core.WinDesk
{
    /// <summary>
    /// Represents device's properties
    /// </summary>
    public class GNSSModuleProperties
    {
        public string ProductShortName { get; set; }
        public string Capabilities { get; set; }
        public ReadOnlyCollection<Resource> Resources { get; set; }

        public class Resource
        {
            public enum ConnectionType { Legacy = 0, Internal = 1 }
            public enum AvailabilityType { Unavailable = 0, Available = 1 }

            public string Name { get; set; }
            public ConnectionType Connection { get; set; }
            /// <summary>
            /// The converter picks this URI's scheme, bluetooth or gnssdevice, from Connection.
            /// </summary>
            public Uri Location { get; set; }
            public AvailabilityType Availability { get; set; }
        }
    }

}
