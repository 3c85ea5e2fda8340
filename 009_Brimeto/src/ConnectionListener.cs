using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brimeto.GNSSDirect.Server;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

internal class ConnectionListener : IDisposable
{
    #region Public events
    public event ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> PermissionRequested;

    public event ProtectedEventHandler<Guid> UserPermissionRequired;

    public event ProtectedEventHandler<IEnumerable<KeyValuePair<AddressFamily, Uri>>> ListeningEndpointsChanged;

    public event ProtectedEventHandler<int> ConnectionOpened;
    public event ProtectedEventHandler<int> ConnectionClosed;
    #endregion

    #region Locals
    /// <summary>
    /// Attribute field for the actual connection service point state.
    /// </summary>
    private ListenerStatus state = ListenerStatus.Listening;

    /// <summary>
    /// Event used for signaling the accepting threads to stop processing new clients requests.
    /// </summary>
    private EventWaitHandle endServiceEvent = new ManualResetEvent( false);

    /// <summary>
    /// Event raised when accepting threads are allowed to proceed to accepting new connections.
    /// </summary>
    private EventWaitHandle proceedAccepting = new AutoResetEvent( false);

    /// <summary>
    /// Attribute field for IPV4 and/or IPV6 listeners.
    /// </summary>
    private List<ListenerSlot> clientAcceptors = null;

    private readonly IPEndPoint[] ipEndPoints = null;
    private int maxIpConnections = 10;
    private Dictionary<int, IClientConnection> connectionCollection = new Dictionary<int, IClientConnection>();
    private readonly Object fLock = new object();
    #endregion

    #region Public properties
    public bool IsStopping
    {
        get
        {
            return this.endServiceEvent.WaitOne( 0, false);
        }
    }
    #endregion

    #region Public implementation

    #endregion

    public ConnectionListener(IPEndPoint[] ipEndpoints)
    {
        this.ipEndPoints = ipEndpoints;
    }

    /// <summary>
    /// Public class constructor.
    /// </summary>
    public ConnectionListener()
    {
        IPEndPoint loopbackIPV4 = new IPEndPoint(IPAddress.Loopback, 0);
        IPEndPoint loopbackIPV6 = new IPEndPoint(IPAddress.IPv6Loopback, 0);
        // Port 0 lets the system pick a free port for each family; IPv6 comes first, so it gets
        // the first accept number.
        this.ipEndPoints = new IPEndPoint[2] {loopbackIPV6, loopbackIPV4};
    }

    /// <summary>
    /// This method accepts the client requests to the service host in continue.
    /// </summary>
    public void Run(GNSSEngineManager instance, out ListenerStatus status)
    {
        ILogger log = Log.Instance<ConnectionListener>(this);
        log.Info("Incoming requests service started ->");
        var index = -1;

        this.StartListeners(instance);

        // The loop exits only once endServiceEvent is set; RequestStop and Unblock are the only
        // places that set it, and Unblock also wakes the WaitAny below.
        while (!this.IsStopping)
        {
            List<EventWaitHandle> waitHandles = new List<EventWaitHandle>();
            foreach (ListenerSlot listener in this.clientAcceptors)
            {
                waitHandles.Add(listener.ReadyEvent);
                // A slot that is not busy has no accept pending, so a new AcceptLoop is queued for
                // it. AcceptLoop sets IsBusy only after it starts on a pool thread, so a wake-up
                // in between could queue a second accept on the same listener.
                if (!listener.IsBusy) // if socket not activated, so new instance
                {
                    // Every queued accept takes the next number from one shared counter across
                    // both address families, so the first accepts get 0 and 1, and these numbers
                    // become the keys in connectionCollection.
                    listener.AcceptCount = ++index;

                    // queue task for accepting
                    ThreadPool.QueueUserWorkItem(this.AcceptLoop, listener);
                }
            }

            // With no endpoints configured nothing could ever signal the wait, so the service
            // stops itself instead of blocking forever.
            if (waitHandles.Count == 0)
            {
                this.RequestStop(); // kill it all
                continue;
            }

            WaitHandle[] hdls = waitHandles.ToArray();
            // Wakes when any slot finishes an accept attempt or is signalled by Unblock; the
            // slot's AutoResetEvent clears itself on release, so each signal causes exactly one
            // pass.
            WaitHandle.WaitAny(hdls);
        }

        // evaluate loop message 
        if (this.state == ListenerStatus.Stopped)
        {
            Log.Instance<ConnectionListener>(this).Info("Service stopping.");
        }
        else
        {
            Log.Instance<ConnectionListener>(this).Info("Service stopped.");
        }

        this.ClosePointObjects();

        Log.Instance<ConnectionListener>(this).Info("<- Incoming requests service ended.");

        status = this.state;
    }

    /// <summary>
    /// Opens a listener on every configured endpoint and publishes the resulting endpoints.
    /// </summary>
    private void StartListeners(GNSSEngineManager engine)
    {
        this.state = ListenerStatus.Listening;

        TcpListener tcpListener = null;
        List<KeyValuePair<AddressFamily, Uri>> endpoints = new List<KeyValuePair<AddressFamily, Uri>>();
        this.clientAcceptors = new List<ListenerSlot>();
        foreach (IPEndPoint endPoint in this.ipEndPoints)
        {
            tcpListener = new TcpListener(endPoint);
            tcpListener.Start();
            this.clientAcceptors.Add(new ListenerSlot(engine, tcpListener));
            endpoints.Add(new KeyValuePair<AddressFamily, Uri>(endPoint.AddressFamily, new Uri(Messages.ayb(22806) + tcpListener.LocalEndpoint.ToString())));
        }

        // Subscribers get the endpoints actually bound, so with port 0 in the default constructor
        // they learn the ports the system assigned.
        ProtectedEventHandlerExtensions.Publish<IEnumerable<KeyValuePair<AddressFamily, Uri>>, List<KeyValuePair<AddressFamily, Uri>>>(this.ListeningEndpointsChanged, endpoints);
    }

    /// <summary>
    /// Stops and disposes all listeners and stops all client connections.
    /// </summary>
    void ClosePointObjects()
    {
        int connectionID = -1;
        try
        {
            // A copy of the slot list is detached and torn down, so a later call or Unblock finds
            // null and skips it, and an Unblock already enumerating the list is not disturbed.
            List<ListenerSlot> slots = (this.clientAcceptors == null) ? null : new List<ListenerSlot>(this.clientAcceptors);
            this.clientAcceptors = null;
            if (slots != null && slots.Count != 0)
            {
                TcpListener tcpListener = null;
                ListenerSlot slot = null;
                while (slots.Count > 0)
                {
                    slot = slots[0];
                    slots.RemoveAt(0);
                    if (slot == null)
                    {
                        continue;
                    }
                    tcpListener = slot.Listener;
                    if (tcpListener != null)
                    {
                        // Stopping the listener makes a pending AcceptTcpClient on a pool thread
                        // throw, and that thread then ends in AcceptLoop's catch.
                        tcpListener.Stop();
                        tcpListener = null;
                    }
                    slot = Helpers.Dispose(slot);
                }
                slots = null;
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ConnectionListener>(this).Error(ex.Message, ex);
        }

        // copy list outside lock, because we later modifiying connections later.
        Dictionary<int, IClientConnection> connCol = null;
        // The dictionary is swapped for null under the lock, so AcceptLoop and
        // StopClientConnection see null afterwards and no longer add or remove entries while it is
        // enumerated below.
        lock (this.fLock)
        {
            connCol = this.connectionCollection;
            this.connectionCollection = null;
        }
        if (connCol == null)
        {
            return;
        }
        IClientConnection instance = null;

        foreach (KeyValuePair<int, IClientConnection> p in connCol)
        {
            // stop local connection
            try
            {
                instance = p.Value;
                if (instance != null)
                {
                    connectionID = instance.ConnectionID;
                    // Unsubscribing first keeps Stop from calling StopClientConnection, which
                    // would dispose the instance and publish ConnectionClosed a second time.
                    instance.ConnectionClosed -= this.StopClientConnection;
                    instance.Stop();
                    ProtectedEventHandlerExtensions.Publish<int, int>(ConnectionClosed, connectionID);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ConnectionListener>(this).ErrorFormat("Accepting TCP client: " + ex.Message, connectionID, ex);
            }
        }
        connCol.Clear();
    }

    private void AcceptLoop(object state)
    {
        if (null == state)
        {
            throw new ArgumentNullException();
        }

        ListenerSlot listenerInstance = (ListenerSlot)state;
        if (listenerInstance.Listener == null)
        {
            throw new ArgumentNullException();
        }

        // Cleared again on every exit path that signals the slot, so Run can queue the next accept
        // for this listener.
        listenerInstance.IsBusy = true; // lock parallel access waiting for client

        GNSSEngineManager engine = listenerInstance.EngineManager;
        TcpListener tcpListener = listenerInstance.Listener;
        int connectionNumber = listenerInstance.AcceptCount;

        GnssTcpSession clientInstance = null;

        try
        {
            // This can block the pool thread until a connection closes while the limit is reached.
            if (!this.BlockPermitted())
            {
                listenerInstance.IsBusy = false;
                listenerInstance.Signal();
                return;
            }

            // The client is built and wired before the blocking accept, so the permission events
            // are already hooked when HandleConnection starts using the socket.
            clientInstance = new GnssTcpSession(engine, connectionNumber);

            clientInstance.RequestPlatformPermissions += new ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri>(this.AskForPlatformPermissions);
            clientInstance.UserPermissionRequired += new ProtectedEventHandler<Guid>(this.AskForUserPermissions);
            clientInstance.ConnectionClosed += new ProtectedEventHandler<IClientConnection>(this.StopClientConnection);

            string ipAddrType = string.Empty;
            if (tcpListener.LocalEndpoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                ipAddrType = "IPv4";
            }
            else if (tcpListener.LocalEndpoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                ipAddrType = "IPv6";
            }
            string ipAddr = tcpListener.LocalEndpoint.ToString();
            Log.Instance<ConnectionListener>(this).InfoFormat(@"Client accepted ({0}): {1}", ipAddrType, ipAddr);

            // Blocks until a client connects. The slot is freed and signalled only afterwards, so
            // each listener has at most one pending accept.
            clientInstance.HandleConnection(tcpListener.AcceptTcpClient());
            listenerInstance.IsBusy = false;
            listenerInstance.Signal();

            bool existCon = false;
            lock (this.fLock)
            {
                // Null means ClosePointObjects already ran; the new client is then disposed
                // instead of being tracked.
                if (this.connectionCollection != null)
                {
                    // Add throws on a duplicate key; connection numbers only grow, so within one
                    // Run a key is never reused.
                    this.connectionCollection.Add(connectionNumber, (IClientConnection)clientInstance);
                    existCon = true;
                }
            }
            if (existCon)
            {
                Log.Instance<ConnectionListener>(this).InfoFormat(@"Connection established ({0}, {1}): {2}", connectionNumber, ipAddrType, ipAddr);
                ProtectedEventHandlerExtensions.Publish<int, int>(ConnectionOpened, connectionNumber);
                return;
            }
            else
            {
                Log.Instance<ConnectionListener>(this).DebugFormat(@"Access failed for client ID {0}. IP address {1}.", connectionNumber);
                clientInstance.Dispose();
                clientInstance = null;
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ConnectionListener>(this).ErrorFormat("Accepting TCP client: " + ex.Message, connectionNumber, ex);
            Log.Instance<ConnectionListener>(this).DebugFormat(@"Tcp access failed for client ID {0}.", connectionNumber);
        }
        try
        {
            // Reached only when adding failed or an exception was thrown. Unsubscribing before
            // disposal keeps a close event from running StopClientConnection on a connection that
            // was never tracked.
            if (clientInstance != null)
            {
                // We do only dispose the instance here on failure.
                // We do not set the connection close, because the close event will take care.
                clientInstance.ConnectionClosed -= this.StopClientConnection;
                clientInstance.UserPermissionRequired -= this.AskForUserPermissions;
                clientInstance.Dispose();
                clientInstance = null;
            }
            // A failed accept frees and signals the slot too, so Run queues the next accept for
            // this listener; once stopping, Run has left its loop and queues none.
            listenerInstance.IsBusy = false;
            listenerInstance.Signal();
        }
        catch (Exception ex)
        {
            Log.Instance<ConnectionListener>(this).ErrorFormat("Accepting TCP client: " + ex.Message, connectionNumber, ex);
        }
    }

    #region Public methods

    /// <summary>
    /// This method ends the current incoming connection service orchestration as well
    /// as the running service connections.
    /// This method is non blocking.
    /// </summary>
    public void RequestStop()
    {
        // Setting the state before waking the threads lets Run see Stopped once the loop ends.
        this.state = ListenerStatus.Stopped;
        this.Unblock();
    }

    #endregion

    #region Class private implementation
    /// <summary>
    /// This private class keeps track of incoming in parallel accept connection calls on the service port
    /// as the incoming connection callback is provided from this class and the overall housekeeping.
    /// This implementation is symmetric for IPV4 and IPV6.
    /// </summary>
    private class ListenerSlot : IDisposable
    {
        #region Instance locals
        private GNSSEngineManager gnssEngine = null;
        private TcpListener m_Listener = null;
        private int m_ConnectionNumber = -1;
        private bool m_Accepting = false;
        private EventWaitHandle m_AcceptingEvent = null;
        #endregion

        #region Instance properties
        public GNSSEngineManager EngineManager
        {
            get
            {
                return this.gnssEngine;
            }
            private set
            {
                this.gnssEngine = value;
            }
        }

        public TcpListener Listener
        {
            get
            {
                return this.m_Listener;
            }
            set
            {
                m_Listener = value;
            }
        }

        public int AcceptCount
        {
            get
            {
                return this.m_ConnectionNumber;
            }
            set
            {
                this.m_ConnectionNumber = value;
            }
        }

        public bool IsBusy
        {
            get
            {
                return m_Accepting;
            }
            set
            {
                m_Accepting = value;
            }
        }

        public EventWaitHandle ReadyEvent
        {
            get
            {
                return this.m_AcceptingEvent;
            }
            private set
            {
                this.m_AcceptingEvent = value;
            }
        }
        #endregion

        /// <summary>
        /// Creates the slot for a listener.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="listener"></param>
        public ListenerSlot(GNSSEngineManager engine, TcpListener listener)
        {
            this.EngineManager = engine;
            this.Listener = listener;
            this.AcceptCount = -1;
            this.IsBusy = false;
            // AutoResetEvent, so each Signal releases Run's WaitAny exactly once.
            this.ReadyEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Sets the ready event.
        /// </summary>
        public void Signal()
        {
            EventWaitHandle eventHandle = this.ReadyEvent;
            if (eventHandle == null)
            {
                return;
            }
            eventHandle.Set();
        }

        /// <summary>
        /// Resets the ready event.
        /// </summary>
        public void ResetSignal()
        {
            EventWaitHandle eventHandle = this.ReadyEvent;
            if (eventHandle == null)
            {
                return;
            }
            eventHandle.Reset();
        }

        /// <summary>
        /// Releases the ready event.
        /// </summary>
        public void Dispose()
        {
            // Only the event is released; the TcpListener is stopped separately by
            // ClosePointObjects.
            this.ReadyEvent = Helpers.Dispose(this.ReadyEvent);
            GC.SuppressFinalize(this);
        }
    }
    #endregion

    #region State machine implementation
    /// <summary>
    /// Public implementation for client connection state machine.
    /// </summary>
    public enum ListenerStatus
    {
        Idle = 0,       // Connection listeners are not yet active.
        Stopped = 1,    // Services are withdrawn.
        Listening = 2   // Listeners are serving.
    }
    #endregion

    /// <summary>
    /// Unblock all waiting listeners.
    /// </summary>
    private void Unblock()
    {
        // set all events
        this.endServiceEvent?.Set();

        if( this.clientAcceptors != null)
        {
            foreach( var l in this.clientAcceptors)
            {
                l.Signal();
            }               
        }
    }

    /// <summary>
    /// Method returns true, if another connection can be permitted.
    /// </summary>
    /// <returns></returns>
    private bool BlockPermitted()
    {
        // The count is read without fLock. Reaching the limit, maxIpConnections (10), makes the
        // accepting thread wait.
        int n = this.connectionCollection.Count;
        if( n < this.maxIpConnections )
        {
            return true;
        } 
        else
        {
            Log.Instance<ConnectionListener>( this).Info( "Revoke incomming request, because the allowed numbers of active connection are reached. Wait here");
        }

        try
        {
            EventWaitHandle waitEvent = this.proceedAccepting;
            if (waitEvent != null)
            {
                // proceedAccepting is an AutoResetEvent set once per closed connection, so each
                // close releases one waiting accept thread. Disposing the event makes this wait
                // throw, which leads to the return of false.
                this.proceedAccepting.WaitOne();
                Log.Instance<ConnectionListener>( this).Info( "Incomming request can be proceeded, because the allowed numbers of active connection are lower now.");
                return true;
            }
            Log.Instance<ConnectionListener>( this).Error( Messages.ayb(22688));
        }
        catch( Exception ex)
        {
            Log.Instance<ConnectionListener>( this).Error( ex.Message, ex);
        }

        return false;
    }

    #region Private implementation

    /// <summary>
    /// The callback method for permission request from native platforms.
    /// </summary>
    /// <param name="listener"></param>
    /// <param name="uri"></param>
    private void AskForPlatformPermissions(IRequestPlatformPermissionsListener listener, Uri uri)
    {
        ProtectedEventHandlerExtensions.Publish(this.PermissionRequested, listener, uri);
    }

    /// <summary>
    /// The callback method for permission request for user login.
    /// </summary>
    /// <param name="uniqueID"></param>
    private void AskForUserPermissions(Guid uniqueID)
    {
        ProtectedEventHandlerExtensions.Publish(this.UserPermissionRequired, uniqueID);
    }

    /// <summary>
    /// This callback method is signaled, if the client connection was closed. 
    /// This allows us to remove the connection from the service list.
    /// </summary>
    /// <param name="instance"></param>
    private void StopClientConnection(IClientConnection instance)
    {
        if (instance == null) return;
        try
        {
            int connectionID = instance.ConnectionID;
            lock (this.fLock)
            {
                if (this.connectionCollection != null)
                {
                    // Removing the entry frees room under the limit, and the event set below wakes
                    // a thread waiting in BlockPermitted.
                    this.connectionCollection.Remove(connectionID);
                }
            }
            instance.Dispose();
            instance = null;

            Log.Instance<ConnectionListener>(this).InfoFormat("Client connection stopped ({0})", connectionID);

            ProtectedEventHandlerExtensions.Publish<int, int>(ConnectionClosed, connectionID);

            // Set after the entry is removed, so a woken accept thread sees the lower count.
            this.proceedAccepting?.Set();

        }
        catch (Exception ex)
        {
            Log.Instance<ConnectionListener>(this).ErrorFormat("Accepting TCP client: " + ex.Message, instance.ConnectionID, ex );
        }
    }

    #endregion

    /// <summary>
    /// Public class Dispose method.
    /// </summary>
    public void Dispose()
    {
        Dispose( true);
        GC.SuppressFinalize( this);
    }

    /// <summary>
    /// Support method following the dispose pattern.
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose( bool disposing)
    {
        if( disposing)
        {
            // Unblock comes first so that Run and waiting accept threads are woken before the
            // listeners and connections are torn down.
            this.Unblock();
            this.ClosePointObjects();

            EventWaitHandle endEvent = this.endServiceEvent;
            this.endServiceEvent = null;
            if (endEvent != null)
            {
                endEvent.Close();
                endEvent = null;
            }

            // This event is closed last, after the connections are stopped, so
            // StopClientConnection calls made during teardown can still set it.
            EventWaitHandle proceedEvent = this.proceedAccepting;
            this.proceedAccepting = null;
            if (proceedEvent != null)
            {
                proceedEvent.Close();
                proceedEvent = null;
            }
        }
    }
}
