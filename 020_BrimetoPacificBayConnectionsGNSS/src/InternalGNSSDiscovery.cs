/*
 * Finds internal GNSS receivers on Android and builds a map from each ConnectionInfo to the
 * receiver's location URI. Discover runs a one-off lookup with a throwaway DeviceResourceManager.
 * An instance instead keeps its own manager and, between Start and Stop, passes each property
 * update through ConvertDeviceResources to the DiscoveryUpdated callback. Both paths share the
 * same conversion, which returns null rather than an empty dictionary when nothing is found or an
 * error occurs.
 */
using System.Collections.Generic;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS.Core;
using System.Collections.ObjectModel;
using System;
using Android.Content;
using System.Linq;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Connections.GNSS.Internal
{
    /// <summary>
    /// InternalGNSSDiscovery implementation on Android
    /// </summary>
    public class InternalGNSSDiscovery
    {
        #region public Properties

        /// <summary>
        /// Receives the converted map on every device-property update, and the map may be null.
        /// Because this is a public field rather than an event, assigning to it replaces any
        /// earlier subscriber.
        /// </summary>
        public Action<IReadOnlyDictionary<ConnectionInfo, Uri>> DiscoveryUpdated;

        #endregion // public Properties


        #region Fields

        private DeviceResourceManager _deviceResourceManager;
        #endregion // Fields


        #region Constructors

        public InternalGNSSDiscovery(Context context, int timeoutMS)
        {
            var deviceResourceManager = new DeviceResourceManager(context, timeoutMS);
            deviceResourceManager.DevicePropertiesUpdated += OnDevicePropertiesUpdated;
            _deviceResourceManager = deviceResourceManager;
        }

        #endregion // Constructors


        #region Methods

        public bool Start()
        {
            return _deviceResourceManager.Start();
        }

        public void Stop()
        {
            _deviceResourceManager.Stop();
        }

        /// <summary>
        /// Returns null both when GetDeviceResources reports failure and when it throws, so callers
        /// cannot tell the two apart without the log.
        /// </summary>
        public static IReadOnlyDictionary<ConnectionInfo, Uri> Discover(Context context, int timeoutMS)
        {
            var deviceResourceManager = new DeviceResourceManager(context, timeoutMS);

            try
            {
                var getResult = deviceResourceManager.GetDeviceResources();
                if (!getResult)
                {
                    Log.Instance<InternalGNSSDiscovery>().Info("No Internal GNSS services discovered.");
                    return null;
                }

                return ConvertDeviceResources(deviceResourceManager.DeviceProperties);
            }
            catch(Exception e)
            {
                Log.Instance<InternalGNSSDiscovery>().Error(e.Message, e);
            }

            return null;
        }

        private static IReadOnlyDictionary<ConnectionInfo, Uri> ConvertDeviceResources(IReadOnlyDictionary<string, GNSSProperties> deviceResources)
        {
            try
            {
                if (deviceResources == null || deviceResources.Count == 0)
                {
                    Log.Instance<InternalGNSSDiscovery>().Info("No Internal GNSS services discovered.");
                    return null;
                }

                // We enhance the device name with an index to enable multiple internal GNSS devices in case a device supports that

                Dictionary<ConnectionInfo, Uri> deviceDictionary = null;

                var index = 0;

                var deviceResourcesCount = deviceResources.Count;

                Log.Instance<InternalGNSSDiscovery>().InfoFormat("Starting to examine properties for {0} services...", deviceResources.Count);

                foreach (var deviceProperties in deviceResources)
                {
                    // Only services exposing a resource named "Internal" are kept, and all others
                    // are skipped silently.
                    if (deviceProperties.Value.Resources.TryGetValue("Internal", out GNSSProperties.Resource resource))
                    {
                        // The dictionary is created lazily, so if no service matches it stays null
                        // and the method returns null.
                        if (deviceDictionary == null)
                            deviceDictionary = new Dictionary<ConnectionInfo, Uri>();

                        Log.Instance<InternalGNSSDiscovery>().InfoFormat("Found Internal GNSS @ location: {0} for service: {1}", resource.Location, deviceProperties.Key);

                        if(deviceResourcesCount == 1)
                        {
                            deviceDictionary.Add(new ConnectionInfo(ConnectionType.Internal, "Internal GNSS", new Uri("internal:///")), resource.Location);
                        }
                        else
                        {
                            index++;

                            deviceDictionary.Add(new ConnectionInfo(ConnectionType.Internal, string.Format("Internal GNSS (Device#{0})", index), new Uri(string.Format("internal://index:{0}/", index))), resource.Location);
                        }

                    }
                }

                Log.Instance<InternalGNSSDiscovery>().Info("Completed examining service properties.");

                if (deviceDictionary == null)
                {
                    Log.Instance<InternalGNSSDiscovery>().Info("No Internal GNSS services found.");
                    return null;
                }

                Log.Instance<InternalGNSSDiscovery>().InfoFormat("Found {0} Internal GNSS services", deviceDictionary.Count);

                return new ReadOnlyDictionary<ConnectionInfo, Uri>(deviceDictionary);
            }
            catch (Exception e)
            {
                Log.Instance<InternalGNSSDiscovery>().Error(e.Message, e);
            }

            return null;
        }

        /// <summary>
        /// Handler for the instance's own manager. A null conversion result is still passed on,
        /// signalling that no receivers are currently available.
        /// </summary>
        private void OnDevicePropertiesUpdated(IReadOnlyDictionary<string, GNSSProperties> deviceProperties)
        {
            var devices = ConvertDeviceResources(deviceProperties);
            
            DiscoveryUpdated?.Invoke(devices);
        }

        #endregion // Methods
    }
}
