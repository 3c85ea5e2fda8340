using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/**
* namespace Brimeto.PacificBay.Connections.GNSS.Core
* <summary>
*     Namespace for the GNSS.Core class library of the Connections.GNSS project.
* </summary>
*/
namespace Brimeto.PacificBay.Connections.GNSS.Core
{
    /**
    * <class name="GNSSPropertiesConverter">
    * <summary>
    *     Class exposing the GNSS properties conversion methods to other software/operating
    *     environments.
    * </summary>
    */
    public class GNSSPropertiesConverter
    {
        /// <summary>
        /// Method to convert connection properties to a GNSS receiver connection properties interface.
        /// If the internal connection properties do not meet the conditions to be a GNSS device
        /// connection properties, the return value will be null.
        /// </summary>
        public static GNSSProperties Convert(IDictionary<string, string> properties)
        {
            // The properties argument must not be null; TryGetValue on it would throw
            // NullReferenceException.
            try
            {
                /*
                * See if we have an GNSS interface of interest! That is,
                *     [Class] present and equal to "GNSS" (case-insensitvely)
                */
                if (!properties.TryGetValue("Class", out string classSid))
                    return null;

                // ToLower uses the current culture, so the match on "gnss" depends on the thread
                // culture; any other class value yields null, not an exception.
                if (string.Compare(classSid.ToLower(), "gnss") != 0)
                    return null;

                /*
                * We'll look extended properties for those specific to a GNSS device
                */
                if (!properties.TryGetValue("Product", out string productName) ||
                    string.IsNullOrEmpty(productName))
                    return null;
                properties.TryGetValue("Capabilities", out string capabilities);

                // Capabilities may be null because its key is optional.
                GNSSProperties gnssProperties = new GNSSProperties()
                {
                    ProductShortName = productName,
                    Capabilities = capabilities
                };

                /*
                * We'll attach known connection resources present in the device as well
                */
                properties.TryGetValue("Resources", out string resourceCountText);
                // A missing, non-numeric or zero count returns the receiver without resources,
                // leaving Resources null rather than empty. A negative count skips the loop and
                // ends the same way.
                if (!int.TryParse(resourceCountText, out int resourceCount) ||
                    resourceCount == 0)
                    return gnssProperties;

                // The capacity is taken from the declared count, even when fewer entries survive
                // parsing.
                Dictionary<string, GNSSProperties.Resource> resources =
                    new Dictionary<string, GNSSProperties.Resource>(resourceCount);

                /* Parse all of our resources */
                string resourcePrefix, resourceTypeText, resourceStateText, resourceNameText,
                    resourceText;
                int resourceType = -1;
                GNSSProperties.Resource resource = null;
                for (int r = 0; r < resourceCount; r++)
                {
                    // Resource keys are 1-based: r = 0 reads "Resource.1.Type",
                    // "Resource.1.State", "Resource.1.Name" and "Resource.1.Uri".
                    resourcePrefix = $"Resource.{r + 1}.";

                    // Connection type
                    if (!properties.TryGetValue(resourcePrefix + "Type", out resourceTypeText) ||
                        !int.TryParse(resourceTypeText, out resourceType) ||
                        resourceType < 0)
                        continue;

                    // Any non-negative integer is cast without range checking, so a type of 7
                    // gives an undefined ConnectionType that matches no switch case below and is
                    // kept without a Location.
                    resource = new GNSSProperties.Resource()
                    {
                        Connection = (GNSSProperties.Resource.ConnectionType)resourceType
                    };

                    // Resource availability
                    if (!properties.TryGetValue(resourcePrefix + "State", out resourceStateText) ||
                    !int.TryParse(resourceStateText, out resourceType) ||
                    resourceType < 0)
                    continue;

                    // The same cast applies to state, so a value of 2 or more is stored as an
                    // undefined AvailabilityType.
                    resource.Availability = (GNSSProperties.Resource.AvailabilityType)resourceType;

                    // Resource specifications
                    if (!properties.TryGetValue(resourcePrefix + "Name", out resourceNameText))
                        continue;
                    resource.Name = resourceNameText;

                    // A missing Uri key drops the resource; a Uri that fails to parse keeps it
                    // with Location left null.
                    if (!properties.TryGetValue(resourcePrefix + "Uri", out resourceText))
                        continue;
                    Uri resourceLocation = null;
                    switch (resource.Connection)
                    {
                        case GNSSProperties.Resource.ConnectionType.Internal:
                            if (!Uri.TryCreate(@"tcp://" + resourceText,
                                               UriKind.Absolute,
                                               out resourceLocation))
                                break;

                            resource.Location = resourceLocation;
                            break;

                        case GNSSProperties.Resource.ConnectionType.Legacy:
                            if (!Uri.TryCreate(@"serial:///portid:" + resourceText,
                                               UriKind.Absolute,
                                               out resourceLocation))
                                break;

                            resource.Location = resourceLocation;
                            break;

                        case GNSSProperties.Resource.ConnectionType.NMEA:
                            if (!Uri.TryCreate(@"tcp://" + resourceText,
                                               UriKind.Absolute,
                                               out resourceLocation))
                                break;

                            resource.Location = resourceLocation;
                            break;
                    }

                    // Dictionary.Add throws ArgumentException when two resources share a name, and
                    // ArgumentNullException when Name is null; either failure aborts the whole
                    // conversion.
                    resources.Add(resource.Name, resource);
                }

                // When every resource was skipped, Resources stays null, so callers must
                // null-check it.
                if (resources.Count > 0)
                    gnssProperties.Resources =
                        new ReadOnlyDictionary<string, GNSSProperties.Resource>(resources);

                return gnssProperties;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
