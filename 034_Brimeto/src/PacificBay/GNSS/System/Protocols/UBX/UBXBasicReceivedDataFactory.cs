/*
 * Turns each received UBX frame into a typed data object chosen by the frame's ID, discards the
 * object if its IsValid check fails, and publishes any object that passes through DataReceived.
 * Exceptions from construction are caught and logged, including the one raised for an ID of None,
 * so a bad frame produces no event instead of an error for the caller. IDs without a case leave
 * nothing to publish. The factory holds no per-frame state, which is why Reset has nothing to do.
 */
namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    using global::System;
    using Brimeto.PacificBay.Core;
    using Brimeto.Logging;
    using Brimeto.PacificBay.Device.Framework.Basic;
    using Brimeto.PacificBay.GNSS.System.GNSS.Data;
    using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;

	internal sealed class UBXBasicReceivedDataFactory : IBasicReceivedDataFactory<UBXReceivedFrame, IUBXReceivedData>
	{
		/// <summary>
		/// <para>
		/// The event that is published when UBXReceivedData is received.
		/// </para>
		/// </summary>
		public event ProtectedEventHandler<IUBXReceivedData> DataReceived;

		/// <summary>
		/// <para>
		/// Default constructor.
		/// </para>
		/// </summary>
		public UBXBasicReceivedDataFactory() { }

		/// <summary>
		/// <para>
		/// Process a frame and create UBXReceivedData.
		/// </para>
		/// </summary>
		public void OnDataReceived(UBXReceivedFrame frame)
		{
			// Stays null, meaning nothing is published, when the ID has no case below or when
			// construction throws before the assignment.
			IUBXReceivedData receivedData = null;

			try
			{
				// The numeric frame ID is cast straight to the enum, and any value without a
				// matching case skips the switch.
				switch ((UBXReceivedDataID)frame.ID)
				{
					case UBXReceivedDataID.None:
						// Caught by the handler below, so an ID of None is only logged.
						throw new InvalidOperationException("[UBX] Invalid ID");

					case UBXReceivedDataID.NAV_POSLLH:
						receivedData = new ReceivedData_UBX_NAV_POSLLH(frame);
						break;

					case UBXReceivedDataID.NAV_STATUS:
						receivedData = new ReceivedData_UBX_NAV_STATUS(frame);
						break;

					case UBXReceivedDataID.NAV_DOP:
						receivedData = new ReceivedData_UBX_NAV_DOP(frame);
						break;

					case UBXReceivedDataID.NAV_SOL:
						receivedData = new ReceivedData_UBX_NAV_SOL(frame);
						break;

					case UBXReceivedDataID.NAV_VELNED:
						receivedData = new ReceivedData_UBX_NAV_VELNED(frame);
						break;

					case UBXReceivedDataID.NAV_TIMEGPS:
						receivedData = new ReceivedData_UBX_NAV_TIMEGPS(frame);
						break;

					case UBXReceivedDataID.NAV_CLOCK:
						receivedData = new ReceivedData_UBX_NAV_CLOCK(frame);
						break;

					case UBXReceivedDataID.NAV_SVINFO:
						receivedData = new ReceivedData_UBX_NAV_SVINFO(frame);
						break;

					case UBXReceivedDataID.NAV_DGPS:
						receivedData = new ReceivedData_UBX_NAV_DGPS(frame);
						break;

					case UBXReceivedDataID.NAV_SBAS:
						receivedData = new ReceivedData_UBX_NAV_SBAS(frame);
						break;

					case UBXReceivedDataID.RXM_RAW:
						receivedData = new ReceivedData_UBX_RXM_RAW(frame);
						break;

					case UBXReceivedDataID.RXM_RAWX:
						receivedData = new ReceivedData_UBX_RXM_RAWX(frame);
						break;

					case UBXReceivedDataID.CFG_PRT:
						receivedData = new ReceivedData_UBX_CFG_PRT(frame);
						break;

					case UBXReceivedDataID.CFG_SBAS:
						receivedData = new ReceivedData_UBX_CFG_SBAS(frame);
						break;

					case UBXReceivedDataID.CFG_GNSS:
						receivedData = new ReceivedData_UBX_CFG_GNSS(frame);
						break;

					case UBXReceivedDataID.MON_VER:
						receivedData = new ReceivedData_UBX_MON_VER(frame);
						break;

					case UBXReceivedDataID.AID_HUI:
						receivedData = new ReceivedData_UBX_AID_HUI(frame);
						break;
				}
			}
			catch (Exception e)
			{
				// Only the message and exception are logged, and execution continues to the checks
				// below with receivedData still null.
				Log.Instance<UBXBasicReceivedDataFactory>(this).Error(e.Message, e);
			}


			// Invalid UBXReceivedData may have been created.
			// Check validity of ReceivedData object and throw away if invalid.
			if (receivedData != null && !receivedData.IsValid)
			{
				// Reached when the object was built without throwing but reports itself invalid.
				Log.Instance<UBXBasicReceivedDataFactory>(this).ErrorFormat("Throwing away invalid UBX received data, ID: {0}", (UBXReceivedDataID)frame.ID);
				receivedData = null;
			}
			
			if (receivedData != null)
			{
				this.DataReceived.Publish(receivedData);
			}
		}

		/// <summary>
		/// <para>
		/// Reset this factory back to the initial state.
		/// </para>
		/// </summary>
		public void Reset()
		{
			// No state is kept between frames, so there is nothing to clear.
			return;
		}
	}
}
