namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    using Brimeto.PacificBay.Core;
    using Brimeto.Logging;
    using Brimeto.PacificBay.GNSS.System.Core;
    using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;

	/// <summary>
	/// <para>
	/// Boot Phase 1 State for UBX.
	/// </para>
	/// </summary>
	internal sealed class UBXBootPhase1State : UBXBootManagerState
	{
		#region Constructors
		
		/// <summary>
		/// <para>
		/// Constructor.
		/// </para>
		/// </summary>
		public UBXBootPhase1State(ReceivedData_UBX_MON_VER dataMONVER, ReceivedData_UBX_CFG_PRT dataCFGPRT)
		{
			// Both replies are required because phase 1 derives the device identity from MON-VER
			// and passes CFG-PRT on to completion.
			if(dataMONVER == null)
			{
				throw new global::System.ArgumentNullException();
			}
			if(dataCFGPRT == null)
			{
				throw new global::System.ArgumentNullException();
			}
			
			DeviceID = null;
			SoftwareVersion = null;
			DataMONVER = dataMONVER;
			DataCFGPRT = dataCFGPRT;
			DataCFGGNSS = null;
		}
		
		#endregion Constructors
		
		#region Private Properties
		
		/// <summary>
		/// <para>
		/// Indicates the Device ID, e.g. NEO-M8, NEO-NASA
		/// </para>
		/// </summary>
		private string DeviceID
		{
			get;
			set;
		}
		
		/// <summary>
		/// <para>
		/// Indicates the Device Software Version, e.g. SPG3.01(c0be54)
		/// </para>
		/// </summary>
		private IVersionInfo SoftwareVersion
		{
			get;
			set;
		}
		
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
		
		/// <summary>
		/// <para>
		/// Indicates the CFG-PRT received data.
		/// </para>
		/// </summary>
		private ReceivedData_UBX_CFG_PRT DataCFGPRT
		{
			get;
			set;
		}
		
		/// <summary>
		/// <para>
		/// Indicates the CFG-GNSS received Data.
		/// </para>
		/// </summary>
		private ReceivedData_UBX_CFG_GNSS DataCFGGNSS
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
			Log.Instance<UBXBootPhase1State>(this).Debug("[UBXBootPhase1State] Start");
			
			// As in the start state, the subscription and 5000 ms timer are set up before
			// publishing, so a quick reply still arrives here.
			Context.State.Param.BootManager.DataReceived += OnDataReceived;
			
			if(Context.State.Param.ConnectionCanSendData)
			{
				Context.StartTimer(5000);
			}
			
			IDeviceInfo info = UBXDeviceInfoBuilder.Build(DataMONVER);
			DeviceID = info.DeviceID;
			// DeviceID must be set before any data arrives, since OnDataReceived dereferences it
			// on every message.
			SoftwareVersion = info.ProductVersion;
			
			// Subscribers receive the normalized device ID and may send further requests in
			// response.
			Context.PublishBootPhase1(DeviceID);
		}
		
		public override void OnFinished()
		{
			Context.StopTimer();
			Context.State.Param.BootManager.DataReceived -= OnDataReceived;
			
			Log.Instance<UBXBootPhase1State>(this).Debug("[UBXBootPhase1State] Stop");
		}
		
		#endregion Public Methods
		
		#region Private Methods
		
		private void OnDataReceived(IUBXReceivedData receivedData)
		{
			// Device IDs are compared upper-cased, so for example "neo-m8n" matches NEO-M8N.
			bool currentDevice_NEO_M8T = (0 == DeviceID.ToUpper().CompareTo("NEO-M8T"));
			bool currentDevice_NEO_M8N = (0 == DeviceID.ToUpper().CompareTo("NEO-M8N"));
			
			switch(receivedData.ID)
			{
				case UBXReceivedDataID.CFG_GNSS:
					DataCFGGNSS = (ReceivedData_UBX_CFG_GNSS)receivedData;
					break;
				
				// A second MON-VER acts as the end marker of phase 1: whatever CFG-GNSS has
				// arrived by then decides the outcome.
				case UBXReceivedDataID.MON_VER:
					if(! currentDevice_NEO_M8T && ! currentDevice_NEO_M8N)
					{
						// Devices other than the NEO-M8T and NEO-M8N complete without CFG-GNSS.
						UBXBootCompleteState nextStateNoCFGGNSS = new UBXBootCompleteState(DeviceID,
																						   SoftwareVersion,
						                                                                   DataMONVER,
						                                                                   DataCFGPRT);
						Context.Change(nextStateNoCFGGNSS, Param);
					}
					else
					{
						if(DataCFGGNSS != null)
						{
							UBXBootCompleteState nextState = new UBXBootCompleteState(DeviceID,
																					  SoftwareVersion,
							                                                          DataMONVER,
							                                                          DataCFGPRT,
							                                                          DataCFGGNSS);
							Context.Change(nextState, Param);
						}
						else
						{
							// Haven't been able to receive the CFG-GNSS Response in time,
							// start over.
							
							UBXBootStartState nextState  = new UBXBootStartState();
							// Going back to the start state uses up another boot attempt from the
							// shared state data.
							Context.Change(nextState, Param);
						}
					}
					break;
				
				default:
					break;
			}
		}
		
		#endregion Private Methods
	}
}
