/*
 * Looks through the detected serial ports for one whose description names a u-blox receiver,
 * trying three search terms in turn and keeping only the matches of the first term that finds any.
 * Each matching port becomes an entry that maps a ConnectionInfo to a serial URI carrying that
 * port's name. When no port matches, the result is null rather than an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Serial;

namespace Brimeto.PacificBay.Connections.GNSS.Internal
{
    /// <summary>
    ///     Internal GNSS discovery.
    /// </summary>
    public class InternalGNSSDiscovery
    {
        /// <summary>
        ///     Discovers all internal GNSS receivers.
        /// </summary>
        public static IReadOnlyDictionary<ConnectionInfo, Uri> Discover()
        {
            var ports = SerialPortDetector.DetectPorts();

            var queryTerm = "u-blox 6 gps";

            // The match is a case-insensitive substring test on the description, and the results
            // are sorted by port key. The query is deferred, so Any and the loop each run the
            // filter again.
            var deviceIds = ports.Where(entry => entry.Value.Description.ToLowerInvariant().IndexOf(queryTerm.ToLowerInvariant()) != -1).OrderBy(entry => entry.Key).Select(entry => entry.Key);

            if (deviceIds.Any() == false)
            {
                queryTerm = "u-blox gnss";

                deviceIds = ports.Where(entry => entry.Value.Description.ToLowerInvariant().IndexOf(queryTerm.ToLowerInvariant()) != -1).OrderBy(entry => entry.Key).Select(entry => entry.Key);
            }

            if (deviceIds.Any() == false)
            {
                queryTerm = "u-blox virtual";

                deviceIds = ports.Where(entry => entry.Value.Description.ToLowerInvariant().IndexOf(queryTerm.ToLowerInvariant()) != -1).OrderBy(entry => entry.Key).Select(entry => entry.Key);
            }

            Dictionary<ConnectionInfo, Uri> finalResults = null;

            foreach (var deviceId in deviceIds)
            {
                if (finalResults == null)
                {
                    finalResults = new Dictionary<ConnectionInfo, Uri>();
                }

                var uri = new Uri(string.Format("serial:///portid:{0}", ports[deviceId].Name));

                finalResults.Add(new ConnectionInfo(ConnectionType.Internal, "Internal GNSS", new Uri("internal:///")), uri);
            }

            // Callers such as ResolveParameters check for null, so nothing found means null, not
            // an empty dictionary.
            return finalResults == null ? null : new ReadOnlyDictionary<ConnectionInfo, Uri>(finalResults);
        }
    }
}
