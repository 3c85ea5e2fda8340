using System;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Brimeto.GNSSDirect.Internal.Activation
{
    /// <summary>
    /// Finds the service's URI by binding to the positioning service app, then raises Located with
    /// the URI or NotLocated on failure.
    /// </summary>
    internal class GNSSDirectServiceLocator : IGNSSDirectServiceLocator, IDisposable
    {
        #region Service Connection

        // public class
        public class GNSSAPIServiceConnection : Java.Lang.Object, IServiceConnection
        {
            // Events
            public event Action<Uri> Completed;
            public event Action ServiceDisconnected;

            // Locals
            private Com.Brimeto.Gnssdirect.IGNSSDirectService _activator = null;
            private IGNSSDirectServiceLocator _locator;

            public GNSSAPIServiceConnection(IGNSSDirectServiceLocator locator)
            {
                // Validate input
                if(locator == null)
                    throw new ArgumentNullException();

                // Store
                _locator = locator;
            }

            // implementation of IServiceConnection
            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // Store the service accessor
                _activator = Com.Brimeto.Gnssdirect.IGNSSDirectServiceStub.AsInterface(service);

                // Query the service address now that we are connected
                Brimeto.Logging.Log.Instance(this).Debug("Connected");
                // The URI query runs on a pool thread, off the binder callback thread, so
                // Completed, Located and NotLocated fire on a pool thread.
                ThreadPool.QueueUserWorkItem((callback) =>
                {
                    Brimeto.Logging.Log.Instance(this).Debug("Service started, getting uri");
                    // Get the service address
                    string serviceWsUrl;
                    Uri serviceLocation = null;
                    // Wrap in try catch in case the service we are connecting to is no longer valid.
                    try
                    {
                        // The newer URI call is tried first and the older one only when it returns
                        // null or empty.
                        serviceWsUrl = _activator.GetServiceUriV6();
                        if (!string.IsNullOrEmpty(serviceWsUrl))
                        {
                            serviceLocation = new Uri(serviceWsUrl);
                        }
                        else
                        {
                            serviceWsUrl = _activator.GetServiceUri();
                            if (!string.IsNullOrEmpty(serviceWsUrl))
                            {
                                serviceLocation = new Uri(serviceWsUrl);
                            }
                        }
                    }
                    catch (DeadObjectException ex)
                    {
                        Brimeto.Logging.Log.Instance(this).Error("Got a dead object exception.", ex);
                    }

                    try
                    {
                        // Issue event with success or failure
                        if (Completed != null)
                            Completed(serviceLocation);
                    }
                    catch (Exception e)
                    {
                        Brimeto.Logging.Log.Instance(this).Error(e.Message, e);
                    }
                });
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                //
                // We JNI was created we need to dispose it because its a native class.
                // We do not wait for the Finalizer
                //
                try
                {
                    // The field is cleared before disposal so a second disconnect does not dispose
                    // the same proxy twice.
                    var activator = _activator;
                    _activator = null;
                    if (activator != null)
                    {
                        activator.Dispose();
                        activator = null;
                    }
                }
                catch (Exception e)
                {
                    Brimeto.Logging.Log.Instance(this).Error(e.Message, e);
                }

                //
                // Fire the event
                //
                try
                {
                    if (ServiceDisconnected != null)
                        ServiceDisconnected();
                }
                catch (Exception e)
                {
                    Brimeto.Logging.Log.Instance(this).Error(e.Message, e);
                }
            }
        }
        #endregion

        #region locals
        private GNSSAPIServiceConnection _apiServiceConnection = null;
        #endregion

        #region Properties
        private Context Context { get; set; }
        #endregion

        #region Constructors

        public GNSSDirectServiceLocator(Context context)
        {
            Context = context;
        }
        #endregion

        // Implementation of IDisposable
        public void Dispose()
        {
            // Make sure unsubscription happens
            UnbindService();
            // Dispose always unbinds, so the events stop after it; Locate can bind again
            // afterwards.
            GC.SuppressFinalize(this);
        }

        // Implementation of IGNSSDirectServiceLocator
        public void Locate()
        {
            BindService();
        }


        #region Management Methods

        private void OnServiceDisconnected()
        {
            // The dead connection is unbound and its events are unsubscribed.
            UnbindService();
        }

        private void OnCompleted(Uri serviceLocation)
        {
            try
            {
                if (serviceLocation != null)
                {
                    // Invoke the located event
                    if (Located != null)
                    {
                        Located(serviceLocation);
                    }
                }
                else
                {
                    // Invoke the not located event
                    if (NotLocated != null)
                    {
                        NotLocated();
                    }
                }
            }
            catch (Exception e)
            {
                Brimeto.Logging.Log.Instance(this).Error(e.Message, e);
            }
        }

        /// <summary>
        /// Each call tears down any previous binding first, so at most one connection is held.
        /// </summary>
        private void BindService()
        {
            // Make sure there is nothing in the pipe
            UnbindService();

            // Make sure we have a manager
            if (Context == null)
                return;

            // Attempt binding
            try
            {
                // Create a service connector
                var apiServiceConnection = new GNSSAPIServiceConnection(this);

                //
                // Bind service
                //
                Intent serviceIntent = new Intent("com.brimeto.gnssdirect.GNSSServiceIntent");
                //
                // NOTE: This must match the manifest.xml in the gnss direct service
                //
                serviceIntent.SetComponent(new ComponentName("com.brimeto.gnssdirect", "com.brimeto.gnssdirect.GNSSService"));
                // The returned status is logged; a failed bind raises NotLocated.
                var status = Context.BindService(serviceIntent, apiServiceConnection, Bind.AutoCreate);
                Brimeto.Logging.Log.Instance(this).DebugFormat("Bind service returned: {0}", status);
                if (!status)
                    OnCompleted(null);


                // Watch service completion and disconnection
                apiServiceConnection.Completed += OnCompleted;
                apiServiceConnection.ServiceDisconnected += OnServiceDisconnected;

                // Store
                _apiServiceConnection = apiServiceConnection;
            }
            catch (Exception e)
            {
                Brimeto.Logging.Log.Instance(this).Error(e.Message, e);
                // Binding errors are logged and rethrown to the Locate caller, unlike unbind
                // errors, which are swallowed.
                throw;
            }
        }

        private void UnbindService()
        {
            try
            {
                // Retrieve local service connection
                var apiServiceConnection = _apiServiceConnection;
                // Cleared before unbinding so a failing unbind does not leave a stale connection
                // stored.
                _apiServiceConnection = null;
                if (apiServiceConnection == null)
                    return;

                // Unsubscribe from disconnected event
                apiServiceConnection.ServiceDisconnected -= OnServiceDisconnected;

                // Unsubscribe from completed event
                apiServiceConnection.Completed -= OnCompleted;

                // Unbind the service
                Context.UnbindService(apiServiceConnection);

                // Clean up locals
                apiServiceConnection = null;
            }
            catch (Exception e)
            {
                Brimeto.Logging.Log.Instance(this).Error(e.Message, e);
            }
        }
        #endregion

        public event Action<Uri> Located;

        public event Action NotLocated;
    }
}
