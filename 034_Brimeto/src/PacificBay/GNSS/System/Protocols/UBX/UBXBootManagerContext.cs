namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    using global::System.Threading;
    using Brimeto.PacificBay.Core;
    using Brimeto.PacificBay.GNSS.System.GNSS.Data;

	/// <summary>
	/// <para>
	/// Houses a handle to the current UBX Boot Manager State and provides
	/// a mechanism to publish events.
	/// </para>
	/// </summary>
	internal sealed class UBXBootManagerContext : IUBXBootManagerContext
	{
		#region Events

		/// <summary>
		/// <para>
		/// The event that is published when a Boot Process starts.
		/// </para>
		/// </summary>
		public event ProtectedEventHandler BootStart;

		/// <summary>
		/// <para>
		/// The event that is published when Boot Process enters Phase 1.
		/// Includes the device ID is a normalized format, suitable for
		/// mapping against, for example, hardware limitations.
		/// </para>
		/// </summary>
		public event ProtectedEventHandler<string> BootPhase1;

		/// <summary>
		/// <para>
		/// The event that is published when Boot Process successfully completes.
		/// </para>
		/// </summary>
		public event ProtectedEventHandler<IReceiverInfo, UBXReceiverCapabilities> BootComplete;

		/// <summary>
		/// <para>
		/// The event that is published when Boot Process fails.
		/// </para>
		/// </summary>
		public event ProtectedEventHandler BootFailed;

		#endregion Events

		#region Properties

		/// <summary>
		/// <para>
		/// A handle to the current UBX Boot Manager State.
		/// </para>
		/// </summary>
		public UBXBootManagerState State
		{
			get;
			set;
		}

		#endregion Properties

		#region Private Fields

		/// <summary>
		/// Single one-shot timer; each state arms it on entry and disposes it when finished.
		/// </summary>
		private Timer _timer = null;

		#endregion Private Fields

		#region Finalizer

		/// <summary>
		/// <para>
		/// Finalizer.
		/// </para>
		/// </summary>
		~UBXBootManagerContext()
		{
			// Cleanup for a context that is dropped while a timer is still pending.
			StopTimer();
		}

		#endregion Finalizer

		#region Public Methods

		/// <summary>
		/// <para>
		/// Change to a new UBX Boot Manager State with a param.
		/// </para>
		/// </summary>
		public void Change(UBXBootManagerState newState, UBXBootManagerStateData param)
		{
			// The old state is finished first so it stops its timer and unsubscribes before the
			// new one subscribes, which keeps at most one handler attached.
			if (State != null)
			{
				State.OnFinished();
			}

			// Cleared before the null check so that changing to null leaves the context with no
			// current state.
			State = null;

			if (newState == null)
			{
				return;
			}

			// Param and Context are set before Change runs, because the new state reads both at
			// once.
			newState.Param = param;
			newState.Context = this;

			State = newState;
			State.Change();
		}

		/// <summary>
		/// <para>
		/// Publish a BootStart event.
		/// </para>
		/// </summary> 
		public void PublishBootStart()
		{
			this.BootStart.Publish();
		}

		/// <summary>
		/// <para>
		/// Publish a PublishBootPhase1 event.
		/// Includes the device ID is a normalized format, suitable for
		/// mapping against, for example, hardware limitations.
		/// </para>
		/// </summary> 
		public void PublishBootPhase1(string deviceID)
		{
			this.BootPhase1.Publish(deviceID);
		}

		/// <summary>
		/// <para>
		/// Publish a BootComplete event.
		/// </para>
		/// </summary> 
		public void PublishBootComplete(IReceiverInfo info, UBXReceiverCapabilities capabilities)
		{
			this.BootComplete.Publish(info, capabilities);
		}

		/// <summary>
		/// <para>
		/// Publish a BootFailed event.
		/// </para>
		/// </summary>
		public void PublishBootFailed()
		{
			this.BootFailed.Publish();
		}

		/// <summary>
		/// <para>
		/// Starts the timer that, when time expire, will attempt to reboot the UBXBootManager.
		/// </para>
		/// </summary>
		public void StartTimer(int timeoutPeriodMS)
		{
			// Reads the current state's Param, so it must only be called after State is set.
			if (! State.Param.ConnectionCanSendData)
			{
				return;
			}

			// Due once after the given period and never repeats, as the period is
			// Timeout.Infinite.
			_timer = new Timer(BootAttemptExpired, this, timeoutPeriodMS, Timeout.Infinite);
		}

		/// <summary>
		/// <para>
		/// Stops the timer.
		/// </para>
		/// </summary>
		public void StopTimer()
		{
			if (!State.Param.ConnectionCanSendData)
			{
				return;
			}

			// Helpers.Dispose returns the value stored back into the field, letting a later start
			// create a new timer.
			_timer = Helpers.Dispose(_timer);
		}

		#endregion Public Methods

		#region Private Methods

		private void OnBootAttemptTimeout()
		{
			// Runs on a thread-pool thread; the expired timer is released before moving to the
			// timeout state.
			StopTimer();

			var nextState = new UBXAttemptTimeoutState();

			Change(nextState, State.Param);
		}

		/// <summary>
		/// Timer callbacks must be static-compatible, so the context arrives as the timer state
		/// object.
		/// </summary>
		private static void BootAttemptExpired(object state)
		{
			if (state == null)
			{
				return;
			}

			UBXBootManagerContext context = (UBXBootManagerContext)state;
			context.OnBootAttemptTimeout();
		}

		#endregion Private Methods
	}
}
