namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    using Brimeto.PacificBay.Core;
    using Brimeto.PacificBay.GNSS.System.GNSS.Data;

	/// <summary>
	/// <para>
	/// Handles the boot process when a UBX Receiver first powers on.
	///	</para>
	/// </summary>
	internal sealed class UBXBootManager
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
		/// The event that is published when attempted to process boot phase 1.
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

		/// <summary>
		/// <para>
		/// The event that is published when UBXReceivedData is received.
		/// </para>
		/// </summary>
		public event ProtectedEventHandler<IUBXReceivedData> DataReceived;

		#endregion Events

		#region Properties

		/// <summary>
		/// Null until Start and again after Stop; each Start builds a fresh context and state data.
		/// </summary>
		private UBXBootManagerContext Context
		{
			get;
			set;
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// <para>
		/// Starts the boot process.
		/// </para>
		/// </summary>
		public void Start(bool connectionCanSendData)
		{
			UBXBootManagerState nextState = new UBXBootStartState();
			UBXBootManagerStateData nextStateData = new UBXBootManagerStateData(connectionCanSendData);

			// A new context per Start means a restart begins with a full attempt count and no
			// leftover state.
			Context = new UBXBootManagerContext();

			Context.BootStart += OnBootStart;
			Context.BootPhase1 += OnBootPhase1;
			Context.BootComplete += OnBootComplete;
			Context.BootFailed += OnBootFailed;

			// States reach back to this manager through the state data to subscribe to
			// DataReceived, so this must be set before the first state change.
			nextStateData.BootManager = this;
			
			// Entering the start state runs immediately, so the event handlers must be attached
			// first or the first BootStart would be missed.
			Context.Change(nextState, nextStateData);
		}

		/// <summary>
		/// <para>
		/// Stops the boot process.
		/// </para>
		/// </summary>
		public void Stop()
		{
			if (Context == null)
			{
				return;
			}

			// The current state is finished, which stops its timer and its DataReceived
			// subscription; it stays current, as the context's finalizer reads it. Detaching the
			// handlers silences anything that still runs.
			Context.State.OnFinished();
			Context.BootFailed -= OnBootFailed;
			Context.BootComplete -= OnBootComplete;
			Context.BootPhase1 -= OnBootPhase1;
			Context.BootStart -= OnBootStart;

			Context = null;
		}

		#endregion Public Methods

		#region Internal Methods

		/// <summary>
		/// <para>
		/// Called when a Boot Process starts.
		/// </para>
		/// </summary>
		public void OnBootStart()
		{
			this.BootStart.Publish();
		}

		/// <summary>
		/// <para>
		/// Called when Boot Phase 1 is reached.
		/// The deviceID passed into the event is in a normalized format.
		/// </para>
		/// </summary>
		public void OnBootPhase1(string deviceID)
		{
			this.BootPhase1.Publish(deviceID);
		}

		/// <summary>
		/// <para>
		/// Called when a Boot Process successfully completes.
		/// </para>
		/// </summary>
		public void OnBootComplete(IReceiverInfo info, UBXReceiverCapabilities capabilities)
		{
			this.BootComplete.Publish(info, capabilities);
		}

		/// <summary>
		/// <para>
		/// Called when a Boot Process fails to complete successully.
		/// </para>
		/// </summary>
		public void OnBootFailed()
		{
			this.BootFailed.Publish();
		}

		/// <summary>
		/// <para>
		/// Called when UBXReceivedData is Received.
		/// </para>
		/// </summary>
		public void OnDataReceived(IUBXReceivedData receivedData)
		{
			// Entry point for decoded messages; the active boot state listens on DataReceived to
			// advance.
			this.DataReceived.Publish(receivedData);
		}

		#endregion Internal Methods
	}
}
