/*
 * Detects a UBX receiver in two exchanges. OnStart queues a prompt on the thread pool, which sends
 * a CFG-PRT poll and blocks until its handle is signalled. OnBasicDataReceived then handles the
 * replies. A CFG-PRT reply is checked against the required port settings: if they differ, the port
 * is reconfigured and the prompt is repeated; if they match, streaming messages are enabled and
 * MON-VER is requested. A MON-VER reply is turned into device info and published through
 * Recognised or NotSupported. The data factory and converter list are built once in the
 * constructor and shared through InputConverters.
 */
namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Collections.ObjectModel;
	using global::System.IO;
	using global::System.Threading;

	using Brimeto.PacificBay.Core;
	using Brimeto.PacificBay.Device.Framework.Basic;
	using Brimeto.PacificBay.GNSS.System.Core;
	using Brimeto.PacificBay.GNSS.System.DeviceDetection;
	using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;
	using Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData;
	using Brimeto.Logging;

	internal sealed class UBXRecogniser :
		DeviceRecogniserBase
	{
		/// <summary>
		/// Both masks are compared for exact equality with the reported ones, so any extra or
		/// missing bit counts as incompatible. 0x7 sets bits 0 to 2 and 0x3 sets bits 0 and 1; the
		/// same values are written back when reconfiguring.
		/// </summary>
		private readonly UInt16 _validInputProtocols = 0x7;
		private readonly UInt16 _validOutputProtocols = 0x3;

		/// <summary>
		/// The factory is shared with the single UBXInputConverter added in the constructor.
		/// </summary>
		private UBXBasicReceivedDataFactory _dataFactory = new UBXBasicReceivedDataFactory();
		private ReadOnlyCollection<IBasicInputConverter> _readOnlyConverter;
		private List<IBasicInputConverter> _converters = new List<IBasicInputConverter>();

		/// <summary>
		/// Initializes a new instance of the <see cref="UBXRecogniser"/> class.
		/// </summary>
		public UBXRecogniser()
		{
			this.Description = "UBX";

			_converters.Add(new UBXInputConverter(_dataFactory));

			// ReadOnlyCollection wraps the list rather than copying it, so callers see _converters
			// but cannot change it.
			_readOnlyConverter = new ReadOnlyCollection<IBasicInputConverter>(_converters);
		}

		/// <summary>
		/// Event to notify that a support device has been recognised
		/// </summary>
		public override event ProtectedEventHandler<IDeviceInfo> Recognised;

		/// <summary>
		/// Event to notify that an non-support has been recognised
		/// </summary>
		public override event ProtectedEventHandler<IDeviceInfo> NotSupported;

		/// <summary>
		/// Override to return a read only list of input converters
		/// </summary>
		public override ReadOnlyCollection<IBasicInputConverter> InputConverters
		{
			get { return _readOnlyConverter; }
		}

		/// <summary>
		/// Override Start method to carry out recognised specific action.
		/// </summary>
		public override void OnStart()
		{
			// Without a send path no CFG-PRT poll goes out, and no reply arrives to drive the rest
			// of detection.
			if (!Connection.CanSendData)
			{
				return;
			}

			// PromptDevice blocks on WaitOne, so it runs off the caller's thread.
			ThreadPool.QueueUserWorkItem(q =>
				{
					OnPrompt();
				});
		}

		/// <summary>
		/// Override Stop method to carry out recognised specific action.
		/// </summary>
		public override void OnStop()
		{
		}

		private void OnPrompt()
		{
			PromptDevice();
		}

		private void PromptDevice()
		{
			Log.Instance(this).Debug("[UBX] Prompting device...");

			// The handle is passed with the transaction and waited on, then closed and released
			// once signalled.
			var handle = new ManualResetEvent(false);
			SendData(handle, PromptData());
			handle.WaitOne();
			handle.Close();
			handle = null;

			Log.Instance(this).Debug("[UBX] Device prompted.");
		}

		protected override void OnBasicDataReceived(IBasicReceivedData data)
		{
			// Data that is not UBX is ignored.
			var receivedData = data as IUBXReceivedData;
			if (receivedData == null)
			{
				return;
			}

			switch (receivedData.ID)
			{
				case UBXReceivedDataID.CFG_PRT:
					{
						var cfg_prt = ((ReceivedData_UBX_CFG_PRT)receivedData);
						switch (cfg_prt.Data.PortID)
						{
							case (byte)ReceivedData_UBX_CFG_PRT.PortID.UART1:
							case (byte)ReceivedData_UBX_CFG_PRT.PortID.UART2:
								{
									if (cfg_prt.Data.PortID == (byte)ReceivedData_UBX_CFG_PRT.PortID.UART1)
									{
										Log.Instance(this).Debug("Detected UBX receiver via UART1.");
									}
									else
									{
										Log.Instance(this).Debug("Detected UBX receiver via UART2.");
									}

									// This is 2048 + 128 + 64 = 2240 (0x8C0), and it must equal
									// the whole reported Mode field.
									const UInt16 mode =
											(1 << 11) |
											(1 << 7) |
											(1 << 6)
											;

									// A baud rate of 38400 or higher passes. Mode and both
									// protocol masks must match exactly, or the UART is
									// reconfigured to 38400 with this mode and the valid masks.
									if (cfg_prt.Data.BaudRate < 38400 ||
										mode != cfg_prt.Data.Mode ||
										_validInputProtocols != cfg_prt.Data.InputProtocols ||
										_validOutputProtocols != cfg_prt.Data.OutputProtocols)
									{
										Log.Instance(this).Debug("Detected port protocols are NOT compatible, reconfiguring receiver port.");

										SendData(new SendData_UBX_CFG_PRT(
												cfg_prt.Data.PortID,
												38400,
												(UInt16)(1 << 11),
												(UInt16)((1 << 7) | (1 << 6)),
												0,
												_validInputProtocols,
												_validOutputProtocols
												));

										// Re-prompting makes the receiver report its port again,
										// so this method runs once more with the new settings. The
										// return skips streaming until a compatible reply arrives.
										ThreadPool.QueueUserWorkItem(q =>
										   {
											   OnPrompt();
										   });

										return;
									}
									else
									{
										Log.Instance(this).Debug("Detected port protocols are compatible, requesting streaming data.");
										TurnOnStreamingPackets();

										Log.Instance(this).Debug("Requesting UBX-MON-VER packet.");
										SendData(new SendData_UBX_MON_VER());
									}
								}
								break;

							// On these ports, baud rate and mode are not checked; only the
							// protocol masks must match.
							case (byte)ReceivedData_UBX_CFG_PRT.PortID.None:
							case (byte)ReceivedData_UBX_CFG_PRT.PortID.USB:
							case (byte)ReceivedData_UBX_CFG_PRT.PortID.SPI:
								{
									switch (cfg_prt.Data.PortID)
									{
										case (byte)ReceivedData_UBX_CFG_PRT.PortID.None:
											Log.Instance(this).Debug("Detected UBX receiver via DDC.");
											break;

										case (byte)ReceivedData_UBX_CFG_PRT.PortID.USB:
											Log.Instance(this).Debug("Detected UBX receiver via USB.");
											break;

										case (byte)ReceivedData_UBX_CFG_PRT.PortID.SPI:
											Log.Instance(this).Debug("Detected UBX receiver via SPI.");
											break;

										default:
											Log.Instance(this).Debug("Detected UBX receiver via unrecognised transport.");
											break;
									}

									if (_validInputProtocols != cfg_prt.Data.InputProtocols ||
										_validOutputProtocols != cfg_prt.Data.OutputProtocols)
									{
										Log.Instance(this).Debug("Detected port protocols are NOT compatible, reconfiguring receiver port.");

										// The three-argument CFG-PRT constructor passes only the
										// port and protocol masks, with no baud or mode values.
										SendData(new SendData_UBX_CFG_PRT(
												cfg_prt.Data.PortID,
												_validInputProtocols,
												_validOutputProtocols
												));

										ThreadPool.QueueUserWorkItem(q =>
										   {
											   OnPrompt();
										   });

										return;
									}
									else
									{
										Log.Instance(this).Debug("Detected port protocols are compatible, requesting streaming data.");
										TurnOnStreamingPackets();

										Log.Instance(this).Debug("Requesting UBX-MON-VER packet.");
										SendData(new SendData_UBX_MON_VER());
									}
								}
								break;

							// Other port ids get no response, so detection stops here for them.
							default:
								break;
						}
					}
					break;

				case UBXReceivedDataID.MON_VER:
					{
						Log.Instance(this).Debug("UBX-MON-VER packet received.");

						var deviceInfo = UBXDeviceInfoBuilder.Build((ReceivedData_UBX_MON_VER)receivedData);
						// A null or empty DeviceID from UBXDeviceInfoBuilder marks the receiver as
						// unsupported.
						if (String.IsNullOrEmpty(deviceInfo.DeviceID))
						{
							Log.Instance(this).Debug("Detected UBX receiver NOT supported.");
							NotSupported.Publish(deviceInfo);
						}
						else
						{
							Log.Instance(this).Debug("Detected UBX receiver is recognised.");
							Recognised.Publish(deviceInfo);
						}
					}
					break;
			}
		}

		/// <summary>
		/// The parameterless SendData_UBX_CFG_PRT serves as the poll whose reply starts the CFG-PRT
		/// branch above.
		/// </summary>
		private Transaction PromptData()
		{
			var sendData = new Transaction();
			sendData.Enqueue(new SendData_UBX_CFG_PRT());
			return sendData;
		}

		/// <summary>
		/// Set message rate
		/// </summary>
		/// <param name="id">receiver message to extract with message rate.</param>
		/// <param name="rate">message rate.</param>
		private void SetMessageRate(UBXReceivedDataID id, Byte rate)
		{
			// The two-argument SendData_UBX_CFG_MSG sets its current-port flag, so the payload is
			// the two id bytes followed by the single rate byte.
			this.SendData(new SendData_UBX_CFG_MSG((UInt16)id, rate)); // Message rate
		}

		/// <summary>
		/// Turns on all the streaming packets
		/// </summary>
		private void TurnOnStreamingPackets()
		{
			// Turn on all our packets
			SetMessageRate(UBXReceivedDataID.NAV_POSLLH, 1); // Enable NAV-POSLLH messages
			// Each request is sent straight after the previous one, with no wait for a reply. All
			// of them go out before the MON-VER request.
			SetMessageRate(UBXReceivedDataID.NAV_STATUS, 1); // Enable NAV_STATUS messages
			SetMessageRate(UBXReceivedDataID.NAV_DOP, 1); // Enable NAV_DOP messages
			SetMessageRate(UBXReceivedDataID.NAV_SOL, 1); // Enable NAV_SOL messages
			SetMessageRate(UBXReceivedDataID.NAV_VELNED, 1); // Enable VELNED messages
			SetMessageRate(UBXReceivedDataID.NAV_TIMEGPS, 1); // Enable NAV_TIMEGPS messages
			SetMessageRate(UBXReceivedDataID.NAV_CLOCK, 1); // Enable NAV_CLOCK messages
			SetMessageRate(UBXReceivedDataID.NAV_SVINFO, 1); // Enable NAV_SVINFO messages
			SetMessageRate(UBXReceivedDataID.NAV_DGPS, 1); // Enable NAV_DGPS messages
			SetMessageRate(UBXReceivedDataID.NAV_SBAS, 1); // Enable NAV_SBAS messages
			SetMessageRate(UBXReceivedDataID.RXM_RAW, 1); // Enable RXM_RAW messages
			SetMessageRate(UBXReceivedDataID.RXM_RAWX, 1); // Enable RXM_RAWX messages
		}
	}
}
