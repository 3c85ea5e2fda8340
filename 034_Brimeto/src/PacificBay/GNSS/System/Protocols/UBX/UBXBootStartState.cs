/*
 * Handles the first boot state. Each entry spends one attempt from the shared Param, or hands over
 * to the failed state when none remain, then listens on the boot manager's DataReceived for
 * MON-VER followed by CFG-PRT and moves to Phase 1 with both. A 5000 ms timer runs while the
 * connection can send data. OnFinished, which Context.Change calls before switching, stops that
 * timer and unsubscribes.
 */
namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    using Brimeto.PacificBay.Core;
    using Brimeto.Logging;
    using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;

	/// <summary>
	/// <para>
	/// Boot Start State for UBX.
	/// </para>
	/// </summary>
	internal sealed class UBXBootStartState : UBXBootManagerState
	{
		#region Constructors
		
		public UBXBootStartState() { }
		
		#endregion Constructors
		
		#region Private Properties
		
		/// <summary>
		/// <para>
		/// Indicates the MON-VER received data.
		/// </para>
		/// </summary>
		private ReceivedData_UBX_MON_VER DataMONVER
		{
			get;
			set;
		}
		
		#endregion Private Properties
		
		#region Public Methods
		
		/// <summary>
		/// <para>
		/// Change from another Boot State into this one.
		/// </para>
		/// </summary>
		public override void Change()
		{
			Log.Instance<UBXBootStartState>(this).Debug("[UBXBootStartState] Start");
			
			// Param travels unchanged through every Context.Change, so attempts are counted across
			// re-entries: starting at 3, entries leave 2, 1 and 0, and the fourth entry fails.
			if(Param.BootAttemptsRemaining == 0)
			{
				Log.Instance<UBXBootStartState>(this).Debug("[UBXBootStartState] All attempts exhausted");
				
				UBXBootFailedState nextState = new UBXBootFailedState();				
				Context.Change(nextState, Param);
				
				// Returning skips the subscription and timer, since this state has already been
				// replaced.
				return;
			}
			--Param.BootAttemptsRemaining;
			Log.Instance<UBXBootStartState>(this).DebugFormat("[UBXBootStartState] Attempts remaining: {0}", Param.BootAttemptsRemaining);
			
			Context.State.Param.BootManager.DataReceived += OnDataReceived;
			
			if(Context.State.Param.ConnectionCanSendData)
			{
				Context.StartTimer(5000);
			}
			
			Context.PublishBootStart();
		}

		public override void OnFinished()
		{
			Context.StopTimer();
			Context.State.Param.BootManager.DataReceived -= OnDataReceived;
			
			Log.Instance<UBXBootStartState>(this).Debug("[UBXBootStartState] Stop");
		}
		
		#endregion Public Methods
		
		#region Private Methods
		
		private void OnDataReceived(IUBXReceivedData receivedData)
		{
			switch(receivedData.ID)
			{
				case UBXReceivedDataID.CFG_PRT:
					ReceivedData_UBX_CFG_PRT dataCFGPRT = (ReceivedData_UBX_CFG_PRT)receivedData;
					
					// A CFG-PRT that arrives before any MON-VER is ignored, so both must come in
					// that order.
					if(DataMONVER != null)
					{
						UBXBootPhase1State nextState = new UBXBootPhase1State(DataMONVER, dataCFGPRT);
						Context.Change(nextState, Param);
					}
					break;
					
				case UBXReceivedDataID.MON_VER:
					DataMONVER = (ReceivedData_UBX_MON_VER)receivedData;
					break;
				
				default:
					break;
			}
		}
		
		#endregion Private Methods
	}
}
