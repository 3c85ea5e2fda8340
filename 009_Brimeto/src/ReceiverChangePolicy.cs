/*
 * Arbitrates requests to change a receiver setting of type T, one at a time. ProcessRequest makes
 * a request current, starts the stopwatch and timer and raises UserPermissionRequired. Allow,
 * Deny, a cancel by the requestor, a conflicting newer request or the timeout all end in
 * ResolveRequest, which raises Resolved and, on a grant, turns the request into the held request
 * with a hold for every affected client and for the requestor. Once ReleaseHold, CancelFor or the
 * hold timeout has removed the last hold, ApplyChange gets the target and Changed follows. The
 * request-handling entry points and the timer callback take m_lock, and one timer serves both
 * timeouts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.Localization;
using Brimeto.GNSSDirect.Server.Policies;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

internal class ReceiverChangePolicy<T> : IPolicy<T>, IDisposable
{
    /// <summary>
    /// Published by ProcessRequest once a request becomes current, while m_lock is held.
    /// </summary>
    public event ProtectedEventHandler<ReceiverChangeRequest<T>> UserPermissionRequired;

    /// <summary>
    /// Published by ResolveRequest with the grant flag, except while m_initialized is true.
    /// </summary>
    public event ProtectedEventHandler<ReceiverChangeRequest<T>, bool> Resolved;

    /// <summary>
    /// Published when a granted request becomes the held request, after its hold set has been
    /// filled.
    /// </summary>
    public event ProtectedEventHandler<ReceiverChangeRequest<T>> ChangeHeld;

    /// <summary>
    /// Published with the held request's Target once the last hold on it is released, before
    /// Changed.
    /// </summary>
    public event ProtectedEventHandler<T> ApplyChange;

    public event ProtectedEventHandler<ReceiverChangeRequest<T>> Changed;

    /// <summary>
    /// Releases any hold which that client had on the input request.
    /// </summary>
    public void ReleaseHold(ReceiverChangeRequest<T> heldRequest, IGNSSEngineClient client)
    {
        // Handlers of ApplyChange and Changed are called inside m_lock; the lock is re-entrant, so
        // they may call back into this policy on the same thread.
        Log.Instance<ReceiverChangePolicy<T>>(this).TraceFormat(Strings.Method_0_2, heldRequest, client);

        lock (this.m_lock)
        {
            ReceiverChangeRequest<T> current = this.m_heldRequest;
            // Only the request that is now held can be released; a stale or foreign request is
            // logged and ignored.
            if (current != heldRequest)
            {
                if (current != null)
                {
                    Log.Instance<ReceiverChangePolicy<T>>(this).WarnFormat(Strings.CannotRelease0For1OnlyHeld, heldRequest, client, current);
                }
                else
                {
                    Log.Instance<ReceiverChangePolicy<T>>(this).WarnFormat(Strings.CannotRelease0For1NoneHeld, heldRequest, client);
                }

                return;
            }
            else if (current == null)
            {
                Log.Instance<ReceiverChangePolicy<T>>(this).WarnFormat(Strings.ReceivedExtraRelease, client);
                return;
            }

            if (this.m_clientHoldRequests != null)
            {
                // Removing a client that holds nothing changes nothing. With holds {A, B},
                // releasing A leaves one entry and returns, and releasing B empties the set and
                // applies the change.
                this.m_clientHoldRequests.Remove(client);

                if (this.m_clientHoldRequests.Count > 0)
                {
                    return;
                }
            }

            Timer timer = this.m_timer;
            if (timer != null)
            {
                // Disarms the hold timeout so OnTimer does not release a change that has already
                // been applied.
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            }

            this.ApplyChange.Publish(current.Target);
            this.Changed.Publish(current);

            this.m_heldRequest = null;
        }
    }

    public ReceiverChangeRequest<T> GetRequestForUser(Guid request)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).TraceFormat(Strings.GetRequestForUserRequest_0, request);

        lock (this.m_lock)
        {
            ReceiverChangeRequest<T> current = this.m_currentRequest;

            if (current == null)
            {
                return null;
            }
            else if (current.Identifier != request)
            {
                return null;
            }

            // Once a user has fetched the request, the request timeout no longer denies it. The
            // stopwatch is stopped without being reset, so the elapsed time stays fixed until
            // ResolveRequest resets it.
            this.m_clientPermissionRequested = true;
            Stopwatch stopwatch = this.m_stopWatch;
            stopwatch.Stop();

            if (this.m_timer != null)
            {
                this.m_timer.Change(Timeout.Infinite, Timeout.Infinite);
            }

            Log.Instance<ReceiverChangePolicy<T>>(this).DebugFormat(Strings.GetRequestForUserForRequest_0, stopwatch.ElapsedMilliseconds, current.RequestorClient);
            return current;
        }
    }

    /// <summary>
    /// Compares with == against m_currentRequest without taking m_lock.
    /// </summary>
    protected bool IsCurrentRequest(ReceiverChangeRequest<T> request)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).Trace(Strings.VerifyingPermissionForRequest);

        if (request != this.m_currentRequest)
        {
            return false;
        }

        return true;
    }

    protected virtual void ResolveRequest(ReceiverChangeRequest<T> request, bool grant, string comment)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).Trace(Strings.HandlingResponse);
        lock (this.m_lock)
        {
            ReceiverChangeRequest<T> current = this.m_currentRequest;
            // A request that is not current is still answered through Resolved, but it leaves the
            // current-request state alone.
            bool matchesCurrent = request == current;
            if (matchesCurrent)
            {
                Log.Instance<ReceiverChangePolicy<T>>(this).DebugFormat(Strings.ResponseToRequestCommonCleanup_0, current != null ? Strings.And_RequestWasReset : string.Empty);

                this.m_currentRequest = null;
                Stopwatch stopwatch = this.m_stopWatch;
                stopwatch.Stop();
                stopwatch.Reset();
                this.m_clientPermissionRequested = false;
            }

            Log.Instance<ReceiverChangePolicy<T>>(this).DebugFormat(Strings.HandlingReply0_Grant_1_2_FromUserInComment_3, matchesCurrent ? Strings.Curr : Strings.Outdated, request.RequestorClient.AuthorizationInfo.AppName, grant ? Strings.And : Strings.But, comment);

            // While InitialRequest has set m_initialized, nothing is published and no hold is
            // taken; only the current-request state is cleared if the seed matches.
            if (!this.m_initialized)
            {
                this.Resolved.Publish(request, grant);

                if (grant)
                {
                    this.m_heldRequest = request;

                    // Dictionary.Add throws on a duplicate key, so the requestor must not also be
                    // in AffectedApplications and the set must be empty here. ReleaseHold empties
                    // it before clearing m_heldRequest.
                    var hold = this.m_clientHoldRequests;

                    foreach (KeyValuePair<IGNSSEngineClient, IGNSSEngineClient> pair in request.AffectedApplications)
                    {
                        hold.Add(pair.Key, pair.Value);
                    }

                    hold.Add(request.RequestorClient, request.RequestorClient);

                    this.ChangeHeld.Publish(request);

                    if (this.m_timer != null)
                    {
                        // The same timer is now armed for the hold timeout, and OnTimer releases
                        // every hold when it fires.
                        this.m_timer.Change((long)FreeHoldTimeout.TotalMilliseconds, Timeout.Infinite);
                    }
                }
            }
        }
    }

    public void InitialRequest(ReceiverChangeRequest<T> seed)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).Trace(Strings.InitialRequest);
        lock (this.m_lock)
        {
            // The flag is set only for this nested call, so the seed is resolved quietly; being
            // inside m_lock keeps other threads from seeing it.
            this.m_initialized = true;
            ResolveRequest(seed, true, Strings.InitialRequestDesiredModification);
            this.m_initialized = false;
        }
    }

    public void Allow(ReceiverChangeRequest<T> request)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).Trace(Strings.Allow);
        lock (this.m_lock)
        {
            // Only the request that is now current can be answered; a late or unknown request is
            // logged and dropped.
            if (this.m_currentRequest != request)
            {
                Log.Instance<ReceiverChangePolicy<T>>(this).WarnFormat(Strings.Allow_MismatchedRequest_0, request);
                return;
            }

            ResolveRequest(request, true, Strings.AllowRequest);
        }
    }

    public void Deny(ReceiverChangeRequest<T> request)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).Trace(Strings.Deny);
        lock (this.m_lock)
        {
            if (this.m_currentRequest != request)
            {
                Log.Instance<ReceiverChangePolicy<T>>(this).WarnFormat(Strings.Deny_MismatchedRequest_0, request);
                return;
            }

            // Deny passes the same comment string as Allow; only the grant flag differs.
            ResolveRequest(request, false, Strings.AllowRequest);
        }
    }

    public void ProcessRequest(ReceiverChangeRequest<T> request)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).Trace(Strings.ProcessRequest);
        lock (this.m_lock)
        {
            ReceiverChangeRequest<T> current = this.m_currentRequest;
            // Only one request can be pending. An expired, unanswered current request is denied,
            // and the incoming one returns without being resolved or started. A repeat from the
            // same requestor denies both, and any other newcomer is denied.
            if (current != null)
            {
                Stopwatch watch = this.m_stopWatch;
                if (!this.m_clientPermissionRequested && watch.Elapsed > RequestTimeout)
                {
                    ResolveRequest(current, false, Strings.ProcessRequest_TimeoutExpired);
                    return;
                }
                else if (current.RequestorClient == request.RequestorClient)
                {
                    ResolveRequest(current, false, Strings.ProcessRequest_SameRequest);
                    ResolveRequest(request, false, Strings.ProcessRequest_NewRequest_MatchesExisting);
                    return;
                }

                ResolveRequest(request, false, Strings.ProcessRequest_NewRequest_NotMatching);
                return;
            }

            ReceiverChangeRequest<T> held = this.m_heldRequest;
            if (held != null)
            {
                // The held change must be released before the next request is accepted.
                ResolveRequest(request, false, Strings.ProcessRequest_HeldRequestPending);
                return;
            }

            // A subclass can return true to leave the request neither current nor resolved; the
            // base never defers.
            if (this.ShouldDeferRequest(request))
            {
                return;
            }

            Log.Instance<ReceiverChangePolicy<T>>(this).DebugFormat(Strings._0_DoingInitialCurrentRequestStart, current != null ? Strings.And_RequestWasReset : string.Empty);

            current = this.m_currentRequest = request;
            Log.Instance<ReceiverChangePolicy<T>>(this).DebugFormat(Strings.StartingIntitialRequestFrom_0_WithGuid_1, request.RequestorClient.AuthorizationInfo.AppName, request.Identifier.ToString());

            // The stopwatch was reset when the previous request was resolved, so it counts from
            // zero for this request.
            this.m_stopWatch.Start();

            this.UserPermissionRequired.Publish(this.m_currentRequest);

            if (this.m_timer != null)
            {
                // If this fires before the user fetches the request, OnTimer denies it.
                this.m_timer.Change((long)RequestTimeout.TotalMilliseconds, Timeout.Infinite);
            }
        }
    }

    /// <summary>
    /// The parameter is the incoming request, not m_currentRequest.
    /// </summary>
    protected virtual bool ShouldDeferRequest(ReceiverChangeRequest<T> current)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).Trace(Strings.ChangePolicyBaseDoingNothing);
        return false;
    }

    /// <summary>
    /// Clients added while no request is pending are ignored; OnClientAdded runs inside m_lock
    /// after the client joins the request.
    /// </summary>
    public void AddFor(IGNSSEngineClient client)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).TraceFormat(Strings.AddFor_0, client);
        lock (this.m_lock)
        {
            ReceiverChangeRequest<T> request = this.m_currentRequest;
            if (request == null)
            {
                return;
            }

            request.AddAffectedClient(client);
            OnClientAdded(client, request);
        }
    }

    protected virtual void OnClientAdded(IGNSSEngineClient owner, ReceiverChangeRequest<T> request)
    {
    }

    public void CancelFor(IGNSSEngineClient client)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).TraceFormat(Strings.CancelFor_0, client);
        lock (this.m_lock)
        {
            // Any hold the client has on the held change is dropped first, which may apply that
            // change if it was the last one.
            ReceiverChangeRequest<T> pending = this.m_heldRequest;

            if (pending != null)
            {
                ReleaseHold(pending, client);
            }

            ReceiverChangeRequest<T> current = this.m_currentRequest;

            if (current == null)
            {
                return;
            }

            // ResolveRequest clears m_currentRequest, but the local reference is still used below
            // to remove the client and call Clear.
            if (current.RequestorClient == client)
            {
                // The canceling client made the request, so deny it.
                ResolveRequest(current, false, Strings.ProcessRequest_ChangePolicy_WasCanceled);
            }

            current.RemoveAffectedClient(client);
            Clear(client, current);
        }
    }

    private void OnTimer(object state)
    {
        Log.Instance<ReceiverChangePolicy<T>>(this).Trace(Strings.TimerExpired);
        lock (this.m_lock)
        {
            ReceiverChangeRequest<T> request = this.m_currentRequest;
            Stopwatch watch = this.m_stopWatch;

            // A request the user has already fetched is not timed out here; the code falls through
            // to the held-request check instead.
            if ((request != null) && (this.m_clientPermissionRequested == false) && (watch.Elapsed > RequestTimeout))
            {
                ResolveRequest(request, false, Strings.ProcessRequest_TimeoutExpired);
                return;
            }

            // The timer can fire a few milliseconds before the stopwatch reaches the timeout; it is
            // then armed again for the rest, so the unanswered request is still denied.
            if ((request != null) && (this.m_clientPermissionRequested == false))
            {
                // TotalMilliseconds is truncated by the cast, and 1 is added so the rearm is never
                // zero. For example, 2.6 ms left becomes 2 + 1 = 3 ms.
                this.m_timer?.Change((long)(RequestTimeout - watch.Elapsed).TotalMilliseconds + 1, Timeout.Infinite);
                return;
            }

            ReceiverChangeRequest<T> pending = this.m_heldRequest;
            if (pending != null)
            {
                // Copy the queue so that we still have a list to iterate through
                // even if the callback to ReleaseHolds removes the client from
                // the queue.
                Dictionary<IGNSSEngineClient, IGNSSEngineClient> copy = new Dictionary<IGNSSEngineClient, IGNSSEngineClient>(this.m_clientHoldRequests);
                foreach (var entry in copy)
                {
                    // A hold timeout is treated like a release by each holding client.
                    Log.Instance<ReceiverChangePolicy<T>>(this).DebugFormat(Strings.TimeoutReceived_Client_0_Cancel, entry.Value.AuthorizationInfo.AppName);
                    // Each call removes one holder, and the call that empties the set applies the
                    // change and clears m_heldRequest.
                    ReleaseHold(pending, entry.Value);
                }

                return;
            }
        }
    }

    /// <summary>
    /// Hook that runs inside m_lock after a cancelling client has left the current request; the
    /// base does nothing.
    /// </summary>
    protected virtual void Clear(IGNSSEngineClient owner, ReceiverChangeRequest<T> request)
    {
    }

    private readonly object m_lock;
    private ReceiverChangeRequest<T> m_currentRequest;
    private ReceiverChangeRequest<T> m_heldRequest;
    private bool m_clientPermissionRequested;
    /// <summary>
    /// Measures how long the current request has been waiting for a user; ProcessRequest starts it,
    /// GetRequestForUser stops it and ResolveRequest resets it.
    /// </summary>
    private Stopwatch m_stopWatch;
    private bool m_initialized;
    /// <summary>
    /// Keys and values are the same holding clients; OnTimer releases each one using its value.
    /// </summary>
    private Dictionary<IGNSSEngineClient, IGNSSEngineClient> m_clientHoldRequests;
    private Timer m_timer;

    public ReceiverChangePolicy()
    {
        // The timer is created disarmed, so OnTimer cannot run before m_lock and the other fields
        // below are assigned.
        this.m_timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
        m_lock = new object();
        this.m_stopWatch = new Stopwatch();
        m_clientHoldRequests = new Dictionary<IGNSSEngineClient, IGNSSEngineClient>();
    }

    protected virtual void Dispose(bool isDisposing)
    {
        if (isDisposing)
        {
            // The timer is disposed only on the disposing path; the finalizer path is left alone.
            this.m_timer = Helpers.Dispose(this.m_timer);
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Time a request may stay current without a user fetching it before it is denied.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Time a granted change stays held before OnTimer releases all remaining holds and applies it.
    /// </summary>
    private static readonly TimeSpan FreeHoldTimeout = TimeSpan.FromSeconds(10);
}
