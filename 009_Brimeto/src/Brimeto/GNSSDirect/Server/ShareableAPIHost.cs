/*
 * Runs a ConnectionListener on its own named thread and passes the listener's endpoint, connection
 * and permission events on to its own subscribers. Start builds a listener, hooks it up and starts
 * a thread that runs it against the engine manager. If the host was built to restart, the thread
 * swaps in a fresh, hooked-up listener each time a run ends with a status other than Stopped. Stop
 * and the listener thread coordinate through listenerLock and the listenerThread field, and each
 * listener is unhooked, asked to stop and disposed when it is replaced or when the host stops.
 * After Stop, Start may be called again.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

namespace Brimeto.GNSSDirect.Server
{
    public class ShareableAPIHost : IDisposable
    {
        #region Events

        /// <summary>
        /// Raised with the endpoints the listener reports; ServiceUris holds the same value and
        /// stays null until the first report.
        /// </summary>
        public event ProtectedEventHandler<IEnumerable<KeyValuePair<AddressFamily, Uri>>> ServiceUrisChanged;

        public event ProtectedEventHandler<int> ClientConnected;

        public event ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> RequestPlatformPermissions;

        public event ProtectedEventHandler<Guid> UserPermissionRequired;

        public event ProtectedEventHandler<int> ClientDisconnected;

        #endregion Events

        #region Fields

        private readonly GNSSEngineManager engineManager;

        /// <summary>
        /// The listener in use; null before Start, after Stop and after a failed thread start, and
        /// Start throws while it is set.
        /// </summary>
        private ConnectionListener listener;

        /// <summary>
        /// Stop clears this under listenerLock, which is how RunListener learns that it must not
        /// replace its listener.
        /// </summary>
        private Thread listenerThread;

        /// <summary>
        /// When false, RunListener returns after the first run whatever status that run ends with.
        /// </summary>
        private readonly bool restartServer;

        /// <summary>
        /// When false, platform permission requests are granted at once instead of being raised as
        /// RequestPlatformPermissions.
        /// </summary>
        private readonly bool supportsPlatformPermissions;

        private readonly object listenerLock = new object();

        #endregion Fields

        #region Public Properties

        public IEnumerable<KeyValuePair<AddressFamily, Uri>> ServiceUris { get; private set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Leaves platform permission support off, so each permission request from the listener is
        /// answered as granted.
        /// </summary>
        public ShareableAPIHost(GNSSEngineManager engineManager, bool restartServer)
        {
            this.engineManager = engineManager;
            this.restartServer = restartServer;
            ServiceUris = null;
            supportsPlatformPermissions = false;
        }

        public ShareableAPIHost(GNSSEngineManager engineManager, bool restartServer, bool supportsPlatformPermissions)
        {
            this.engineManager = engineManager;
            this.restartServer = restartServer;
            ServiceUris = null;
            this.supportsPlatformPermissions = supportsPlatformPermissions;
        }

        #endregion Constructors

        #region Private Methods

        private void Hookup(ConnectionListener api)
        {
            api.ListeningEndpointsChanged += new ProtectedEventHandler<IEnumerable<KeyValuePair<AddressFamily, Uri>>>(OnServiceUrisChanged);
            api.ConnectionOpened += new ProtectedEventHandler<int>(OnClientConnected);
            api.ConnectionClosed += new ProtectedEventHandler<int>(OnClientDisconnected);
            api.PermissionRequested += new ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri>(OnRequestPlatformPermissions);
            api.UserPermissionRequired += new ProtectedEventHandler<Guid>(OnUserPermissionRequired);
        }

        /// <summary>
        /// Detaches in the reverse order of Hookup; removing new delegate instances works because
        /// delegates built from the same method and target compare equal.
        /// </summary>
        private void Unhook(ConnectionListener api)
        {
            api.UserPermissionRequired -= new ProtectedEventHandler<Guid>(OnUserPermissionRequired);
            api.PermissionRequested -= new ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri>(OnRequestPlatformPermissions);
            api.ConnectionClosed -= new ProtectedEventHandler<int>(OnClientDisconnected);
            api.ConnectionOpened -= new ProtectedEventHandler<int>(OnClientConnected);
            api.ListeningEndpointsChanged -= new ProtectedEventHandler<IEnumerable<KeyValuePair<AddressFamily, Uri>>>(OnServiceUrisChanged);
        }



        private void OnServiceUrisChanged(IEnumerable<KeyValuePair<AddressFamily, Uri>> uris) //Service URIs changed
        {
            ServiceUris = uris;
            ProtectedEventHandlerExtensions.Publish(ServiceUrisChanged, uris);
        }
        private void OnRequestPlatformPermissions(IRequestPlatformPermissionsListener permissionsListener, Uri uri) //Request Platform Permissions
        {
            // Without platform support the request is granted on the spot, so subscribers of
            // RequestPlatformPermissions are never asked.
            if (!supportsPlatformPermissions)
            {
                permissionsListener.OnPlatformPermissionsResults(uri, true);
                return;
            }

            ProtectedEventHandlerExtensions.Publish(RequestPlatformPermissions, permissionsListener, uri);
        }
        private void OnUserPermissionRequired(Guid requestId) //User Permission Request
        {
            ProtectedEventHandlerExtensions.Publish(UserPermissionRequired, requestId);
        }

        private void OnClientConnected(int clientId) //Client Connected
        {
            ProtectedEventHandlerExtensions.Publish(ClientConnected, clientId);
        }

        private void OnClientDisconnected(int clientId) //Client Disconnected
        {
            ProtectedEventHandlerExtensions.Publish(ClientDisconnected, clientId);
        }

        #endregion Private Methods



        #region Public Methods

        public void Start()
        {
            if (listener != null)
            {
                throw new InvalidOperationException(Messages.GetString(24330));
            }

            // Events are hooked up before the thread can run the listener.
            var api = new ConnectionListener();
            Hookup(api);

            try
            {
                Thread thread = new Thread(new ThreadStart(RunListener));
                thread.Name = Messages.GetString(24443);
                // Both fields are set before thread.Start because RunListener reads listener first
                // and later compares listenerThread with the current thread.
                listenerThread = thread;
                listener = api;
                thread.Start();
            }
            catch (Exception exc)
            {
                // If the thread cannot start, the exception is logged, not rethrown, and the host
                // goes back to the unstarted state with the new listener unhooked and disposed, so
                // Start can be tried again.
                Log.Instance<ShareableAPIHost>(this).Error(exc.Message, exc);
                listener = null;
                listenerThread = null;
                ShutdownListener(api);
            }
        }

        public void Stop()
        {
            // The running listener is asked to stop so that Join below can return, and it is
            // detached and disposed only after its thread has ended, so Run never finds its slots
            // and events disposed under it. The lock keeps the listener thread from putting a new
            // listener in place meanwhile, and the cleared thread field tells it to end.
            Thread thread;
            lock (listenerLock)
            {
                listener?.RequestStop();
                thread = listenerThread;
                listenerThread = null;
            }
            if (thread != null)
            {
                thread.Join();
            }
            DetachListener();
        }
        /// <summary>
        /// Clears the field before shutting the listener down; with no listener it does nothing, so
        /// Stop is harmless on a host that never started or has already stopped.
        /// </summary>
        private void DetachListener()
        {
            ConnectionListener api = listener;
            listener = null;
            ShutdownListener(api);
        }

        private void ShutdownListener(ConnectionListener api)
        {
            if (api == null)
            {
                return;
            }

            // Unhooked first, so anything the listener raises while stopping or disposing no
            // longer reaches the host's subscribers.
            Unhook(api);
            api.RequestStop();
            api.Dispose();
        }

        private void RunListener()
        {
            ConnectionListener.ListenerStatus status = default(ConnectionListener.ListenerStatus);
            while (status != ConnectionListener.ListenerStatus.Stopped)
            {
                ConnectionListener api = listener;
                GNSSEngineManager manager = engineManager;
                // Each pass runs the current listener until Run hands back a status.
                api.Run(manager, out status);
                // For example, a host built with restartServer false ends the thread after one
                // run, Stopped or not, and leaves the listener for Stop to dispose.
                if (!restartServer)
                {
                    break;
                }
                // A Stopped status ends the loop through the while test without a restart.
                if (status == ConnectionListener.ListenerStatus.Stopped)
                {
                    continue;
                }
                Log.Instance<ShareableAPIHost>(this).Info(Messages.GetString(24413));
                lock (listenerLock)
                {
                    // Stop has cleared the thread field and waits for this thread to end.
                    if (listenerThread != Thread.CurrentThread)
                    {
                        break;
                    }
                    // The swap happens under the lock, so a Stop that asks for a stop sees either
                    // the old listener or the new one, never a disposed one.
                    DetachListener();
                    ConnectionListener api2 = new ConnectionListener();
                    Hookup(api2);
                    listener = api2;
                }
            }
        }



        #endregion Public Methods

        #region IDisposable Methods

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// A call with false does nothing; Dispose(true) stops the host and waits for the listener
        /// thread to end.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }

        #endregion IDisposable Methods
    }
}
