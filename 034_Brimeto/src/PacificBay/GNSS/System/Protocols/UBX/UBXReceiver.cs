/*
 * Runs a UBX device connection through boot and into normal operation. Open creates a boot
 * manager, an input converter that feeds the basic data factory and, for connections that can
 * send, an output builder, then wires their events together before calling base.Open. The
 * converter's UBXDataReceived event feeds both the GNSS factory and the boot manager. When
 * BootComplete fires, the boot wiring is removed and the factories' events are routed to the
 * base-class handlers and to a packet watchdog. The watchdog is a one-shot timer that publishes a
 * device timeout unless incoming data re-arms it. CloseInternal tears down the timer, the
 * connection and every subscription.
 */
namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
  using global::System.Threading;
  using Brimeto.PacificBay.Connections.Core;
  using Brimeto.PacificBay.Core;
  using Brimeto.PacificBay.Device.Framework.Basic;
  using Brimeto.PacificBay.Device.Framework.Frame;
  using Brimeto.PacificBay.GNSS.Core.CorrectionEngine;
  using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
  using Brimeto.PacificBay.GNSS.System.GNSS.Data;
  using Brimeto.PacificBay.GNSS.System.GNSS.Device;
  using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
  using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
  using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

  /// <summary>
  /// UBX receiver.
  /// </summary>
  internal sealed class UBXReceiver : GNSSReceiverBase
	{
    #region Fields

    /// <summary>
    /// Maximum number of times to reboot device.
    /// </summary>
		private const int MaxReboots = 3;

    /// <summary>
    /// Time (ms) to wait for each chunk of data before discarding the connection
    /// as unhealthy.
    /// </summary>
    private const int PacketTimeout = 10000;

    /// <summary>
    /// Created in Open only for connections that can send. It is set to null once it fires or the
    /// receiver closes, after which re-arming does nothing.
    /// </summary>
    private Timer _packetTimer;
    #endregion

    #region Properties

    private ICorrectionEngine CorrectionEngine { get; set; }

    /// <summary>
    /// Object containing state data so data from different data factories can work
    /// together.
    /// </summary>
    private GNSSDataFactoryStateData GNSSDataFactoryStateData { get; set; }

    /// <summary>
    /// Factory to convert raw UBX data into subsequent device commands.
    /// </summary>
    private UBXBasicReceivedDataFactory UBXBasicDataFactory { get; set; }

    /// <summary>
    /// Factory to convert UBX data into GNSS data types.
    /// </summary>
    private UBXGNSSReceivedDataFactory UBXGNSSDataFactory { get; set; }

    /// <summary>
    /// Reference to input converter.
    /// </summary>
    private UBXInputConverter UBXInputConverter { get; set; }

    /// <summary>
    /// Provides encapsulation of all UBX message building for sending data to the receiver.
    /// </summary>
    private UBXOutputBuilder OutputBuilder { get; set; }

    /// <summary>
    /// Boot sequence manager.
    /// </summary>
    private UBXBootManager BootManager { get; set; }

    private int RebootsLeft { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Both factories are created once per receiver and share one GNSSDataFactoryStateData. Open
    /// and Close attach and detach handlers on them without recreating them.
    /// </summary>
    public UBXReceiver(ICorrectionEngine correctionEngine)
    {
      CorrectionEngine = correctionEngine;

      GNSSDataFactoryStateData = new GNSSDataFactoryStateData();
      UBXBasicDataFactory = new UBXBasicReceivedDataFactory();
      UBXGNSSDataFactory = new UBXGNSSReceivedDataFactory(GNSSDataFactoryStateData);
    }

    #endregion

    #region Methods

    public override void Open(IConnection connection)
    {
      this.RebootsLeft = MaxReboots;

      UBXBootManager bootManager = new UBXBootManager();

      // A receive-only connection gets no output builder, so OutputBuilder stays unset and nothing
      // is sent to the device.
      if (connection.CanSendData)
      {
        UBXOutputBuilder outputBuilder = OutputBuilder = new UBXOutputBuilder(connection, CorrectionEngine);
        SubscribeOutputBuilder(outputBuilder);
        SubscribeOutputBuilderToBootManager(bootManager, outputBuilder);
      }

      SubscribeToBootManager(bootManager);
      
      // The converter's events are wired to the GNSS factory and the boot manager before the
      // converter is installed.
      UBXInputConverter converter = new UBXInputConverter(UBXBasicDataFactory);
      SubscribeToConverter(converter, bootManager);
      InstallInputConverter(converter);

      if (bootManager != null)
      {
        bootManager.Start(connection.CanSendData);
      }
      BootManager = bootManager;

      UBXInputConverter = converter;

      base.Open(connection);

      if(connection.CanSendData)
      {
        // Due after PacketTimeout with an Infinite period, so it fires once unless
        // OnUBXDataReceived pushes it back. That handler is attached only after boot completes, so
        // boot and the first message from the basic factory must both happen within 10 s of Open.
        _packetTimer = new Timer(OnTimeoutOccurred, null, PacketTimeout, Timeout.Infinite);
      }
    }

    public override void Close()
    {
      CloseInternal();

      base.Close();
    }

		protected override void Dispose(bool disposing)
		{
			if (disposing) 
			{
        CloseInternal();
			}

			base.Dispose(disposing);
		}

    private void SubscribeToConverter(UBXInputConverter inputConverter, UBXBootManager bootManager)
    {
      inputConverter.UBXDataReceived += UBXGNSSDataFactory.OnDataReceived;
      
      if (bootManager != null)
      {
        inputConverter.UBXDataReceived += bootManager.OnDataReceived;
      }
    }

    /// <summary>
    /// Detaches in the reverse order of SubscribeToConverter. A null converter, because Open never
    /// ran, leaves nothing to detach.
    /// </summary>
    private void UnsubscribeFromConverter(UBXInputConverter inputConverter, UBXBootManager bootManager)
    {
      if (inputConverter == null)
      {
        return;
      }

      if (bootManager != null)
      {
        inputConverter.UBXDataReceived -= bootManager.OnDataReceived;
      }

      inputConverter.UBXDataReceived -= UBXGNSSDataFactory.OnDataReceived;
    }

    /// <summary>
    /// Ties the output builder to boot progress for the boot phase only; OnBootComplete detaches
    /// these handlers again.
    /// </summary>
    private void SubscribeOutputBuilderToBootManager(UBXBootManager bootManager, UBXOutputBuilder outputBuilder)
    {
      if ((bootManager == null) || (outputBuilder == null))
      {
        return;
      }

      bootManager.BootStart += outputBuilder.OnBootStart;
      bootManager.BootPhase1 += outputBuilder.OnBootPhase1;
      bootManager.BootComplete += outputBuilder.OnBootComplete;
    }

    private void UnsubscribeOutputBuilderFromBootManager(UBXBootManager bootManager, UBXOutputBuilder outputBuilder)
    {
      if ((bootManager == null) || (outputBuilder == null))
      {
        return;
      }

      bootManager.BootComplete -= outputBuilder.OnBootComplete;
      bootManager.BootPhase1 -= outputBuilder.OnBootPhase1;
      bootManager.BootStart -= outputBuilder.OnBootStart;
    }

    private void SubscribeToBootManager(UBXBootManager bootManager)
    {
      if (bootManager == null)
      {
        return;
      }

      bootManager.BootComplete += OnBootComplete;
      bootManager.BootFailed += OnBootFailed;
      // This handler is added after the receiver's own OnBootComplete, which removes it again.
      // Removing a handler does not affect a multicast delegate invocation that is already under
      // way.
      bootManager.BootComplete += UBXGNSSDataFactory.OnBootComplete;
    }

    private void UnsubscribeFromBootManager(UBXBootManager bootManager)
    {
      if (bootManager == null)
      {
        return;
      }

      bootManager.BootComplete -= UBXGNSSDataFactory.OnBootComplete;
      bootManager.BootFailed -= OnBootFailed;
      bootManager.BootComplete -= OnBootComplete;
    }

    private void SubscribeToUBXDataFactory()
    {
      // Attached only after boot, so only data arriving after boot from the basic factory re-arms
      // the packet timer.
      UBXBasicDataFactory.DataReceived += OnUBXDataReceived;
    }

    private void UnsubscribeFromUBXDataFactory()
    {
      UBXBasicDataFactory.DataReceived -= OnUBXDataReceived;
    }

    private void SubscribeToGNSSDataFactory()
    {
      // Attached only after boot, so the receiver's handlers see none of these events while the
      // device is booting.
      UBXGNSSDataFactory.HardwareStatusReceived += OnHardwareStatusReceived;
      UBXGNSSDataFactory.WeekTimeReceived += OnWeekTimeReceived;
      UBXGNSSDataFactory.TrackingStateReceived += OnTrackingStateReceived;
      UBXGNSSDataFactory.PositionSolutionReceived += OnPositionSolutionReceived;
      UBXGNSSDataFactory.RTCStatusReceived += OnRTCStatusReceived;
      UBXGNSSDataFactory.SBASStatusReceived += OnSBASStatusReceived;
    }

    private void UnsubscribeFromGNSSDataFactory()
    {
      UBXGNSSDataFactory.SBASStatusReceived -= OnSBASStatusReceived;
      UBXGNSSDataFactory.RTCStatusReceived -= OnRTCStatusReceived;
      UBXGNSSDataFactory.PositionSolutionReceived -= OnPositionSolutionReceived;
      UBXGNSSDataFactory.TrackingStateReceived -= OnTrackingStateReceived;
      UBXGNSSDataFactory.WeekTimeReceived -= OnWeekTimeReceived;
      UBXGNSSDataFactory.HardwareStatusReceived -= OnHardwareStatusReceived;
    }

    private void SubscribeOutputBuilder(UBXOutputBuilder outputBuilder)
    {
      if (outputBuilder == null)
      {
        return;
      }

      // The base class's configure and request calls go to the output builder. It also receives
      // basic-factory data and position solutions from Open onward, not only after boot.
      ConfigureData += outputBuilder.Configure;
      RequestData += outputBuilder.Request;
      UBXBasicDataFactory.DataReceived += outputBuilder.OnDataReceived;
      UBXGNSSDataFactory.PositionSolutionReceived += outputBuilder.OnPositionSolutionReceived;
      outputBuilder.InternetStatusReceived += OnOutputBuilderInternetStatusReceived;
    }

    private void UnsubscribeOutputBuilder(UBXOutputBuilder outputBuilder)
    {
      if (outputBuilder == null)
      {
        return;
      }

      outputBuilder.InternetStatusReceived -= OnOutputBuilderInternetStatusReceived;
      UBXGNSSDataFactory.PositionSolutionReceived -= outputBuilder.OnPositionSolutionReceived;
      UBXBasicDataFactory.DataReceived -= outputBuilder.OnDataReceived;
      RequestData -= outputBuilder.Request;
      ConfigureData -= outputBuilder.Configure;
    }

    /// <summary>
    /// The boot manager is stopped and its boot wiring removed before the runtime handlers are
    /// attached, the GNSS data timer started and initialisation published. Subscribers to the
    /// initialised event therefore find data already routed.
    /// </summary>
    private void OnBootComplete(IReceiverInfo info, IReceiverCapabilities capabilities)
    {
      UBXBootManager bootManager = BootManager;

      UBXOutputBuilder outputBuilder = OutputBuilder;

      if (bootManager != null)
      {
        bootManager.Stop();
      }
      UnsubscribeOutputBuilderFromBootManager(bootManager, outputBuilder);
      UnsubscribeFromBootManager(bootManager);

      SubscribeToUBXDataFactory();
      SubscribeToGNSSDataFactory();

      if (outputBuilder != null)
      {
        outputBuilder.StartGNSSDataTimer();
      }

      PublishInitialised(info, capabilities);
    }

    /// <summary>
    /// Publishes the failure and then closes from inside the boot manager's own event.
    /// CloseInternal detaches that manager's handlers, including this one.
    /// </summary>
    private void OnBootFailed()
    {
      UBXBootManager bootManager = BootManager;
      if (bootManager != null)
      {
        bootManager.Stop();
      }
      PublishInitialiseFailed();
      Close();
    }

    /// <summary>
    /// Each message from the basic factory moves the watchdog a full PacketTimeout ahead. A null
    /// field means the timer has fired or the receiver is closed, so there is nothing to re-arm.
    /// </summary>
    private void OnUBXDataReceived(IUBXReceivedData data)
    {
      Timer t = _packetTimer;
      if (t != null)
      {
        t.Change(PacketTimeout, Timeout.Infinite);
      }
    }

    /// <summary>
    /// Clears the field first so later OnUBXDataReceived calls stop re-arming the timer. If
    /// CloseInternal has already taken the timer, no timeout is published.
    /// </summary>
    private void OnTimeoutOccurred(object state)
    {
      Timer t = _packetTimer;
      _packetTimer = null;
      if (t == null)
      {
        return;
      }
      base.PublishDeviceTimeout();
    }

    private void OnOutputBuilderInternetStatusReceived(IRTCStatusInternet data)
    {
      OnInternetStatusReceived(data);
    }

    /// <summary>
    /// The timer, the connection and each component are swapped to null before they are used, so a
    /// second Close or Dispose finds nothing to stop. Removing a handler that was never attached
    /// does nothing, so the unconditional factory unsubscribes have no effect after a boot that
    /// never completed.
    /// </summary>
    private void CloseInternal()
    {
      Timer t = _packetTimer;
      _packetTimer = null;
      if (t != null)
      {
        t.Dispose();
        t = null;
      }

      IConnection connection = Connection;
      Connection = null;

      if (connection != null)
      {
        // The connection is suspended, not disposed, and this happens before any handler is
        // detached.
        connection.Suspend();
      }

      UBXBootManager bootManager = BootManager;
      BootManager = null;
      UBXOutputBuilder outputBuilder = OutputBuilder;
      OutputBuilder = null;
      UBXInputConverter inputConv = UBXInputConverter;
      UBXInputConverter = null;

      UnsubscribeFromUBXDataFactory();
      UnsubscribeFromGNSSDataFactory();
      UnsubscribeOutputBuilderFromBootManager(bootManager, outputBuilder);
      UnsubscribeFromBootManager(bootManager);
      UnsubscribeFromConverter(inputConv, bootManager);
      UnsubscribeOutputBuilder(outputBuilder);

      // Of the components, only the output builder is disposed here.
      if (outputBuilder != null)
      {
        outputBuilder.Dispose();
        outputBuilder = null;
      }

      bootManager = null;
    }
    #endregion
  }
}
