/*
 * Wraps a Google Play Services GoogleApiClient with the location API and pushes mock locations
 * into the fused location provider. The client is built at most once by StartGooglePlayServicesAPI
 * and connected from the constructor. Start and Stop reconnect or disconnect it, adding or
 * removing this object's callbacks. SetLocation hands each location to a thread-pool worker that
 * enables mock mode and then sets the mock location, blocking on each pending result. Connection
 * callbacks from the client are logged and republished through three events, and every exception
 * is caught and logged rather than thrown.
 */
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using System;
using System.Threading;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Locations
{
    class GooglePlayServicesLocationProvider : Java.Lang.Object, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
    {
        public event ProtectedEventHandler<Bundle> OnConnected;
        public event ProtectedEventHandler<int> OnConnectionSuspended;
        public event ProtectedEventHandler<ConnectionResult> OnConnectionFailed;

        /// <summary>
        /// Stays null until a Build succeeds; every method that uses it checks for null first.
        /// </summary>
        private GoogleApiClient _googleAPIClient;
        private Context _context;
        /// <summary>
        /// Pending results of the latest mock-mode and mock-location calls, written on worker
        /// threads and read there only after being awaited.
        /// </summary>
        private PendingResult _setMockModeResult;
        private PendingResult _setLocationResult;

        /// <summary>
        /// Builds the client and starts connecting at once; the builder has already attached this
        /// object's callbacks, so OnConnected can fire before Start is ever called.
        /// </summary>
        internal GooglePlayServicesLocationProvider(Context context)
        {
            _context = context;
            StartGooglePlayServicesAPI();

            try
            {
                if (_googleAPIClient != null)
                {
                    _googleAPIClient.Connect();
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GooglePlayServicesLocationProvider>(this).Error(ex.Message, ex);
            }
        }


        internal void Start()
        {
            StartGooglePlayServicesAPI();

            // Nothing to do if building failed or the client is already connected.
            if (_googleAPIClient == null || _googleAPIClient.IsConnected)
            {
                return;
            }

            try
            {
                // Restores the callbacks that Stop removes, so events resume after a Stop and
                // Start cycle.
                _googleAPIClient.RegisterConnectionFailedListener(this);
                _googleAPIClient.RegisterConnectionCallbacks(this);
                _googleAPIClient.Connect();
            }
            catch (Exception ex)
            {
                Log.Instance<GooglePlayServicesLocationProvider>(this).Error(ex.Message, ex);
            }
        }

        internal void Stop()
        {
            // Only a connected client is stopped; one that is still connecting keeps its callbacks
            // and connection attempt.
            if (_googleAPIClient == null || !_googleAPIClient.IsConnected)
            {
                return;
            }

            try
            {
                _googleAPIClient.UnregisterConnectionFailedListener(this);
                _googleAPIClient.UnregisterConnectionCallbacks(this);
                _googleAPIClient.Disconnect();
            }
            catch (Exception ex)
            {
                Log.Instance<GooglePlayServicesLocationProvider>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns immediately; the blocking Await calls run on a thread-pool worker, so locations
        /// sent in quick succession may be applied in any order.
        /// </summary>
        internal void SetLocation(Location location)
        {
            ThreadPool.QueueUserWorkItem(a =>
            {
                SetLocationThread(location);
            });
        }

        /// <summary>
        /// Builds only while the field is null, so later calls do nothing; if Build throws, the
        /// field stays null and the next call tries again.
        /// </summary>
        private void StartGooglePlayServicesAPI()
        {
            if (_googleAPIClient != null)
            {
                return;
            }

            try
            {
                var builder = new GoogleApiClient.Builder(_context);
                builder.AddApi(LocationServices.API);
                builder.AddConnectionCallbacks(this);
                builder.AddOnConnectionFailedListener(this);
                _googleAPIClient = builder.Build();
            }
            catch (Exception ex)
            {
                Log.Instance<GooglePlayServicesLocationProvider>(this).Error(ex.Message, ex);
            }
        }

        private void SetLocationThread(Location location)
        {
            try
            {
                // Reads the field once into a local so the null check and both API calls use the
                // same client.
                var apiClient = _googleAPIClient;
                if (apiClient == null)
                {
                    return;
                }

                // Mock mode must report success first; only then is the location submitted, and
                // each Await blocks this worker until the service answers.
                _setMockModeResult = LocationServices.FusedLocationApi.SetMockMode(apiClient, true);
                if (((Statuses)_setMockModeResult.Await()).IsSuccess)
                {
                    _setLocationResult = LocationServices.FusedLocationApi.SetMockLocation(apiClient, location);
                    if (!((Statuses)_setLocationResult.Await()).IsSuccess)
                    {
                        Log.Instance<GooglePlayServicesLocationProvider>(this).Info("[Google Play Services Location Provider] Unable to set Mock Location, negative result returned.");
                    }
                    else
                    {
                        Log.Instance<GooglePlayServicesLocationProvider>(this).TraceFormat("[Google Play Services Location Provider] Mock Location Set: Lat: {0} Lon: {1} Alt: {2} HCEA: {3}", location.Latitude, location.Longitude, location.Altitude, location.Accuracy);
                    }
                }
                else
                {
                    Log.Instance<GooglePlayServicesLocationProvider>(this).TraceFormat("[Google Play Services Location Provider] Discarding Mock Location, mock locations are not enabled.");
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GooglePlayServicesLocationProvider>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Explicit interface implementations keep these callbacks off the class's public surface;
        /// each logs its argument and forwards it to the matching event, which is skipped when
        /// nobody has subscribed.
        /// </summary>
        void GoogleApiClient.IConnectionCallbacks.OnConnected(Bundle connectionHint)
        {
            Log.Instance<GooglePlayServicesLocationProvider>(this).TraceFormat("[Google Play Services Location Provider] Connected with hint: {0}", connectionHint);
            OnConnected?.Publish(connectionHint);
        }

        void GoogleApiClient.IConnectionCallbacks.OnConnectionSuspended(int cause)
        {
            Log.Instance<GooglePlayServicesLocationProvider>(this).TraceFormat("[Google Play Services Location Provider] Suspended with cause: {0}", cause);
            OnConnectionSuspended?.Publish(cause);
        }

        void GoogleApiClient.IOnConnectionFailedListener.OnConnectionFailed(ConnectionResult result)
        {
            Log.Instance<GooglePlayServicesLocationProvider>(this).TraceFormat("[Google Play Services Location Provider] Failed to connect with result: {0}", result);
            OnConnectionFailed?.Publish(result);
        }
    }
}
