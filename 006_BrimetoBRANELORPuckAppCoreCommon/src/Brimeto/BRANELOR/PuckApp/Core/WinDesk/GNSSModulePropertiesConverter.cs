/*
 * Builds GNSSModuleProperties from a flat key/value map, handling entries in the dictionary's
 * enumeration order. A "type" entry of "gnss" creates the result, later name and capabilities
 * entries fill it, and "resources:num" pre-creates that many empty resources. Keys shaped
 * "resources:N:field" then go to ParseResource, which fills one field of resource N (1-based).
 * Entries that arrive before the result or the count exist are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brimeto.BRANELOR.PuckApp.Core.WinDesk
{
    /// <summary>
    /// Converts key value pairs to <see cref="GNSSModuleProperties"/> object
    /// </summary>
    public class GNSSModulePropertiesConverter
    {
        /// <summary>
        /// Returns null when no "type" entry equals "gnss" in any letter case; otherwise Resources
        /// is set, never null.
        /// </summary>
        public static GNSSModuleProperties Convert(Dictionary<string, string> moduleProperties)
        {
            GNSSModuleProperties modulePropertiesResponse = null;
            List<GNSSModuleProperties.Resource> resources = null;

            // -1 means no count has been read, so resource keys are not forwarded yet.
            int resourcesCount = -1;
            int resourcePosition = -1;

            foreach (KeyValuePair<string, string> moduleProperty in moduleProperties)
            {
                switch (moduleProperty.Key.ToLower())
                {
                    // Device type property event
                    case "type":
                        if (string.Compare(moduleProperty.Value.ToLower(), "gnss") == 0)
                            modulePropertiesResponse = new GNSSModuleProperties();
                        break;

                    // Device name property event
                    case "name":
                        if (modulePropertiesResponse != null)
                            modulePropertiesResponse.ProductShortName = moduleProperty.Value;
                        break;

                    // Capabilities property event
                    case "capabilities":
                        if (modulePropertiesResponse != null)
                            modulePropertiesResponse.Capabilities = moduleProperty.Value;
                        break;

                    // Available resources count event
                    case "resources:num":
                        if (modulePropertiesResponse != null)
                        {
                            // A non-numeric value makes TryParse store 0, so no resources are
                            // created and later resource keys are ignored; a second count entry
                            // replaces the list.
                            int.TryParse(moduleProperty.Value, out resourcesCount);
                            if (resourcesCount > 0)
                            {
                                // One slot is pre-filled per counted resource. An index above
                                // the count throws ArgumentOutOfRangeException.
                                resources = new List<GNSSModuleProperties.Resource>(resourcesCount);
                                for (int i = 0; i < resourcesCount; i++)
                                    resources.Add(new GNSSModuleProperties.Resource());
                            }
                        }
                        break;

                    // Resource events
                    default:
                        // Every unrecognised key lands here; ParseResource rejects keys not shaped
                        // "resources:N:field".
                        if (resourcesCount >= 1)
                            ParseResource(moduleProperty.Key, moduleProperty.Value, ref resources, ref resourcePosition);
                        break;
                }
            }

            if (modulePropertiesResponse != null)
                modulePropertiesResponse.Resources = new ReadOnlyCollection<GNSSModuleProperties.Resource>(resources ?? new List<GNSSModuleProperties.Resource>());

            return modulePropertiesResponse;
        }


        private static void ParseResource(string propertyName, string propertyValue, ref List<GNSSModuleProperties.Resource> resources, ref int resourcesNumber)
        {
            int resourcePosition;
            // Example: "Resources:2:Name" splits into "resources", "2", "name" and selects index
            // 1.
            string[] keyParts = propertyName.ToLower().Split(new char[] { ':' });
            if (keyParts.Length != 3)
                return;

            if (string.Compare(keyParts[0], "resources") != 0)
                return;

            bool resourcePositionParsed = int.TryParse(keyParts[1], out resourcePosition);
            if (resourcePositionParsed)
                resourcePosition -= 1;
            // The zero-based index is written back through ref to the caller's position variable.
            resourcesNumber = resourcePosition;

            // A key index of 0 becomes -1 here and is skipped.
            if (resourcesNumber == -1)
                return;

            GNSSModuleProperties.Resource resource = resources[resourcesNumber];
            switch (keyParts[2])
            {
                case "name":
                    resource.Name = propertyValue;
                    break;
                case "connection":
                    int connection;
                    // Negative or non-numeric values keep the current Connection; the number is
                    // cast without checking it names a defined member.
                    if (int.TryParse(propertyValue, out connection) && connection > -1)
                        resource.Connection = (GNSSModuleProperties.Resource.ConnectionType)connection;
                    break;
                case "location":
                    // The scheme follows Connection as it stands now, so connection must come
                    // before location, otherwise the default Legacy applies; connection "1" then
                    // location "abc" gives a gnssdevice URI. Any other Connection value leaves
                    // Location unset.
                    switch (resource.Connection)
                    {
                        case GNSSModuleProperties.Resource.ConnectionType.Legacy:
                            resource.Location = new Uri("bluetooth://" + propertyValue);
                            break;
                        case GNSSModuleProperties.Resource.ConnectionType.Internal:
                            resource.Location = new Uri("gnssdevice://" + propertyValue);
                            break;
                    }
                    break;
                case "availability":
                    int availability;
                    // Only non-negative integers replace the default Unavailable.
                    if (int.TryParse(propertyValue, out availability) && availability > -1)
                        resource.Availability = (GNSSModuleProperties.Resource.AvailabilityType)availability;
                    break;
            }
        }

    }
}
