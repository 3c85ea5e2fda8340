/*
 * Turns module URIs, or parsed parameter dictionaries, into connections to a GNSS receiver that
 * sits in a module bay. Create, ToIdentifier and FriendlyName all go through ResolveParameters. It
 * picks a bay by serial ID, by bay index, or by scanning for the first module whose first USB
 * device carries the expected vendor ID, and returns the location of that module's "Internal" GNSS
 * resource. Each lookup reads ModuleManager.Instance afresh, so results follow whatever modules
 * are present at the time of the call. No instance state is kept; the accepted schemes live in one
 * static ConnectionScheme.
 */
using System;
using System.Collections.Generic;

using Brimeto.Empower.Common;
using Brimeto.Empower.Manager;

using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;
using Brimeto.PacificBay.Connections.GNSS.Core;
using Brimeto.PacificBay.Connections.Network;

namespace Brimeto.PacificBay.Connections.GNSS.Empower
{

    public class ModuleManagerConnectionFactory : IConnectionFactory, IConnectionScheme
    {
        /// <summary>
        /// Passed as the last argument of every NetworkConnection this factory creates; the Create
        /// comment ties it to the module's power-up wait.
        /// </summary>
        private const int _moduleBayGNSSPowerUpTimeSecs = 12;

        #region IConnectionScheme
		
		/// <summary>
		/// Gets a static ConnectionScheme class.
		/// </summary>
		public static ConnectionScheme Scheme { get { return _scheme; } }
        #endregion

        #region IConnectionScheme

        /// <summary>
		/// Gets the list of supported schemes.
		/// </summary>
		public IEnumerable<string> SupportedSchemes { get { return _scheme.SupportedSchemes; } }
		
		/// <summary>
		/// Gets the default scheme.
		/// </summary>
	    public string DefaultScheme { get { return _scheme.DefaultScheme; } }

        /// <summary>
		/// Creates a connection to a module GNSS receiver.
		/// </summary>
		/// <param name="connectionUri">The connection uri to open.</param>
		/// <returns>An instance of IConnection.</returns>
		public IConnection Create(Uri connectionUri)
		{
			// UriParameters.Parse turns the URI into the key/value dictionary that the overload
			// below resolves; the keys read later are "serialid" and "bayindex".
			return Create(UriParameters.Parse(connectionUri));
		}
		
		/// <summary>
		/// Create a NetworkConnection instance.
		/// </summary>
		/// <param name="uriParameters">The parsed URI parameters.</param>
		/// <returns>An instance of IConnection.</returns>
		public IConnection Create(IDictionary<string, string> uriParameters)
        {
            uint bayIndex;
            string serialID;

            // Resolve the target GNSS module uri.
            Uri uri = ResolveParameters(uriParameters, out bayIndex, out serialID);
            if (uri == null)
            {
                throw new UriFormatException("Could not locate a suitable module GNSS receiver.");
            }

            // Create the connection - ensure to wait for the internal GNSS module to power up. 
            return new NetworkConnection(uri, false, "ModuleManagerConnectionFactory", _moduleBayGNSSPowerUpTimeSecs);
        }

        /// <summary>
        /// Converts the input URI to a ModuleManager identifier URI. If the input URI is not valid an UriFormatException is raised. 
        /// </summary>
        /// <param name="connectionUri"></param>
        /// <returns>Returns a ModuleManager connection identifier URI.</returns>
        public Uri ToIdentifier(Uri connectionUri)
		{
            // The scheme is checked only here; the dictionary overload and both Create overloads
            // resolve without checking it.
            if (!_scheme.IsValid(connectionUri))
                throw new UriFormatException("Expected scheme to be 'mod' or 'module'");
            return ToIdentifier(UriParameters.Parse(connectionUri));
        }

        /// <summary>
        /// Converts the UriParameters to a ModuleManager identifier URI. If the input URI is not valid an UriFormatException is raised. 
        /// </summary>
        /// <param name="uriParameters"></param>
        /// <returns>Returns a ModuleManager connection identifier URI.</returns>
        public Uri ToIdentifier(IDictionary<string, string> uriParameters)
        {
            uint bayIndex;
            string serialID;
            // Resolve the target GNSS module uri.
            return ResolveParameters(uriParameters, out bayIndex, out serialID);
        }

        /// <summary>
        /// Resolves exactly like Create, so it throws when no module is found. The bay index is
        /// zero-based and shown plus one: bay index 0 with serial ABC gives "GNSS Module (Bay#1,
        /// ABC)". If the requested serial or bay is not found, the name describes the fallback
        /// module instead.
        /// </summary>
        public string FriendlyName(IDictionary<string, string> uriParameters)
        {
            uint bayIndex;
            string serialID;
            ResolveParameters(uriParameters, out bayIndex, out serialID);
            return "GNSS Module (Bay#" + (bayIndex + 1) + ", " + serialID + ")";
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A "serialid" key wins over "bayindex"; a null dictionary, or one with neither key, goes
        /// straight to the default scan. A missed serial or bay does not fail but falls back to the
        /// first suitable module, overwriting both out values with that module's. The method does
        /// not return null: it throws InvalidOperationException when the bay index does not parse
        /// or when no module qualifies at all.
        /// </summary>
        private Uri ResolveParameters(IDictionary<string, string> uriParameters, out uint bayIndex, out string serialID)
        {
            bayIndex = 0;
            serialID = string.Empty;
            Uri uri = null;
            if (uriParameters == null)
            {
                uri = DefaultUri(out bayIndex, out serialID);
            }
            else if (uriParameters.ContainsKey("serialid"))
            {
                serialID = uriParameters["serialid"];
                uri = SerialBasedUri(serialID, out bayIndex);
                if (uri == null)
                {
                    Log.Instance<ModuleManagerConnectionFactory>(this).DebugFormat("No GNSS module found for specified serial ID: {0}, falling back to using any suitable module...", serialID);
                }

            }
            else if (uriParameters.ContainsKey("bayindex"))
            {
                // uint.TryParse rejects negatives and non-numbers such as "-1" or "two", which
                // throw rather than fall back; "1" asks for the second bay.
                if (uint.TryParse(uriParameters["bayindex"], out bayIndex))
                {
                    uri = BayBasedUri(bayIndex, out serialID);
                    if (uri == null)
                    {
                        Log.Instance<ModuleManagerConnectionFactory>(this).DebugFormat("No GNSS module found for specified module bay: {0}, falling back to using any suitable module...", bayIndex);
                    }
                }
                else
                {
                    throw new InvalidOperationException("Invalid module bay specified.");
                }
            }

            // Also reached after a null dictionary has already run DefaultUri and found nothing,
            // so the scan then runs a second time.
            if (uri == null)
            {
                uri = DefaultUri(out bayIndex, out serialID);
                if (uri == null)
                {
                    throw new InvalidOperationException("No GNSS module found in any module bay.");
                }
            }
            return uri;
        }

        /// <summary>
        /// Stops at the first bay whose first USB device has the vendor ID and whose serial number
        /// matches, ignoring case. If that bay has no Internal resource, the result is null even
        /// when a later bay would qualify. Errors from the module manager are logged and yield
        /// null, which the caller treats as not found.
        /// </summary>
        private Uri SerialBasedUri(string serialID, out uint bayIndex)
        {
            bayIndex = 0;
            Uri uri = null;

            try
            {
                ModuleManager moduleManager = ModuleManager.Instance;
                if (moduleManager != null)
                {
                    IModuleStatus moduleStatus = null;
                    Dictionary<string, string> properties = null;
                    uint moduleBayCount = moduleManager.ModuleBayCount;
                    for (uint index = 0; index < moduleBayCount; index++)
                    {
                        moduleStatus = moduleManager.GetModuleStatus(index);
                        properties = moduleManager.GetProperties(index);
                        if (moduleStatus.UsbDetails != null &&
                            moduleStatus.UsbDetails.Count != 0 &&
                            moduleStatus.UsbDetails[0].VendorID == BrimetoVID &&
                            string.Compare(serialID, moduleStatus.UsbDetails[0].SerialNumber, true) == 0)
                        {
                            uri = GetGNSSModuleInternalConnectionUri(properties);
                            // The bay index comes from the status's own ModuleBayIndex rather than
                            // from the loop counter.
                            bayIndex = moduleStatus.ModuleBayIndex;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Instance<ModuleManagerConnectionFactory>(this).Error(e.Message, e);
            }

            return uri;
        }

        /// <summary>
        /// The index is zero-based and is checked against ModuleBayCount first: with two bays,
        /// index 2 returns null at once. serialID is taken from the first USB device even when no
        /// Internal resource is found.
        /// </summary>
        private Uri BayBasedUri(uint bayIndex, out string serialID)
        {
            serialID = string.Empty;
            Uri uri = null;

            try
            {
                ModuleManager moduleManager = ModuleManager.Instance;
                if (moduleManager != null)
                { 
                    if (bayIndex >= moduleManager.ModuleBayCount)
                    {
                        return null;
                    }

                    IModuleStatus moduleStatus = moduleManager.GetModuleStatus(bayIndex);
                    Dictionary<string, string> properties = moduleManager.GetProperties(bayIndex);

                    if (moduleStatus.UsbDetails == null || moduleStatus.UsbDetails.Count == 0)
                    {
                        return null;
                    }
                    if (moduleStatus.UsbDetails[0].VendorID != BrimetoVID)
                    {
                        return null;
                    }

                    uri = GetGNSSModuleInternalConnectionUri(properties);
                    serialID = moduleStatus.UsbDetails[0].SerialNumber;
                }
            }
            catch (Exception e)
            {
                Log.Instance<ModuleManagerConnectionFactory>(this).Error(e.Message, e);
            }

            return uri;
        }   

        /// <summary>
        /// Picks the first bay, in index order, whose first USB device carries the vendor ID,
        /// whatever its serial. Like the serial scan, it stops there even if that bay yields no
        /// Internal URI, leaving bayIndex and serialID set alongside a null result.
        /// </summary>
        private Uri DefaultUri(out uint bayIndex, out string serialID)
        {
            bayIndex = 0;
            serialID = string.Empty;
            Uri uri = null;

            try
            {
                ModuleManager moduleManager = ModuleManager.Instance;
                if (moduleManager != null)
                {
                    IModuleStatus moduleStatus = null;
                    Dictionary<string, string> properties = null;
                    uint moduleBayCount = moduleManager.ModuleBayCount;                    
                    for (uint index = 0; index < moduleBayCount; index++)
                    {
                        moduleStatus = moduleManager.GetModuleStatus(index);
                        properties = moduleManager.GetProperties(index);

                        if (moduleStatus.UsbDetails != null &&
                            moduleStatus.UsbDetails.Count != 0 &&
                            moduleStatus.UsbDetails[0].VendorID == BrimetoVID)
                        {
                            uri = GetGNSSModuleInternalConnectionUri(properties);
                            bayIndex = moduleStatus.ModuleBayIndex;
                            serialID = moduleStatus.UsbDetails[0].SerialNumber;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Instance<ModuleManagerConnectionFactory>(this).Error(e.Message, e);
            }

            return uri;
        }
        
        /// <summary>
        /// Returns null when the properties cannot be converted or contain no "Internal" resource;
        /// otherwise returns that resource's Location as it stands.
        /// </summary>
        private Uri GetGNSSModuleInternalConnectionUri(Dictionary<string,string> properties)
        {
            GNSSProperties gnssProperties = GNSSPropertiesConverter.Convert(properties);
            if (gnssProperties == null)
            {
                return null;
            }
            GNSSProperties.Resource gnssInternalResource;
            if (!gnssProperties.Resources.TryGetValue("Internal", out gnssInternalResource))
            {
                return null;
            }
            return gnssInternalResource.Location;
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Every scan compares this only with the first entry of a module's USB details.
        /// </summary>
        private static readonly uint BrimetoVID = 0x09A6; // Decimal 2462
        /// <summary>
        /// Accepts the "module" and "mod" schemes; the field is static, so it is shared by every
        /// instance and by the static Scheme property.
        /// </summary>
        private static ConnectionScheme _scheme = new ConnectionScheme(new[] { "module", "mod" });
        #endregion
    }
}
