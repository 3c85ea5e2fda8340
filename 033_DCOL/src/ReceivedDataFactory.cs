/*
 * Turns decoded receiver messages into week time, tracking state, position solution, correction
 * status, hardware status and subscription events, and keeps the latest values in the shared
 * GNSSDataFactoryStateData. OnDataReceived routes each message by type. Status-type messages are
 * converted and published at once. The frames of one solution epoch are held in fields until a
 * second frame of an already-held kind arrives; that arrival marks a new epoch and calls
 * CalculateAndPublishAugmentation. That method builds and publishes everything it can from the
 * held frames, then ClearState empties them. Events are raised only after Configure has supplied
 * receiver capabilities; until then new values are at most recorded in the shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Algorithms;
using Brimeto.PacificBay.GNSS.Core.Constants;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

/// <summary>
/// One dispatcher raises the events of all three implemented interfaces. The buffered frames, the
/// cached heading and the cached solution type are plain fields read and written without locking,
/// and each epoch's output depends on which frames arrived since the last ClearState.
/// </summary>
internal sealed class ReceivedDataFactory : GNSSReceivedDataFactoryBase<DcolFrame, IReceivedMessage>, IReceiverStatusEvents, IEpochDataEvents, IRealtimeStatusEvents
{
  #region Constructors

  /// <summary>
  /// The state object is shared storage: the publish helpers compare new values against it and
  /// overwrite it. indexResolver is asked for the antenna type once per published epoch.
  /// </summary>
  public ReceivedDataFactory(GNSSDataFactoryStateData state, IndexResolver indexResolver)
  {
    this.stateData = state;
    this.indexResolver = indexResolver;
    // A null lastHeading means the heading algorithms get no previous heading for the first
    // solution.
    this.lastHeading = (Heading) null;
    this.realtimeSettings = (IRealtimeSettings) null;
  }

  #endregion
  #region Event Raisers

  /// <summary>
  /// PublishHardwareStatus checks this event for subscribers before it stores anything, so with no
  /// subscriber a hardware status is neither stored nor compared.
  /// </summary>
  public event ProtectedEventHandler<IHardwareStatus> HardwareStatusReceived;

  public event ProtectedEventHandler<IWeekTime> WeekTimeReceived;

  public event ProtectedEventHandler<ITrackingState> TrackingStateReceived;

  public event ProtectedEventHandler<IPositionSolution> PositionSolutionReceived;

  public event ProtectedEventHandler<IRTCStatus> RTCStatusReceived;

  /// <summary>
  /// Both accessors discard the handler, so nothing subscribed here is ever called by this class.
  /// </summary>
  public event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived
  {
    add { }
    remove { }
  }

  public event ProtectedEventHandler<IRTCStatusOmniSTAR> OmniStarStatusReceived;

  public event ProtectedEventHandler<IRTCStatusSBAS> SBASStatusReceived;

  public event ProtectedEventHandler<IRTCStatusITRFEpoch> ItrfEpochStatusReceived;

  /// <summary>
  /// Subscribers get only the subscription entries that changed in one summary frame, not the full
  /// merged set.
  /// </summary>
  public event ProtectedEventHandler<ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>> RtxSubscriptionsReceived;

  #endregion
  #region Public Methods

  /// <summary>
  /// Each case casts the message to a concrete frame class, so a MessageType that does not match
  /// its object's class throws InvalidCastException. Message types not listed fall through and are
  /// ignored without logging.
  /// </summary>
  public override void OnDataReceived(IReceivedMessage receivedData)
  {
    switch (receivedData.MessageType)
    {
      case FrameType.Ascii: //7
        // The target method has an empty body, so ASCII frames have no effect.
        this.ProcessDevicePositionReportUpdate((AsciiFrame) receivedData);
        break;
      case FrameType.Status: //9
        // Status frames are only remembered. ProcessStatusReport later reads their
        // external-antenna flag, so that flag reflects the most recent Status frame seen before
        // the report.
        this.ProcessGNSSReceiverHealthStatus((StatusFrame) receivedData);
        break;
      case FrameType.GNSSReceiverHealthStatus2: //51
        this.ProcessGNSSReceiverHealthStatus2((FrameDecoder) receivedData);
        break;
      case FrameType.RTKStatus: //64
        // RTK status frames carry the pieces of a solution epoch; they are buffered, not published
        // directly.
        this.ProcessRTKStatus((ReceivedFrame) receivedData);
        break;
      case FrameType.StatusReport: //65
        this.ProcessStatusReport((StatusReport) receivedData);
        break;
      case FrameType.ReceiverInformation: //75
        this.ProcessReceiverInformation((FrameParser2) receivedData);
        break;
      case FrameType.GNSSPositionInformation: //87
        this.HandleGNSSPositionInformationMessage((ReceivedFrameBase) receivedData);
        break;
      case FrameType.ReceiverConfiguration: //173
        this.HandleReceiverConfigurationMessage((RecordMessage) receivedData);
        break;
    }
  }

  /// <summary>
  /// The value held when an epoch is published decides whether the position comes from the single
  /// position report (SupportsRtkBase) or from the six buffered frames.
  /// </summary>
  public void SetReceiverFlags(ReceiverFeatures receiverStatus)
  {
    this.receiverFeatures = receiverStatus;
  }

  /// <summary>
  /// The empty tracking state is published before the capabilities are stored. On the first call
  /// receiverCapabilities is still null, so the empty state only overwrites the shared state and
  /// raises no event. After this call ProcessRTKStatus accepts frames and the publish helpers raise
  /// events.
  /// </summary>
  public void Configure(IReceiverInfo state, IReceiverCapabilities caps)
  {
    this.PublishTrackingState(new TrackingState());
    this.receiverInfo = state;
    this.receiverCapabilities = caps;
  }

  /// <summary>
  /// Clears only the heading history and the active flag. Buffered epoch frames, the position
  /// report, the SBAS page batch and the statuses cached in the shared state are kept.
  /// </summary>
  public override void Reset()
  {
    this.lastHeading = (Heading) null;
    this.isActive = false;
  }

  #endregion
  #region Private Methods

  private void ProcessDevicePositionReportUpdate(AsciiFrame report)
  {
  }

  private void ProcessGNSSReceiverHealthStatus(StatusFrame report)
  {
    // Replaces any earlier Status frame; the newest one is the one read by the next status report.
    this.statusFrame = report;
  }

  /// <summary>
  /// Sub-frames are chosen by Frame.Kind; kinds not listed are ignored.
  /// </summary>
  private void ProcessGNSSReceiverHealthStatus2(FrameDecoder report)
  {
    switch (report.Frame.Kind)
    {
      case FrameDecoder.FrameTypeId.Standard: //4
        // Standard and Control sub-frames go to methods with empty bodies, so only the Sensor case
        // produces output.
        this.ProcessHardwareStatus((FrameDecoder.StandardFrame) report.Frame);
        break;
      case FrameDecoder.FrameTypeId.Control: //7
        this.ProcessBatteryEstimationInformation((FrameDecoder.RtcDetailMessage) report.Frame);
        break;
      case FrameDecoder.FrameTypeId.Sensor: //11
        this.ProcessITRFEpoch((FrameDecoder.RtcItrfEpochMessage) report.Frame);
        break;
    }
  }

  private void ProcessHardwareStatus(FrameDecoder.StandardFrame report)
  {
  }

  private void ProcessBatteryEstimationInformation(FrameDecoder.RtcDetailMessage report)
  {
  }

  /// <summary>
  /// Copies the sub-frame into an RTCStatusITRFEpoch, widening FrameFlag and TectonicPlate to long.
  /// The other overload then does the timestamping, the comparison and the publishing.
  /// </summary>
  private void ProcessITRFEpoch(FrameDecoder.RtcItrfEpochMessage report)
  {
    RTCStatusITRFEpoch data = new RTCStatusITRFEpoch()
    {
      FrameFlag = (long) report.FrameFlag,
      Epoch = report.Epoch,
      TectonicPlate = (long) report.TectonicPlate,
      VelocityX = report.VelocityX,
      VelocityY = report.VelocityY,
      VelocityZ = report.VelocityZ
    };
    // Overload resolution picks ProcessITRFEpoch(IRTCStatusITRFEpoch), because RTCStatusITRFEpoch
    // is not a FrameDecoder.RtcItrfEpochMessage.
    this.ProcessITRFEpoch(data);
  }

  /// <summary>
  /// Routes each RTK sub-frame kind to its buffer. Kinds not listed are dropped, and no frame of
  /// any kind reaches a buffer before Configure.
  /// </summary>
  private void ProcessRTKStatus(ReceivedFrame report)
  {
    // Frames arriving before Configure are discarded rather than held, so the first epoch after
    // Configure is built only from frames received after it.
    if (this.receiverCapabilities == null)
      return;
    switch (report.FrameKind)
    {
      case ReceiverCapability.ByteDouble: //8
        this.BufferVelocityFrame((ByteDoubleFrame) report);
        break;
      case ReceiverCapability.SingleValueQuad: //9
        this.BufferDopFrame((SingleValueQuadFrame) report);
        break;
      case ReceiverCapability.MultiChannel: //12
        this.BufferQualityFrame((MultiChannelFrame) report);
        break;
      case ReceiverCapability.Measurement: //16
        this.BufferMeasurementFrame((MeasurementFrame) report);
        break;
      case ReceiverCapability.Header: //1
        this.BufferHeaderFrame((HeaderFrame) report);
        break;
      case ReceiverCapability.DoubleValueTriple: //2
        this.BufferPositionFrame((DoubleValueTripleFrame) report);
        break;
      case ReceiverCapability.EntryList: //33
        this.BufferEntryListFrame((EntryListFrame) report);
        break;
      case ReceiverCapability.RecordList: //34
        this.BufferRecordListFrame((RecordListFrame) report);
        break;
      case ReceiverCapability.ConditionalPayload: //38
        this.BufferCorrectionsFrame((ConditionalPayloadFrame) report);
        break;
      case ReceiverCapability.ItemBlock: //48
        // ItemBlock frames are pages of a multi-page satellite list. They are collected into
        // sbasBatch rather than held one at a time.
        this.AddSbasBatchPage((ItemBlockFrame) report);
        break;
    }
  }

  /// <summary>
  /// The epoch boundary rule used by every buffer method: a frame of a kind already held means the
  /// previous epoch is over. For example, header H1, position P1, then header H2: H2's arrival
  /// publishes the epoch built from H1 and P1, clears it, and stores H2 as the first piece of the
  /// next epoch.
  /// </summary>
  private void BufferHeaderFrame(HeaderFrame report)
  {
    HeaderFrame previous = this.headerFrame;
    if (previous != null)
      this.CalculateAndPublishAugmentation();
    this.headerFrame = report;
  }

  /// <summary>
  /// Same boundary rule as BufferHeaderFrame: a second position frame closes the current epoch
  /// before it is held.
  /// </summary>
  private void BufferPositionFrame(DoubleValueTripleFrame report)
  {
    DoubleValueTripleFrame previous = this.positionFrame;
    if (previous != null)
      this.CalculateAndPublishAugmentation();
    this.positionFrame = report;
  }

  /// <summary>
  /// Same boundary rule: a repeated velocity frame publishes and clears the held epoch first.
  /// </summary>
  private void BufferVelocityFrame(ByteDoubleFrame report)
  {
    ByteDoubleFrame previous = this.velocityFrame;
    if (previous != null)
      this.CalculateAndPublishAugmentation();
    this.velocityFrame = report;
  }

  /// <summary>
  /// Same boundary rule for DOP frames.
  /// </summary>
  private void BufferDopFrame(SingleValueQuadFrame report)
  {
    SingleValueQuadFrame previous = this.dopFrame;
    if (previous != null)
      this.CalculateAndPublishAugmentation();
    this.dopFrame = report;
  }

  /// <summary>
  /// Same boundary rule for quality frames. The held quality frame feeds ProcessVREQStatus.
  /// </summary>
  private void BufferQualityFrame(MultiChannelFrame report)
  {
    MultiChannelFrame previous = this.qualityFrame;
    if (previous != null)
      this.CalculateAndPublishAugmentation();
    this.qualityFrame = report;
  }

  /// <summary>
  /// Same boundary rule for measurement frames. When present, the held measurement frame is the
  /// preferred source of the epoch's week time.
  /// </summary>
  private void BufferMeasurementFrame(MeasurementFrame report)
  {
    MeasurementFrame previous = this.measurementFrame;
    if (previous != null)
      this.CalculateAndPublishAugmentation();
    this.measurementFrame = report;
  }

  /// <summary>
  /// Same boundary rule for corrections frames. The held corrections frame drives both the
  /// augmentation mapping and the corrections age.
  /// </summary>
  private void BufferCorrectionsFrame(ConditionalPayloadFrame report)
  {
    ConditionalPayloadFrame previous = this.correctionsFrame;
    if (previous != null)
      this.CalculateAndPublishAugmentation();
    this.correctionsFrame = report;
  }

  /// <summary>
  /// Same boundary rule for entry-list frames, one of the three satellite-list sources.
  /// </summary>
  private void BufferEntryListFrame(EntryListFrame report)
  {
    EntryListFrame previous = this.entryListFrame;
    if (previous != null)
      this.CalculateAndPublishAugmentation();
    this.entryListFrame = report;
  }

  /// <summary>
  /// Same boundary rule for record-list frames, another satellite-list source.
  /// </summary>
  private void BufferRecordListFrame(RecordListFrame report)
  {
    RecordListFrame previous = this.recordListFrame;
    if (previous != null)
      this.CalculateAndPublishAugmentation();
    this.recordListFrame = report;
  }

  /// <summary>
  /// Collects numbered pages into one batch. A new batch starts only at page 1, later pages are
  /// appended while their index is within the page count, and the batch is marked complete when the
  /// last index arrives.
  /// </summary>
  private void AddSbasBatchPage(ItemBlockFrame report)
  {
    SbasBatch batch = this.sbasBatch;
    // Completion alone does not publish. A finished batch goes out only when the next ItemBlock
    // page arrives, or when another held frame kind repeats first. The publish also clears
    // sbasBatch, so the checks below see no batch.
    if (batch != null && batch.IsComplete)
      this.CalculateAndPublishAugmentation();
    // The high nibble of Tag is the page index and the low three bits are the page count; bit 3 is
    // not read. For example, Tag 0x23 gives page 2 of 3.
    int count1 = report.Block.Tag >> 4;
    int count2 = report.Block.Tag & 7;
    // A page index above the page count discards any batch in progress, together with this page.
    if (count1 > count2)
    {
      this.sbasBatch = (SbasBatch) null;
      return;
    }
    // A continuation page with no batch started is dropped; sbasBatch stays null until a page 1
    // arrives.
    if (count1 > 1 && this.sbasBatch == null)
    {
      this.sbasBatch = (SbasBatch) null;
      return;
    }
    // Page 1 with no batch starts one, and pages 2 up to the count join the existing batch. A page
    // 1 arriving while a batch exists, or a page index of 0, matches neither case and is ignored.
    if (count1 == 1 && this.sbasBatch == null || count1 > 1 && count1 <= count2)
    {
      if (this.sbasBatch == null)
      {
        this.sbasBatch = new SbasBatch();
        // The list is pre-sized to the page count taken from the first page.
        this.sbasBatch.Messages = new List<ItemBlockFrame>(count2);
      }
      this.sbasBatch.Messages.Add(report);
      // For example, Tags 0x13, 0x23 and 0x33 arrive in turn: the batch holds three pages, and
      // IsComplete turns true only on the third, when index equals count.
      this.sbasBatch.IsComplete = count1 == count2;
    }
  }

  /// <summary>
  /// Builds one epoch's output from whatever frames are held. It publishes week time, then tracking
  /// state, position solution, RTC status and SBAS status when their sources allow, and always ends
  /// in ClearState. Every buffer method and ProcessPositionReport call it at an epoch boundary.
  /// </summary>
  private void CalculateAndPublishAugmentation()
  {
    // Week time source order: the measurement frame first, then the header frame (Identifier as
    // week, SequenceNumber as time, utcOffset 18), then the position report. Example for the
    // report path: Counter 345600 becomes a time value of 345600000.
    IWeekTime _data = (IWeekTime) null;
    // When a measurement frame is held but its Major field is 0, this branch is still taken. No
    // week time is built, and the header and report fallbacks are not tried.
    if (this.measurementFrame != null)
      this.ProcessMeasurementWeekTime(ref _data);
    else if (this.headerFrame != null)
      _data = this.BuildWeekTimeMessage(this.headerFrame.Data.Identifier, this.headerFrame.Data.SequenceNumber, (ushort) 18);
    else if (this.positionReport != null)
      _data = this.BuildWeekTimeMessage((ushort) this.positionReport.Details.Header.Revision, (uint) (this.positionReport.Details.Header.Counter * 1000), (ushort) 18);
    // Week time is published before the early return below, so it goes out even for epochs without
    // any satellite list.
    if (_data != null)
      this.PublishWeekTime(_data);
    // A fresh status object each epoch. PublishRTCStatus compares it to the stored one, so an
    // unchanged status is not re-published.
    IRTCStatus status = (IRTCStatus) new RTCStatus()
    {
      AntennaType = this.indexResolver.Resolve()
    };
    // With no satellite list held, only the RTC status goes out; no tracking state, position or
    // SBAS status is produced. The corrections age then uses the solutionType cached from an
    // earlier epoch.
    if (this.entryListFrame == null && this.recordListFrame == null && this.sbasBatch == null)
    {
      this.ProcessCorrectionsAgeStatus(status);
      this.PublishRTCStatus(status);
      this.ClearState();
      return;
    }
    ITrackingState _state = (ITrackingState) null;
    IRTCStatusSBAS _sbasStatus = (IRTCStatusSBAS) null;
    // Each of the three calls that finds its source held replaces both state and sbasStatus. When
    // several sources are held, the later one wins: the SBAS batch over the record list over the
    // entry list.
    this.ProcessEntryListSatellites(ref _state, ref _sbasStatus);
    this.ProcessRecordListSatellites(ref _state, ref _sbasStatus);
    this.ProcessSbasBatchSatellites(ref _state, ref _sbasStatus);
    if (_state != null)
      this.PublishTrackingState(_state);
    IPositionSolution data = (IPositionSolution) null;
    // Receivers flagged SupportsRtkBase take their position from the position report alone; others
    // need the full set of buffered frames.
    if (this.receiverFeatures.SupportsRtkBase)
    {
      // positionReport is not cleared by ClearState, so once received it stays available to every
      // later epoch until a newer report replaces it.
      if (this.positionReport != null)
      {
        data = (IPositionSolution) new PositionSolution();
        this.ProcessSimpleNovatelWeekTime(data, this.positionReport);
        // Runs before the remaining report steps because each of them returns early when
        // SolutionMode is None or Pseudorange_DiffFilter.
        this.ProcessSimpleNovatelHeaderSolutionStatus(data, this.positionReport);
        this.ProcessSimpleNovatelHeaderSolutionType(data, this.positionReport);
        this.ProcessSimpleNovatelDOPInfo(data, this.positionReport);
        this.ProcessSimpleNovatelSatellites(data, this.positionReport);
        // Sets solutionType, which ProcessCorrectionsAgeStatus reads further down in this method.
        this.ProcessSimpleNovatelAugmentation(data, this.positionReport);
        this.ProcessNOVATELQAQCInfo(data, this.positionReport);
        this.PublishPositionSolution(data);
      }
    }
    else if (this.headerFrame != null && this.positionFrame != null && (this.velocityFrame != null && this.dopFrame != null) && (this.qualityFrame != null && this.correctionsFrame != null))
    {
      // Reached only when header, position, velocity, DOP, quality and corrections frames are all
      // held; the measurement frame is not required. If any one is missing, this epoch publishes
      // no position.
      data = (IPositionSolution) new PositionSolution();
      this.ProcessWeekTime(data);
      this.ProcessHeaderSolutionStatus(data);
      this.ProcessHeaderSolutionType(data);
      this.ProcessVelocity(data);
      this.ProcessDOPInfo(data);
      // The tracking state built this epoch is used when present; otherwise the last stored
      // tracking state supplies the used-satellite list.
      this.ProcessSatellites(_state != null ? _state : this.stateData.TrackingState, data);
      // Sets solutionType before the age calculation below reads it.
      this.ProcessAugmentation(data);
      this.ProcessVREQStatus(data);
      this.PublishPositionSolution(data);
    }
    // Placed after the position steps so that an uncorrected solution in this epoch already yields
    // an RTC age of -1.
    this.ProcessCorrectionsAgeStatus(status);
    this.PublishRTCStatus(status);
    // The SBAS status is published only when one of the satellite-list methods built it.
    if (_sbasStatus != null)
      this.PublishStatusSBAS(_sbasStatus);
    // Empties the epoch buffers so that the frame arriving at the boundary starts a clean epoch.
    this.ClearState();
  }

  /// <summary>
  /// Clears every per-epoch frame and the page batch. The position report, the Status frame,
  /// lastHeading and solutionType survive across epochs.
  /// </summary>
  private void ClearState()
  {
    this.headerFrame = (HeaderFrame) null;
    this.positionFrame = (DoubleValueTripleFrame) null;
    this.velocityFrame = (ByteDoubleFrame) null;
    this.dopFrame = (SingleValueQuadFrame) null;
    this.qualityFrame = (MultiChannelFrame) null;
    this.measurementFrame = (MeasurementFrame) null;
    this.correctionsFrame = (ConditionalPayloadFrame) null;
    this.entryListFrame = (EntryListFrame) null;
    this.recordListFrame = (RecordListFrame) null;
    this.sbasBatch = (SbasBatch) null;
  }

  /// <summary>
  /// Leaves the ref argument untouched when there is no measurement frame or its Major field is 0;
  /// the caller checks for null afterwards.
  /// </summary>
  private void ProcessMeasurementWeekTime(ref IWeekTime weekTime)
  {
    if (this.measurementFrame == null)
      return;
    MeasurementFrame.MeasurementData measurement = this.measurementFrame.Measurement;
    if (measurement.Major == 0)
    {
      // A zero Major field is logged at debug level and produces no week time.
      Log.Instance<ReceivedDataFactory>(this).Debug((object) ResourceText.GetString(17822));
      return;
    }
    // Major, Serial and Minor are passed to GPSDateTime in that order.
    GPSDateTime dateTime = new GPSDateTime(measurement.Major, measurement.Serial, measurement.Minor);
    weekTime = (IWeekTime) new WeekTime(dateTime);
  }

  /// <summary>
  /// Wraps a three-argument GPSDateTime in a WeekTime; both fallbacks in
  /// CalculateAndPublishAugmentation go through here.
  /// </summary>
  private IWeekTime BuildWeekTimeMessage(ushort week, uint timeOfWeek, ushort utcOffset)
  {
    return (IWeekTime) new WeekTime(new GPSDateTime(week, timeOfWeek, utcOffset));
  }

  private void ProcessWeekTime(IPositionSolution position)
  {
    if (this.headerFrame == null)
      return;
    // Uses the two-argument GPSDateTime constructor, so no UTC offset is passed, unlike the week
    // time built from the same header.
    position.WeekTime = new GPSDateTime(this.headerFrame.Data.Identifier, this.headerFrame.Data.SequenceNumber);
  }

  /// <summary>
  /// Starts at None, and each later flag test can overwrite an earlier result. Trace: SecondByte
  /// 0b0110 with FirstByte 5 gives LatLonAlt (bit 0 clear), then Pseudorange_DiffFilter (bit 1),
  /// then LatLonAlt again (bit 2). The same flags with FirstByte 2 end as Pseudorange_DiffFilter.
  /// </summary>
  private void ProcessHeaderSolutionStatus(IPositionSolution position)
  {
    if (this.headerFrame == null)
      return;
    position.SolutionMode = PositionSolutionModeType.None;
    byte flags = this.headerFrame.Data.SecondByte;
    // The LatLonAlt results need FirstByte above 2; the Pseudorange_DiffFilter result does not.
    if ((flags & 1) != 1 && this.headerFrame.Data.FirstByte > (byte) 2)
      position.SolutionMode = PositionSolutionModeType.LatLonAlt;
    if ((flags & 2) == 2)
      position.SolutionMode = PositionSolutionModeType.Pseudorange_DiffFilter;
    if ((flags & 4) == 4 && this.headerFrame.Data.FirstByte > (byte) 2)
      position.SolutionMode = PositionSolutionModeType.LatLonAlt;
    if ((flags & 8) == 8 && this.headerFrame.Data.FirstByte > (byte) 2)
      position.SolutionMode = PositionSolutionModeType.LatLonAlt;
  }

  private void ProcessHeaderSolutionType(IPositionSolution position)
  {
    if (this.positionFrame == null)
      return;
    double latitude = this.positionFrame.Data.FirstValue;
    double longitude = this.positionFrame.Data.SecondValue;
    double height = this.positionFrame.Data.ThirdValue;
    // The three frame values are copied without scaling, unlike the report path, which divides raw
    // integers by powers of two.
    position.Position = new Position3D(latitude, longitude, height, true);
  }

  private void ProcessVelocity(IPositionSolution position)
  {
    if (this.velocityFrame == null)
      return;
    // The 2-D velocity pairs the frame's Speed with its VerticalSpeed.
    position.Velocity2D = new Axis2D(this.velocityFrame.Data.Speed, this.velocityFrame.Data.VerticalSpeed);
    // LockHeading receives the speed, the course and the previous heading. Its result is the first
    // Heading argument, and the raw Course is passed as the second.
    position.Heading = new Heading(GNSSAlgorithms.LockHeading(this.velocityFrame.Data.Speed, this.velocityFrame.Data.Course, this.lastHeading), this.velocityFrame.Data.Course);
    // Kept for the next epoch. The report path reads and writes the same field, so the two sources
    // share one heading history.
    this.lastHeading = position.Heading;
  }

  private void ProcessDOPInfo(IPositionSolution position)
  {
    if (this.dopFrame == null)
      return;
    // All four DOP values are copied unchanged from the DOP frame.
    position.DOPInfo = new DOPInfo();
    position.DOPInfo.TDOP = this.dopFrame.Data.Tdop;
    position.DOPInfo.HDOP = this.dopFrame.Data.Hdop;
    position.DOPInfo.VDOP = this.dopFrame.Data.Vdop;
    position.DOPInfo.PDOP = this.dopFrame.Data.Pdop;
  }

  /// <summary>
  /// Lists only satellites flagged IsUsed, in the state's enumeration order. A null state leaves
  /// position.Satellites unset.
  /// </summary>
  private void ProcessSatellites(ITrackingState state, IPositionSolution position)
  {
    if (state == null)
      return;
    List<SVID> svidList = new List<SVID>();
    foreach (SatelliteDetails satelliteDetails in state)
    {
      if (satelliteDetails.IsUsed)
        svidList.Add(satelliteDetails.ID);
    }
    position.Satellites = svidList.ToArray();
  }

  private void ProcessAugmentation(IPositionSolution position)
  {
    if (this.headerFrame == null || this.correctionsFrame == null)
      return;
    // The corrections frame's Extra byte is read as a PayloadCode. Each listed code and its Held
    // variant map to the same Augmentation.
    switch ((ConditionalPayloadFrame.PayloadCode) this.correctionsFrame.Data.Extra)
    {
      case ConditionalPayloadFrame.PayloadCode.None:
      case ConditionalPayloadFrame.PayloadCode.Autonomous:
      case ConditionalPayloadFrame.PayloadCode.AutonomousHeld:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.Uncorrected, Augmentation.EngineType.None, Augmentation.SourceType.None, Augmentation.OccupationType.None, Augmentation.FrequencyType.L1, Augmentation.NetworkType.None, Augmentation.RTXType.None);
        break;
      case ConditionalPayloadFrame.PayloadCode.Dgps:
      case ConditionalPayloadFrame.PayloadCode.DgpsHeld:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.None, Augmentation.SourceType.Radio, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.Unknown, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
        break;
      case ConditionalPayloadFrame.PayloadCode.Sbas:
      case ConditionalPayloadFrame.PayloadCode.SbasHeld:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.SBAS, Augmentation.SourceType.SBAS, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.Unknown, Augmentation.NetworkType.Global, Augmentation.RTXType.None);
        break;
      case ConditionalPayloadFrame.PayloadCode.RtkFloat:
      case ConditionalPayloadFrame.PayloadCode.RtkFloatHeld:
      case ConditionalPayloadFrame.PayloadCode.RtkFloatMoving:
        // Bit 0x20 of ThirdByte selects the VRS engine (the secondary method) over RTK (the
        // primary). Both methods then test bit 0x10 for Static versus Kinematic. Example:
        // ThirdByte 0x30 with RtkFixed gives CarrierFixed, VRS, Static.
        if ((this.headerFrame.Data.ThirdByte & 32) == 32)
          this.ApplySecondaryEngineAugmentation(position, Augmentation.SolutionType.CarrierFloat);
        else
          this.ApplyPrimaryEngineAugmentation(position, Augmentation.SolutionType.CarrierFloat);
        break;
      case ConditionalPayloadFrame.PayloadCode.RtkFixed:
      case ConditionalPayloadFrame.PayloadCode.RtkFixedHeld:
        // The same bit selects the engine as for the float codes above.
        if ((this.headerFrame.Data.ThirdByte & 32) == 32)
          this.ApplySecondaryEngineAugmentation(position, Augmentation.SolutionType.CarrierFixed);
        else
          this.ApplyPrimaryEngineAugmentation(position, Augmentation.SolutionType.CarrierFixed);
        break;
      case ConditionalPayloadFrame.PayloadCode.OmniStarHp:
      case ConditionalPayloadFrame.PayloadCode.OmniStarHpFloat:
      case ConditionalPayloadFrame.PayloadCode.OmniStarVbs:
      case ConditionalPayloadFrame.PayloadCode.OmniStarXp:
      case ConditionalPayloadFrame.PayloadCode.OmniStarG2:
      case ConditionalPayloadFrame.PayloadCode.OmniStarHpHeld:
      case ConditionalPayloadFrame.PayloadCode.OmniStarVbsHeld:
      case ConditionalPayloadFrame.PayloadCode.OmniStarHpXp:
      case ConditionalPayloadFrame.PayloadCode.OmniStarHpG2:
        // The service codes are split further by ApplyCorrectionServiceAugmentation, which picks
        // code-corrected, carrier-fixed or carrier-float by the exact code.
        this.ApplyCorrectionServiceAugmentation(position);
        break;
      case ConditionalPayloadFrame.PayloadCode.RtxCenterPoint:
      case ConditionalPayloadFrame.PayloadCode.RtxCenterPointHeld:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFixed, Augmentation.EngineType.RTX, Augmentation.SourceType.Satellite, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.Global, Augmentation.RTXType.CenterPoint);
        break;
      case ConditionalPayloadFrame.PayloadCode.RtxFieldPoint:
      case ConditionalPayloadFrame.PayloadCode.RtxFieldPointHeld:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFloat, Augmentation.EngineType.RTX, Augmentation.SourceType.Satellite, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.Global, Augmentation.RTXType.FieldPoint);
        break;
      case ConditionalPayloadFrame.PayloadCode.RtxViewPoint:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.RTX, Augmentation.SourceType.Satellite, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.L1, Augmentation.NetworkType.Global, Augmentation.RTXType.ViewPoint);
        break;
      case ConditionalPayloadFrame.PayloadCode.RtxConverging:
      case ConditionalPayloadFrame.PayloadCode.RtxConvergingHeld:
        // A converging solution is logged and reported as uncorrected, so
        // ProcessCorrectionsAgeStatus will report an age of -1.
        Log.Instance<ReceivedDataFactory>(this).Debug((object) ResourceText.GetString(17849));
        position.Augmentation = new Augmentation(Augmentation.SolutionType.Uncorrected, Augmentation.EngineType.None, Augmentation.SourceType.None, Augmentation.OccupationType.None, Augmentation.FrequencyType.L1, Augmentation.NetworkType.None, Augmentation.RTXType.None);
        break;
      case ConditionalPayloadFrame.PayloadCode.RtxRangePoint:
      case ConditionalPayloadFrame.PayloadCode.RtxRangePointHeld:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFloat, Augmentation.EngineType.RTX, Augmentation.SourceType.Satellite, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.L1, Augmentation.NetworkType.Global, Augmentation.RTXType.RangePoint);
        break;
      case ConditionalPayloadFrame.PayloadCode.RtxFill:
      case ConditionalPayloadFrame.PayloadCode.RtxFillHeld:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFloat, Augmentation.EngineType.RTX, Augmentation.SourceType.Satellite, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.Global, Augmentation.RTXType.xFill);
        break;
    }
    // Cached in a field because ProcessCorrectionsAgeStatus reads it later, including in a
    // following epoch that returns early without a position.
    this.solutionType = position.Augmentation.Solution;
  }

  /// <summary>
  /// The RTK result with a radio source and a single base. Bit 0x10 of ThirdByte marks Static
  /// occupation; otherwise Kinematic.
  /// </summary>
  private void ApplyPrimaryEngineAugmentation(IPositionSolution position, Augmentation.SolutionType solution)
  {
    if (this.headerFrame == null)
      return;
    if ((this.headerFrame.Data.ThirdByte & 16) == 16)
      position.Augmentation = new Augmentation(solution, Augmentation.EngineType.RTK, Augmentation.SourceType.Radio, Augmentation.OccupationType.Static, Augmentation.FrequencyType.Unknown, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
    else
      position.Augmentation = new Augmentation(solution, Augmentation.EngineType.RTK, Augmentation.SourceType.Radio, Augmentation.OccupationType.Kinematic, Augmentation.FrequencyType.Unknown, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
  }

  /// <summary>
  /// Identical to ApplyPrimaryEngineAugmentation except that the engine is VRS.
  /// </summary>
  private void ApplySecondaryEngineAugmentation(IPositionSolution position, Augmentation.SolutionType solution)
  {
    if (this.headerFrame == null)
      return;
    if ((this.headerFrame.Data.ThirdByte & 16) == 16)
      position.Augmentation = new Augmentation(solution, Augmentation.EngineType.VRS, Augmentation.SourceType.Radio, Augmentation.OccupationType.Static, Augmentation.FrequencyType.Unknown, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
    else
      position.Augmentation = new Augmentation(solution, Augmentation.EngineType.VRS, Augmentation.SourceType.Radio, Augmentation.OccupationType.Kinematic, Augmentation.FrequencyType.Unknown, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
  }

  /// <summary>
  /// Re-reads the corrections code. VBS codes are code-corrected on L1, the HP, XP and G2 family is
  /// carrier-fixed multi-frequency, and HP float is carrier-float. Other codes leave Augmentation
  /// unchanged.
  /// </summary>
  private void ApplyCorrectionServiceAugmentation(IPositionSolution position)
  {
    if (this.correctionsFrame == null)
      return;
    switch ((ConditionalPayloadFrame.PayloadCode) this.correctionsFrame.Data.Extra)
    {
      case ConditionalPayloadFrame.PayloadCode.OmniStarVbs:
      case ConditionalPayloadFrame.PayloadCode.OmniStarVbsHeld:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.OmniSTAR, Augmentation.SourceType.LBand, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.L1, Augmentation.NetworkType.Global, Augmentation.RTXType.None);
        break;
      case ConditionalPayloadFrame.PayloadCode.OmniStarHp:
      case ConditionalPayloadFrame.PayloadCode.OmniStarXp:
      case ConditionalPayloadFrame.PayloadCode.OmniStarG2:
      case ConditionalPayloadFrame.PayloadCode.OmniStarHpXp:
      case ConditionalPayloadFrame.PayloadCode.OmniStarHpG2:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFixed, Augmentation.EngineType.OmniSTAR, Augmentation.SourceType.LBand, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.Global, Augmentation.RTXType.None);
        break;
      case ConditionalPayloadFrame.PayloadCode.OmniStarHpFloat:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFloat, Augmentation.EngineType.OmniSTAR, Augmentation.SourceType.LBand, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.Global, Augmentation.RTXType.None);
        break;
    }
  }

  private void ProcessVREQStatus(IPositionSolution position)
  {
    if (this.qualityFrame == null)
      return;
    // The axes are filled from the quality frame's third, second and fifth values, in that order.
    position.QAQCInfo = new Axis3D((double) this.qualityFrame.Data.ThirdValue, (double) this.qualityFrame.Data.SecondValue, (double) this.qualityFrame.Data.FifthValue);
  }

  /// <summary>
  /// The age comes from the corrections frame's Reading, truncated to int by the cast (for example,
  /// 4.7 becomes 4). With no corrections frame the status keeps its defaults.
  /// </summary>
  private void ProcessCorrectionsAgeStatus(IRTCStatus _status)
  {
    if (this.correctionsFrame == null)
      return;
    _status.RTCAge = (int) this.correctionsFrame.Data.Reading;
    // An uncorrected solution overrides any reading with -1.
    if (this.solutionType == Augmentation.SolutionType.Uncorrected)
      _status.RTCAge = -1;
    _status.RTXError = RTXErrorType.None;
    // Bit 0x10 of Flags marks the correction subscription as expired; otherwise the error stays
    // None.
    if (((int) this.correctionsFrame.Data.Flags & 16) != 16)
      return;
    _status.RTXError = RTXErrorType.Expired;
  }

  /// <summary>
  /// Builds a hardware status from the report's battery and power fields plus the remembered
  /// antenna and high-accuracy flags.
  /// </summary>
  private void ProcessStatusReport(StatusReport report)
  {
    // pendingStatusReport is non-null only while a report is being processed. A report arriving in
    // that window, for instance from a HardwareStatusReceived handler, is stored and not
    // processed.
    if (this.pendingStatusReport != null)
    {
      this.pendingStatusReport = report;
      return;
    }
    this.pendingStatusReport = report;
    IHardwareStatus status = new HardwareStatus();
    // An external battery takes precedence over an internal one when both are flagged.
    if (report.Data.HasExternalBattery)
    {
      // Only a ChargeState of exactly 2 counts as charging.
      status.IsCharging = report.Data.ChargeState == 2;
      // Levels arrive as whole percents; for example, 85 becomes 0.85.
      status.PowerPercent = report.Data.ExternalBatteryLevel / 100.0;
      // The low-battery threshold is fixed at 0.15 whatever the report says.
      status.BatteryLowPercent = 0.15;
      status.BatteryDeadPercent = report.Data.ExternalBatteryDeadLevel / 100.0;
    }
    else if (report.Data.HasInternalBattery)
    {
      status.IsCharging = report.Data.ChargeState == 2;
      status.PowerPercent = report.Data.InternalBatteryLevel / 100.0;
      status.BatteryLowPercent = 0.15;
      status.BatteryDeadPercent = report.Data.InternalBatteryDeadLevel / 100.0;
    }
    else if (report.Data.InternalBatteryLevel == 0 && report.Data.ExternalPowerLevel > 0)
    {
      // With no battery flagged, an internal level of 0 and external power above 0 count as full
      // power.
      status.PowerPercent = 1.0;
    }
    else
    {
      // With no battery flagged and no external power, the internal level is still used, divided
      // by 100.
      status.PowerPercent = report.Data.InternalBatteryLevel / 100.0;
    }
    // Comes from the last Extended receiver-information frame; false until one arrives.
    status.HighAccuracyEnabled = this.highAccuracyEnabled;
    // Always set to true; no field of the report is consulted.
    status.AntennaConnected = true;
    // False when no Status frame has been seen or its Flags are null.
    status.ExternalAntenna = this.statusFrame != null && this.statusFrame.Flags != null && this.statusFrame.Flags.ExternalAntennaPresence;
    this.PublishHardwareStatus(status);
    // Clearing the field re-opens the guard for the next report.
    this.pendingStatusReport = (StatusReport) null;
  }

  private void ProcessReceiverInformation(FrameParser2 report)
  {
    // Payload kinds other than Extended and Summary are ignored.
    switch (report.Payload.Kind)
    {
      case FrameParser2.FrameKind.Extended: //91
        this.ProcessDeviceConfigurationStatus((FrameParser2.ExtendedFrame) report.Payload);
        break;
      case FrameParser2.FrameKind.Summary: //92
        this.ProcessReceiverSubscriptionInformation((FrameParser2.SummaryFrame) report.Payload);
        break;
    }
  }

  private void ProcessDeviceConfigurationStatus(FrameParser2.ExtendedFrame report)
  {
    // Builds a local ReceiverFeatures only to read LacksLegacyMode. The receiverFeatures field,
    // which SetReceiverFlags sets, is not changed.
    ReceiverFeatures features = new ReceiverFeatures(report);
    this.highAccuracyEnabled = features.LacksLegacyMode;
  }

  /// <summary>
  /// Derives six subscription entries from one summary frame. Each takes start and end dates from a
  /// pair of ushort fields and an exemption from a 2-bit slice of SerialPortOffset. Entries that
  /// differ from the stored ones get a new timestamp and are published together.
  /// </summary>
  private void ProcessReceiverSubscriptionInformation(FrameParser2.SummaryFrame report)
  {
    ReceiverFeatures features = new ReceiverFeatures(report);
    Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> dictionary = new Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>();
    RTCStatusRTXSubscription rtxSubscription = new RTCStatusRTXSubscription();
    rtxSubscription.Type = RTXSubscriptionType.OmniSTAR_G2;
    rtxSubscription.StartDate = this.ModifiedJuilanDateToDate(features.UsbPortOffset);
    rtxSubscription.EndDate = this.ModifiedJuilanDateToDate(features.BluetoothPortOffset);
    // Only this first entry treats a SerialPortOffset of 0xFFFF as absent and keeps the default
    // exemption; the later entries decode the slices even then.
    if ((int) features.SerialPortOffset != (int) ushort.MaxValue)
      rtxSubscription.Exemption = this.ExemptionStatusToExemptionType((byte) ((uint) features.SerialPortOffset & 3U));
    // An entry counts as changed when no entry of its type is stored or the stored one is not
    // Equal. The timestamp is assigned only after this comparison.
    if (!this.stateData.RTXSubscriptionStatusEntries.ContainsKey(rtxSubscription.Type) || !this.stateData.RTXSubscriptionStatusEntries[rtxSubscription.Type].Equals((IRTCStatusRTXSubscription) rtxSubscription))
    {
      rtxSubscription.Timestamp = (ITimestamp) new Timestamp();
      dictionary.Add(rtxSubscription.Type, (IRTCStatusRTXSubscription) rtxSubscription);
    }
    RTCStatusRTXSubscription rtxSubscription3 = new RTCStatusRTXSubscription();
    rtxSubscription3.Type = RTXSubscriptionType.OmniSTAR_HP;
    rtxSubscription3.StartDate = this.ModifiedJuilanDateToDate(features.NetworkPortOffset);
    rtxSubscription3.EndDate = this.ModifiedJuilanDateToDate(features.SerialPortCount);
    // Bits 2–3 of SerialPortOffset. Example: SerialPortOffset 0x0024 gives 0 for bits 0–1, 1 for
    // bits 2–3 and 2 for bits 4–5.
    rtxSubscription3.Exemption = this.ExemptionStatusToExemptionType((byte) ((int) features.SerialPortOffset >> 2 & 3));
    if (!this.stateData.RTXSubscriptionStatusEntries.ContainsKey(rtxSubscription3.Type) || !this.stateData.RTXSubscriptionStatusEntries[rtxSubscription3.Type].Equals((IRTCStatusRTXSubscription) rtxSubscription3))
    {
      rtxSubscription3.Timestamp = (ITimestamp) new Timestamp();
      dictionary.Add(rtxSubscription3.Type, (IRTCStatusRTXSubscription) rtxSubscription3);
    }
    RTCStatusRTXSubscription rtxSubscription4 = new RTCStatusRTXSubscription();
    rtxSubscription4.Type = RTXSubscriptionType.OmniSTAR_XP;
    rtxSubscription4.StartDate = this.ModifiedJuilanDateToDate(features.UsbPortCount);
    rtxSubscription4.EndDate = this.ModifiedJuilanDateToDate(features.BluetoothPortCount);
    // Bits 4–5 of SerialPortOffset.
    rtxSubscription4.Exemption = this.ExemptionStatusToExemptionType((byte) ((int) features.SerialPortOffset >> 4 & 3));
    if (!this.stateData.RTXSubscriptionStatusEntries.ContainsKey(rtxSubscription4.Type) || !this.stateData.RTXSubscriptionStatusEntries[rtxSubscription4.Type].Equals((IRTCStatusRTXSubscription) rtxSubscription4))
    {
      rtxSubscription4.Timestamp = (ITimestamp) new Timestamp();
      dictionary.Add(rtxSubscription4.Type, (IRTCStatusRTXSubscription) rtxSubscription4);
    }
    RTCStatusRTXSubscription rtxSubscription5 = new RTCStatusRTXSubscription();
    rtxSubscription5.Type = RTXSubscriptionType.OmniSTAR_Inmarsat;
    rtxSubscription5.StartDate = this.ModifiedJuilanDateToDate(features.NetworkPortCount);
    rtxSubscription5.EndDate = this.ModifiedJuilanDateToDate(features.RtkPortCount);
    // Bits 6–7 of SerialPortOffset.
    rtxSubscription5.Exemption = this.ExemptionStatusToExemptionType((byte) ((int) features.SerialPortOffset >> 6 & 3));
    if (!this.stateData.RTXSubscriptionStatusEntries.ContainsKey(rtxSubscription5.Type) || !this.stateData.RTXSubscriptionStatusEntries[rtxSubscription5.Type].Equals((IRTCStatusRTXSubscription) rtxSubscription5))
    {
      rtxSubscription5.Timestamp = (ITimestamp) new Timestamp();
      dictionary.Add(rtxSubscription5.Type, (IRTCStatusRTXSubscription) rtxSubscription5);
    }
    RTCStatusRTXSubscription rtxSubscription6 = new RTCStatusRTXSubscription();
    rtxSubscription6.Type = RTXSubscriptionType.OmniSTAR_Panel;
    rtxSubscription6.StartDate = this.ModifiedJuilanDateToDate(features.PortMaskA);
    rtxSubscription6.EndDate = this.ModifiedJuilanDateToDate(features.PortMaskB);
    // Bits 8–9 of SerialPortOffset.
    rtxSubscription6.Exemption = this.ExemptionStatusToExemptionType((byte) ((int) features.SerialPortOffset >> 8 & 3));
    if (!this.stateData.RTXSubscriptionStatusEntries.ContainsKey(rtxSubscription6.Type) || !this.stateData.RTXSubscriptionStatusEntries[rtxSubscription6.Type].Equals((IRTCStatusRTXSubscription) rtxSubscription6))
    {
      rtxSubscription6.Timestamp = (ITimestamp) new Timestamp();
      dictionary.Add(rtxSubscription6.Type, (IRTCStatusRTXSubscription) rtxSubscription6);
    }
    RTCStatusRTXSubscription rtxSubscription7 = new RTCStatusRTXSubscription();
    rtxSubscription7.Type = RTXSubscriptionType.OmniSTAR_Custom;
    rtxSubscription7.StartDate = this.ModifiedJuilanDateToDate(features.PortMaskC);
    rtxSubscription7.EndDate = this.ModifiedJuilanDateToDate(features.PortMaskD);
    // Bits 10–11 of SerialPortOffset.
    rtxSubscription7.Exemption = this.ExemptionStatusToExemptionType((byte) ((int) features.SerialPortOffset >> 10 & 3));
    if (!this.stateData.RTXSubscriptionStatusEntries.ContainsKey(rtxSubscription7.Type) || !this.stateData.RTXSubscriptionStatusEntries[rtxSubscription7.Type].Equals((IRTCStatusRTXSubscription) rtxSubscription7))
    {
      rtxSubscription7.Timestamp = (ITimestamp) new Timestamp();
      dictionary.Add(rtxSubscription7.Type, (IRTCStatusRTXSubscription) rtxSubscription7);
    }
    // When all six entries match the stored ones, nothing is published.
    if (dictionary.Count <= 0)
      return;
    this.OnMultiSubscriptionStatusChange(dictionary);
  }

  /// <summary>
  /// Maps the 2-bit code Valid to E1, Expired to E2 and NotActivated to E3; any other value gives
  /// None.
  /// </summary>
  private RTXExemptionType ExemptionStatusToExemptionType(byte status)
  {
    RTXExemptionType rtxExemptionType = RTXExemptionType.None;
    switch ((FrameParser2.SummaryFrame.StepCode) status)
    {
      case FrameParser2.SummaryFrame.StepCode.Valid:
        rtxExemptionType = RTXExemptionType.E1;
        break;
      case FrameParser2.SummaryFrame.StepCode.Expired:
        rtxExemptionType = RTXExemptionType.E2;
        break;
      case FrameParser2.SummaryFrame.StepCode.NotActivated:
        rtxExemptionType = RTXExemptionType.E3;
        break;
    }
    return rtxExemptionType;
  }

  private DateTime ModifiedJuilanDateToDate(ushort input)
  {
    // 0xFFFF is replaced by 0 before conversion, so an absent date comes out as whatever
    // GPSDateTime(0) converts to.
    ushort num = input == ushort.MaxValue ? (ushort) 0 : input;
    return new GPSDateTime(num).ToDateTime();
  }

  private void HandleGNSSPositionInformationMessage(ReceivedFrameBase report)
  {
    // Message kinds are chosen by ExpectedId2; others are ignored.
    switch (report.ExpectedId2)
    {
      case ReceiverState.IonosphericData: //6
        this.ProcessIonosphericData((ProbeFrame) report);
        break;
      case ReceiverState.PositionReport: //7
        this.ProcessPositionReport((ExtendedStatusFrame) report);
        break;
    }
  }

  private void ProcessIonosphericData(ProbeFrame report)
  {
  }

  /// <summary>
  /// Uses the same epoch boundary rule as the buffer methods. Unlike ProcessRTKStatus, it does not
  /// wait for Configure, so reports are held even before capabilities exist.
  /// </summary>
  private void ProcessPositionReport(ExtendedStatusFrame report)
  {
    ExtendedStatusFrame previous = this.positionReport;
    if (previous != null)
      this.CalculateAndPublishAugmentation();
    this.positionReport = report;
  }

  private void ProcessSimpleNovatelWeekTime(IPositionSolution position, ExtendedStatusFrame report)
  {
    // The fixed 18 is used only when no week time has been stored yet; otherwise the stored week
    // time's UTC offset is reused.
    ushort utcOffset = (ushort) 18;
    if (this.stateData.WeekTime != null)
      utcOffset = this.stateData.WeekTime.DateTime.UTCOffsetSecs;
    // Revision supplies the week and Counter the time, passed without the factor of 1000 used in
    // the week-time fallback.
    position.WeekTime = new GPSDateTime((ushort) report.Details.Header.Revision, (uint) report.Details.Header.Counter, utcOffset);
  }

  private void ProcessSimpleNovatelHeaderSolutionStatus(IPositionSolution position, ExtendedStatusFrame report)
  {
    // The Reserved header field is read as the solution phase. Phases not listed leave the mode at
    // None, which makes the later report steps return early.
    position.SolutionMode = PositionSolutionModeType.None;
    switch ((ExtendedStatusFrame.FrameHeader.HeaderPhase) report.Details.Header.Reserved)
    {
      case ExtendedStatusFrame.FrameHeader.HeaderPhase.Autonomous:
        // An autonomous phase counts as a position fix only with more than two signal entries.
        if (report.Details.Signals != null && report.Details.Signals.Count > 2)
          position.SolutionMode = PositionSolutionModeType.LatLonAlt;
        break;
      case ExtendedStatusFrame.FrameHeader.HeaderPhase.CodeDifferential:
      case ExtendedStatusFrame.FrameHeader.HeaderPhase.Sbas:
        position.SolutionMode = PositionSolutionModeType.Pseudorange_DiffFilter;
        break;
      case ExtendedStatusFrame.FrameHeader.HeaderPhase.Float:
        position.SolutionMode = PositionSolutionModeType.LatLonAlt;
        break;
      case ExtendedStatusFrame.FrameHeader.HeaderPhase.Fixed:
        position.SolutionMode = PositionSolutionModeType.LatLonAlt;
        break;
    }
  }

  private void ProcessSimpleNovatelHeaderSolutionType(IPositionSolution position, ExtendedStatusFrame report)
  {
    // Runs only after ProcessSimpleNovatelHeaderSolutionStatus has set the mode; code-differential
    // and SBAS phases produce no position, velocity or heading.
    if (position.SolutionMode == PositionSolutionModeType.None || position.SolutionMode == PositionSolutionModeType.Pseudorange_DiffFilter)
      return;
    // Latitude and longitude are fixed-point degrees with 2^40 and 2^39 as divisors, converted to
    // radians afterwards. Example: a raw latitude of 45·2^40 becomes 45 degrees, then 45 ×
    // DegreesToRadians.
    double latitude = report.Details.Position.Latitude / Math.Pow(2.0, 40.0) * GNSSAlgorithms.DegreesToRadians;
    double longitude = report.Details.Position.Longitude / Math.Pow(2.0, 39.0) * GNSSAlgorithms.DegreesToRadians;
    // Height is divided by 2^12; a raw 8192 becomes 2.0.
    double height = (double) report.Details.Position.Altitude / Math.Pow(2.0, 12.0);
    position.Position = new Position3D(latitude, longitude, height, true);
    // Velocity components are divided by 2^21. Example: raw vX = 3·2^21 and vY = 4·2^21 give 3 and
    // 4, so the horizontal speed below is 5.
    double vX = (double) report.Details.Position.VelocityX / Math.Pow(2.0, 21.0);
    double vY = (double) report.Details.Position.VelocityY / Math.Pow(2.0, 21.0);
    double vZ = (double) report.Details.Position.VelocityZ / Math.Pow(2.0, 21.0);
    position.Velocity2D = new Axis2D(Math.Sqrt(vY * vY + vX * vX), vZ);
    position.Velocity3D = new Axis3D(vX, vY, vZ);
    // CalculateHeading works from the 3-D velocity and the heading kept from the previous
    // solution, which is then replaced.
    position.Heading = GNSSAlgorithms.CalculateHeading(position.Velocity3D, this.lastHeading);
    this.lastHeading = position.Heading;
  }

  private void ProcessSimpleNovatelDOPInfo(IPositionSolution position, ExtendedStatusFrame report)
  {
    if (position.SolutionMode == PositionSolutionModeType.None || position.SolutionMode == PositionSolutionModeType.Pseudorange_DiffFilter)
      return;
    position.DOPInfo = new DOPInfo();
    // DOP values arrive in sixteenths. The absolute value is taken, so negative raw values report
    // as positive.
    position.DOPInfo.HDOP = Math.Abs((double) report.Details.Position.Hdop / 16.0);
    position.DOPInfo.TDOP = Math.Abs((double) report.Details.Position.Tdop / 16.0);
    position.DOPInfo.VDOP = Math.Abs((double) report.Details.Position.Vdop / 16.0);
    // PDOP is combined from VDOP and HDOP only. Example: raw Hdop 48 and Vdop 64 give 3 and 4, so
    // PDOP is 5.
    position.DOPInfo.PDOP = Math.Sqrt(Math.Pow((double) report.Details.Position.Vdop / 16.0, 2.0) + Math.Pow((double) report.Details.Position.Hdop / 16.0, 2.0));
  }

  private void ProcessSimpleNovatelSatellites(IPositionSolution position, ExtendedStatusFrame report)
  {
    if (position.SolutionMode == PositionSolutionModeType.None || position.SolutionMode == PositionSolutionModeType.Pseudorange_DiffFilter || report.Details.Signals == null)
      return;
    List<SVID> svidList = new List<SVID>();
    foreach (ExtendedStatusFrame.SignalEntry entry in report.Details.Signals)
    {
      // Bit 0x02 of each entry's first Payload byte marks a used satellite, so every entry needs
      // at least one Payload byte. The SVID is built from Kind and a system converted from Level.
      if (((int) entry.Payload[0] & 2) == 2)
        svidList.Add(new SVID(entry.Kind, SatelliteIdConverter.FromSystemCodeB((SatelliteIdConverter.SystemCodeB) entry.Level)));
    }
    position.Satellites = svidList.ToArray();
  }

  private void ProcessSimpleNovatelAugmentation(IPositionSolution position, ExtendedStatusFrame report)
  {
    if (position.SolutionMode == PositionSolutionModeType.None || position.SolutionMode == PositionSolutionModeType.Pseudorange_DiffFilter)
      return;
    // The Quality header field is read as a frequency band. Only the RTK, VRS and service modes
    // consult it.
    ExtendedStatusFrame.FrameHeader.ChannelBand band = (ExtendedStatusFrame.FrameHeader.ChannelBand) report.Details.Header.Quality;
    // Mode codes not listed fall to the default case, which reports an uncorrected solution.
    switch ((ExtendedStatusFrame.FrameHeader.ModeCode) report.Details.Header.Mode)
    {
      case ExtendedStatusFrame.FrameHeader.ModeCode.NoFix:
      case ExtendedStatusFrame.FrameHeader.ModeCode.Autonomous:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.Uncorrected, Augmentation.EngineType.None, Augmentation.SourceType.None, Augmentation.OccupationType.None, Augmentation.FrequencyType.None, Augmentation.NetworkType.None, Augmentation.RTXType.None);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.Dgps:
      case ExtendedStatusFrame.FrameHeader.ModeCode.DgpsHeld:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.None, Augmentation.SourceType.Radio, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.Unknown, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.SbasWaas:
      case ExtendedStatusFrame.FrameHeader.ModeCode.SbasEgnos:
      case ExtendedStatusFrame.FrameHeader.ModeCode.SbasMsas:
      case ExtendedStatusFrame.FrameHeader.ModeCode.SbasGagan:
      case ExtendedStatusFrame.FrameHeader.ModeCode.SbasSdcm:
      case ExtendedStatusFrame.FrameHeader.ModeCode.SbasBds:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.SBAS, Augmentation.SourceType.SBAS, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.Unknown, Augmentation.NetworkType.Global, Augmentation.RTXType.None);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.RtkFloat:
        this.ApplyReportRtkAugmentation(position, band, Augmentation.SolutionType.CarrierFloat);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.RtkFixed:
        this.ApplyReportRtkAugmentation(position, band, Augmentation.SolutionType.CarrierFixed);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.VrsFloat:
        this.ApplyReportVrsAugmentation(position, band, Augmentation.SolutionType.CarrierFloat);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.VrsFixed:
        this.ApplyReportVrsAugmentation(position, band, Augmentation.SolutionType.CarrierFixed);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.OmniStar:
        this.ApplyReportServiceAugmentation(position, band);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.RtxCenterPoint:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFixed, Augmentation.EngineType.RTX, Augmentation.SourceType.Satellite, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.Global, Augmentation.RTXType.CenterPoint);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.RtxFieldPoint:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFloat, Augmentation.EngineType.RTX, Augmentation.SourceType.Satellite, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.Global, Augmentation.RTXType.FieldPoint);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.RtxConverging:
      case ExtendedStatusFrame.FrameHeader.ModeCode.RtxConvergingHeld:
        // A converging mode is logged and reported as uncorrected.
        Log.Instance<ReceivedDataFactory>(this).Debug((object) ResourceText.GetString(17827));
        position.Augmentation = new Augmentation(Augmentation.SolutionType.Uncorrected, Augmentation.EngineType.None, Augmentation.SourceType.None, Augmentation.OccupationType.None, Augmentation.FrequencyType.None, Augmentation.NetworkType.None, Augmentation.RTXType.None);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.RtxViewPoint:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.RTX, Augmentation.SourceType.Satellite, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.L1, Augmentation.NetworkType.Global, Augmentation.RTXType.ViewPoint);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.RtxPending:
        // A pending mode is logged with its own message and also reported as uncorrected.
        Log.Instance<ReceivedDataFactory>(this).Debug((object) ResourceText.GetString(17849));
        position.Augmentation = new Augmentation(Augmentation.SolutionType.Uncorrected, Augmentation.EngineType.None, Augmentation.SourceType.None, Augmentation.OccupationType.None, Augmentation.FrequencyType.None, Augmentation.NetworkType.None, Augmentation.RTXType.None);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.RtxRangePoint:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFloat, Augmentation.EngineType.RTX, Augmentation.SourceType.Satellite, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.L1, Augmentation.NetworkType.Global, Augmentation.RTXType.RangePoint);
        break;
      case ExtendedStatusFrame.FrameHeader.ModeCode.RtxFill:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFloat, Augmentation.EngineType.RTX, Augmentation.SourceType.Satellite, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.Global, Augmentation.RTXType.xFill);
        break;
      default:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.Uncorrected, Augmentation.EngineType.None, Augmentation.SourceType.None, Augmentation.OccupationType.None, Augmentation.FrequencyType.None, Augmentation.NetworkType.None, Augmentation.RTXType.None);
        break;
    }
    // Cached for ProcessCorrectionsAgeStatus, as in the frame-based path.
    this.solutionType = position.Augmentation.Solution;
  }

  /// <summary>
  /// The L1 and L2 bands map to single frequencies; every other band, including combined ones, maps
  /// to MultiFrequency. Occupation is NotApplicable here, whereas the header path distinguishes
  /// Static and Kinematic.
  /// </summary>
  private void ApplyReportRtkAugmentation(IPositionSolution position, ExtendedStatusFrame.FrameHeader.ChannelBand band, Augmentation.SolutionType solution)
  {
    if (band == ExtendedStatusFrame.FrameHeader.ChannelBand.L1)
      position.Augmentation = new Augmentation(solution, Augmentation.EngineType.RTK, Augmentation.SourceType.Radio, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.L1, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
    else if (band == ExtendedStatusFrame.FrameHeader.ChannelBand.L2)
      position.Augmentation = new Augmentation(solution, Augmentation.EngineType.RTK, Augmentation.SourceType.Radio, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.L2, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
    else
      position.Augmentation = new Augmentation(solution, Augmentation.EngineType.RTK, Augmentation.SourceType.Radio, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
  }

  /// <summary>
  /// Same band mapping as ApplyReportRtkAugmentation, with VRS as the engine.
  /// </summary>
  private void ApplyReportVrsAugmentation(IPositionSolution position, ExtendedStatusFrame.FrameHeader.ChannelBand band, Augmentation.SolutionType solution)
  {
    if (band == ExtendedStatusFrame.FrameHeader.ChannelBand.L1)
      position.Augmentation = new Augmentation(solution, Augmentation.EngineType.VRS, Augmentation.SourceType.Radio, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.L1, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
    else if (band == ExtendedStatusFrame.FrameHeader.ChannelBand.L2)
      position.Augmentation = new Augmentation(solution, Augmentation.EngineType.VRS, Augmentation.SourceType.Radio, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.L2, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
    else
      position.Augmentation = new Augmentation(solution, Augmentation.EngineType.VRS, Augmentation.SourceType.Radio, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.SingleBase, Augmentation.RTXType.None);
  }

  /// <summary>
  /// Unknown and Other bands give a code-corrected L1 result, the listed single and dual bands give
  /// carrier-fixed, and L1L2Partial gives carrier-float. Bands not listed leave Augmentation unset.
  /// </summary>
  private void ApplyReportServiceAugmentation(IPositionSolution position, ExtendedStatusFrame.FrameHeader.ChannelBand band)
  {
    switch (band)
    {
      case ExtendedStatusFrame.FrameHeader.ChannelBand.Unknown:
      case ExtendedStatusFrame.FrameHeader.ChannelBand.Other:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.OmniSTAR, Augmentation.SourceType.LBand, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.L1, Augmentation.NetworkType.Global, Augmentation.RTXType.None);
        break;
      case ExtendedStatusFrame.FrameHeader.ChannelBand.L1:
      case ExtendedStatusFrame.FrameHeader.ChannelBand.L1L2:
      case ExtendedStatusFrame.FrameHeader.ChannelBand.L2:
      case ExtendedStatusFrame.FrameHeader.ChannelBand.L1L5:
      case ExtendedStatusFrame.FrameHeader.ChannelBand.L2L5:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFixed, Augmentation.EngineType.OmniSTAR, Augmentation.SourceType.LBand, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.Global, Augmentation.RTXType.None);
        break;
      case ExtendedStatusFrame.FrameHeader.ChannelBand.L1L2Partial:
        position.Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFloat, Augmentation.EngineType.OmniSTAR, Augmentation.SourceType.LBand, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.MultiFrequency, Augmentation.NetworkType.Global, Augmentation.RTXType.None);
        break;
    }
  }

  private void ProcessNOVATELQAQCInfo(IPositionSolution position, ExtendedStatusFrame report)
  {
    if (position.SolutionMode == PositionSolutionModeType.None || position.SolutionMode == PositionSolutionModeType.Pseudorange_DiffFilter)
      return;
    // Sigmas are divided by 2^11; a raw 2048 becomes 1.0.
    position.QAQCInfo = new Axis3D((double) report.Details.Position.SigmaX / Math.Pow(2.0, 11.0), (double) report.Details.Position.SigmaY / Math.Pow(2.0, 11.0), (double) report.Details.Position.SigmaZ / Math.Pow(2.0, 11.0));
  }

  /// <summary>
  /// Builds tracking state and SBAS candidates from the entry list. It carries no angles or SNR, so
  /// those are zero, and the band flags come only from bits of the Third byte.
  /// </summary>
  private void ProcessEntryListSatellites(ref ITrackingState state, ref IRTCStatusSBAS sbasStatus)
  {
    if (this.entryListFrame == null)
      return;
    SVBandDetails svBandDetails = (SVBandDetails) null;
    List<SatelliteDetails> satelliteDetailsList = new List<SatelliteDetails>();
    // A new state replaces anything an earlier source produced, even when the list is empty.
    state = (ITrackingState) new TrackingState();
    foreach (EntryListFrame.ValueQuad entry in this.entryListFrame.Records)
    {
      try
      {
        // The SVID pairs First with the system converted from Second; a conversion failure lands
        // in the catch below.
        SatelliteDetails satellite = new SatelliteDetails(new SVID(entry.First, SatelliteIdConverter.FromSystemCodeA((SatelliteIdConverter.SystemCodeA) entry.Second)));
        satellite.Elevation = 0.0;
        satellite.Azimuth = 0.0;
        // Bit 0x40 of Third marks the satellite as used in the solution.
        bool _used = ((int) entry.Third & 64) == 64;
        satellite.IsUsed = _used;
        // For each system, the first two bands are always set as tracking, with bits 0x10 and 0x20
        // marking tracking at the base. The third band tracks only when bit 0x08 is set. Systems
        // not listed get no bands.
        switch (satellite.ID.System)
        {
          case GNSSType.GPS:
          case GNSSType.SBAS:
          case GNSSType.QZSS:
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            svBandDetails.IsTracking = true;
            if (((int) entry.Third & 16) == 16)
              svBandDetails.IsTrackingAtBase = true;
            satellite.SetBand(SVBandType.L1, svBandDetails);
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            svBandDetails.IsTracking = true;
            if (((int) entry.Third & 32) == 32)
              svBandDetails.IsTrackingAtBase = true;
            satellite.SetBand(SVBandType.L2, svBandDetails);
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            // The third band is added even when bit 0x08 is clear, only with IsTracking left
            // unset.
            if (((int) entry.Third & 8) == 8)
              svBandDetails.IsTracking = true;
            satellite.SetBand(SVBandType.L5, svBandDetails);
            break;
          case GNSSType.GLONASS:
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            svBandDetails.IsTracking = true;
            if (((int) entry.Third & 16) == 16)
              svBandDetails.IsTrackingAtBase = true;
            satellite.SetBand(SVBandType.G1, svBandDetails);
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            svBandDetails.IsTracking = true;
            if (((int) entry.Third & 32) == 32)
              svBandDetails.IsTrackingAtBase = true;
            satellite.SetBand(SVBandType.G2, svBandDetails);
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            if (((int) entry.Third & 8) == 8)
              svBandDetails.IsTracking = true;
            satellite.SetBand(SVBandType.G3, svBandDetails);
            break;
          case GNSSType.Galileo:
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            svBandDetails.IsTracking = true;
            if (((int) entry.Third & 16) == 16)
              svBandDetails.IsTrackingAtBase = true;
            satellite.SetBand(SVBandType.E1, svBandDetails);
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            svBandDetails.IsTracking = true;
            if (((int) entry.Third & 32) == 32)
              svBandDetails.IsTrackingAtBase = true;
            satellite.SetBand(SVBandType.E6, svBandDetails);
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            if (((int) entry.Third & 8) == 8)
              svBandDetails.IsTracking = true;
            satellite.SetBand(SVBandType.E5A, svBandDetails);
            break;
          case GNSSType.BeiDou:
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            svBandDetails.IsTracking = true;
            if (((int) entry.Third & 16) == 16)
              svBandDetails.IsTrackingAtBase = true;
            satellite.SetBand(SVBandType.B1, svBandDetails);
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            svBandDetails.IsTracking = true;
            if (((int) entry.Third & 32) == 32)
              svBandDetails.IsTrackingAtBase = true;
            satellite.SetBand(SVBandType.B3, svBandDetails);
            svBandDetails = new SVBandDetails();
            svBandDetails.SNR = 0.0;
            if (((int) entry.Third & 8) == 8)
              svBandDetails.IsTracking = true;
            satellite.SetBand(SVBandType.B2, svBandDetails);
            break;
        }
        // Satellites of systems without a band case are still stored in the state.
        state.SetDetails(satellite);
        // SBAS candidates are SBAS-range IDs outside QZSS, or QZSS ones whose Fourth byte has bit
        // 0x04 set.
        if (SVID.IsSBASID(satellite.ID) && (satellite.ID.System != GNSSType.QZSS || satellite.ID.System == GNSSType.QZSS && ((int) entry.Fourth & 4) == 4))
          satelliteDetailsList.Add(satellite);
      }
      catch (Exception ex)
      {
        // A failing entry is logged and skipped, so it is in neither the state nor the SBAS list,
        // and the loop continues.
        Log.Instance<ReceivedDataFactory>(this).Error((object) ex.Message, ex);
      }
    }
    // All SNRs are 0 in this path, and OrderByDescending is a stable sort, so candidates keep
    // their list order.
    sbasStatus = (IRTCStatusSBAS) new RTCStatusSBAS(satelliteDetailsList.OrderByDescending<SatelliteDetails, double>((Func<SatelliteDetails, double>) (_item => _item.Bands[SVBandType.L1].SNR)).ToArray());
  }

  /// <summary>
  /// Like the entry-list method, but records also carry elevation, azimuth and per-band SNR, and a
  /// band is added only when its SNR is non-zero.
  /// </summary>
  private void ProcessRecordListSatellites(ref ITrackingState state, ref IRTCStatusSBAS sbasStatus)
  {
    if (this.recordListFrame == null)
      return;
    SVBandDetails svBandDetails = (SVBandDetails) null;
    List<SatelliteDetails> satelliteDetailsList = new List<SatelliteDetails>();
    state = (ITrackingState) new TrackingState();
    foreach (RecordListFrame.RecordEntry entry in this.recordListFrame.Entries)
    {
      try
      {
        SatelliteDetails satellite = new SatelliteDetails(new SVID(entry.First, SatelliteIdConverter.FromSystemCodeA((SatelliteIdConverter.SystemCodeA) entry.Second)));
        // Signed and Word hold whole degrees and are converted to radians.
        satellite.Elevation = (double) entry.Signed * GNSSAlgorithms.DegreesToRadians;
        satellite.Azimuth = (double) entry.Word * GNSSAlgorithms.DegreesToRadians;
        bool _used = ((int) entry.Third & 64) == 64;
        satellite.IsUsed = _used;
        switch (satellite.ID.System)
        {
          case GNSSType.GPS:
          case GNSSType.SBAS:
          case GNSSType.QZSS:
            // A raw SNR of 0 means the band is absent. Values are in quarter steps, so 180 becomes
            // 45.0.
            if ((int) entry.Fifth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Fifth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) entry.Third & 16) == 16)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.L1, svBandDetails);
            }
            if ((int) entry.Sixth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Sixth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) entry.Third & 32) == 32)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.L2, svBandDetails);
            }
            // The third band never gets a base-tracking flag.
            if ((int) entry.Seventh != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Seventh / 4.0;
              svBandDetails.IsTracking = true;
              satellite.SetBand(SVBandType.L5, svBandDetails);
            }
            break;
          case GNSSType.GLONASS:
            if ((int) entry.Fifth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Fifth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) entry.Third & 16) == 16)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.G1, svBandDetails);
            }
            if ((int) entry.Sixth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Sixth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) entry.Third & 32) == 32)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.G2, svBandDetails);
            }
            if ((int) entry.Seventh != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Seventh / 4.0;
              svBandDetails.IsTracking = true;
              satellite.SetBand(SVBandType.G3, svBandDetails);
            }
            break;
          case GNSSType.Galileo:
            if ((int) entry.Fifth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Fifth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) entry.Third & 16) == 16)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.E1, svBandDetails);
            }
            if ((int) entry.Sixth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Sixth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) entry.Third & 32) == 32)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.E6, svBandDetails);
            }
            if ((int) entry.Seventh != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Seventh / 4.0;
              svBandDetails.IsTracking = true;
              satellite.SetBand(SVBandType.E5A, svBandDetails);
            }
            break;
          case GNSSType.BeiDou:
            if ((int) entry.Fifth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Fifth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) entry.Third & 16) == 16)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.B1, svBandDetails);
            }
            if ((int) entry.Sixth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Sixth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) entry.Third & 32) == 32)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.B3, svBandDetails);
            }
            if ((int) entry.Seventh != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) entry.Seventh / 4.0;
              svBandDetails.IsTracking = true;
              satellite.SetBand(SVBandType.B2, svBandDetails);
            }
            break;
        }
        // Stored in the state even when no band was added.
        state.SetDetails(satellite);
        // Same SBAS candidate rule as in the entry-list method.
        if (SVID.IsSBASID(satellite.ID) && (satellite.ID.System != GNSSType.QZSS || satellite.ID.System == GNSSType.QZSS && ((int) entry.Fourth & 4) == 4))
          satelliteDetailsList.Add(satellite);
      }
      catch (Exception ex)
      {
        // A failing record is logged and skipped, and the loop goes on.
        Log.Instance<ReceivedDataFactory>(this).Error((object) ex.Message, ex);
      }
    }
    // Sorted by L1 SNR, strongest first. A satellite tracked without an L1 band sorts as SNR 0.
    sbasStatus = (IRTCStatusSBAS) new RTCStatusSBAS(satelliteDetailsList.OrderByDescending<SatelliteDetails, double>((Func<SatelliteDetails, double>) (_item => _item.Bands != null && _item.Bands.ContainsKey(SVBandType.L1) ? _item.Bands[SVBandType.L1].SNR : 0.0)).ToArray());
  }

  /// <summary>
  /// All pages of the batch feed one shared state and one candidate list, so the resulting state
  /// covers every page.
  /// </summary>
  private void ProcessSbasBatchSatellites(ref ITrackingState state, ref IRTCStatusSBAS sbasStatus)
  {
    if (this.sbasBatch == null)
      return;
    List<SatelliteDetails> satelliteDetailsList = new List<SatelliteDetails>();
    state = (ITrackingState) new TrackingState();
    // Pages are processed in arrival order.
    foreach (ItemBlockFrame message in this.sbasBatch.Messages)
      this.ProcessItemBlockSatellites(state, message, satelliteDetailsList);
    // Candidates from every page are ranked together, so the order crosses page boundaries.
    sbasStatus = (IRTCStatusSBAS) new RTCStatusSBAS(satelliteDetailsList.OrderByDescending<SatelliteDetails, double>((Func<SatelliteDetails, double>) (_item => _item.Bands != null && _item.Bands.ContainsKey(SVBandType.L1) ? _item.Bands[SVBandType.L1].SNR : 0.0)).ToArray());
  }

  /// <summary>
  /// Same per-satellite decoding as the record list, except for the Galileo third band. It adds
  /// into the state and list passed in rather than creating its own.
  /// </summary>
  private void ProcessItemBlockSatellites(ITrackingState state, ItemBlockFrame _data, List<SatelliteDetails> satelliteDetails)
  {
    // A null argument makes the page contribute nothing.
    if (state == null || _data == null || satelliteDetails == null)
      return;
    SVBandDetails svBandDetails = (SVBandDetails) null;
    foreach (ItemBlockFrame.ItemEntry item in _data.Block.Items)
    {
      try
      {
        SatelliteDetails satellite = new SatelliteDetails(new SVID(item.First, SatelliteIdConverter.FromSystemCodeA((SatelliteIdConverter.SystemCodeA) item.Second)));
        satellite.Elevation = (double) item.Signed * GNSSAlgorithms.DegreesToRadians;
        satellite.Azimuth = (double) item.Word * GNSSAlgorithms.DegreesToRadians;
        bool _used = ((int) item.Third & 64) == 64;
        satellite.IsUsed = _used;
        switch (satellite.ID.System)
        {
          case GNSSType.GPS:
          case GNSSType.SBAS:
          case GNSSType.QZSS:
            if ((int) item.Fifth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Fifth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) item.Third & 16) == 16)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.L1, svBandDetails);
            }
            if ((int) item.Sixth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Sixth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) item.Third & 32) == 32)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.L2, svBandDetails);
            }
            if ((int) item.Seventh != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Seventh / 4.0;
              svBandDetails.IsTracking = true;
              satellite.SetBand(SVBandType.L5, svBandDetails);
            }
            break;
          case GNSSType.GLONASS:
            if ((int) item.Fifth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Fifth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) item.Third & 16) == 16)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.G1, svBandDetails);
            }
            if ((int) item.Sixth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Sixth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) item.Third & 32) == 32)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.G2, svBandDetails);
            }
            if ((int) item.Seventh != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Seventh / 4.0;
              svBandDetails.IsTracking = true;
              satellite.SetBand(SVBandType.G3, svBandDetails);
            }
            break;
          case GNSSType.Galileo:
            if ((int) item.Fifth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Fifth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) item.Third & 16) == 16)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.E1, svBandDetails);
            }
            if ((int) item.Sixth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Sixth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) item.Third & 32) == 32)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.E6, svBandDetails);
            }
            if ((int) item.Seventh != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Seventh / 4.0;
              svBandDetails.IsTracking = true;
              // Bit 0x02 of Fourth places the Galileo third-band SNR on E5A, and otherwise bit
              // 0x04 places it on E5B. With neither bit set, the measured band is dropped.
              if (((int) item.Fourth & 2) == 2)
                satellite.SetBand(SVBandType.E5A, svBandDetails);
              else if (((int) item.Fourth & 4) == 4)
                satellite.SetBand(SVBandType.E5B, svBandDetails);
            }
            break;
          case GNSSType.BeiDou:
            if ((int) item.Fifth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Fifth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) item.Third & 16) == 16)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.B1, svBandDetails);
            }
            if ((int) item.Sixth != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Sixth / 4.0;
              svBandDetails.IsTracking = true;
              if (((int) item.Third & 32) == 32)
                svBandDetails.IsTrackingAtBase = true;
              satellite.SetBand(SVBandType.B3, svBandDetails);
            }
            if ((int) item.Seventh != 0)
            {
              svBandDetails = new SVBandDetails();
              svBandDetails.SNR = (double) item.Seventh / 4.0;
              svBandDetails.IsTracking = true;
              satellite.SetBand(SVBandType.B2, svBandDetails);
            }
            break;
        }
        state.SetDetails(satellite);
        // Same SBAS candidate rule as in the other list methods.
        if (SVID.IsSBASID(satellite.ID) && (satellite.ID.System != GNSSType.QZSS || satellite.ID.System == GNSSType.QZSS && ((int) item.Fourth & 4) == 4))
          satelliteDetails.Add(satellite);
      }
      catch (Exception ex)
      {
        // A failing item is logged and skipped without affecting the rest of the page.
        Log.Instance<ReceivedDataFactory>(this).Error((object) ex.Message, ex);
      }
    }
  }

  private void HandleReceiverConfigurationMessage(RecordMessage report)
  {
    // Record kinds other than Basic and Extended are ignored.
    switch (report.Record.Kind)
    {
      case RecordMessage.RecordKind.Basic: //1
        this.ProcessOmniSTARServiceStatus((RecordMessage.BasicRecord) report.Record);
        break;
      case RecordMessage.RecordKind.Extended: //5
        this.ProcessOmniSTARServiceInformation((RecordMessage.ExtendedRecord) report.Record);
        break;
    }
  }

  /// <summary>
  /// Remembers the active OmniSTAR service for the next service-information record. Unlisted codes
  /// mean Off.
  /// </summary>
  private void ProcessOmniSTARServiceStatus(RecordMessage.BasicRecord report)
  {
    this.omniStarService = OmniSTARServiceType.Off;
    // The record's Level field is read as the option code.
    switch ((RecordMessage.BasicRecord.BasicOption) report.Level)
    {
      case RecordMessage.BasicRecord.BasicOption.Vbs: //2
        this.omniStarService = OmniSTARServiceType.VBS;
        break;
      case RecordMessage.BasicRecord.BasicOption.G2: //3
        this.omniStarService = OmniSTARServiceType.G2;
        break;
      case RecordMessage.BasicRecord.BasicOption.Hp: //4
        this.omniStarService = OmniSTARServiceType.HP;
        break;
      case RecordMessage.BasicRecord.BasicOption.Xp: //5
        this.omniStarService = OmniSTARServiceType.XP;
        break;
      case RecordMessage.BasicRecord.BasicOption.L1: //8
        this.omniStarService = OmniSTARServiceType.L1;
        break;
      case RecordMessage.BasicRecord.BasicOption.G4: //9
        this.omniStarService = OmniSTARServiceType.G4;
        break;
      case RecordMessage.BasicRecord.BasicOption.HpG2: //10
        this.omniStarService = OmniSTARServiceType.HPG2;
        break;
      case RecordMessage.BasicRecord.BasicOption.HpXp: //11
        this.omniStarService = OmniSTARServiceType.HPXP;
        break;
    }
  }

  /// <summary>
  /// The status starts as None with an unknown satellite, and unmatched codes keep those
  /// defaults. SNR arrives in quarter steps, so a raw 40 is 10.0.
  /// </summary>
  private void ProcessOmniSTARServiceInformation(RecordMessage.ExtendedRecord report)
  {
    RTCStatusOmniSTAR _data = new RTCStatusOmniSTAR();
    // Uses the service set by the last Basic record; before any Basic record it is the field's
    // default value.
    _data.Service = this.omniStarService;
    _data.Status = OmniSTARStatusType.None;
    _data.SVID = OmniSTARSatelliteType.Unknown;
    switch ((RecordMessage.ExtendedRecord.ExtendedCode) report.Mode)
    {
      case RecordMessage.ExtendedRecord.ExtendedCode.AmSat:
        _data.SVID = OmniSTARSatelliteType.AMSAT;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.EaSat:
        _data.SVID = OmniSTARSatelliteType.EASAT;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.ApSat:
        _data.SVID = OmniSTARSatelliteType.APSAT;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.AfSat:
        _data.SVID = OmniSTARSatelliteType.AFSAT;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.MsvE:
        _data.SVID = OmniSTARSatelliteType.MSVE;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.MsvC:
        _data.SVID = OmniSTARSatelliteType.MSVC;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.MsvW:
        _data.SVID = OmniSTARSatelliteType.MSVW;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.AorE:
        _data.SVID = OmniSTARSatelliteType.AORE;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.AorW:
        _data.SVID = OmniSTARSatelliteType.AORW;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.Ior:
        _data.SVID = OmniSTARSatelliteType.IOR;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.Por:
        _data.SVID = OmniSTARSatelliteType.POR;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.OcSat:
        _data.SVID = OmniSTARSatelliteType.OCSAT;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.EaSat2:
        _data.SVID = OmniSTARSatelliteType.EASAT2;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.ApSat2:
        _data.SVID = OmniSTARSatelliteType.APSAT2;
        break;
      case RecordMessage.ExtendedRecord.ExtendedCode.AmSat2:
        _data.SVID = OmniSTARSatelliteType.AMSAT2;
        break;
    }
    // Level is read as the tracking state. Six intermediate states collapse into Tracking, and
    // only Locked counts as Acquired.
    switch ((RecordMessage.ExtendedRecord.ExtendedState) report.Level)
    {
      case RecordMessage.ExtendedRecord.ExtendedState.Searching:
        _data.Status = OmniSTARStatusType.Searching;
        break;
      case RecordMessage.ExtendedRecord.ExtendedState.Acquiring:
      case RecordMessage.ExtendedRecord.ExtendedState.Tracking:
      case RecordMessage.ExtendedRecord.ExtendedState.Converging:
      case RecordMessage.ExtendedRecord.ExtendedState.Synchronizing:
      case RecordMessage.ExtendedRecord.ExtendedState.Decoding:
      case RecordMessage.ExtendedRecord.ExtendedState.Degraded:
        _data.Status = OmniSTARStatusType.Tracking;
        break;
      case RecordMessage.ExtendedRecord.ExtendedState.Locked:
        _data.Status = OmniSTARStatusType.Acquired;
        break;
    }
    // Frequency, data rate and error rate are copied unscaled; only SNR is divided.
    _data.FrequencyHz = report.Value;
    _data.SNR = (double) report.Phase / 4.0;
    _data.DataRate = report.Count;
    _data.ErrorRate = (int) report.Flags;
    // PublishStatusOmniSTAR drops the status when it equals the stored one.
    this.PublishStatusOmniSTAR(_data);
  }

  /// <summary>
  /// The only publish helper that logs a summary of the value before raising the event.
  /// </summary>
  private void PublishHardwareStatus(IHardwareStatus _status)
  {
    // With no subscriber, the status is neither compared nor stored, so the shared state stays at
    // its previous value.
    if (this.HardwareStatusReceived == null)
      return;
    // An equal status is dropped before storing, so repeated identical reports raise the event
    // once.
    if (this.stateData.HardwareStatus != null && this.stateData.HardwareStatus.Equals(_status))
      return;
    this.stateData.HardwareStatus = _status;
    // Before Configure the status is stored but not logged or raised. A later equal status is then
    // dropped by the check above, so that value is never raised.
    if (this.receiverCapabilities == null)
      return;
    // Boolean fields are rendered through two resource strings chosen by the flag; the format
    // string is also a resource.
    Log.Instance<ReceivedDataFactory>(this).DebugFormat(ResourceText.GetString(17785), _status.ExternalAntenna ? (object) ResourceText.GetString(18061) : (object) ResourceText.GetString(18064), (object) _status.PowerPercent, (object) _status.BatteryLowPercent, (object) _status.BatteryDeadPercent, _status.IsCharging ? (object) ResourceText.GetString(18061) : (object) ResourceText.GetString(18064), _status.HighAccuracyEnabled ? (object) ResourceText.GetString(18061) : (object) ResourceText.GetString(18064));
    ProtectedEventHandlerExtensions.Publish<IHardwareStatus, IHardwareStatus>(this.HardwareStatusReceived, _status);
  }

  /// <summary>
  /// No equality check, so every epoch with a week time stores it and raises the event once
  /// configured.
  /// </summary>
  private void PublishWeekTime(IWeekTime _timestamp)
  {
    this.stateData.WeekTime = _timestamp;
    if (this.receiverCapabilities == null)
      return;
    ProtectedEventHandlerExtensions.Publish<IWeekTime, IWeekTime>(this.WeekTimeReceived, _timestamp);
  }

  /// <summary>
  /// No equality check; the event carries the value just stored in the shared state.
  /// </summary>
  private void PublishTrackingState(ITrackingState _state)
  {
    this.stateData.TrackingState = _state;
    if (this.receiverCapabilities == null)
      return;
    ProtectedEventHandlerExtensions.Publish<ITrackingState, ITrackingState>(this.TrackingStateReceived, this.stateData.TrackingState);
  }

  /// <summary>
  /// Stores the solution and logs its week time, or logs a separate message when WeekTime is null,
  /// before checking capabilities.
  /// </summary>
  private void PublishPositionSolution(IPositionSolution _position)
  {
    this.stateData.PositionSolution = _position;
    if (_position.WeekTime == null)
      Log.Instance<ReceivedDataFactory>(this).Debug((object) ResourceText.GetString(18057));
    else
      Log.Instance<ReceivedDataFactory>(this).DebugFormat(ResourceText.GetString(18087), (object) _position.WeekTime.Week, (object) _position.WeekTime.TimeOfWeekMS, (object) _position.WeekTime.TimeMS);
    if (this.receiverCapabilities == null)
      return;
    ProtectedEventHandlerExtensions.Publish<IPositionSolution, IPositionSolution>(this.PositionSolutionReceived, this.stateData.PositionSolution);
  }

  private void PublishRTCStatus(IRTCStatus _status)
  {
    // The comparison runs before the timestamp is set, so the new timestamp does not count toward
    // the change test.
    if (object.Equals((object) _status, (object) this.stateData.RTCStatus))
      return;
    // Only a changed status gets a timestamp and replaces the stored one.
    _status.Timestamp = (ITimestamp) new Timestamp();
    this.stateData.RTCStatus = _status;
    if (this.receiverCapabilities == null)
      return;
    ProtectedEventHandlerExtensions.Publish<IRTCStatus, IRTCStatus>(this.RTCStatusReceived, this.stateData.RTCStatus);
  }

  private void PublishStatusOmniSTAR(IRTCStatusOmniSTAR _status)
  {
    // Same compare, timestamp and store order as PublishRTCStatus.
    if (object.Equals((object) _status, (object) this.stateData.OmniSTARStatus))
      return;
    _status.Timestamp = (ITimestamp) new Timestamp();
    this.stateData.OmniSTARStatus = _status;
    if (this.receiverCapabilities == null)
      return;
    ProtectedEventHandlerExtensions.Publish<IRTCStatusOmniSTAR, IRTCStatusOmniSTAR>(this.OmniStarStatusReceived, this.stateData.OmniSTARStatus);
  }

  private void PublishStatusSBAS(IRTCStatusSBAS _status)
  {
    // Same compare, timestamp and store order as PublishRTCStatus.
    if (object.Equals((object) _status, (object) this.stateData.SBASStatus))
      return;
    _status.Timestamp = (ITimestamp) new Timestamp();
    this.stateData.SBASStatus = _status;
    if (this.receiverCapabilities == null)
      return;
    ProtectedEventHandlerExtensions.Publish<IRTCStatusSBAS, IRTCStatusSBAS>(this.SBASStatusReceived, this.stateData.SBASStatus);
  }

  private void ProcessITRFEpoch(IRTCStatusITRFEpoch _status)
  {
    // With no subscriber, the epoch status is not stored.
    if (this.ItrfEpochStatusReceived == null)
      return;
    // Unlike the other status helpers, the timestamp is set before the equality check.
    _status.Timestamp = (ITimestamp) new Timestamp();
    if (this.stateData.ITRFEpochStatus != null && this.stateData.ITRFEpochStatus.Equals(_status))
      return;
    this.stateData.ITRFEpochStatus = _status;
    if (this.receiverCapabilities == null)
      return;
    ProtectedEventHandlerExtensions.Publish<IRTCStatusITRFEpoch, IRTCStatusITRFEpoch>(this.ItrfEpochStatusReceived, this.stateData.ITRFEpochStatus);
  }

  /// <summary>
  /// Merges the changed entries into a copy of the stored set and stores the copy. Subscribers
  /// receive only the changed entries, wrapped read-only.
  /// </summary>
  private void OnMultiSubscriptionStatusChange(Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> data)
  {
    // With no subscriber, the changes are not merged into the shared state.
    if (this.RtxSubscriptionsReceived == null)
      return;
    // Works on a copy so that the stored dictionary is not modified until the result is assigned.
    Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> dictionary = new Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>((IDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>) this.stateData.RTXSubscriptionStatusEntries);
    foreach (IRTCStatusRTXSubscription statusRtxSubscription in data.Values)
    {
      IRTCStatusRTXSubscription _rtxSubscriptionStatus = statusRtxSubscription;
      // A changed entry replaces the stored entry of the same type; entries of other types carry
      // over.
      dictionary[_rtxSubscriptionStatus.Type] = _rtxSubscriptionStatus;
    }
    if (object.Equals((object) dictionary, (object) this.stateData.RTXSubscriptionStatusEntries))
      return;
    this.stateData.RTXSubscriptionStatusEntries = dictionary;
    if (this.receiverCapabilities == null)
      return;
    ProtectedEventHandlerExtensions.Publish<ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>, ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>>(this.RtxSubscriptionsReceived, new ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>((IDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>) data));
  }

  /// <summary>
  /// Holds the pages of one ItemBlock batch as AddSbasBatchPage assembles it.
  /// </summary>
  private class SbasBatch
  {
    /// <summary>
    /// Set after every added page; true once the last page index equals the page count.
    /// </summary>
    public bool IsComplete { get; set; }

    /// <summary>
    /// Pages in arrival order, pre-sized to the page count.
    /// </summary>
    public List<ItemBlockFrame> Messages { get; set; }
  }

  #endregion
  #region Private Variables

  /// <summary>
  /// Shared latest-value store, read for comparisons and fallbacks and overwritten by the publish
  /// helpers.
  /// </summary>
  private GNSSDataFactoryStateData stateData;
  private IndexResolver indexResolver;
  private IReceiverInfo receiverInfo;
  /// <summary>
  /// Set only through SetReceiverFlags; chooses the position source in
  /// CalculateAndPublishAugmentation.
  /// </summary>
  private ReceiverFeatures receiverFeatures;
  /// <summary>
  /// Null until Configure. While null, RTK frames are dropped and no events are raised.
  /// </summary>
  private IReceiverCapabilities receiverCapabilities;
  /// <summary>
  /// Last service set by a Basic record, copied into each service status.
  /// </summary>
  private OmniSTARServiceType omniStarService;
  /// <summary>
  /// Taken from the last Extended receiver-information frame and copied into each hardware status.
  /// </summary>
  private bool highAccuracyEnabled;
  /// <summary>
  /// Guard used by ProcessStatusReport; non-null only while a report is being processed.
  /// </summary>
  private StatusReport pendingStatusReport;
  private StatusFrame statusFrame;
  /// <summary>
  /// Latest position report; survives ClearState and is replaced only by a newer report.
  /// </summary>
  private ExtendedStatusFrame positionReport;
  /// <summary>
  /// Epoch frames from here to correctionsFrame are held until an epoch boundary and cleared by
  /// ClearState.
  /// </summary>
  private HeaderFrame headerFrame;
  private DoubleValueTripleFrame positionFrame;
  private ByteDoubleFrame velocityFrame;
  private SingleValueQuadFrame dopFrame;
  private MultiChannelFrame qualityFrame;
  private MeasurementFrame measurementFrame;
  private ConditionalPayloadFrame correctionsFrame;
  private EntryListFrame entryListFrame;
  private RecordListFrame recordListFrame;
  /// <summary>
  /// Page batch in progress; cleared when published or when a page is rejected.
  /// </summary>
  private SbasBatch sbasBatch;
  /// <summary>
  /// Previous heading shared by both position paths; cleared only by Reset.
  /// </summary>
  private Heading lastHeading;
  private IRealtimeSettings realtimeSettings;
  /// <summary>
  /// Solution type of the last position mapped, read when the corrections age is computed.
  /// </summary>
  private Augmentation.SolutionType solutionType;
  private bool isActive;

  #endregion
}
